namespace valdetor.Blazor.SimpleComponents.Uploader
{
    /// <summary>
    /// Chooses in what form an uploaded file's contents are handed back to the caller.
    /// </summary>
    public enum EFileInputReturnType
    {
        /// <summary>
        /// The data is returned as the full path of a temporary file.
        /// </summary>
        FilePath,

        /// <summary>
        /// The data is returned in memory.
        /// </summary>
        MemoryStream,

        /// <summary>
        /// The data is returned as text.
        /// </summary>
        Text,
    }
}
