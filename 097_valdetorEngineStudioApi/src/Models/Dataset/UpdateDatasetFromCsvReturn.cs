/*
 * Dataset update result type; its constructors pass errors and optional row issues straight to
 * LoadDatasetReturnBase.
 */
using System.Collections.Generic;

namespace valdetor.Engine.StudioApi.Models.Dataset
{
	public record UpdateDatasetFromCsvReturn : LoadDatasetReturnBase
	{
		public UpdateDatasetFromCsvReturn() { }

		public UpdateDatasetFromCsvReturn(IEnumerable<string> errors, IEnumerable<RowIssue>? rowIssues = null) : base(errors, rowIssues) { }
	}
}
