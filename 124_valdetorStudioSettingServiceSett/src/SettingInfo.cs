namespace valdetor.Studio.SettingService.Settings;

/// <summary>
/// Represents resolved setting info with source tracking
/// </summary>
public class SettingInfo
{
    /// <summary>
    /// The resolved value
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Source of this value
    /// </summary>
    public SettingSource Source { get; set; }

    /// <summary>
    /// The inherited value from lower level (for UI display).
    /// For tenant-resolved: contains server-level value or server default.
    /// For server-level endpoint: contains hardcoded fallback when resolved from defaults.
    /// </summary>
    public string InheritedValue { get; set; }

    /// <summary>
    /// The hardcoded default value always available as ultimate fallback
    /// </summary>
    public string DefaultValue { get; set; }

    /// <summary>
    /// True if this is a tenant-specific override
    /// </summary>
    public bool IsOverride => Source == SettingSource.TenantOverride;

    /// <summary>
    /// True if this value comes from a lower level (server default or hardcoded default)
    /// </summary>
    public bool IsInherited => Source != SettingSource.TenantOverride;

    /// <summary>
    /// Human-readable description of the source
    /// </summary>
    public string SourceDescription => Source switch
    {
        SettingSource.TenantOverride => "Custom Override",
        SettingSource.ServerDefault => "Inherited from Server",
        SettingSource.HardcodedDefault => "Using Default",
        _ => "Unknown"
    };

    /// <summary>
    /// The fallback value (server value if available, otherwise hardcoded default)
    /// </summary>
    public string FallbackValue => InheritedValue ?? DefaultValue;
}
