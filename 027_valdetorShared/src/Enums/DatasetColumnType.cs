/*
 * Roles a dataset column can take; None is the zero value.
 */
namespace valdetor.Shared.Enums
{
    public enum DatasetColumnType
    {
        None,
        CaseId,
        Activity,
        StartTime,
        EndTime,
        Resource,
        ExpectedOrder,
        Requestor
    }
}
