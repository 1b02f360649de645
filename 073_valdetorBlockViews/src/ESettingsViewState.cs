/*
 * Two settings view states: Add is 0 and Edit is 1.
 */
namespace valdetor.BlockViews
{
    public enum ESettingsViewState
    {
        Add,
        Edit
    }
}
