using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Components.Recommendation
{
    /// <summary>
    /// Level for recommendation badge display
    /// </summary>
    internal enum RecommendationLevel
    {
        /// <summary>
        /// Strongly recommended - blue badge, AI badge shown
        /// </summary>
        High = 1,

        /// <summary>
        /// Recommended - slate badge, AI badge hidden
        /// </summary>
        Medium = 2,

        /// <summary>
        /// Optional - slate badge, AI badge hidden
        /// </summary>
        Low = 3
    }
}
