/*
 * Holds a dataset's identifier, display name and a flag for whether it has been loaded.
 */
using System;

namespace valdetor.Studio.Shared.Pages.Conformance
{
	public class ConformanceDatasetInfo
	{
		public Guid DatasetId { get; set; }

		public string DatasetName { get; set; } = string.Empty;

		public bool IsLoaded { get; set; }
	}
}
