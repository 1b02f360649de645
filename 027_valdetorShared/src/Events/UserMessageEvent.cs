using System.Collections.Generic;

namespace valdetor.Shared.Events;

/// <summary>
/// An event to enable sending messages to all users in the Tenant,
/// </summary>
public class UserMessageEvent
{
    /// <summary>
    /// Limits the message to these users, whatever the class summary says.
    /// </summary>
    public List<string> UserEmails { get; set; }

    /// <summary>
    /// The message to send to the user
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// How long in seconds to display the message in the popup
    /// </summary>
    public int? Delay { get; set; } = null;

    /// <summary>
    /// Reload the page after the delay is done. If no delay is set, the display will be done asap
    /// and the user will have to press the Ok button to reload the page.
    /// </summary>
    public bool ForceReload { get; set; } = false;
}
