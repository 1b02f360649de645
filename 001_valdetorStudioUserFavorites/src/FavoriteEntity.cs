/*
 * Lists the kinds of entity a favourite can point to, with zero as Unknown.
 */
namespace valdetor.Studio.UserFavorites
{
    public enum FavoriteEntity
    {
        Unknown = 0,
        Analysis = 1,
        Dashboard = 2,
        EnrichmentNotebook = 3
    }
}
