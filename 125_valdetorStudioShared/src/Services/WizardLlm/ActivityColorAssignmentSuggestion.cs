/*
 * Pairs one activity name with a color string that defaults to #3B82F6 when unset.
 */
namespace valdetor.Studio.Shared.Services.WizardLlm
{
    public class ActivityColorAssignmentSuggestion
    {
        public string ActivityName { get; set; } = string.Empty;

        public string Color { get; set; } = "#3B82F6";
    }
}
