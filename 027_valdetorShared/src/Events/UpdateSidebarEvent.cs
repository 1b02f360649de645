using System;
using System.Collections.Generic;

namespace valdetor.Shared.Events;

/// <summary>
/// An event to update the sidebar UI. Typically used to update
/// the dataset filter. Can be used to update any sidebar content
/// </summary>
public class UpdateSidebarEvent
{
    /// <summary>
    /// The type of component to create. This is an instance of the component that
    /// is defined when you create a component.
    /// </summary>
    public required Type ComponentType { get; set; }

    /// <summary>
    /// Dictionary of parameters
    /// </summary>
    public Dictionary<string, object> ComponentParameters { get; set; } = new Dictionary<string, object>();

    /// <summary>
    /// In case a callback from a non UI thread needs to render the sidebar it must
    /// yield and have the main (UI) thread trigger the render.
    /// </summary>
    public bool GetUIThread { get; set; } = true;
}
