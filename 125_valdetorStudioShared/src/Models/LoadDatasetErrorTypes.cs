namespace valdetor.Studio.Shared.Models
{
    /// <summary>
    /// Error type constants for dataset load import validation errors.
    /// These constants define allowed values for the ErrorType field on LoadDatasetValidationError and LoadDatasetRowIssue.
    /// Using constants instead of an enum to avoid a break in backward compatibility when extending the error types in the future.
    /// </summary>
    public static class LoadDatasetRowIssueErrorTypes
    {
        /// <summary>
        /// The value could not be converted to the expected data type.
        /// </summary>
        public const string WrongDataType = "WrongDataType";

        /// <summary>
        /// The value was empty or null in a required field.
        /// </summary>
        public const string EmptyValue = "EmptyValue";
    }

    /// <summary>
    /// Possible outcomes for a load dataset row issue.
    /// </summary>
    public static class LoadDatasetRowIssueOutcome
    {
        /// <summary>
        /// The row will be skipped during import.
        /// </summary>
        public const string SkipRow = "Skip row";

        /// <summary>
        /// The value will be set to null during import.
        /// </summary>
        public const string SetNullValue = "Set null value";
    }
}
