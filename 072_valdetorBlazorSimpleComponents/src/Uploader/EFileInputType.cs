namespace valdetor.Blazor.SimpleComponents.Uploader
{
    /// <summary>
    /// Whether an uploaded file is taken as it is or treated as compressed.
    /// </summary>
    public enum EFileInputType
    {
        /// <summary>
        /// A native file is accepted as it is.
        /// </summary>
        Native,

        /// <summary>
        /// A compressed file.
        /// </summary>
        Compressed
    }
}
