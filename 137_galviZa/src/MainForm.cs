using valdetor.DatabaseRepository;
using valdetor.Desktop.Common;
using valdetor.Installer;
using valdetor.SecretsVault;
using valdetor.Studio.BackgroundService;
using galviZa.License;
using galviZa.ServerHandling;
using galviZa.Troubleshooting;
using Microsoft.Web.WebView2.Core;
using Serilog;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static valdetor.Installer.VersionHelper;

namespace galviZa
{

    /// <summary>
    /// Manages the main form interactions and initializes the application.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// The title text used for the main form.
        /// </summary>
        public const string TitleText = "galviZa";

        private ValdetorBackgroundService? _backgroundService;

        /// <summary>
        /// Gets or sets a value indicating whether the database should be updated.
        /// </summary>
        public bool UpdateDatabase { get; internal set; }

        /// <summary>
        /// Gets or sets the name of the valdetor vault associated with this form.
        /// </summary>
        public string? ValdetorVaultName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainForm"/> class, setting up the icon and application settings.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            var icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            if (icon != null)
                Icon = icon;

            // Reading Handle forces the window handle to be created now, so the custom window-menu
            // items are in place before the form is shown.
            TitleMenuHelper.InitializeNewToolbarMenu(Handle);
        }

        /// <summary>
        /// Processes Windows messages to handle the custom items of the window menu.
        /// </summary>
        /// <param name="m">The Windows message to process.</param>
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first for every message, so the standard window-menu commands
            // keep working. The ids below are the custom menu items.
            base.WndProc(ref m);

            const int WM_COMMAND = 0x0112;

            if (m.Msg == WM_COMMAND)
            {
                // Handle menu clicks (wParam contains the menu ID)
                uint menuId = (uint)m.WParam;
                // Id 1 returns without any action. Ids not listed here get only the base handling.
                switch (menuId)
                {
                    case 1: // About menu item
                        return;
                    case 2: // Troubleshoot menu item
                        try
                        {
                            Cursor.Current = Cursors.WaitCursor;

                            // When Program.ValdetorVaultName is null, this throws out of WndProc,
                            // and the finally block still restores the cursor. This reads
                            // Program.ValdetorVaultName, not the form's own property.
                            ArgumentNullException.ThrowIfNull(Program.ValdetorVaultName, nameof(Program.ValdetorVaultName));

                            ApplicationInformation applicationInformation = new ApplicationInformation(Program.ValdetorVaultName);
                            applicationInformation.ShowDialog(this);
                        }
                        finally
                        {
                            Cursor.Current = Cursors.Default;
                        }

                        return;
                    case 3: // License menu item
                        LicenseForm licenseForm = new LicenseForm("cyraNex - desktop License");
                        licenseForm.ShowDialog(this);
                        return;

                    case 5: // Uninstall menu item
                        LaunchUninstaller();
                        return;
                    case 6: // Check for Updates menu item
                        // Fire-and-forget: the task catches and reports its own errors, so nothing
                        // awaits it here.
                        _ = CheckForUpdatesManually();
                        return;
                }
            }
        }

        private void RestartApplication()
        {
            Application.Exit();
        }

        /// <summary>
        /// Launches the uninstaller from the Setup subfolder.
        /// </summary>
        private void LaunchUninstaller()
        {
            try
            {
                string? directory = Path.GetDirectoryName(Application.ExecutablePath);
                if (directory == null)
                {
                    MessageBox.Show("Could not determine application directory.", "Uninstall Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                string uninstallerPath = Path.Combine(directory, "Setup", "torvoVan.exe");

                // When the uninstaller is missing, the app keeps running and points the user to
                // the Start Menu. After a successful launch, the app exits.
                if (!File.Exists(uninstallerPath))
                {
                    MessageBox.Show($"Uninstaller not found at:\n{uninstallerPath}\n\nPlease use the Start Menu shortcut to uninstall.",
                        "Uninstall Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Launch the uninstaller
                Process.Start(new ProcessStartInfo
                {
                    FileName = uninstallerPath,
                    Arguments = "--uninstall",
                    UseShellExecute = true
                });

                // Close the application
                Application.Exit();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error launching uninstaller");
                MessageBox.Show($"Error launching uninstaller: {ex.Message}", "Uninstall Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the form's Load event, initiating any necessary checks and configurations.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void MainForm_Load(object? sender, EventArgs e)
        {
            // Without a vault name, neither the secrets nor the background service can be set up
            // later, so the app exits right away.
            if (ValdetorVaultName == null)
            {
                ShowAnLogError("The environment setting ValdetorVaultName is missing");
                Application.Exit();
                return;
            }

            // Perform database backup BEFORE starting server
            try
            {
                // A failed backup is only logged, and startup goes on to the server regardless.
                DatabaseBackupManager.PerformStartupBackup();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Database backup failed during startup - continuing");
            }

            // The cache check runs on the UI thread because it uses WebView2; the version check
            // runs in the background.
            _ = ClearCache();
            // This runs on the thread pool, which is why the update dialog is shown through
            // Invoke.
            _ = Task.Run(CheckForNewVersionAsync);
        }

        /// <summary>
        /// Called when the server has started - initializes ValdetorSecrets and starts BackgroundService.
        /// Desktop version only runs workers, NOT the software downloader.
        /// </summary>
        private void OnServerStarted()
        {
            if (ValdetorVaultName == null)
            {
                Log.Error("ValdetorVaultName is null in OnServerStarted");
                return;
            }

            // Secrets are initialized only after the server reports ready. The background service
            // below reads its connection string from them.
            ValdetorSecrets.Instance.Initialize(ValdetorVaultName);
            Log.Information("ValdetorSecrets initialized after server start");

            // Start background service (desktop: no software downloader)
            try
            {
                var dbService = new ValdetorDbService();
                dbService.InitFullPermissions(ValdetorSecrets.Instance.SqlConnectionString);

                _backgroundService = new ValdetorBackgroundService(
                    dbService,
                    ValdetorSecrets.Instance.SqlConnectionString ?? string.Empty);

                // Set server URLs for worker callbacks
                _backgroundService.StudioBaseUrl = "http://localhost:4330";
                _backgroundService.StudioApiBaseUrl = "http://localhost:4330/api";

                // Disable software downloader on desktop (each server has different privileges)
                _backgroundService.SoftwareDownloadEnabled = false;

                _backgroundService.Start();
                Log.Information("Background service started in Desktop (software downloader disabled)");
            }
            catch (Exception ex)
            {
                // A failure here leaves _backgroundService null, which FormClosed tolerates
                // through the null-conditional Stop.
                Log.Error(ex, "Failed to start background service - continuing without it");
            }
        }

        /// <summary>
        /// Clears the cache by deleting the directory where WebView2 stores its information
        /// </summary>
        public async Task ClearCache()
        {
            try
            {
                string? cacheVersion = null;
                string? dir = Path.GetDirectoryName(Application.ExecutablePath);
                ArgumentNullException.ThrowIfNull(dir, nameof(dir));

                string versionFile = Path.Combine(dir, "lastVersion.txt");

                // lastVersion.txt lives next to the executable. On the first run it is created
                // with the current version, so nothing is cleared. Example: the file holds "1.2.0"
                // and ProductVersion is "1.3.0", so browsing data is cleared.
                if (File.Exists(versionFile))
                {
                    cacheVersion = File.ReadAllText(versionFile);
                }

                if (cacheVersion == null)
                {
                    cacheVersion = Application.ProductVersion;
                    File.WriteAllText(versionFile, cacheVersion);
                }

                if (Application.ProductVersion != cacheVersion)
                {
                    // If WebView2 has not created its core yet, nothing is cleared.
                    if (webViewMain.CoreWebView2 != null && webViewMain.CoreWebView2.Profile != null)
                    {
                        await webViewMain.CoreWebView2.Profile.ClearBrowsingDataAsync();
                        File.WriteAllText(versionFile, Application.ProductVersion);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error clearing cache");
            }
        }

        private static string GetCleanVersion()
        {
            var cleanVersion = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion ?? "0.0.0.0";
            return cleanVersion;
        }

        /// <summary>
        /// Check if a new version is available and show the update dialog if needed.
        /// </summary>
        private async Task CheckForNewVersionAsync()
        {
            try
            {
                // Wait a few seconds to avoid slowing down startup
                await Task.Delay(2000);

                var availableVersion = await valdetor.Installer.VersionHelper.GetAvailableVersion(
                    "https://updates.example/download/Studio/Desktop/Update/VersionInfo.txt");

                // Null or empty means the version info could not be read. The background check
                // stays silent and only logs it.
                if (string.IsNullOrEmpty(availableVersion))
                {
                    Log.Information("Could not check for updates - no version info available");
                    return;
                }

                var currentVersion = GetCleanVersion();

                Log.Information($"Version check: current={currentVersion}, available={availableVersion}");

                if (valdetor.Installer.VersionHelper.IsNewVersionAvailable(availableVersion, currentVersion))
                {
                    Log.Information($"New version available: {availableVersion} (current: {currentVersion})");

                    // The check runs off the UI thread, so the dialog is created on the UI thread
                    // via Invoke.
                    this.Invoke(() =>
                    {
                        ShowUpdateAvailableDialog(currentVersion, availableVersion, true);
                    });
                    return;
                }

                Log.Information($"Already on latest version: {currentVersion}");
            }
            catch (Exception ex)
            {
                // This is logged as a warning only, since the check runs unattended in the
                // background.
                Log.Warning(ex, "Error checking for new version");
            }
        }


        #region Update Checks

        private void ShowUpdateAvailableDialog(string currentVersion, string availableVersion, bool isUpdateAvailable)
        {
            var process = new UpdateAvailableForm(currentVersion, availableVersion, isUpdateAvailable, this);
            // The dialog is shown modeless with this form as owner, so the main window stays
            // usable.
            process.Show(this);
        }

        /// <summary>
        /// Manually check for updates and show dialog with results
        /// </summary>
        private async Task CheckForUpdatesManually()
        {
            try
            {
                // Set wait cursor
                Cursor.Current = Cursors.WaitCursor;

                var currentVersion = GetCleanVersion();

                Log.Information($"Manual version check: current={currentVersion}");

                var availableVersion = await valdetor.Installer.VersionHelper.GetAvailableVersion(
                    "https://updates.example/download/Studio/Desktop/Update/VersionInfo.txt");

                if (string.IsNullOrEmpty(availableVersion))
                {
                    Log.Warning("Could not get available version from server");
                    MessageBox.Show(
                        $"Could not check for updates.\n\nCurrent version: {currentVersion}\n\nUnable to reach update server.",
                        "Check for Updates",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                Log.Information($"Manual version check: available={availableVersion}");

                bool isUpdateAvailable = valdetor.Installer.VersionHelper.IsNewVersionAvailable(availableVersion, currentVersion);

                // Unlike the startup check, the manual check always shows the dialog and passes
                // along whether an update exists.
                ShowUpdateAvailableDialog(currentVersion, availableVersion, isUpdateAvailable);


            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error checking for updates manually");
                MessageBox.Show(
                    $"Error checking for updates: {ex.Message}",
                    "Check for Updates",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Reset cursor
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion

        #region Generic Error Handlers

        private void ShowAnLogError(string errorMessage)
        {
            Log.Error(errorMessage);
            MessageBox.Show(this, errorMessage, "Error");
        }

        #endregion

        #region Server Kill

        private void MainForm_FormClosed(object? sender, FormClosedEventArgs e)
        {
            // Stop background service first
            try
            {
                // Workers are stopped before the servers end, because they were given the server's
                // URLs for callbacks.
                _backgroundService?.Stop();
                Log.Information("Background service stopped");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error stopping background service");
            }

            ServerHandler.Instance.EndServers();
        }

        private void buttonStartServer_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This will start the Kestrel server.
        /// It will wait for up to 30 seconds and check if the control file is set indicating that the system has started up.
        /// </summary>
        public void StartServer(string url)
        {
            var controlFileName = "ServerStarted.txt";

            // The marker is removed before starting, so a file left behind by an earlier run
            // cannot be taken as this run's ready signal.
            ServerHandler.DeleteFileInKestrelDirectory(controlFileName);
            Log.Information("StartServer - Removed startup file");

            try
            {
                ServerHandler.Instance.StartServer(true);
                if (ServerHandler.Instance.IsServerRunning())
                {
                    this.Text = TitleText;

                    // Wait for server to be fully ready (startup file found in 10 checks)
                    var inARow = 0;

                    // Each pass that finds the control file raises inARow, and at 10 the server
                    // counts as ready. 300 passes with a 100 ms sleep bound the wait to about 30
                    // seconds. If that limit is reached, the method returns without starting the
                    // background service, but the finally block still navigates.
                    for (var i = 0; i < 300; i++)
                    {
                        if (ServerHandler.DoesFileExistInKestrelDirectory(controlFileName))
                        {
                            inARow++;
                        }

                        if (inARow >= 10)
                        {
                            Log.Information($"StartServer - Server ready (startup file found 10 consecutive times)");
                            OnServerStarted(); // Start background service now that server is ready
                            Application.DoEvents();
                            return;
                        }

                        System.Threading.Thread.Sleep(100);
                        // StartServer runs on the UI thread, so pumping messages here keeps the
                        // window painting and responding during the wait.
                        Application.DoEvents();
                    }
                    return;
                }

                this.Text = TitleText + " - (server failed)";
                Log.Error($"StartServer - {TitleText} - (server failed)");
            }
            finally
            {
                // This runs on every path, including server failure, timeout and exceptions, so
                // the browser always gets a page to load.
                webViewMain.Source = new Uri(url);
            }
        }

        /// <summary>
        /// This will send a request to shut down the server and then kill it if it does not respond.
        /// </summary>
        public void EndServer()
        {
            ServerHandler.Instance.EndServers();
            // If the server is still running after EndServers, the title is left unchanged.
            if (!ServerHandler.Instance.IsServerRunning())
            {
                this.Text = TitleText;
                return;
            }
        }

    #endregion

        #region Timers
        /// <summary>
        /// This method executes the preparation process when the timer event is triggered.
        /// </summary>
        private void timerLoadForm_Tick(object sender, EventArgs e)
        {
            if (timerLoadForm.Enabled)
            {
                // The timer is disabled before the start call because StartServer pumps messages
                // with Application.DoEvents. A still-enabled 60 ms timer would tick again inside
                // that loop and start the server a second time.
                timerLoadForm.Enabled = false;
                StartServerAndLoadDefault();
            }
        }

        /// <summary>
        /// This method starts the server and loads the default environment
        /// </summary>
        private void StartServerAndLoadDefault()
        {
            Log.Information("Starting server and loading default page");

            ShowLoading();

            Application.DoEvents();

            StartServer(textBoxUrl.Text);

            Application.DoEvents();

            Log.Information("StartServer - View On");
            Log.Information($"Started server and loading default page: {textBoxUrl.Text}");
        }
        #endregion

   
        private void buttonLoading_Click(object sender, EventArgs e)
        {
            ShowLoading();
        }

        private void ShowLoading()
        {

            pictureBoxLoading.Visible = true;
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            webViewMain.Stop();
            if (Uri.TryCreate(textBoxUrl.Text, UriKind.Absolute, out var uri))
                webViewMain.Source = uri;
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            webViewMain.GoBack();

        }

        private void webViewMain_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            textBoxUrl.Text = webViewMain.Source.ToString();
        }

        private void timerTurnOffMenu_Tick(object sender, EventArgs e)
        {
            if (webViewMain.CoreWebView2?.Settings != null)
            {
                // This polls once a second until WebView2 exposes its settings, then stops itself.
                timerTurnOffMenu.Enabled = false;
            }
        }

        private void webViewMain_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // The loading overlay stays visible until a navigation completes with HTTP 200.
            if (e.HttpStatusCode == 200)
            {
                pictureBoxLoading.Visible = false;
                webViewMain.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                webViewMain.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            }
        }

        private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Get the target URI (e.g. the link that was attempted to open).
            var uri = e.Uri;
            // An empty URI leaves Handled unset, so WebView2 applies its default new-window
            // behavior.
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }

            // Prevent the default new-window behavior and handle it ourselves.
            e.Handled = true;

            // Only web links are handed to the OS default browser
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri) ||
                (parsedUri.Scheme != Uri.UriSchemeHttp && parsedUri.Scheme != Uri.UriSchemeHttps))
            {
                // Any other scheme, or a string that does not parse as an absolute URI, is dropped
                // and only logged, since Handled is already true.
                Log.Warning("Ignored new window request with unsupported link: {Uri}", uri);
                return;
            }

            // Simple approach: open in the OS default browser
            OpenLinkInDefaultBrowser(parsedUri.AbsoluteUri);
        }

        private void OpenLinkInDefaultBrowser(string url)
        {
            try
            {
                // This will open the link in the user's default web browser (Edge, Chrome, Firefox, etc.)
                ProcessStartInfo psi = new ProcessStartInfo(url)
                {
                    UseShellExecute = true  // Required for launching the default OS app
                };
                // The shell opens the URL in the user's default browser. Launch failures show a
                // message instead of propagating.
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Handle any launch errors here
                MessageBox.Show("Could not open link: " + ex.Message);
            }
        }
    }
}
