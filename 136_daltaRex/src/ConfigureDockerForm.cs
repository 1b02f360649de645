/*
 * Detects the Docker setup state on a worker thread and shows it as a colored code, a message, a
 * list of stage rows and one primary button whose caption and action depend on that code. The
 * detected state is stored in _state, which both ApplyPrimaryAction (caption) and
 * buttonPrimary_Click (action) read, so their two switches must stay aligned. Most actions run
 * through ConfirmAndRunAsync: a Yes/No prompt, busy mode, background work, output logging, then a
 * fresh detection so the screen reflects the new state. SetBusy and _busy gate the buttons while
 * work runs, and AppendOutput marshals text from worker threads back to the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using valdetor.Studio.WinformConfiguration.Configuration;
using valdetor.SuperLogging;

namespace daltaRex
{
    /// <summary>
    /// Dialog that detects whether valdetor server's Linux-container runtime can be
    /// brought up (via WSL2 + Ubuntu + Docker Engine on Windows Server 2022, or
    /// Docker Desktop on Windows 10/11) and walks the operator through whatever
    /// state we find. Drives DockerSetupHelper.
    /// </summary>
    public partial class ConfigureDockerForm : Form
    {
        private const string HelpUrl = "https://docs.studio-vendor.example/studio/on-premise-server/configure-docker";
        /// <summary>
        /// Last successful detection result; null until the first detection completes, and left
        /// unchanged when detection throws, so the rows and button keep showing the previous
        /// result.
        /// </summary>
        private valdetor.Studio.WinformConfiguration.Configuration.DockerSetupHelper.ServerState _state;
        /// <summary>
        /// Written only by SetBusy; buttonPrimary_Click returns early while it is true, so a second
        /// click cannot start a parallel action.
        /// </summary>
        private bool _busy;

        public ConfigureDockerForm()
        {
            InitializeComponent();
        }

        private void ConfigureDockerForm_Load(object sender, EventArgs e)
        {
            // The task is discarded because RefreshStateAsync catches its own exceptions;
            // detection starts as the form loads and finishes after it is shown.
            _ = RefreshStateAsync();
        }

        private async Task RefreshStateAsync()
        {
            // SetBusy puts this text in the state label; ApplyState later replaces it with the
            // detected code name.
            SetBusy(true, "Detecting server state...");
            try
            {
                // DetectState runs on the thread pool so the dialog stays responsive; the await
                // resumes on the UI thread, which lets ApplyState touch controls directly.
                var detected = await Task.Run(() => DockerSetupHelper.DetectState());
                _state = detected;
                ApplyState(_state);
            }
            catch (Exception ex)
            {
                // On failure only the output box shows the error; _state, the rows and the button
                // keep their earlier values.
                Log.Error(ex, "ConfigureDockerForm: detection failed");
                AppendOutput("ERROR detecting state: " + ex.Message);
            }
            finally
            {
                // Runs after ApplyState, so the primary button's Enabled is recomputed from the
                // new _state through CanRunPrimary, overriding what ApplyPrimaryAction set.
                SetBusy(false);
            }
        }

        private void ApplyState(DockerSetupHelper.ServerState state)
        {
            // The enum member name is shown as-is, for example "RebootRequired".
            labelStateValue.Text = state.Code.ToString();
            labelStateValue.ForeColor = ColorForState(state.Code);
            labelMessage.Text = state.Message;
            RebuildStageRows(state);
            ApplyPrimaryAction(state);
        }

        /// <summary>
        /// Green for Ready, red for the two codes that block setup, gray for Unknown, and dark
        /// orange for every other code, each of which has a remaining step.
        /// </summary>
        private static System.Drawing.Color ColorForState(DockerSetupHelper.SetupStateCode code)
        {
            switch (code)
            {
                case DockerSetupHelper.SetupStateCode.Ready: return System.Drawing.Color.Green;
                case DockerSetupHelper.SetupStateCode.NoViableHost:
                case DockerSetupHelper.SetupStateCode.NoVirtualizationSupport: return System.Drawing.Color.Red;
                case DockerSetupHelper.SetupStateCode.Unknown: return System.Drawing.Color.Gray;
                default: return System.Drawing.Color.DarkOrange;
            }
        }

        private void RebuildStageRows(DockerSetupHelper.ServerState state)
        {
            // Old rows are removed first so that each re-detection replaces the list instead of
            // stacking rows below it.
            panelStages.Controls.Clear();
            panelStages.SuspendLayout();
            (string Label, bool Done, string Detail)[] rows;
            // Only Windows10Or11 gets the desktop rows; any other host kind falls through to the
            // server rows.
            if (state.HostKind == DockerSetupHelper.HostKind.Windows10Or11)
            {
                // Installed and running are inferred from the code alone: Desktop counts as
                // installed unless the code is DockerDesktopDownloadNeeded, and as running only
                // when installed and the code is not DockerDesktopRequiresUi; with
                // ExistingWindowsDocker both are shown done.
                var desktopInstalled = state.Code != DockerSetupHelper.SetupStateCode.DockerDesktopDownloadNeeded;
                var desktopRunning = state.Code != DockerSetupHelper.SetupStateCode.DockerDesktopRequiresUi & desktopInstalled;
                // Each tuple is the row caption, the done flag that picks "[OK]" green or "[--]"
                // gray, and the detail text shown in the right-hand column.
                rows = new (string Label, bool Done, string Detail)[]
                {
                    ("Windows 10 / 11 host detected", true, "OK"),
                    ("No conflicting Windows-mode Docker",
                        state.Code != DockerSetupHelper.SetupStateCode.ExistingWindowsDocker,
                        state.Code == DockerSetupHelper.SetupStateCode.ExistingWindowsDocker ? "in Windows mode" : "OK"),
                    ("Docker Desktop installed",
                        desktopInstalled,
                        desktopInstalled ? "Installed" : "Not installed"),
                    ("Docker Desktop running",
                        desktopRunning,
                        desktopRunning ? "Running" : "Stopped"),
                    ("Docker daemon reachable",
                        state.DockerReachable,
                        state.DockerReachable ? ("Reachable (" + (state.DockerProvider ?? "Docker") + ")") : "Unreachable"),
                };
            }
            else
            {
                // Windows Server hosts use the WSL path, not Docker Desktop.
                rows = new (string Label, bool Done, string Detail)[]
                {
                    ("Hardware virtualization", state.VirtFirmwareEnabled || state.HypervisorPresent, state.Code == DockerSetupHelper.SetupStateCode.NoVirtualizationSupport ? "missing" : "OK"),
                    ("No conflicting Windows-mode Docker", state.Code != DockerSetupHelper.SetupStateCode.ExistingWindowsDocker, state.Code == DockerSetupHelper.SetupStateCode.ExistingWindowsDocker ? "running" : "OK"),
                    ("WSL2 + Virtual Machine Platform features", state.WslFeatureEnabled && state.VmpFeatureEnabled, (state.WslFeatureEnabled && state.VmpFeatureEnabled) ? "Enabled" : "Disabled"),
                    ("No pending reboot", state.Code != DockerSetupHelper.SetupStateCode.RebootRequired, state.Code == DockerSetupHelper.SetupStateCode.RebootRequired ? "pending" : "OK"),
                    ("Ubuntu installed", !string.IsNullOrEmpty(state.DistroName), state.DistroName ?? "missing"),
                    ("Docker Engine installed in Ubuntu", state.DockerInstalled, state.DockerInstalled ? "Installed" : "Not installed"),
                    ("Docker reachable on tcp://127.0.0.1:2375", state.DockerReachable, state.DockerReachable ? "Reachable" : "Unreachable"),
                };
            }

            for (int i = 0; i < rows.Length; i++)
            {
                // Rows are stacked 24 pixels apart from y = 8, so the seventh server row (index 6)
                // sits at 8 + 6 * 24 = 152, inside the 205-pixel group box; columns are at x = 12,
                // 70 and 670.
                var y = 8 + (i * 24);
                var iconLabel = new Label
                {
                    Text = rows[i].Done ? "[OK]" : "[--]",
                    ForeColor = rows[i].Done ? System.Drawing.Color.Green : System.Drawing.Color.Gray,
                    Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold),
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                };
                var label = new Label
                {
                    Text = rows[i].Label,
                    AutoSize = true,
                    Location = new System.Drawing.Point(70, y),
                };
                var detail = new Label
                {
                    Text = rows[i].Detail,
                    ForeColor = System.Drawing.Color.DarkSlateGray,
                    AutoSize = true,
                    Location = new System.Drawing.Point(670, y),
                };
                panelStages.Controls.Add(iconLabel);
                panelStages.Controls.Add(label);
                panelStages.Controls.Add(detail);
            }
            // Layout is resumed once, after all three labels of every row have been added.
            panelStages.ResumeLayout();
        }

        /// <summary>
        /// Sets the caption and enabled flag for each code; a code not listed here keeps the
        /// previous caption.
        /// </summary>
        private void ApplyPrimaryAction(DockerSetupHelper.ServerState state)
        {
            switch (state.Code)
            {
                case DockerSetupHelper.SetupStateCode.Unknown:
                case DockerSetupHelper.SetupStateCode.NoViableHost:
                case DockerSetupHelper.SetupStateCode.NoVirtualizationSupport:
                    buttonPrimary.Text = "Cannot continue";
                    buttonPrimary.Enabled = false;
                    break;
                case DockerSetupHelper.SetupStateCode.ExistingWindowsDocker:
                    buttonPrimary.Text = "Stop and Disable Existing Docker";
                    buttonPrimary.Enabled = true;
                    break;
                case DockerSetupHelper.SetupStateCode.FeaturesMissing:
                    buttonPrimary.Text = "Install WSL2 + Ubuntu";
                    buttonPrimary.Enabled = true;
                    break;
                case DockerSetupHelper.SetupStateCode.RebootRequired:
                    buttonPrimary.Text = "Reboot Server Now";
                    buttonPrimary.Enabled = true;
                    break;
                case DockerSetupHelper.SetupStateCode.UbuntuMissing:
                case DockerSetupHelper.SetupStateCode.DistroMissing:
                    buttonPrimary.Text = "Install Ubuntu";
                    buttonPrimary.Enabled = true;
                    break;
                case DockerSetupHelper.SetupStateCode.DockerEngineMissing:
                    buttonPrimary.Text = "Install Docker Engine";
                    buttonPrimary.Enabled = true;
                    break;
                // DockerEngineDaemonDown offers no repair; the click handler only re-detects for
                // it, as for Ready.
                case DockerSetupHelper.SetupStateCode.DockerEngineDaemonDown:
                    buttonPrimary.Text = "Re-detect";
                    buttonPrimary.Enabled = true;
                    break;
                case DockerSetupHelper.SetupStateCode.DockerDesktopDownloadNeeded:
                    buttonPrimary.Text = "Open Docker Desktop Download Page";
                    buttonPrimary.Enabled = true;
                    break;
                case DockerSetupHelper.SetupStateCode.DockerDesktopRequiresUi:
                    buttonPrimary.Text = "Start Docker Desktop";
                    buttonPrimary.Enabled = true;
                    break;
                case DockerSetupHelper.SetupStateCode.Ready:
                    buttonPrimary.Text = "Re-test Docker";
                    buttonPrimary.Enabled = true;
                    break;
            }
        }

        private async void buttonPrimary_Click(object sender, EventArgs e)
        {
            // Nothing happens while an action is running or before any detection has succeeded.
            if (_busy || _state == null) return;
            // The action follows the code stored at the last detection, not the caption on the
            // button.
            switch (_state.Code)
            {
                case DockerSetupHelper.SetupStateCode.ExistingWindowsDocker:
                    // This overload takes no progress reporter, so the action's output appears
                    // only after it finishes.
                    await ConfirmAndRunAsync(
                        "Stop and disable the existing Windows-mode Docker service?",
                        "Stopping existing Docker...",
                        () => DockerSetupHelper.StopExistingWindowsDocker());
                    break;
                case DockerSetupHelper.SetupStateCode.FeaturesMissing:
                    // The progress overload streams the installer's lines into the output box
                    // while it runs.
                    await ConfirmAndRunAsync(
                        "Install WSL2 + Ubuntu? This downloads Ubuntu (~600 MB) and may require a reboot afterwards.",
                        "Installing WSL2 + Ubuntu (this can take several minutes)...",
                        (progress) => DockerSetupHelper.InstallWslAndDistro("Ubuntu", progress));
                    break;
                case DockerSetupHelper.SetupStateCode.RebootRequired:
                    // The reboot is issued directly rather than through ConfirmAndRunAsync, so
                    // there is no busy mode and no re-detection afterwards; 15 is the delay in
                    // seconds, matching the prompt.
                    if (Confirm(
                        "Reboot the server now?\n\nThe server will restart in 15 seconds. After it comes back up, open this Configuration app and click Configure Docker again.",
                        "Reboot Server"))
                    {
                        AppendOutput("Issuing reboot in 15 seconds...");
                        var rebootResult = DockerSetupHelper.RebootServer(15);
                        AppendOutput(rebootResult.Output);
                        if (!rebootResult.Success)
                            AppendOutput("ERROR: " + rebootResult.ErrorMessage);
                    }
                    break;
                case DockerSetupHelper.SetupStateCode.UbuntuMissing:
                case DockerSetupHelper.SetupStateCode.DistroMissing:
                    await ConfirmAndRunAsync(
                        "Install Ubuntu now?",
                        "Installing Ubuntu...",
                        (progress) => DockerSetupHelper.InstallWslAndDistro("Ubuntu", progress));
                    break;
                case DockerSetupHelper.SetupStateCode.DockerEngineMissing:
                    // The engine install needs the distro name from detection; when it is empty an
                    // information box is shown and no prompt or install follows.
                    if (string.IsNullOrEmpty(_state.DistroName))
                    {
                        MessageBox.Show(this, "No Ubuntu distro detected.", "Install Docker Engine", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    await ConfirmAndRunAsync(
                        "Install Docker Engine inside Ubuntu? This installs docker-ce, configures systemd, and exposes Docker on tcp://127.0.0.1:2375. Takes 1-3 minutes.",
                        "Installing Docker Engine inside Ubuntu...",
                        (progress) => DockerSetupHelper.InstallDockerEngine(_state.DistroName, progress));
                    break;
                case DockerSetupHelper.SetupStateCode.Ready:
                // Both codes only refresh the detection, with a line in the output box marking the
                // restart.
                case DockerSetupHelper.SetupStateCode.DockerEngineDaemonDown:
                    AppendOutput("Re-detecting...");
                    await RefreshStateAsync();
                    break;
                case DockerSetupHelper.SetupStateCode.DockerDesktopDownloadNeeded:
                    OpenInBrowser("https://www.docker.com/products/docker-desktop/");
                    break;
                case DockerSetupHelper.SetupStateCode.DockerDesktopRequiresUi:
                    LaunchDockerDesktop();
                    break;
            }
        }

        /// <summary>
        /// Errors opening the URL go to the output box and are not logged.
        /// </summary>
        private void OpenInBrowser(string url)
        {
            try
            {
                // UseShellExecute = true makes the shell open the URL with the default browser
                // instead of trying to run it as an executable.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                AppendOutput("Opened: " + url);
            }
            catch (Exception ex)
            {
                AppendOutput("Could not open browser: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks the fixed paths in order and starts the first one that exists.
        /// </summary>
        private void LaunchDockerDesktop()
        {
            // Standard install paths
            var candidates = new[]
            {
                @"C:\Program Files\Docker\Docker\Docker Desktop.exe",
                @"C:\Program Files (x86)\Docker\Docker\Docker Desktop.exe",
            };
            foreach (var path in candidates)
            {
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
                        AppendOutput("Launched Docker Desktop. It can take ~30 seconds to be ready.");
                    }
                    catch (Exception ex)
                    {
                        AppendOutput("Could not launch Docker Desktop: " + ex.Message);
                    }
                    // Returns after the first existing path whether or not starting it succeeded,
                    // so a later candidate is not tried.
                    return;
                }
            }
            // Reached only when no candidate path exists.
            AppendOutput("Docker Desktop executable not found in the usual locations.");
        }

        /// <summary>
        /// Overload for actions without progress; the action's whole Output is appended once it
        /// returns.
        /// </summary>
        private async Task ConfirmAndRunAsync(
            string confirmMessage,
            string busyMessage,
            System.Func<DockerSetupHelper.ActionResult> action)
        {
            // A No answer returns before busy mode, so the state is not re-detected.
            if (!Confirm(confirmMessage, "Confirm"))
                return;

            SetBusy(true, busyMessage);
            try
            {
                AppendOutput(busyMessage);
                // The action runs on the thread pool; exceptions from it are rethrown at this
                // await and handled by the catch below.
                var result = await Task.Run(action);
                AppendOutput(result.Output);
                if (!result.Success)
                {
                    AppendOutput("ERROR: " + result.ErrorMessage);
                    // A null ErrorMessage falls back to a generic text in the message box.
                    MessageBox.Show(this, result.ErrorMessage ?? "Action failed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ConfigureDockerForm action failed");
                AppendOutput("EXCEPTION: " + ex.Message);
            }
            finally
            {
                // Runs after success, failure or exception: busy mode ends, then RefreshStateAsync
                // re-detects, entering and leaving busy mode itself.
                SetBusy(false);
                await RefreshStateAsync();
            }
        }

        /// <summary>
        /// Same flow as the other overload, except the action's lines arrive through the progress
        /// reporter and result.Output is not appended afterwards.
        /// </summary>
        private async Task ConfirmAndRunAsync(
            string confirmMessage,
            string busyMessage,
            System.Func<System.IProgress<string>, DockerSetupHelper.ActionResult> action)
        {
            if (!Confirm(confirmMessage, "Confirm"))
                return;

            SetBusy(true, busyMessage);
            try
            {
                AppendOutput(busyMessage);
                // Progress<string> captures the UI synchronization context because it is created
                // here on the UI thread, so each reported line is posted back to the UI thread.
                var progress = new System.Progress<string>(line => AppendOutput(line));
                var result = await Task.Run(() => action(progress));
                if (!result.Success)
                {
                    AppendOutput("ERROR: " + result.ErrorMessage);
                    MessageBox.Show(this, result.ErrorMessage ?? "Action failed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ConfigureDockerForm action failed");
                AppendOutput("EXCEPTION: " + ex.Message);
            }
            finally
            {
                SetBusy(false);
                await RefreshStateAsync();
            }
        }

        private bool Confirm(string message, string title)
        {
            // Button2 is the default, so pressing Enter answers No; only an explicit Yes returns
            // true.
            return MessageBox.Show(
                this,
                message,
                title,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Fire-and-forget like the load handler; the button is disabled while busy, so it
            // cannot start a second detection.
            _ = RefreshStateAsync();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // This button is disabled while busy, so it cannot close the form during an action.
            this.Close();
        }

        private void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo { FileName = HelpUrl, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // A failure is only logged as a warning; nothing is written to the output box.
                Log.Warning("Could not open help URL: " + ex.Message);
            }
        }

        /// <summary>
        /// Entering busy disables all three buttons; leaving it re-enables the primary button only
        /// when a state is known and CanRunPrimary allows its code.
        /// </summary>
        private void SetBusy(bool busy, string message = null)
        {
            _busy = busy;
            buttonPrimary.Enabled = !busy && _state != null && CanRunPrimary(_state.Code);
            buttonRefresh.Enabled = !busy;
            buttonClose.Enabled = !busy;
            this.UseWaitCursor = busy;
            // The message appears only when entering busy mode; leaving it does not restore the
            // label, which ApplyState rewrites on the next detection.
            if (busy && message != null)
                labelStateValue.Text = message;
        }

        /// <summary>
        /// The same three codes that ApplyPrimaryAction shows as "Cannot continue"; both lists must
        /// change together.
        /// </summary>
        private static bool CanRunPrimary(DockerSetupHelper.SetupStateCode code)
        {
            return code != DockerSetupHelper.SetupStateCode.NoViableHost
                && code != DockerSetupHelper.SetupStateCode.NoVirtualizationSupport
                && code != DockerSetupHelper.SetupStateCode.Unknown;
        }

        private void AppendOutput(string text)
        {
            // Null or empty text is ignored, so an empty Output adds no blank line.
            if (string.IsNullOrEmpty(text)) return;
            // Calls from worker threads are reposted to the UI thread with BeginInvoke, which
            // queues them without waiting.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Action<string>(AppendOutput), text);
                return;
            }
            textBoxOutput.AppendText(text);
            // A newline is added only when missing, so each call ends on its own line and text
            // already ending in a newline is not doubled.
            if (!text.EndsWith(Environment.NewLine))
                textBoxOutput.AppendText(Environment.NewLine);
            // Moving the caret to the end and scrolling keeps the newest line visible.
            textBoxOutput.SelectionStart = textBoxOutput.TextLength;
            textBoxOutput.ScrollToCaret();
        }
    }
}
