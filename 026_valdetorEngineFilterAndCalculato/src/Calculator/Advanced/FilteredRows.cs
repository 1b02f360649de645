/*
 * Bundles a case view with a case count and a list of named column values; the list starts empty
 * rather than null.
 */
using System.Collections.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	public class FilteredRows
	{
		public FilteredRows()
		{
			NamedValues = new List<NamedValue>();
		}

		public List<NamedValue> NamedValues { get; set; }

		public SuperCaseView CaseView { get; set; }

		public int CaseCount { get; set; }
	}
}
