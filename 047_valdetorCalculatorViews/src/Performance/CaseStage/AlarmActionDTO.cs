using System;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;

namespace valdetor.CalculatorViews.Performance.CaseStage;

/// <summary>
/// Data Transfer Object representing an action taken on an alarm
/// </summary>
public record AlarmActionDTO
{
    /// <summary>
    /// Gets or sets the action identifier
    /// </summary>
    public int AlarmActionId { get; set; }

    /// <summary>
    /// Gets or sets the alarm identifier
    /// </summary>
    public int AlarmId { get; set; }

    /// <summary>
    /// Gets or sets the action type
    /// </summary>
    public string ActionType { get; set; }

    /// <summary>
    /// Gets or sets the alarm level before the action
    /// </summary>
    public AlarmLevelEnum AlarmLevelBefore { get; set; }

    /// <summary>
    /// Gets or sets the alarm level after the action
    /// </summary>
    public AlarmLevelEnum AlarmLevelAfter { get; set; }

    /// <summary>
    /// Gets or sets the alarm status before the action
    /// </summary>
    public AlarmStatusEnum StatusBefore { get; set; }

    /// <summary>
    /// Gets or sets the alarm status after the action
    /// </summary>
    public AlarmStatusEnum StatusAfter { get; set; }

    /// <summary>
    /// Gets or sets who created this action
    /// </summary>
    public string CreatedBy { get; set; }

    /// <summary>
    /// Gets or sets when this action was created
    /// </summary>
    public DateTime CreatedDate { get; set; }

    /// <summary>
    /// Gets or sets additional notes about the action
    /// </summary>
    public string Notes { get; set; }

    /// <summary>
    /// Gets or sets the notification method used
    /// </summary>
    public string NotificationMethod { get; set; }

    /// <summary>
    /// Gets or sets the target person or group
    /// </summary>
    public string TargetPerson { get; set; }
}
