/*
 * Runs a four-screen Windows Forms installer that installs, updates or uninstalls an IIS website
 * and a companion Windows service. On load it checks prerequisites, works out whether an install
 * already exists (registry paths first, then live IIS and service lookups), and finds the
 * available package version before it shows screen 1. Next on screen 1 leads to the copy screen 2,
 * or straight to screen 3 when the versions match. A successful copy moves itself on to screen 3,
 * and Next there applies startup settings and shows screen 4. Fields such as _isUpdateMode,
 * _websitePath and _servicePath carry state between the screens, and _currentScreen decides what
 * Next does. Uninstall reuses screen 2's progress controls and then resets the fields to
 * fresh-install defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using valdetor.SuperLogging;
using valdetor.Installer;
using dorroNix.cyraNex;
using valdetor.Studio.Types;

namespace dorroNix
{
	/// <summary>
	/// cyraNex Enterprise Setup Wizard - 4 Screen Design
	/// Screen 1: Initial (Path Selection)
	/// Screen 2: Running Setup (Progress)
	/// Screen 3: Running Configuration
	/// Screen 4: Finished
	/// </summary>
	public class SetupWizardForm : Form
	{
		/// <summary>
		/// Which screen is showing. ShowScreen sets it and buttonNext_Click switches on it. A value
		/// outside 1 to 4 leaves every content panel hidden.
		/// </summary>
		private int _currentScreen = 1;
		/// <summary>
		/// True when an install was detected. It locks the paths on screen 1, shows Uninstall,
		/// skips path validation, and makes the copy stop the service and take the site offline
		/// around the update.
		/// </summary>
		private bool _isUpdateMode = false;
		/// <summary>
		/// Set from the constructor. When true, DetectInstallationState returns before any IIS or
		/// service lookup, so the wizard runs as a fresh install even over an existing one.
		/// </summary>
		private bool _forceNewInstall = false;
		/// <summary>
		/// Only consulted when no offline package sits beside the executable. It skips the online
		/// lookup in CheckAvailableVersion but does not affect GetInstallationPackageAsync, which
		/// still queries online.
		/// </summary>
		private bool _noVersionCheck = false;
		/// <summary>
		/// Set to true only when both the offline zip and its version file are found next to the
		/// executable. It is never set back to false in the shown code.
		/// </summary>
		private bool _isOfflineMode = false;
		/// <summary>
		/// The registry value comes first, then the IIS site's physical path replaces it when one
		/// is found. On a fresh install the screen 1 text box replaces it in ValidateScreen1.
		/// </summary>
		private string _websitePath;
		private string _servicePath;
		/// <summary>
		/// _installedVersion and _availableVersion are compared as plain strings. When both are
		/// non-empty and equal, screen 1 may skip the copy.
		/// </summary>
		private string _installedVersion;
		private string _availableVersion;

		// Configuration settings
		private IEnumerable<string> _currentBindings;
		private string _currentHostname = "localhost";
		private int _currentPort = 80;
		private bool _useHttps = false;
		/// <summary>
		/// Null means no specific certificate is chosen. The binding dialog result clears it for
		/// plain HTTP and for the self-signed option.
		/// </summary>
		private string _currentCertThumbprint;
		/// <summary>
		/// Service identity choice. A username is kept only when a custom account is chosen;
		/// otherwise it is null.
		/// </summary>
		private bool _useLocalSystem = true;
		private string _currentUsername;

		// Cancellation token for download/copy
		private CancellationTokenSource _fileCopyCts;

		// Designer components
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// All of these controls are built in InitializeComponent. The four screen panels and the
		/// prerequisites panel share one location and size, so visibility alone decides which one
		/// the user sees.
		/// </summary>
		private Panel panelHeader;
		private PictureBox pictureBoxLogo;
		private Label labelTitle;
		private Label labelVersion;
		private Label labelOfflineMode;
		private Panel panelScreen1;
		private Label labelScreen1Title;
		private Label labelScreen1Subtitle;
		private Label labelWebsitePath;
		private TextBox textBoxWebsitePath;
		private Label labelWebsitePathReadOnly;
		private Button buttonBrowseWebsite;
		private Label labelServicePath;
		private TextBox textBoxServicePath;
		private Label labelServicePathReadOnly;
		private Button buttonBrowseService;
		private Label labelInstalledVersion;
		private Label labelInstalledVersionValue;
		private Label labelInstalledVersionNote;
		private Label labelAvailableVersion;
		private Label labelAvailableVersionValue;
		private Label labelAvailableVersionNote;
		private CheckBox checkBoxForceUpdate;
		private Panel panelScreen2;
		private Label labelScreen2Title;
		private ProgressBar progressBarCopy;
		private Label labelProgressPercent;
		private Label labelCurrentComponent;
		private Label labelCurrentFile;
		private TextBox textBoxCopyLog;
		private Panel panelScreen3;
		private Label labelScreen3Title;
		private GroupBox groupBoxBinding;
		private Label labelBindingLabel;
		private Label labelBindingValue;
		private Label labelCertificateLabel;
		private Label labelCertificateValue;
		private Button buttonChangeBinding;
		private GroupBox groupBoxIdentity;
		private Label labelIdentityLabel;
		private Label labelIdentityValue;
		private Button buttonChangeIdentity;
		private Panel panelScreen4;
		private Label labelScreen4Title;
		private Label labelCompletionMessage;
		private Label labelIISStatus;
		private Label labelIISStatusValue;
		private Label labelServiceStatus;
		private Label labelServiceStatusValue;
		private Label labelTaskbarTip;
		private CheckBox checkBoxLaunchConfig;
		private Panel panelPrerequisitesError;
		private Label labelPrerequisitesTitle;
		private TextBox textBoxPrerequisitesErrors;
		private Button buttonRecheck;
		private Button buttonExitPrereq;
		private Panel panelButtons;
		private Button buttonUninstall;
		private Button buttonCancel;
		private Button buttonBack;
		private Button buttonNext;
		private Button buttonViewLog;

		/// <summary>
		/// Only stores the command-line switches and builds the controls. Detection and the
		/// prerequisite checks run later in the Load handler.
		/// </summary>
		public SetupWizardForm(bool noVersionCheck = false, bool forceNewInstall = false)
		{
			_noVersionCheck = noVersionCheck;
			_forceNewInstall = forceNewInstall;
			InitializeComponent();
		}

		#region Form Load and Initialization

	/// <summary>
	/// Load is async void, so any exception is caught here and shown in a message box. In that case
	/// no ShowScreen call happens and the designer state remains, with screen 1's panel visible and
	/// its default text.
	/// </summary>
	private async void SetupWizardForm_Load(object sender, EventArgs e)
	{
		try
		{
			Log.Information("SetupWizardForm_Load starting...");

			// Get and display the setup utility's version
			var version = GetFileVersion() ?? Application.ProductVersion;
			// The executable's file version is preferred. Application.ProductVersion is used only
			// when GetFileVersion returns null.
			labelVersion.Text = $"v{version}";

			// Check prerequisites first
			if (!CheckPrerequisites())
			{
				// Returns before detection, so the path and version fields keep their defaults
				// until Re-check succeeds.
				ShowPrerequisitesError();
				return;
			}

			// Both must finish before ShowScreen(1), because ConfigureScreen1 reads _isUpdateMode
			// and compares the installed and available versions.
			await DetectInstallationState();
			await CheckAvailableVersion();
			ShowScreen(1);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error during wizard load");
			MessageBox.Show($"Error initializing setup: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Runs every check through PrerequisitesChecker, logs each one as OK or FAIL, and returns true
	/// only when all of them passed.
	/// </summary>
	private bool CheckPrerequisites()
	{
		Log.Information("Checking prerequisites...");

		var result = PrerequisitesChecker.CheckAll();

		foreach (var check in result.Results)
		{
			Log.Information($"  {check.Name}: {(check.Passed ? "OK" : "FAIL")}");
		}

		return result.AllPassed;
	}

	/// <summary>
	/// Runs the checks again instead of reusing CheckPrerequisites' result, then lists each failed
	/// check. It also hides the navigation button panel, so only Re-check and Exit remain usable.
	/// </summary>
	private void ShowPrerequisitesError()
	{
		var prereqResult = PrerequisitesChecker.CheckAll();
		var failedChecks = prereqResult.FailedResults;

		// Entries are separated by a blank line. For two failures A and B the text is "[X] A", A's
		// fix text, a blank line, then "[X] B" and B's fix text.
		var errorText = string.Join(Environment.NewLine + Environment.NewLine,
			failedChecks.Select(check => $"[X] {check.Name}\r\n{check.FixInstructions}"));

		textBoxPrerequisitesErrors.Text = errorText;

		// Hide all screens and show error panel
		panelScreen1.Visible = false;
		panelScreen2.Visible = false;
		panelScreen3.Visible = false;
		panelScreen4.Visible = false;
		panelPrerequisitesError.Visible = true;
		panelButtons.Visible = false;
	}

	/// <summary>
	/// On success it repeats the detection steps from Load before showing screen 1. ShowScreen
	/// hides the error panel itself but never touches panelButtons, so that panel is re-shown here.
	/// </summary>
	private async void buttonRecheck_Click(object sender, EventArgs e)
	{
		// Re-check prerequisites
		if (CheckPrerequisites())
		{
			await DetectInstallationState();
			await CheckAvailableVersion();
			// Prerequisites now pass - show normal UI
			panelPrerequisitesError.Visible = false;
			panelButtons.Visible = true;
			ShowScreen(1);
		}
		else
		{
			// Still failing - update the error display
			ShowPrerequisitesError();
		}
	}

	private void buttonExitPrereq_Click(object sender, EventArgs e)
	{
		Close();
	}

		/// <summary>
		/// Detect current installation state
		/// </summary>
		private async Task DetectInstallationState()
		{
			// Contains no awaits of its own. It runs synchronously and returns a completed task at
			// the end.
			Log.Information("Detecting installation state...");

			// Get paths from registry - these are the AUTHORITATIVE source for where valdetor was installed.
			// IIS/Service checks below are only used as a FALLBACK if registry paths are missing.
			_websitePath = RegistryHelper.GetWebsitePath();
			// Both paths are read from the registry helper first. The IIS and service lookups
			// below may overwrite them with live locations.
			_servicePath = RegistryHelper.GetServicePath();

			// Log detected paths
			Log.Information($"  Registry/Default website path: {_websitePath}");
			Log.Information($"  Registry/Default service path: {_servicePath}");

			// If --force-new flag is set, treat as fresh install (skip all detection)
			if (_forceNewInstall)
			{
				// The paths read above stay in place, so a forced fresh install still pre-fills
				// screen 1 with them. Bindings and the installed version are not read.
				Log.Information("  --force-new flag: treating as fresh install");
				_isUpdateMode = false;
				return;
			}

			// Set only when an IIS site returns a non-empty physical path. A site found with an
			// empty path still captures its bindings and version but keeps the registry path.
			bool hasExistingInstall = false;

			// Check IIS for existing site - use IIS path if available, otherwise keep registry/default
			try
			{
				if (SiteMaintenanceHelper.DoesSitePathExist("cyraNex"))
				{
					string iisPath = SiteMaintenanceHelper.GetApplicationPhysicalPath("cyraNex");
					if (!string.IsNullOrEmpty(iisPath))
					{
						_websitePath = iisPath;
						hasExistingInstall = true;
					}

					// Capture current bindings from IIS (may be multiple)
					_currentBindings = SiteMaintenanceHelper.GetSiteUrls("cyraNex");

					// Get installed version (reads stamped DLL, falls back to JavaScript)
					var progress = new Progress<string>(msg => Log.Information($"  {msg}"));
					// The version is read from the resolved website path: the IIS path when one
					// was found, otherwise the registry value. Helper messages go to the log.
					_installedVersion = UpdateCyraNex.GetLocalVersion(_websitePath, progress);

					Log.Information($"  IIS Website found: {_websitePath}");
					Log.Information($"  Version: {_installedVersion}");
				}
			}
			catch (Exception ex)
			{
				// A lookup failure is logged and ignored. Any values set before the exception,
				// such as the path, remain.
				Log.Warning($"  Error checking IIS: {ex.Message}");
			}

		// Check service (use service if it exists, otherwise keep registry/default)
		bool serviceExists = false;
		try
		{
			if (WindowsServiceHelper.DoesServicePathExist("solvoVex"))
			{
				// When the service lookup returns a directory, it replaces the registry service
				// path and counts as an existing install.
				string servicePath = WindowsServiceHelper.GetServiceDirectory("solvoVex");
				if (!string.IsNullOrEmpty(servicePath))
				{
					_servicePath = servicePath;
					serviceExists = true;
				}
				Log.Information($"  Windows Service found: {_servicePath}");
			}
		}
		catch (Exception ex)
		{
			Log.Warning($"  Error checking service: {ex.Message}");
		}

		// Mode determination:
		// - Update Mode: Infrastructure exists (IIS site or Windows service) OR registry has paths
		// - Fresh Install: No infrastructure (use defaults or user-specified paths)
		_isUpdateMode = hasExistingInstall || serviceExists || RegistryHelper.HasWebsitePath() || RegistryHelper.HasServicePath();

		// Registry paths alone are enough for update mode. A site and service removed by hand
		// still give Update while their registry values remain.
		Log.Information($"  Mode: {(_isUpdateMode ? "Update" : "Fresh Install")}");

		await Task.CompletedTask;
	}

		/// <summary>
		/// Check for available version. Prefers offline package (local files) over online check.
		/// </summary>
		private async Task CheckAvailableVersion()
		{
			// The offline package wins. The online lookup, and the --no-version-check switch, come
			// into play only when the zip or its version file is missing.
			try
			{
				// Check for local zip first (offline mode)
				var setupAppDir = AppContext.BaseDirectory;
				// Both files must be in the setup executable's own directory.
				// GetInstallationPackageAsync applies the same two-file test, so the version shown
				// and the package installed come from the same place.
				var localZip = Path.Combine(setupAppDir, "cyraNex.zip");
				var localVersionFile = Path.Combine(setupAppDir, "VersionInfo.txt");

				if (File.Exists(localZip) && File.Exists(localVersionFile))
				{
					// Offline mode - use local files
					_availableVersion = File.ReadAllText(localVersionFile).Trim();
					// The version file's text is trimmed before it is used. A trailing newline
					// therefore does not stop an exact match with the installed version.
					labelAvailableVersionValue.Text = _availableVersion;
					_isOfflineMode = true;

					// Update offline mode indicator
					UpdateOfflineModeIndicator();

					Log.Information($"Offline package found: {_availableVersion}");
					return;
				}

				// Online mode - check Azure
				if (_noVersionCheck)
				{
					// _availableVersion stays null on this path, so the version-match shortcut and
					// the Force Update checkbox on screen 1 cannot apply.
					labelAvailableVersionValue.Text = "Check skipped";
					Log.Information("Version check skipped (--no-version-check)");
					return;
				}

				_availableVersion = await UpdateCyraNex.CheckForOnlineVersionAsync();
				if (!string.IsNullOrEmpty(_availableVersion))
				{
					labelAvailableVersionValue.Text = _availableVersion;
					Log.Information($"Available online: {_availableVersion}");
				}
				else
				{
					// A null or empty online result leaves _availableVersion null or empty, which
					// also disables the version-match shortcut.
					labelAvailableVersionValue.Text = "Unknown";
				}
			}
			catch (Exception ex)
			{
				Log.Warning($"Error checking available version: {ex.Message}");
				// Any exception, including a read error on the version file, ends with this label
				// instead of failing the load.
				labelAvailableVersionValue.Text = "Check failed";
			}
		}

		/// <summary>
		/// Update the offline mode indicator based on current state
		/// </summary>
		private void UpdateOfflineModeIndicator()
		{
			// Called only from CheckAvailableVersion after offline mode is set, so the badge
			// appears once an offline package is found.
			labelOfflineMode.Visible = _isOfflineMode;
		}

		/// <summary>
		/// Gets the file version of the running executable.
		/// </summary>
		private static string GetFileVersion()
		{
			try
			{
				// Any failure reading the version resource returns null, and the caller then falls
				// back to Application.ProductVersion.
				var fileVersionInfo = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
				return fileVersionInfo.FileVersion;
			}
			catch
			{
				return null;
			}
		}

		#endregion

		#region Screen Navigation

		/// <summary>
		/// Hides all five content panels, sets the button row, runs the screen's setup routine and
		/// then shows the requested panel. Screens 1 and 3 rebuild their contents on every visit.
		/// Screens 2 and 4 are filled by the code that shows them.
		/// </summary>
		private void ShowScreen(int screenNumber)
		{
			_currentScreen = screenNumber;

			// Hide all screens (including prerequisites error panel)
			panelScreen1.Visible = false;
			panelScreen2.Visible = false;
			panelScreen3.Visible = false;
			panelScreen4.Visible = false;
			panelPrerequisitesError.Visible = false;

			// Update button visibility based on screen
			UpdateButtonsForScreen(screenNumber);

			// Show the requested screen
			switch (screenNumber)
			{
				case 1:
					// Screen 1 is configured while its panel is still hidden.
					ConfigureScreen1();
					panelScreen1.Visible = true;
					break;
				case 2:
					panelScreen2.Visible = true;
					break;
				case 3:
					ConfigureScreen3();
					panelScreen3.Visible = true;
					break;
				case 4:
					panelScreen4.Visible = true;
					break;
			}
		}

		/// <summary>
		/// Screen 1 offers Uninstall only in update mode. Screen 2 leaves only Cancel. Screen 3
		/// adds Back. Screen 4 renames Next to Finish, hides Cancel and shows View Log.
		/// </summary>
		private void UpdateButtonsForScreen(int screenNumber)
		{
			switch (screenNumber)
			{
				case 1:
					buttonBack.Visible = false;
					buttonNext.Visible = true;
					buttonNext.Text = "Next >";
					buttonUninstall.Visible = _isUpdateMode;
					buttonCancel.Visible = true;
					buttonViewLog.Visible = false;
					break;

				case 2:
					buttonBack.Visible = false;
					buttonNext.Visible = false;
					buttonUninstall.Visible = false;
					buttonCancel.Visible = true;
					buttonViewLog.Visible = false;
					break;

				case 3:
					buttonBack.Visible = true;
					buttonNext.Visible = true;
					buttonNext.Text = "Next >";
					buttonUninstall.Visible = false;
					buttonCancel.Visible = true;
					buttonViewLog.Visible = false;
					break;

				case 4:
					buttonBack.Visible = false;
					buttonNext.Visible = true;
					buttonNext.Text = "Finish";
					buttonUninstall.Visible = false;
					buttonCancel.Visible = false;
					buttonViewLog.Visible = true;
					break;
			}
		}

		#endregion

		#region Screen 1 - Initial (Path Selection)

		/// <summary>
		/// Update mode shows the detected paths in bold read-only labels in place of the text
		/// boxes. Fresh mode shows editable boxes seeded from the detected paths. The
		/// available-version label is not touched here; CheckAvailableVersion fills it.
		/// </summary>
		private void ConfigureScreen1()
		{
			if (_isUpdateMode)
			{
				// Update mode - show existing paths as locked
				labelScreen1Title.Text = "Step 1 of 4: Current Installation";
				labelScreen1Subtitle.Text = "cyraNex Enterprise is installed at:";

				textBoxWebsitePath.Visible = false;
				buttonBrowseWebsite.Visible = false;
				labelWebsitePathReadOnly.Text = _websitePath;
				labelWebsitePathReadOnly.Visible = true;

				textBoxServicePath.Visible = false;
				buttonBrowseService.Visible = false;
				labelServicePathReadOnly.Text = _servicePath;
				labelServicePathReadOnly.Visible = true;

				// Show version labels
				labelInstalledVersion.Visible = true;
				labelInstalledVersionValue.Text = _installedVersion ?? "Not detected";
				labelInstalledVersionValue.Visible = true;
				labelInstalledVersionNote.Visible = true;

				// Show force update checkbox only if versions match
				bool versionsMatch = !string.IsNullOrEmpty(_installedVersion) &&
				                     !string.IsNullOrEmpty(_availableVersion) &&
				                     _installedVersion == _availableVersion;
				checkBoxForceUpdate.Visible = versionsMatch;
				checkBoxForceUpdate.Checked = false;
			}
			else
			{
				// Fresh install - allow path selection
				labelScreen1Title.Text = "Step 1 of 4: Installation Directories";
				labelScreen1Subtitle.Text = "Select where to install cyraNex Enterprise:";

				// Refilled from the fields on each visit. Returning from screen 3 shows the paths
				// that ValidateScreen1 stored.
				textBoxWebsitePath.Text = _websitePath;
				textBoxWebsitePath.Visible = true;
				buttonBrowseWebsite.Visible = true;
				labelWebsitePathReadOnly.Visible = false;

				textBoxServicePath.Text = _servicePath;
				textBoxServicePath.Visible = true;
				buttonBrowseService.Visible = true;
				labelServicePathReadOnly.Visible = false;

				// Hide version labels
				labelInstalledVersion.Visible = false;
				labelInstalledVersionValue.Visible = false;
				labelInstalledVersionNote.Visible = false;
				checkBoxForceUpdate.Visible = false;
			}
		}

		private void buttonBrowseWebsite_Click(object sender, EventArgs e)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				dialog.Description = "Select website directory";
				// The dialog opens at the path currently typed, and cancelling it leaves the text
				// unchanged. The chosen folder reaches _websitePath only when ValidateScreen1
				// runs.
				dialog.SelectedPath = textBoxWebsitePath.Text;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					textBoxWebsitePath.Text = dialog.SelectedPath;
				}
			}
		}

		private void buttonBrowseService_Click(object sender, EventArgs e)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				dialog.Description = "Select service directory";
				// Same pattern as the website browser. The selection is stored into _servicePath
				// by ValidateScreen1.
				dialog.SelectedPath = textBoxServicePath.Text;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					textBoxServicePath.Text = dialog.SelectedPath;
				}
			}
		}

		#endregion

		#region Screen 3 - Configuration

		private void ConfigureScreen3()
		{
			// Parse current bindings for display
			if (_isUpdateMode && _currentBindings != null && _currentBindings.Any())
			{
				var firstBinding = _currentBindings.First();
				// TryCreate keeps a malformed binding string from throwing. When parsing fails,
				// the previous values stay.
				if (Uri.TryCreate(firstBinding, UriKind.Absolute, out var uri))
				{
					_currentHostname = uri.Host;
					_currentPort = uri.Port;
					_useHttps = uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
				}
			}

			RefreshBindingDisplay();
			RefreshIdentityDisplay();
		}

		private void RefreshBindingDisplay()
		{
			// Show current binding
			string scheme = _useHttps ? "https" : "http";
			int defaultPort = _useHttps ? 443 : 80;
			string binding = _currentPort == defaultPort
				? $"{scheme}://{_currentHostname}/"
				: $"{scheme}://{_currentHostname}:{_currentPort}/";
			labelBindingValue.Text = binding;

			// Show certificate info for HTTPS
			if (_useHttps)
			{
				labelCertificateLabel.Visible = true;
				labelCertificateValue.Visible = true;

				// A stored thumbprint is looked up through CertificateHelper. When no certificate
				// is returned, the first eight characters of the thumbprint are shown followed by
				// an ellipsis.
				if (!string.IsNullOrEmpty(_currentCertThumbprint))
				{
					var cert = CertificateHelper.GetCertificateByThumbprint(_currentCertThumbprint);
					if (cert != null)
					{
						// Show cert subject (usually same as hostname for our cert)
						string subject = !string.IsNullOrEmpty(cert.FriendlyName)
							? cert.FriendlyName
							: cert.Subject;

						// Clean up subject to show just the CN
						if (subject.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
							subject = subject.Substring(3);

						// The friendly name wins over the subject. A subject that starts with CN=
						// loses those three characters, so "CN=srv01.example.local" is shown as
						// "srv01.example.local (expires yyyy-MM-dd)".
						labelCertificateValue.Text = $"{subject} (expires {cert.NotAfter:yyyy-MM-dd})";
					}
					else
					{
						labelCertificateValue.Text = $"Thumbprint: {_currentCertThumbprint.Substring(0, 8)}...";
					}
				}
				else if (_currentHostname.Equals("localhost", StringComparison.OrdinalIgnoreCase))
				{
					// Without a thumbprint, a localhost binding is labelled self-signed and any
					// other hostname is labelled not configured.
					labelCertificateValue.Text = "Self-signed (localhost)";
				}
				else
				{
					labelCertificateValue.Text = "Not configured";
				}
			}
			else
			{
				labelCertificateLabel.Visible = false;
				labelCertificateValue.Visible = false;
			}
		}

		/// <summary>
		/// A custom account with no recorded username shows the generic "Custom Account" text.
		/// </summary>
		private void RefreshIdentityDisplay()
		{
			if (_useLocalSystem)
			{
				labelIdentityValue.Text = "Local System";
			}
			else
			{
				labelIdentityValue.Text = _currentUsername ?? "Custom Account";
			}
		}

		/// <summary>
		/// Passes the current binding into the dialog and copies the results back only on OK. The
		/// thumbprint is kept only for HTTPS without the self-signed option; otherwise it is
		/// cleared, and RefreshBindingDisplay falls back to its hostname rules.
		/// </summary>
		private void buttonChangeBinding_Click(object sender, EventArgs e)
		{
			using (var dialog = new BindingSettingsDialog(
				_websitePath,
				_currentHostname,
				_currentPort,
				_currentCertThumbprint,
				_useHttps))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					_currentHostname = dialog.Hostname;
					_currentPort = dialog.Port;
					_useHttps = dialog.UseHttps;
					_currentCertThumbprint = _useHttps && !dialog.UseSelfSigned
						? dialog.SelectedCertificateThumbprint
						: null;

					RefreshBindingDisplay();
				}
			}
		}

		/// <summary>
		/// The values are copied back only on OK. Choosing Local System clears the stored username.
		/// </summary>
		private void buttonChangeIdentity_Click(object sender, EventArgs e)
		{
			using (var dialog = new ServiceIdentityDialog(
				_servicePath,
				_useLocalSystem,
				_currentUsername))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					_useLocalSystem = dialog.UseLocalSystem;
					_currentUsername = dialog.UseLocalSystem ? null : dialog.Username;

					RefreshIdentityDisplay();
					// Password will be applied during configuration
				}
			}
		}

		#endregion

		#region Button Handlers

		/// <summary>
		/// An async void handler keyed on _currentScreen. Screen 2 has no case because Next is
		/// hidden there, and StartFileCopy moves on to screen 3 by itself.
		/// </summary>
		private async void buttonNext_Click(object sender, EventArgs e)
		{
			switch (_currentScreen)
			{
				case 1:
					// Validate paths
					if (!ValidateScreen1())
						return;

					// Check if we can skip file copy (update mode, same version, not force)
					if (_isUpdateMode &&
					    !string.IsNullOrEmpty(_installedVersion) &&
					    !string.IsNullOrEmpty(_availableVersion) &&
					    _installedVersion == _availableVersion &&
					    !checkBoxForceUpdate.Checked)
					{
						// Skip screen 2 - we're already on latest version
						Log.Information("Versions match and Force Update not checked - skipping file copy");
						// Uses the same exact-string test as the Force Update checkbox. With equal
						// versions and the box unchecked, the copy, the registry path writes and
						// resource creation in StartFileCopy are all skipped.
						ShowScreen(3);
					}
					else
					{
						// Screen 2 is shown before the copy starts, so progress is visible while
						// it runs. When the copy is refused or fails, the wizard stays on screen 2
						// with only Cancel available.
						ShowScreen(2);
						// Start file copy process
						await StartFileCopy();
					}
					break;

				case 3:
					// Apply configuration
					if (!ValidateScreen3())
						return;

					// ApplyConfiguration catches its own exceptions, so screen 4 follows even when
					// configuration reported errors.
					await ApplyConfiguration();
					ShowScreen(4);
					break;

				case 4:
					// Finish - close wizard
					FinishWizard();
					break;
			}
		}

		/// <summary>
		/// Back is visible only on screen 3, and it returns to screen 1 without passing through the
		/// copy screen.
		/// </summary>
		private void buttonBack_Click(object sender, EventArgs e)
		{
			if (_currentScreen == 3)
			{
				ShowScreen(1);
			}
		}

		/// <summary>
		/// Closes the form with DialogResult.Cancel only after the user answers Yes.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(
				"Are you sure you want to cancel the setup?",
				"Cancel Setup",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question) == DialogResult.Yes)
			{
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		/// <summary>
		/// The confirmation defaults to No (Button2). It lists the service and website paths held
		/// in the fields, which are the paths PerformUninstallAsync deletes.
		/// </summary>
		private async void buttonUninstall_Click(object sender, EventArgs e)
		{
			var result = MessageBox.Show(
				"WARNING: This will completely uninstall cyraNex Enterprise.\n\n" +
				"The following will be PERMANENTLY DELETED:\n\n" +
				"  [X] Windows Service: solvoVex\n" +
				"  [X] IIS Website: cyraNex\n" +
				"  [X] IIS App Pool: cyraNexAppPool\n" +
				$"  [X] Service files: {_servicePath}\n" +
				$"  [X] Website files: {_websitePath}\n" +
				"  [X] Start Menu shortcuts\n" +
				"  [X] Registry entries (installation paths)\n" +
				"  [X] Log files and application data:\n" +
				"" + LogCleanupHelper.GetFormattedDirectoryList() + "\n\n" +
				"This action cannot be undone.\n\n" +
				"Are you sure you want to continue?",
				"Confirm Uninstall",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning,
				MessageBoxDefaultButton.Button2);

			if (result != DialogResult.Yes)
				return;

			// Switch to progress screen
			ShowScreen(2);
			// The copy screen's controls serve as the uninstall progress view, with only the title
			// changed.
			labelScreen2Title.Text = "Uninstalling cyraNex Enterprise";

			await PerformUninstallAsync();
		}

		/// <summary>
		/// Each removal step has its own try/catch that logs a warning and usually sets hasErrors,
		/// so one failure does not stop the later steps. Only the backup-running check aborts the
		/// run. Processes and the service are stopped before their folders are deleted, and the
		/// site is deleted before its app pool.
		/// </summary>
		private async Task PerformUninstallAsync()
		{
			bool hasErrors = false;

			try
			{
				// Cancel is disabled for the whole uninstall and re-enabled in finally, which also
				// covers the early return below.
				buttonCancel.Enabled = false;
				textBoxCopyLog.Clear();

				UpdateProgress(0, "Starting uninstall...", "");

				// Refuse to uninstall while a backup or restore is running - stopping the app
				// (UponClose in valdetorBackup) takes the backer down mid-run and kills the restore
				if (WindowsAppHelper.IsExeRunning("valdetorBackup.exe"))
				{
					// Nothing has been removed at this point, so the user is told nothing changed.
					// The wizard stays on screen 2.
					LogCopy("[X] ERROR: valdetorBackup.exe is running - a backup or restore is in progress");
					MessageBox.Show(
						"valdetorBackup.exe is running, which means a backup or restore is in progress.\n\n" +
						"Wait for it to finish, then run the uninstall again. Nothing has been changed.",
						"Backup in progress", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// Stop applications using the binaries
				LogCopy("[  ] Stopping running cyraNex applications...");
				UpdateProgress(2, "Stopping applications", "");
				try
				{
					// These executables are shut down before the service and folders are removed,
					// so they are not running from the directories deleted later.
					WindowsAppHelper.ShutDownExeIfStarted("daltaRex.exe");
					WindowsAppHelper.ShutDownExeIfStarted("galreRex.exe");
					WindowsAppHelper.ShutDownExeIfStarted("jalleTia.exe");
					LogCopy("[OK] Applications stopped");
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not stop some applications: {ex.Message}");
					hasErrors = true;
				}

				// Stop service
				LogCopy("[  ] Stopping Windows service...");
				UpdateProgress(5, "Stopping service", "solvoVex");
				try
				{
					if (WindowsServiceHelper.ServiceExists("solvoVex"))
					{
						// 30000 is the stop timeout passed to the helper. A 2000 ms pause
						// separates the stop from the uninstall.
						WindowsServiceHelper.StopService("solvoVex", 30000);
						LogCopy("[OK] Service stopped");
						await Task.Delay(2000);

						// Uninstall service
						LogCopy("[  ] Uninstalling Windows service...");
						UpdateProgress(10, "Uninstalling service", "solvoVex");
						WindowsServiceHelper.UninstallService("solvoVex", new Progress<string>(LogCopy));
						LogCopy("[OK] Service uninstalled");
					}
					else
					{
						LogCopy("[OK] Service not found (already uninstalled)");
					}
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not uninstall service: {ex.Message}");
					hasErrors = true;
				}

				// Stop app pool
				LogCopy("[  ] Stopping IIS app pool...");
				UpdateProgress(20, "Stopping app pool", "cyraNexAppPool");
				try
				{
					if (IISInstallHelper.AppPoolExists("cyraNexAppPool"))
					{
						LogCopy("[OK] App pool will be stopped");
					}
					else
					{
						LogCopy("[OK] App pool not found (already deleted)");
					}
				}
				catch (Exception ex)
				{
					// Unlike the other steps, a failure here does not set hasErrors.
					LogCopy($"[!] Warning: {ex.Message}");
				}

				// Delete IIS site
				LogCopy("[  ] Deleting IIS website...");
				UpdateProgress(30, "Deleting IIS site", "cyraNex");
				try
				{
					IISInstallHelper.DeleteSite("cyraNex", new Progress<string>(LogCopy));
					LogCopy("[OK] IIS site deleted");
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not delete IIS site: {ex.Message}");
					hasErrors = true;
				}

				// Delete app pool
				LogCopy("[  ] Deleting IIS app pool...");
				UpdateProgress(40, "Deleting app pool", "cyraNexAppPool");
				try
				{
					IISInstallHelper.DeleteAppPool("cyraNexAppPool", new Progress<string>(LogCopy));
					LogCopy("[OK] IIS app pool deleted");
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not delete app pool: {ex.Message}");
					hasErrors = true;
				}

				// Delete service directory
				LogCopy($"[  ] Deleting service directory: {_servicePath}");
				UpdateProgress(50, "Deleting service files", _servicePath ?? "");
				try
				{
					// A null, empty or already missing path counts as done and is not treated as
					// an error.
					if (!string.IsNullOrEmpty(_servicePath) && Directory.Exists(_servicePath))
					{
						// Up to three attempts with two-second waits between them; see
						// DeleteDirectoryWithRetryAsync.
						await DeleteDirectoryWithRetryAsync(_servicePath, 3);
						LogCopy($"[OK] Service directory deleted");
					}
					else
					{
						LogCopy($"[OK] Service directory not found (already deleted)");
					}
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not delete service directory: {ex.Message}");
					hasErrors = true;
				}

				// Delete website directory
				LogCopy($"[  ] Deleting website directory: {_websitePath}");
				UpdateProgress(70, "Deleting website files", _websitePath ?? "");
				try
				{
					if (!string.IsNullOrEmpty(_websitePath) && Directory.Exists(_websitePath))
					{
						await DeleteDirectoryWithRetryAsync(_websitePath, 3);
						LogCopy($"[OK] Website directory deleted");
					}
					else
					{
						LogCopy($"[OK] Website directory not found (already deleted)");
					}
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not delete website directory: {ex.Message}");
					hasErrors = true;
				}

				// Remove Start Menu shortcuts
				LogCopy("[  ] Removing Start Menu shortcuts...");
				UpdateProgress(85, "Removing shortcuts", "Start Menu");
				try
				{
					ShortcutHelper.RemoveStartMenuShortcuts(new Progress<string>(LogCopy));
					LogCopy("[OK] Start Menu shortcuts removed");
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not remove Start Menu shortcuts: {ex.Message}");
					hasErrors = true;
				}

				// Remove registry keys
				LogCopy("[  ] Removing installation registry keys...");
				UpdateProgress(90, "Removing registry entries", "valdetor registry");
				try
				{
					// Once the registry paths are gone, a later DetectInstallationState reports a
					// fresh install unless the IIS site or the service still exists.
					RegistryHelper.RemoveInstallPath(new Progress<string>(LogCopy));
					LogCopy("[OK] Registry keys removed");
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not remove registry keys: {ex.Message}");
					hasErrors = true;
				}

				// Clean up log files and all application data in ProgramData
				LogCopy("[  ] Cleaning up log files and application data...");
				UpdateProgress(95, "Cleaning up logs", "ProgramData");
				try
				{
					// The helper's false result counts as a warning. Its own messages go to the
					// copy log.
					var cleanupSucceeded = LogCleanupHelper.CleanupLogDirectories(
						new Progress<string>(LogCopy));
					// Only flag a warning if cleanup reported a failure
					if (!cleanupSucceeded)
					{
						hasErrors = true;
					}
					LogCopy("[OK] Log cleanup complete");
				}
				catch (Exception ex)
				{
					LogCopy($"[!] Warning: Could not clean up all log files: {ex.Message}");
					hasErrors = true;
				}

				// Complete
				UpdateProgress(100, "Complete", "");
				LogCopy("");
				LogCopy("========================================");
				// The summary line and the final message box differ only by hasErrors.
				if (hasErrors)
				{
					LogCopy("Uninstall completed with warnings.");
					LogCopy("Some components may require manual cleanup or a reboot.");
				}
				else
				{
					LogCopy("Uninstall completed successfully!");
				}
				LogCopy("========================================");

				// Wait a moment for user to see results
				await Task.Delay(1000);

				MessageBox.Show(
					hasErrors
						? "Uninstall completed with some warnings.\nSome files or components may require manual cleanup or a system reboot.\n\nCheck the log for details."
						: "cyraNex Enterprise has been completely uninstalled.\n\nYou can now close this wizard or run a fresh installation.",
					"Uninstall Complete",
					MessageBoxButtons.OK,
					hasErrors ? MessageBoxIcon.Warning : MessageBoxIcon.Information);

				// Reset the wizard to fresh install state
				_isUpdateMode = false;
				// The fields are reset to fixed default paths, which match the designer text box
				// defaults, rather than re-read from the registry. Screen 1 then offers a fresh
				// install at those paths. _availableVersion and the binding fields keep their
				// values.
				_installedVersion = null;
				_websitePath = @"C:\inetpub\wwwroot\cyraNex";
				_servicePath = @"C:\Program Files\solvoVex";

				// Go back to Screen 1
				ShowScreen(1);
			}
			catch (Exception ex)
			{
				// An unexpected exception leaves the wizard on screen 2 with the partial log still
				// visible.
				Log.Error(ex, "Error during uninstall");
				LogCopy($"[X] ERROR: {ex.Message}");
				MessageBox.Show($"Error during uninstall: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				buttonCancel.Enabled = true;
			}
		}

		/// <summary>
		/// Delete a directory with retry logic for locked files
		/// </summary>
		private async Task DeleteDirectoryWithRetryAsync(string path, int maxRetries = 3)
		{
			// With maxRetries 3, attempts 0 and 1 catch IOException or
			// UnauthorizedAccessException, log the attempt and wait 2 seconds. On attempt 2 the
			// filter is false, so its exception reaches the caller. Any other exception type
			// propagates at once.
			int attempt = 0;
			while (attempt < maxRetries)
			{
				try
				{
					// Try to remove read-only attributes
					var dirInfo = new DirectoryInfo(path);
					// Clears attributes on every file first, because Directory.Delete fails on
					// read-only files. Directory attributes are left as they are.
					foreach (var file in dirInfo.GetFiles("*", SearchOption.AllDirectories))
					{
						file.Attributes = FileAttributes.Normal;
					}

					// Delete the directory
					Directory.Delete(path, true);
					return;
				}
				catch (IOException) when (attempt < maxRetries - 1)
				{
					// Files might be locked, wait and retry
					LogCopy($"  [!] Files in use, waiting... (attempt {attempt + 1}/{maxRetries})");
					await Task.Delay(2000);
				}
				catch (UnauthorizedAccessException) when (attempt < maxRetries - 1)
				{
					LogCopy($"  [!] Access denied, waiting... (attempt {attempt + 1}/{maxRetries})");
					await Task.Delay(2000);
				}

				attempt++;
			}

			// Final attempt without catch
			Directory.Delete(path, true);
		}

		private void buttonViewLog_Click(object sender, EventArgs e)
		{
			MessageBox.Show("View Log functionality will be implemented.", "View Log", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		#endregion

		#region Validation

		/// <summary>
		/// In update mode nothing is checked and the detected paths stand. In fresh mode both boxes
		/// must be non-blank, and their text becomes _websitePath and _servicePath, which
		/// StartFileCopy creates. Only blank input is rejected; the text is not otherwise checked
		/// as a path.
		/// </summary>
		private bool ValidateScreen1()
		{
			// Skip validation in update mode (paths already set)
			if (!_isUpdateMode)
			{
				// Validate fresh install paths
				if (string.IsNullOrWhiteSpace(textBoxWebsitePath.Text))
				{
					MessageBox.Show("Please enter a website directory.", "Validation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					textBoxWebsitePath.Focus();
					return false;
				}

				if (string.IsNullOrWhiteSpace(textBoxServicePath.Text))
				{
					MessageBox.Show("Please enter a service directory.", "Validation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					textBoxServicePath.Focus();
					return false;
				}

				// Update paths from text boxes
				_websitePath = textBoxWebsitePath.Text;
				_servicePath = textBoxServicePath.Text;
			}

			return true;
		}

		private bool ValidateScreen3()
		{
			return true;
		}

		#endregion

		#region File Copy (Screen 2)

		/// <summary>
		/// Perform the file copy operation - handles both fresh install and update modes.
		/// </summary>
		private async Task StartFileCopy()
		{
			// A new token source is created for each run and disposed in finally. Its token is
			// passed only to GetInstallationPackageAsync.
			_fileCopyCts = new CancellationTokenSource();
			// tempDir is set only when extraction begins, so finally deletes it only when it
			// exists.
			string tempDir = null;
			// updateStopped is true from the start of the service stop attempt until the normal
			// restart. During that window the error handler restarts the service and brings the
			// site back.
			bool updateStopped = false;

			try
			{
				buttonCancel.Enabled = true;

				// Refuse to install over a valdetor backup/restore in progress (see UpdateCyraNex.cs)
				if (WindowsAppHelper.IsExeRunning("valdetorBackup.exe"))
				{
					// This check runs before any download, extraction or directory creation.
					LogCopy("[X] ERROR: valdetorBackup.exe is running - a backup or restore is in progress");
					MessageBox.Show(
						"valdetorBackup.exe is running, which means a backup or restore is in progress.\n\n" +
						"Wait for it to finish, then run setup again. Nothing has been changed.",
						"Backup in progress", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// Step 1: Get the installation package
				LogCopy("[  ] Getting installation package...");
				UpdateProgress(5, "Checking for package...", "");

				// Returns the offline zip, a cached or freshly downloaded file, or null on any
				// failure. Null ends the run on screen 2 with an error message.
				var packagePath = await GetInstallationPackageAsync(_fileCopyCts.Token);
				if (packagePath == null)
				{
					LogCopy("[X] ERROR: Could not get installation package");
					MessageBox.Show("Could not get installation package. Check your internet connection or provide an offline package.",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				LogCopy($"[OK] Package ready: {Path.GetFileName(packagePath)}");
				UpdateProgress(20, "Package ready", "");

				// Step 2: Extract package to temp directory
				LogCopy("[  ] Extracting package...");
				// A new GUID folder under the user's temp directory keeps runs apart. The N format
				// gives 32 hex digits without hyphens.
				tempDir = Path.Combine(Path.GetTempPath(), $"valdetorSetup_{Guid.NewGuid():N}");

				var extractSuccess = await InstallZipHelper.UnzipFileToDirAsync(
					packagePath,
					tempDir,
					true,
					new Progress<string>(LogCopy));

				if (!extractSuccess)
				{
					LogCopy("[X] ERROR: Failed to extract package");
					MessageBox.Show("Failed to extract installation package.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				LogCopy("[OK] Package extracted");
				UpdateProgress(30, "Extracted", "");

				// Step 3: Create target directories if needed
				LogCopy("[  ] Creating target directories...");
				// CreateDirectory does nothing for a folder that exists and creates any missing
				// parents, so the same call serves fresh installs and updates.
				Directory.CreateDirectory(_websitePath);
				Directory.CreateDirectory(_servicePath);
				LogCopy($"[OK] Website directory: {_websitePath}");
				LogCopy($"[OK] Service directory: {_servicePath}");
				UpdateProgress(35, "Directories created", "");

				// Step 4: Take site offline and stop service if updating
				if (_isUpdateMode)
				{
					// Set before the stop attempt, so any later exception triggers the restart.
					// Stop and offline failures are only logged, and the copy continues over a
					// running service or an online site.
					updateStopped = true;
					LogCopy("[  ] Stopping service for update...");
					try
					{
						WindowsServiceHelper.StopService("solvoVex", 30000);
						LogCopy("[OK] Service stopped");
					}
					catch (Exception ex)
					{
						LogCopy($"[!] Warning: Could not stop service: {ex.Message}");
					}

					LogCopy("[  ] Taking site offline...");
					try
					{
						await SiteMaintenanceHelper.TakeSiteOfflineAsync("cyraNex", new Progress<string>(LogCopy));
						LogCopy("[OK] Site offline");
					}
					catch (Exception ex)
					{
						LogCopy($"[!] Warning: Could not take site offline: {ex.Message}");
					}
				}

				// Create error tracker for directory sync operations
				var syncErrors = new DirectorySyncErrors();

				// Step 5: Copy files - cyraNexWebsite
				LogCopy("[  ] Copying cyraNexWebsite...");
				// One syncErrors object collects failures from every sync below. They are reported
				// as a count at the end and never stop the install.
				UpdateProgress(40, "cyraNexWebsite", "");
				// The website sync skips the templates and daltaRex folders and the
				// app_offline.htm file. daltaRex is synced separately into its own subfolder next.
				var websiteSource = Path.Combine(tempDir, "cyraNexWebsite");
				if (Directory.Exists(websiteSource))
				{
					// Exclude templates (protected folder) from sync
					await DirectorySyncHelper.SyncDirectories(
						websiteSource,
						_websitePath,
						excludedFolders: new[] { "templates", "daltaRex" },
						excludedFiles: new[] { "app_offline.htm" },  // Preserve maintenance page state
						new Progress<string>(msg => LogCopy($"  {msg}")),
						syncErrors);
					LogCopy("[OK] cyraNexWebsite copied");
				}
				else
				{
					LogCopy("[!] Warning: cyraNexWebsite not found in package");
				}

				LogCopy("[  ] Copying daltaRex...");
				UpdateProgress(55, "daltaRex", "");
				// Synced from the package root into a daltaRex folder under the website path, with
				// no exclusions. ApplyConfiguration and FinishWizard later look for daltaRex.exe
				// in that folder.
				var configSource = Path.Combine(tempDir, "daltaRex");
				var configTarget = Path.Combine(_websitePath, "daltaRex");
				if (Directory.Exists(configSource))
				{
					await DirectorySyncHelper.SyncDirectories(
						configSource,
						configTarget,
						progress: new Progress<string>(msg => LogCopy($"  {msg}")),
						syncErrors: syncErrors);
					LogCopy("[OK] daltaRex copied");
				}
				else
				{
					LogCopy("[!] Warning: daltaRex not found in package");
				}

				// Step 6: Copy files - solvoVex
				LogCopy("[  ] Copying solvoVex...");
				UpdateProgress(70, "solvoVex", "");
				// The service sync excludes the four runner folders. Each of them is then synced
				// into its own subfolder of the service path. A component missing from the package
				// logs a warning and is skipped.
				var serviceSource = Path.Combine(tempDir, "solvoVex");
				if (Directory.Exists(serviceSource))
				{
					// Exclude runner directories - they have their own copy steps below
					await DirectorySyncHelper.SyncDirectories(
						serviceSource,
						_servicePath,
						excludedFolders: new[] { "galreRex", "jalleTia", "valdetorMlTrainingRunner", "valdetorBackup" },
						progress: new Progress<string>(msg => LogCopy($"  {msg}")),
						syncErrors: syncErrors);
					LogCopy("[OK] solvoVex copied");
				}
				else
				{
					LogCopy("[!] Warning: solvoVex not found in package");
				}

				LogCopy("[  ] Copying galreRex...");
				UpdateProgress(80, "galreRex", "");
				var actionRunnerSource = Path.Combine(tempDir, "galreRex");
				var actionRunnerTarget = Path.Combine(_servicePath, "galreRex");
				if (Directory.Exists(actionRunnerSource))
				{
					await DirectorySyncHelper.SyncDirectories(
						actionRunnerSource,
						actionRunnerTarget,
						progress: new Progress<string>(msg => LogCopy($"  {msg}")),
						syncErrors: syncErrors);
					LogCopy("[OK] galreRex copied");
				}
				else
				{
					LogCopy("[!] Warning: galreRex not found in package");
				}

				LogCopy("[  ] Copying jalleTia...");
				UpdateProgress(90, "jalleTia", "");
				var pipelinesSource = Path.Combine(tempDir, "jalleTia");
				var pipelinesTarget = Path.Combine(_servicePath, "jalleTia");
				if (Directory.Exists(pipelinesSource))
				{
					await DirectorySyncHelper.SyncDirectories(
						pipelinesSource,
						pipelinesTarget,
						progress: new Progress<string>(msg => LogCopy($"  {msg}")),
						syncErrors: syncErrors);
					LogCopy("[OK] jalleTia copied");
				}
				else
				{
					LogCopy("[!] Warning: jalleTia not found in package");
				}

				LogCopy("[  ] Copying valdetorMlTrainingRunner...");
				UpdateProgress(90, "valdetorMlTrainingRunner", "");
				var mlTrainingSource = Path.Combine(tempDir, "valdetorMlTrainingRunner");
				var mlTrainingTarget = Path.Combine(_servicePath, "valdetorMlTrainingRunner");
				if (Directory.Exists(mlTrainingSource))
				{
					await DirectorySyncHelper.SyncDirectories(
						mlTrainingSource,
						mlTrainingTarget,
						progress: new Progress<string>(msg => LogCopy($"  {msg}")),
						syncErrors: syncErrors);
					LogCopy("[OK] valdetorMlTrainingRunner copied");
				}
				else
				{
					LogCopy("[!] Warning: valdetorMlTrainingRunner not found in package");
				}

				// Step 6b: Copy valdetorBackup (required by the daily backup job). If it fails there is
				// no backer and no backups - so surface the failure loudly, don't just speak to the log.
				LogCopy("[  ] Copying valdetorBackup...");
				UpdateProgress(90, "valdetorBackup", "");
				var backupSource = Path.Combine(tempDir, "valdetorBackup");
				// A null service path throws here. The generic catch turns that into an error box
				// and restarts a service that the update had stopped.
				var backupInstallRoot = _servicePath
					?? throw new InvalidOperationException("Service path is not set; cannot install valdetorBackup.");
				var backupDest = Path.Combine(backupInstallRoot, "valdetorBackup");
				if (Directory.Exists(backupSource))
				{
					await DirectorySyncHelper.SyncDirectories(
						backupSource,
						backupDest,
						progress: new Progress<string>(msg => LogCopy($"  {msg}")),
						syncErrors: syncErrors);

					// Catch a silently half-copied folder: report it now rather
					// than leaving a backup folder that is missing files we depend on later
					string backupExe = Path.Combine(backupDest, "valdetorBackup.exe");
					// The only check made is whether valdetorBackup.exe exists after the sync. If
					// it is absent, an error is logged but the install continues.
					if (File.Exists(backupExe))
					{
						LogCopy("[OK] valdetorBackup copied");
					}
					else
					{
						LogCopy($"[X] ERROR: {backupExe} is missing after the copy - the daily backup will not run. See the copy errors above.");
					}
				}
				else
				{
					LogCopy("[!] Warning: valdetorBackup not found in package");
				}

				// Step 7: Update registry with paths (single source of truth for future operations)
				LogCopy("[  ] Saving paths to registry...");
				// Paths are written only after the copies. A run that failed or returned earlier
				// leaves the registry values unchanged.
				RegistryHelper.SetWebsitePath(_websitePath, new Progress<string>(LogCopy));
				RegistryHelper.SetServicePath(_servicePath, new Progress<string>(LogCopy));
				LogCopy("[OK] Paths saved to registry");
				UpdateProgress(90, "Registry updated", "");

				// Step 8: Copy full OfflinePackage to service directory FIRST (needed for Product DB install)
				var sourceOfflinePackageDir = Path.Combine(tempDir, "OfflinePackage");
				var serviceOfflinePackageDir = Path.Combine(_servicePath, "OfflinePackage");

				if (Directory.Exists(sourceOfflinePackageDir))
				{
					LogCopy("[  ] Copying offline package to service directory...");
					UpdateProgress(91, "Copying offline package", "");

					try
					{
						// Delete existing OfflinePackage folder first (full replace)
						if (Directory.Exists(serviceOfflinePackageDir))
						{
							// Unlike the synced folders, the service copy of OfflinePackage is
							// deleted and then copied again in full, without the image, by
							// ServerCubeImageCopy.
							Directory.Delete(serviceOfflinePackageDir, recursive: true);
						}

						// SQL backups live in the image only, not the service copy (see ServerCubeImageCopy)
						ServerCubeImageCopy.CopyPackageWithoutImage(
							sourceOfflinePackageDir,
							serviceOfflinePackageDir);
						LogCopy("[OK] Offline package copied to service directory");
					}
					catch (Exception ex)
					{
						LogCopy($"[!] ERROR: Could not copy offline package: {ex.Message}");
						Log.Error(ex, "Failed to copy OfflinePackage to service directory");
					}

					// Step 8b: Copy the cube image from package to ProgramData.
					// Runs independently - the image lives in ProgramData with the other
					// runtime data, so it cannot ride along with the service/website copies.
					string serverOfflineFolder = DesktopCubeImage.ServerOfflineFolder;
					try
					{
						// The callback receives the image folder and passes it, together with the
						// app pool account, to CubeImageFolderSecurity.Protect. The return value
						// is the number of files copied. A failure is logged and the install goes
						// on.
						int copiedCount = ServerCubeImageCopy.CopyFromPackage(
							sourceOfflinePackageDir,
							serverOfflineFolder,
							imageFolder =>
							{
								CubeImageFolderSecurity.Protect(
									imageFolder,
									IISInstallHelper.GetAppPoolAccount("cyraNexAppPool"));
							});

						LogCopy($"[OK] {copiedCount} cube image file(s) copied to {serverOfflineFolder}");
					}
					catch (Exception ex)
					{
						LogCopy($"[!] ERROR: Could not copy the cube image file to {serverOfflineFolder}: {ex.Message}");
						Log.Error(ex, $"Failed to copy the cube image file to {serverOfflineFolder}");
					}

					UpdateProgress(93, "Packages bundled with website", "");
				}
				else
				{
					// A package without OfflinePackage is logged as an error, but resource
					// creation and the rest of the run still proceed.
					LogCopy("[!] ERROR: OfflinePackage folder not found in update zip");
					LogCopy("[!] This is unexpected - the update package may be incomplete");
					Log.Error("OfflinePackage folder missing from update zip at: " + sourceOfflinePackageDir);
				}

				UpdateProgress(94, "Offline content handled", "");

				// Step 10: Create IIS site and service if this is a fresh install
				await CreateResourcesIfNeeded();
				// CreateResourcesIfNeeded runs in both modes, and only creates the pool, site or
				// service when it is missing.
				UpdateProgress(98, "Resources ready", "");

				// Step 11: Start service back up if we stopped it
				if (_isUpdateMode)
				{
					// Cleared before the restart, so an exception from here on does not restart
					// the service a second time.
					updateStopped = false;
					StartServiceAndBringSiteOnline();
				}

				UpdateProgress(100, "Complete", "");
				LogCopy("");
				LogCopy("========================================");
				LogCopy("File copy complete!");

				// Report any sync errors
				if (syncErrors.HasErrors)
				{
					// Files that failed to sync are counted in this summary, not listed.
					LogCopy($"[!] {syncErrors.Errors.Count} file(s) could not be copied - check log for details");
				}

				LogCopy("========================================");

				// Wait briefly then move to Screen 3
				await Task.Delay(1000);
				// This is the only path that leaves screen 2. Every other exit stays there with
				// Cancel available.
				ShowScreen(3);
			}
			catch (OperationCanceledException)
			{
				LogCopy("");
				LogCopy("[X] Installation cancelled by user");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error during file copy");
				LogCopy($"[X] ERROR: {ex.Message}");
				// Restarts the service and removes app_offline.htm only when the stop was
				// attempted and the normal restart has not run yet.
				if (updateStopped)
					StartServiceAndBringSiteOnline();
				MessageBox.Show($"Error during file copy: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Clean up temp directory
				if (tempDir != null && Directory.Exists(tempDir))
				{
					try
					{
						// The extracted package is removed on every exit path once it exists. A
						// failure to delete it is only logged.
						Directory.Delete(tempDir, true);
						LogCopy("[OK] Temp directory cleaned up");
					}
					catch (Exception ex)
					{
						LogCopy($"[!] Warning: Could not clean temp directory: {ex.Message}");
					}
				}

				_fileCopyCts?.Dispose();
				_fileCopyCts = null;
				buttonCancel.Enabled = true;
			}
		}

		/// <summary>
		/// Get the installation package - checks local first, then downloads if needed.
		/// </summary>
		private async Task<string> GetInstallationPackageAsync(CancellationToken cancellationToken)
		{
			// Uses the same two-file offline test as CheckAvailableVersion. Otherwise it asks for
			// the online version, lets DownloadHelper reuse its shared cache or download, and
			// returns the file path. Any exception, including a cancelled download, returns null.
			var setupAppDir = AppContext.BaseDirectory;
			var localZip = Path.Combine(setupAppDir, "cyraNex.zip");
			var localVersionFile = Path.Combine(setupAppDir, "VersionInfo.txt");

			// Check for local/offline package first
			if (File.Exists(localZip) && File.Exists(localVersionFile))
			{
				LogCopy($"[OK] Using offline package: {localZip}");
				return localZip;
			}

			// Download from Azure
			LogCopy("[  ] No offline package found, checking shared cache...");

			try
			{
				var latestVersion = await UpdateCyraNex.CheckForOnlineVersionAsync();
				if (string.IsNullOrEmpty(latestVersion))
				{
					LogCopy("[X] Could not determine latest version");
					return null;
				}

				LogCopy($"[OK] Latest version: {latestVersion}");

				// Check if cached
				if (DownloadHelper.IsNewCyraNexDownloadAvailable(latestVersion))
				{
					LogCopy($"[OK] Using cached package from shared download folder");
				}
				else
				{
					LogCopy("[  ] Downloading to shared cache...");
				}

				// Download/get from cache
				var progress = new Progress<string>(msg => LogCopy($"[  ] {msg}"));
				var progressInt = new Progress<int>(percent =>
				{
					// Maps the download percent into the 5 to 20 band of the overall bar with
					// integer math. For example, 0 gives 5, 50 gives 5 + 750/100 = 12, and 100
					// gives 20.
					UpdateProgress(5 + (percent * 15 / 100), $"Downloading... {percent}%", "");
				});

				var downloadedFile = await DownloadHelper.DownloadLatestCyraNexVersionAsync(
					latestVersion,
					progress,
					progressInt,
					cancellationToken);

				LogCopy($"[OK] Package ready");
				return downloadedFile;
			}
			catch (Exception ex)
			{
				LogCopy($"[X] Download failed: {ex.Message}");
				return null;
			}
		}

		/// <summary>
		/// When called from another thread, it re-invokes itself on the UI thread before setting
		/// the bar and labels. percent must lie in the bar's 0 to 100 range, or setting Value
		/// throws.
		/// </summary>
		private void UpdateProgress(int percent, string component, string file)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() => UpdateProgress(percent, component, file)));
				return;
			}

			progressBarCopy.Value = percent;
			labelProgressPercent.Text = $"{percent}%";
			labelCurrentComponent.Text = $"Current: {component}";
			labelCurrentFile.Text = file;
		}

		/// <summary>
		/// Writes each message both to the on-screen copy log and to the application log. Helpers
		/// reach it through Progress&lt;string&gt;, and calls from other threads are marshalled
		/// with Invoke.
		/// </summary>
		private void LogCopy(string message)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() => LogCopy(message)));
				return;
			}

			textBoxCopyLog.AppendText($"{message}{Environment.NewLine}");
			Log.Information(message);
		}

		/// <summary>
		/// Create IIS site, app pool, and Windows service if they don't exist.
		/// </summary>
		private async Task CreateResourcesIfNeeded()
		{
			// Each resource is created only when it is missing, so in update mode the existing
			// pool, site and service are left as they are. The app pool is created before the site
			// that references it. A new site gets an HTTP binding for localhost on port 80.
			var progress = new Progress<string>(LogCopy);

			// Create app pool if needed
			if (!IISInstallHelper.AppPoolExists("cyraNexAppPool"))
			{
				LogCopy("[  ] Creating IIS app pool...");
				if (IISInstallHelper.CreateAppPool("cyraNexAppPool", progress))
				{
					LogCopy("[OK] IIS app pool created");
				}
				else
				{
					LogCopy("[!] Warning: Could not create app pool");
				}
			}
			else
			{
				LogCopy("[OK] IIS app pool already exists");
			}

			// Create IIS site if needed
			if (!IISInstallHelper.SiteExists("cyraNex"))
			{
				LogCopy("[  ] Creating IIS website...");
				if (IISInstallHelper.CreateSite("cyraNex", _websitePath, "cyraNexAppPool", 80, "localhost", progress))
				{
					LogCopy("[OK] IIS website created with HTTP binding (localhost:80)");
				}
				else
				{
					LogCopy("[!] Warning: Could not create IIS website");
				}
			}
			else
			{
				LogCopy("[OK] IIS website already exists");
			}

			// Install Windows service if needed
			if (!WindowsServiceHelper.ServiceExists("solvoVex"))
			{
				LogCopy("[  ] Installing Windows service...");
				// The service is registered only when solvoVex.exe exists at the root of the
				// service path, and it uses delayed-auto start. Failures are logged as warnings.
				var servicePath = Path.Combine(_servicePath, "solvoVex.exe");
				if (File.Exists(servicePath))
				{
					if (WindowsServiceHelper.InstallService(
						"solvoVex",
						"cyraNex Service",
						"Background processing service for cyraNex Enterprise",
						servicePath,
						"delayed-auto",
						progress))
					{
						LogCopy("[OK] Windows service installed");
					}
					else
					{
						LogCopy("[!] Warning: Could not install Windows service");
					}
				}
				else
				{
					LogCopy($"[!] Warning: Service executable not found: {servicePath}");
				}
			}
			else
			{
				LogCopy("[OK] Windows service already exists");
			}

			await Task.CompletedTask;
		}

		#endregion

		#region Configuration (Screen 3)

		/// <summary>
		/// Starts the app pool and site, starts the service only when a connection string and a
		/// valid license exist, creates Start Menu shortcuts and then fills screen 4's status
		/// labels. Messages go to the application log, not the copy log. Each step catches its own
		/// failures.
		/// </summary>
		private async Task ApplyConfiguration()
		{
			bool hasErrors = false;
			var progress = new Progress<string>(msg => Log.Information($"  {msg}"));

			try
			{
				Log.Information("Finalizing configuration...");
				bool iisStarted = false;

				// 1. FIRST: Start IIS site (independent of service)
				Log.Information("[  ] Starting IIS website...");
				try
				{
					var poolStarted = IISInstallHelper.StartAppPool("cyraNexAppPool", progress);
					// The pool is started first and its result kept. iisStarted is true only when
					// both the pool and the site report success; for example, pool true and site
					// false gives false.
					iisStarted = IISInstallHelper.StartSite("cyraNex", progress) && poolStarted;
					Log.Information("[OK] IIS website started");
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error starting IIS site");
					hasErrors = true;
				}

				// 2. Then check if service can start (requires DB + license in registry)
				bool hasDbConnection = false;
				bool hasValidLicense = false;
				var prerequisiteIssues = new List<string>();

				try
				{
					// Check registry for saved settings (saved via Enterprise Configuration)
					var registrySettings = valdetor.SecretsVault.VaultSettingsHelper.LoadSettings("cyraNexEnterprise");
					// A null settings object gives a null connection string, which is reported as
					// the same not-configured issue.
					var connectionString = registrySettings?.SqlServerConnectionString;

					if (string.IsNullOrEmpty(connectionString))
						prerequisiteIssues.Add("Database connection not configured");

					// Check for license
					hasValidLicense = valdetor.Engine.Licensing.LicenseHelper.GetCurrentLicense()?.IsValid() ?? false;
					if (!hasValidLicense)
						prerequisiteIssues.Add("No valid license");

					// hasDbConnection requires both a non-empty connection string and a valid
					// license, and it alone decides whether the service start is attempted.
					hasDbConnection = !string.IsNullOrEmpty(connectionString) && hasValidLicense;
				}
				catch (Exception ex)
				{
					Log.Warning($"Could not check service start prerequisites: {ex.Message}");
					prerequisiteIssues.Add("Error checking prerequisites: " + ex.Message);
				}

				// 3. Try to start service only if prerequisites are met
				if (hasDbConnection)
				{
					Log.Information("[  ] Starting Windows service...");
					try
					{
						// A one-second pause comes before the start request, which is given a
						// 30000 ms timeout.
						await Task.Delay(1000);
						if (WindowsServiceHelper.StartService("solvoVex", 30000))
						{
							Log.Information("[OK] Windows service started");
						}
						else
						{
							Log.Information("[!] Warning: Could not start service");
							hasErrors = true;
						}
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Error starting Windows service");
						hasErrors = true;
					}
				}
				else
				{
					// Service stays STOPPED - this is intentional, not an error
					Log.Information("[INFO] Windows service installed but NOT started");
					// Every collected reason is logged. For example, when neither exists, both
					// "Database connection not configured" and "No valid license" appear.
					foreach (var issue in prerequisiteIssues)
					{
						Log.Information($"[INFO] Reason: {issue}");
					}
					Log.Information("[INFO] Run Configuration Tool to complete setup, then start the service");
				}

				// 4. Create Start Menu shortcuts (for all users)
				Log.Information("[  ] Creating Start Menu shortcuts...");
				try
				{
					// Find the configuration exe in the website folder
					var configExePath = Path.Combine(_websitePath, "daltaRex", "daltaRex.exe");
					// Shortcuts need daltaRex.exe inside the website folder, where StartFileCopy
					// synced it. Otherwise only a warning is logged.
					if (File.Exists(configExePath))
					{
						if (ShortcutHelper.CreateStartMenuShortcuts(configExePath, progress))
						{
							Log.Information("[OK] Start Menu shortcuts created");
						}
						else
						{
							Log.Information("[!] Warning: Could not create Start Menu shortcuts");
						}
					}
					else
					{
						Log.Information($"[!] Warning: Configuration exe not found at {configExePath}");
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error creating Start Menu shortcuts");
				}

				// 5. Update completion screen with status
				bool iisRunning = iisStarted && IISInstallHelper.SiteExists("cyraNex");
				// IIS status combines the start results with a fresh existence check. Service
				// status queries the live state, so a service left stopped for missing
				// prerequisites shows Not Running.
				bool serviceRunning = WindowsServiceHelper.ServiceExists("solvoVex") && IsServiceRunning("solvoVex");
				UpdateCompletionStatus(iisRunning, serviceRunning);

				if (hasErrors)
				{
					Log.Information("Configuration completed with some warnings - check log for details");
				}
				else
				{
					Log.Information("Configuration completed successfully");
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error applying configuration");
				// This box only appears for failures outside the per-step catches. Screen 4 is
				// shown afterwards either way.
				MessageBox.Show($"Error: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Any failure while querying the status, such as a missing service, is reported as not
		/// running.
		/// </summary>
		private static bool IsServiceRunning(string serviceName)
		{
			try
			{
				return WindowsServiceHelper.GetServiceStatus(serviceName) == ServiceControllerStatus.Running;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Starts the service again and deletes app_offline.htm, which is what brings the site back.
		/// Only update mode took them down, so only update mode calls this.
		/// </summary>
		private void StartServiceAndBringSiteOnline()
		{
			LogCopy("[  ] Starting service...");
			try
			{
				// The service start and the offline-file delete are tried separately, so a failed
				// start still brings the site back online.
				WindowsServiceHelper.StartService("solvoVex", 30000);
				LogCopy("[OK] Service started");
			}
			catch (Exception ex)
			{
				LogCopy($"[!] Warning: Could not start service: {ex.Message}");
			}

			try
			{
				// The site comes back when the helper-named app_offline.htm file is deleted. If no
				// such file exists, nothing is done or logged.
				var offlineFile = SiteMaintenanceHelper.GetAppOfflineFilename("cyraNex");
				if (File.Exists(offlineFile))
				{
					File.Delete(offlineFile);
					LogCopy("[OK] Site back online");
				}
			}
			catch (Exception ex)
			{
				LogCopy($"[!] Warning: Could not bring site online: {ex.Message}");
			}
		}

		private void UpdateCompletionStatus(bool iisRunning, bool serviceRunning)
		{
			// Green text marks a running component and red marks one that is not running.
			labelIISStatusValue.Text = iisRunning ? "Running" : "Not Running";
			labelIISStatusValue.ForeColor = iisRunning ? Color.Green : Color.Red;

			labelServiceStatusValue.Text = serviceRunning ? "Running" : "Not Running";
			labelServiceStatusValue.ForeColor = serviceRunning ? Color.Green : Color.Red;
		}

		#endregion

		#region Screen 4 - Finish

		/// <summary>
		/// Launching daltaRex.exe is attempted only when the box is checked and the file exists. A
		/// launch failure is logged, and the wizard still closes with DialogResult.OK.
		/// </summary>
		private void FinishWizard()
		{
			// Launch configuration if requested
			if (checkBoxLaunchConfig.Checked)
			{
				try
				{
					var configExe = Path.Combine(_websitePath ?? "", "daltaRex", "daltaRex.exe");
					if (File.Exists(configExe))
					{
						Process.Start(configExe);
					}
				}
				catch (Exception ex)
				{
					Log.Warning($"Could not launch configuration: {ex.Message}");
				}
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Only the components container is disposed here. The base Form disposal takes care of the
		/// child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds every control in code for a 600 by 450 client area. The header is 60 high and
		/// docked at the top, the content panels are 340 high starting at y 60, and the buttons
		/// panel is 50 high and docked at the bottom. Only screen 1's panel starts visible. The
		/// logo is loaded from an Images folder beside the executable when present, and any load
		/// error is ignored.
		/// </summary>
		private void InitializeComponent()
		{
			panelHeader = new Panel();
			pictureBoxLogo = new PictureBox();
			labelTitle = new Label();
			labelVersion = new Label();
			labelOfflineMode = new Label();
			panelScreen1 = new Panel();
			labelScreen1Title = new Label();
			labelScreen1Subtitle = new Label();
			labelWebsitePath = new Label();
			textBoxWebsitePath = new TextBox();
			labelWebsitePathReadOnly = new Label();
			buttonBrowseWebsite = new Button();
			labelServicePath = new Label();
			textBoxServicePath = new TextBox();
			labelServicePathReadOnly = new Label();
			buttonBrowseService = new Button();
			labelInstalledVersion = new Label();
			labelInstalledVersionValue = new Label();
			labelInstalledVersionNote = new Label();
			labelAvailableVersion = new Label();
			labelAvailableVersionValue = new Label();
			labelAvailableVersionNote = new Label();
			checkBoxForceUpdate = new CheckBox();
			panelScreen2 = new Panel();
			labelScreen2Title = new Label();
			progressBarCopy = new ProgressBar();
			labelProgressPercent = new Label();
			labelCurrentComponent = new Label();
			labelCurrentFile = new Label();
			textBoxCopyLog = new TextBox();
			panelScreen3 = new Panel();
			labelScreen3Title = new Label();
			groupBoxBinding = new GroupBox();
			labelBindingLabel = new Label();
			labelBindingValue = new Label();
			labelCertificateLabel = new Label();
			labelCertificateValue = new Label();
			buttonChangeBinding = new Button();
			groupBoxIdentity = new GroupBox();
			labelIdentityLabel = new Label();
			labelIdentityValue = new Label();
			buttonChangeIdentity = new Button();
			panelScreen4 = new Panel();
			labelScreen4Title = new Label();
			labelCompletionMessage = new Label();
			labelIISStatus = new Label();
			labelIISStatusValue = new Label();
			labelServiceStatus = new Label();
			labelServiceStatusValue = new Label();
			labelTaskbarTip = new Label();
			checkBoxLaunchConfig = new CheckBox();
			panelPrerequisitesError = new Panel();
			labelPrerequisitesTitle = new Label();
			textBoxPrerequisitesErrors = new TextBox();
			buttonRecheck = new Button();
			buttonExitPrereq = new Button();
			panelButtons = new Panel();
			buttonUninstall = new Button();
			buttonCancel = new Button();
			buttonBack = new Button();
			buttonNext = new Button();
			buttonViewLog = new Button();
			panelHeader.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)pictureBoxLogo).BeginInit();
			panelScreen1.SuspendLayout();
			panelScreen2.SuspendLayout();
			panelScreen3.SuspendLayout();
			groupBoxBinding.SuspendLayout();
			groupBoxIdentity.SuspendLayout();
			panelScreen4.SuspendLayout();
			panelPrerequisitesError.SuspendLayout();
			panelButtons.SuspendLayout();
			SuspendLayout();

			// panelHeader
			panelHeader.BackColor = Color.FromArgb(0, 82, 147);
			panelHeader.Controls.Add(pictureBoxLogo);
			panelHeader.Controls.Add(labelTitle);
			panelHeader.Controls.Add(labelOfflineMode);
			panelHeader.Controls.Add(labelVersion);
			panelHeader.Dock = DockStyle.Top;
			panelHeader.Location = new Point(0, 0);
			panelHeader.Name = "panelHeader";
			panelHeader.Size = new Size(600, 60);

			// pictureBoxLogo
			pictureBoxLogo.Location = new Point(12, 5);
			pictureBoxLogo.Name = "pictureBoxLogo";
			pictureBoxLogo.Size = new Size(100, 50);
			pictureBoxLogo.SizeMode = PictureBoxSizeMode.Zoom;
			pictureBoxLogo.TabStop = false;
			try
			{
				var logoPath = Path.Combine(AppContext.BaseDirectory, "Images", "valdetor-logo-150x50px.png");
				if (File.Exists(logoPath))
				{
					pictureBoxLogo.Image = Image.FromFile(logoPath);
				}
			}
			catch
			{
				// Logo is optional
			}

			// labelTitle
			labelTitle.AutoSize = true;
			labelTitle.Font = new Font("Segoe UI", 16F, FontStyle.Bold);
			labelTitle.ForeColor = Color.White;
			labelTitle.Location = new Point(120, 18);
			labelTitle.Name = "labelTitle";
			labelTitle.Text = "cyraNex Enterprise Setup";

			// labelOfflineMode
			labelOfflineMode.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			labelOfflineMode.BackColor = Color.FromArgb(255, 193, 7);
			labelOfflineMode.ForeColor = Color.Black;
			labelOfflineMode.Font = new Font("Segoe UI", 8F, FontStyle.Bold);
			labelOfflineMode.Location = new Point(505, 8);
			labelOfflineMode.Name = "labelOfflineMode";
			labelOfflineMode.Size = new Size(85, 18);
			labelOfflineMode.Text = "OFFLINE MODE";
			labelOfflineMode.TextAlign = ContentAlignment.MiddleCenter;
			labelOfflineMode.Visible = false;

			// labelVersion
			labelVersion.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			labelVersion.ForeColor = Color.White;
			labelVersion.Location = new Point(480, 40);
			labelVersion.Name = "labelVersion";
			labelVersion.Size = new Size(110, 15);
			labelVersion.Text = "v1.0.0";
			labelVersion.TextAlign = ContentAlignment.TopRight;

			// panelScreen1
			panelScreen1.Controls.Add(labelScreen1Title);
			panelScreen1.Controls.Add(labelScreen1Subtitle);
			panelScreen1.Controls.Add(labelWebsitePath);
			panelScreen1.Controls.Add(textBoxWebsitePath);
			panelScreen1.Controls.Add(labelWebsitePathReadOnly);
			panelScreen1.Controls.Add(buttonBrowseWebsite);
			panelScreen1.Controls.Add(labelServicePath);
			panelScreen1.Controls.Add(textBoxServicePath);
			panelScreen1.Controls.Add(labelServicePathReadOnly);
			panelScreen1.Controls.Add(buttonBrowseService);
			panelScreen1.Controls.Add(labelInstalledVersion);
			panelScreen1.Controls.Add(labelInstalledVersionValue);
			panelScreen1.Controls.Add(labelInstalledVersionNote);
			panelScreen1.Controls.Add(labelAvailableVersion);
			panelScreen1.Controls.Add(labelAvailableVersionValue);
			panelScreen1.Controls.Add(labelAvailableVersionNote);
			panelScreen1.Controls.Add(checkBoxForceUpdate);
			panelScreen1.Location = new Point(0, 60);
			panelScreen1.Name = "panelScreen1";
			panelScreen1.Size = new Size(600, 340);

			// labelScreen1Title
			labelScreen1Title.AutoSize = true;
			labelScreen1Title.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
			labelScreen1Title.Location = new Point(20, 20);
			labelScreen1Title.Text = "Step 1 of 4: Installation Directories";

			// labelScreen1Subtitle
			labelScreen1Subtitle.AutoSize = true;
			labelScreen1Subtitle.Location = new Point(20, 50);
			labelScreen1Subtitle.Text = "Select where to install cyraNex Enterprise:";

			// labelWebsitePath
			labelWebsitePath.AutoSize = true;
			labelWebsitePath.Location = new Point(20, 90);
			labelWebsitePath.Text = "Website Directory:";

			// textBoxWebsitePath
			textBoxWebsitePath.Location = new Point(20, 110);
			textBoxWebsitePath.Name = "textBoxWebsitePath";
			textBoxWebsitePath.Size = new Size(470, 23);
			textBoxWebsitePath.Text = @"C:\inetpub\wwwroot\cyraNex";

			// labelWebsitePathReadOnly
			labelWebsitePathReadOnly.Location = new Point(20, 110);
			labelWebsitePathReadOnly.AutoSize = true;
			labelWebsitePathReadOnly.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelWebsitePathReadOnly.Visible = false;

			// buttonBrowseWebsite
			buttonBrowseWebsite.Location = new Point(500, 109);
			buttonBrowseWebsite.Name = "buttonBrowseWebsite";
			buttonBrowseWebsite.Size = new Size(75, 25);
			buttonBrowseWebsite.Text = "Browse...";
			buttonBrowseWebsite.Click += buttonBrowseWebsite_Click;

			// labelServicePath
			labelServicePath.AutoSize = true;
			labelServicePath.Location = new Point(20, 150);
			labelServicePath.Text = "Service Directory:";

			// textBoxServicePath
			textBoxServicePath.Location = new Point(20, 170);
			textBoxServicePath.Name = "textBoxServicePath";
			textBoxServicePath.Size = new Size(470, 23);
			textBoxServicePath.Text = @"C:\Program Files\solvoVex";

			// labelServicePathReadOnly
			labelServicePathReadOnly.Location = new Point(20, 170);
			labelServicePathReadOnly.AutoSize = true;
			labelServicePathReadOnly.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelServicePathReadOnly.Visible = false;

			// buttonBrowseService
			buttonBrowseService.Location = new Point(500, 169);
			buttonBrowseService.Name = "buttonBrowseService";
			buttonBrowseService.Size = new Size(75, 25);
			buttonBrowseService.Text = "Browse...";
			buttonBrowseService.Click += buttonBrowseService_Click;

			// labelInstalledVersion
			labelInstalledVersion.AutoSize = true;
			labelInstalledVersion.Location = new Point(20, 220);
			labelInstalledVersion.Text = "Installed Version:";
			labelInstalledVersion.Visible = false;

			// labelInstalledVersionValue
			labelInstalledVersionValue.AutoSize = true;
			labelInstalledVersionValue.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelInstalledVersionValue.Location = new Point(130, 220);
			labelInstalledVersionValue.Text = "-";
			labelInstalledVersionValue.Visible = false;

			// labelInstalledVersionNote
			labelInstalledVersionNote.AutoSize = true;
			labelInstalledVersionNote.ForeColor = Color.FromArgb(96, 96, 96);
			labelInstalledVersionNote.Font = new Font("Segoe UI", 8F, FontStyle.Italic);
			labelInstalledVersionNote.Location = new Point(240, 221);
			labelInstalledVersionNote.Text = "Currently running on this server";
			labelInstalledVersionNote.Visible = false;

			// labelAvailableVersion
			labelAvailableVersion.AutoSize = true;
			labelAvailableVersion.Location = new Point(20, 250);
			labelAvailableVersion.Text = "Available Version:";

			// labelAvailableVersionValue
			labelAvailableVersionValue.AutoSize = true;
			labelAvailableVersionValue.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelAvailableVersionValue.Location = new Point(130, 250);
			labelAvailableVersionValue.Text = "Checking...";

			// labelAvailableVersionNote
			labelAvailableVersionNote.AutoSize = true;
			labelAvailableVersionNote.ForeColor = Color.FromArgb(96, 96, 96);
			labelAvailableVersionNote.Font = new Font("Segoe UI", 8F, FontStyle.Italic);
			labelAvailableVersionNote.Location = new Point(240, 251);
			labelAvailableVersionNote.Text = "Will be installed when you click Next";

			// checkBoxForceUpdate
			checkBoxForceUpdate.AutoSize = true;
			checkBoxForceUpdate.Location = new Point(20, 290);
			checkBoxForceUpdate.Name = "checkBoxForceUpdate";
			checkBoxForceUpdate.Text = "Force update (reinstall even if versions match)";
			checkBoxForceUpdate.Visible = false;

			// panelScreen2
			panelScreen2.Controls.Add(labelScreen2Title);
			panelScreen2.Controls.Add(progressBarCopy);
			panelScreen2.Controls.Add(labelProgressPercent);
			panelScreen2.Controls.Add(labelCurrentComponent);
			panelScreen2.Controls.Add(labelCurrentFile);
			panelScreen2.Controls.Add(textBoxCopyLog);
			panelScreen2.Location = new Point(0, 60);
			panelScreen2.Name = "panelScreen2";
			panelScreen2.Size = new Size(600, 340);
			panelScreen2.Visible = false;

			// labelScreen2Title
			labelScreen2Title.AutoSize = true;
			labelScreen2Title.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
			labelScreen2Title.Location = new Point(20, 20);
			labelScreen2Title.Text = "Step 2 of 4: Copying Files";

			// progressBarCopy
			progressBarCopy.Location = new Point(20, 60);
			progressBarCopy.Name = "progressBarCopy";
			progressBarCopy.Size = new Size(520, 30);

			// labelProgressPercent
			labelProgressPercent.AutoSize = true;
			labelProgressPercent.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelProgressPercent.Location = new Point(545, 67);
			labelProgressPercent.Text = "0%";

			// labelCurrentComponent
			labelCurrentComponent.AutoSize = true;
			labelCurrentComponent.Location = new Point(20, 100);
			labelCurrentComponent.Text = "Preparing...";

			// labelCurrentFile
			labelCurrentFile.AutoSize = true;
			labelCurrentFile.ForeColor = Color.Gray;
			labelCurrentFile.Location = new Point(20, 120);
			labelCurrentFile.Text = "";

			// textBoxCopyLog
			textBoxCopyLog.Location = new Point(20, 150);
			textBoxCopyLog.Multiline = true;
			textBoxCopyLog.Name = "textBoxCopyLog";
			textBoxCopyLog.ReadOnly = true;
			textBoxCopyLog.ScrollBars = ScrollBars.Vertical;
			textBoxCopyLog.Size = new Size(555, 170);
			textBoxCopyLog.Font = new Font("Consolas", 9F);

			// panelScreen3
			panelScreen3.Controls.Add(labelScreen3Title);
			panelScreen3.Controls.Add(groupBoxBinding);
			panelScreen3.Controls.Add(groupBoxIdentity);
			panelScreen3.Location = new Point(0, 60);
			panelScreen3.Name = "panelScreen3";
			panelScreen3.Size = new Size(600, 340);
			panelScreen3.Visible = false;

			// labelScreen3Title
			labelScreen3Title.AutoSize = true;
			labelScreen3Title.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
			labelScreen3Title.Location = new Point(20, 20);
			labelScreen3Title.Text = "Step 3 of 4: Configuration";

			// groupBoxBinding
			groupBoxBinding.Controls.Add(labelBindingLabel);
			groupBoxBinding.Controls.Add(labelBindingValue);
			groupBoxBinding.Controls.Add(labelCertificateLabel);
			groupBoxBinding.Controls.Add(labelCertificateValue);
			groupBoxBinding.Controls.Add(buttonChangeBinding);
			groupBoxBinding.Location = new Point(20, 50);
			groupBoxBinding.Name = "groupBoxBinding";
			groupBoxBinding.Size = new Size(555, 110);
			groupBoxBinding.Text = "Website Binding";

			// labelBindingLabel
			labelBindingLabel.AutoSize = true;
			labelBindingLabel.Location = new Point(15, 30);
			labelBindingLabel.Text = "Binding:";

			// labelBindingValue
			labelBindingValue.AutoSize = true;
			labelBindingValue.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelBindingValue.Location = new Point(85, 30);
			labelBindingValue.Text = "http://localhost/";

			// labelCertificateLabel
			labelCertificateLabel.AutoSize = true;
			labelCertificateLabel.Location = new Point(15, 55);
			labelCertificateLabel.Text = "Certificate:";

			// labelCertificateValue
			labelCertificateValue.AutoSize = true;
			labelCertificateValue.Location = new Point(85, 55);
			labelCertificateValue.MaximumSize = new Size(350, 0);
			labelCertificateValue.Text = "Self-signed (localhost)";

			// buttonChangeBinding
			buttonChangeBinding.Location = new Point(455, 40);
			buttonChangeBinding.Name = "buttonChangeBinding";
			buttonChangeBinding.Size = new Size(85, 28);
			buttonChangeBinding.Text = "Change...";
			buttonChangeBinding.Click += buttonChangeBinding_Click;

			// groupBoxIdentity
			groupBoxIdentity.Controls.Add(labelIdentityLabel);
			groupBoxIdentity.Controls.Add(labelIdentityValue);
			groupBoxIdentity.Controls.Add(buttonChangeIdentity);
			groupBoxIdentity.Location = new Point(20, 170);
			groupBoxIdentity.Name = "groupBoxIdentity";
			groupBoxIdentity.Size = new Size(555, 80);
			groupBoxIdentity.Text = "Service Identity (IIS App Pool and Windows Service)";

			// labelIdentityLabel
			labelIdentityLabel.AutoSize = true;
			labelIdentityLabel.Location = new Point(15, 35);
			labelIdentityLabel.Text = "Account:";

			// labelIdentityValue
			labelIdentityValue.AutoSize = true;
			labelIdentityValue.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelIdentityValue.Location = new Point(85, 35);
			labelIdentityValue.Text = "Local System";

			// buttonChangeIdentity
			buttonChangeIdentity.Location = new Point(455, 30);
			buttonChangeIdentity.Name = "buttonChangeIdentity";
			buttonChangeIdentity.Size = new Size(85, 28);
			buttonChangeIdentity.Text = "Change...";
			buttonChangeIdentity.Click += buttonChangeIdentity_Click;

			// panelScreen4
			panelScreen4.Controls.Add(labelScreen4Title);
			panelScreen4.Controls.Add(labelCompletionMessage);
			panelScreen4.Controls.Add(labelIISStatus);
			panelScreen4.Controls.Add(labelIISStatusValue);
			panelScreen4.Controls.Add(labelServiceStatus);
			panelScreen4.Controls.Add(labelServiceStatusValue);
			panelScreen4.Controls.Add(labelTaskbarTip);
			panelScreen4.Controls.Add(checkBoxLaunchConfig);
			panelScreen4.Location = new Point(0, 60);
			panelScreen4.Name = "panelScreen4";
			panelScreen4.Size = new Size(600, 340);
			panelScreen4.Visible = false;

			// labelScreen4Title
			labelScreen4Title.AutoSize = true;
			labelScreen4Title.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
			labelScreen4Title.Location = new Point(20, 40);
			labelScreen4Title.Text = "Installation Complete";

			// labelCompletionMessage
			labelCompletionMessage.AutoSize = true;
			labelCompletionMessage.Location = new Point(20, 80);
			labelCompletionMessage.Text = "cyraNex Enterprise has been installed successfully.";

			// labelIISStatus
			labelIISStatus.AutoSize = true;
			labelIISStatus.Location = new Point(20, 120);
			labelIISStatus.Text = "IIS Site:";

			// labelIISStatusValue
			labelIISStatusValue.AutoSize = true;
			labelIISStatusValue.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelIISStatusValue.ForeColor = Color.Green;
			labelIISStatusValue.Location = new Point(100, 120);
			labelIISStatusValue.Text = "Running";

			// labelServiceStatus
			labelServiceStatus.AutoSize = true;
			labelServiceStatus.Location = new Point(20, 145);
			labelServiceStatus.Text = "Windows Service:";

			// labelServiceStatusValue
			labelServiceStatusValue.AutoSize = true;
			labelServiceStatusValue.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			labelServiceStatusValue.ForeColor = Color.Green;
			labelServiceStatusValue.Location = new Point(130, 145);
			labelServiceStatusValue.Text = "Running";

			// labelTaskbarTip
			labelTaskbarTip.AutoSize = true;
			labelTaskbarTip.ForeColor = Color.FromArgb(64, 64, 64);
			labelTaskbarTip.Location = new Point(20, 185);
			labelTaskbarTip.Text = "TIP: To pin to taskbar, find 'cyraNex Enterprise' in Start Menu, right-click, and select 'Pin to taskbar'.";

			// checkBoxLaunchConfig
			checkBoxLaunchConfig.AutoSize = true;
			checkBoxLaunchConfig.Checked = true;
			checkBoxLaunchConfig.Location = new Point(20, 220);
			checkBoxLaunchConfig.Text = "Launch Enterprise Configuration";

			// panelPrerequisitesError
			panelPrerequisitesError.Controls.Add(labelPrerequisitesTitle);
			panelPrerequisitesError.Controls.Add(textBoxPrerequisitesErrors);
			panelPrerequisitesError.Controls.Add(buttonRecheck);
			panelPrerequisitesError.Controls.Add(buttonExitPrereq);
			panelPrerequisitesError.Location = new Point(0, 60);
			panelPrerequisitesError.Name = "panelPrerequisitesError";
			panelPrerequisitesError.Size = new Size(600, 340);
			panelPrerequisitesError.Visible = false;

			// labelPrerequisitesTitle
			labelPrerequisitesTitle.AutoSize = true;
			labelPrerequisitesTitle.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
			labelPrerequisitesTitle.ForeColor = Color.DarkRed;
			labelPrerequisitesTitle.Location = new Point(20, 20);
			labelPrerequisitesTitle.Text = "System Requirements Not Met";

			// textBoxPrerequisitesErrors
			textBoxPrerequisitesErrors.Location = new Point(20, 60);
			textBoxPrerequisitesErrors.Multiline = true;
			textBoxPrerequisitesErrors.Name = "textBoxPrerequisitesErrors";
			textBoxPrerequisitesErrors.ReadOnly = true;
			textBoxPrerequisitesErrors.ScrollBars = ScrollBars.Vertical;
			textBoxPrerequisitesErrors.Size = new Size(555, 220);

			// buttonRecheck
			buttonRecheck.Location = new Point(390, 295);
			buttonRecheck.Name = "buttonRecheck";
			buttonRecheck.Size = new Size(90, 30);
			buttonRecheck.Text = "Re-check";
			buttonRecheck.Click += buttonRecheck_Click;

			// buttonExitPrereq
			buttonExitPrereq.Location = new Point(485, 295);
			buttonExitPrereq.Name = "buttonExitPrereq";
			buttonExitPrereq.Size = new Size(90, 30);
			buttonExitPrereq.Text = "Exit";
			buttonExitPrereq.Click += buttonExitPrereq_Click;

			// panelButtons
			panelButtons.Controls.Add(buttonUninstall);
			panelButtons.Controls.Add(buttonCancel);
			panelButtons.Controls.Add(buttonBack);
			panelButtons.Controls.Add(buttonNext);
			panelButtons.Controls.Add(buttonViewLog);
			panelButtons.Dock = DockStyle.Bottom;
			panelButtons.Location = new Point(0, 400);
			panelButtons.Name = "panelButtons";
			panelButtons.Size = new Size(600, 50);

			// buttonUninstall
			buttonUninstall.Location = new Point(20, 10);
			buttonUninstall.Name = "buttonUninstall";
			buttonUninstall.Size = new Size(90, 30);
			buttonUninstall.Text = "Uninstall";
			buttonUninstall.Visible = false;
			buttonUninstall.Click += buttonUninstall_Click;

			// buttonViewLog
			buttonViewLog.Location = new Point(120, 10);
			buttonViewLog.Name = "buttonViewLog";
			buttonViewLog.Size = new Size(90, 30);
			buttonViewLog.Text = "View Log";
			buttonViewLog.Visible = false;
			buttonViewLog.Click += buttonViewLog_Click;

			// buttonCancel
			buttonCancel.Location = new Point(310, 10);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(90, 30);
			buttonCancel.Text = "Cancel";
			buttonCancel.Click += buttonCancel_Click;

			// buttonBack
			buttonBack.Location = new Point(405, 10);
			buttonBack.Name = "buttonBack";
			buttonBack.Size = new Size(90, 30);
			buttonBack.Text = "< Back";
			buttonBack.Visible = false;
			buttonBack.Click += buttonBack_Click;

			// buttonNext
			buttonNext.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			buttonNext.Location = new Point(500, 10);
			buttonNext.Name = "buttonNext";
			buttonNext.Size = new Size(90, 30);
			buttonNext.Text = "Next >";
			buttonNext.Click += buttonNext_Click;

			// SetupWizardForm
			AutoScaleDimensions = new SizeF(7F, 15F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(600, 450);
			Controls.Add(panelHeader);
			Controls.Add(panelScreen1);
			Controls.Add(panelScreen2);
			Controls.Add(panelScreen3);
			Controls.Add(panelScreen4);
			Controls.Add(panelPrerequisitesError);
			Controls.Add(panelButtons);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SetupWizardForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "cyraNex Enterprise Setup";
			Load += SetupWizardForm_Load;
			panelHeader.ResumeLayout(false);
			panelHeader.PerformLayout();
			((System.ComponentModel.ISupportInitialize)pictureBoxLogo).EndInit();
			panelScreen1.ResumeLayout(false);
			panelScreen1.PerformLayout();
			panelScreen2.ResumeLayout(false);
			panelScreen2.PerformLayout();
			panelScreen3.ResumeLayout(false);
			panelScreen3.PerformLayout();
			groupBoxBinding.ResumeLayout(false);
			groupBoxBinding.PerformLayout();
			groupBoxIdentity.ResumeLayout(false);
			groupBoxIdentity.PerformLayout();
			panelScreen4.ResumeLayout(false);
			panelScreen4.PerformLayout();
			panelPrerequisitesError.ResumeLayout(false);
			panelPrerequisitesError.PerformLayout();
			panelButtons.ResumeLayout(false);
			ResumeLayout(false);
		}

		#endregion
	}
}
