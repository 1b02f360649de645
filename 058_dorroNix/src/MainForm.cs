/*
 * A hidden host form: on Load it hides itself, shows the setup wizard modally with the two flags
 * passed in, logs the result, and closes itself. Launch errors are shown to the user with the
 * stack trace.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using valdetor.SuperLogging;

namespace dorroNix
{
	/// <summary>
	/// Hidden host form that launches the setup wizard.
	/// </summary>
	public class MainForm : Form
	{
		private readonly bool _noVersionCheck;
		private readonly bool _forceNewInstall;
		private System.ComponentModel.IContainer components;

		public MainForm(bool noVersionCheck = false,
			bool forceNewInstall = false)
		{
			_noVersionCheck = noVersionCheck;
			_forceNewInstall = forceNewInstall;
			this.InitializeComponent();
		}

		/// <summary>
		/// Shows the setup wizard and closes when it completes.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			// Hide the main form
			this.Hide();

			try
			{
				// ShowDialog blocks until the wizard closes; the using block disposes the wizard
				// afterwards.
				using var wizard = new SetupWizardForm(_noVersionCheck, _forceNewInstall);
				var result = wizard.ShowDialog();

				Log.Information( $"Wizard closed with result: {result}");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error launching setup wizard");
				MessageBox.Show(
					$"Error launching setup wizard:\n\n{ex.Message}\n\n{ex.StackTrace}",
					"cyraNex Setup",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}

			// Close main form when wizard completes
			this.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// A 1x1, borderless, minimized form with no taskbar entry, so it never shows.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1, 1);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "MainForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "cyraNex Setup";
			this.WindowState = FormWindowState.Minimized;
			this.Load += new EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
		}
	}
}
