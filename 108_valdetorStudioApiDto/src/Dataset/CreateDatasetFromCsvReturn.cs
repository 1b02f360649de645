/*
 * CSV counterpart of the binary result record, which likewise adds only constructors over
 * LoadDatasetReturnBase.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Api.Dto.Dataset
{
    public record CreateDatasetFromCsvReturn : LoadDatasetReturnBase
    {
        public CreateDatasetFromCsvReturn()
        {
        }

        /// <summary>
        /// Both arguments pass straight to the base constructor.
        /// </summary>
        public CreateDatasetFromCsvReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null) : base(errors, rowIssues)
        {
        }
    }
}
