/*
 * Result record for a binary dataset update, passing errors and optional row issues to its base.
 */
using System.Collections.Generic;

namespace valdetor.Engine.StudioApi.Models.Dataset;

public record UpdateDatasetFromBinaryReturn : LoadDatasetReturnBase
{
	public UpdateDatasetFromBinaryReturn()
	{
	}

	/// <summary>
	/// Omitting rowIssues passes null to the base constructor.
	/// </summary>
	public UpdateDatasetFromBinaryReturn(IEnumerable<string> errors, IEnumerable<RowIssue>? rowIssues = null) : base(errors, rowIssues)
	{
	}
}
