namespace valdetor.Studio.Api.Dto.Dataset
{
    public record UpdateDatasetFromPackageReturn : LoadDatasetReturnBase
    {
        public UpdateDatasetFromPackageReturn() : base()
        {
        }

        /// <summary>
        /// A non-empty errors list makes Success false. rowIssues may be null.
        /// </summary>
        public UpdateDatasetFromPackageReturn(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null!) : base(errors, rowIssues)
        {
        }
    }
}
