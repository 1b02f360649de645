using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using valdetor.SuperLogging;
using valdetor.Studio.Types;
using LicenseSpring;

namespace valdetor.Engine.Licensing
{
	public class LicenseHelper
	{
		// Product code management
		public static string ProductCode { get; set; }
		
		// Common product codes
		public const string ProductCodeStudioEnterprise = "mse";
		public const string ProductCodeStudioDesktop = "msd";
		
		/// <summary>
		/// Null when the manager instance is null; otherwise whatever DataLocation was last
		/// assigned, which Initialize sets to the shared per-product folder.
		/// </summary>
		public static string LicenseLocation {
			get
			{
				var manager = GetLicenseManager();
				return manager?.DataLocation;
			}
		}

		/// <summary>
		/// Initialize the LicenseManager with a product code.
		/// This must be called before any other LicenseHelper methods.
		/// </summary>
		/// <param name="productCode">The product code for licensing (e.g., "mse", "msd")</param>
		/// <param name="appName">Application name for the license manager</param>
		/// <param name="appVersion">Application version for the license manager</param>
		/// <param name="enableLogging">Enable logging for debugging</param>
		/// <returns>The initialized LicenseManager instance</returns>
	public static ILicenseManager Initialize(string productCode, string appName, string appVersion, bool enableLogging = false)
		{
			// The manager is a process-wide singleton, so a second Initialize call reconfigures
			// the same instance for every caller.
			var manager = LicenseManager.GetInstance();
			
			if (manager == null)
			{
				throw new Exception("LicenseManager is null");
			}

			// Configure with the specified product code
			var configuration = new LicenseSpring.Configuration(
				companyId: "YOUR_COMPANY_ID",
				publicKey: "YOUR_PUBLIC_KEY", 
				productCode: productCode,
				applicationName: appName,
				applicationVersion: appVersion,
				options: new ExtendedOptions 
				{ 
					EnableLogging = enableLogging 
				}
			);

			// DataLocation is assigned only after Initialize, so the shared folder replaces any
			// location set up by the manager's own initialisation.
			manager.Initialize(configuration, null);

			// Set the license storage location (use shared location)
			string licenseLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\valdetor\\Engine\\Licensing\\" + productCode;

			// Ensure the directory exists with proper permissions for all users
			EnsureLicenseDirectoryPermissions(licenseLocation);

			// Set even when the permission setup failed, because EnsureLicenseDirectoryPermissions
			// logs errors instead of throwing.
			manager.DataLocation = licenseLocation;
			
			// Set product code for this instance
			ProductCode = productCode;

			return manager;
		}

		/// <summary>
		/// Ensures license directory has proper permissions for all users to update license from network
		/// </summary>
		/// <param name="directoryPath">Path to the license directory</param>
		private static void EnsureLicenseDirectoryPermissions(string directoryPath)
		{
			// Never throws: any failure is logged, and licensing continues with whatever folder
			// state exists.
			try
			{
				// Create directory if it doesn't exist
				if (!Directory.Exists(directoryPath))
				{
					// A newly created folder gets the Users rule at once, so the first licence
					// file written there inherits modify rights.
					Directory.CreateDirectory(directoryPath);
					// Applied right after creation so a licence written later by any user account
					// inherits modify rights for the Users group.
					SetDirectoryPermissions(directoryPath);
					Log.Information($"Created license directory with write permissions: {directoryPath}");
					return;
				}

				// If directory exists but permissions might be wrong, try to fix them
				// This can happen when directory was created by different user/process
				try
				{
					// Runs on every Initialize for an existing folder; without admin rights this
					// throws UnauthorizedAccessException and is only logged as a warning.
					SetDirectoryPermissions(directoryPath);
					
					// Also ensure license file has proper permissions if it exists
					string licenseFile = Path.Combine(directoryPath, "License.key");
					if (File.Exists(licenseFile))
					{
						// An existing file does not pick up the folder's inheritable rule, so it
						// needs its own explicit rule.
						SetFilePermissions(licenseFile);
					}
					
					// Logged whenever no exception was raised, whether or not the rules actually
					// changed.
					Log.Information($"Fixed license directory permissions: {directoryPath}");
				}
				catch (UnauthorizedAccessException)
				{
					// If we can't change permissions, log it but don't fail
					Log.Warning($"Cannot fix license directory permissions (requires admin): {directoryPath}");
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error setting up license directory: {directoryPath}");
			}
		}

		/// <summary>
		/// Sets directory permissions to allow all users to write license files
		/// </summary>
		/// <param name="directoryPath">Directory path to set permissions on</param>
		private static void SetDirectoryPermissions(string directoryPath)
		{
			// Get current security info
			DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
			// Reads the current ACL and adds to it, so existing entries stay in place rather than
			// being replaced.
			DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();

			// Add modify rights for Users group (allows license updates from network)
			var usersRule = new FileSystemAccessRule(
				new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
				FileSystemRights.Modify,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
				PropagationFlags.None,
				AccessControlType.Allow
			);
			// Container and object inherit flags pass the modify right to subfolders and files
			// created later in this folder.
			directorySecurity.AddAccessRule(usersRule);

			// Apply the permissions
			directoryInfo.SetAccessControl(directorySecurity);
		}

		/// <summary>
		/// Sets file permissions to allow all users to read/write license file
		/// </summary>
		/// <param name="filePath">File path to set permissions on</param>
		private static void SetFilePermissions(string filePath)
		{
			FileInfo fileInfo = new FileInfo(filePath);
			FileSecurity fileSecurity = fileInfo.GetAccessControl();

			// Add modify rights for Users group
			var usersRule = new FileSystemAccessRule(
				new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
				FileSystemRights.Modify,
				AccessControlType.Allow
			);
			// Files have no children, so this rule carries no inheritance flags.
			fileSecurity.AddAccessRule(usersRule);

			// Apply the permissions
			fileInfo.SetAccessControl(fileSecurity);
		}

		public static ILicenseManager GetLicenseManager()
        {
			return LicenseManager.GetInstance();
		}

		/// <summary>
		/// Get the current license.  Returns null if no license is found.
		/// Requires Initialize() to be called first.
		/// </summary>
		/// <returns></returns>
		public static ILicense GetCurrentLicense()
		{
			var manager = LicenseManager.GetInstance();
			// Throws if GetInstance returns null; a null result here means no licence is stored.
			return manager.CurrentLicense();
		}

		/// <summary>
		/// Returns the number of days passed since last online license check performed by LicenseManager class.
		/// </summary>
		/// <returns></returns>
		public static int? DaysPassedSinceLastCheck()
		{
			var license = LicenseManager.GetInstance().CurrentLicense();
			return license?.DaysPassedSinceLastCheck();
		}

		/// <summary>
		/// Returns date of the last online license check performed by LicenseManager class.
		/// </summary>
		/// <returns></returns>
		public static DateTime? GetLastCheckDate()
		{
			var license = LicenseManager.GetInstance().CurrentLicense();
			return license?.LastCheckDate();
		}

		/// <summary>
		/// Returns true when license check with interval defined on LicenseSpring reqires a refresh.
		/// </summary>
		/// <returns></returns>
		public static bool RequireOnlineUpdate()
		{
			var license = LicenseManager.GetInstance().CurrentLicense();
			if (license == null)
            {
				// With no licence there is nothing to refresh, so no online update is reported as
				// required.
				return false;
            }
			
			// Now first check GetCustomFieldValueAsString("OnlineCheckInterval")
			var custom_field_online_check_interval = GetCustomFieldAsInt("OnlineCheckInterval") ?? 7;
			
			// The interval comes from the licence's OnlineCheckInterval custom field, falling back
			// to 7 when it is missing or not an integer. With 7, a licence last checked 8 days ago
			// needs a refresh; one checked exactly 7 days ago does not.
			if (license.DaysPassedSinceLastCheck() > custom_field_online_check_interval)
            {				
				return true;
			}
			return false;
		}

		/// <summary>
		/// Archaic license update routine.  Use OnlineLicenseUpdateIfNeeded() instead.
		/// </summary>
		public static void UpdateLicenseAsNeeded()
		{
			// Both checks return before the background task is queued, so nothing is attempted
			// while offline.
			if (CyraNexStaticInfo.IsOfflineMode)
			{
				Log.Information("License update skipped - offline mode enabled");
				return;
			}
			if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
			{
				Log.Information("License update skipped - offline");
				return;
			}
			// Fire-and-forget: the caller is not blocked and never sees the outcome, and failures
			// reach only the log.
			Task.Run(() =>
			{
				try
				{
					// Suppress exceptions - online activation failure is non-critical
					// The local license cache should still work for offline periods
					OnlineLicenseUpdate();
				}
				catch (Exception ex)
				{
					Log.Warning("License update failed - continuing with cached license: " + ex.Message);
				}
			});
		}

		public static void OnlineLicenseUpdateIfNeeded()
        {
			if (CyraNexStaticInfo.IsOfflineMode)
			{
				Log.Information("License online update skipped - offline mode enabled");
				return;
			}
			// Unlike UpdateLicenseAsNeeded, this runs synchronously on the caller's thread and
			// does not check network availability first.
			if (RequireOnlineUpdate())
			{
				OnlineLicenseUpdate();
			}
		}

		public static void OnlineLicenseUpdate()
		{
			if (CyraNexStaticInfo.IsOfflineMode)
			{
				Log.Information("License online check skipped - offline mode enabled");
				return;
			}
			var license = LicenseManager.GetInstance().CurrentLicense();
			if (license == null)
			{
				return;
			}

			try
			{
				// Failures are caught and logged with the licence owner's email and the machine
				// name, so a rejected key or a network error never reaches the caller.
				license.Check(null, false);
			}
			catch (Exception ex)
			{
				// LicenseSpring errors (like InvalidLicenseKeyException) should not crash the application
				// This is non-critical since local license validation still works
				string machineName = Environment.MachineName;
				Log.Warning($"License online check failed (non-blocking) - LicenseOwner: {license.Owner()?.Email}, MachineName: {machineName}, Error: {ex.Message}");
			}
		}

		public static void Reactivate()
		{
			if (CyraNexStaticInfo.IsOfflineMode)
			{
				Log.Information("License reactivation skipped - offline mode enabled");
				return;
			}
			var manager = LicenseManager.GetInstance();
			
			var currentLicense = manager.CurrentLicense();
			if (currentLicense == null)
				return;

			try
			{
				// Activates the stored key again, then reloads so CurrentLicense reflects the
				// result. Errors are logged and swallowed.
				ActivateLicenseFromKey(currentLicense.Key());
				manager.ReloadLicense();
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
			}
		}


		/// <summary>
		/// Reloads the license and reports whether a valid license exists in the local cache.
		/// </summary>
		/// <returns></returns>
		public static LicenseCheckResult IsLicenseValid()
		{
			var manager = LicenseManager.GetInstance();

			// Reloading first makes the result reflect the licence on disk, including changes
			// written by another user or process through the shared folder.
			manager.ReloadLicense();

			var currentLicense = manager.CurrentLicense();
			if (currentLicense == null)
			{
				return new LicenseCheckResult(success: false, message: "No license found");
			}
			if (currentLicense.IsValid())
			{
				var result = new LicenseCheckResult(success: true)
				{
					LicenseKey = currentLicense.Key(),
					LicenseType = currentLicense.Type()
				};
				return result;
            }
			return new LicenseCheckResult(success: false, message: "License is no longer valid");
		}

		/// <summary>
		/// Retrieve a custom field as a string
		/// </summary>
		/// <param name="customFieldName"></param>
		/// <returns></returns>
		public static string GetCustomFieldValueAsString(string customFieldName)
		{
			var license = LicenseManager.GetInstance().CurrentLicense();
			if (license == null)
            {
				return null;
            }
			var customFields = license.CustomFields();
			if (customFields == null)
			{
                return null;
			}
			// The first field whose name matches exactly and case-sensitively wins; a missing
			// field gives null.
			return customFields.Where(p => p.Name == customFieldName)
				                .Select(p => p.Value).FirstOrDefault();
		}

		/// <summary>
		/// return a Custom field as an int
		/// </summary>
		/// <param name="customFieldName"></param>
		/// <returns></returns>
		public static int? GetCustomFieldAsInt(string customFieldName)
		{
			var currentValue = GetCustomFieldValueAsString(customFieldName);
			if (currentValue == null)
			{
				return null;
			}
			// A non-numeric value gives null, the same as a missing field, so callers cannot tell
			// the two apart.
			if (int.TryParse(currentValue, out int value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// Returns Max Users license restrictions. 0 = None
		/// </summary>
		/// <returns></returns>
		public static int? GetMaxUsers()
        {
			// Null when the field is absent or not numeric; a value of 0 means no limit.
			return GetCustomFieldAsInt("MaxUsers");
        }

		/// <summary>
		/// Returns Max Analysts license restrictions.  0 = None
		/// </summary>
		/// <returns></returns>
		public static int? GetMaxAnalysts()
        {
			return GetCustomFieldAsInt("MaxAnalysts");
        }


		/// <summary>
		/// returns Max Log Cases license restrictions.  0 = None
		/// </summary>
		/// <returns></returns>
		public static int? GetMaxLogCases()
        {
			return GetCustomFieldAsInt("MaxLogCases");
		}

		/// <summary>
		/// Returns true if the product has the feature of Data Designer included.
		/// </summary>
		/// <returns></returns>
		public static bool HasDataDesigner()
        {
			// Throws if no licence is loaded, because there is no null check on CurrentLicense
			// here.
			return LicenseManager.GetInstance().CurrentLicense().Features().Any(p => p.Name == "valdetorDataDesigner");
		}

		/// <summary>
		/// Returns Max Tenancy license restrictions.  0 = None
		/// </summary>
		/// <returns></returns>
		public static int? GetMaxTenants()
        {
			return GetCustomFieldAsInt("MaxTenants");
        }

		/// <summary>
		/// When activation a product with an acivation key
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static ILicense ActivateLicenseFromKey (string text)
		{
			var manager = LicenseManager.GetInstance();

			// Parsing the key happens before activation, so a malformed key fails before anything
			// is sent to the server.
			var licenseKey = LicenseID.FromKey(text);

			return manager.ActivateLicense(licenseKey);			
		}

		public static DateTime? GetLicenseExpires()
        {
			var license = LicenseManager.GetInstance().CurrentLicense();
			
			if (license == null)
			{
				return null;
			}
			// Returned as given by the licence's validity period; null covers no licence as well
			// as a null period.
			return license.ValidityPeriod();
		}


		/// <summary>
		/// Initialize LicenseManager for galviZa product
		/// </summary>
		/// <param name="enableLogging">Enable debug logging</param>
		public static void InitializeStudioDesktop(bool enableLogging = false)
		{
			// The version string is fixed here, not taken from the running assembly.
			Initialize(ProductCodeStudioDesktop, "galviZa", "4.0", enableLogging);
		}

		/// <summary>
		/// Initialize LicenseManager for cyraNexEnterprise product
		/// </summary>
		/// <param name="enableLogging">Enable debug logging</param>
		public static void InitializeStudioEnterprise(bool enableLogging = false)
		{
			Initialize(ProductCodeStudioEnterprise, "cyraNexEnterprise", "4.0", enableLogging);
		}

		/// <summary>
		/// Returns the list of features exposed within the current licensing key.  Requires Initialize() to be called first.
		/// </summary>
		/// <returns></returns>
		public static LicenseFeature[] GetFeatures()
		{
			// Throws when no licence is loaded; contrast IsOfflineActivated, which returns false
			// in that case.
			return LicenseManager.GetInstance().CurrentLicense().Features();
		}

		/// <summary>
		/// Returns true if the current license has the PreRelease feature flag.
		/// Used to determine if experimental/unstable features should be available.
		/// </summary>
		/// <returns></returns>
		public static bool HasPreReleaseFeature()
		{
			return LicenseManager.GetInstance().CurrentLicense().Features().Any(p => p.Name == "PreRelease");
		}

		/// <summary>
		/// Generates an offline activation request file (ls_activation.req) for the specified license key.
		/// The request file can be used with offline activation when the client doesn't have internet access.
		/// </summary>
		/// <param name="licenseKey">The license key to activate</param>
		/// <param name="outputPath">Optional path to save the activation request file. If null, saves to Desktop.</param>
		/// <returns>The path to the generated activation request file (ls_activation.req)</returns>
		/// <exception cref="InvalidOperationException">Thrown when LicenseManager is not initialized</exception>
		public static string GenerateOfflineActivationRequest(string licenseKey, string outputPath = null)
		{
			var manager = LicenseManager.GetInstance();
			if (manager == null)
			{
				throw new InvalidOperationException("LicenseManager not initialized. Call Initialize() first.");
			}

			var licenseID = LicenseID.FromKey(licenseKey);
			// With no outputPath the request goes to the current user's Desktop as
			// ls_activation.req, overwriting nothing outside that name.
			string targetPath = outputPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ls_activation.req");
			
			// Ensure the output directory exists
			var directory = Path.GetDirectoryName(targetPath);
			// A bare file name has an empty directory part, which means the working directory, so
			// nothing is created for it.
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			// The returned path is the one the manager reports, which callers should use instead
			// of targetPath.
			var resultPath = manager.GetOfflineActivationFile(licenseID, targetPath);
			return resultPath;
		}

		/// <summary>
		/// Activates a license from an offline activation file (ls_license.file).
		/// Use this when the client doesn't have internet access.
		/// </summary>
		/// <param name="activationFilePath">Path to the ls_license.file received from the license server</param>
		/// <returns>The activated license</returns>
		/// <exception cref="FileNotFoundException">Thrown when the activation file doesn't exist</exception>
		/// <exception cref="InvalidOperationException">Thrown when LicenseManager is not initialized</exception>
		public static ILicense ActivateLicenseOffline(string activationFilePath)
		{
			// The file is checked before the manager, so a missing file is reported even when the
			// manager is not initialised.
			if (!File.Exists(activationFilePath))
			{
				throw new FileNotFoundException("Activation file not found", activationFilePath);
			}

			var manager = LicenseManager.GetInstance();
			if (manager == null)
			{
				throw new InvalidOperationException("LicenseManager not initialized. Call Initialize() first.");
			}

			var license = manager.ActivateLicenseOffline(activationFilePath);
			// Owner may be null; the null-conditional keeps the log line from throwing after
			// activation has already succeeded.
			Log.Information($"License activated offline. Owner: {license.Owner()?.Email}");
			return license;
		}

		/// <summary>
		/// Checks if the current license was activated offline (without internet).
		/// </summary>
		/// <returns>True if the license was activated offline, false otherwise</returns>
		public static bool IsOfflineActivated()
		{
			var license = GetCurrentLicense();
			return license?.IsOfflineActivated() ?? false;
		}

		/// <summary>
		/// Performs a local license check without contacting the license server.
		/// Useful for periodic validation in offline scenarios.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when no license is found</exception>
		public static void LocalLicenseCheck()
		{
			var license = GetCurrentLicense();
			if (license == null)
			{
				throw new InvalidOperationException("No license found");
			}
			license.LocalCheck();
		}

		/// <summary>
		/// Applies an offline license refresh from a refresh file (ls_license.refresh).
		/// Use this to update license information in offline environments.
		/// </summary>
		/// <param name="refreshFilePath">Path to the ls_license.refresh file</param>
		/// <returns>True if the refresh was applied successfully</returns>
		/// <exception cref="FileNotFoundException">Thrown when the refresh file doesn't exist</exception>
		/// <exception cref="InvalidOperationException">Thrown when no license is currently active</exception>
		public static bool ApplyOfflineRefresh(string refreshFilePath)
		{
			if (!File.Exists(refreshFilePath))
			{
				throw new FileNotFoundException("Refresh file not found", refreshFilePath);
			}

			var license = GetCurrentLicense();
			if (license == null)
			{
				throw new InvalidOperationException("No active license to refresh");
			}

			// A false result is logged as a warning and passed on to the caller; no exception is
			// raised for it.
			var result = license.UpdateOffline(refreshFilePath);
			if (result)
			{
				Log.Information("License refreshed offline successfully");
			}
			else
			{
				Log.Warning("Offline license refresh returned false");
			}
			return result;
		}

		/// <summary>
		/// Generates an offline deactivation request file (ls_deactivation.req).
		/// This file should be submitted to the license server to complete the deactivation.
		/// </summary>
		/// <param name="outputPath">
		/// Optional path to save deactivation file.
		/// If null, defaults to Desktop/ls_deactivation.req
		/// </param>
		/// <returns>Full file path to generated deactivation request file</returns>
		/// <exception cref="InvalidOperationException">Thrown when no license is currently active</exception>
		public static string GenerateOfflineDeactivationRequest(string outputPath = null)
		{
			var license = GetCurrentLicense();
			if (license == null)
			{
				throw new InvalidOperationException("No active license to deactivate");
			}

			string targetPath = outputPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ls_deactivation.req");
			
			// Ensure the output directory exists
			var directory = Path.GetDirectoryName(targetPath);
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			// Generates the request file that must be submitted to the server to complete the
			// deactivation.
			var result = license.DeactivateOffline(targetPath);
			Log.Information($"Offline deactivation request generated: {result}");
			return result;
		}

		/// <summary>
		/// Clears all locally stored license data.
		/// Use this when deactivating or migrating to a new license.
		/// </summary>
		public static void ClearLocalLicenseData()
		{
			var manager = LicenseManager.GetInstance();
			if (manager != null)
			{
				// Quietly does nothing when the manager instance is null.
				manager.ClearLocalStorage();
				Log.Information("Local license data cleared");
			}
		}
	}
}
