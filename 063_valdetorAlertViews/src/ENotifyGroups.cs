using System.ComponentModel.DataAnnotations;
namespace valdetor.AlertViews;

/// <summary>
/// Represents the notification groups available for alert distribution. 
/// </summary>
public enum ENotifyGroups
{
    /// <summary>
    /// No notification group is selected or applied.
    /// </summary>
    [Display(Name = "None")]
    None = 0,

    /// <summary>
    /// Notifications are sent to all users.
    /// </summary>
    [Display(Name = "All Users")]
    AllUsers = 1,

    /// <summary>
    /// Notifications are sent to a custom group displayed as "Executives".
    /// </summary>
    [Display(Name = "Executives")]
    Custom1 = 2,

    /// <summary>
    /// Notifications are sent to a custom group displayed as "Sales".
    /// </summary>
    [Display(Name = "Sales")]
    Custom2 = 3,
}
