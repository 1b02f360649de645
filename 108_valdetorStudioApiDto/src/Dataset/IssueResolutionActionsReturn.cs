using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Api.Dto.Dataset
{
    /// <summary>
    /// Predefined error types for row issues detected during preview.
    /// </summary>
    public static class RowIssueErrorTypes
    {
        /// <summary>
        /// Value does not match the expected data type.
        /// Using constants instead of enum for easier API serialization and frontend binding.
        /// </summary>
        public const string WrongDataType = "WrongDataType";

        /// <summary>
        /// Value is empty.
        /// </summary>
        public const string EmptyValue = "EmptyValue";
    }

    /// <summary>
    /// Predefined resolution actions for row issues during preview.
    /// </summary>
    public static class RowIssueOutcome
    {
        /// <summary>
        /// Skip row action. Using constants instead of enum for easier API serialization and frontend binding.
        /// </summary>
        public const string SkipRow = "Skip row";

        /// <summary>
        /// Set null value action.
        /// </summary>
        public const string SetNullValue = "Set null value";
    }
}
