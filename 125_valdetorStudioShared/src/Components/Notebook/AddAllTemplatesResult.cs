/*
 * Records the outcome of a batch operation over templates: how many succeeded and failed, the
 * names that succeeded, each failure's name with its error text, and the elapsed time.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Components.Notebook;

public class AddAllTemplatesResult
{
    public int SuccessCount { get; set; }

    public int FailCount { get; set; }

    /// <summary>
    /// Computed from the two counters, which are set independently of the item lists.
    /// </summary>
    public int TotalCount => this.SuccessCount + this.FailCount;

    public TimeSpan Duration { get; set; }

    public string FormattedDuration
    {
        get
        {
            // Below one second it shows whole milliseconds (0.4567 s gives "457ms"); otherwise one
            // decimal of seconds (2.34 s gives "2.3s").
            if (this.Duration.TotalSeconds < 1)
                return $"{this.Duration.TotalMilliseconds:F0}ms";
            return $"{this.Duration.TotalSeconds:F1}s";
        }
    }

    public List<string> SuccessItems { get; set; } = new List<string>();

    public List<FailedTemplateItem> FailItems { get; set; } = new List<FailedTemplateItem>();
}

public class FailedTemplateItem
{
    public string TemplateName { get; set; } = string.Empty;

    public string Error { get; set; } = string.Empty;
}
