using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A setting of the whole server, found by its key.</summary>
public class TblServerSetting
{
    public string SettingKey { get; set; } = null!;

    public string SettingName { get; set; }

    public string SettingDescription { get; set; }

    public string SettingValue { get; set; }

    public string SettingType { get; set; }

    public string SettingSelectedItem { get; set; }

    public bool IsEncrypted { get; set; }

    public string Category { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }
}
