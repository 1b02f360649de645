/*
 * Declares an empty WebsiteAssemblyLocator class with no members or behavior.
 */
namespace valdetor.Studio.Website
{
    public class WebsiteAssemblyLocator
    {
    }
}
