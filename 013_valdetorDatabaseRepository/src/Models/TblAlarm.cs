using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>An alarm raised on a case of a dataset; level and status hold AlarmLevelEnum / AlarmStatusEnum values.</summary>
public class TblAlarm
{
    public int AlarmId { get; set; }

    public Guid DatasetId { get; set; }

    public string CaseId { get; set; }

    public string UniqueName { get; set; }

    public byte AlarmLevel { get; set; }

    public byte Status { get; set; }

    public DateTime DateCreated { get; set; }
}
