/*
 * Stores one keyed setting of an app: a display name, an optional description, a string value
 * whose kind is named by SettingType, a Category, and creation and change audit fields.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblAppSetting
{
    public Guid AppId { get; set; }

    public string SettingKey { get; set; } = null!;

    public string SettingName { get; set; } = null!;

    public string? SettingDescription { get; set; }

    /// <summary>
    /// SettingValue is nullable, so a setting can exist without any value stored.
    /// </summary>
    public string? SettingValue { get; set; }

    public string SettingType { get; set; } = null!;

    public string Category { get; set; } = null!;

    public Guid? CreatedBy { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblApp App { get; set; } = null!;
}
