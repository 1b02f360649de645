/*
 * Handle placements: TopLeft or Left.
 */
namespace valdetor.Shared.Enums
{
    public enum HandlePosition
    {
        TopLeft,
        Left
    }
}
