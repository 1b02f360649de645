/*
 * Shows and controls one Windows service and one IIS application pool from a WinForms dialog. The
 * constructor builds the controls, fills the directory panel only for Windows authentication,
 * checks for administrator rights, and then calls RefreshAllStatus. RefreshAllStatus reads each
 * target's state and account and enables only the buttons that state allows. Start, stop, restart
 * and recycle clicks go through PerformServiceActionAsync or PerformAppPoolActionAsync, which
 * disable every button, run the blocking helper call on a worker thread, report the result and
 * refresh. The Change Account buttons open ChangeAccountForm and apply its answer synchronously on
 * the UI thread, by sc.exe for the service and by ServiceAccountHelper for the pool, then refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using est = System.ServiceProcess;

namespace daltaRex
{
    /// <summary>
    /// Unified form for managing Windows Service and App Pool accounts and controls.
    /// </summary>
    public class ServiceSettingsForm : Form
    {
        /// <summary>
        /// The names are fixed in the constructor and passed to every helper call. The group box
        /// captions in InitializeComponent are separate literals, so changing a name here does not
        /// change the caption.
        /// </summary>
        private readonly string _serviceName;
        private readonly string _appPoolName;
        private readonly bool _isWindowsAuth;

        public ServiceSettingsForm(bool isWindowsAuth)
        {
            _serviceName = "solvoVex";
            _appPoolName = "cyraNexAppPool";
            _isWindowsAuth = isWindowsAuth;

            // Must run before anything below, because every control field stays null until
            // InitializeComponent creates it.
            InitializeComponent();

            // Setup form based on auth type
            if (isWindowsAuth)
            {
                // Windows Auth - show instructions
                labelAuthType.Text = "Windows Authentication";
                labelAuthType.ForeColor = System.Drawing.Color.DarkBlue;
                panelInstructions.Visible = true;
                // Only the Windows authentication branch fills the directory labels, since the
                // panel holding them is shown only in that branch.
                PopulateDirectoryPaths();
            }
            else
            {
                // SQL Auth - hide instructions
                labelAuthType.Text = "SQL Authentication";
                labelAuthType.ForeColor = System.Drawing.Color.DarkGreen;
                panelInstructions.Visible = false;
            }

            // Check admin rights
            if (!IsRunningAsAdmin())
            {
                labelAdminWarning.Visible = true;
                // The refresh that follows cannot re-enable anything for a non-administrator,
                // because EnableServiceButtons and EnableAppPoolButtons AND every flag with
                // IsRunningAsAdmin.
                DisableAllActions();
            }

            RefreshAllStatus();
        }

        /// <summary>
        /// Each of the three lookups has its own try block, so one failing lookup logs a warning
        /// and shows its fallback text without stopping the other two.
        /// </summary>
        private void PopulateDirectoryPaths()
        {
            // IIS path
            try
            {
                string iisPath = valdetor.Installer.SiteMaintenanceHelper.GetApplicationPhysicalPath("cyraNex");
                // A null path shows "Not found", the same text the catch block uses.
                labelDirIISValue.Text = iisPath ?? "Not found";
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Warning("Could not get IIS path: " + ex.Message);
                labelDirIISValue.Text = "Not found";
            }

            // Service directory
            try
            {
                string servicePath = valdetor.Installer.WindowsServiceHelper.GetServiceDirectory(_serviceName);
                labelDirServiceValue.Text = servicePath;
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Warning("Could not get service directory: " + ex.Message);
                labelDirServiceValue.Text = "Not found";
            }

            // Storage path
            try
            {
                string? storagePath = valdetor.SecretsVault.ValdetorSecrets.Instance.GetSecretValue("LocalStorageDirectory");
                // A missing secret returns null here and shows "Not configured", as a thrown
                // exception does.
                labelDirStorageValue.Text = storagePath ?? "Not configured";
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Warning("Could not get storage directory: " + ex.Message);
                labelDirStorageValue.Text = "Not configured";
            }
        }

        /// <summary>
        /// Service first, then pool; each refresh catches its own exceptions, so a failure in one
        /// does not skip the other.
        /// </summary>
        private void RefreshAllStatus()
        {
            RefreshWindowsServiceStatus();
            RefreshAppPoolStatus();
        }

        private void RefreshWindowsServiceStatus()
        {
            try
            {
                // An uninstalled service returns early, before any status or account query. All
                // three state buttons go off, while Change Account still follows the admin check.
                if (!valdetor.Installer.WindowsServiceHelper.IsServiceInstalled(_serviceName))
                {
                    textBoxServiceStatus.Text = "Not Installed";
                    textBoxServiceAccount.Text = "N/A";
                    EnableServiceButtons(false, false, false);
                    return;
                }

                var status = valdetor.Installer.WindowsServiceHelper.GetServiceStatus(_serviceName);
                textBoxServiceStatus.Text = status.ToString();
                // Running gets a light green background; every other state, including StartPending
                // and StopPending, gets pale yellow.
                textBoxServiceStatus.BackColor = status == est.ServiceControllerStatus.Running
                    ? System.Drawing.Color.FromArgb(220, 255, 220)
                    : System.Drawing.Color.FromArgb(255, 255, 200);

                string account = ServiceAccountHelper.GetWindowsServiceAccount(_serviceName);
                // FormatAccountForDisplay receives the raw account name returned by
                // GetWindowsServiceAccount.
                textBoxServiceAccount.Text = ServiceAccountHelper.FormatAccountForDisplay(account);

                // Enable buttons based on state
                bool canStart = status == est.ServiceControllerStatus.Stopped;
                // Only a fully Stopped service can be started, and only a Running one can be
                // stopped or restarted. A pending state, such as StartPending, disables all three.
                bool canStop = status == est.ServiceControllerStatus.Running;
                bool canRestart = status == est.ServiceControllerStatus.Running;

                EnableServiceButtons(canStart, canStop, canRestart);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "Error refreshing Windows Service status");
                textBoxServiceStatus.Text = "Error";
                textBoxServiceAccount.Text = "Error";
            }
        }

        private void RefreshAppPoolStatus()
        {
            try
            {
                // A missing pool is handled like an uninstalled service: all three state buttons
                // go off and the account shows "N/A".
                if (!ServiceAccountHelper.AppPoolExists(_appPoolName))
                {
                    textBoxAppPoolStatus.Text = "Not Found";
                    textBoxAppPoolAccount.Text = "N/A";
                    EnableAppPoolButtons(false, false, false);
                    return;
                }

                string status = ServiceAccountHelper.GetAppPoolState(_appPoolName);
                // A null state shows "Unknown", is colored pale yellow and matches neither
                // "Started" nor "Stopped", so start, stop and recycle all stay disabled.
                textBoxAppPoolStatus.Text = status ?? "Unknown";
                textBoxAppPoolStatus.BackColor = status == "Started"
                    ? System.Drawing.Color.FromArgb(220, 255, 220)
                    : System.Drawing.Color.FromArgb(255, 255, 200);

                var (identityType, username) = ServiceAccountHelper.GetAppPoolIdentity(_appPoolName);
                // A username is shown only for a SpecificUser identity that has a non-empty name.
                // Any other case, including SpecificUser with an empty name, shows the formatted
                // identity type.
                if (identityType == "SpecificUser" && !string.IsNullOrEmpty(username))
                {
                    textBoxAppPoolAccount.Text = username;
                }
                else
                {
                    textBoxAppPoolAccount.Text = ServiceAccountHelper.FormatAccountForDisplay(identityType);
                }

                // Enable buttons based on state
                bool canStart = status == "Stopped";
                // The comparisons are exact and case-sensitive: a state string such as "Stopping"
                // enables none of the three buttons.
                bool canStop = status == "Started";
                bool canRecycle = status == "Started";

                EnableAppPoolButtons(canStart, canStop, canRecycle);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "Error refreshing App Pool status");
                textBoxAppPoolStatus.Text = "Error";
                textBoxAppPoolAccount.Text = "Error";
            }
        }

        /// <summary>
        /// The admin check runs on every call, so Change Account is enabled exactly when the
        /// process has administrator rights, whatever the service state.
        /// </summary>
        private void EnableServiceButtons(bool start, bool stop, bool restart)
        {
            buttonServiceStart.Enabled = start && IsRunningAsAdmin();
            buttonServiceStop.Enabled = stop && IsRunningAsAdmin();
            buttonServiceRestart.Enabled = restart && IsRunningAsAdmin();
            buttonServiceChangeAccount.Enabled = IsRunningAsAdmin();
        }

        private void EnableAppPoolButtons(bool start, bool stop, bool recycle)
        {
            buttonAppPoolStart.Enabled = start && IsRunningAsAdmin();
            buttonAppPoolStop.Enabled = stop && IsRunningAsAdmin();
            buttonAppPoolRecycle.Enabled = recycle && IsRunningAsAdmin();
            buttonAppPoolChangeAccount.Enabled = IsRunningAsAdmin();
        }

        /// <summary>
        /// Turns off all eight action buttons at once. Refresh and Close are not touched, so they
        /// stay usable during an operation.
        /// </summary>
        private void DisableAllActions()
        {
            buttonServiceStart.Enabled = false;
            buttonServiceStop.Enabled = false;
            buttonServiceRestart.Enabled = false;
            buttonServiceChangeAccount.Enabled = false;
            buttonAppPoolStart.Enabled = false;
            buttonAppPoolStop.Enabled = false;
            buttonAppPoolRecycle.Enabled = false;
            buttonAppPoolChangeAccount.Enabled = false;
        }

        #region Windows Service Actions

        private async void buttonServiceStart_Click(object sender, EventArgs e)
        {
            // The 60000 ms timeout is passed to the helper. The helper's bool result decides which
            // message PerformServiceActionAsync shows.
            await PerformServiceActionAsync("Starting", () =>
                valdetor.Installer.WindowsServiceHelper.StartService(_serviceName, 60000));
        }

        private async void buttonServiceStop_Click(object sender, EventArgs e)
        {
            await PerformServiceActionAsync("Stopping", () =>
                valdetor.Installer.WindowsServiceHelper.StopService(_serviceName, 60000));
        }

        private async void buttonServiceRestart_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show(this,
                "Restarting the service will disconnect any users currently logged in.\n\nAre you sure?",
                "Confirm Restart",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            // Any answer other than Yes, including closing the box, leaves the service untouched.
            if (result != DialogResult.Yes)
                return;

            await PerformServiceActionAsync("Restarting", () =>
                valdetor.Installer.WindowsServiceHelper.RestartService(_serviceName, 60000));
        }

        /// <summary>
        /// Runs the blocking call through Task.Run so the UI thread keeps pumping messages. The
        /// await resumes on the WinForms UI thread, so the message boxes and controls below are
        /// touched from that thread. A false result and a thrown exception both end in an error
        /// message, and both paths reach the final refresh.
        /// </summary>
        private async System.Threading.Tasks.Task PerformServiceActionAsync(string actionName, Func<bool> action)
        {
            DisableAllActions();
            // actionName is also lowercased into the messages. For example, "Stopping" yields
            // "Windows Service stopping completed."
            textBoxServiceStatus.Text = actionName + "...";

            try
            {
                bool success = await System.Threading.Tasks.Task.Run(action);

                if (success)
                {
                    MessageBox.Show(this, "Windows Service " + actionName.ToLower() + " completed.",
                        "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this, "Failed to complete operation. Check the logs for details.",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "Error " + actionName.ToLower() + " Windows Service");
                MessageBox.Show(this, "Error: " + ex.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Placed after the try/catch so it runs on success, failure and exception alike. It is
            // the only step that re-enables the buttons DisableAllActions turned off.
            RefreshAllStatus();
        }

        /// <summary>
        /// Unlike the start and stop handlers, this runs every step synchronously on the UI thread.
        /// The form does not respond until the stop, the sc.exe call and the start have all
        /// returned.
        /// </summary>
        private void buttonServiceChangeAccount_Click(object sender, EventArgs e)
        {
            string currentAccount = ServiceAccountHelper.GetWindowsServiceAccount(_serviceName);
            bool isCurrentSystem = ServiceAccountHelper.IsSystemAccount(currentAccount);

            using (var changeForm = new ChangeAccountForm(
                "Windows Service",
                currentAccount,
                isCurrentSystem
            ))
            {
                // Cancelling the dialog returns before any service change, and the using block
                // still disposes the dialog.
                if (changeForm.ShowDialog(this) != DialogResult.OK)
                    return;

                this.Cursor = Cursors.WaitCursor;
                try
                {
                    textBoxServiceStatus.Text = "Updating...";
                    // Lets the "Updating..." text paint before the blocking stop call holds the UI
                    // thread.
                    Application.DoEvents();

                    // Stop service
                    if (!valdetor.Installer.WindowsServiceHelper.StopService(_serviceName, 30000))
                    {
                        MessageBox.Show(this, "Could not stop the service. Please try again.",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // This return is inside the try, so the finally block still restores the
                        // cursor and refreshes the status.
                        return;
                    }

                    // Waits one second after the stop returns and before sc.exe is run.
                    System.Threading.Thread.Sleep(1000);

                    // Update account via sc.exe
                    string username = changeForm.UseLocalSystem ? "LocalSystem" : changeForm.Username;
                    // LocalSystem is passed as the username with a null password.
                    // UpdateWindowsServiceCredentials then adds no password argument at all.
                    string password = changeForm.UseLocalSystem ? null : changeForm.Password;

                    // The start runs only if sc.exe succeeded. A failed start after a successful
                    // account change gets its own message, because the new account is already
                    // stored.
                    if (UpdateWindowsServiceCredentials(_serviceName, username, password))
                    {
                        // Restart service
                        if (valdetor.Installer.WindowsServiceHelper.StartService(_serviceName, 30000))
                        {
                            MessageBox.Show(this, "Windows Service account updated successfully.",
                                "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(this, "Windows Service account was updated, but the service could not be started. Check the logs for details.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show(this, "Failed to update service account. Check the logs for details.",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    valdetor.SuperLogging.Log.Error(ex, "Error changing Windows Service account");
                    MessageBox.Show(this, "Error: " + ex.Message,
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                    RefreshAllStatus();
                }
            }
        }

        /// <summary>
        /// Updates Windows Service credentials using sc.exe
        /// </summary>
        private static bool UpdateWindowsServiceCredentials(string serviceName, string username, string password)
        {
            // Builds an sc.exe config command, runs it without a window, and reports success only
            // on exit code 0. Every exception is caught, logged and turned into false.
            try
            {
                // sc.exe expects "obj=" and its value as separate tokens. For example, user "svc"
                // with password "pw" gives: config solvoVex obj= svc password= pw, while
                // LocalSystem gives: config solvoVex obj= LocalSystem.
                var arguments = new List<string> { "config", serviceName, "obj=" };
                // The comparison ignores case, so "localsystem" also takes the no-password branch.
                if (username.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
                {
                    arguments.Add("LocalSystem");
                }
                else
                {
                    arguments.Add(username);
                    arguments.Add("password=");
                    // A null password becomes an empty "password=" value rather than a dropped
                    // argument.
                    arguments.Add(password ?? string.Empty);
                }

                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "sc.exe",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                foreach (string argument in arguments)
                {
                    // ArgumentList passes each token as its own argument and quotes it when
                    // needed, so usernames containing spaces stay one argument.
                    startInfo.ArgumentList.Add(argument);
                }

                using var process = System.Diagnostics.Process.Start(startInfo);
                // Both redirected streams are read to the end before waiting, so their text is
                // available for the failure log below.
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                // Any non-zero exit code counts as failure, and stderr and stdout are logged
                // together.
                if (process.ExitCode != 0)
                {
                    valdetor.SuperLogging.Log.Error("sc config failed: " + error + " " + output);
                    return false;
                }

                // Only the username is logged; the password does not appear in this message.
                valdetor.SuperLogging.Log.Information($"Updated service '{serviceName}' credentials to: {username}");
                return true;
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, $"Error updating service credentials for '{serviceName}'");
                return false;
            }
        }

        #endregion

        #region App Pool Actions

        private async void buttonAppPoolStart_Click(object sender, EventArgs e)
        {
            // App pool helpers take no timeout, unlike the service helpers.
            await PerformAppPoolActionAsync("Starting", () =>
                ServiceAccountHelper.StartAppPool(_appPoolName));
        }

        private async void buttonAppPoolStop_Click(object sender, EventArgs e)
        {
            await PerformAppPoolActionAsync("Stopping", () =>
                ServiceAccountHelper.StopAppPool(_appPoolName));
        }

        private async void buttonAppPoolRecycle_Click(object sender, EventArgs e)
        {
            await PerformAppPoolActionAsync("Recycling", () =>
                ServiceAccountHelper.RecycleAppPool(_appPoolName));
        }

        /// <summary>
        /// Follows the same pattern as PerformServiceActionAsync, except that it waits one extra
        /// second after the action returns. The message and the refresh therefore come at least one
        /// second after the helper finishes.
        /// </summary>
        private async System.Threading.Tasks.Task PerformAppPoolActionAsync(string actionName, Func<bool> action)
        {
            DisableAllActions();
            textBoxAppPoolStatus.Text = actionName + "...";

            try
            {
                bool success = await System.Threading.Tasks.Task.Run(action);
                await System.Threading.Tasks.Task.Delay(1000);

                if (success)
                {
                    MessageBox.Show(this, "Application Pool " + actionName.ToLower() + " completed.",
                        "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this, "Failed to complete operation. Check the logs for details.",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "Error " + actionName.ToLower() + " App Pool");
                MessageBox.Show(this, "Error: " + ex.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            RefreshAllStatus();
        }

        private void buttonAppPoolChangeAccount_Click(object sender, EventArgs e)
        {
            var (identityType, username) = ServiceAccountHelper.GetAppPoolIdentity(_appPoolName);
            // For SpecificUser the username is shown, or "Unknown" when it is null. Every other
            // identity type is shown as its type name.
            string currentAccount = identityType == "SpecificUser" ? username ?? "Unknown" : identityType;
            // Any identity type other than SpecificUser counts as a system account for the dialog.
            bool isCurrentSystem = identityType != "SpecificUser";

            using (var changeForm = new ChangeAccountForm(
                "IIS Application Pool",
                currentAccount,
                isCurrentSystem
            ))
            {
                if (changeForm.ShowDialog(this) != DialogResult.OK)
                    return;

                this.Cursor = Cursors.WaitCursor;
                try
                {
                    textBoxAppPoolStatus.Text = "Updating...";
                    Application.DoEvents();

                    // Choosing LocalSystem passes null for both username and password to
                    // UpdateAppPoolIdentity.
                    string newUsername = changeForm.UseLocalSystem ? null : changeForm.Username;
                    string newPassword = changeForm.UseLocalSystem ? null : changeForm.Password;

                    if (ServiceAccountHelper.UpdateAppPoolIdentity(_appPoolName, newUsername, newPassword))
                    {
                        // The pool is recycled after a successful identity change. The success
                        // message depends only on the identity update's result, because the
                        // recycle's return value is not read.
                        ServiceAccountHelper.RecycleAppPool(_appPoolName);
                        MessageBox.Show(this, "Application Pool account updated successfully.",
                            "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(this, "Failed to update app pool account. Check the logs for details.",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    valdetor.SuperLogging.Log.Error(ex, "Error changing App Pool account");
                    MessageBox.Show(this, "Error: " + ex.Message,
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                    // Runs on success, failure, exception and cancel-free early exit alike,
                    // restoring the cursor and re-reading both targets.
                    RefreshAllStatus();
                }
            }
        }

        #endregion

        /// <summary>
        /// Checks whether the current process token is in the built-in Administrators role. Under
        /// UAC, a process that is not elevated returns false even for an administrator user.
        /// </summary>
        private static bool IsRunningAsAdmin()
        {
            using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Re-reads both targets. Buttons follow the new state, and a non-administrator still
            // gets none enabled.
            RefreshAllStatus();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Stays null in this form because InitializeComponent never assigns it, so Dispose skips
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelAuthType;
        private System.Windows.Forms.GroupBox groupBoxService;
        private System.Windows.Forms.Label labelServiceStatus;
        private System.Windows.Forms.TextBox textBoxServiceStatus;
        private System.Windows.Forms.Label labelServiceAccount;
        private System.Windows.Forms.TextBox textBoxServiceAccount;
        private System.Windows.Forms.Button buttonServiceStart;
        private System.Windows.Forms.Button buttonServiceStop;
        private System.Windows.Forms.Button buttonServiceRestart;
        private System.Windows.Forms.Button buttonServiceChangeAccount;
        private System.Windows.Forms.GroupBox groupBoxAppPool;
        private System.Windows.Forms.Label labelAppPoolStatus;
        private System.Windows.Forms.TextBox textBoxAppPoolStatus;
        private System.Windows.Forms.Label labelAppPoolAccount;
        private System.Windows.Forms.TextBox textBoxAppPoolAccount;
        private System.Windows.Forms.Button buttonAppPoolStart;
        private System.Windows.Forms.Button buttonAppPoolStop;
        private System.Windows.Forms.Button buttonAppPoolRecycle;
        private System.Windows.Forms.Button buttonAppPoolChangeAccount;
        private System.Windows.Forms.Panel panelInstructions;
        private System.Windows.Forms.Label labelInstructionsHeader;
        private System.Windows.Forms.Label labelDirIISLabel;
        private System.Windows.Forms.Label labelDirIISValue;
        private System.Windows.Forms.Label labelDirServiceLabel;
        private System.Windows.Forms.Label labelDirServiceValue;
        private System.Windows.Forms.Label labelDirStorageLabel;
        private System.Windows.Forms.Label labelDirStorageValue;
        private System.Windows.Forms.Label labelInstructionsFooter;
        private System.Windows.Forms.Label labelAdminWarning;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button buttonClose;

        /// <summary>
        /// Disposes the components container only on an explicit dispose and only when it exists,
        /// then hands off to the base Form for the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control and wires each button's Click handler.
        /// panelInstructions and labelAdminWarning start hidden; the constructor decides whether to
        /// show them. Layout is suspended during setup and resumed at the end, so the controls are
        /// arranged once rather than after every property change.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelAuthType = new System.Windows.Forms.Label();
            this.groupBoxService = new System.Windows.Forms.GroupBox();
            this.labelServiceStatus = new System.Windows.Forms.Label();
            this.textBoxServiceStatus = new System.Windows.Forms.TextBox();
            this.labelServiceAccount = new System.Windows.Forms.Label();
            this.textBoxServiceAccount = new System.Windows.Forms.TextBox();
            this.buttonServiceStart = new System.Windows.Forms.Button();
            this.buttonServiceStop = new System.Windows.Forms.Button();
            this.buttonServiceRestart = new System.Windows.Forms.Button();
            this.buttonServiceChangeAccount = new System.Windows.Forms.Button();
            this.groupBoxAppPool = new System.Windows.Forms.GroupBox();
            this.labelAppPoolStatus = new System.Windows.Forms.Label();
            this.textBoxAppPoolStatus = new System.Windows.Forms.TextBox();
            this.labelAppPoolAccount = new System.Windows.Forms.Label();
            this.textBoxAppPoolAccount = new System.Windows.Forms.TextBox();
            this.buttonAppPoolStart = new System.Windows.Forms.Button();
            this.buttonAppPoolStop = new System.Windows.Forms.Button();
            this.buttonAppPoolRecycle = new System.Windows.Forms.Button();
            this.buttonAppPoolChangeAccount = new System.Windows.Forms.Button();
            this.panelInstructions = new System.Windows.Forms.Panel();
            this.labelInstructionsHeader = new System.Windows.Forms.Label();
            this.labelDirIISLabel = new System.Windows.Forms.Label();
            this.labelDirIISValue = new System.Windows.Forms.Label();
            this.labelDirServiceLabel = new System.Windows.Forms.Label();
            this.labelDirServiceValue = new System.Windows.Forms.Label();
            this.labelDirStorageLabel = new System.Windows.Forms.Label();
            this.labelDirStorageValue = new System.Windows.Forms.Label();
            this.labelInstructionsFooter = new System.Windows.Forms.Label();
            this.labelAdminWarning = new System.Windows.Forms.Label();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.groupBoxService.SuspendLayout();
            this.groupBoxAppPool.SuspendLayout();
            this.panelInstructions.SuspendLayout();
            this.SuspendLayout();
            //
            // labelAuthType
            //
            this.labelAuthType.AutoSize = true;
            this.labelAuthType.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
            this.labelAuthType.Location = new System.Drawing.Point(12, 15);
            this.labelAuthType.Name = "labelAuthType";
            this.labelAuthType.Size = new System.Drawing.Size(200, 20);
            this.labelAuthType.Text = "SQL Authentication";
            //
            // groupBoxService
            //
            this.groupBoxService.Controls.Add(this.labelServiceStatus);
            this.groupBoxService.Controls.Add(this.textBoxServiceStatus);
            this.groupBoxService.Controls.Add(this.labelServiceAccount);
            this.groupBoxService.Controls.Add(this.textBoxServiceAccount);
            this.groupBoxService.Controls.Add(this.buttonServiceStart);
            this.groupBoxService.Controls.Add(this.buttonServiceStop);
            this.groupBoxService.Controls.Add(this.buttonServiceRestart);
            this.groupBoxService.Controls.Add(this.buttonServiceChangeAccount);
            this.groupBoxService.Location = new System.Drawing.Point(12, 45);
            this.groupBoxService.Name = "groupBoxService";
            this.groupBoxService.Size = new System.Drawing.Size(560, 110);
            this.groupBoxService.TabIndex = 0;
            this.groupBoxService.TabStop = false;
            this.groupBoxService.Text = "Windows Service: solvoVex";
            //
            // labelServiceStatus
            //
            this.labelServiceStatus.AutoSize = true;
            this.labelServiceStatus.Location = new System.Drawing.Point(15, 28);
            this.labelServiceStatus.Text = "Status:";
            //
            // textBoxServiceStatus
            //
            this.textBoxServiceStatus.Location = new System.Drawing.Point(75, 25);
            this.textBoxServiceStatus.ReadOnly = true;
            this.textBoxServiceStatus.Size = new System.Drawing.Size(120, 23);
            this.textBoxServiceStatus.TabStop = false;
            //
            // labelServiceAccount
            //
            this.labelServiceAccount.AutoSize = true;
            this.labelServiceAccount.Location = new System.Drawing.Point(210, 28);
            this.labelServiceAccount.Text = "Account:";
            //
            // textBoxServiceAccount
            //
            this.textBoxServiceAccount.Location = new System.Drawing.Point(270, 25);
            this.textBoxServiceAccount.ReadOnly = true;
            this.textBoxServiceAccount.Size = new System.Drawing.Size(270, 23);
            this.textBoxServiceAccount.TabStop = false;
            //
            // buttonServiceStart
            //
            this.buttonServiceStart.Location = new System.Drawing.Point(15, 60);
            this.buttonServiceStart.Size = new System.Drawing.Size(75, 28);
            this.buttonServiceStart.Text = "Start";
            this.buttonServiceStart.Click += new System.EventHandler(this.buttonServiceStart_Click);
            //
            // buttonServiceStop
            //
            this.buttonServiceStop.Location = new System.Drawing.Point(95, 60);
            this.buttonServiceStop.Size = new System.Drawing.Size(75, 28);
            this.buttonServiceStop.Text = "Stop";
            this.buttonServiceStop.Click += new System.EventHandler(this.buttonServiceStop_Click);
            //
            // buttonServiceRestart
            //
            this.buttonServiceRestart.Location = new System.Drawing.Point(175, 60);
            this.buttonServiceRestart.Size = new System.Drawing.Size(75, 28);
            this.buttonServiceRestart.Text = "Restart";
            this.buttonServiceRestart.Click += new System.EventHandler(this.buttonServiceRestart_Click);
            //
            // buttonServiceChangeAccount
            //
            this.buttonServiceChangeAccount.Location = new System.Drawing.Point(380, 60);
            this.buttonServiceChangeAccount.Size = new System.Drawing.Size(160, 28);
            this.buttonServiceChangeAccount.Text = "Change Account...";
            this.buttonServiceChangeAccount.Click += new System.EventHandler(this.buttonServiceChangeAccount_Click);
            //
            // groupBoxAppPool
            //
            this.groupBoxAppPool.Controls.Add(this.labelAppPoolStatus);
            this.groupBoxAppPool.Controls.Add(this.textBoxAppPoolStatus);
            this.groupBoxAppPool.Controls.Add(this.labelAppPoolAccount);
            this.groupBoxAppPool.Controls.Add(this.textBoxAppPoolAccount);
            this.groupBoxAppPool.Controls.Add(this.buttonAppPoolStart);
            this.groupBoxAppPool.Controls.Add(this.buttonAppPoolStop);
            this.groupBoxAppPool.Controls.Add(this.buttonAppPoolRecycle);
            this.groupBoxAppPool.Controls.Add(this.buttonAppPoolChangeAccount);
            this.groupBoxAppPool.Location = new System.Drawing.Point(12, 165);
            this.groupBoxAppPool.Name = "groupBoxAppPool";
            this.groupBoxAppPool.Size = new System.Drawing.Size(560, 110);
            this.groupBoxAppPool.TabIndex = 1;
            this.groupBoxAppPool.TabStop = false;
            this.groupBoxAppPool.Text = "IIS Application Pool: cyraNexAppPool";
            //
            // labelAppPoolStatus
            //
            this.labelAppPoolStatus.AutoSize = true;
            this.labelAppPoolStatus.Location = new System.Drawing.Point(15, 28);
            this.labelAppPoolStatus.Text = "Status:";
            //
            // textBoxAppPoolStatus
            //
            this.textBoxAppPoolStatus.Location = new System.Drawing.Point(75, 25);
            this.textBoxAppPoolStatus.ReadOnly = true;
            this.textBoxAppPoolStatus.Size = new System.Drawing.Size(120, 23);
            this.textBoxAppPoolStatus.TabStop = false;
            //
            // labelAppPoolAccount
            //
            this.labelAppPoolAccount.AutoSize = true;
            this.labelAppPoolAccount.Location = new System.Drawing.Point(210, 28);
            this.labelAppPoolAccount.Text = "Account:";
            //
            // textBoxAppPoolAccount
            //
            this.textBoxAppPoolAccount.Location = new System.Drawing.Point(270, 25);
            this.textBoxAppPoolAccount.ReadOnly = true;
            this.textBoxAppPoolAccount.Size = new System.Drawing.Size(270, 23);
            this.textBoxAppPoolAccount.TabStop = false;
            //
            // buttonAppPoolStart
            //
            this.buttonAppPoolStart.Location = new System.Drawing.Point(15, 60);
            this.buttonAppPoolStart.Size = new System.Drawing.Size(75, 28);
            this.buttonAppPoolStart.Text = "Start";
            this.buttonAppPoolStart.Click += new System.EventHandler(this.buttonAppPoolStart_Click);
            //
            // buttonAppPoolStop
            //
            this.buttonAppPoolStop.Location = new System.Drawing.Point(95, 60);
            this.buttonAppPoolStop.Size = new System.Drawing.Size(75, 28);
            this.buttonAppPoolStop.Text = "Stop";
            this.buttonAppPoolStop.Click += new System.EventHandler(this.buttonAppPoolStop_Click);
            //
            // buttonAppPoolRecycle
            //
            this.buttonAppPoolRecycle.Location = new System.Drawing.Point(175, 60);
            this.buttonAppPoolRecycle.Size = new System.Drawing.Size(75, 28);
            this.buttonAppPoolRecycle.Text = "Recycle";
            this.buttonAppPoolRecycle.Click += new System.EventHandler(this.buttonAppPoolRecycle_Click);
            //
            // buttonAppPoolChangeAccount
            //
            this.buttonAppPoolChangeAccount.Location = new System.Drawing.Point(380, 60);
            this.buttonAppPoolChangeAccount.Size = new System.Drawing.Size(160, 28);
            this.buttonAppPoolChangeAccount.Text = "Change Account...";
            this.buttonAppPoolChangeAccount.Click += new System.EventHandler(this.buttonAppPoolChangeAccount_Click);
            //
            // panelInstructions
            //
            this.panelInstructions.BackColor = System.Drawing.Color.FromArgb(232, 245, 253);
            this.panelInstructions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelInstructions.Controls.Add(this.labelInstructionsHeader);
            this.panelInstructions.Controls.Add(this.labelDirIISLabel);
            this.panelInstructions.Controls.Add(this.labelDirIISValue);
            this.panelInstructions.Controls.Add(this.labelDirServiceLabel);
            this.panelInstructions.Controls.Add(this.labelDirServiceValue);
            this.panelInstructions.Controls.Add(this.labelDirStorageLabel);
            this.panelInstructions.Controls.Add(this.labelDirStorageValue);
            this.panelInstructions.Controls.Add(this.labelInstructionsFooter);
            this.panelInstructions.Location = new System.Drawing.Point(12, 285);
            this.panelInstructions.Name = "panelInstructions";
            this.panelInstructions.Size = new System.Drawing.Size(560, 145);
            this.panelInstructions.Visible = false;
            //
            // labelInstructionsHeader
            //
            this.labelInstructionsHeader.AutoSize = true;
            this.labelInstructionsHeader.Location = new System.Drawing.Point(10, 8);
            this.labelInstructionsHeader.Name = "labelInstructionsHeader";
            this.labelInstructionsHeader.Size = new System.Drawing.Size(500, 15);
            this.labelInstructionsHeader.Text = "The service account must have SQL Server access and read/write access to:";
            //
            // labelDirIISLabel
            //
            this.labelDirIISLabel.AutoSize = true;
            this.labelDirIISLabel.Location = new System.Drawing.Point(20, 32);
            this.labelDirIISLabel.Name = "labelDirIISLabel";
            this.labelDirIISLabel.Size = new System.Drawing.Size(70, 15);
            this.labelDirIISLabel.Text = "IIS Website:";
            //
            // labelDirIISValue
            //
            this.labelDirIISValue.AutoSize = true;
            this.labelDirIISValue.Location = new System.Drawing.Point(95, 32);
            this.labelDirIISValue.Name = "labelDirIISValue";
            this.labelDirIISValue.Size = new System.Drawing.Size(400, 15);
            this.labelDirIISValue.ForeColor = System.Drawing.Color.DarkBlue;
            this.labelDirIISValue.Text = "";
            //
            // labelDirServiceLabel
            //
            this.labelDirServiceLabel.AutoSize = true;
            this.labelDirServiceLabel.Location = new System.Drawing.Point(20, 52);
            this.labelDirServiceLabel.Name = "labelDirServiceLabel";
            this.labelDirServiceLabel.Size = new System.Drawing.Size(70, 15);
            this.labelDirServiceLabel.Text = "Service:";
            //
            // labelDirServiceValue
            //
            this.labelDirServiceValue.AutoSize = true;
            this.labelDirServiceValue.Location = new System.Drawing.Point(95, 52);
            this.labelDirServiceValue.Name = "labelDirServiceValue";
            this.labelDirServiceValue.Size = new System.Drawing.Size(400, 15);
            this.labelDirServiceValue.ForeColor = System.Drawing.Color.DarkBlue;
            this.labelDirServiceValue.Text = "";
            //
            // labelDirStorageLabel
            //
            this.labelDirStorageLabel.AutoSize = true;
            this.labelDirStorageLabel.Location = new System.Drawing.Point(20, 72);
            this.labelDirStorageLabel.Name = "labelDirStorageLabel";
            this.labelDirStorageLabel.Size = new System.Drawing.Size(70, 15);
            this.labelDirStorageLabel.Text = "Storage:";
            //
            // labelDirStorageValue
            //
            this.labelDirStorageValue.AutoSize = true;
            this.labelDirStorageValue.Location = new System.Drawing.Point(95, 72);
            this.labelDirStorageValue.Name = "labelDirStorageValue";
            this.labelDirStorageValue.Size = new System.Drawing.Size(400, 15);
            this.labelDirStorageValue.ForeColor = System.Drawing.Color.DarkBlue;
            this.labelDirStorageValue.Text = "";
            //
            // labelInstructionsFooter
            //
            this.labelInstructionsFooter.Location = new System.Drawing.Point(10, 100);
            this.labelInstructionsFooter.Name = "labelInstructionsFooter";
            this.labelInstructionsFooter.Size = new System.Drawing.Size(540, 38);
            this.labelInstructionsFooter.Text = "Use a domain service account or local account with SQL login. Recommended: use an account with a stable password, or establish a procedure for updating credentials when passwords change.";
            //
            // labelAdminWarning
            //
            this.labelAdminWarning.AutoSize = true;
            this.labelAdminWarning.ForeColor = System.Drawing.Color.Red;
            this.labelAdminWarning.Location = new System.Drawing.Point(12, 440);
            this.labelAdminWarning.Name = "labelAdminWarning";
            this.labelAdminWarning.Text = "Administrator rights required to change service settings. Run as Administrator.";
            this.labelAdminWarning.Visible = false;
            //
            // buttonRefresh
            //
            this.buttonRefresh.Location = new System.Drawing.Point(400, 465);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(80, 30);
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            //
            // buttonClose
            //
            this.buttonClose.Location = new System.Drawing.Point(490, 465);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(80, 30);
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            //
            // ServiceSettingsForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 507);
            this.Controls.Add(this.labelAuthType);
            this.Controls.Add(this.groupBoxService);
            this.Controls.Add(this.groupBoxAppPool);
            this.Controls.Add(this.panelInstructions);
            this.Controls.Add(this.labelAdminWarning);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Service Settings";
            this.groupBoxService.ResumeLayout(false);
            this.groupBoxService.PerformLayout();
            this.groupBoxAppPool.ResumeLayout(false);
            this.groupBoxAppPool.PerformLayout();
            this.panelInstructions.ResumeLayout(false);
            this.panelInstructions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
