using System.IO;

namespace valdetor.DataDesigner.Blazor.Models
{
    /// <summary>
    /// A project file opened in an editor tab: the file on disk and the text being edited.
    /// </summary>
    public class MddProjectFile
    {
        public FileInfo FileInfo { get; set; } = null!;

        /// <summary>The edited text; written back to the file when the tab is saved.</summary>
        public string? Content { get; set; }

        /// <summary>True once Content holds the file's text.</summary>
        public bool HasLoaded { get; set; }

        public string Name => FileInfo.Name;

        public string Extension => FileInfo.Extension;

        public string FullPath => FileInfo.FullName;
    }
}
