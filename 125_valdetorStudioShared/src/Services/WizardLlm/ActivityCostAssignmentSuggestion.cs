/*
 * Records, for each activity name, a role tier and an estimated time in minutes.
 */
namespace valdetor.Studio.Shared.Services.WizardLlm
{
    public class ActivityCostAssignmentSuggestion
    {
        public string ActivityName { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to Specialist when not set.
        /// </summary>
        public RoleTier RoleTier { get; set; } = RoleTier.Specialist;

        /// <summary>
        /// A decimal, so fractional minutes can be stored.
        /// </summary>
        public decimal EstimatedTimeMinutes { get; set; }
    }
}
