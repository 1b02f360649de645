using System;
using System.Runtime.Versioning;
using Microsoft.Web.Administration;
using valdetor.SuperLogging;

namespace daltaRex
{
    /// <summary>
    /// Helper class for service account management in the configuration utility.
    /// Provides methods to query and update Windows service accounts and IIS app pool identities.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class ServiceAccountHelper
    {
        #region Windows Service Methods

        /// <summary>
        /// Gets the account a Windows service runs as (its ObjectName in the service's registry key),
        /// or null when the service or the value is not there.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <returns>Account name, e.g. LocalSystem or DOMAIN\User</returns>
        public static string GetWindowsServiceAccount(string serviceName)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName))
                {
                    return key?.GetValue("ObjectName") as string;
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Could not read the account of service {serviceName}: {ex.Message}");
                return null;
            }
        }

        #endregion

        #region IIS App Pool Identity Methods

        /// <summary>
        /// Gets the identity of an IIS application pool.
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <returns>Tuple with identity type and username (for SpecificUser type)</returns>
        public static (string IdentityType, string Username) GetAppPoolIdentity(string appPoolName)
        {
            // An empty name returns "Unknown" without touching IIS. This is the same label used
            // for an unrecognised identity type.
            if (string.IsNullOrEmpty(appPoolName))
            {
                return ("Unknown", null);
            }

            try
            {
                // Each call opens its own ServerManager and disposes it, so no state or stale
                // configuration is shared between calls.
                using (var serverManager = new ServerManager())
                {
                    // A pool name that is not configured yields null here. It is reported as "Not
                    // Found", not as an error.
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    if (appPool == null)
                    {
                        return ("Not Found", null);
                    }

                    var identityType = appPool.ProcessModel.IdentityType;
                    switch (identityType)
                    {
                        case ProcessModelIdentityType.LocalSystem:
                            return ("LocalSystem", null);
                        case ProcessModelIdentityType.LocalService:
                            return ("LocalService", null);
                        case ProcessModelIdentityType.NetworkService:
                            return ("NetworkService", null);
                        case ProcessModelIdentityType.ApplicationPoolIdentity:
                            return ("ApplicationPoolIdentity", null);
                        case ProcessModelIdentityType.SpecificUser:
                            // A user name is returned only for SpecificUser. Built-in identities
                            // always come back with a null user name.
                            return ("SpecificUser", appPool.ProcessModel.UserName);
                        default:
                            return ("Unknown", null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes the "Error" label with a warning, so callers get a tuple
                // and never an exception.
                Log.Warning($"Error getting app pool identity for '{appPoolName}': {ex.Message}");
                return ("Error", null);
            }
        }

        /// <summary>
        /// Gets the state of an application pool.
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <returns>Pool state string (Started, Stopped) or null if not found/error</returns>
        public static string GetAppPoolState(string appPoolName)
        {
            if (string.IsNullOrEmpty(appPoolName))
            {
                return null;
            }

            try
            {
                using (var serverManager = new ServerManager())
                {
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    // Null is returned both for a missing pool and, via the catch, for a failed
                    // read. Callers cannot tell the two apart.
                    return appPool?.State.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Error getting app pool state for '{appPoolName}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Checks if an application pool exists.
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <returns>True if the app pool exists</returns>
        public static bool AppPoolExists(string appPoolName)
        {
            if (string.IsNullOrEmpty(appPoolName))
            {
                return false;
            }

            try
            {
                using (var serverManager = new ServerManager())
                {
                    return serverManager.ApplicationPools[appPoolName] != null;
                }
            }
            catch
            {
                // Any exception, including one from opening the configuration, is treated as "does
                // not exist" and is not logged.
                return false;
            }
        }

        /// <summary>
        /// Updates an application pool's identity.
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <param name="username">Windows username (domain\\user format) or empty for LocalSystem</param>
        /// <param name="password">Password for the account</param>
        /// <returns>True if update was successful</returns>
        public static bool UpdateAppPoolIdentity(string appPoolName, string username, string password)
        {
            if (string.IsNullOrEmpty(appPoolName))
            {
                return false;
            }

            try
            {
                using (var serverManager = new ServerManager())
                {
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    if (appPool == null)
                    {
                        Log.Warning($"App pool '{appPoolName}' not found");
                        return false;
                    }

                    // If no username, use LocalSystem to ensure Windows authentication works
                    if (string.IsNullOrEmpty(username))
                    {
                        // Only the identity type changes here. Any previously stored user name and
                        // password are left as they were.
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                        Log.Information($"App pool '{appPoolName}' set to LocalSystem identity");
                    }
                    else
                    {
                        // The user name and password are applied together with SpecificUser. Only
                        // the user name is logged, never the password.
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                        appPool.ProcessModel.UserName = username;
                        appPool.ProcessModel.Password = password;
                        Log.Information($"App pool '{appPoolName}' set to custom identity: {username}");
                    }
                    // Nothing is written to the IIS configuration until this call. An exception
                    // before it leaves the stored identity unchanged.
                    serverManager.CommitChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error updating app pool identity for '{appPoolName}'");
                return false;
            }
        }

        /// <summary>
        /// Starts an application pool.
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <returns>True if start was successful</returns>
        public static bool StartAppPool(string appPoolName)
        {
            // An empty name returns false without opening the IIS configuration. The same holds
            // for Stop, Recycle and the identity update.
            if (string.IsNullOrEmpty(appPoolName))
            {
                return false;
            }

            try
            {
                using (var serverManager = new ServerManager())
                {
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    if (appPool == null)
                    {
                        return false;
                    }

                    // A pool that is already started returns true without calling Start, so
                    // repeated calls have no further effect.
                    if (appPool.State == ObjectState.Started)
                    {
                        return true;
                    }

                    // Success means Start did not throw. The resulting state is not read back.
                    appPool.Start();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error starting app pool '{appPoolName}'");
                return false;
            }
        }

        /// <summary>
        /// Stops an application pool.
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <returns>True if stop was successful</returns>
        public static bool StopAppPool(string appPoolName)
        {
            if (string.IsNullOrEmpty(appPoolName))
            {
                return false;
            }

            try
            {
                using (var serverManager = new ServerManager())
                {
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    if (appPool == null)
                    {
                        return false;
                    }

                    // A pool that is already stopped returns true without calling Stop, so
                    // repeated calls have no further effect.
                    if (appPool.State == ObjectState.Stopped)
                    {
                        return true;
                    }

                    // Success means Stop did not throw. The resulting state is not read back.
                    appPool.Stop();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error stopping app pool '{appPoolName}'");
                return false;
            }
        }

        /// <summary>
        /// Recycles an application pool (stop and start).
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <returns>True if recycle was successful</returns>
        public static bool RecycleAppPool(string appPoolName)
        {
            if (string.IsNullOrEmpty(appPoolName))
            {
                return false;
            }

            try
            {
                using (var serverManager = new ServerManager())
                {
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    if (appPool == null)
                    {
                        return false;
                    }

                    // Recycle is called whatever the current state. Any exception it raises is
                    // logged and reported as false.
                    appPool.Recycle();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error recycling app pool '{appPoolName}'");
                return false;
            }
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Formats a Windows account name for display.
        /// Converts special accounts like LocalSystem to friendly names.
        /// </summary>
        /// <param name="accountName">Raw account name from service/app pool</param>
        /// <returns>Formatted display name</returns>
        public static string FormatAccountForDisplay(string accountName)
        {
            // Null and empty both display as "Unknown".
            if (string.IsNullOrEmpty(accountName))
            {
                return "Unknown";
            }

            // Normalize common system account names
            if (accountName.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
            {
                return "Local System";
            }

            // Any name containing LocalSystem in any case maps to the same label, not only an
            // exact match.
            if (accountName.Contains("LocalSystem", StringComparison.OrdinalIgnoreCase))
            {
                return "Local System";
            }

            // The NT AUTHORITY forms must match the whole string. A name that only contains them
            // falls through and is returned unchanged.
            if (accountName.Equals(@"NT AUTHORITY\SYSTEM", StringComparison.OrdinalIgnoreCase))
            {
                return "Local System";
            }

            if (accountName.Equals(@"NT AUTHORITY\LOCAL SERVICE", StringComparison.OrdinalIgnoreCase))
            {
                return "Local Service";
            }

            if (accountName.Equals(@"NT AUTHORITY\NETWORK SERVICE", StringComparison.OrdinalIgnoreCase))
            {
                return "Network Service";
            }

            if (accountName.Equals("ApplicationPoolIdentity", StringComparison.OrdinalIgnoreCase))
            {
                return "Application Pool Identity";
            }

            return accountName;
        }

        /// <summary>
        /// Determines if an account is a built-in system account that may cause issues
        /// with Negotiate (Windows) authentication.
        /// </summary>
        /// <param name="accountName">Account name to check</param>
        /// <returns>True if this is a system account</returns>
        public static bool IsSystemAccount(string accountName)
        {
            // Null or empty never counts as a system account, so HasPotentialWindowsAuthIssue then
            // depends only on the pool identity.
            if (string.IsNullOrEmpty(accountName))
            {
                return false;
            }

            // Upper-casing once makes every check below case-insensitive. Matching is by
            // substring, so any name that merely contains one of these tokens counts as a system
            // account. Both the spaced and unspaced forms are listed, so the display names from
            // FormatAccountForDisplay are recognised as well.
            string upper = accountName.ToUpperInvariant();
            return upper.Contains("LOCALSYSTEM") ||
                   upper.Contains("LOCAL SYSTEM") ||
                   upper.Contains("LOCALSERVICE") || upper.Contains("LOCAL SERVICE") ||
                   upper.Contains("NETWORKSERVICE") || upper.Contains("NETWORK SERVICE") ||
                   upper.Contains(@"NT AUTHORITY\SYSTEM") ||
                   upper.Contains("APPLICATIONPOOLIDENTITY") ||
                   upper.Contains("APPLICATION POOL IDENTITY");
        }

        /// <summary>
        /// Determines if there are configuration issues that would prevent Windows authentication.
        /// </summary>
        /// <param name="serviceAccount">Windows service account name</param>
        /// <param name="appPoolIdentityType">IIS app pool identity type</param>
        /// <returns>True if there's a potential Windows auth issue</returns>
        public static bool HasPotentialWindowsAuthIssue(string serviceAccount, string appPoolIdentityType)
        {
            bool serviceUsesSystemAccount = IsSystemAccount(serviceAccount);
            // These exact, case-sensitive strings are the labels GetAppPoolIdentity returns.
            // "SpecificUser", "Not Found", "Error", "Unknown" and null all count as not a system
            // identity.
            bool appPoolUsesSystemIdentity = appPoolIdentityType == "LocalSystem" ||
                                              appPoolIdentityType == "LocalService" ||
                                              appPoolIdentityType == "NetworkService" ||
                                              appPoolIdentityType == "ApplicationPoolIdentity";

            // Potential issue: service running as LocalSystem but IIS worker process is separate
            // This causes Kerberos/Negotiate auth to fail
            return serviceUsesSystemAccount || appPoolUsesSystemIdentity;
        }

        #endregion
    }
}
