/*
 * Four time units, from days down to seconds, for expressing durations.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.Performance
{
    public enum EDurationSpan
    {
        Days,
        Hours,
        Minutes,
        Seconds
    }
}
