/*
 * Tracks, per notification and user, whether the notification was read, its link clicked, an email
 * sent and the email link clicked.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

public partial class TblNotificationTracking
{
    public Guid NotificationId { get; set; }

    public Guid UserId { get; set; }

    public bool IsRead { get; set; }

    public bool LinkClicked { get; set; }

    public bool EmailSent { get; set; }

    public bool EmailLinkClicked { get; set; }
}
