using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Python
{
    /// <summary>
    /// Names of the system columns that go with a table when it is handed to a Python script.
    /// </summary>
    public static class TableConstants
    {
        /// <summary>
        /// The event table's own index column, which ties a returned row back to its event.
        /// </summary>
        public const string InternalEventIndex = SuperEventTable.EventIndexColumnName;
    }
}
