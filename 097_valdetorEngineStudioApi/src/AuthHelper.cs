using LicenseSpring;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using valdetor.Engine.Licensing;
using valdetor.Authorization;

namespace valdetor.Engine.StudioApi;

    public static class AuthHelper
    {
        public static AuthInfo GetAuthInfo(string? username = null, string? password = null)
        {
            // Uses the installed license when one exists; the tenant name and secret passed in are
            // used only when no license key can be read.
            var license = LicenseHelper.GetCurrentLicense();
            string? key = "~LicenseSpring";
            var secret = license?.Key();
            // The key is a non-null literal, so the fallback is driven by the secret alone: a
            // missing license or a null license key. A warning, not an error: the global log sink reports
            // every error through this client, so an error here would report itself without end.
            if (key == null || secret == null)
            {
                Log.Warning(
                    $"We couldn't get the license key for tenant {username}. We will use the old approach instead (tenant.Name, tenant.ApiSecret)");
                key = username;
                secret = password;
            }
            return new AuthInfo(key, secret);
        }
    }
