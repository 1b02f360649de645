using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.HeuristicsMiner
{
    /// <summary>
    /// Calculates dependency measures between activities based on the control-flow structure.
    /// The dependency measure indicates how strongly one activity depends on another.
    ///
    /// Formula: (|A>B| - |B>A|) / (|A>B| + |B>A| + 1)
    ///
    /// Values close to 1 indicate a strong dependency (A always leads to B).
    /// Values close to 0 indicate no clear dependency (could be parallel or unrelated).
    /// Values close to -1 indicate the reverse dependency (B always leads to A).
    /// </summary>
    public static class DependencyMeasures
    {
        /// <summary>
        /// Calculates the dependency measure between two activities.
        /// </summary>
        /// <param name="aToB">Count of times A is directly followed by B (|A>B|).</param>
        /// <param name="bToA">Count of times B is directly followed by A (|B>A|).</param>
        /// <returns>Dependency value between -1 and 1.</returns>
        public static double CalculateDependency(int aToB, int bToA)
        {
            // Formula: (|A>B| - |B>A|) / (|A>B| + |B>A| + 1)
            return (double)(aToB - bToA) / (aToB + bToA + 1);
        }

        /// <summary>
        /// Calculates the length-2 loop measure between two activities.
        /// Used for pattern: A B A (A, then B, then back to A) meaning a two-activity loop.
        /// </summary>
        /// <param name="aToB">Count of A>B.</param>
        /// <param name="bToA">Count of B>A.</param>
        /// <returns>Length-2 loop measure between 0 and 1.</returns>
        public static double CalculateLength2LoopMeasure(int aToB, int bToA)
        {
            // Formula: (|A>B| + |B>A|) / (|A>B| + |B>A| + 1)
            return (double)(aToB + bToA) / (aToB + bToA + 1);
        }

        /// <summary>
        /// Calculates the length-1 loop measure for an activity.
        /// Used for pattern: A A (same activity repeated consecutively).
        /// </summary>
        /// <param name="selfLoop">Count of A>A (self-loop count).</param>
        /// <returns>Length-1 loop measure between 0 and 1.</returns>
        public static double CalculateLength1LoopMeasure(int selfLoop)
        {
            // Formula: |A>A| / (|A>A| + 1)
            return (double)selfLoop / (selfLoop + 1);
        }

        /// <summary>
        /// Determines if a dependency is significant enough to be included in the model.
        /// </summary>
        /// <param name="dependency">The calculated dependency value.</param>
        /// <param name="threshold">Minimum dependency threshold.</param>
        /// <returns>True if dependency is at or above threshold.</returns>
        public static bool IsDependencyAboveThreshold(double dependency, double threshold)
        {
            // The comparison is inclusive, so a value exactly equal to the threshold passes.
            return dependency >= threshold;
        }

        /// <summary>
        /// Calculates the relative-to-best dependency value.
        /// This helps filter spurious dependencies by comparing to the best dependency for the activity.
        /// </summary>
        /// <param name="dependency">The dependency value to check.</param>
        /// <param name="maxDependency">The maximum dependency for this activity.</param>
        /// <returns>Relative value between 0 and 1.</returns>
        public static double CalculateRelativeToBest(double dependency, double maxDependency)
        {
            // With no positive best value the ratio is defined as 0, which also avoids dividing by
            // zero.
            if (maxDependency <= 0)
                return 0;
            return dependency / maxDependency;
        }
    }
}
