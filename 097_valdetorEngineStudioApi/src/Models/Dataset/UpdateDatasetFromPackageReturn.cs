/*
 * Package counterpart of the CSV result record, it declares no state and forwards errors and
 * optional row issues to LoadDatasetReturnBase.
 */
using System.Collections.Generic;

namespace valdetor.Engine.StudioApi.Models.Dataset
{
	public record UpdateDatasetFromPackageReturn : LoadDatasetReturnBase
	{
		public UpdateDatasetFromPackageReturn() { }

		public UpdateDatasetFromPackageReturn(IEnumerable<string> errors, IEnumerable<RowIssue>? rowIssues = null) : base(errors, rowIssues) { }
	}
}
