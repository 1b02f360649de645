using System;
namespace valdetor.Engine.StudioApi.Models.Dataset
{
    /// <summary>
    /// Constants for error types that caused row issues during CSV dataset loading operations
    /// </summary>
	public static class RowIssueErrorTypes
	{
        /// <summary>
        /// Indicates a data type mismatch (e.g., expected a Guid but received non-Guid text)
        /// </summary>
		public const string WrongDataType = "WrongDataType";

        /// <summary>
        /// Indicates an unexpected empty or null value in a required field
        /// </summary>
        public const string EmptyValue = "EmptyValue";
    }

    /// <summary>
    /// Constants for outcome actions taken in response to row issues during CSV dataset loading operations
    /// </summary>
    public static class RowIssueOutcome
    {
        /// <summary>
        /// Indicates that the row was skipped and not loaded into the dataset
        /// </summary>
        public const string SkipRow = "Skip row";

        /// <summary>
        /// Indicates that the problematic value was replaced with a null value and the row was loaded
        /// </summary>
        public const string SetNullValue = "Set null value";
    }
}
