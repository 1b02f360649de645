using System.Text.Json;

namespace valdetor.Studio.SettingService.Settings;

/// <summary>
/// Represents a tenant-specific setting configuration
/// </summary>
public class TenantSetting
{
    /// <summary>
    /// The tenant this setting belongs to
    /// </summary>
    public Guid TenantId { get; set; }

    /// <summary>
    /// The unique identifier for the setting (e.g., "BaseCurrency", "MainTimeZone", "Email")
    /// </summary>
    public string SettingKey { get; set; }

    /// <summary>
    /// The display name of the setting
    /// </summary>
    public string SettingName { get; set; }

    /// <summary>
    /// Description of what the setting controls
    /// </summary>
    public string SettingDescription { get; set; }

    /// <summary>
    /// The current value of the setting
    /// </summary>
    public string SettingValue { get; set; }

    /// <summary>
    /// The selected item value
    /// </summary>
    public string SettingSelectedItem { get; set; }

    /// <summary>
    /// The type of the setting (String, Boolean, List, ListMultiSelect, Int, Double, ListKeyValue)
    /// </summary>
    public string SettingType { get; set; }

    /// <summary>
    /// The category this setting belongs to
    /// </summary>
    public string Category { get; set; }

    /// <summary>
    /// Indicates if the setting is encrypted
    /// </summary>
    public bool IsEncrypted { get; set; }

    /// <summary>
    /// When this setting was created in the system
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// When this setting was last modified
    /// </summary>
    public DateTime? DateModified { get; set; }

    /// <summary>
    /// The user who last modified this setting
    /// </summary>
    public Guid? ModifiedBy { get; set; }

    // --- Convenience methods for type conversion ---

    /// <summary>
    /// Gets the value converted to string
    /// </summary>
    public string GetValueAsString() => SettingValue;

    /// <summary>
    /// Sets the value from string
    /// </summary>
    public void SetValueAsString(string value)
    {
        SettingValue = value;
        SettingType = TenantSettingTypes.String;
    }

    /// <summary>
    /// Gets the value as a list using JSON deserialization
    /// </summary>
    public List<string> GetValueAsList()
    {
        try
        {
            // Null is caught below and reported the same way as malformed JSON.
            ArgumentNullException.ThrowIfNull(SettingValue);

            // Needs a JSON array of strings such as ["a","b"].
            return JsonSerializer.Deserialize<List<string>>(SettingValue);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the selected items as a list using JSON deserialization
    /// </summary>
    public List<string> GetSelectedItems()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(SettingSelectedItem);

            return JsonSerializer.Deserialize<List<string>>(SettingSelectedItem);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the value as boolean using JSON deserialization
    /// </summary>
    public bool GetValueAsBoolean()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(SettingValue);

            // Only the JSON literals true and false parse; "False" or "1" fall through to false.
            return JsonSerializer.Deserialize<bool>(SettingValue);
        }
        catch (Exception e)
        {
            // Returned for null, malformed or non-boolean values as well as a stored false.
            return false;
        }
    }

    /// <summary>
    /// Sets the value from boolean using JSON serialization
    /// </summary>
    public void SetValueAsBoolean(bool value)
    {
        SettingValue = JsonSerializer.Serialize(value);
        SettingType = TenantSettingTypes.Boolean;
    }

    /// <summary>
    /// Gets the value as double using JSON deserialization
    /// </summary>
    public double GetValueAsDouble()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(SettingValue);

            // Unparsable or missing values read as 0.0.
            return JsonSerializer.Deserialize<double>(SettingValue);
        }
        catch (Exception e)
        {
            return 0.0;
        }
    }

    /// <summary>
    /// Sets the value from double using JSON serialization
    /// </summary>
    public void SetValueAsDouble(double value)
    {
        SettingValue = JsonSerializer.Serialize(value);
        SettingType = TenantSettingTypes.Double;
    }

    /// <summary>
    /// Sets the value from integer using JSON serialization
    /// </summary>
    public void SetValueAsInt(int value)
    {
        SettingValue = JsonSerializer.Serialize(value);
        SettingType = TenantSettingTypes.Int;
    }

    /// <summary>
    /// Gets the value as integer using JSON deserialization
    /// </summary>
    public int GetValueAsInt()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(SettingValue);

            // Quoted numbers or fractions fail and yield 0, as does a missing value.
            return JsonSerializer.Deserialize<int>(SettingValue);
        }
        catch (Exception e)
        {
            return 0;
        }
    }

    /// <summary>
    /// Gets the value as key-value pairs using JSON deserialization
    /// </summary>
    public List<KeyValue> GetValueAsListKeyValue()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(SettingValue);

            // Expects objects with "Key" and "Value" properties, e.g. [{"Key":"a","Value":"b"}];
            // property names match case-sensitively by default.
            return JsonSerializer.Deserialize<List<KeyValue>>(SettingValue);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    /// <summary>
    /// Sets the value from key-value pairs using JSON serialization
    /// </summary>
    public void SetValueAsListKeyValue(List<KeyValue> value)
    {
        // A null list serializes to the text null, which reads back as a null list.
        SettingValue = JsonSerializer.Serialize(value);
        SettingType = TenantSettingTypes.ListKeyValue;
    }

    /// <summary>
    /// Gets the value as DateTime using JSON deserialization
    /// </summary>
    public DateTime GetValueAsDateTime()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(SettingValue);

            // Expects an ISO 8601 JSON string; failure returns DateTime.MinValue.
            return JsonSerializer.Deserialize<DateTime>(SettingValue);
        }
        catch (Exception e)
        {
            // DateTime.MinValue marks a missing or unparsable date.
            return new DateTime();
        }
    }

    /// <summary>
    /// Sets the value from DateTime using JSON serialization
    /// </summary>
    public void SetValueAsDateTime(DateTime value)
    {
        // Round-trip ISO 8601 text keeps the DateTimeKind suffix, such as Z for UTC values.
        SettingValue = JsonSerializer.Serialize(value);
        SettingType = TenantSettingTypes.DateTime;
    }

    /// <summary>
    /// Gets the value as DateTimeRange using JSON deserialization
    /// </summary>
    public DateTimeRange GetValueAsDateTimeRange()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(SettingValue);

            // Reads {"StartDate":...,"EndDate":...}; absent properties stay DateTime.MinValue.
            return JsonSerializer.Deserialize<DateTimeRange>(SettingValue);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    /// <summary>
    /// Sets the value from DateTimeRange using JSON serialization
    /// </summary>
    public void SetValueAsDateTimeRange(DateTimeRange value)
    {
        // The type is recorded as DateTimeRange, so a reader choosing a getter from SettingType
        // picks GetValueAsDateTimeRange for this value.
        SettingValue = JsonSerializer.Serialize(value);
        SettingType = TenantSettingTypes.DateTimeRange;
    }

    /// <summary>
    /// Creates a deep copy of this setting
    /// </summary>
    public TenantSetting Clone()
    {
        // Every member is immutable or a value type, so the copy shares no mutable state with the
        // source.
        return new TenantSetting
        {
            Category = Category,
            DateCreated = DateCreated,
            DateModified = DateModified,
            ModifiedBy = ModifiedBy,
            SettingDescription = SettingDescription,
            SettingKey = SettingKey,
            SettingName = SettingName,
            SettingSelectedItem = SettingSelectedItem,
            SettingType = SettingType,
            SettingValue = SettingValue,
            TenantId = TenantId,
            IsEncrypted = IsEncrypted
        };
    }
}
