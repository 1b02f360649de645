/*
 * Record of one scheduler error; neither property is required, and Message starts as an empty
 * string.
 */
using System;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    public record SchedulerErrorInfo
    {
        public DateTime Timestamp { get; init; }
        public string Message { get; init; } = string.Empty;
    }
}
