/*
 * Builds initials from a name by taking the first letter of its first and last space-separated
 * parts, or one letter for a single word.
 */
namespace valdetor.Shared.Helpers;

public static class GetInitialsHelper
{
    public static string GenerateInitials(string name)
    {
        if (string.IsNullOrEmpty(name)) { return ""; }
        var initials = string.Empty;

        if (name.Length == 0)
        {
            return initials;
        }

        var parts = name.Split(" ");

        if (parts.Length == 1)
        {
            initials = $"{parts.FirstOrDefault()?.FirstOrDefault()}";
        }

        if (parts.Length > 1)
        {
            // Middle parts are skipped, so "Mary Jane Smith" gives "MS".
            initials = $"{parts.FirstOrDefault()?.FirstOrDefault()}{parts.LastOrDefault()?.FirstOrDefault()}";
        }

        return initials;
    }
}
