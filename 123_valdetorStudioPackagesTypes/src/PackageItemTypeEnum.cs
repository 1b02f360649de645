/*
 * Kinds of entity a package item refers to, numbered from one.
 */
namespace valdetor.Studio.Packages.Types
{
    public enum PackageItemTypeEnum
    {
        Notebook = 1,
        EnrichmentNotebook = 2,
        Dashboard = 3,
        Investigation = 4
    }
}
