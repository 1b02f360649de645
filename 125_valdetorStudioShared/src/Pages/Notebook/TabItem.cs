/*
 * Describes one notebook tab with a display name, a view type that defaults to Text, and an id
 * fixed at construction.
 */
using valdetor.Shared.Enums;

namespace valdetor.Studio.Shared.Pages.Notebook
{
    public class TabItem
    {
        public string DisplayName { get; set; } = string.Empty;
        public Guid TabId { get; private set; }
        public ENotebookViewType View { get; set; } = ENotebookViewType.Text;

        public TabItem()
        {
            this.TabId = Guid.NewGuid();
        }
    }
}
