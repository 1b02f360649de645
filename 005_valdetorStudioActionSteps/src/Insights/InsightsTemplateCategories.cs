namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// The notebook template categories the insights report takes its templates from.
/// </summary>
public static class InsightsTemplateCategories
{
    public const string Templates = "Templates";

    public static bool IsAllowedCategory(string? category) => string.Equals(category, Templates, StringComparison.OrdinalIgnoreCase);
}
