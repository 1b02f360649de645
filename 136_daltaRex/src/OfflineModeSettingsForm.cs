/*
 * Shows and changes the stored offline-mode flag. On load it makes sure the database connection
 * string is set from the secrets store, reads the "Enterprise:OfflineMode" secret into
 * _currentOfflineMode, and reflects that value in the combo box and the colored status label. Save
 * compares the combo choice with that cached value, asks for confirmation, writes the secret, and,
 * only when enabling, writes several server settings. _currentOfflineMode is the shared state:
 * load sets it, Save compares against it, and a successful save updates it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using valdetor.DatabaseRepository.Implementation;
using valdetor.SecretsVault;
using valdetor.Studio.Helpers;
using valdetor.SuperLogging;

namespace daltaRex {
    public partial class OfflineModeSettingsForm : Form {
        /// <summary>
        /// Last value read from or written to the secret store, not the combo's current choice;
        /// Save's "no changes" check depends on it matching what is stored.
        /// </summary>
        private bool _currentOfflineMode = false;

        public OfflineModeSettingsForm() {
            InitializeComponent();
        }

        private void OfflineModeSettingsForm_Load(object sender, EventArgs e) {
            // Initialize database connection for SQL-backed logging and settings
            if (string.IsNullOrEmpty(ValdetorDatabase.StaticConnectionString)) {
                // An existing connection string is left as it is; this runs before any settings
                // read or write so later calls have one.
                ValdetorDatabase.StaticConnectionString = ValdetorSecrets.Instance.SqlConnectionString;
            }

            LoadCurrentSetting();
            // Index 0 is "Enabled" and 1 is "Disabled", following the designer's item order; a
            // stored "true" selects 0.
            comboBoxOfflineMode.SelectedIndex = _currentOfflineMode ? 0 : 1;
            UpdateStatusLabel();
        }

        private void LoadCurrentSetting() {
            try {
                string value = ValdetorSecrets.Instance.GetSecretValue("Enterprise:OfflineMode");
                // Only the exact lowercase string "true" counts as enabled, so "True", "1" or any
                // other value reads as disabled.
                _currentOfflineMode = value == "true";
            } catch (Exception ex) {
                // Any read failure falls back to disabled so the form still opens.
                Log.Warning("Error loading offline mode setting: " + ex.Message);
                _currentOfflineMode = false;
            }
        }

        private void UpdateStatusLabel() {
            labelCurrentStatus.Text = _currentOfflineMode ? "Enabled" : "Disabled";
            labelCurrentStatus.ForeColor = _currentOfflineMode
                ? Color.DarkOrange
                : Color.Green;
        }

        private void buttonSave_Click(object sender, EventArgs e) {
            // The combo is a DropDownList set in Load, so SelectedIndex here is 0 or 1.
            bool newOfflineMode = comboBoxOfflineMode.SelectedIndex == 0; // 0 = Enabled

            // Returning early here writes nothing and leaves the form open with no dialog result
            // set.
            if (newOfflineMode == _currentOfflineMode) {
                MessageBox.Show("No changes to save.", "No Changes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string action = newOfflineMode ? "enable" : "disable";
            string message;

            if (newOfflineMode) {
                message = "Are you sure you want to ENABLE Offline Mode?\n\n" +
                          "This will disable:\n" +
                          "- Automatic template synchronization\n" +
                          "- Software update checks\n" +
                          "- Cloud-based AI/Copilot services\n\n" +
                          "Only enable this if you have regulatory requirements\n" +
                          "to operate without internet connectivity.";
            } else {
                message = "Are you sure you want to DISABLE Offline Mode?\n\n" +
                          "This will re-enable:\n" +
                          "- Automatic template synchronization\n" +
                          "- Software update checks\n" +
                          "- Cloud-based AI/Copilot services\n\n" +
                          "The system will require internet connectivity.";
            }

            // Button2 makes "No" the default, so pressing Enter does not confirm the change.
            var result = MessageBox.Show(message, "Confirm " + action.ToUpper() + " Offline Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

            if (result != DialogResult.Yes) {
                return;
            }

            // Save setting to database
            try {
                // The cached value and label are updated only after this call returns. If it
                // throws, the catch leaves them unchanged and keeps the form open. A failure
                // inside the server defaults happens after the secret has already been written.
                SaveOfflineModeSetting(newOfflineMode);

                var restartMessage = "Offline Mode has been " + (newOfflineMode ? "ENABLED" : "DISABLED") + ".\n\n" +
                                     "Please restart the valdetor Studio service for this change to take effect.\n\n" +
                                     "You can use the 'Restart Service' button on the main configuration screen.";

                MessageBox.Show(restartMessage, "Setting Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);

                _currentOfflineMode = newOfflineMode;
                UpdateStatusLabel();

                // Lets a caller using ShowDialog tell a stored change apart from Cancel or closing
                // the window.
                DialogResult = DialogResult.OK;
                Close();
            } catch (Exception ex) {
                Log.Error(ex, "Error saving offline mode setting");
                MessageBox.Show("Error saving setting: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SaveOfflineModeSetting(bool isOffline) {
            // Save Offline Mode setting
            string secretName = "Enterprise:OfflineMode";
            string secretValue = isOffline ? "true" : "false";

            // Check if secret exists, if so update, otherwise add
            var existingSecret = ValdetorSecrets.Instance.GetSecret(secretName);
            // The lookup decides between update and add, so the secret name is stored only once.
            if (existingSecret != null) {
                ValdetorSecrets.Instance.UpdateSecret(secretName, secretValue);
            } else {
                ValdetorSecrets.Instance.AddSecret(secretName, secretValue);
            }

            // When enabling offline mode, also disable services that require internet access
            if (isOffline) {
                // Disabling writes only the secret; server settings written by an earlier enable
                // stay as they are.
                ApplyOfflineModeServerDefaults();
            }
        }

        /// <summary>
        /// Apply server-level defaults when offline mode is enabled.
        /// Disables Copilot, Telemetry, Email (if not configured), and MFA.
        /// </summary>
        private void ApplyOfflineModeServerDefaults() {
            // Each setting is written in turn with no rollback. An exception from any write stops
            // the rest and reaches the catch in buttonSave_Click.
            Log.Information("Applying offline mode server defaults...");

            // Disable Copilot by default for offline mode
            ServerSettingsTableHelper.SaveServerSettingBool(
                "ServerCopilotDisabled",
                true,
                "Offline",
                "Server Copilot disabled for offline mode");
            Log.Information("Server Copilot default set to: Disabled");

            // Disable Telemetry for offline mode
            ServerSettingsTableHelper.SaveServerSettingBool(
                "TelemetryEnabled",
                false,
                "Offline",
                "Telemetry disabled for offline mode");
            Log.Information("Server Telemetry default set to: Disabled");

            // Disable Email if not configured
            var smtpSecret = ValdetorSecrets.Instance.GetSecret("SMTPServerSettings");
            // Email is turned off only when the SMTP secret is missing or its value is blank; a
            // configured SMTP setup is left as it is.
            if (smtpSecret == null || string.IsNullOrWhiteSpace(smtpSecret.SecretValue)) {
                ServerSettingsTableHelper.SaveServerSettingBool(
                    "ServerEmailDisabled",
                    true,
                    "Offline",
                    "Server Email disabled for offline mode");
                Log.Information("Server Email default set to: Disabled (no SMTP configured)");
            } else {
                Log.Information("Server Email default unchanged (SMTP is configured)");
            }

            // Disable MFA by default for offline mode
            ServerSettingsTableHelper.SaveServerSettingBool(
                "EnableMfaByDefault",
                false,
                "Security",
                "MFA disabled by default for offline mode");
            Log.Information("Server MFA by default set to: Disabled");
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            // Closes with Cancel and writes nothing.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
