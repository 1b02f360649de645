/*
 * Drag options with defaults: a .block-drag-handle handle selector, a ghost class and Animation
 * 150.
 */
namespace valdetor.Shared.Services.Sortable
{
    public class SortableOptions
    {
        public string Handle { get; set; } = ".block-drag-handle";
        public string GhostClass { get; set; } = ".tw-bg-gray-200";
        public double Animation { get; set; } = 150;
    }
}
