using Microsoft.Web.Administration;
using valdetor.SuperLogging;
using System.Security.Principal;
using CubeImageFolderSecurity = valdetor.Studio.Types.CubeImageFolderSecurity;

namespace dorroNix;

/// <summary>
/// Helper class for IIS installation operations (app pools, sites, bindings)
/// Provides methods to create, delete, and manage 4D cyraNex web sites
/// </summary>
public static class IISInstallHelper
{
    /// <summary>
    /// Default app pool name for 4D cyraNex
    /// </summary>
    public const string DefaultAppPoolName = "cyraNexAppPool";

    /// <summary>
    /// Default site name for 4D cyraNex
    /// </summary>
    public const string DefaultSiteName = "cyraNex";

    /// <summary>
    /// Create IIS application pool
    /// </summary>
    /// <param name="appPoolName">Name of the app pool to create</param>
    /// <param name="progress">Optional progress reporter</param>
    /// <returns>True if successful</returns>
    public static bool CreateAppPool(string appPoolName, IProgress<string>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(appPoolName))
        {
            throw new ArgumentException("App pool name cannot be null or empty", nameof(appPoolName));
        }

        try
        {
            using var serverManager = new ServerManager();

            // Check if app pool already exists
            var existingAppPool = serverManager.ApplicationPools[appPoolName];
            // An existing pool is left as it is and counts as success, so its settings are not
            // brought into line with the ones below.
            if (existingAppPool != null)
            {
                progress?.Report($"App pool '{appPoolName}' already exists");
                return true;
            }

            progress?.Report($"Creating app pool '{appPoolName}'...");

            // Add new app pool
            var appPool = serverManager.ApplicationPools.Add(appPoolName);
            // An empty runtime version means no managed CLR is loaded. ASP.NET Core runs its own
            // host process.
            appPool.ManagedRuntimeVersion = ""; // No managed code (ASP.NET Core)
            appPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
            // LocalSystem is the default identity here; UpdateAppPoolIdentity can later change it
            // to a specific user.
            appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
            // Set idle timeout to 0 (never stop the app pool due to inactivity)
            appPool.ProcessModel.IdleTimeout = TimeSpan.Zero;
            appPool.Enable32BitAppOnWin64 = false;
            // AlwaysRunning, together with no idle timeout and no periodic recycle, keeps the
            // worker process running without waiting for a first request.
            appPool.StartMode = StartMode.AlwaysRunning;
            appPool.Recycling.PeriodicRestart.Time = TimeSpan.Zero; // Disable periodic recycling

            // Commit changes
            serverManager.CommitChanges();

            progress?.Report($"App pool '{appPoolName}' created successfully");
            Log.Information($"Created IIS app pool: {appPoolName}");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error creating app pool '{appPoolName}'");
            progress?.Report($"ERROR creating app pool: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Create IIS website
    /// </summary>
    /// <param name="siteName">Name of the site</param>
    /// <param name="physicalPath">Physical path to web files</param>
    /// <param name="appPoolName">Name of the app pool to use</param>
    /// <param name="port">Port number (default: 80)</param>
    /// <param name="hostname">Hostname (optional, leave empty for localhost or IP binding)</param>
    /// <param name="progress">Optional progress reporter</param>
    /// <returns>True if successful</returns>
    public static bool CreateSite(
        string siteName,
        string physicalPath,
        string appPoolName,
        int port = 80,
        string hostname = "",
        IProgress<string>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(siteName))
        {
            throw new ArgumentException("Site name cannot be null or empty", nameof(siteName));
        }

        if (string.IsNullOrWhiteSpace(physicalPath))
        {
            throw new ArgumentException("Physical path cannot be null or empty", nameof(physicalPath));
        }

        if (string.IsNullOrWhiteSpace(appPoolName))
        {
            throw new ArgumentException("App pool name cannot be null or empty", nameof(appPoolName));
        }

        try
        {
            // Ensure physical path exists
            if (!Directory.Exists(physicalPath))
            {
                progress?.Report($"Creating directory: {physicalPath}");
                Directory.CreateDirectory(physicalPath);
            }

            using var serverManager = new ServerManager();

            // Check if site already exists
            var existingSite = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
            // Site names are matched case-insensitively. An existing site returns success without
            // checking its path, pool or binding.
            if (existingSite != null)
            {
                progress?.Report($"Site '{siteName}' already exists");
                return true;
            }

            // Ensure app pool exists
            var appPool = serverManager.ApplicationPools[appPoolName];
            if (appPool == null)
            {
                progress?.Report($"App pool '{appPoolName}' not found. Creating it first...");
                // Create app pool if it doesn't exist
                serverManager.ApplicationPools.Add(appPoolName);
                serverManager.CommitChanges();
            }

            // Create binding info
            string bindingInfo = $"*:{port}:{hostname}";
            string bindingDescription = string.IsNullOrEmpty(hostname)
                ? $"port {port}"
                : $"{hostname}:{port}";

            progress?.Report($"Creating site '{siteName}' on {bindingDescription}...");

            // Create site
            var site = serverManager.Sites.Add(siteName, "http", bindingInfo, physicalPath);
            // ApplicationDefaults covers applications added later; the root "/" application needs
            // its own pool setting below.
            site.ApplicationDefaults.ApplicationPoolName = appPoolName;

            // Configure virtual directory (root application)
            var application = site.Applications["/"];
            application.ApplicationPoolName = appPoolName;

            // Commit changes
            serverManager.CommitChanges();

            progress?.Report($"Site '{siteName}' created successfully");
            Log.Information($"Created IIS site: {siteName} at {physicalPath} with binding {bindingDescription}");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error creating site '{siteName}'");
            progress?.Report($"ERROR creating site: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Add HTTP binding to existing site
    /// </summary>
    /// <param name="siteName">Name of the site</param>
    /// <param name="port">Port number</param>
    /// <param name="hostname">Hostname (optional)</param>
    /// <param name="progress">Optional progress reporter</param>
    /// <returns>True if successful</returns>
    public static bool AddHttpBinding(string siteName, int port, string hostname = "", IProgress<string>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(siteName))
        {
            throw new ArgumentException("Site name cannot be null or empty", nameof(siteName));
        }

        try
        {
            using var serverManager = new ServerManager();

            var site = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                progress?.Report($"Site '{siteName}' not found");
                return false;
            }

            string bindingInfo = $"*:{port}:{hostname}";

            // Check if binding already exists
            if (site.Bindings.Any(b => b.Protocol == "http" && b.BindingInformation == bindingInfo))
            {
                progress?.Report($"HTTP binding on port {port} already exists");
                return true;
            }

            progress?.Report($"Adding HTTP binding on port {port}...");

            // Add binding
            site.Bindings.Add(bindingInfo, "http");

            serverManager.CommitChanges();

            progress?.Report("HTTP binding added successfully");
            Log.Information($"Added HTTP binding to {siteName}: port {port}");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error adding HTTP binding to '{siteName}'");
            progress?.Report($"ERROR adding binding: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Add HTTPS binding to existing site
    /// </summary>
    /// <param name="siteName">Name of the site</param>
    /// <param name="port">Port number</param>
    /// <param name="certThumbprint">Certificate thumbprint</param>
    /// <param name="hostname">Hostname (optional)</param>
    /// <param name="progress">Optional progress reporter</param>
    /// <returns>True if successful</returns>
    public static bool AddHttpsBinding(
        string siteName,
        int port,
        string certThumbprint,
        string hostname = "",
        IProgress<string>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(siteName))
        {
            throw new ArgumentException("Site name cannot be null or empty", nameof(siteName));
        }

        if (string.IsNullOrWhiteSpace(certThumbprint))
        {
            throw new ArgumentException("Certificate thumbprint cannot be null or empty", nameof(certThumbprint));
        }

        try
        {
            using var serverManager = new ServerManager();

            var site = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                progress?.Report($"Site '{siteName}' not found");
                return false;
            }

            string bindingInfo = $"*:{port}:{hostname}";

            // Check if binding already exists
            if (site.Bindings.Any(b => b.Protocol == "https" && b.BindingInformation == bindingInfo))
            {
                progress?.Report($"HTTPS binding on port {port} already exists");
                return true;
            }

            progress?.Report($"Adding HTTPS binding on port {port}...");

            // Convert thumbprint to byte array
            byte[] certHash = StringToByteArray(certThumbprint.Replace(" ", ""));

            // Add binding with certificate
            var binding = site.Bindings.Add(bindingInfo, certHash, "MY", SslFlags.None);
            binding.Protocol = "https";

            serverManager.CommitChanges();

            progress?.Report("HTTPS binding added successfully");
            Log.Information($"Added HTTPS binding to {siteName}: port {port}");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error adding HTTPS binding to '{siteName}'");
            progress?.Report($"ERROR adding HTTPS binding: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Delete IIS website
    /// </summary>
    /// <param name="siteName">Name of the site to delete</param>
    /// <param name="progress">Optional progress reporter</param>
    /// <returns>True if successful</returns>
    public static bool DeleteSite(string siteName, IProgress<string>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(siteName))
        {
            throw new ArgumentException("Site name cannot be null or empty", nameof(siteName));
        }

        try
        {
            using var serverManager = new ServerManager();

            var site = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
            // A missing site counts as success, so repeated uninstalls do not fail.
            if (site == null)
            {
                progress?.Report($"Site '{siteName}' not found (already deleted?)");
                return true; // Already deleted, consider success
            }

            progress?.Report($"Deleting site '{siteName}'...");

            // Delete site
            serverManager.Sites.Remove(site);

            // Commit changes
            serverManager.CommitChanges();

            progress?.Report($"Site '{siteName}' deleted successfully");
            Log.Information($"Deleted IIS site: {siteName}");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error deleting site '{siteName}'");
            progress?.Report($"ERROR deleting site: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Delete IIS application pool
    /// </summary>
    /// <param name="appPoolName">Name of the app pool to delete</param>
    /// <param name="progress">Optional progress reporter</param>
    /// <returns>True if successful</returns>
    public static bool DeleteAppPool(string appPoolName, IProgress<string>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(appPoolName))
        {
            throw new ArgumentException("App pool name cannot be null or empty", nameof(appPoolName));
        }

        try
        {
            using var serverManager = new ServerManager();

            var appPool = serverManager.ApplicationPools[appPoolName];
            // A missing pool counts as success, so this step can be repeated safely.
            if (appPool == null)
            {
                progress?.Report($"App pool '{appPoolName}' not found (already deleted?)");
                return true; // Already deleted, consider success
            }

            // Stop app pool if running
            if (appPool.State == ObjectState.Started || appPool.State == ObjectState.Starting)
            {
                progress?.Report($"Stopping app pool '{appPoolName}'...");
                appPool.Stop();
            }

            progress?.Report($"Deleting app pool '{appPoolName}'...");

            // Delete app pool
            ((ConfigurationElementCollectionBase<ApplicationPool>)serverManager.ApplicationPools).Remove(appPool);

            // Commit changes
            serverManager.CommitChanges();

            progress?.Report($"App pool '{appPoolName}' deleted successfully");
            Log.Information($"Deleted IIS app pool: {appPoolName}");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error deleting app pool '{appPoolName}'");
            progress?.Report($"ERROR deleting app pool: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Check if app pool exists
    /// </summary>
    public static bool AppPoolExists(string appPoolName)
    {
        if (string.IsNullOrWhiteSpace(appPoolName))
        {
            return false;
        }

        try
        {
            using var serverManager = new ServerManager();
            // Returns false, not an exception, when the configuration cannot be read; a false
            // result does not always mean the pool is missing.
            return serverManager.ApplicationPools[appPoolName] != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Check if site exists
    /// </summary>
    public static bool SiteExists(string siteName)
    {
        if (string.IsNullOrWhiteSpace(siteName))
        {
            return false;
        }

        try
        {
            using var serverManager = new ServerManager();
            // The match is case-insensitive, the same rule the create and delete methods use.
            return serverManager.Sites.Cast<Site>().Any(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Start site
    /// </summary>
    public static bool StartSite(string siteName, IProgress<string>? progress = null)
    {
        try
        {
            using var serverManager = new ServerManager();

            var site = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                progress?.Report($"Site '{siteName}' not found");
                return false;
            }

            // A site in Starting or Stopping state still gets Start called on it. There is no name
            // check here, so a null name throws inside the try and returns false.
            if (site.State == ObjectState.Started)
            {
                progress?.Report($"Site '{siteName}' is already running");
                return true;
            }

            progress?.Report($"Starting site '{siteName}'...");
            site.Start();
            progress?.Report($"Site '{siteName}' started");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error starting site '{siteName}'");
            progress?.Report($"ERROR starting site: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Start app pool
    /// </summary>
    public static bool StartAppPool(string appPoolName, IProgress<string>? progress = null)
    {
        try
        {
            using var serverManager = new ServerManager();

            var appPool = serverManager.ApplicationPools[appPoolName];
            if (appPool == null)
            {
                progress?.Report($"App pool '{appPoolName}' not found");
                return false;
            }

            // Only Started is treated as running; Starting still gets Start called.
            if (appPool.State == ObjectState.Started)
            {
                progress?.Report($"App pool '{appPoolName}' is already running");
                return true;
            }

            progress?.Report($"Starting app pool '{appPoolName}'...");
            appPool.Start();
            progress?.Report($"App pool '{appPoolName}' started");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error starting app pool '{appPoolName}'");
            progress?.Report($"ERROR starting app pool: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Get app pool identity account SID for ACL configuration
    /// </summary>
    /// <param name="appPoolName">Name of the app pool</param>
    /// <returns>SecurityIdentifier of the app pool identity</returns>
    public static SecurityIdentifier? GetAppPoolAccount(string appPoolName)
    {
        // Unlike the other methods, this one does not catch exceptions, so a ServerManager failure
        // reaches the caller.
        using var serverManager = new ServerManager();
        var appPool = serverManager.ApplicationPools[appPoolName];
        if (appPool == null)
        {
            return null;
        }

        // ApplicationPoolIdentity uses the app pool name as the virtual account
        return appPool.ProcessModel.IdentityType switch
        {
            ProcessModelIdentityType.LocalSystem => null,
            ProcessModelIdentityType.LocalService => new SecurityIdentifier(WellKnownSidType.LocalServiceSid, (SecurityIdentifier?)null),
            ProcessModelIdentityType.NetworkService => new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, (SecurityIdentifier?)null),
            ProcessModelIdentityType.ApplicationPoolIdentity => CubeImageFolderSecurity.AccountNamed($@"IIS AppPool\{appPoolName}"),
            _ => CubeImageFolderSecurity.AccountNamed(appPool.ProcessModel.UserName)
        };
    }

    /// <summary>
    /// Update app pool identity to use a specific user account
    /// </summary>
    /// <param name="appPoolName">Name of the app pool</param>
    /// <param name="username">Username (DOMAIN\User or local user). If null or empty, uses LocalSystem.</param>
    /// <param name="password">Password (ignored if username is null/empty)</param>
    /// <returns>True if successful</returns>
    public static bool UpdateAppPoolIdentity(string appPoolName, string? username, string? password)
    {
        if (string.IsNullOrWhiteSpace(appPoolName))
        {
            throw new ArgumentException("App pool name cannot be null or empty", nameof(appPoolName));
        }

        try
        {
            using var serverManager = new ServerManager();

            var appPool = serverManager.ApplicationPools[appPoolName];
            if (appPool == null)
            {
                Log.Warning($"App pool '{appPoolName}' not found");
                return false;
            }

            // If username is empty or null, use LocalSystem
            if (string.IsNullOrEmpty(username))
            {
                appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                Log.Information($"App pool '{appPoolName}' set to LocalSystem identity");
            }
            else
            {
                // Use custom identity
                appPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                appPool.ProcessModel.UserName = username;
                // The password is stored in the pool configuration as given; a null value is
                // passed through unchanged.
                appPool.ProcessModel.Password = password;
                Log.Information($"App pool '{appPoolName}' set to custom identity: {username}");
            }

            serverManager.CommitChanges();
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error updating app pool identity for '{appPoolName}'");
            return false;
        }
    }

    /// <summary>
    /// Update site binding (hostname, port, SSL certificate)
    /// Removes all existing bindings and creates a new one
    /// </summary>
    /// <param name="siteName">Name of the site</param>
    /// <param name="hostname">Hostname (use "localhost" for default)</param>
    /// <param name="port">Port number</param>
    /// <param name="certThumbprint">Certificate thumbprint for HTTPS, or null/empty for HTTP</param>
    /// <returns>True if successful</returns>
    public static bool UpdateSiteBinding(string siteName, string hostname, int port, string? certThumbprint)
    {
        if (string.IsNullOrWhiteSpace(siteName))
        {
            throw new ArgumentException("Site name cannot be null or empty", nameof(siteName));
        }

        bool useHttps = !string.IsNullOrWhiteSpace(certThumbprint);

        try
        {
            using var serverManager = new ServerManager();

            var site = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                Log.Warning($"Site '{siteName}' not found");
                return false;
            }

            // Remove all existing bindings (collect first to avoid collection modified exception)
            var bindingsToRemove = site.Bindings.ToList();
            // All bindings are removed before the new one is added, and both steps are saved by
            // one CommitChanges. If anything throws before the commit, nothing is saved and the
            // old bindings stay in place.
            foreach (var binding in bindingsToRemove)
            {
                site.Bindings.Remove(binding);
            }

            // Create binding info string (*:port:hostname)
            string bindingInfo = $"*:{port}:{(hostname == "localhost" ? "" : hostname)}";

            if (useHttps)
            {
                // Add HTTPS binding with certificate
                byte[] certHash = StringToByteArray((certThumbprint ?? "").Replace(" ", ""));
                // The certificate is looked up by its hash in the machine "MY" (Personal) store.
                // Protocol is then set to "https", because this Add overload is given no protocol.
                var binding = site.Bindings.Add(bindingInfo, certHash, "MY", SslFlags.None);
                binding.Protocol = "https";
                serverManager.CommitChanges();
                Log.Information($"Updated binding on site '{siteName}': https://{hostname}:{port}");
            }
            else
            {
                // Add HTTP binding
                site.Bindings.Add(bindingInfo, "http");
                serverManager.CommitChanges();
                Log.Information($"Updated binding on site '{siteName}': http://{hostname}:{port}");
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error updating site binding for '{siteName}'");
            return false;
        }
    }

    /// <summary>
    /// Convert hex string to byte array
    /// </summary>
    private static byte[] StringToByteArray(string hex)
    {
        int numberChars = hex.Length;
        byte[] bytes = new byte[numberChars / 2];
        for (int i = 0; i < numberChars; i += 2)
        {
            // Parses two hex digits per byte, so a 40-digit thumbprint yields 20 bytes. An odd
            // length makes the last Substring throw, and a non-hex digit makes Convert.ToByte
            // throw; callers strip spaces first, and the caller's catch turns either error into a
            // false result.
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        }
        return bytes;
    }

    /// <summary>
    /// Get HTTPS binding information for a site
    /// </summary>
    /// <param name="siteName">Site name to check</param>
    /// <returns>Hostname and port if HTTPS binding exists, null otherwise</returns>
    public static HttpsBindingInfo? GetHttpsBinding(string siteName)
    {
        if (string.IsNullOrWhiteSpace(siteName))
        {
            return null;
        }

        try
        {
            using var serverManager = new ServerManager();

            var site = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                return null;
            }

            // Look for HTTPS binding
            var httpsBinding = site.Bindings.FirstOrDefault(b => b.Protocol == "https");

            if (httpsBinding == null)
            {
                return null;
            }

            // Parse binding information (format: *:443:hostname)
            var bindingInfo = httpsBinding.BindingInformation.Split(':');
            // BindingInformation is "address:port:host". A binding with no host part yields 443
            // only if the port segment is missing; a non-numeric port makes int.Parse throw, and
            // the catch then returns null.
            int port = bindingInfo.Length > 1 ? int.Parse(bindingInfo[bindingInfo.Length > 2 ? bindingInfo.Length - 2 : 1]) : 443;
            // An empty hostname means the binding matches any host header.
            string hostname = bindingInfo.Length > 2 ? bindingInfo[bindingInfo.Length - 1] : "";

            return new HttpsBindingInfo
            {
                Hostname = hostname,
                Port = port
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error getting HTTPS binding for '{siteName}'");
            return null;
        }
    }
}

/// <summary>
/// HTTPS binding information
/// </summary>
public class HttpsBindingInfo
{
    /// <summary>
    /// Hostname for the binding
    /// </summary>
    public string Hostname { get; set; } = "";

    /// <summary>
    /// Port number for HTTPS
    /// </summary>
    public int Port { get; set; } = 443;
}
