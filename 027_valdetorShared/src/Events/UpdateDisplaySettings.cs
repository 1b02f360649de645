using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event UpdateDisplaySettings gets published when user makes changes in displaySettings
/// </summary>
public class UpdateDisplaySettings
{
    /// <summary>
    /// BlockId of the DisplaySettings block to update
    /// </summary>
    public Guid BlockId { get; set; }

    /// <summary>
    /// Display setting in the form of a serialized Json
    /// </summary>
    public string DisplaySettings { get; set; }
}
