/*
 * Shows a small always-on-top window that compares the current and latest versions and sits in the
 * bottom-right corner of the screen. The constructor fixes the versions and the mode. UpdateLabels
 * then shows either an install offer or an up-to-date notice with a single Close button. Install
 * downloads the setup program into a new temporary folder, reports progress on the UI thread,
 * launches the setup and exits the application. Later, or closing the window, cancels any download
 * in progress through the shared cancellation source.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Serilog;
using DownloadHelper = valdetor.Installer.DownloadHelper;

namespace galviZa
{
    public partial class UpdateAvailableForm : Form
    {
        private readonly string _currentVersion;
        private readonly string _availableVersion;
        private readonly bool _isUpdateAvailable;
        private readonly Form _parentForm;
        /// <summary>
        /// Stays null until Install is first clicked, which is why the cancel calls use the
        /// null-conditional operator.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public UpdateAvailableForm(string currentVersion, string availableVersion, bool isUpdateAvailable, Form parentForm = null)
        {
            InitializeComponent();
            _currentVersion = currentVersion;
            _availableVersion = availableVersion;
            _isUpdateAvailable = isUpdateAvailable;
            _parentForm = parentForm;
            // Runs after InitializeComponent, so the window already shows the right mode before it
            // is displayed.
            UpdateLabels();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // StartPosition is Manual, so this call alone decides where the window appears.
            PositionInBottomRight();
        }

        private void PositionInBottomRight()
        {
            Rectangle workingArea;

            // Picks the screen of the parent form passed in, else of the Owner, else the primary
            // screen, else the screen holding this window.
            if (_parentForm != null)
            {
                workingArea = Screen.FromControl(_parentForm).WorkingArea;
            }
            else if (Owner != null)
            {
                workingArea = Screen.FromControl(Owner).WorkingArea;
            }
            else
            {
                workingArea = Screen.PrimaryScreen?.WorkingArea ?? Screen.GetWorkingArea(this);
            }

            // Keeps a 20-pixel margin: a working area ending at 1920,1040 and a 356 by 260 window
            // give Location 1544,760.
            Location = new Point(
                workingArea.Right - Width - 20,
                workingArea.Bottom - Height - 20);
        }

        private void UpdateLabels()
        {
            lblCurrentValue.Text = _currentVersion;
            lblAvailableValue.Text = _availableVersion;

            if (_isUpdateAvailable)
            {
                lblTitle.Text = "Update Available";
                lblAvailableValue.ForeColor = Color.FromArgb(0, 150, 80);
                btnInstall.Visible = true;
                btnLater.Text = "Later";
            }
            else
            {
                lblTitle.Text = "You're Up to Date";
                panelHeader.BackColor = Color.FromArgb(0, 150, 80);
                lblAvailableValue.ForeColor = Color.FromArgb(60, 60, 60);
                btnInstall.Visible = false;
                btnLater.Text = "Close";
                // Centres the lone Close button: a panel width of 340 and a button width of 70
                // give X = 135.
                btnLater.Location = new Point(
                    (panelButtons.Width - btnLater.Width) / 2,
                    btnLater.Location.Y);
            }
        }

        private async void btnInstall_Click(object sender, EventArgs e)
        {
            try
            {
                // Both buttons stay disabled during the download and are enabled again only by
                // ResetUI.
                btnInstall.Enabled = false;
                btnLater.Enabled = false;
                progressBar.Visible = true;
                lblStatus.Text = "Downloading update...";

                _cancellationTokenSource = new CancellationTokenSource();

                // Each attempt gets a fresh subdirectory, so a retry never writes over an earlier
                // file.
                var downloadDirectory = Directory.CreateTempSubdirectory();
                var tempPath = Path.Combine(downloadDirectory.FullName, "torvoVan.exe");

                Log.Information($"Downloading setup to: {tempPath}");

                // Progress reporting
                var progress = new Progress<int>(percent =>
                {
                    // Sends the update through Invoke whenever the callback runs off the UI
                    // thread.
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() => UpdateProgress(percent)));
                    }
                    else
                    {
                        UpdateProgress(percent);
                    }
                });

                var downloadUrl = "https://downloads.example/download/Studio/Desktop/DesktopSetup.exe";

                var result = await DownloadHelper.DownloadFileAsync(
                    downloadUrl,
                    tempPath,
                    progress,
                    _cancellationTokenSource.Token);

                // A null result is treated as cancellation, so the window is reset and nothing is
                // launched.
                if (result == null)
                {
                    Log.Warning("Download was cancelled");
                    ResetUI();
                    return;
                }

                lblStatus.Text = "Starting installer...";
                Log.Information("Download complete, launching setup");

                // Launch installer
                var psi = new ProcessStartInfo
                {
                    FileName = tempPath,
                    UseShellExecute = true
                };

                // The installer runs as its own process, so the application can exit right after
                // starting it.
                Process.Start(psi);

                // Exit the application
                Log.Information("Exiting application for update");
                Application.Exit();
            }
            catch (Exception ex)
            {
                // Failures in folder creation, download or launch end here, and the window is
                // reset so the user can try again.
                Log.Error(ex, "Failed to download update");
                MessageBox.Show(
                    $"Failed to download update: {ex.Message}",
                    "Update Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                ResetUI();
            }
        }

        private void UpdateProgress(int percent)
        {
            // Expects percent to lie within the bar's default range of 0 to 100.
            progressBar.Value = percent;
            lblStatus.Text = $"Downloading... {percent}%";
        }

        private void ResetUI()
        {
            btnInstall.Enabled = true;
            btnLater.Enabled = true;
            progressBar.Visible = false;
            progressBar.Value = 0;
            lblStatus.Text = "";
        }

        private void btnLater_Click(object sender, EventArgs e)
        {
            // If no download was started, only Close runs.
            _cancellationTokenSource?.Cancel();
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Also handles closing from the title bar, which does not go through btnLater_Click.
            _cancellationTokenSource?.Cancel();
            base.OnFormClosing(e);
        }
    }
}
