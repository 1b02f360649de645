using System.Collections.Generic;

namespace valdetor.Studio.Shared.Models
{
    public class SidebarNavigationItem
    {
        /// <summary>
        /// The string members default to empty rather than null, so binding code can read them
        /// without null checks.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string NavigationPath { get; set; } = string.Empty;

        public string? Tooltip { get; set; }

        /// <summary>
        /// Group label this item belongs to (outside of the k-panelbar hierarchy).
        /// Required for SubItems, which are rendered directly by ValdetorSidebar
        /// using this value as a header above the item buttons.
        /// Top-level items (IsTopLevel == true) also carry this for bookkeeping
        /// but the sidebar harvester parents them with <seealso cref="MenuItem"/>
        /// based on their <c>Category</c> and <c>ParentId</c>.
        /// </summary>
        public string? Category { get; set; }

        /// <summary>
        /// Set on its own and not computed from SubItems in this class. Keep the two in step when
        /// building items.
        /// </summary>
        public int ChildItemCount { get; set; } = 0;

        /// <summary>
        /// Starts empty and is never null unless a caller assigns null.
        /// </summary>
        public List<SidebarNavigationItem> SubItems { get; set; } = new();

        public bool IsTopLevel { get; set; } = false;
        

        public bool HasIconNavigation { get; set; } = false;

        public string? TopLevelIconCssClass { get; set; }
    }
}
