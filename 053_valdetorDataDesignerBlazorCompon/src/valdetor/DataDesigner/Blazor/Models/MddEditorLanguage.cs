namespace valdetor.DataDesigner.Blazor.Models
{
    /// <summary>
    /// Maps file extensions and explorer categories to the code editor's language and to
    /// FontAwesome icons.
    /// </summary>
    public static class MddEditorLanguage
    {
        /// <summary>The code editor's language for a file extension (".py" gives "python").</summary>
        public static string FromExtension(string? extension)
        {
            return extension?.ToLowerInvariant() switch
            {
                ".py" => "python",
                ".md" => "markdown",
                ".json" or ".mprj" => "json",
                ".yaml" or ".yml" => "yaml",
                ".cs" => "csharp",
                ".js" => "javascript",
                ".ts" => "typescript",
                ".xml" => "xml",
                ".html" or ".htm" => "html",
                ".css" => "css",
                _ => "sql"
            };
        }

        public static string GetFileIcon(string? extension)
        {
            return extension?.ToLowerInvariant() switch
            {
                ".sql" => "fas fa-database",
                ".py" => "fab fa-python",
                ".md" => "fas fa-file-alt",
                ".json" or ".mprj" => "fas fa-file-code",
                ".txt" => "fas fa-file-lines",
                ".zip" => "fas fa-file-archive",
                ".csv" => "fas fa-file-csv",
                _ => "fas fa-file"
            };
        }

        /// <summary>Icon of an explorer category (the project's sub-folder names).</summary>
        public static string GetCategoryIcon(string category)
        {
            return category switch
            {
                "Python" => "fab fa-python",
                "CaseAttributes" => "fas fa-tags",
                "Activities" => "fas fa-stream",
                "Schema" => "fas fa-sitemap",
                "Documentation" => "fas fa-book",
                "Copilot" => "fas fa-robot",
                "Playground" => "fas fa-flask",
                "Backup" => "fas fa-archive",
                "Build" => "fas fa-box",
                _ => "fas fa-folder"
            };
        }
    }
}
