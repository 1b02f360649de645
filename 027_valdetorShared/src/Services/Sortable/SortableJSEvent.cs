/*
 * Holds one list reorder event: the list and item ids, the list contents and the moved item's old
 * and new indexes.
 */
namespace valdetor.Shared.Services.Sortable
{
    public class SortableJSEvent
    {
        public string ListId { get; set; }
        public string DataId { get; set; }
        public string[] ListData { get; set; }
        public int OldIndex { get; set; }
        public int NewIndex { get; set; }
        public int OldDraggableIndex { get; set; }
        public int NewDraggableIndex { get; set; }
    }
}
