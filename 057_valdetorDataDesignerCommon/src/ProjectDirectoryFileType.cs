namespace valdetor.DataDesigner.Common
{
    /// <summary>
    /// Defines the different types of files that can be stored in the project directory
    /// </summary>
    public enum ProjectDirectoryFileType
    {
        /// <summary>
        /// Case attribute JSON files
        /// </summary>
        CaseAttribute,

        /// <summary>
        /// Activity JSON files
        /// </summary>
        Activity,

        /// <summary>
        /// Document JSON files
        /// </summary>
        Document,

        /// <summary>
        /// Copilot conversation JSON files
        /// </summary>
        Copilot,

        /// <summary>
        /// Playground conversation JSON files
        /// </summary>
        Playground,
        /// <summary>
        /// Backup files.
        /// </summary>
        Backup,
        /// <summary>
        /// Python files.
        /// </summary>
        Python
    }
}
