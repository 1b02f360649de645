/*
 * Declares an empty class with no members in this namespace.
 */
namespace valdetor.Studio.Shared.Resources
{
    public class SharedResources
    {
    }
}
