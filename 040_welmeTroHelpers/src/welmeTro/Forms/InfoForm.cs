/*
 * Builds a plain-text report on the setup, the existing agent install and the machine, and shows
 * it in a read-only monospaced box. The static Describe gathers everything from detection,
 * registry, Chrome and process helpers, so it can also be used without the form. The constructor
 * fills the box once, so the report reflects the state at that moment and is not refreshed. Copy
 * puts the same text on the clipboard, and Close closes the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using welmeTro.Helpers;
using Microsoft.Win32;
using valdetor.SuperLogging;

namespace welmeTro.Forms
{
	public class InfoForm : Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox txtInfo;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnCopyToClipboard;

		public InfoForm(OfflinePackage offline)
		{
			this.InitializeComponent();
			this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
			// Describe runs synchronously here, on the constructing thread, before the form is
			// first shown.
			this.txtInfo.Text = Describe(offline);
			// Open with the caret at the top.
			this.Shown += (_, _) =>
			{
				this.txtInfo.Select(0, 0);
			};
		}

		// What this setup and the machine it is running on are made of: the install it would
		// maintain or remove, its version, the registry values the setup writes, Chrome, the
		// offline package and the recordings folder.
		public static string Describe(OfflinePackage offline)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("valdetor Task Mining Agent - Installation Information");
			builder.AppendLine(new string('=', 52));
			builder.AppendLine();

			builder.AppendLine("Setup: " + Environment.ProcessPath + " version "
				+ Application.ProductVersion);
			builder.AppendLine("Offline package beside the setup: "
				+ (offline == null ? "none" : offline.ZipPath));
			builder.AppendLine();

			// A null result only removes the Components section; the registry lines below are read
			// independently, so leftover values can appear next to NOT INSTALLED.
			InstallationInfo found = InstallationDetector.Detect();
			if (found == null)
			{
				builder.AppendLine("STATUS: NOT INSTALLED");
			}
			else
			{
				AgentInstallLayout layout = found.Layout;

				builder.AppendLine("STATUS: INSTALLED");
				builder.AppendLine("  Install folder:  " + layout.InstallRoot);
				builder.AppendLine("  Agent version:   " + (found.Version ?? "none"));
				builder.AppendLine("  Start at sign-in: " + (found.Choices.StartAtSignIn ? "yes" : "no")
					+ ", record at sign-in: " + (found.Choices.RecordAtSignIn ? "yes" : "no"));
				builder.AppendLine();

				builder.AppendLine("Components:");
				(string Label, string Path)[] parts =
				{
					("Agent", layout.AgentExe),
					("Relay", layout.RelayExe),
					("Host manifest", layout.HostManifest),
					("Extension", layout.ExtensionManifest),
					("Setup copy", layout.SetupExe),
					("Extension guide", layout.ExtensionGuide),
				};

				// Labels are padded to 16 characters and "OK     " matches the seven-character
				// width of "MISSING", so the paths line up in one column under the fixed-width
				// font.
				foreach ((string label, string path) in parts)
					builder.AppendLine("  " + label.PadRight(16) + " " + (File.Exists(path) ? "OK     " : "MISSING") + " " + path);
			}

			builder.AppendLine();
			builder.AppendLine("Registry (HKCU):");
			// Each registry line falls back to "not set" on null, so a partly written registry is
			// reported entry by entry.
			InstallRecord record = RegistryHelper.ReadInstallInfo();
			builder.AppendLine("  Software\\valdetor, inc.\\valdetorTaskMiningAgent: "
				+ (record == null ? "not set" : record.InstallPath + ", version " + record.Version));
			builder.AppendLine("  Chrome relay registration: "
				+ (ChromeRegistration.ReadRegistered() ?? "not set"));
			builder.AppendLine("  Start at sign-in (valdetorTaskMiningAgent): " + (ReadRunValue() ?? "not set"));
			builder.AppendLine("  Programs and Features entry: " + (HasCurrentUserKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\valdetorTaskMiningAgent") ? "set" : "not set"));

			builder.AppendLine();
			builder.AppendLine("Developer install (" + DevInstall.DefaultRoot + "): "
				+ (Directory.Exists(DevInstall.DefaultRoot)
					? "PRESENT - the setup removes it first"
					: "none"));

			string chrome = PrerequisitesChecker.CheckChrome().IsMet
				? "installed"
				: "NOT INSTALLED";
			builder.AppendLine("Google Chrome: " + chrome);

			// Any count above zero prints yes; for example, two running agents still show only
			// "yes".
			builder.AppendLine("Agent running: " + (AgentProcesses.RunningAgents().Count > 0 ? "yes" : "no"));
			builder.AppendLine("Recordings (kept by update and uninstall): "
				+ AgentInstallLayout.RecordingsFolder);

			return builder.ToString();
		}

		private static string ReadRunValue()
		{
			// A missing Run key makes OpenSubKey return null, which the null-conditional turns
			// into null. A value that is not a string also becomes null through "as". Both cases
			// print "not set".
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
				return key?.GetValue("valdetorTaskMiningAgent") as string;
		}

		private static bool HasCurrentUserKey(string path)
		{
			// The key is opened only to test that it exists and is disposed straight away.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
				return key != null;
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void btnCopyToClipboard_Click(object sender, EventArgs e)
		{
			try
			{
				// SetText can throw, for example when another process holds the clipboard. The
				// catch logs the exception and reports it instead of letting it end the app.
				Clipboard.SetText(this.txtInfo.Text);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Copy to clipboard failed");
				MessageBox.Show("Could not copy to the clipboard: " + exception.Message, "Copy",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.txtInfo = new System.Windows.Forms.TextBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnCopyToClipboard = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// txtInfo
			//
			this.txtInfo.Font = new System.Drawing.Font("Consolas", 9F);
			this.txtInfo.Location = new System.Drawing.Point(12, 12);
			this.txtInfo.Multiline = true;
			this.txtInfo.Name = "txtInfo";
			this.txtInfo.ReadOnly = true;
			this.txtInfo.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtInfo.Size = new System.Drawing.Size(576, 380);
			this.txtInfo.WordWrap = false;
			//
			// btnCopyToClipboard
			//
			this.btnCopyToClipboard.Location = new System.Drawing.Point(12, 405);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.btnCopyToClipboard.Size = new System.Drawing.Size(120, 30);
			this.btnCopyToClipboard.Text = "Copy to Clipboard";
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
			//
			// btnClose
			//
			this.btnClose.Location = new System.Drawing.Point(508, 405);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(80, 30);
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			//
			// InfoForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(600, 450);
			this.Controls.Add(this.txtInfo);
			this.Controls.Add(this.btnCopyToClipboard);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "InfoForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "valdetor Task Mining Agent - Installation Info";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
