using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A change made to an alarm: its level and status before and after, by whom.</summary>
public class TblAlarmAction
{
    public int AlarmActionId { get; set; }

    public int AlarmId { get; set; }

    public string ActionType { get; set; }

    public byte AlarmLevelBefore { get; set; }

    public byte AlarmLevelAfter { get; set; }

    public byte StatusBefore { get; set; }

    public byte StatusAfter { get; set; }

    public string TargetPerson { get; set; }

    public string NotificationMethod { get; set; }

    public string Notes { get; set; }

    public DateTime CreatedDate { get; set; }

    public string CreatedBy { get; set; }
}
