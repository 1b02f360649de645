/*
 * Navigation display modes: thumbnails or a compact list.
 */
namespace valdetor.Shared.Enums
{
    public enum NavigationViewMode
    {
        Thumbnail,
        CompactList
    }
}
