using valdetor.SuperLogging;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace valdetor.Installer
{
    /// <summary>
    /// Helper class for managing IIS websites.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class SiteMaintenanceHelper
    {
        /// <summary>
        /// Checks if a website exists in IIS and if its root application path exists on disk.
        /// </summary>
        /// <param name="siteName">The name of the website to check.</param>
        /// <returns>True if the site exists in IIS and its path exists on disk, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when siteName is null or empty.</exception>
        public static bool DoesSitePathExist(string siteName)
        {
            // Blank or whitespace-only names are rejected before IIS is queried, so a caller never
            // gets false merely because the argument was empty.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                throw new ArgumentException("Site name must be provided.", nameof(siteName));
            }

            // Every failure while reading the IIS configuration becomes false with a warning, so
            // callers can treat this as a plain existence test that does not throw for a missing
            // or unreadable site.
            try
            {
                // ServerManager reads the IIS configuration and must be disposed; each helper
                // opens its own instance rather than sharing one across calls.
                using (ServerManager serverManager = new ServerManager())
                {
                    // Find the site by name (case-insensitive)
                    var site = serverManager.Sites
                        .Cast<Site>()
                        .FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));

                    // If site not found
                    if (site == null)
                    {
                        // A missing site is a normal "no" answer here, unlike
                        // GetApplicationPhysicalPath, which throws for the same case.
                        return false;
                    }

                    // Get the root application "/"
                    var rootApp = site.Applications["/"];
                    if (rootApp == null)
                    {
                        return false;
                    }

                    // Get the root virtual directory "/"
                    var rootVirtualDir = rootApp.VirtualDirectories["/"];
                    if (rootVirtualDir == null)
                    {
                        return false;
                    }

                    // Get the physical path and check if it exists
                    string physicalPath = rootVirtualDir.PhysicalPath == null ? null : Environment.ExpandEnvironmentVariables(rootVirtualDir.PhysicalPath);
                    // Both the configured path and the folder on disk must be present; a site
                    // whose root folder was deleted still counts as missing.
                    return !string.IsNullOrWhiteSpace(physicalPath) && Directory.Exists(physicalPath);
                }
            }
            catch (Exception ex)
            {
                // Log any exceptions from IIS API access
                Log.Warning($"Error checking IIS site '{siteName}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Retrieves the physical path of the root application for a given website.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <returns>The physical path of the root application (e.g., "C:\inetpub\wwwroot\WebsiteName").</returns>
        /// <exception cref="ArgumentException">Thrown when siteName is null or empty.</exception>
        /// <exception cref="KeyNotFoundException">Thrown when the site or its path is not found.</exception>
        public static string GetApplicationPhysicalPath(string siteName)
        {
            // Same name rule as DoesSitePathExist, but lookup failures below surface as
            // KeyNotFoundException instead of false.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                throw new ArgumentException("Site name must be provided.", nameof(siteName));
            }

            // The site is matched case-insensitively, so "Default Web Site" and "default web site"
            // resolve to the same entry.
            using (ServerManager serverManager = new ServerManager())
            {
                // Find the site by name
                var site = serverManager.Sites
                    .Cast<Site>()
                    .FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));

                if (site == null)
                {
                    // Callers that only need a yes or no should use DoesSitePathExist, which does
                    // not throw for this case.
                    throw new KeyNotFoundException($"Site '{siteName}' not found.");
                }

                // Get the root application (/)
                var rootApp = site.Applications["/"];
                if (rootApp == null)
                {
                    throw new KeyNotFoundException($"Application root not found for site '{siteName}'.");
                }

                // Get the root virtual directory (/)
                var rootVirtualDir = rootApp.VirtualDirectories["/"];
                if (rootVirtualDir == null)
                {
                    // The returned path is taken from the root virtual directory with its
                    // environment variables expanded and is not checked against the disk.
                    throw new KeyNotFoundException("Virtual directory not found for application root.");
                }

                // Return the physical path
                return rootVirtualDir.PhysicalPath == null ? null : Environment.ExpandEnvironmentVariables(rootVirtualDir.PhysicalPath);
            }
        }

        /// <summary>
        /// Gets the application pool name of a given site.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <returns>The application pool name of the given website.</returns>
        /// <exception cref="ArgumentException">Thrown when siteName is null or empty.</exception>
        /// <exception cref="Exception">Thrown when the site or its application pool is not found.</exception>
        public static string GetAppPoolNameFromSite(string siteName)
        {
            // Blank names fail here before any IIS lookup.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                throw new ArgumentException("Site name must be provided.", nameof(siteName));
            }

            using (ServerManager serverManager = new ServerManager())
            {
                // Find the target site using LINQ
                var site = serverManager.Sites.Cast<Site>().FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));
                // An unknown site is reported as KeyNotFoundException, matching the other lookup
                // helpers.
                if (site is null)
                {
                    throw new KeyNotFoundException($"Site '{siteName}' not found.");
                }

                // Get the root application
                var application = site.Applications["/"];
                // A site without a root application throws a general Exception here rather than
                // KeyNotFoundException, so callers catching only KeyNotFoundException will not see
                // this case.
                if (application is null)
                {
                    throw new Exception($"Root application not found for site '{siteName}'.");
                }

                // The pool name comes from the root application only; pools assigned to child
                // applications are not considered.
                return application.ApplicationPoolName;
            }
        }

        /// <summary>
        /// Takes a website offline by creating an app_offline.htm file.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <param name="progress">Optional progress reporter for status updates.</param>
        /// <returns>The path to the created app_offline.htm file, or null if creation failed.</returns>
        public static async Task<string> TakeSiteOfflineAsync(string siteName, IProgress<string> progress)
        {
            // Argument and lookup failures throw, while pool state problems further down are
            // reported through progress and end in a null return.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                throw new ArgumentException("Site name must be provided.", nameof(siteName));
            }

            // The pool name is resolved through the site first, so an unknown site throws
            // KeyNotFoundException before any pool is touched.
            string appPoolName = GetAppPoolNameFromSite(siteName);
            if (string.IsNullOrWhiteSpace(appPoolName))
            {
                throw new ArgumentException("App pool name couldn't be found.", nameof(appPoolName));
            }

            // This ServerManager is disposed before the wait starts, because
            // WaitForAppPoolStateAsync reopens the configuration to read a fresh state.
            using (ServerManager serverManager = new ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool is null)
                {
                    // Null signals that nothing was changed and no offline file was written.
                    progress?.Report($"Application pool '{appPoolName}' not found.");
                    return null;
                }
                progress?.Report("Stopping the application pool...");
                // The pool is stopped before the offline file is written so no worker process is
                // still serving requests while the site content changes.
                appPool.Stop();
            }

            // Wait for app pool to stop before writing file
            if (!await WaitForAppPoolStateAsync(appPoolName, ObjectState.Stopped, progress))
            {
                // The offline file is never written when the pool fails to stop within the default
                // 30 seconds, so the site stays as it was.
                progress?.Report("Application pool did not stop in time.");
                using (ServerManager serverManager = new ServerManager())
                {
                    serverManager.ApplicationPools[appPoolName]?.Start();
                }
                return null;
            }
            progress?.Report("Application pool stopped.");

            // Create app_offline.htm file
            string targetFilePath;
            try
            {
                targetFilePath = await WriteSiteOfflineFileAsync(siteName, progress);
            }
            catch
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    serverManager.ApplicationPools[appPoolName]?.Start();
                }
                throw;
            }
            progress?.Report("Site taken offline.");

            // A fresh ServerManager is used because the earlier instance was disposed before the
            // wait.
            using (ServerManager serverManager = new ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool is null)
                {
                    progress?.Report($"Application pool '{appPoolName}' not found when trying to start.");
                    // The offline file already exists at this point, so its path is still returned
                    // even though the pool could not be restarted.
                    return targetFilePath;
                }
                progress?.Report("Starting the application pool...");
                // The pool is restarted so IIS can serve app_offline.htm to visitors; a stopped
                // pool would not answer requests at all.
                appPool.Start();
            }

            // Wait for app pool to start (but don't fail if it doesn't in offline scenario)
            if (!await WaitForAppPoolStateAsync(appPoolName, ObjectState.Started, progress))
            {
                // A slow start is only reported; the method still returns the file path because
                // the site is offline either way.
                progress?.Report("Application pool did not start in time.");
            }
            else
            {
                progress?.Report("Application pool started successfully.");
            }

            // The caller needs this path to remove the file later, or it can call BringSiteOnline.
            return targetFilePath;
        }

        /// <summary>
        /// Waits for an application pool to reach a desired state.
        /// </summary>
        /// <param name="appPoolName">The name of the application pool.</param>
        /// <param name="desiredState">The desired state to wait for.</param>
        /// <param name="progress">Optional progress reporter for status updates.</param>
        /// <param name="timeoutMs">Maximum time to wait in milliseconds.</param>
        /// <param name="pollIntervalMs">Polling interval in milliseconds.</param>
        /// <returns>True if the app pool reached the desired state, false if timeout occurred.</returns>
        public static async Task<bool> WaitForAppPoolStateAsync(
            string appPoolName,
            ObjectState desiredState,
            IProgress<string> progress,
            int timeoutMs = 30000,
            int pollIntervalMs = 500)
        {
            // The timeout is measured against wall-clock time, so with the defaults the pool is
            // polled about 60 times (30000 / 500) before giving up.
            DateTime startTime = DateTime.Now;

            while ((DateTime.Now - startTime).TotalMilliseconds < timeoutMs)
            {
                // A new ServerManager is opened on every poll so the state is read again each time
                // instead of coming from an earlier snapshot.
                using (ServerManager serverManager = new ServerManager())
                {
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    // A pool that has disappeared is not treated as an error; it simply keeps the
                    // loop waiting until the timeout.
                    if (appPool != null && appPool.State == desiredState)
                    {
                        progress?.Report($"Application pool is now in state: {desiredState}");
                        return true;
                    }
                }
                // The delay comes after the check, so a pool that is already in the wanted state
                // returns at once without waiting.
                await Task.Delay(pollIntervalMs);
            }

            // On timeout this method only reports and returns false; what happens next is left to
            // the caller.
            progress?.Report($"Timed out waiting for application pool to reach state: {desiredState}");
            return false;
        }

        /// <summary>
        /// Creates an app_offline.htm file to take a website offline.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <param name="progress">Optional progress reporter for status updates.</param>
        /// <returns>The path to the created file.</returns>
        private static async Task<string> WriteSiteOfflineFileAsync(string siteName, IProgress<string> progress)
        {
            // Throws KeyNotFoundException when the site or its root directory cannot be resolved.
            string siteAppPath = GetApplicationPhysicalPath(siteName);
            string targetFilePath = Path.Combine(siteAppPath, "app_offline.htm");

            // Content of the app_offline.htm file
            string htmlContent = GetAppOfflineHtmlContent("The site is currently undergoing maintenance. Please try again shortly.");

            // Any existing app_offline.htm is overwritten.
            await File.WriteAllTextAsync(targetFilePath, htmlContent);

            progress?.Report("Site taken offline. Offline page saved to: " + targetFilePath);
            // Fixed three-second pause after the file is written, before the caller restarts the
            // pool.
            await Task.Delay(3000);

            return targetFilePath;
        }

        /// <summary>
        /// Gets the expected path of the app_offline.htm file for a site.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <returns>The full path to where app_offline.htm would be (or is).</returns>
        public static string GetAppOfflineFilename(string siteName)
        {
            // The path is computed even when no file exists, so callers can check for it or delete
            // it.
            string siteAppPath = GetApplicationPhysicalPath(siteName);
            string targetFilePath = Path.Combine(siteAppPath, "app_offline.htm");
            return targetFilePath;
        }

        /// <summary>
        /// Writes an app_offline.htm file with a custom message to take a site offline (synchronous).
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <param name="message">The message to display on the offline page.</param>
        /// <param name="progress">Optional progress reporter for status updates.</param>
        /// <returns>The path to the created file.</returns>
        public static string WriteSiteOfflineMessage(string siteName, string message, IProgress<string> progress)
        {
            // Unlike TakeSiteOfflineAsync, this writes the file without stopping or starting the
            // pool and never reports through progress.
            string siteAppPath = GetApplicationPhysicalPath(siteName);
            string targetFilePath = Path.Combine(siteAppPath, "app_offline.htm");
            string htmlContent = GetAppOfflineHtmlContent(message);
            // The message is inserted into the HTML as given.
            File.WriteAllText(targetFilePath, htmlContent);
            return targetFilePath;
        }

        /// <summary>
        /// Brings a site back online by removing the app_offline.htm file.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <param name="progress">Optional progress reporter for status updates.</param>
        public static void BringSiteOnline(string siteName, IProgress<string> progress)
        {
            // Throws when the site cannot be resolved, even if no offline file exists.
            string siteAppPath = GetApplicationPhysicalPath(siteName);
            string targetFilePath = Path.Combine(siteAppPath, "app_offline.htm");

            // A missing file is not an error, so calling this twice is harmless; the pool state is
            // left unchanged.
            if (File.Exists(targetFilePath))
            {
                File.Delete(targetFilePath);
                progress?.Report("Site brought online. app_offline.htm removed from: " + targetFilePath);
            }
        }

        /// <summary>
        /// Retrieves all URLs associated with a specific website.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <returns>An enumerable list of URLs (e.g., "http://localhost", "https://example.com").</returns>
        /// <exception cref="ArgumentException">Thrown when siteName is null or empty.</exception>
        /// <exception cref="KeyNotFoundException">Thrown when the site is not found.</exception>
        public static IEnumerable<string> GetSiteUrls(string siteName)
        {
            // Because this is an iterator, the argument check and site lookup run on first
            // enumeration, not when the method is called.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                throw new ArgumentException("Site name must be provided.", nameof(siteName));
            }

            // The ServerManager stays open until enumeration finishes or the enumerator is
            // disposed.
            using (ServerManager serverManager = new ServerManager())
            {
                // Retrieve the site by name using LINQ (case-insensitive)
                var site = serverManager.Sites
                    .Cast<Site>()
                    .FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));

                if (site == null)
                {
                    throw new KeyNotFoundException($"Site '{siteName}' not found.");
                }

                // Iterate through bindings
                foreach (var binding in site.Bindings)
                {
                    string protocol = binding.Protocol; // e.g., "http" or "https"
                    // IIS binding information has the form "ip:port:host", for example "*:8080:"
                    // gives ip "*", port "8080" and an empty host.
                    string info = binding.BindingInformation;
                    int hostSep = info.LastIndexOf(':');
                    int portSep = hostSep > 0 ? info.LastIndexOf(':', hostSep - 1) : -1;
                    if (portSep < 0)
                    {
                        continue;
                    }
                    string ip = info.Substring(0, portSep);
                    string port = info.Substring(portSep + 1, hostSep - portSep - 1);
                    string hostHeader = info.Substring(hostSep + 1);
                    string url;

                    // The host header takes priority, then a specific IP; wildcard bindings fall
                    // back to localhost.
                    if (!string.IsNullOrWhiteSpace(hostHeader))
                    {
                        url = $"{protocol}://{hostHeader}";
                    }
                    else if (ip != "0.0.0.0" && ip != "*")
                    {
                        url = $"{protocol}://{ip}";
                    }
                    else
                    {
                        url = $"{protocol}://localhost";
                    }

                    // Include port if it's non-standard (not 80 for HTTP, not 443 for HTTPS)
                    if (!((protocol == "http" && port == "80") || (protocol == "https" && port == "443")))
                    {
                        url += $":{port}";
                    }

                    yield return url;
                }
            }
        }

        /// <summary>
        /// Recycles the application pool for a given site.
        /// </summary>
        /// <param name="siteName">The name of the website.</param>
        /// <param name="progress">Optional progress reporter for status updates.</param>
        /// <returns>True if the recycle was successful, false otherwise.</returns>
        public static bool RecycleAppPool(string siteName, IProgress<string> progress)
        {
            // Every failure, including an unknown site, is logged and returned as false instead of
            // being thrown.
            try
            {
                string appPoolName = GetAppPoolNameFromSite(siteName);

                using (ServerManager serverManager = new ServerManager())
                {
                    var appPool = serverManager.ApplicationPools[appPoolName];
                    if (appPool is null)
                    {
                        progress?.Report($"Application pool '{appPoolName}' not found.");
                        return false;
                    }

                    progress?.Report($"Recycling application pool '{appPoolName}'...");
                    // Recycle keeps the pool running but replaces its worker process; it does not
                    // remove any app_offline.htm.
                    appPool.Recycle();
                    progress?.Report($"Application pool recycled successfully.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error recycling app pool for site '{siteName}'");
                progress?.Report($"Error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Generates HTML content for app_offline.htm with a custom message.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <returns>Complete HTML content for the offline page.</returns>
        private static string GetAppOfflineHtmlContent(string message)
        {
            // This is an interpolated verbatim string, so the CSS braces are doubled and the
            // quotes in attributes are written as "".
            return $@"<!DOCTYPE html>
<html>
<head>
    <title>Site Maintenance</title>
    <style>
        body {{
            font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;
            background-color: #f5f5f5;
            margin: 0;
            padding: 0;
            display: flex;
            justify-content: center;
            align-items: center;
            height: 100vh;
        }}
        .container {{
            text-align: center;
            background-color: white;
            padding: 40px;
            border-radius: 8px;
            box-shadow: 0 2px 10px rgba(0,0,0,0.1);
            max-width: 500px;
        }}
        h1 {{
            color: #333;
            margin-bottom: 20px;
        }}
        p {{
            color: #666;
            line-height: 1.6;
        }}
        .logo {{
            margin-bottom: 30px;
            font-size: 24px;
            font-weight: bold;
            color: #0066cc;
        }}
    </style>
</head>
<body>
    <div class=""container"">
        <div class=""logo"">valdetor</div>
        <h1>Site Maintenance</h1>
        <p>{message}</p>
    </div>
</body>
</html>";
        }
    }
}
