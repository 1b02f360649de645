/*
 * Three effort sizes, from small to large.
 */
namespace valdetor.Shared.Enums
{
    public enum Effort
    {
        Small,
        Medium,
        Large
    }
}
