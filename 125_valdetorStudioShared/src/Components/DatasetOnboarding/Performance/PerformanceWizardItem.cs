/*
 * Mutable record pairing a first and last activity name with slow, normal and fast durations;
 * instances with equal fields compare as equal.
 */
using System;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.Performance
{
    public record PerformanceWizardItem
    {
        public string FirstActivity { get; set; }
        public string LastActivity { get; set; }
        public TimeSpan Slow { get; set; }
        public TimeSpan Normal { get; set; }
        public TimeSpan Fast { get; set; }
    }
}
