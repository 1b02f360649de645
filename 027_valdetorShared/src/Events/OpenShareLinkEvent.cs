using System.Collections.Generic;

namespace valdetor.Shared.Events;

public class OpenShareLinkEvent
{
    /// <summary>
    /// Keys and values become the parameters of the shared link.
    /// </summary>
    public Dictionary<string, string> LinkParameters { get; set; }

    /// <summary>
    /// Defaults to false, so the dialog stays hidden unless the publisher sets this to true.
    /// </summary>
    public bool IsVisible { get; set; } = false;

    /// <summary>
    /// Name of the entity as it is shown in UI. ie. `Process map` instead of CaseView
    /// </summary>
    public string ValdetorEntityTypeName { get; set; }
}
