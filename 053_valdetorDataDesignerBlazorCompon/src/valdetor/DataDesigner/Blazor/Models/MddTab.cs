namespace valdetor.DataDesigner.Blazor.Models
{
    /// <summary>
    /// One tab of the editor tab strip: a project file or a special page (welcome, database
    /// browser, assistants ...).
    /// </summary>
    public class MddTab
    {
        public MddTab(string id, string name, MddTabType tabType, string? path = null)
        {
            Id = id;
            Name = name;
            TabType = tabType;
            Path = path;
        }

        /// <summary>The file's full path for a file tab, the page key for a special tab.</summary>
        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>Full path of the file a file tab shows; null for special tabs.</summary>
        public string? Path { get; private set; }

        public MddTabType TabType { get; }

        public MddProjectFile? ProjectFile { get; set; }

        public bool HasChanges { get; private set; }

        /// <summary>The tab's caption; an unsaved tab is marked with a trailing asterisk.</summary>
        public string DisplayName => HasChanges ? Name + " *" : Name;

        public void SetHasChanges(bool hasChanges)
        {
            HasChanges = hasChanges;
        }

        /// <summary>Points the tab at a renamed file.</summary>
        public void SetName(string name, string path)
        {
            Name = name;
            Path = path;
            Id = path;
        }
    }
}
