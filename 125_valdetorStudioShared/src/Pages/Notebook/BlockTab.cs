/*
 * Describes one tab of block choices: its name, the view mappers listed under it, and flags for
 * activated, recommended and all-blocks tabs.
 */
using valdetor.BlockViews;

namespace valdetor.Studio.Shared.Pages.Notebook
{
    public class BlockTab
    {
        public string Name { get; set; }
        public List<ValdetorViewMapper> BlockList { get; set; }

        public bool IsActivated { get; set; } = false;
        public bool IsRecommended { get; set; } = false;
        public bool IsAll { get; set; } = false;

        public BlockTab()
        {
        }
    }
}
