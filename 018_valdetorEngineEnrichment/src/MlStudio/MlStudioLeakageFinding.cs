using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// A feature that was withheld from the model because it answers the question rather than asking it.
    /// </summary>
    public sealed class MlStudioLeakageFinding
    {
        /// <summary>The feature that was withheld.</summary>
        public required string Feature { get; init; }

        /// <summary>The figure the feature was measured with.</summary>
        public required double Score { get; init; }

        /// <summary>Why this feature was withheld.</summary>
        public required string Reason { get; init; }
    }

    /// <summary>
    /// A feature that was examined and kept, with its figure attached.
    /// </summary>
    public sealed class MlStudioLeakageAssessment
    {
        /// <summary>The feature that was examined and kept.</summary>
        public required string Feature { get; init; }

        /// <summary>The figure it was examined and kept with.</summary>
        public required double Score { get; init; }
    }

    /// <summary>
    /// A feature the guard could not measure, with a reason that names why.
    /// </summary>
    public sealed class MlStudioLeakageSkip
    {
        /// <summary>The feature the guard could not measure.</summary>
        public required string Feature { get; init; }

        /// <summary>Why it had no interpretable score, in the guard's own words.</summary>
        public required string Reason { get; init; }
    }

    /// <summary>
    /// Everything the guard examined, sorted three ways, rather than the withheld list alone.
    /// </summary>
    public sealed class MlStudioLeakageReport
    {
        /// <summary>Features the screen withheld before any model could learn them.</summary>
        public required IReadOnlyList<MlStudioLeakageFinding> Removed { get; init; }

        /// <summary>Features the screen examined and kept, each with the figure it was kept with.</summary>
        public required IReadOnlyList<MlStudioLeakageAssessment> Kept { get; init; }

        /// <summary>Features the screen could not measure.</summary>
        public required IReadOnlyList<MlStudioLeakageSkip> NotScreened { get; init; }

        /// <summary>What this screen does not cover, said plainly rather than implied by an absence.</summary>
        public required IReadOnlyList<string> Limits { get; init; }
    }
}
