using System;

namespace valdetor.Shared.Events
{
    /// <summary>
    /// Enum representing the type of change action performed on a dashboard.
    /// </summary>
    public enum DashboardChangeAction
    {
        /// <summary>
        /// A new dashboard has been created.
        /// </summary>
        Created,

        /// <summary>
        /// An existing dashboard has been updated.
        /// </summary>
        Updated,

        /// <summary>
        /// A dashboard has been deleted.
        /// </summary>
        Deleted
    }
}
