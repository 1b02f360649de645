/*
 * Kinds of dashboard views, from General through UIRender.
 */
namespace valdetor.Shared.Enums
{
    public enum EDashboardType
    {
        General,
        Notebook,
        Dashboard,
        Group,
        UIRender,
    }
}
