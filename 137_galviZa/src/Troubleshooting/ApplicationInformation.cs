using galviZa.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace galviZa.Troubleshooting
{
	/// <summary>
	/// Application information dialog for troubleshooting and support
	/// Displays application information including version, vault, paths, and database
	/// Provides button to copy all information to clipboard for support emails
	/// </summary>
	public partial class ApplicationInformation : Form
	{
		/// <summary>
		/// Gets or sets the name of the current valdetor vault
		/// </summary>
		public string ValdetorVaultName { get; set; }

		/// <summary>
		/// Stored log file paths for folder navigation
		/// </summary>
		private string _desktopLogPath = string.Empty;
		/// <summary>
		/// Both paths are kept so the Open Folder buttons and the report use the values read at
		/// load.
		/// </summary>
		private string _webLogPath = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationInformation"/> class
		/// </summary>
		/// <param name="valdetorVaultName">Name of the current valdetor vault</param>
		public ApplicationInformation(string valdetorVaultName)
		{
			InitializeComponent();
			ValdetorVaultName = valdetorVaultName;
		}

		/// <summary>
		/// Handles form load event - populates all fields when dialog opens
		/// </summary>
		private void ApplicationInformation_Load(object sender, EventArgs e)
		{
			// This runs on Load rather than in the constructor, so a vault name assigned through
			// the property before the dialog is shown is still used.
			LoadApplicationInfo();
			LoadLogInfo();
		}

		/// <summary>
		/// Loads and displays application information
		/// </summary>
		private void LoadApplicationInfo()
		{
			// Application Version
			labelVersionValue.Text = GetFileVersion() ?? "Unknown";

			// Vault Name with "(Not configured)" fallback
			if (string.IsNullOrWhiteSpace(ValdetorVaultName))
			{
				labelVaultValue.Text = "(Not configured)";
				labelVaultValue.ForeColor = System.Drawing.Color.Red;
			}
			else
			{
				labelVaultValue.Text = ValdetorVaultName;
			}

			// Application Path - just show the path, not with "Application Path:" prefix
			textBoxAppPath.Text = Application.ExecutablePath;

			// Database Connection
			try
			{
				// The vault name goes to the helper before the connection lookup, and it stays
				// assigned there after this dialog closes.
				SqliteHelper.ValdetorVaultName = ValdetorVaultName;
				var connection = SqliteHelper.TryToGetDatabaseConnection();
				if (connection != null)
				{
					// Extract the actual database file path from the connection string
					var dbPath = SqliteHelper.GetDatabaseFilePath(connection);
					// When no file path can be taken from the connection string, the raw
					// connection string is shown and copied into the report.
					textBoxDatabase.Text = dbPath ?? connection;
				}
				else
				{
					textBoxDatabase.Text = "(Not configured)";
				}
			}
			catch (Exception ex)
			{
				textBoxDatabase.Text = $"Error: {ex.Message}";
				textBoxDatabase.ForeColor = System.Drawing.Color.Red;
			}

			// Local Storage Directory
			try
			{
				var localStoragePath = valdetor.SecretsVault.ValdetorSecrets.Instance.GetSecretValue("LocalStorageDirectory");
				textBoxStorage.Text = localStoragePath ?? "(Not configured)";
			}
			catch (Exception ex)
			{
				textBoxStorage.Text = $"Error: {ex.Message}";
				textBoxStorage.ForeColor = System.Drawing.Color.Red;
			}
		}

		/// <summary>
		/// Loads and displays log file locations
		/// </summary>
		private void LoadLogInfo()
		{
			// Desktop Logs
			_desktopLogPath = LogLocationHelper.GetDesktopLogDirectory();
			textBoxDesktopLogPath.Text = _desktopLogPath;
			labelDesktopLogStatus.Text = LogLocationHelper.GetDirectoryStatus(_desktopLogPath);
			// The button reflects whether the folder existed at load time. The click handler still
			// gets a false result if the folder has gone since then.
			buttonOpenDesktopLogs.Enabled = Directory.Exists(_desktopLogPath);

			// Web Server Logs
			_webLogPath = LogLocationHelper.GetWebServerLogDirectory();
			textBoxWebLogPath.Text = _webLogPath;
			labelWebLogStatus.Text = LogLocationHelper.GetDirectoryStatus(_webLogPath);
			buttonOpenWebLogs.Enabled = Directory.Exists(_webLogPath);
		}

		/// <summary>
		/// Gets the file version of the executable
		/// </summary>
		private string GetFileVersion()
		{
			try
			{
				var versionInfo = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
				return versionInfo?.FileVersion;
			}
			catch (Exception ex)
			{
				// Failures return the error text instead of null, so the "Unknown" fallback only
				// covers an executable whose FileVersion is null, and the error text is shown and
				// reported as the version.
				return $"Error: {ex.Message}";
			}
		}

		/// <summary>
		/// Handles Open Folder button click for desktop logs
		/// </summary>
		private void buttonOpenDesktopLogs_Click(object sender, EventArgs e)
		{
			if (!LogLocationHelper.OpenFolderInExplorer(_desktopLogPath))
			{
				MessageBox.Show(this, $"Cannot open folder. Directory does not exist:\n\n{_desktopLogPath}", "Folder Not Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Handles Open Folder button click for web server logs
		/// </summary>
		private void buttonOpenWebLogs_Click(object sender, EventArgs e)
		{
			if (!LogLocationHelper.OpenFolderInExplorer(_webLogPath))
			{
				MessageBox.Show(this, $"Cannot open folder. Directory does not exist:\n\n{_webLogPath}", "Folder Not Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Handles Report Information button click - copies all info to clipboard
		/// </summary>
		private void buttonCopyInfo_Click(object sender, EventArgs e)
		{
			var info = new StringBuilder();
			info.AppendLine("=== galviZa Information ===");
			info.AppendLine();
			// The report reads back the displayed texts, so fallbacks such as "(Not configured)"
			// and "Error: ..." messages go into it exactly as shown.
			info.AppendLine($"Version: {labelVersionValue.Text}");
			info.AppendLine($"Vault Name: {labelVaultValue.Text}");
			info.AppendLine($"Application Path: {textBoxAppPath.Text}");
			info.AppendLine($"Database: {textBoxDatabase.Text}");
			info.AppendLine($"Storage: {textBoxStorage.Text}");
			info.AppendLine();
			info.AppendLine("=== Log File Locations ===");
			info.AppendLine();
			info.AppendLine($"Desktop Logs: {_desktopLogPath}");
			info.AppendLine($"  Status: {labelDesktopLogStatus.Text}");
			info.AppendLine();
			info.AppendLine($"Web Server Logs: {_webLogPath}");
			info.AppendLine($"  Status: {labelWebLogStatus.Text}");
			info.AppendLine();
			// This is local time with no offset.
			info.AppendLine($"Report generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");

			Clipboard.SetText(info.ToString());

			// Show success message
			MessageBox.Show(
				this,
				$"The information about your galviZa installation has been copied to your clipboard.{Environment.NewLine}{Environment.NewLine}Please paste this information into an email and send it to support@vendor.example",
				"Information Copied",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);
		}

		/// <summary>
		/// Handles Close button click
		/// </summary>
		private void buttonClose_Click(object sender, EventArgs e)
		{
			// Closing through the title-bar button instead leaves DialogResult as Cancel when the
			// form is shown modally.
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
