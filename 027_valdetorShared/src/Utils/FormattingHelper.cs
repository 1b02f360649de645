using valdetor.Shared.Helpers;

namespace valdetor.Shared.Utils;

public static class FormattingHelper
{
    /// <summary>
    /// A duration in its largest whole unit, e.g. "1.5 days", "3 hours", "45 minutes".
    /// </summary>
    public static string FormatTimeSpan(TimeSpan value)
    {
        return TimeSpanFormatHelper.FormatTimeSpanValue(value);
    }
}
