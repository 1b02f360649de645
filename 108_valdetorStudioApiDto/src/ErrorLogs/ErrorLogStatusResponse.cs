namespace valdetor.Studio.Api.Dto.ErrorLogs
{
    /// <summary>
    /// Response from checking error log generation status
    /// </summary>
    public class ErrorLogStatusResponse
    {
        public required string JobId { get; set; }
        public required string Status { get; set; }
        public string? Progress { get; set; }
        /// <summary>
        /// Defaults to false when omitted, so a missing value reads as not ready.
        /// </summary>
        public bool DownloadReady { get; set; }
        public string? Error { get; set; }
    }
}
