/*
 * Result record for creating a dataset from binary input; all of its state lives in
 * LoadDatasetReturnBase.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Api.Dto.Dataset
{
    public record CreateDatasetFromBinaryReturn : LoadDatasetReturnBase
    {
        public CreateDatasetFromBinaryReturn()
        {
        }

        /// <summary>
        /// rowIssues defaults to null and goes to the base as is.
        /// </summary>
        public CreateDatasetFromBinaryReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null) : base(errors, rowIssues)
        {
        }
    }
}
