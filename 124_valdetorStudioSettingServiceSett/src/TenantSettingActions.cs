/*
 * Add, update and view modes with fixed integer values 0 to 2.
 */
namespace valdetor.Studio.SettingService.Settings;

public enum TenantSettingActions
{
    Add = 0,
    Update = 1,
    View = 2,
}
