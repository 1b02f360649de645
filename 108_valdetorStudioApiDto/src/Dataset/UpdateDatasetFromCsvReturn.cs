/*
 * Result of updating a dataset from CSV, mirroring the binary variant, with errors and row issues
 * passed to the base.
 */
namespace valdetor.Studio.Api.Dto.Dataset
{
    public record UpdateDatasetFromCsvReturn : LoadDatasetReturnBase
    {
        public UpdateDatasetFromCsvReturn() : base()
        {
        }

        public UpdateDatasetFromCsvReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null!) : base(errors, rowIssues)
        {
        }
    }
}
