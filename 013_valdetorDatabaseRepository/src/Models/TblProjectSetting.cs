using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A setting of one project, found by its key.</summary>
public class TblProjectSetting
{
    public Guid ProjectId { get; set; }

    public string SettingKey { get; set; } = null!;

    public string SettingName { get; set; }

    public string SettingDescription { get; set; }

    public string SettingValue { get; set; }

    public string SettingType { get; set; }

    public string Category { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblProject Project { get; set; }
}
