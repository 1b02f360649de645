namespace valdetor.Engine.Blocks.AlertOperators
{
    /// <summary>
    /// The different Alert Operator Types
    /// </summary>
    public enum AlertOperatorTypeEnum
    {
        /// <summary>
        /// No defined type
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// An Alert on the Case Count
        /// </summary>
        AlertCaseCount = 1,

        /// <summary>
        /// An Alert on the single value of a selector block
        /// </summary>
        AlertSingleValueSelector = 2,
    }
}
