using System.Text.Json;

namespace valdetor.Studio.SettingService.Settings
{
    /// <summary>
    /// Represents a server-level setting configuration
    /// </summary>
    public class ServerSetting
    {
        /// <summary>
        /// The unique identifier for the setting (e.g., "TimeoutMinutes", "ExecuteInBackground")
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
            // A null value throws inside the try, so it is caught and reported as null, the same
            // as malformed JSON.
            try
            {
                ArgumentNullException.ThrowIfNull(SettingValue);

                // Expects a JSON array such as ["a","b"]; a plain comma-separated string fails and
                // yields null.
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
            // A null selection is caught below and returned as null rather than an empty list.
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
            // Only JSON true or false parses; "False" written by the defaults table is not valid
            // JSON, so it is caught and false is returned.
            try
            {
                ArgumentNullException.ThrowIfNull(SettingValue);

                // Any other failure, including a missing value, reads as false.
                return JsonSerializer.Deserialize<bool>(SettingValue);
            }
            catch (Exception e)
            {
                // false here cannot be told apart from a stored false.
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
            // Missing or unparsable values read as 0.0, indistinguishable from a stored zero.
            try
            {
                ArgumentNullException.ThrowIfNull(SettingValue);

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
            // Serializes with invariant JSON formatting, so 1.5 is stored as "1.5" regardless of
            // culture.
            SettingValue = JsonSerializer.Serialize(value);
            SettingType = TenantSettingTypes.Double;
        }

        /// <summary>
        /// Sets the value from integer using JSON serialization
        /// </summary>
        public void SetValueAsInt(int value)
        {
            // 30 is stored as "30", which GetValueAsInt and SettingDefaults.GetDefaultInt both
            // read back.
            SettingValue = JsonSerializer.Serialize(value);
            SettingType = TenantSettingTypes.Int;
        }

        /// <summary>
        /// Gets the value as integer using JSON deserialization
        /// </summary>
        public int GetValueAsInt()
        {
            // A JSON string such as "\"30\"" or a fractional number like 1.5 fails here and yields
            // 0.
            try
            {
                ArgumentNullException.ThrowIfNull(SettingValue);

                return JsonSerializer.Deserialize<int>(SettingValue);
            }
            catch (Exception e)
            {
                // Zero also stands for a missing or unparsable value.
                return 0;
            }
        }

        /// <summary>
        /// Creates a deep copy of this server setting
        /// </summary>
        public ServerSetting Clone()
        {
            // All members are strings, value types or nullable value types, so this field-by-field
            // copy is independent of the original.
            return new ServerSetting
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
                IsEncrypted = IsEncrypted
            };
        }

        /// <summary>
        /// Converts this ServerSetting to a TenantSetting for a specific tenant
        /// </summary>
        public TenantSetting ToTenantSetting(Guid tenantId)
        {
            // Audit fields are left at their defaults, so the tenant copy starts with no creation
            // date or modifier.
            return new TenantSetting
            {
                TenantId = tenantId,
                Category = Category,
                SettingDescription = SettingDescription,
                SettingKey = SettingKey,
                SettingName = SettingName,
                SettingSelectedItem = SettingSelectedItem,
                SettingType = SettingType,
                SettingValue = SettingValue,
                IsEncrypted = IsEncrypted
            };
        }
    }
}
