/*
 * Result of creating a dataset from a CSV file; the error constructor forwards errors and optional
 * row issues to LoadDatasetReturnBase.
 */
using System.Collections.Generic;

namespace valdetor.Engine.StudioApi.Models.Dataset
{
    public record CreateDatasetFromCsvReturn : LoadDatasetReturnBase
    {
        public CreateDatasetFromCsvReturn() { }

        public CreateDatasetFromCsvReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null)
            : base(errors, rowIssues) { }
    }
}
