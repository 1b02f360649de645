/*
 * Builds an AuthInfo from a fixed user name and the current license key, falling back to the
 * caller's username and password when no key can be read.
 */
using valdetor.SuperLogging;

namespace valdetor.Authorization;

public static class AuthHelper
{
    public static AuthInfo GetAuthInfo(string? username = null, string? password = null)
    {
        string? user = "~LicenseSpring";
        string? licenseKey = Engine.Licensing.LicenseHelper.GetCurrentLicense()?.Key();
        // user is never null here, so only a missing license or key switches to the caller's
        // credentials.
        if ((user == null) || (licenseKey == null))
        {
            Log.Error($"We couldn't get the license key for tenant {username}. We will use the old approach instead (tenant.Name, tenant.ApiSecret)");

            user = username;
            licenseKey = password;
        }

        return new AuthInfo(user, licenseKey);
    }
}
