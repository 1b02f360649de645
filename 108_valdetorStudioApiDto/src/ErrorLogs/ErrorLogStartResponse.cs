namespace valdetor.Studio.Api.Dto.ErrorLogs
{
    /// <summary>
    /// Response from starting an error log generation job
    /// </summary>
    public class ErrorLogStartResponse
    {
        /// <summary>
        /// Both are required; deserialization fails if either property is missing.
        /// </summary>
        public required string JobId { get; set; }
        public required string Status { get; set; }
        public string? Message { get; set; }
    }
}
