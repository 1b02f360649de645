/*
 * Dialog that tells the user a newer setup version exists and offers its download link. The caller
 * sets AvailableVersion before showing it, and Load puts that text into the header label. Both the
 * link label and the Start Download button open the fixed installer address through the shell and
 * close the form.
 */
namespace dorroNix
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Shown to tell users to download ValdetorSetup once new version is available and downloaded.
	/// </summary>
	public class NewInstallerForm : Form
	{
		#region Properties

		private const string ValdetorInstallerUrl = "https://installer-downloads.example/download/valdetor/dorroNix.exe";

		private System.ComponentModel.IContainer components;
		private LinkLabel linkLabel1;
		private Button buttonCopyLink;
		private PictureBox pictureBox1;
		private Panel panel1;
		private Button button1;
		private Button buttonStartDownload;
		private Label label2;
		private Label labelAvailableVersion;

		/// <summary>
		/// Read only in the Load handler, so it must be set before the form is shown.
		/// </summary>
		public string AvailableVersion { get; set; }

		public string FileVersion { get; set; }

		#endregion Properties

		#region Constructors

		public NewInstallerForm()
		{
			this.InitializeComponent();
		}

		#endregion Constructors

		#region Event Handlers

		/// <summary>
		/// Open browser and close.
		/// </summary>
		private void linkLabel1_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			// Does the same as the Start Download button.
			this.StartDownload();
		}

		/// <summary>
		/// Show new version.
		/// </summary>
		private void NewInstallerForm_Load( object sender, EventArgs e )
		{
			this.labelAvailableVersion.Text = $"New version: {this.AvailableVersion}";
		}

		/// <summary>
		/// Close form.
		/// </summary>
		private void button1_Click( object sender, EventArgs e )
		{
			this.Close();
		}

		/// <summary>
		/// Start download.
		/// </summary>
		private void buttonStartDownload_Click( object sender, EventArgs e )
		{
			this.StartDownload();
		}

		#endregion Event Handlers

		/// <summary>
		/// UseShellExecute hands the address to the system's default handler; the form closes right
		/// after the process is started.
		/// </summary>
		private void StartDownload()
		{
			// Open download URL and close form
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
			{
				FileName = ValdetorInstallerUrl,
				UseShellExecute = true
			});
			this.Close();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(NewInstallerForm));
			this.linkLabel1 = new LinkLabel();
			this.buttonCopyLink = new Button();
			this.pictureBox1 = new PictureBox();
			this.panel1 = new Panel();
			this.labelAvailableVersion = new Label();
			this.button1 = new Button();
			this.buttonStartDownload = new Button();
			this.label2 = new Label();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new System.Drawing.Point(12, 173);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(425, 15);
			this.linkLabel1.TabIndex = 0;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = ValdetorInstallerUrl;
			this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// buttonCopyLink
			// 
			this.buttonCopyLink.Location = new System.Drawing.Point(12, 235);
			this.buttonCopyLink.Name = "buttonCopyLink";
			this.buttonCopyLink.Size = new System.Drawing.Size(75, 23);
			this.buttonCopyLink.TabIndex = 1;
			this.buttonCopyLink.Text = "Copy Link";
			this.buttonCopyLink.UseVisualStyleBackColor = true;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = (System.Drawing.Image)resources.GetObject("pictureBox1.Image");
			this.pictureBox1.Location = new System.Drawing.Point(388, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(100, 50);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 9;
			this.pictureBox1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.labelAvailableVersion);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(500, 78);
			this.panel1.TabIndex = 11;
			// 
			// labelAvailableVersion
			// 
			this.labelAvailableVersion.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.labelAvailableVersion.Location = new System.Drawing.Point(12, 30);
			this.labelAvailableVersion.Name = "labelAvailableVersion";
			this.labelAvailableVersion.Size = new System.Drawing.Size(351, 20);
			this.labelAvailableVersion.TabIndex = 14;
			this.labelAvailableVersion.Text = "New Version";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(413, 235);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 12;
			this.button1.Text = "Close";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.button1_Click);
			// 
			// buttonStartDownload
			// 
			this.buttonStartDownload.Location = new System.Drawing.Point(93, 235);
			this.buttonStartDownload.Name = "buttonStartDownload";
			this.buttonStartDownload.Size = new System.Drawing.Size(117, 23);
			this.buttonStartDownload.TabIndex = 13;
			this.buttonStartDownload.Text = "Start Download";
			this.buttonStartDownload.UseVisualStyleBackColor = true;
			this.buttonStartDownload.Click += new EventHandler(this.buttonStartDownload_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.label2.Location = new System.Drawing.Point(12, 120);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(444, 20);
			this.label2.TabIndex = 11;
			this.label2.Text = "Please download and use the latest version of dorroNix";
			// 
			// NewInstallerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(500, 271);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonStartDownload);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.buttonCopyLink);
			this.Controls.Add(this.linkLabel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewInstallerForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "New dorroNix Version";
			this.Load += new EventHandler(this.NewInstallerForm_Load);
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
