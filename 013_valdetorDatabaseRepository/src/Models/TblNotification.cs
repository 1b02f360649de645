using System;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

public partial class TblNotification
{
    /// <summary>
    /// A notification is aimed at all users, a tenant, a project, or one user, depending on which
    /// fields are set.
    /// </summary>
    public Guid NotificationId { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// CreatedBy is required, so every notification has a sender.
    /// </summary>
    public Guid CreatedBy { get; set; }

    public string Title { get; set; }

    public string Body { get; set; }

    public Guid? LinkedRecordId { get; set; }

    /// <summary>
    /// Describes what kind of record LinkedRecordId refers to; both are null when nothing is
    /// linked.
    /// </summary>
    public int? LinkedRecordType { get; set; }

    public Guid? TenantId { get; set; }

    public Guid? ProjectId { get; set; }

    /// <summary>
    /// This is the user that the notification is going to, if the above values are not filled in. User ID is only filled in when ProjectId, TenantId and isGlobal are empty
    /// </summary>
    public Guid? UserId { get; set; }

    /// <summary>
    /// True if the notification goes to all,  False if only to the tenant or project specified.
    /// </summary>
    public bool IsGlobal { get; set; }

    /// <summary>
    /// Shorter version of the body of the message, up to 440 characters
    /// </summary>
    public string Summary { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }
}
