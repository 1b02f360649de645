using System;
using System.Collections.Generic;

namespace valdetor.Shared.Events;

/// <summary>
/// Event UpdateDisplayParameters gets published when user makes changes in displaySettings
/// </summary>
public class UpdateDisplayParameters
{
    /// <summary>
    /// BlockId of the DisplaySettings block to update
    /// </summary>
    public Guid BlockId { get; set; }

    /// <summary>
    /// Dictionary of parameters that must be updated
    /// Keys are names of parameters (in alphabetical order) and values are used to update DisplaySettings block.
    /// The type of value must be castable to the type of corresponding parameter in the DisplaySettings block
    /// </summary>
    public Dictionary<string,object> Parameters { get; set; }
}
