namespace valdetor.Studio.Shared.Pages.AIStudio
{
    /// <summary>
    /// Top-level grouping of AI Studio sections.
    /// </summary>
    public enum AIStudioCategory
    {
        /// <summary>
        /// Each name is also the prefix of its AIStudioSection values.
        /// </summary>
        Data,
        Predict,
        Detect,
        Simulate,
        Explain,
        Automate,
        Models
    }
}
