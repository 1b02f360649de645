using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace dorroNix
{
	/// <summary>
	/// Looks sites up by name case-insensitively and always opens a fresh ServerManager, so each
	/// call sees the configuration as it is on disk at that moment.
	/// </summary>
	public class SiteMaintenanceHelper
	{
		/// <summary>
		/// Returns false instead of throwing when the site, its root application or its root
		/// virtual directory is missing, so callers can probe before acting.
		/// </summary>
		public static bool DoesSitePathExist ( string siteName )
		{
			if ( string.IsNullOrWhiteSpace ( siteName ) )
				throw new ArgumentException ( "Site name must be provided.", nameof ( siteName ) );

			using ( var serverManager = new ServerManager () )
			{
				var site = serverManager.Sites
					.Cast<Site> ()
					.FirstOrDefault ( s => s.Name.Equals ( siteName, StringComparison.OrdinalIgnoreCase ) );

				if ( site == null )
					return false; // Site doesn't exist

				var app = site.Applications[ "/" ];
				if ( app == null )
					return false; // No application mapped

				var vDir = app.VirtualDirectories[ "/" ];
				if ( vDir == null)
					return false; // No virtual directory

				var path = vDir.PhysicalPath == null ? null : Environment.ExpandEnvironmentVariables ( vDir.PhysicalPath );
				// A configured path is not enough: the directory must also exist on disk, so a
				// site whose folder was deleted counts as absent.
				return !string.IsNullOrWhiteSpace ( path ) 
					&& Directory.Exists ( path );
			}
		}

		/// <summary>
		/// Unlike DoesSitePathExist, every missing step throws KeyNotFoundException. The returned
		/// path is not checked against the disk.
		/// </summary>
		public static string GetApplicationPhysicalPath ( string siteName )
		{
			if ( string.IsNullOrWhiteSpace ( siteName ) )
				throw new ArgumentException ( "Site name must be provided.", nameof ( siteName ) );

			using ( var serverManager = new ServerManager () )
			{
				var site = serverManager.Sites
					.Cast<Site> ()
					.FirstOrDefault ( s => s.Name.Equals ( siteName, StringComparison.OrdinalIgnoreCase ) );

				if ( site == null )
					throw new KeyNotFoundException ( $"Site '{siteName}' not found." );

				var app = site.Applications[ "/" ];
				if ( app == null )
					throw new KeyNotFoundException ( $"Application root not found for site '{siteName}'." );

				var vDir = app.VirtualDirectories[ "/" ];
				if ( vDir == null)
					throw new KeyNotFoundException ( $"Virtual directory not found for application root." );

				return vDir.PhysicalPath == null ? null : Environment.ExpandEnvironmentVariables ( vDir.PhysicalPath );
			}
		}

		/// <summary>
		/// Takes a website offline by writing an app_offline.htm file to the site's root directory.
		/// Uses the AppOflineFileHelper class to generate the offline page content.
		/// </summary>
		/// <param name="siteName">Name of the site to take offline</param>
		/// <param name="progress">Progress reporting interface</param>
		/// <returns>The path to the app_offline.htm file that was created</returns>
		/// <exception cref="ArgumentException">Thrown when site name is not provided</exception>
		/// <exception cref="Exception">Thrown when the site or physical path cannot be found</exception>
		public static async Task<string> TakeSiteOfflineByCopyingFileAsync(string siteName, IProgress<string> progress)
		{
			string targetFilePath = GetAppOfflineFilename(siteName);

			// An empty message is passed, so the offline page carries whatever default text the
			// generator produces for an empty message.
			string fileContent = AppOflineFileHelper.GetAppOflineFileContent ("");
			await File.WriteAllTextAsync(targetFilePath, fileContent);
			progress?.Report($"Site taken offline. Offline page saved to: {targetFilePath}");
			// Holds the caller for three seconds after the file is written, giving the host time
			// to notice app_offline.htm before the caller moves on.
			await Task.Delay(3000);
			return targetFilePath;
		}


		/// <summary>
		/// Always resolves to app_offline.htm directly under the root virtual directory's physical
		/// path; the offline, message and online methods must all agree on this one file.
		/// </summary>
		public static string GetAppOfflineFilename ( string siteName )
		{
			var physicalPath = GetApplicationPhysicalPath ( siteName );

			// GetApplicationPhysicalPath throws when the site cannot be resolved, so this only
			// catches a root directory that has no path set.
			if ( physicalPath == null )
				throw new Exception ( $"Physical path not found for site: {siteName}" );

			string targetFilePath = Path.Combine ( physicalPath, "app_offline.htm" );

			return targetFilePath;
		}


		/// <summary>
		/// Takes a website offline by stopping its application pool and writing an app_offline.htm file
		/// to the site's root directory. After writing the file, restarts the application pool.
		/// </summary>
		/// <param name="siteName">Name of the site to take offline</param>
		/// <param name="progress">Progress reporting interface</param>
		/// <returns>The path to the app_offline.htm file that was created</returns>
		/// <exception cref="ArgumentException">Thrown when site name is not provided</exception>
		/// <exception cref="Exception">Thrown when the site, app pool, or physical path cannot be found</exception>
		public static async Task<string> TakeSiteOfflineAsync(string siteName, IProgress<string> progress)
		{
			if (string.IsNullOrWhiteSpace(siteName))
				throw new ArgumentException("Site name must be provided.", nameof(siteName));

			// A missing site or root application throws here before any pool is touched; only a
			// blank pool name reaches the ArgumentException below.
			var appPoolName = GetAppPoolNameFromSite(siteName);
			if (string.IsNullOrWhiteSpace(appPoolName))
				throw new ArgumentException("App pool name couldn't be found.", nameof(appPoolName));

			using (var serverManager = new ServerManager())
			{
				var appPool = serverManager.ApplicationPools[appPoolName];
				if (appPool == null)
				{
					progress?.Report($"Application pool '{appPoolName}' not found.");
					// Returns null rather than throwing when the pool is missing or will not stop,
					// so callers must treat null as "site not taken offline".
					return null;
				}

				progress?.Report("Stopping the application pool...");
				// The pool is stopped before the file is written so no worker process holds files
				// in the site folder during the write.
				appPool.Stop();
			}

			bool stopped = await WaitForAppPoolStateAsync(appPoolName, ObjectState.Stopped, progress);

			if (!stopped)
			{
				progress?.Report("Application pool did not stop in time.");
				TryStartAppPool(appPoolName, progress);
				return null;
			}

			progress?.Report("Application pool stopped.");

			// This call waits three seconds more, so the pool stays stopped for at least that long
			// after the file appears.
			string targetFilePath;
			try
			{
				targetFilePath = await TakeSiteOfflineByCopyingFileAsync(siteName, progress);
			}
			catch
			{
				TryStartAppPool(appPoolName, progress);
				throw;
			}

			progress?.Report("Site taken offline.");

			using (var serverManager = new ServerManager())
			{
				var appPool = serverManager.ApplicationPools[appPoolName];
				if (appPool == null)
				{
					progress?.Report($"Application pool '{appPoolName}' not found when trying to start.");
					// The offline file is already in place here, so the path is still returned
					// even though the pool could not be restarted.
					return targetFilePath;
				}

				progress?.Report("Starting the application pool...");
				appPool.Start();
			}

			bool started = await WaitForAppPoolStateAsync(appPoolName, ObjectState.Started, progress);

			// A pool that fails to restart is only reported; the file path is returned either way
			// and the site stays offline.
			if (!started)
			{
				progress?.Report("Application pool did not start in time.");
			}
			else
			{
				progress?.Report("Application pool started successfully.");
			}

			return targetFilePath;
		}


		/// <summary>
		/// Waits for the specified application pool to reach the desired state, polling at a given interval until the state is reached or the timeout is exceeded.
		/// </summary>
		/// <param name="appPoolName">Name of the application pool to monitor</param>
		/// <param name="desiredState">The object state to wait for</param>
		/// <param name="progress">Progress reporting interface</param>
		/// <param name="timeoutMs">Maximum time to wait in milliseconds before timing out</param>
		/// <param name="pollIntervalMs">Interval between state checks in milliseconds</param>
		/// <returns>True if the desired state is reached, false if timeout occurs</returns>
		public static async Task<bool> WaitForAppPoolStateAsync(string appPoolName, ObjectState desiredState, IProgress<string> progress, int timeoutMs = 30000, int pollIntervalMs = 500)
		{
			var startTime = DateTime.Now;

			// The wall-clock check happens before each poll, so the real wait can run past
			// timeoutMs by up to one poll interval plus one configuration read. With the defaults
			// that is 30000 ms in 500 ms steps, about 60 polls.
			while ((DateTime.Now - startTime).TotalMilliseconds < timeoutMs)
			{
				// A new ServerManager on each pass, because a single instance would keep reporting
				// the state it read first.
				using (var serverManager = new ServerManager())
				{
					var appPool = serverManager.ApplicationPools[appPoolName];

					// A pool that has vanished is not treated as a failure; polling simply goes on
					// until the timeout.
					if (appPool != null && appPool.State == desiredState)
					{
						progress?.Report($"Application pool is now in state: {desiredState}");
						return true;
					}
				}

				await Task.Delay(pollIntervalMs);
			}

			progress?.Report($"Timed out waiting for application pool to reach state: {desiredState}");
			return false;
		}

		private static void TryStartAppPool(string appPoolName, IProgress<string> progress)
		{
			try
			{
				using (var serverManager = new ServerManager())
				{
					var appPool = serverManager.ApplicationPools[appPoolName];
					if (appPool != null && appPool.State != ObjectState.Started && appPool.State != ObjectState.Starting)
						appPool.Start();
				}
			}
			catch (Exception ex)
			{
				progress?.Report($"Could not restart application pool '{appPoolName}': {ex.Message}");
			}
		}


		public static string GetAppPoolNameFromSite ( string siteName )
		{
			if ( string.IsNullOrWhiteSpace ( siteName ) )
				throw new ArgumentException ( "Site name must be provided.", nameof ( siteName ) );

			using ( var serverManager = new ServerManager () )
			{
				// Find the site
				var site = serverManager.Sites
					.Cast<Site> ()
					.FirstOrDefault ( s => s.Name.Equals ( siteName, System.StringComparison.OrdinalIgnoreCase ) );

				if ( site == null )
					throw new KeyNotFoundException ( $"Site '{siteName}' not found." );

				// Find the root application mapped to the site
				var app = site.Applications[ "/" ];
				if ( app == null )
					throw new Exception ( $"Root application not found for site '{siteName}'." );

				return app.ApplicationPoolName;
			}
		}

		/// <summary>
		/// Writes an app_offline.htm file to the site's physical path with the specified offline message.
		/// </summary>
		/// <param name="siteName">The name of the IIS site.</param>
		/// <param name="message">The offline message to include in the generated app_offline.htm file.</param>
		/// <param name="progress">Optional progress reporting interface.</param>
		/// <returns>The full path to the app_offline.htm file created.</returns>
		public static string WriteSiteOfflineMessage(string siteName, string message, IProgress<string> progress)
		{
			// Writes synchronously and skips the pool stop and the delay used by
			// TakeSiteOfflineAsync; an existing offline file is overwritten.
			var physicalPath = GetApplicationPhysicalPath(siteName);
			if (physicalPath == null)
				throw new Exception($"Physical path not found for site: {siteName}");

			string targetFilePath = Path.Combine(physicalPath, "app_offline.htm");

			string fileContent = AppOflineFileHelper.GetAppOflineFileContent(message);

			File.WriteAllText(targetFilePath, fileContent);

			return targetFilePath;
		}


		/// <summary>
		/// Brings a website online by deleting the app_offline.htm file from its physical directory.
		/// </summary>
		/// <param name="siteName">The name of the IIS site.</param>
		/// <param name="progress">Optional progress reporting interface.</param>
		/// <exception cref="Exception">Thrown when the physical path for the site is not found.</exception>
		public static void BringSiteOnline(string siteName, IProgress<string> progress)
		{
			var physicalPath = GetApplicationPhysicalPath(siteName);
			if (physicalPath == null)
				throw new Exception($"Physical path not found for site: {siteName}");

			string targetFilePath = Path.Combine(physicalPath, "app_offline.htm");

			// A missing offline file is not an error; the site is then assumed online already and
			// nothing is reported.
			if (File.Exists(targetFilePath))
			{
				File.Delete(targetFilePath);
				progress?.Report($"Site brought online. app_offline.htm removed from: {targetFilePath}");
			}
		}


		public static IEnumerable<string> GetSiteUrls(string siteName)
		{
			if (string.IsNullOrWhiteSpace(siteName))
				throw new ArgumentException("Site name must be provided.", nameof(siteName));

			using (var serverManager = new ServerManager())
			{
				var site = serverManager.Sites
					.Cast<Site>()
					.FirstOrDefault(s => s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase));

				if (site == null)
					throw new KeyNotFoundException($"Site '{siteName}' not found.");

				foreach (var binding in site.Bindings)
				{
					// binding.BindingInformation looks like: "*:80:example.com" or "*:443:"
					// Protocol is binding.Protocol ("http" or "https")

					var protocol = binding.Protocol;
					var parts = binding.BindingInformation.Split(':');
					// parts: leading = IP address or '*' (IPv6 holds colons), next-to-last = port, last = hostname (may be empty)
					if (parts.Length < 3)
						continue;

					var ip = string.Join(":", parts, 0, parts.Length - 2);
					var port = parts[parts.Length - 2];
					var hostname = parts[parts.Length - 1];

					string url;

					if (!string.IsNullOrWhiteSpace(hostname))
					{
						url = $"{protocol}://{hostname}";
					}
					else if (!ip.Equals("0.0.0.0") && ip != "*") // Specific IP
					{
						url = $"{protocol}://{ip}";
					}
					else
					{
						url = $"{protocol}://localhost";
					}

					// Append port only if not standard
					if (!(protocol == "http" && port == "80") &&
						!(protocol == "https" && port == "443"))
					{
						url += $":{port}";
					}

					// Because this is an iterator, the ServerManager stays open until the caller
					// finishes enumerating or disposes the enumerator.
					yield return url;
				}
			}
		}




	}

}
