namespace valdetor.Studio.Shared.Components.Notebook
{
    /// <summary>
    /// One template in the default order dialog's auto-add list: the stored order it was loaded
    /// with and the order the dialog's edits give it.
    /// </summary>
    public class AutoAddTemplateItem
    {
        public Guid NotebookTemplateId { get; set; }
        public string Name { get; set; } = string.Empty;
        public int OriginalSortOrder { get; set; }
        public int NewSortOrder { get; set; }
        public string ThumbnailUrl { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
}
