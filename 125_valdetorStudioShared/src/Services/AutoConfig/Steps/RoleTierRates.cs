using valdetor.Studio.Shared.Services.WizardLlm;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps
{
    /// <summary>
    /// RBA hourly rate lookup, driven by the <see cref="RoleTier"/> assigned per activity.
    /// Four tiers: Clerical ($35); Specialist ($85); Expert ($175); Automated ($5).
    /// Unknown tiers fall back to the Specialist rate.
    /// </summary>
    internal static class RoleTierRates
    {
        public const decimal AutomatedHourlyRate = 5m;
        public const decimal ClericalHourlyRate = 35m;
        public const decimal SpecialistHourlyRate = 85m;
        public const decimal ExpertHourlyRate = 175m;

        /// <summary>Map a role tier to its hourly rate.</summary>
        public static decimal HourlyRate(RoleTier tier)
        {
            // The result is a per-hour figure, so a task taking 2.5 hours at the Expert tier costs
            // 2.5 × 175 = 437.5.
            switch (tier)
            {
                case RoleTier.Automated: return AutomatedHourlyRate;
                case RoleTier.Clerical: return ClericalHourlyRate;
                case RoleTier.Specialist: return SpecialistHourlyRate;
                case RoleTier.Expert: return ExpertHourlyRate;
                // Any tier outside the four named ones, such as a later enum member or a cast
                // integer, is charged the Specialist rate of 85 instead of throwing.
                default: return SpecialistHourlyRate;
            }
        }
    }
}
