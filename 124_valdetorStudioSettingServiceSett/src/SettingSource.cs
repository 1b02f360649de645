namespace valdetor.Studio.SettingService.Settings;

/// <summary>
/// Source of a setting value in the resolution chain
/// </summary>
public enum SettingSource
{
    /// <summary>
    /// Value comes from tenant-specific override
    /// </summary>
    TenantOverride = 0,

    /// <summary>
    /// Value comes from server-level default
    /// </summary>
    ServerDefault = 1,

    /// <summary>
    /// Value comes from hardcoded default constant
    /// </summary>
    HardcodedDefault = 2,

    /// <summary>The name the settings helpers use for <see cref="TenantOverride"/>.</summary>
    Tenant = TenantOverride,

    /// <summary>The name the settings helpers use for <see cref="ServerDefault"/>.</summary>
    Server = ServerDefault,

    /// <summary>The name the settings helpers use for <see cref="HardcodedDefault"/>.</summary>
    Default = HardcodedDefault,

    /// <summary>Names the settings panels use for <see cref="TenantOverride"/>.</summary>
    TenantCustom = TenantOverride,
    Company = TenantOverride,
    Application = TenantOverride,

    /// <summary>Names the settings panels use for <see cref="ServerDefault"/>, the value stored at server level.</summary>
    ServerOverride = ServerDefault,
    ServerCustom = ServerDefault,
    DBConstantsTable = ServerDefault,
    User = ServerDefault,
    Room = ServerDefault,

    /// <summary>Names the settings panels use for <see cref="HardcodedDefault"/>.</summary>
    SystemDefault = HardcodedDefault,
    Null = HardcodedDefault,
}
