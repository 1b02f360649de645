/*
 * Collects change descriptions as text; HasChanges is true as soon as the list holds any entry.
 */
using System.Collections.Generic;

namespace valdetor.SolutionIO
{
	public class WhatHasChangedResult
	{
		public WhatHasChangedResult()
		{
			Changes = new List<string>();
		}

		public List<string> Changes { get; set; }

		public bool HasChanges => Changes.Count > 0;
	}
}
