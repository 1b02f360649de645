/*
 * Result of updating a dataset from binary input. It adds no members, and both constructors pass
 * straight to the base.
 */
namespace valdetor.Studio.Api.Dto.Dataset
{
    public record UpdateDatasetFromBinaryReturn : LoadDatasetReturnBase
    {
        public UpdateDatasetFromBinaryReturn() : base()
        {
        }

        public UpdateDatasetFromBinaryReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null!) : base(errors, rowIssues)
        {
        }
    }
}
