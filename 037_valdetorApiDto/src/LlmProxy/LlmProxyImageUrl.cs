namespace valdetor.Api.Dto.LlmProxy
{
    /// <summary>
    /// Only Url is required; Detail may be null, and no format is checked here.
    /// </summary>
    public record LlmProxyImageUrl
    {
        /// <summary>
        /// Gets the URL of the image (data URL format: data:image/png;base64,...).
        /// </summary>
        public required string Url { get; init; }

        /// <summary>
        /// Gets the detail level for image processing (low, high, or auto).
        /// </summary>
        public string Detail { get; init; }
    }
}
