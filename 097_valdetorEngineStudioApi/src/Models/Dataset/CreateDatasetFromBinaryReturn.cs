/*
 * Result of creating a dataset from a binary file; the error constructor forwards errors and
 * optional row issues to LoadDatasetReturnBase.
 */
using System.Collections.Generic;

namespace valdetor.Engine.StudioApi.Models.Dataset
{
    public record CreateDatasetFromBinaryReturn : LoadDatasetReturnBase
    {
        public CreateDatasetFromBinaryReturn() { }

        public CreateDatasetFromBinaryReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null)
            : base(errors, rowIssues) { }
    }
}
