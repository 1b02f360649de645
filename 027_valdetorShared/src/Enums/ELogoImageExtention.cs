/*
 * Logo image file extensions, each member spelled as the lowercase extension.
 */
namespace valdetor.Shared.Enums
{
    public enum ELogoImageExtention
    {
        png,
        jpg,
        jpeg,
        svg
    }
}
