namespace valdetor.Api.Dto.LlmProxy
{
    /// <summary>
    /// Only Type is required; nothing here ties Text or ImageUrl to the Type value.
    /// </summary>
    public record LlmProxyContentPart
    {
        /// <summary>
        /// Gets the type of content (text or image_url).
        /// </summary>
        public required string Type { get; init; }

        /// <summary>
        /// Gets the text content when Type is "text".
        /// </summary>
        public string Text { get; init; }

        /// <summary>
        /// Gets the image URL when Type is "image_url".
        /// </summary>
        public LlmProxyImageUrl ImageUrl { get; init; }
    }
}
