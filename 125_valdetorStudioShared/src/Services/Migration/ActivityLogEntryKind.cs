using System.Collections.Concurrent;

namespace valdetor.Studio.Shared.Services.Migration
{
    /// <summary>
    /// The set of activity-log rows that drive the row-by-row visual log in the
    /// migration dialog and standalone. A single tenant produces exactly one
    /// row per dataset (Start → Success|Failure); a CSV dataset whose Parquet
    /// cache fails AND whose in-memory rebuild also fails produces two rows
    /// (one Cache row, one InMemory row), each with its own StageKind.
    /// </summary>
    public enum ActivityLogEntryKind
    {
        /// <summary>
        /// Start is 0, so a default-constructed kind reads as Start rather than as an outcome.
        /// </summary>
        Start,
        Success,
        Failure
    }
}
