/*
 * Builds a plain-text report of the installation state while the form is being constructed and
 * shows it in the read-only text box, with one button to copy the report and one to close the
 * form. The report combines the result of InstallationDetector, existence checks for three
 * executables under the install path, recursive directory sizes, the values returned by
 * RegistryHelper, and one user-scope environment variable. All of this work runs synchronously on
 * the UI thread before the form is first shown, so a large install tree delays its appearance.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using torvoVan.Helpers;

namespace torvoVan.Forms
{
    /// <summary>
    /// Form for displaying installation information
    /// </summary>
    public partial class InfoForm : Form
    {
        public InfoForm()
        {
            // InitializeComponent must run first, because LoadInfo writes to txtInfo, which stays
            // null until the designer code creates it.
            InitializeComponent();
            LoadInfo();
        }

        /// <summary>
        /// Load and display installation information
        /// </summary>
        private void LoadInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine("cyraNex Desktop - Installation Information");
            sb.AppendLine(new string('=', 50));
            sb.AppendLine();

            var detector = new InstallationDetector();
            var installInfo = detector.DetectInstallation();

            // A null result and an invalid result are treated the same way: the components and
            // sizes sections are skipped. The prerequisites, registry and environment sections
            // below are written in both cases, so stale registry values still appear when nothing
            // is installed.
            if (installInfo == null || !installInfo.IsValid)
            {
                sb.AppendLine("STATUS: NOT INSTALLED");
                sb.AppendLine();
                sb.AppendLine("cyraNex Desktop is not currently installed.");
            }
            else
            {
                sb.AppendLine("STATUS: INSTALLED");
                sb.AppendLine();
                sb.AppendLine($"Installation Path: {installInfo.InstallPath}");
                // The detector may supply no version, and in that case the report shows "Unknown".
                sb.AppendLine($"Installed Version: {installInfo.Version ?? "Unknown"}");
                sb.AppendLine();

                // Check for key components
                sb.AppendLine("Components:");
                sb.AppendLine("-----------");

                // These checks only test whether a file exists at a fixed relative path, so a file
                // that is present but damaged still reports OK.
                var desktopExePath = Path.Combine(installInfo.InstallPath, "galviZa.exe");
                var websitePath = Path.Combine(installInfo.InstallPath, "Website", "valdetor.Studio.Website.exe");
                var configPath = Path.Combine(installInfo.InstallPath, "daltaRex", "daltaRex.exe");

                sb.AppendLine($"  Desktop App: {(File.Exists(desktopExePath) ? "OK" : "MISSING")}");
                sb.AppendLine($"  Website Server: {(File.Exists(websitePath) ? "OK" : "MISSING")}");
                sb.AppendLine($"  Configuration: {(File.Exists(configPath) ? "OK" : "MISSING")}");
                sb.AppendLine();

                // Calculate directory sizes
                sb.AppendLine("Directory Sizes:");
                sb.AppendLine("----------------");
                // The total walks the whole install tree, including the Website folder, so the
                // Website bytes are counted in both lines.
                sb.AppendLine($"  Total: {GetDirectorySize(installInfo.InstallPath)}");
                sb.AppendLine($"  Website: {GetDirectorySize(Path.Combine(installInfo.InstallPath, "Website"))}");
                sb.AppendLine();
            }

            sb.AppendLine("Prerequisites:");
            sb.AppendLine("--------------");
            sb.AppendLine("  None required for Desktop edition.");
            sb.AppendLine();

            // Registry info
            sb.AppendLine("Registry:");
            sb.AppendLine("---------");
            // These values are read separately from the detector result above, so the two sections
            // can disagree.
            var regPath = RegistryHelper.GetInstallPath();
            var regVersion = RegistryHelper.GetInstalledVersion();
            sb.AppendLine($"  Install Path: {regPath ?? "Not set"}");
            sb.AppendLine($"  Version: {regVersion ?? "Not set"}");
            sb.AppendLine();

            // Environment variables
            sb.AppendLine("Environment:");
            sb.AppendLine("------------");
            // Only the user scope is read, so a value set only for the process or the machine
            // reports "Not set".
            var vaultName = Environment.GetEnvironmentVariable("VALDETOR_VAULT_NAME", EnvironmentVariableTarget.User);
            sb.AppendLine($"  VALDETOR_VAULT_NAME: {vaultName ?? "Not set"}");

            txtInfo.Text = sb.ToString();
        }

        /// <summary>
        /// Calculate total size of a directory
        /// </summary>
        private string GetDirectorySize(string path)
        {
            // A missing folder reports "N/A" rather than "0 bytes".
            if (!Directory.Exists(path))
                return "N/A";

            try
            {
                var dirInfo = new DirectoryInfo(path);
                // Every file in every subfolder is summed. A single access error during
                // enumeration, such as a denied folder, abandons the whole sum and falls through
                // to the catch.
                long size = dirInfo.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);

                // Format size
                if (size >= 1024L * 1024 * 1024)
                    return $"{size / (1024.0 * 1024 * 1024):F2} GB";
                // The thresholds use powers of 1024. For example, 1,572,864 bytes is below the GB
                // limit but reaches the MB limit, giving 1572864 / 1048576 = "1.50 MB". Values
                // below 1024 are shown as a raw count with no decimals.
                if (size >= 1024L * 1024)
                    return $"{size / (1024.0 * 1024):F2} MB";
                if (size >= 1024L)
                    return $"{size / 1024.0:F2} KB";
                return $"{size} bytes";
            }
            catch
            {
                // Any failure is reported as text rather than thrown, so one unreadable folder
                // never stops the form from loading.
                return "Unable to calculate";
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnCopyToClipboard_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText rejects an empty string. The text here is never empty because
            // LoadInfo always writes the header. If SetText throws, the confirmation message is
            // not shown.
            Clipboard.SetText(txtInfo.Text);
            MessageBox.Show("Information copied to clipboard.", "Copied", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
