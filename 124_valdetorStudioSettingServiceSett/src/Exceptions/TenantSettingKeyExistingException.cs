/*
 * Exception that carries the tenant setting key it was raised for, exposed read-only.
 */
namespace valdetor.Studio.SettingService.Settings.Exceptions;

public class TenantSettingKeyExistingException:Exception
{
    public TenantSettingKeyExistingException(string tenantSettingKey)
    {
        TenantSettingKey = tenantSettingKey;
    }

    public string TenantSettingKey { get; }
}
