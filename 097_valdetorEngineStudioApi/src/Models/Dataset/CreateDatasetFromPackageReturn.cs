/*
 * Result of creating a dataset from a package; the second constructor forwards errors and optional
 * row issues to the base.
 */
using System.Collections.Generic;

namespace valdetor.Engine.StudioApi.Models.Dataset;

public record CreateDatasetFromPackageReturn : LoadDatasetReturnBase
{
    public CreateDatasetFromPackageReturn() { }

    public CreateDatasetFromPackageReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null)
        : base(errors, rowIssues) { }
}
