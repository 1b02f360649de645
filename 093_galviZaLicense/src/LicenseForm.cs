using valdetor.Engine.Licensing;
using System;
using System.Windows.Forms;
using Serilog;

namespace galviZa.License
{
    /// <summary>
    /// The licence window of the desktop (the window menu's License item): shows whether a valid licence
    /// is held, activates one online from its key, and opens the offline activation.
    /// </summary>
    public class LicenseForm : Form
    {
        private Label labelStatus;
        private Label labelLicenseKey;
        private TextBox textBoxLicenseKey;
        private Button buttonActivate;
        private Button buttonOffline;
        private Button buttonClose;

        public LicenseForm(string title)
        {
            InitializeComponent();
            Text = title;
        }

        private void InitializeComponent()
        {
            labelStatus = new Label { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 45), Name = "labelStatus" };
            labelLicenseKey = new Label { Location = new System.Drawing.Point(12, 70), AutoSize = true, Text = "License Key:" };
            textBoxLicenseKey = new TextBox { Location = new System.Drawing.Point(100, 67), Size = new System.Drawing.Size(372, 23), Name = "textBoxLicenseKey" };
            buttonActivate = new Button { Location = new System.Drawing.Point(100, 100), Size = new System.Drawing.Size(120, 28), Text = "Activate", Name = "buttonActivate" };
            buttonOffline = new Button { Location = new System.Drawing.Point(230, 100), Size = new System.Drawing.Size(160, 28), Text = "Offline Activation...", Name = "buttonOffline" };
            buttonClose = new Button { Location = new System.Drawing.Point(397, 140), Size = new System.Drawing.Size(75, 28), Text = "Close", DialogResult = DialogResult.Cancel };
            buttonActivate.Click += buttonActivate_Click;
            buttonOffline.Click += buttonOffline_Click;
            Controls.AddRange(new Control[] { labelStatus, labelLicenseKey, textBoxLicenseKey, buttonActivate, buttonOffline, buttonClose });
            AcceptButton = buttonActivate;
            CancelButton = buttonClose;
            ClientSize = new System.Drawing.Size(484, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Load += LicenseForm_Load;
        }

        private void LicenseForm_Load(object sender, EventArgs e)
        {
            try
            {
                LicenseHelper.InitializeStudioDesktop();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "License manager could not be initialized");
                labelStatus.Text = $"The license manager could not be started: {ex.Message}";
                buttonActivate.Enabled = false;
                buttonOffline.Enabled = false;
                return;
            }

            ShowLicenseStatus();
        }

        private void ShowLicenseStatus()
        {
            var result = LicenseHelper.IsLicenseValid();
            if (result.Success)
            {
                var expires = LicenseHelper.GetLicenseExpires();
                labelStatus.Text = $"Licensed: {result.LicenseKey} ({result.LicenseType})" + (expires.HasValue ? $", valid until {expires.Value:d}" : string.Empty);
            }
            else
            {
                labelStatus.Text = $"Not licensed: {result.Message}";
            }
            Log.Information("License status: {Status}", labelStatus.Text);
        }

        private void buttonActivate_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(textBoxLicenseKey.Text))
            {
                MessageBox.Show(this, "Please enter your license key.", "License Key Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxLicenseKey.Focus();
                return;
            }

            try
            {
                Cursor = Cursors.WaitCursor;
                var license = LicenseHelper.ActivateLicenseFromKey(textBoxLicenseKey.Text.Trim());
                if (license != null && license.IsValid())
                {
                    MessageBox.Show(this, $"License activated successfully!\n\nLicense Key: {license.Key()}", "Activation Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this, "License activation failed. The license may be invalid or expired.", "Activation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "License activation failed");
                MessageBox.Show(this, $"Error activating license:\n{ex.Message}", "Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            ShowLicenseStatus();
        }

        private void buttonOffline_Click(object sender, EventArgs e)
        {
            using (var offline = new OfflineLicenseForm())
            {
                if (offline.ShowDialog(this) == DialogResult.OK)
                {
                    ShowLicenseStatus();
                }
            }
        }
    }
}
