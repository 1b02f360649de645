namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// Request body for setting an app thumbnail image
    /// </summary>
    public class AppThumbnailRequest
    {
        /// <summary>
        /// Defaults to empty, not null, when the body omits the field.
        /// </summary>
        public string Base64Image { get; set; } = string.Empty;
    }
}
