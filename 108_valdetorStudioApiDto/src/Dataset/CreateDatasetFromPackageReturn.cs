/*
 * Result record for a package source; it holds no fields of its own, only constructors that
 * delegate to LoadDatasetReturnBase.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Api.Dto.Dataset
{
    public record CreateDatasetFromPackageReturn : LoadDatasetReturnBase
    {
        public CreateDatasetFromPackageReturn()
        {
        }

        /// <summary>
        /// An omitted rowIssues reaches the base as null.
        /// </summary>
        public CreateDatasetFromPackageReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null) : base(errors, rowIssues)
        {
        }
    }

}
