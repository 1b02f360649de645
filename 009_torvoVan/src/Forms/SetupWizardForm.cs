/*
 * Drives a single-window installer that installs, updates, repairs or uninstalls the desktop
 * application through four stacked panels, showing only the one that matches _currentScreen. At
 * construction it detects any existing installation, reads the DockerDesktopState and asks for the
 * available version; UpdateUI then picks the welcome texts and sets the footer buttons. Next on
 * the welcome screen runs InstallHelper or UpdateHelper with progress reporters, while Uninstall
 * opens a confirm dialog and runs the removal steps on a worker thread. Both flows end on the
 * complete screen, or go back to the welcome screen on error. The mode flags are shared by every
 * screen updater and must be set before UpdateUI runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using torvoVan.Helpers;
using torvoVan.UI;
using valdetor.SuperLogging;
using System.ComponentModel;
using valdetor.Studio.Types;

namespace torvoVan.Forms;

/// <summary>
/// Main setup wizard form for installing, updating, repairing and uninstalling
/// </summary>
public class SetupWizardForm : Form
{
	private const int TotalScreens = 3;
	/// <summary>
	/// Screen number from 1 to 4: welcome, installing, complete, uninstalling. UpdateUI shows the
	/// panel with the same number, and any other value leaves every panel hidden.
	/// </summary>
	private int _currentScreen = 1;

	// Wizard state
	private bool _isUpdateMode;
	/// <summary>
	/// Null when no installation was detected. Only a valid one switches the wizard to update mode.
	/// </summary>
	private InstallationInfo? _existingInstallation;
	/// <summary>
	/// Folder passed to the install, update and cleanup helpers, the launcher and Explorer. It can
	/// only be changed on a fresh install.
	/// </summary>
	private string _installPath = string.Empty;
	/// <summary>
	/// Holds "Unknown" when the version lookup fails, which UpdateWelcomeScreen treats as no new
	/// version.
	/// </summary>
	private string? _availableVersion;
	private string? _installedVersion;
	private DockerDesktopState _dockerDesktop = DockerDesktopState.Unknown;
	/// <summary>
	/// Computed only by UpdateWelcomeScreen. The installing and complete screens and the button
	/// texts read the value left by the last welcome render.
	/// </summary>
	private bool _hasNewVersion;

	// Options
	private bool _createDesktopShortcut = true;
	/// <summary>
	/// Passed to InstallHelper on a fresh install only. Nothing in this form changes either option.
	/// </summary>
	private bool _createStartMenuShortcuts = true;

	// Installation state
	private CancellationTokenSource? _cancellationTokenSource;
	/// <summary>
	/// Set after either flow succeeds. btnCancel_Click reads it to decide whether cancelling needs
	/// the install-specific warning.
	/// </summary>
	private bool _installationComplete;

	// Uninstall state
	private bool _isUninstallMode;
	/// <summary>
	/// Copied from the uninstall dialog. It selects the data-removal step and the texts on screens
	/// 3 and 4.
	/// </summary>
	private bool _removeData;

	public SetupWizardForm()
	{
		// The controls must exist before the loaders and Initialize write to picLogo, the labels
		// and the buttons.
		InitializeComponent();
		LoadIcon();
		LoadLogo();
		// Initialize is async void, so the constructor returns at its first await. The form can
		// show designer default texts until the version check ends and UpdateUI runs.
		Initialize();
	}

	private void LoadIcon()
	{
		try
		{
			// Uses the icon of the running executable. Any failure only logs a warning and keeps
			// the default form icon.
			var appIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
			if (appIcon != null)
			{
				this.Icon = appIcon;
			}
		}
		catch (Exception ex)
		{
			Log.Warning($"Could not load icon: {ex.Message}");
		}
	}

	private void LoadLogo()
	{
		try
		{
			// Looks for the image in a Resources folder under the application base directory. A
			// missing file leaves the picture box empty with no log entry.
			var logoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "valdetor-logo-150x50px.png");
			if (File.Exists(logoPath))
			{
				picLogo.Image = Image.FromFile(logoPath);
			}
		}
		catch (Exception ex)
		{
			Log.Warning($"Could not load logo: {ex.Message}");
		}
	}

	private async void Initialize()
	{
		try
		{
			// Detect existing installation
			var detector = new InstallationDetector();
			_existingInstallation = detector.DetectInstallation();

			// A detected but invalid installation counts as a fresh install at the default path.
			_isUpdateMode = _existingInstallation != null && _existingInstallation.IsValid;

			if (_isUpdateMode)
			{
				_installPath = _existingInstallation!.InstallPath;
				_installedVersion = _existingInstallation.Version;
			}
			else
			{
				_installPath = InstallationDetector.DefaultInstallPath;
			}

			// Check Docker Desktop — shown on the first screen when it is missing or stopped
			try
			{
				// A failed read falls back to Unknown so the welcome screen can still render.
				_dockerDesktop = DockerDesktopReader.Read();
			}
			catch (Exception dockerEx)
			{
				Log.Warning($"Could not check Docker Desktop: {dockerEx.Message}");
				_dockerDesktop = DockerDesktopState.Unknown;
			}

			// Check for available version (async)
			try
			{
				// On failure the literal "Unknown" is stored. It blocks _hasNewVersion and shows
				// up in the offline subtexts as "vUnknown".
				_availableVersion = await VersionChecker.GetAvailableVersionAsync();
			}
			catch (Exception versionEx)
			{
				Log.Warning($"Could not check available version: {versionEx.Message}");
				_availableVersion = "Unknown";
			}

			// Update UI based on mode
			UpdateUI();
		}
		catch (Exception ex)
		{
			// Covers detection and UpdateUI as well. After an error here the form keeps its
			// designer defaults.
			Log.Error(ex, "Error during initialization");
			MessageBox.Show(
				$"Initialization error: {ex.Message}",
				"Error",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}
	}

	private void UpdateUI()
	{
		// Layout is suspended while several panels and labels change, so it runs once at
		// ResumeLayout.
		this.SuspendLayout();

		// Hide all screens
		panelScreen1.Visible = false;
		panelScreen2.Visible = false;
		panelScreen3.Visible = false;
		panelScreen4.Visible = false;

		// Show current screen
		switch (_currentScreen)
		{
			// Each case makes its panel visible and then refreshes its texts. The navigation
			// buttons are updated afterwards, so they see the _hasNewVersion just computed by
			// UpdateWelcomeScreen.
			case 1:
				panelScreen1.Visible = true;
				UpdateWelcomeScreen();
				break;
			case 2:
				panelScreen2.Visible = true;
				UpdateInstallingScreen();
				break;
			case 3:
				panelScreen3.Visible = true;
				UpdateCompleteScreen();
				break;
			case 4:
				panelScreen4.Visible = true;
				UpdateUninstallingScreen();
				break;
		}

		// Update navigation buttons
		UpdateNavigationButtons();

		this.ResumeLayout();
	}

	private void UpdateWelcomeScreen()
	{
		// Example: installed "1.2.0" and available "1.3.0" give true. Strings equal apart from
		// case, a null or empty available version, or "Unknown" give false and lead to the repair
		// texts.
		if (_isUpdateMode)
		{
			// Check if new version is available
			_hasNewVersion = !string.Equals(_installedVersion, _availableVersion, StringComparison.OrdinalIgnoreCase)
				&& !string.IsNullOrEmpty(_availableVersion)
				&& _availableVersion != "Unknown";
		}

		// Show/hide offline mode indicator
		lblOfflineMode.Visible = Program.IsOfflineMode;

		// Three modes: a fresh install, an update when a new version is available, or a repair
		// when the installed version already matches.
		if (!_isUpdateMode)
		{
			// Fresh install
			lblWelcomeTitle.Text = "Install cyraNex Desktop";
			lblWelcomeSubtext.Text = Program.IsOfflineMode
				? $"Installing from local package (v{_availableVersion})"
				: "Process mining on your desktop";
		}
		else if (_hasNewVersion)
		{
			// Update available
			lblWelcomeTitle.Text = "Update cyraNex Desktop";
			lblWelcomeSubtext.Text = Program.IsOfflineMode
				? $"Updating from local package (v{_availableVersion})"
				: $"Update from {_installedVersion} to {_availableVersion}";
		}
		else
		{
			// Already up to date - show repair option
			lblWelcomeTitle.Text = "cyraNex Desktop";
			lblWelcomeSubtext.Text = $"Latest version ({_installedVersion}) is already installed";
		}

		lblInstallPath.Text = $"Install location: {_installPath}";
		// In update mode the existing install path is kept, so the link is hidden.
		lnkChangeLocation.Visible = !_isUpdateMode; // Can't change location in update mode

		ShowDockerDesktop();
	}

	/// <summary>
	/// Shows or hides the Docker Desktop panel on the first screen. The recommendation is
	/// phrased specifically for installation setup — see <see cref="DockerDesktop.SetupNotice"/>.
	/// </summary>
	private void ShowDockerDesktop()
	{
		// SetupNotice returns null for states that need no notice. The panel is then hidden and
		// nothing else changes.
		string? notice = DockerDesktop.SetupNotice(_dockerDesktop);

		panelDockerDesktop.Visible = notice != null;

		if (notice == null)
		{
			return;
		}

		lblDockerDesktopTitle.Text = _dockerDesktop == DockerDesktopState.Missing
			? "Docker Desktop is needed for AI Process Intelligence"
			: "Docker Desktop is not running";

		lblDockerDesktopMessage.Text = notice;

		btnDockerDesktopDownload.Visible = _dockerDesktop == DockerDesktopState.Missing;
		// Example: the download button at Left 15 with width 200 has Right 215, so recheck goes to
		// 225. When download is hidden, recheck moves to 15.
		btnDockerDesktopRecheck.Left = btnDockerDesktopDownload.Visible
			? btnDockerDesktopDownload.Right + 10
			: btnDockerDesktopDownload.Left;
	}

	private void UpdateInstallingScreen()
	{
		if (!_isUpdateMode)
		{
			lblInstallingTitle.Text = "Installing...";
		}
		else if (_hasNewVersion)
		{
			lblInstallingTitle.Text = "Updating...";
		}
		else
		{
			lblInstallingTitle.Text = "Repairing...";
		}

		// Reset each time the screen is shown, so a retry after a failure starts from zero.
		progressBar.Value = 0;
		lblProgressPercent.Text = "0%";
		lblProgressStatus.Text = "Preparing...";
	}

	private void UpdateCompleteScreen()
	{
		if (_isUninstallMode)
		{
			lblCompleteTitle.Text = "Uninstall Complete!";
			lblCompleteSubtext.Text = _removeData
				? "cyraNex Desktop and all data have been removed"
				: "cyraNex Desktop has been removed";

			// Hide launch checkbox and folder link for uninstall
			chkLaunchOnFinish.Visible = false;
			lnkOpenFolder.Visible = false;
		}
		else
		{
			if (!_isUpdateMode)
			{
				lblCompleteTitle.Text = "Installation Complete!";
			}
			else if (_hasNewVersion)
			{
				lblCompleteTitle.Text = "Update Complete!";
			}
			else
			{
				lblCompleteTitle.Text = "Repair Complete!";
			}

			lblCompleteSubtext.Text = "cyraNex Desktop is ready to use";
			chkLaunchOnFinish.Visible = true;
			// Re-checked on every visit to the screen, so the launch option always defaults to on.
			chkLaunchOnFinish.Checked = true;
			lnkOpenFolder.Visible = true;
		}
	}

	private void UpdateUninstallingScreen()
	{
		lblUninstallingTitle.Text = _removeData
			? "Uninstalling and removing data..."
			: "Uninstalling...";

		progressBarUninstall.Value = 0;
		lblUninstallProgressPercent.Text = "0%";
		lblUninstallProgressStatus.Text = "Preparing...";
	}

	private void UpdateNavigationButtons()
	{
		// Show uninstall button only on welcome screen in update mode
		btnUninstall.Visible = _currentScreen == 1 && _isUpdateMode && !_isUninstallMode;

		switch (_currentScreen)
		{
			case 1: // Welcome
				btnBack.Visible = false;
				btnNext.Visible = true;
				btnNext.Enabled = true;

				if (!_isUpdateMode)
				{
					btnNext.Text = "Install Now";
				}
				else if (_hasNewVersion)
				{
					btnNext.Text = "Update Now";
				}
				else
				{
					btnNext.Text = "Repair";
				}

				btnCancel.Text = "Cancel";
				btnCancel.Visible = true;
				break;

			// During the install, Cancel is the only footer exit.
			case 2: // Installing
				btnBack.Visible = false;
				btnNext.Visible = false;
				btnCancel.Text = "Cancel";
				btnCancel.Visible = true;
				break;

			case 3: // Complete
				btnBack.Visible = false;
				btnNext.Visible = true;
				btnNext.Text = "Finish";
				btnNext.Enabled = true;
				btnCancel.Visible = false;
				break;

			// No footer buttons during uninstall, so it cannot be interrupted from the footer.
			case 4: // Uninstalling
				btnBack.Visible = false;
				btnNext.Visible = false;
				btnCancel.Visible = false;
				break;
		}
	}

	private void btnNext_Click(object? sender, EventArgs e)
	{
		switch (_currentScreen)
		{
			case 1: // Welcome -> Installing
				// Switching and redrawing before StartInstallation resets the progress controls
				// before the first report arrives. StartInstallation is async void, so this
				// handler returns at its first await.
				_currentScreen = 2;
				UpdateUI();
				StartInstallation();
				break;

			case 3: // Complete -> Finish
				// Launches only after an install, update or repair. A launch failure is only
				// logged, and the form still closes.
				if (!_isUninstallMode && chkLaunchOnFinish.Checked)
				{
					try
					{
						ProcessHelper.LaunchDesktop(_installPath);
					}
					catch (Exception ex)
					{
						Log.Warning($"Could not auto-launch application: {ex.Message}");
					}
				}
				Close();
				break;
		}
	}

	private void btnBack_Click(object? sender, EventArgs e)
	{
		// Not used - no back button
	}

	private void btnCancel_Click(object? sender, EventArgs e)
	{
		// During an unfinished install, Yes signals the token and closes the form at once without
		// waiting for the running task. On other screens Yes just closes.
		if (_currentScreen == 2 && !_installationComplete)
		{
			var result = MessageBox.Show(
				"Are you sure you want to cancel the installation?\n\n" +
				"The installation will be stopped and the setup will close.",
				"Cancel Installation",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result == DialogResult.Yes)
			{
				_cancellationTokenSource?.Cancel();
				Close();
			}
		}
		else
		{
			var result = MessageBox.Show(
				"Are you sure you want to cancel the setup?",
				"Cancel Setup",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);

			if (result == DialogResult.Yes)
			{
				Close();
			}
		}
	}

	private async void StartInstallation()
	{
		// A new source for each run. The cancel button signals it.
		_cancellationTokenSource = new CancellationTokenSource();

		// Progress<T> posts callbacks through the synchronization context captured when it is
		// created, here the UI thread. The InvokeRequired branch only matters if a report runs on
		// another thread.
		var progress = new Progress<string>(msg =>
		{
			if (InvokeRequired)
			{
				Invoke(new Func<string>(() => lblProgressStatus.Text = msg));
			}
			else
			{
				lblProgressStatus.Text = msg;
			}
		});

		var progressPercent = new Progress<int>(percent =>
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() =>
				{
					// Values above 100 are capped for the bar while the label shows the raw
					// number. For example, 120 fills the bar and reads "120%".
					progressBar.Value = Math.Min(percent, 100);
					lblProgressPercent.Text = $"{percent}%";
				}));
			}
			else
			{
				progressBar.Value = Math.Min(percent, 100);
				lblProgressPercent.Text = $"{percent}%";
			}
		});

		try
		{
			btnCancel.Enabled = true;

			// Update mode covers both update and repair, and UpdateHelper gets no shortcut
			// options.
			if (_isUpdateMode)
			{
				// Update/Repair mode
				var updateHelper = new UpdateHelper();
				await updateHelper.UpdateAsync(_installPath, progress, progressPercent, _cancellationTokenSource.Token);
			}
			else
			{
				// Fresh install
				var install = new InstallHelper();
				await install.InstallAsync(
					_installPath,
					_createDesktopShortcut,
					_createStartMenuShortcuts,
					progress,
					progressPercent,
					_cancellationTokenSource.Token);
			}

			_installationComplete = true;
			_currentScreen = 3;
			UpdateUI();
		}
		catch (OperationCanceledException)
		{
			// Cancellation goes back to the welcome screen after the message, so the user can
			// start again.
			lblProgressStatus.Text = "Installation cancelled.";
			MessageBox.Show(
				"Installation was cancelled.",
				"Cancelled",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);
			_currentScreen = 1;
			UpdateUI();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Installation failed");
			lblProgressStatus.Text = $"Error: {ex.Message}";
			MessageBox.Show(
				$"Installation failed: {ex.Message}",
				"Error",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
			// Going back to screen 1 re-runs UpdateWelcomeScreen and shows Next again, so a retry
			// uses the same path and mode.
			_currentScreen = 1;
			UpdateUI();
		}
	}

	private void btnUninstall_Click(object? sender, EventArgs e)
	{
		using var dialog = new UninstallConfirmDialog();
		if (dialog.ShowDialog() == DialogResult.OK)
		{
			// Flags are set before UpdateUI so screen 4, and later screen 3, pick the uninstall
			// texts.
			_isUninstallMode = true;
			_removeData = dialog.RemoveData;
			_currentScreen = 4;
			UpdateUI();
			StartUninstallation();
		}
	}

	private async void StartUninstallation()
	{
		var statusReporter = new Progress<string>(msg =>
		{
			if (InvokeRequired)
			{
				Invoke(new Func<string>(() => lblUninstallProgressStatus.Text = msg));
			}
			else
			{
				lblUninstallProgressStatus.Text = msg;
			}
		});

		var progressPercent = new Progress<int>(percent =>
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() =>
				{
					progressBarUninstall.Value = Math.Min(percent, 100);
					lblUninstallProgressPercent.Text = $"{percent}%";
				}));
			}
			else
			{
				progressBarUninstall.Value = Math.Min(percent, 100);
				lblUninstallProgressPercent.Text = $"{percent}%";
			}
		});

		try
		{
			IProgress<string> status = statusReporter;
			IProgress<int> progress = progressPercent;

			// The steps run on a thread-pool thread. Reports return to the UI thread through the
			// reporters' captured context, and _installPath and _removeData are read there after
			// being set on the UI thread.
			await Task.Run(() =>
			{
				// Step 1: Close running processes
				status.Report("Closing running processes...");
				if (ProcessHelper.IsDesktopRunning())
				{
					ProcessHelper.CloseDesktopProcesses(timeoutSeconds: 30);
					// A fixed two-second pause after closing processes, before any files are
					// removed.
					System.Threading.Thread.Sleep(2000);
				}
				// Percent milestones are 10, 70, 95 and 100. 95 is reported on both branches, so
				// the bar reaches the same point whether or not data is removed.
				progress.Report(10);

				// Step 2: Remove installation files
				status.Report("Removing application...");
				var cleanup = new CleanupHelper();
				cleanup.Uninstall(_installPath);
				progress.Report(70);

				// Step 3: Remove user data if requested
				if (_removeData)
				{
					status.Report("Removing user data...");
					// Receives the reporter itself so the helper can post its own status lines to
					// the same label.
					DataCleanupHelper.RemoveAllData(statusReporter);
					progress.Report(95);
				}
				else
				{
					progress.Report(95);
				}

				// Complete
				status.Report("Completing...");
				progress.Report(100);
			});

			// Screen 3 then shows the uninstall texts and hides the launch and folder options.
			_installationComplete = true;
			_currentScreen = 3;
			UpdateUI();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Uninstall failed");
			lblUninstallProgressStatus.Text = $"Error: {ex.Message}";
			MessageBox.Show(
				$"Uninstall failed: {ex.Message}",
				"Error",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
			_currentScreen = 1;
			// Clearing the flag brings back the Uninstall button and the update-mode welcome
			// texts.
			_isUninstallMode = false;
			UpdateUI();
		}
	}

	private void lnkChangeLocation_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
	{
		using var dialog = new FolderBrowserDialog();
		dialog.Description = "Select installation folder";
		// The dialog opens at the current path, and cancelling it leaves that path as it was.
		dialog.SelectedPath = _installPath;
		dialog.ShowNewFolderButton = true;

		if (dialog.ShowDialog() == DialogResult.OK)
		{
			_installPath = dialog.SelectedPath;
			// The label is updated directly, without going through UpdateUI.
			lblInstallPath.Text = $"Install location: {_installPath}";
		}
	}

	private void btnDockerDesktopDownload_Click(object? sender, EventArgs e)
	{
		// Opens the download page through PrerequisitesChecker.
		PrerequisitesChecker.OpenDownloadUrl("https://www.docker.com/products/docker-desktop/");
	}

	private void btnDockerDesktopRecheck_Click(object? sender, EventArgs e)
	{
		try
		{
			// Re-reads the state and redraws the current screen, so the panel disappears once
			// SetupNotice returns null. Unlike Initialize, a failure here is shown to the user.
			_dockerDesktop = DockerDesktopReader.Read();
			UpdateUI();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Could not check Docker Desktop again");
			MessageBox.Show(
				$"Could not check Docker Desktop: {ex.Message}",
				"Error",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}
	}

	private void lnkOpenFolder_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
	{
		try
		{
			// Opens the install folder in Explorer. Errors are shown in a message box, not logged.
			System.Diagnostics.Process.Start("explorer.exe", _installPath);
		}
		catch (Exception ex)
		{
			MessageBox.Show(
				$"Could not open folder: {ex.Message}",
				"Error",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}
	}

	private void panelSuccessIcon_Paint(object? sender, PaintEventArgs e)
	{
		var g = e.Graphics;
		g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

		if (sender is not Panel panel) return;

		// Example: for the 80 by 80 panel, size is 80, x and y are 0, the centre is (40,40) and
		// checkSize is 20.
		int size = Math.Min(panel.Width, panel.Height);
		int x = (panel.Width - size) / 2;
		int y = (panel.Height - size) / 2;

		// Draw green circle
		using var brush = new SolidBrush(InstallerColors.Success);
		g.FillEllipse(brush, x, y, size, size);

		// Draw checkmark
		using var pen = new Pen(Color.White, 5);
		pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
		pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

		int centerX = x + size / 2;
		int centerY = y + size / 2;
		int checkSize = size / 4;

		// With checkSize 20, integer division gives the points (20,40), (34,53) and (60,30): a
		// short stroke down, then a long stroke up.
		var points = new Point[]
		{
			new Point(centerX - checkSize, centerY),
			new Point(centerX - checkSize / 3, centerY + checkSize * 2 / 3),
			new Point(centerX + checkSize, centerY - checkSize / 2)
		};

		g.DrawLines(pen, points);
	}

	protected override void Dispose(bool disposing)
	{
		// Standard designer disposal. The container is released only when non-null, then the base
		// Form disposes the controls.
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	/// The control fields use null! because InitializeComponent assigns every one of them in the
	/// constructor.
	/// </summary>
	private IContainer components = null!;

	// Panels
	private Panel panelHeader = null!;
	private Panel panelContent = null!;
	private Panel panelFooter = null!;

	// Header
	private PictureBox picLogo = null!;
	private Label lblHeaderTitle = null!;

	// Screen panels
	private Panel panelScreen1 = null!;
	private Panel panelScreen2 = null!;
	private Panel panelScreen3 = null!;
	private Panel panelScreen4 = null!;

	// Screen 1 - Welcome
	private Label lblWelcomeTitle = null!;
	private Label lblWelcomeSubtext = null!;
	private Panel panelDockerDesktop = null!;
	private Label lblDockerDesktopTitle = null!;
	private Label lblDockerDesktopMessage = null!;
	private Button btnDockerDesktopDownload = null!;
	private Button btnDockerDesktopRecheck = null!;
	private LinkLabel lnkChangeLocation = null!;
	private Label lblInstallPath = null!;
	private Label lblOfflineMode = null!;

	// Screen 2 - Installing
	private Label lblInstallingTitle = null!;
	private ProgressBar progressBar = null!;
	private Label lblProgressPercent = null!;
	private Label lblProgressStatus = null!;

	// Screen 3 - Complete
	private Panel panelSuccessIcon = null!;
	private Label lblCompleteTitle = null!;
	private Label lblCompleteSubtext = null!;
	private CheckBox chkLaunchOnFinish = null!;
	private LinkLabel lnkOpenFolder = null!;

	// Screen 4 - Uninstalling
	private Label lblUninstallingTitle = null!;
	private ProgressBar progressBarUninstall = null!;
	private Label lblUninstallProgressPercent = null!;
	private Label lblUninstallProgressStatus = null!;

	// Footer
	private Button btnUninstall = null!;
	private Button btnBack = null!;
	private Button btnNext = null!;
	private Button btnCancel = null!;

	/// <summary>
	/// Builds the control tree. The header is docked at the top with height 80, the content sits at
	/// y 80 with height 380 and the footer at y 460 with height 60, which makes the 520-pixel
	/// client height. All four screen panels share location (0,0) and size 700 by 380 inside the
	/// content panel, and UpdateUI switches between them by visibility.
	/// </summary>
	private void InitializeComponent()
	{
		panelHeader = new Panel();
		panelContent = new Panel();
		panelFooter = new Panel();

		// Header
		picLogo = new PictureBox();
		lblHeaderTitle = new Label();

		// Screen panels
		panelScreen1 = new Panel();
		panelScreen2 = new Panel();
		panelScreen3 = new Panel();
		panelScreen4 = new Panel();

		// Screen 1 - Welcome
		lblWelcomeTitle = new Label();
		lblWelcomeSubtext = new Label();
		panelDockerDesktop = new Panel();
		lblDockerDesktopTitle = new Label();
		lblDockerDesktopMessage = new Label();
		btnDockerDesktopDownload = new Button();
		btnDockerDesktopRecheck = new Button();
		lnkChangeLocation = new LinkLabel();
		lblInstallPath = new Label();

		// Screen 2 - Installing
		lblInstallingTitle = new Label();
		progressBar = new ProgressBar();
		lblProgressPercent = new Label();
		lblProgressStatus = new Label();

		// Screen 3 - Complete
		panelSuccessIcon = new Panel();
		lblCompleteTitle = new Label();
		lblCompleteSubtext = new Label();
		chkLaunchOnFinish = new CheckBox();
		lnkOpenFolder = new LinkLabel();

		// Screen 4 - Uninstalling
		lblUninstallingTitle = new Label();
		progressBarUninstall = new ProgressBar();
		lblUninstallProgressPercent = new Label();
		lblUninstallProgressStatus = new Label();

		// Footer
		btnUninstall = new Button();
		btnBack = new Button();
		btnNext = new Button();
		btnCancel = new Button();

		((ISupportInitialize)picLogo).BeginInit();
		SuspendLayout();

		// ========================================
		// SetupWizardForm
		// ========================================
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(700, 520);
		FormBorderStyle = FormBorderStyle.FixedSingle;
		MaximizeBox = false;
		MinimizeBox = true;
		Name = "SetupWizardForm";
		StartPosition = FormStartPosition.CenterScreen;
		Text = "cyraNex NormeMex";
		BackColor = InstallerColors.Background;

		// ========================================
		// Header Panel
		// ========================================
		panelHeader.BackColor = InstallerColors.HeaderBackground;
		panelHeader.Dock = DockStyle.Top;
		panelHeader.Height = 80;
		panelHeader.Name = "panelHeader";

		picLogo.Location = new Point(20, 15);
		picLogo.Size = new Size(150, 50);
		picLogo.SizeMode = PictureBoxSizeMode.Zoom;
		picLogo.Name = "picLogo";
		picLogo.BackColor = Color.Transparent;

		lblHeaderTitle.AutoSize = true;
		lblHeaderTitle.Font = InstallerFonts.Title;
		lblHeaderTitle.ForeColor = InstallerColors.TextLight;
		lblHeaderTitle.Location = new Point(185, 30);
		lblHeaderTitle.Name = "lblHeaderTitle";
		lblHeaderTitle.Text = "cyraNex NormeMex";

		panelHeader.Controls.Add(picLogo);
		panelHeader.Controls.Add(lblHeaderTitle);

		// ========================================
		// Content Panel
		// ========================================
		panelContent.Location = new Point(0, 80);
		panelContent.Size = new Size(700, 380);
		panelContent.Name = "panelContent";
		panelContent.BackColor = InstallerColors.Background;

		// ========================================
		// Screen 1 - Welcome
		// ========================================
		panelScreen1.Location = new Point(0, 0);
		panelScreen1.Size = new Size(700, 380);
		panelScreen1.Name = "panelScreen1";
		panelScreen1.BackColor = InstallerColors.Background;

		lblWelcomeTitle.AutoSize = true;
		lblWelcomeTitle.Font = InstallerFonts.Hero;
		lblWelcomeTitle.ForeColor = InstallerColors.TextPrimary;
		lblWelcomeTitle.Location = new Point(40, 40);
		lblWelcomeTitle.Name = "lblWelcomeTitle";
		lblWelcomeTitle.Text = "Install cyraNex Desktop";

		lblWelcomeSubtext.AutoSize = true;
		lblWelcomeSubtext.Font = InstallerFonts.Subheading;
		lblWelcomeSubtext.ForeColor = InstallerColors.TextSecondary;
		lblWelcomeSubtext.Location = new Point(42, 88);
		lblWelcomeSubtext.Name = "lblWelcomeSubtext";
		lblWelcomeSubtext.Text = "Process mining on your desktop";

		lblInstallPath.AutoSize = true;
		lblInstallPath.Font = InstallerFonts.Small;
		lblInstallPath.ForeColor = InstallerColors.TextSecondary;
		lblInstallPath.Location = new Point(42, 130);
		lblInstallPath.Name = "lblInstallPath";
		lblInstallPath.Text = "Install location: C:\\Users\\...\\galviZa";

		lnkChangeLocation.AutoSize = true;
		lnkChangeLocation.Font = InstallerFonts.Small;
		lnkChangeLocation.LinkColor = InstallerColors.AccentBlue;
		lnkChangeLocation.Location = new Point(42, 150);
		lnkChangeLocation.Name = "lnkChangeLocation";
		lnkChangeLocation.Text = "Change install location...";
		lnkChangeLocation.LinkClicked += lnkChangeLocation_LinkClicked;

		lblOfflineMode = new Label();
		lblOfflineMode.AutoSize = true;
		lblOfflineMode.Font = InstallerFonts.Small;
		lblOfflineMode.ForeColor = InstallerColors.Success;
		lblOfflineMode.Location = new Point(42, 170);
		lblOfflineMode.Name = "lblOfflineMode";
		lblOfflineMode.Text = "[OFFLINE MODE] Installing from local package";
		lblOfflineMode.Visible = false;

		// Docker Desktop panel - restart or installation guidance based on the detected state
		panelDockerDesktop.Location = new Point(40, 190);
		panelDockerDesktop.Size = new Size(620, 188);
		panelDockerDesktop.Name = "panelDockerDesktop";
		panelDockerDesktop.BackColor = InstallerColors.SurfaceLight;
		panelDockerDesktop.Visible = false;

		lblDockerDesktopTitle.AutoSize = true;
		lblDockerDesktopTitle.Font = InstallerFonts.Heading;
		lblDockerDesktopTitle.ForeColor = InstallerColors.TextPrimary;
		lblDockerDesktopTitle.Location = new Point(15, 10);
		lblDockerDesktopTitle.Name = "lblDockerDesktopTitle";
		lblDockerDesktopTitle.Text = "Docker Desktop";

		lblDockerDesktopMessage.AutoSize = false;
		lblDockerDesktopMessage.Font = InstallerFonts.Small;
		lblDockerDesktopMessage.ForeColor = InstallerColors.TextSecondary;
		lblDockerDesktopMessage.Location = new Point(15, 40);
		lblDockerDesktopMessage.Size = new Size(590, 104);
		lblDockerDesktopMessage.Name = "lblDockerDesktopMessage";
		lblDockerDesktopMessage.Text = string.Empty;

		// Button on the left - offered only when Docker Desktop is not installed
		btnDockerDesktopDownload.Location = new Point(15, 150);
		btnDockerDesktopDownload.Size = new Size(200, 28);
		btnDockerDesktopDownload.Name = "btnDockerDesktopDownload";
		btnDockerDesktopDownload.Text = "Get Docker Desktop";
		btnDockerDesktopDownload.FlatStyle = FlatStyle.Flat;
		btnDockerDesktopDownload.BackColor = InstallerColors.AccentBlue;
		btnDockerDesktopDownload.ForeColor = InstallerColors.TextLight;
		btnDockerDesktopDownload.FlatAppearance.BorderSize = 0;
		btnDockerDesktopDownload.Font = InstallerFonts.Button;
		btnDockerDesktopDownload.Cursor = Cursors.Hand;
		btnDockerDesktopDownload.Visible = false;
		btnDockerDesktopDownload.Click += btnDockerDesktopDownload_Click;

		// Secondary button - independent of whether the button on the left is offered
		btnDockerDesktopRecheck.Location = new Point(225, 150);
		btnDockerDesktopRecheck.Size = new Size(110, 28);
		btnDockerDesktopRecheck.Name = "btnDockerDesktopRecheck";
		btnDockerDesktopRecheck.Text = "Check again";
		btnDockerDesktopRecheck.FlatStyle = FlatStyle.Flat;
		btnDockerDesktopRecheck.BackColor = InstallerColors.Background;
		btnDockerDesktopRecheck.ForeColor = InstallerColors.AccentBlue;
		btnDockerDesktopRecheck.FlatAppearance.BorderColor = InstallerColors.AccentBlue;
		btnDockerDesktopRecheck.FlatAppearance.BorderSize = 1;
		btnDockerDesktopRecheck.Font = InstallerFonts.Button;
		btnDockerDesktopRecheck.Cursor = Cursors.Hand;
		btnDockerDesktopRecheck.Click += btnDockerDesktopRecheck_Click;

		panelDockerDesktop.Controls.Add(lblDockerDesktopTitle);
		panelDockerDesktop.Controls.Add(lblDockerDesktopMessage);
		panelDockerDesktop.Controls.Add(btnDockerDesktopDownload);
		panelDockerDesktop.Controls.Add(btnDockerDesktopRecheck);

		panelScreen1.Controls.Add(lblWelcomeTitle);
		panelScreen1.Controls.Add(lblWelcomeSubtext);
		panelScreen1.Controls.Add(lblInstallPath);
		panelScreen1.Controls.Add(lnkChangeLocation);
		panelScreen1.Controls.Add(lblOfflineMode);
		panelScreen1.Controls.Add(panelDockerDesktop);

		// ========================================
		// Screen 2 - Installing
		// ========================================
		panelScreen2.Location = new Point(0, 0);
		panelScreen2.Size = new Size(700, 380);
		panelScreen2.Name = "panelScreen2";
		panelScreen2.BackColor = InstallerColors.Background;
		panelScreen2.Visible = false;

		lblInstallingTitle.Font = InstallerFonts.Hero;
		lblInstallingTitle.ForeColor = InstallerColors.TextPrimary;
		lblInstallingTitle.Location = new Point(20, 80);
		lblInstallingTitle.Size = new Size(660, 45);
		lblInstallingTitle.Name = "lblInstallingTitle";
		lblInstallingTitle.Text = "Installing...";
		lblInstallingTitle.TextAlign = ContentAlignment.MiddleCenter;

		progressBar.Location = new Point(80, 160);
		progressBar.Size = new Size(540, 25);
		progressBar.Name = "progressBar";
		progressBar.Style = ProgressBarStyle.Continuous;

		lblProgressPercent.Font = InstallerFonts.Title;
		lblProgressPercent.ForeColor = InstallerColors.PrimaryBlue;
		lblProgressPercent.Location = new Point(80, 195);
		lblProgressPercent.Size = new Size(540, 30);
		lblProgressPercent.Name = "lblProgressPercent";
		lblProgressPercent.Text = "0%";
		lblProgressPercent.TextAlign = ContentAlignment.MiddleCenter;

		lblProgressStatus.Font = InstallerFonts.Body;
		lblProgressStatus.ForeColor = InstallerColors.TextSecondary;
		lblProgressStatus.Location = new Point(80, 235);
		lblProgressStatus.Size = new Size(540, 25);
		lblProgressStatus.Name = "lblProgressStatus";
		lblProgressStatus.Text = "Preparing...";
		lblProgressStatus.TextAlign = ContentAlignment.MiddleCenter;

		panelScreen2.Controls.Add(lblInstallingTitle);
		panelScreen2.Controls.Add(progressBar);
		panelScreen2.Controls.Add(lblProgressPercent);
		panelScreen2.Controls.Add(lblProgressStatus);

		// ========================================
		// Screen 3 - Complete
		// ========================================
		panelScreen3.Location = new Point(0, 0);
		panelScreen3.Size = new Size(700, 380);
		panelScreen3.Name = "panelScreen3";
		panelScreen3.BackColor = InstallerColors.Background;
		panelScreen3.Visible = false;

		panelSuccessIcon.Location = new Point(310, 40);
		panelSuccessIcon.Size = new Size(80, 80);
		panelSuccessIcon.Name = "panelSuccessIcon";
		panelSuccessIcon.BackColor = Color.Transparent;
		panelSuccessIcon.Paint += panelSuccessIcon_Paint;

		lblCompleteTitle.Font = InstallerFonts.Hero;
		lblCompleteTitle.ForeColor = InstallerColors.Success;
		lblCompleteTitle.Location = new Point(40, 135);
		lblCompleteTitle.Size = new Size(620, 40);
		lblCompleteTitle.Name = "lblCompleteTitle";
		lblCompleteTitle.Text = "Installation Complete!";
		lblCompleteTitle.TextAlign = ContentAlignment.MiddleCenter;

		lblCompleteSubtext.Font = InstallerFonts.Subheading;
		lblCompleteSubtext.ForeColor = InstallerColors.TextSecondary;
		lblCompleteSubtext.Location = new Point(40, 180);
		lblCompleteSubtext.Size = new Size(620, 25);
		lblCompleteSubtext.Name = "lblCompleteSubtext";
		lblCompleteSubtext.Text = "cyraNex Desktop is ready to use";
		lblCompleteSubtext.TextAlign = ContentAlignment.MiddleCenter;

		chkLaunchOnFinish.AutoSize = true;
		chkLaunchOnFinish.Checked = true;
		chkLaunchOnFinish.Font = InstallerFonts.Body;
		chkLaunchOnFinish.ForeColor = InstallerColors.TextPrimary;
		chkLaunchOnFinish.Location = new Point(240, 230);
		chkLaunchOnFinish.Name = "chkLaunchOnFinish";
		chkLaunchOnFinish.Text = "Launch cyraNex Desktop";

		lnkOpenFolder.Font = InstallerFonts.Body;
		lnkOpenFolder.LinkColor = InstallerColors.AccentBlue;
		lnkOpenFolder.Location = new Point(40, 320);
		lnkOpenFolder.Size = new Size(620, 25);
		lnkOpenFolder.Name = "lnkOpenFolder";
		lnkOpenFolder.Text = "Open install folder";
		lnkOpenFolder.TextAlign = ContentAlignment.MiddleCenter;
		lnkOpenFolder.LinkClicked += lnkOpenFolder_LinkClicked;

		panelScreen3.Controls.Add(panelSuccessIcon);
		panelScreen3.Controls.Add(lblCompleteTitle);
		panelScreen3.Controls.Add(lblCompleteSubtext);
		panelScreen3.Controls.Add(chkLaunchOnFinish);
		panelScreen3.Controls.Add(lnkOpenFolder);

		// ========================================
		// Screen 4 - Uninstalling
		// ========================================
		panelScreen4.Location = new Point(0, 0);
		panelScreen4.Size = new Size(700, 380);
		panelScreen4.Name = "panelScreen4";
		panelScreen4.BackColor = InstallerColors.Background;
		panelScreen4.Visible = false;

		lblUninstallingTitle.Font = InstallerFonts.Hero;
		lblUninstallingTitle.ForeColor = InstallerColors.TextPrimary;
		lblUninstallingTitle.Location = new Point(20, 80);
		lblUninstallingTitle.Size = new Size(660, 45);
		lblUninstallingTitle.Name = "lblUninstallingTitle";
		lblUninstallingTitle.Text = "Uninstalling...";
		lblUninstallingTitle.TextAlign = ContentAlignment.MiddleCenter;

		progressBarUninstall.Location = new Point(80, 160);
		progressBarUninstall.Size = new Size(540, 25);
		progressBarUninstall.Name = "progressBarUninstall";
		progressBarUninstall.Style = ProgressBarStyle.Continuous;

		lblUninstallProgressPercent.Font = InstallerFonts.Title;
		lblUninstallProgressPercent.ForeColor = InstallerColors.PrimaryBlue;
		lblUninstallProgressPercent.Location = new Point(80, 195);
		lblUninstallProgressPercent.Size = new Size(540, 30);
		lblUninstallProgressPercent.Name = "lblUninstallProgressPercent";
		lblUninstallProgressPercent.Text = "0%";
		lblUninstallProgressPercent.TextAlign = ContentAlignment.MiddleCenter;

		lblUninstallProgressStatus.Font = InstallerFonts.Body;
		lblUninstallProgressStatus.ForeColor = InstallerColors.TextSecondary;
		lblUninstallProgressStatus.Location = new Point(80, 235);
		lblUninstallProgressStatus.Size = new Size(540, 25);
		lblUninstallProgressStatus.Name = "lblUninstallProgressStatus";
		lblUninstallProgressStatus.Text = "Preparing...";
		lblUninstallProgressStatus.TextAlign = ContentAlignment.MiddleCenter;

		panelScreen4.Controls.Add(lblUninstallingTitle);
		panelScreen4.Controls.Add(progressBarUninstall);
		panelScreen4.Controls.Add(lblUninstallProgressPercent);
		panelScreen4.Controls.Add(lblUninstallProgressStatus);

		// ========================================
		// Add screens to content panel
		// ========================================
		panelContent.Controls.Add(panelScreen1);
		panelContent.Controls.Add(panelScreen2);
		panelContent.Controls.Add(panelScreen3);
		panelContent.Controls.Add(panelScreen4);

		// ========================================
		// Footer Panel
		// ========================================
		panelFooter.Location = new Point(0, 460);
		panelFooter.Size = new Size(700, 60);
		panelFooter.Name = "panelFooter";
		panelFooter.BackColor = InstallerColors.SurfaceLight;

		btnUninstall.Location = new Point(20, 15);
		btnUninstall.Size = new Size(100, 32);
		btnUninstall.Name = "btnUninstall";
		btnUninstall.Text = "Uninstall";
		btnUninstall.FlatStyle = FlatStyle.Flat;
		btnUninstall.BackColor = InstallerColors.Background;
		btnUninstall.ForeColor = InstallerColors.Error;
		btnUninstall.FlatAppearance.BorderColor = InstallerColors.Error;
		btnUninstall.FlatAppearance.BorderSize = 1;
		btnUninstall.Font = InstallerFonts.Button;
		btnUninstall.Cursor = Cursors.Hand;
		btnUninstall.Visible = false;
		btnUninstall.Click += btnUninstall_Click;

		btnBack.Location = new Point(400, 15);
		btnBack.Size = new Size(90, 32);
		btnBack.Name = "btnBack";
		btnBack.Text = "Back";
		btnBack.FlatStyle = FlatStyle.Flat;
		btnBack.BackColor = InstallerColors.Background;
		btnBack.ForeColor = InstallerColors.TextSecondary;
		btnBack.FlatAppearance.BorderColor = InstallerColors.BorderLight;
		btnBack.FlatAppearance.BorderSize = 1;
		btnBack.Font = InstallerFonts.Button;
		btnBack.Cursor = Cursors.Hand;
		btnBack.Visible = false;
		btnBack.Click += btnBack_Click;

		btnNext.Location = new Point(500, 15);
		btnNext.Size = new Size(110, 32);
		btnNext.Name = "btnNext";
		btnNext.Text = "Install Now";
		btnNext.FlatStyle = FlatStyle.Flat;
		btnNext.BackColor = InstallerColors.PrimaryBlue;
		btnNext.ForeColor = InstallerColors.TextLight;
		btnNext.FlatAppearance.BorderSize = 0;
		btnNext.Font = InstallerFonts.Button;
		btnNext.Cursor = Cursors.Hand;
		btnNext.Click += btnNext_Click;

		btnCancel.Location = new Point(620, 15);
		btnCancel.Size = new Size(70, 32);
		btnCancel.Name = "btnCancel";
		btnCancel.Text = "Cancel";
		btnCancel.FlatStyle = FlatStyle.Flat;
		btnCancel.BackColor = InstallerColors.Background;
		btnCancel.ForeColor = InstallerColors.TextSecondary;
		btnCancel.FlatAppearance.BorderColor = InstallerColors.BorderLight;
		btnCancel.FlatAppearance.BorderSize = 1;
		btnCancel.Font = InstallerFonts.Button;
		btnCancel.Cursor = Cursors.Hand;
		btnCancel.Click += btnCancel_Click;

		panelFooter.Controls.Add(btnUninstall);
		panelFooter.Controls.Add(btnBack);
		panelFooter.Controls.Add(btnNext);
		panelFooter.Controls.Add(btnCancel);

		// ========================================
		// Add panels to form
		// ========================================
		Controls.Add(panelHeader);
		Controls.Add(panelContent);
		Controls.Add(panelFooter);

		((ISupportInitialize)picLogo).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}

	#endregion
}
