namespace valdetor.Shared.Services.Sortable
{
    /// <summary>
    /// Options handed to the drag-sort script; a member left null is not sent, so the script keeps
    /// its own default for it (see CleanSortableOptions).
    /// </summary>
    public class SortableDragOptions
    {
        public double? Animation { get; set; }
        public string GhostClass { get; set; }
    }
}
