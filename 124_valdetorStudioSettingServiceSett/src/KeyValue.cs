/*
 * String key and value pair; TenantSetting serializes lists of these as JSON.
 */
namespace valdetor.Studio.SettingService.Settings;

public class KeyValue
{
    public string Key { get; set; }

    public string Value { get; set; }
}
