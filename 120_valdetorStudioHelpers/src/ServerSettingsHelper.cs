using System.Text.Json;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Storage;
using valdetor.SecretsVault;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Types;

namespace valdetor.Studio.Helpers
{
	/// <summary>
	/// Provides methods for managing server-level and tenant-level settings, including email configuration, authentication
	/// policy, application branding, and timeout settings.
	/// </summary>
	/// <remarks>ServerSettingsHelper is designed to centralize access to application configuration stored in
	/// server settings, tenant settings, or secure vaults. It supports retrieving, saving, and deleting SMTP and Microsoft
	/// Graph email settings at both the server and tenant level, with fallback to the server-level settings when tenant-specific
	/// settings are not present or not valid. Additional methods enable and disable core features such as email delivery, MFA
	/// enforcement, and copilot availability. Application logo management includes support for tenant- and OEM-specific assets.
	/// Server-level email settings are stored in the secure vault.
	/// </remarks>
	public class ServerSettingsHelper
	{
		private readonly ILogger<ServerSettingsHelper> logger;
		private string StaticFilesWebRootPath { get; }

		/// <summary>
		/// Provides access to server settings, including secure storage and application configuration.
		/// </summary>
		/// <remarks>Use this helper to initialize the storage environment and load default application themes.
		/// Intended for scenarios where server-side configuration and secure secret management are required.</remarks>
		public ServerSettingsHelper()
		{
			// Builds its own LoggerFactory with no providers attached here. The logger field is
			// always set, so the later null-conditional calls never skip logging for a null
			// logger.
			var loggerFactory = new LoggerFactory();
			logger = loggerFactory.CreateLogger<ServerSettingsHelper>();
			// The vault must be initialised before the two loads below, because both read settings
			// through it.
			VaultHelper.InitializeStorageFromVault();
			StaticFilesWebRootPath = CyraNexStaticInfo.WwwRoot ?? "";
			// Publishes the general settings to CyraNexStaticInfo, or writes defaults to the
			// vault when none exist, each time an instance is constructed.
			LoadGeneralServerSettings();
			// Pushes the stored colour dictionary into the theme manager. This may pass null when
			// no colours are saved.
			LoadApplicationColorSettings();
		}

		#region Application Logo

		/// <summary>
		/// Retrieves the application logo image, using the tenant logo if available, otherwise an OEM-specific override,
		/// otherwise the Valdetor branding.
		/// </summary>
		/// <returns>
		/// A string containing the Base64 data URI of the logo image, or the path of the default Valdetor logo if no other
		/// logo can be located.
		/// </returns>
		public string GetApplicationLogo(string tenantName = null)
		{
			// A null or blank tenant, or a tenant without a readable logo, falls back to the
			// server default chain.
			if (!string.IsNullOrWhiteSpace(tenantName))
			{
				var image = GetTenantLogo(tenantName);
				if (!string.IsNullOrWhiteSpace(image))
				{
					return image;
				}
			}
			return GetDefaultLogo();
		}

		/// <summary>
		/// Stores an OEM logo image in the designated web root directory, replacing any existing OEM logo.
		/// </summary>
		/// <remarks>If an OEM logo already exists, it is deleted before the new logo is saved. This method overwrites any logo file
		/// with the same name in the target directory.</remarks>
		/// <param name="logoData">The binary data of the logo image to be saved.</param>
		/// <param name="fileName">The name of the file to use for the logo. The file extension determines the stored file name.</param>
		public void SaveOEMLogo(byte[] logoData, string fileName)
		{
			// Recreating the folder wipes every earlier OEM file, so a previous logo with another
			// extension (logo.png after logo.svg) cannot survive and be picked first by
			// GetLogoFilePathIfAnyExist.
			string logoFolderPath = System.IO.Path.Combine(StaticFilesWebRootPath, "oem");
			if (System.IO.Directory.Exists(logoFolderPath))
			{
				System.IO.Directory.Delete(logoFolderPath, true);
			}
			System.IO.Directory.CreateDirectory(logoFolderPath);
			// The stored name is always "logo" plus the uploaded extension, e.g. "brand.PNG"
			// becomes "logo.PNG". The extension is kept as given; ConvertLogoToBase64 matches it
			// without regard to case.
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(logoFolderPath, "logo" + System.IO.Path.GetExtension(fileName)), logoData);
		}

		/// <summary>
		/// Deletes the OEM logo directory and its contents from the web root path, if it exists.
		/// </summary>
		/// <remarks>If the OEM logo directory does not exist, no action is taken. This method is typically
		/// used to remove OEM branding assets from the deployed application.</remarks>
		public void DeleteOEMLogo()
		{
			string logoFolderPath = System.IO.Path.Combine(StaticFilesWebRootPath, "oem");
			if (System.IO.Directory.Exists(logoFolderPath))
			{
				System.IO.Directory.Delete(logoFolderPath, true);
			}
		}

		/// <summary>
		/// Fallback order: OEM folder, then the "logo" folder under the web root, then a fixed
		/// bundled path. Only the last of these returns a path rather than a data URI.
		/// </summary>
		private string GetDefaultLogo()
		{
			var oemLogo = GetOEMLogo();
			if (!string.IsNullOrWhiteSpace(oemLogo))
			{
				return oemLogo;
			}
			var valdetorLogo = GetValdetorLogo();
			if (!string.IsNullOrWhiteSpace(valdetorLogo))
			{
				return valdetorLogo;
			}
			// Relative static-content path used as a URL, not a data URI, so callers must accept
			// both forms.
			return "_content/valdetor.Studio.Shared/images/valdetorLogo/SVG/valdetorLogoDark.svg";
		}

		private string GetValdetorLogo()
		{
			string logoFolderPath = System.IO.Path.Combine(StaticFilesWebRootPath, "logo");
			string logoFilePath = GetLogoFilePathIfAnyExist(logoFolderPath);
			if (!string.IsNullOrWhiteSpace(logoFilePath))
			{
				byte[] logoData = System.IO.File.ReadAllBytes(logoFilePath);
				return ConvertLogoToBase64(logoData, System.IO.Path.GetExtension(logoFilePath));
			}
			return null;
		}

		/// <summary>
		/// Returns the OEM logo image as a Base64 data URI if one exists in the OEM directory.
		/// </summary>
		/// <remarks>Only files with the extensions .svg, .jpg, .jpeg, or .png are considered valid logo files.
		/// If the directory does not exist, is empty, or does not contain a valid logo file, null is
		/// returned.</remarks>
		/// <returns>A string containing the Base64 data URI of the logo if it exists; otherwise, null.</returns>
		public string GetOEMLogo()
		{
			string logoFolderPath = System.IO.Path.Combine(StaticFilesWebRootPath, "oem");
			string logoFilePath = GetLogoFilePathIfAnyExist(logoFolderPath);
			if (!string.IsNullOrWhiteSpace(logoFilePath))
			{
				byte[] logoData = System.IO.File.ReadAllBytes(logoFilePath);
				return ConvertLogoToBase64(logoData, System.IO.Path.GetExtension(logoFilePath));
			}
			return null;
		}

		private string GetLogoFilePathIfAnyExist(string path)
		{
			try
			{
				var fileName = "logo";
				if (!System.IO.Directory.Exists(path))
				{
					return string.Empty;
				}
				var files = System.IO.Directory.GetFiles(path);
				if (files is null || files.Length == 0)
				{
					return string.Empty;
				}
				// Takes the first file whose full path contains "logo", in whatever order the file
				// system returns. A matching file with an unsupported extension yields an empty
				// result even if a valid one sits beside it.
				var exists = files.FirstOrDefault(x => x.Contains(fileName));
				if (!string.IsNullOrWhiteSpace(exists))
				{
					// The extension is lowered only for this check, so "logo.PNG" passes here and
					// is returned as a path.
					var fileExt = Path.GetExtension(Path.GetFileName(exists))?.ToLower();
					if (fileExt is ".svg" or ".jpg" or ".jpeg" or ".png")
					{
						return exists;
					}
					else
					{
						return string.Empty;
					}
				}
				else
				{
					return string.Empty;
				}
			}
			catch
			{
				// Any I/O error, such as an unreadable directory, is treated as "no logo" so the
				// caller falls through to the next logo source.
				return string.Empty;
			}
		}

		/// <summary>
		/// Retrieves the logo image for the specified tenant, if available, as a Base64-encoded string.
		/// </summary>
		/// <param name="tenantName">The name of the tenant whose logo is to be retrieved.</param>
		/// <returns>A Base64-encoded string representation of the tenant's logo image, or null if the logo file does not exist
		/// or cannot be read.</returns>
		public string GetTenantLogo(string tenantName)
		{
			// The order matters: png is tried first, then jpeg, jpg and svg, and the first
			// extension found wins if a tenant has several logo files.
			var filenames = new List<string>();
			filenames.Add("png");
			filenames.Add("jpeg");
			filenames.Add("jpg");
			filenames.Add("svg");
			FileInformation fileInfo = null;
			var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
			foreach (var fileExt in filenames)
			{
				// Search for the first file in the list that exists
				var info = tenantStorage.GetFileInfo(tenantName, $"logo.{fileExt}");
				if (info is not null)
				{
					fileInfo = info;
					break;
				}
			}
			if (fileInfo is not null)
			{
				if (string.IsNullOrWhiteSpace(fileInfo?.FileName))
				{
					return null;
				}
				var logoData = tenantStorage.ReadAllBytes(tenantName, fileInfo.FileName);
				if (logoData is null)
				{
					return null;
				}
				return ConvertLogoToBase64(logoData, System.IO.Path.GetExtension(fileInfo.FileName));
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Builds a data URI such as "data:image/png;base64,iVBOR..." for direct use as an image
		/// source. The match ignores case, so ".PNG" is treated as ".png".
		/// </summary>
		private string ConvertLogoToBase64(byte[] imageData, string fileExtension)
		{
			if (imageData is null)
			{
				return null;
			}
			if (string.IsNullOrWhiteSpace(fileExtension))
			{
				return null;
			}
			string mimeType;
			switch (fileExtension.ToLowerInvariant())
			{
				case ".svg":
					mimeType = "data:image/svg+xml;base64,";
					break;

				case ".jpg":
				case ".jpeg":
					mimeType = "data:image/jpeg;base64,";
					break;

				case ".png":
					mimeType = "data:image/png;base64,";
					break;

				default:
					return null;
			}
			return mimeType + Convert.ToBase64String(imageData);
		}

		#endregion Application Logo

		#region Application Colors

		/// <summary>
		/// Loads the application color settings and applies them to the theme manager.
		/// </summary>
		/// <remarks>Call this method to refresh the application's color theme to match the latest saved
		/// settings. All UI components that use the theme manager will reflect the updated colors after this
		/// method runs.</remarks>
		public void LoadApplicationColorSettings()
		{
			// GetApplicationColorsSetting returns null when nothing is stored, and that null is
			// passed straight to the theme manager.
			ApplicationTheme.UpdateApplicationColorList(GetApplicationColorsSetting());
		}

		/// <summary>
		/// Save the application color settings to the server configuration storage location.
		/// </summary>
		/// <param name="applicationColors">The list of colors to be saved.</param>
		/// <exception cref="ArgumentNullException">If the settings object is null.</exception>
		public static void SaveApplicationColorsSettings(Dictionary<string, string> applicationColors)
		{
			if (applicationColors is null)
			{
				// The single string argument is used as the parameter name, not the message, by
				// this ArgumentNullException constructor.
				throw new ArgumentNullException("Error unable to save application color settings. Null color list.");
			}
			var settings = JsonSerializer.Serialize(applicationColors);
			ServerSettingsTableHelper.SaveServerSettingValue("ApplicationColors", settings, "Theme", "Application color settings");
		}

		/// <summary>
		/// Retrieves the current application color settings.
		/// </summary>
		/// <returns>A dictionary that maps color names to their corresponding color values, representing the application's color
		/// settings. Returns null if no color settings exist.</returns>
		public static Dictionary<string, string> GetApplicationColorsSetting()
		{
			var settings = ServerSettingsTableHelper.GetServerSettingValue("ApplicationColors");

			if (string.IsNullOrWhiteSpace(settings))
			{
				return null;
			}

			// Malformed JSON throws JsonException here; nothing in this method catches it.
			return JsonSerializer.Deserialize<Dictionary<string, string>>(settings);
		}

		/// <summary>
		/// Deletes the server setting that stores custom application color configuration.
		/// </summary>
		/// <remarks>Call this method to remove any customized application color settings, reverting to
		/// default color scheme. This operation does not affect other server configuration settings.</remarks>
		public static void DeleteApplicationColorsSetting()
		{
			ServerSettingsTableHelper.DeleteServerSetting("ApplicationColors");
		}

		/// <summary>
		/// Save the chart colors setting on the server.
		/// </summary>
		/// <param name="chartColors">The chart color list to be saved.</param>
		/// <exception cref="ArgumentNullException">If the list is null.</exception>
		public void SaveApplicationChartColorsSettings(List<string> chartColors)
		{
			if (chartColors is null)
			{
				throw new ArgumentNullException("Error unable to save chart color settings. Null color list.");
			}
			var settings = JsonSerializer.Serialize(chartColors);
			ServerSettingsTableHelper.SaveServerSettingValue("ChartColors", settings, "Theme", "Chart color settings");
		}

		/// <summary>
		/// Retrieves the configured chart colors if available.
		/// </summary>
		/// <returns>The list of chart colors or null if it doesn't exist.</returns>
		public List<string> GetChartColorsSetting()
		{
			var settings = ServerSettingsTableHelper.GetServerSettingValue("ChartColors");

			if (string.IsNullOrWhiteSpace(settings))
			{
				return null;
			}

			return JsonSerializer.Deserialize<List<string>>(settings);
		}

		/// <summary>
		/// Deletes the server setting that stores custom application chart color configuration.
		/// </summary>
		/// <remarks>Call this method to remove any customized application chart settings, reverting to
		/// default color scheme. This operation does not affect other server configuration settings.</remarks>
		public void DeleteApplicationChartColorsSetting()
		{
			ServerSettingsTableHelper.DeleteServerSetting("ChartColors");
		}

		#endregion Application Colors

		#region Email

		/// <summary>
		/// This defaults to the tenant setting (most specific) and if they don't exist to the server settings.
		/// It will return null if any of the settings fail (so no email service will be available).
		/// </summary>
		public async Task<SMTPServerSettings> GetSMTPEmailSettings(Guid? tenantId = null)
		{
			// The tenant is consulted first; an invalid or missing tenant configuration silently
			// falls back to the server SMTP settings.
			if (tenantId.HasValue)
			{
				var x = await GetTenantSMTPEmailSettings(tenantId.Value);
				if (HasValidSettings(x))
				{
					return x;
				}
			}
			// Server settings are already validated inside GetServerSMTPEmailSettings, and
			// checking them again here costs nothing.
			var emailSettings = GetServerSMTPEmailSettings();
			if (HasValidSettings(emailSettings))
			{
				return emailSettings;
			}

			return null;
		}

		/// <summary>
		/// Retrieves the current server-level SMTP email settings, if they are configured and valid.
		/// </summary>
		/// <remarks>Returns null if settings are missing, incomplete, or fail validation. SMTP
		/// configuration is loaded from secure storage.</remarks>
		/// <returns>An SMTPServerSettings object containing the server SMTP configuration if available and valid; otherwise,
		/// null.</returns>
		public SMTPServerSettings GetServerSMTPEmailSettings()
		{
			try
			{
				var settings = ValdetorSecrets.Instance.GetSecret("SMTPServerSettings");

				if (settings is null)
				{
					return null;
				}

				if (string.IsNullOrWhiteSpace(settings.SecretValue))
				{
					return null;
				}

				var emailSettings = JsonSerializer.Deserialize<SMTPServerSettings>(settings.SecretValue);

				if (HasValidSettings(emailSettings))
				{
					return emailSettings;
				}

				return null;
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error GetServerSMTPEmailSettings");
				return null;
			}
		}

		/// <summary>
		/// Retrieves the SMTP email server settings configured for the specified tenant.
		/// </summary>
		/// <remarks>Returns null if the tenant does not exist, settings are missing, or the retrieved
		/// configuration is invalid or uses the default valdetorEmail value.</remarks>
		/// <param name="tenantId">The unique identifier of the tenant for which to retrieve SMTP settings.</param>
		/// <returns>An SMTPServerSettings object containing the tenant's SMTP configuration if available and valid; otherwise,
		/// null.</returns>
		public async Task<SMTPServerSettings> GetTenantSMTPEmailSettings(Guid tenantId)
		{
			try
			{
				var db = new ValdetorDatabase(ValdetorSecrets.Instance.SqlConnectionString);
				var tenant = db.Tenants.GetTenantById(tenantId);
				if (tenant is null)
				{
					// Thrown only to reach the catch below, which logs it and returns null.
					// Callers never see this exception.
					throw new ArgumentNullException($"Error unable to locate tenant with id :{tenantId}");
				}
				var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId, "Email");
				if (tenantSetting is not null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
				{
					// The marker value "valdetorEmail" means the tenant opted into the default
					// configuration, so the caller falls back to the server settings.
					if (tenantSetting.SettingValue == "valdetorEmail")
					{
						return null; // If the tenant uses the default email configuration, return null to indicate no tenant-specific settings
					}
					var emailSettings = JsonSerializer.Deserialize<SMTPServerSettings>(tenantSetting.SettingValue);

					// Validate the settings
					if (HasValidSettings(emailSettings))
					{
						return emailSettings;
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error GetTenantSMTPEmailSettings");
				return null;
			}
		}

		/// <summary>
		/// Disables the server email service in the server settings.
		/// </summary>
		/// <remarks>Once disabled, emails cannot be sent through the server email service unless manually
		/// re-enabled.</remarks>
		public void DisableServerEmailService()
		{
			// Disabling stores true. Enabling deletes the key, and the reader's default of false
			// then applies.
			ServerSettingsTableHelper.SaveServerSettingBool("ServerEmailDisabled", true, "Email", "Server email disabled");
		}

		/// <summary>
		/// Enables the server email service.
		/// </summary>
		public void EnableServerEmailService()
		{
			ServerSettingsTableHelper.DeleteServerSetting("ServerEmailDisabled");
		}

		/// <summary>
		/// Returns True if the server email service is disabled.
		/// </summary>
		public bool IsServerEmailsDisabled()
		{
			return ServerSettingsTableHelper.GetServerSettingBool("ServerEmailDisabled", false);
		}

		/// <summary>
		/// Saves the SMTP email settings to either tenant or server settings.
		/// </summary>
		/// <param name="smtpSettings">The SMTP settings to be saved</param>
		/// <param name="tenantId">Sets it to the tenant settings if provided. If null it is set to the server settings.</param>
		public async Task SaveSMTPEmailSettings(SMTPServerSettings smtpSettings, Guid? tenantId = null)
		{
			if (smtpSettings is null)
			{
				return;
			}

			if (!tenantId.HasValue)
			{
				SaveServerSMTPEmailSettings(smtpSettings);
			}
			else
			{
				await SaveTenantSMTPEmailSettings(smtpSettings, tenantId.Value);
			}
		}

		/// <summary>
		/// Save the SMTP email settings setting
		/// </summary>
		/// <param name="smtpSettings">The SMTP settings to be saved</param>
		private void SaveServerSMTPEmailSettings(SMTPServerSettings smtpSettings)
		{
			try
			{
				if (smtpSettings is null)
				{
					return;
				}

				var settings = JsonSerializer.Serialize(smtpSettings);
				// Existence is checked through the validating getter, so a stored but invalid
				// secret reads as absent and AddSecret is attempted on a name that already exists.
				var exist = GetServerSMTPEmailSettings();
				var name = "SMTPServerSettings";

				if (exist is null)
				{
					ValdetorSecrets.Instance.AddSecret(name, settings);
				}
				else
				{
					ValdetorSecrets.Instance.UpdateSecret(name, settings);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed, so the caller cannot tell whether the save
				// took effect.
				logger?.LogError(ex, "Error SaveServerSMTPEmailSettings");
			}
		}

		/// <summary>
		/// Save the SMTP email settings for the specified tenant setting.
		/// </summary>
		private async Task SaveTenantSMTPEmailSettings(SMTPServerSettings smtpSettings, Guid tenantId)
		{
			try
			{
				if (smtpSettings is null)
				{
					return;
				}
				var settings = JsonSerializer.Serialize(smtpSettings);
				var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId, "Email");
				if (tenantSetting is not null)
				{
					tenantSetting.SettingValue = settings;
					await TenantSettingsHelper.UpdateTenantSettingAsync(tenantSetting);
				}
				else
				{
					// The Email tenant setting is built by the factory, unlike the GraphEmail
					// setting, which is built inline below.
					var newSetting = TenantSettingDefaultsFactory.CreateDefaultEmail(tenantId, settings);
					await TenantSettingsHelper.AddTenantSettingAsync(tenantId, newSetting);
				}
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error SaveTenantSMTPEmailSettings");
				return;
			}
		}

		/// <summary>
		/// Deletes the SMTP email settings setting (resetting email to use the default valdetor credentials
		/// </summary>
		public void DeleteServerSMTPEmailSettings()
		{
			try
			{
				var name = "SMTPServerSettings";
				// As in the save path, an invalid stored secret reads as null here and is
				// therefore not deleted.
				var res = GetServerSMTPEmailSettings();
				if (res is not null)
				{
					ValdetorSecrets.Instance.DeleteSecret(name);
				}
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error DeleteServerSMTPEmailSettings");
			}
		}

		/// <summary>
		/// Deletes the SMTP email settings for the specified tenant id.
		/// </summary>
		public async Task DeleteTenantEmailSettings(Guid tenantId)
		{
			await TenantSettingsHelper.DeleteSettingAsync(tenantId, "Email");
		}

		/// <summary>
		/// A settings object is usable only with a server address and a username. A password is
		/// required only when authentication is enabled.
		/// </summary>
		private bool HasValidSettings(SMTPServerSettings settings)
		{
			if (settings is null)
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(settings.ServerAddress))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(settings.Username))
			{
				return false;
			}

			// With DisableAuthentication set, an empty password is accepted.
			if (!settings.DisableAuthentication && string.IsNullOrWhiteSpace(settings.Password))
			{
				return false;
			}
			return true;
		}

		#endregion Email

		#region Graph Email

		/// <summary>
		/// Gets the Graph email settings with tenant-specific override if available.
		/// Falls back to server-level settings if tenant settings don't exist.
		/// </summary>
		/// <param name="tenantId">Optional tenant ID. If null, returns server-level settings only.</param>
		/// <returns>Graph email settings or null if none are configured</returns>
		public async Task<GraphServerSettings> GetGraphEmailSettings(Guid? tenantId = null)
		{
			// Same tenant-then-server precedence as SMTP. Unlike SMTP, there is no "valdetorEmail"
			// opt-out marker for Graph settings.
			if (tenantId.HasValue)
			{
				var x = await GetTenantGraphEmailSettings(tenantId.Value);
				if (HasValidGraphSettings(x))
				{
					return x;
				}
			}
			var emailSettings = GetServerGraphEmailSettings();
			if (HasValidGraphSettings(emailSettings))
			{
				return emailSettings;
			}

			return null;
		}

		/// <summary>
		/// Retrieves the current server-level Graph email settings, if they are configured and valid.
		/// </summary>
		/// <returns>A GraphServerSettings object containing the server Graph configuration if available and valid; otherwise, null.</returns>
		public GraphServerSettings GetServerGraphEmailSettings()
		{
			try
			{
				var settings = ValdetorSecrets.Instance.GetSecret("GraphServerSettings");

				if (settings is null)
				{
					return null;
				}

				if (string.IsNullOrWhiteSpace(settings.SecretValue))
				{
					return null;
				}

				var emailSettings = JsonSerializer.Deserialize<GraphServerSettings>(settings.SecretValue);

				if (HasValidGraphSettings(emailSettings))
				{
					return emailSettings;
				}

				return null;
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error GetServerGraphEmailSettings");
				return null;
			}
		}

		/// <summary>
		/// Retrieves the Graph email server settings configured for the specified tenant.
		/// </summary>
		/// <remarks>Returns null if the tenant does not exist, settings are missing, or the retrieved
		/// configuration is invalid.</remarks>
		/// <param name="tenantId">The unique identifier of the tenant for which to retrieve Graph settings.</param>
		/// <returns>A GraphServerSettings object containing the tenant's Graph configuration if available and valid; otherwise, null.</returns>
		public async Task<GraphServerSettings> GetTenantGraphEmailSettings(Guid tenantId)
		{
			try
			{
				var db = new ValdetorDatabase(ValdetorSecrets.Instance.SqlConnectionString);
				var tenant = db.Tenants.GetTenantById(tenantId);
				if (tenant is null)
				{
					throw new ArgumentNullException($"Error unable to locate tenant with id: {tenantId}");
				}

				var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId, "GraphEmail");
				if (tenantSetting is not null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
				{
					var emailSettings = JsonSerializer.Deserialize<GraphServerSettings>(tenantSetting.SettingValue);

					// Validate the settings
					if (HasValidGraphSettings(emailSettings))
					{
						return emailSettings;
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error GetTenantGraphEmailSettings");
				return null;
			}
		}

		/// <summary>
		/// Saves the Graph email settings to either tenant or server settings.
		/// </summary>
		/// <param name="graphSettings">The Graph settings to be saved</param>
		/// <param name="tenantId">Sets it to the tenant settings if provided. If null it is set to the server settings.</param>
		public async Task SaveGraphEmailSettings(GraphServerSettings graphSettings, Guid? tenantId = null)
		{
			if (graphSettings is null)
			{
				return;
			}

			if (!tenantId.HasValue)
			{
				SaveServerGraphEmailSettings(graphSettings);
			}
			else
			{
				await SaveTenantGraphEmailSettings(graphSettings, tenantId.Value);
			}
		}

		/// <summary>
		/// Save the Graph email settings setting
		/// </summary>
		/// <param name="graphSettings">The Graph settings to be saved</param>
		private void SaveServerGraphEmailSettings(GraphServerSettings graphSettings)
		{
			try
			{
				if (graphSettings is null)
				{
					return;
				}

				var settings = JsonSerializer.Serialize(graphSettings);
				// An invalid stored secret reads as null here, so AddSecret is attempted where
				// UpdateSecret would match the stored state.
				var exist = GetServerGraphEmailSettings();
				var name = "GraphServerSettings";

				if (exist is null)
				{
					ValdetorSecrets.Instance.AddSecret(name, settings);
				}
				else
				{
					ValdetorSecrets.Instance.UpdateSecret(name, settings);
				}
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error SaveServerGraphEmailSettings");
			}
		}

		/// <summary>
		/// Save the Graph email settings for the specified tenant setting.
		/// </summary>
		private async Task SaveTenantGraphEmailSettings(GraphServerSettings graphSettings, Guid tenantId)
		{
			try
			{
				if (graphSettings is null)
				{
					return;
				}
				var settings = JsonSerializer.Serialize(graphSettings);
				var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId, "GraphEmail");
				if (tenantSetting is not null)
				{
					tenantSetting.SettingValue = settings;
					await TenantSettingsHelper.UpdateTenantSettingAsync(tenantSetting);
				}
				else
				{
					// Marked encrypted because the serialized JSON contains the client secret.
					var newSetting = new TenantSetting
					{
						Category = "Email",
						IsEncrypted = true,
						SettingDescription = "Microsoft Graph email settings",
						SettingKey = "GraphEmail",
						SettingName = "Microsoft Graph Email",
						SettingValue = settings,
						SettingType = "String",
						TenantId = tenantId
					};
					await TenantSettingsHelper.AddTenantSettingAsync(tenantId, newSetting);
				}
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error SaveTenantGraphEmailSettings");
				return;
			}
		}

		/// <summary>
		/// Deletes the Graph email settings setting
		/// </summary>
		public void DeleteServerGraphEmailSettings()
		{
			try
			{
				var name = "GraphServerSettings";
				var res = GetServerGraphEmailSettings();
				if (res is not null)
				{
					ValdetorSecrets.Instance.DeleteSecret(name);
				}
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error DeleteServerGraphEmailSettings");
			}
		}

		/// <summary>
		/// Deletes the Graph email settings for the specified tenant id.
		/// </summary>
		public async Task DeleteTenantGraphEmailSettings(Guid tenantId)
		{
			await TenantSettingsHelper.DeleteSettingAsync(tenantId, "GraphEmail");
		}

		/// <summary>
		/// All four fields are required, since Graph sending needs tenant, client id, secret and
		/// sender address together.
		/// </summary>
		private bool HasValidGraphSettings(GraphServerSettings settings)
		{
			if (settings is null)
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(settings.TenantId))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(settings.ClientId))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(settings.ClientSecret))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(settings.FromEmail))
			{
				return false;
			}
			return true;
		}

		#endregion Graph Email

		#region Authorization

		/// <summary>
		/// A tenant value, whether true or false, overrides the server value. Without either value
		/// the result is false.
		/// </summary>
		public async Task<bool> IsMfaEnabledByDefaultAsync(Guid? tenantId = null)
		{
			if (tenantId.HasValue)
			{
				var x = await GetTenantMfaSettingAsync(tenantId.Value);
				if (x.HasValue)
				{
					return x.Value;
				}
			}
			var mfaSetting = GetServerMfaSetting();
			// A missing or unparsable server value counts as disabled.
			return mfaSetting.HasValue && mfaSetting.Value;
		}

		/// <summary>
		/// This is the synchronous twin of IsMfaEnabledByDefaultAsync and must keep the same
		/// precedence rules.
		/// </summary>
		public bool IsMfaEnabledByDefault(Guid? tenantId = null)
		{
			if (tenantId.HasValue)
			{
				var x = GetTenantMfaSetting(tenantId.Value);
				if (x.HasValue)
				{
					return x.Value;
				}
			}
			var mfaSetting = GetServerMfaSetting();
			return mfaSetting.HasValue && mfaSetting.Value;
		}

		public bool? GetServerMfaSetting()
		{
			try
			{
				var settings = ServerSettingsTableHelper.GetServerSettingValue( "EnableMfaByDefault");
				// bool.TryParse accepts "True"/"false" in any case, so stored values from
				// SaveServerSettingBool or bool.ToString both parse.
				if (settings != null && bool.TryParse(settings, out var result))
				{
					return result;
				}
				return null;
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error GetServerMfaSetting");
				return null;
			}
		}

		public void SaveServerMfaSetting(bool enabled)
		{
			try
			{
				ServerSettingsTableHelper.SaveServerSettingBool("EnableMfaByDefault", enabled, "Security", "Enable MFA by default for new users");
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error SaveServerMfaSetting");
			}
		}

		public void DeleteServerMfaSetting()
		{
			try
			{
				ServerSettingsTableHelper.DeleteServerSetting("EnableMfaByDefault");
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error DeleteServerMfaSetting");
			}
		}

		/// <summary>
		/// Public raw lookup: it returns null when the tenant has no value or the value does not
		/// parse as a boolean, and it does not fall back to the server value.
		/// </summary>
		public async Task<bool?> GetTenantMfaSettingInternalAsync(Guid tenantId)
		{
			try
			{
				var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId, "EnableMfaByDefault");
				if (tenantSetting?.SettingValue != null && bool.TryParse(tenantSetting.SettingValue, out var result))
				{
					return result;
				}
				
				return null;
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error GetTenantMfaSettingInternalAsync");
				return null;
			}
		}
		
		private async Task<bool?> GetTenantMfaSettingAsync(Guid tenantId)
		{
			return await GetTenantMfaSettingInternalAsync(tenantId);
		}
		
		private bool? GetTenantMfaSetting(Guid tenantId)
		{
			try
			{
				var tenantSetting = TenantSettingsHelper.GetTenantSetting(tenantId, "EnableMfaByDefault");
				if (tenantSetting?.SettingValue != null && bool.TryParse(tenantSetting.SettingValue, out var result))
				{
					return result;
				}
				return null;
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error GetTenantMfaSetting");
				return null;
			}
		}

		public async Task SaveTenantMfaSettingAsync(Guid tenantId, bool enabled)
		{
			try
			{
				var existing = await TenantSettingsHelper.GetTenantSettingAsync(tenantId, "EnableMfaByDefault");
				if (existing != null)
				{
					// bool.ToString stores "True" or "False", which the readers above parse back.
					existing.SettingValue = enabled.ToString();
					await TenantSettingsHelper.UpdateTenantSettingAsync(existing);
				}
				else
				{
					var newSetting = new TenantSetting
					{
						Category = "Security",
						IsEncrypted = false,
						SettingDescription = "Enable MFA by default for new users",
						SettingKey = "EnableMfaByDefault",
						SettingName = "Enable MFA By Default",
						SettingValue = enabled.ToString(),
						SettingType = "Boolean",
						TenantId = tenantId
					};
					await TenantSettingsHelper.AddTenantSettingAsync(tenantId, newSetting);
				}
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error SaveTenantMfaSettingAsync");
			}
		}

		public async Task DeleteTenantMfaSettingAsync(Guid tenantId)
		{
			// Removing the tenant value makes IsMfaEnabledByDefault fall back to the server
			// setting.
			await TenantSettingsHelper.DeleteSettingAsync(tenantId, "EnableMfaByDefault");
		}

		#endregion Authorization

		#region General

		/// <summary>Returns General server settings.</summary>
		public ServerSettingInfo GetGeneralServerSettings()
		{
			// A value that is not valid JSON throws here uncaught. That exception also escapes the
			// constructor, since it calls LoadGeneralServerSettings.
			var vault = ValdetorSecrets.Instance.GetSecret("ServerSettingInfo");
			if (!string.IsNullOrWhiteSpace(vault?.SecretValue))
			{
				var settings = JsonSerializer.Deserialize<ServerSettingInfo>(vault.SecretValue);
				logger.LogInformation("Retrieving general server settings from vault.");
				return settings;
			}
			// A missing entry is logged as an error, because LoadGeneralServerSettings then writes
			// defaults over it.
			logger.LogError("General server settings doesn't not exist in vault.");
			return null;
		}

		public void LoadGeneralServerSettings()
		{
			var serverSetting = GetGeneralServerSettings();
			var settingKey = "ServerSettingInfo";
			if (serverSetting is not null)
			{
				CyraNexStaticInfo.ServerSettings = serverSetting;
				logger.LogInformation("Loaded general server settings.");
			}
			else
			{
				// In this branch the fresh defaults are written to the vault, but
				// CyraNexStaticInfo.ServerSettings is not assigned.
				logger.LogError("Error unable to load general server settings. Settings are null. Loading defaults...");
				serverSetting = new ServerSettingInfo();
				// An entry can exist with a blank value, so the code chooses between update and
				// add rather than always adding.
				if (ValdetorSecrets.Instance.GetSecret(settingKey) is not null)
				{
					ValdetorSecrets.Instance.UpdateSecret(settingKey, JsonSerializer.Serialize(serverSetting));
				}
				else
				{
					ValdetorSecrets.Instance.AddSecret(settingKey, JsonSerializer.Serialize(serverSetting));
				}
			}
		}

		/// <summary>
		/// Saves general server setting.
		/// </summary>
		public void SaveGeneralServerSettings(ServerSettingInfo serverSetting)
		{
			if (serverSetting is null)
			{
				return;
			}
			var settingKey = "ServerSettingInfo";
			var settings = JsonSerializer.Serialize(serverSetting);
			// Upsert: the vault entry is updated if it exists, or added otherwise.
			if (ValdetorSecrets.Instance.GetSecret(settingKey) is not null)
			{
				ValdetorSecrets.Instance.UpdateSecret(settingKey, settings);
			}
			else
			{
				ValdetorSecrets.Instance.AddSecret(settingKey, settings);
			}
		}

		/// <summary>
		/// Retrieves the backup server settings from the vault, or returns defaults if not present.
		/// </summary>
		public BackupServerSettings GetBackupSettings()
		{
			var vault = ValdetorSecrets.Instance.GetSecret("BackupServerSettings");
			if (string.IsNullOrWhiteSpace(vault?.SecretValue))
			{
				logger.LogInformation("No BackupServerSettings in vault; returning defaults.");
				return new BackupServerSettings();
			}
			// A JSON literal "null" deserializes to null and is replaced with defaults.
			return JsonSerializer.Deserialize<BackupServerSettings>(vault.SecretValue) ?? new BackupServerSettings();
		}

		/// <summary>
		/// Saves the backup server settings to the vault.
		/// </summary>
		public void SaveBackupSettings(BackupServerSettings settings)
		{
			ArgumentNullException.ThrowIfNull(settings);

			var name = "BackupServerSettings";
			var json = JsonSerializer.Serialize(settings);
			if (ValdetorSecrets.Instance.GetSecret(name) is not null)
			{
				ValdetorSecrets.Instance.UpdateSecret(name, json);
			}
			else
			{
				ValdetorSecrets.Instance.AddSecret(name, json);
			}
		}

		/// <summary>
		/// Retrieves the APi base url from the secret vault.
		/// </summary>
		public string GetAPIBaseUrl()
		{
			return ValdetorSecrets.Instance.GetSecretValue("CyraNexApiUrl");
		}

		/// <summary>
		/// Retrieves the database connection string from the secret vault.
		/// </summary>
		public string GetDBConnectionString()
		{
			return ValdetorSecrets.Instance.SqlConnectionString;
		}

		/// <summary>
		/// Retrieves the application timeout interval setting.
		/// </summary>
		/// <returns>The application timeout interval in minutes.</returns>
		public int GetApplicationTimeoutInterval()
		{
			// A missing, blank or non-numeric value yields 30 minutes. Zero and negative values
			// parse and are returned as stored.
			if (int.TryParse(ServerSettingsTableHelper.GetServerSettingValue("TimeoutMinutes"), out int applicationTimeoutInterval))
			{
				return applicationTimeoutInterval;
			}
			return 30; // Default timeout interval if not set.
		}

		/// <summary>
		/// Saves the application timeout interval setting.
		/// </summary>
		public void SaveApplicationTimeoutInterval(int? applicationTimeoutInterval)
		{
			// A null argument interpolates to an empty string, which GetApplicationTimeoutInterval
			// then reads as the 30-minute default.
			ServerSettingsTableHelper.SaveServerSettingValue("TimeoutMinutes", $"{applicationTimeoutInterval}", "General", "Application timeout interval in minutes");
		}

		#endregion General

		#region Copilot

		/// <summary>
		/// Disables the server copilot setting.
		/// </summary>
		public void DisableServerCopilot()
		{
			ServerSettingsTableHelper.SaveServerSettingBool("ServerCopilotDisabled", true, "Copilot", "Server copilot disabled");
		}

		/// <summary>
		/// Enables the server copilot.
		/// </summary>
		public void EnableServerCopilot()
		{
			// Deleting the key, rather than storing false, makes the reader's default of false
			// apply.
			ServerSettingsTableHelper.DeleteServerSetting("ServerCopilotDisabled");
		}

		/// <summary>
		/// Returns True if server copilot is disabled.
		/// </summary>
		public bool IsServerCopilotDisabled()
		{
			return ServerSettingsTableHelper.GetServerSettingBool("ServerCopilotDisabled", false);
		}

		#endregion Copilot

		#region Telemetry

		public bool IsTelemetryEnabled()
		{
			try
			{
				var settings = ServerSettingsTableHelper.GetServerSettingValue("TelemetryEnabled");
				if (settings != null && bool.TryParse(settings, out var result))
				{
					return result;
				}
				// A missing or unparsable value counts as enabled. Unlike the copilot and email
				// switches, telemetry stores an explicit false to turn it off.
				return true;	// Default to true if not set
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error IsTelemetryEnabled");
				// A read failure also reports telemetry as enabled.
				return true;
			}
		}

		public void EnableTelemetry()
		{
			try
			{
				ServerSettingsTableHelper.SaveServerSettingBool("TelemetryEnabled", true, "Telemetry", "Telemetry enabled");
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error EnableTelemetry");
			}
		}

		public void DisableTelemetry()
		{
			try
			{
				ServerSettingsTableHelper.SaveServerSettingBool("TelemetryEnabled", false, "Telemetry", "Telemetry disabled");
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error DisableTelemetry");
			}
		}

		#endregion Telemetry

		#region Server Defaults

		/// <summary>
		/// Gets the server default time zone setting from the database.
		/// </summary>
		public string GetServerDefaultTimeZone()
		{
			// Resolution order: the stored value, then SettingDefaults, then "UTC". An empty
			// stored string is not null, so it is returned as is.
			return ServerSettingsTableHelper.GetServerSettingValue("MainTimeZone") ?? SettingDefaults.GetDefault("MainTimeZone") ?? "UTC";
		}

		/// <summary>
		/// Saves the server default time zone setting to the database.
		/// </summary>
		public void SaveServerDefaultTimeZone(string timeZone)
		{
			ServerSettingsTableHelper.SaveServerSettingValue("MainTimeZone", timeZone, "Regional", "Server default timezone");
		}

		/// <summary>
		/// Gets the server default base currency setting from the database.
		/// </summary>
		public string GetServerDefaultBaseCurrency()
		{
			return ServerSettingsTableHelper.GetServerSettingValue("BaseCurrency") ?? SettingDefaults.GetDefault("BaseCurrency") ?? "USD";
		}

		/// <summary>
		/// Saves the server default base currency setting to the database.
		/// </summary>
		public void SaveServerDefaultBaseCurrency(string currency)
		{
			ServerSettingsTableHelper.SaveServerSettingValue("BaseCurrency", currency, "Regional", "Server default base currency");
		}

		/// <summary>
		/// Gets the server default execute in background setting from the database.
		/// </summary>
		public bool GetServerDefaultExecuteInBackground()
		{
			// The stored value wins, then the SettingDefaults entry, then false.
			return ServerSettingsTableHelper.GetServerSettingBool("ExecuteInBackground", SettingDefaults.GetDefaultBool("ExecuteInBackground", false));
		}

		/// <summary>
		/// Saves the server default execute in background setting to the database.
		/// </summary>
		public void SaveServerDefaultExecuteInBackground(bool value)
		{
			ServerSettingsTableHelper.SaveServerSettingBool("ExecuteInBackground", value, "Execution", "Execute notebooks in background by default");
		}

		/// <summary>
		/// Gets the server default support chat setting from the database.
		/// </summary>
		public bool GetServerDefaultSupportChat()
		{
			return ServerSettingsTableHelper.GetServerSettingBool("SupportChat", SettingDefaults.GetDefaultBool("SupportChat", false));
		}

		/// <summary>
		/// Saves the server default support chat setting to the database.
		/// </summary>
		public void SaveServerDefaultSupportChat(bool value)
		{
			ServerSettingsTableHelper.SaveServerSettingBool("SupportChat", value, "Support", "Enable support chat by default");
		}

		/// <summary>
		/// Gets the server default copilot language setting from the database.
		/// </summary>
		public string GetServerDefaultCopilotLanguage()
		{
			return ServerSettingsTableHelper.GetServerSettingValue("CopilotLanguage") ?? SettingDefaults.GetDefault("CopilotLanguage") ?? "Default";
		}

		/// <summary>
		/// Saves the server default copilot language setting to the database.
		/// </summary>
		public void SaveServerDefaultCopilotLanguage(string language)
		{
			ServerSettingsTableHelper.SaveServerSettingValue("CopilotLanguage", language, "Copilot", "Server default copilot language");
		}

		/// <summary>
		/// Gets the server default copilot expert level setting from the database.
		/// </summary>
		public string GetServerDefaultCopilotExpert()
		{
			return ServerSettingsTableHelper.GetServerSettingValue("CopilotExpert") ?? SettingDefaults.GetDefault("CopilotExpert") ?? "Level_3";
		}

		/// <summary>
		/// Saves the server default copilot expert level setting to the database.
		/// </summary>
		public void SaveServerDefaultCopilotExpert(string level)
		{
			ServerSettingsTableHelper.SaveServerSettingValue("CopilotExpert", level, "Copilot", "Server default copilot expert level");
		}

		#endregion Server Defaults

		#region OEM Customization

		/// <summary>
		/// Gets whether the advance uploader is disabled (for legacy server uploads).
		/// </summary>
		public bool GetAdvanceUploaderDisabled()
		{
			return ServerSettingsTableHelper.GetServerSettingBool("AdvanceUploaderDisabled", false);
		}

		/// <summary>
		/// Saves whether the advance uploader should be disabled.
		/// </summary>
		public void SaveAdvanceUploaderDisabled(bool disabled)
		{
			// Stored true turns off the chunked uploader; a missing key keeps it on.
			ServerSettingsTableHelper.SaveServerSettingBool("AdvanceUploaderDisabled", disabled, "Upload", "Disable advanced chunked file uploader");
		}

		/// <summary>
		/// Gets whether the local LLM model loading is disabled.
		/// </summary>
		public bool GetLocalLlmDisabled()
		{
			return ServerSettingsTableHelper.GetServerSettingBool("LocalLlmDisabled", false);
		}

		/// <summary>
		/// Saves whether local LLM model loading should be disabled.
		/// </summary>
		public void SaveLocalLlmDisabled(bool disabled)
		{
			ServerSettingsTableHelper.SaveServerSettingBool("LocalLlmDisabled", disabled, "LocalLLM", "Disable local LLM model loading");
		}

		/// <summary>
		/// Returns True if new/experimental features are enabled on this server.
		/// </summary>
		public static bool IsNewFeaturesEnabled()
		{
			return ServerSettingsTableHelper.GetServerSettingBool("EnableNewFeatures", false);
		}

		/// <summary>
		/// Enables new/experimental features on this server.
		/// </summary>
		public void EnableNewFeatures()
		{
			ServerSettingsTableHelper.SaveServerSettingBool("EnableNewFeatures", true, "Features", "Enable new/experimental features");
		}

		/// <summary>
		/// Disables new/experimental features on this server.
		/// </summary>
		public void DisableNewFeatures()
		{
			// Disabling removes the key, so the reader's default of false applies.
			ServerSettingsTableHelper.DeleteServerSetting("EnableNewFeatures");
		}

		#endregion OEM Customization
	}
}
