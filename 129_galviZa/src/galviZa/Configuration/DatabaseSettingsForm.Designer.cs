using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galviZa.Configuration
{
	public partial class DatabaseSettingsForm
	{
		public const string databaseName = "valdetor";
		private IContainer components = null!;
		private Button buttonCancel;
		private Button buttonOK;
		private Button buttonTest;
		private TextBox textBoxServerName;
		private Label label2;
		private Label label1;
		private ComboBox comboBoxAuthentication;
		private TextBox textBoxUsername;
		private Label label3;
		private Label label4;
		private TextBox textBoxPassword;
		public bool _addNew;
		private Panel panelSqlAuthentication;
		private Label label6;
		private Panel panel1;
		private GroupBox groupBox1;
		private PictureCheckBox pictureCheckBox1;
		private Button buttonShowPassword;
		private Panel panelAuthInfo;
		private Label labelAuthInfoHeader;
		private Label labelAuthInfoSqlServer;
		private Label labelAuthInfoSqlServerDesc1;
		private Label labelAuthInfoSqlServerDesc2;
		private Label labelAuthInfoWindows;
		private Label labelAuthInfoWindowsDesc1;
		private Label labelAuthInfoWindowsDesc2;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.buttonCancel = new Button();
			this.buttonOK = new Button();
			this.buttonTest = new Button();
			this.textBoxServerName = new TextBox();
			this.label2 = new Label();
			this.label1 = new Label();
			this.comboBoxAuthentication = new ComboBox();
			this.textBoxUsername = new TextBox();
			this.label3 = new Label();
			this.label4 = new Label();
			this.textBoxPassword = new TextBox();
			this.panelSqlAuthentication = new Panel();
			this.label6 = new Label();
			this.panel1 = new Panel();
			this.groupBox1 = new GroupBox();
			this.pictureCheckBox1 = new PictureCheckBox();
			this.buttonShowPassword = new Button();
			this.panelAuthInfo = new Panel();
			this.labelAuthInfoHeader = new Label();
			this.labelAuthInfoSqlServer = new Label();
			this.labelAuthInfoSqlServerDesc1 = new Label();
			this.labelAuthInfoSqlServerDesc2 = new Label();
			this.labelAuthInfoWindows = new Label();
			this.labelAuthInfoWindowsDesc1 = new Label();
			this.labelAuthInfoWindowsDesc2 = new Label();
			this.panelSqlAuthentication.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panelAuthInfo.SuspendLayout();
			this.SuspendLayout();
			//
			// buttonCancel
			//
			this.buttonCancel.Location = new Point(363, 467);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += this.buttonCancel_Click;
			//
			// buttonOK
			//
			this.buttonOK.Location = new Point(458, 467);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += this.buttonOK_Click;
			//
			// buttonTest
			//
			this.buttonTest.Location = new Point(431, 39);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new Size(89, 23);
			this.buttonTest.TabIndex = 8;
			this.buttonTest.Text = "Check";
			this.buttonTest.UseVisualStyleBackColor = true;
			this.buttonTest.Click += this.buttonTest_Click;
			//
			// textBoxServerName
			//
			this.textBoxServerName.Location = new Point(131, 36);
			this.textBoxServerName.Name = "textBoxServerName";
			this.textBoxServerName.Size = new Size(282, 23);
			this.textBoxServerName.TabIndex = 11;
			this.textBoxServerName.Text = "localhost";
			this.textBoxServerName.TextChanged += this.textBoxServerName_TextChanged;
			//
			// label2
			//
			this.label2.AutoSize = true;
			this.label2.Location = new Point(22, 39);
			this.label2.Name = "label2";
			this.label2.Size = new Size(72, 15);
			this.label2.TabIndex = 10;
			this.label2.Text = "Server name";
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new Point(22, 90);
			this.label1.Name = "label1";
			this.label1.Size = new Size(86, 15);
			this.label1.TabIndex = 12;
			this.label1.Text = "Authentication";
			//
			// comboBoxAuthentication
			//
			this.comboBoxAuthentication.FormattingEnabled = true;
			this.comboBoxAuthentication.Items.AddRange([
				"Windows Authentication",
				"SQL Server Authentication"
			]);
			this.comboBoxAuthentication.Location = new Point(131, 87);
			this.comboBoxAuthentication.Name = "comboBoxAuthentication";
			this.comboBoxAuthentication.Size = new Size(282, 23);
			this.comboBoxAuthentication.TabIndex = 13;
			this.comboBoxAuthentication.SelectedIndexChanged += this.comboBoxAuthentication_SelectedIndexChanged;
			//
			// textBoxUsername
			//
			this.textBoxUsername.Location = new Point(94, 0);
			this.textBoxUsername.Name = "textBoxUsername";
			this.textBoxUsername.Size = new Size(188, 23);
			this.textBoxUsername.TabIndex = 15;
			//
			// label3
			//
			this.label3.AutoSize = true;
			this.label3.Location = new Point(3, 3);
			this.label3.Name = "label3";
			this.label3.Size = new Size(37, 15);
			this.label3.TabIndex = 14;
			this.label3.Text = "Login";
			//
			// label4
			//
			this.label4.AutoSize = true;
			this.label4.Location = new Point(3, 32);
			this.label4.Name = "label4";
			this.label4.Size = new Size(57, 15);
			this.label4.TabIndex = 14;
			this.label4.Text = "Password";
			//
			// textBoxPassword
			//
			this.textBoxPassword.Location = new Point(94, 29);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new Size(188, 23);
			this.textBoxPassword.TabIndex = 15;
			//
			// panelSqlAuthentication
			//
			this.panelSqlAuthentication.Controls.Add(this.buttonShowPassword);
			this.panelSqlAuthentication.Controls.Add(this.textBoxUsername);
			this.panelSqlAuthentication.Controls.Add(this.label3);
			this.panelSqlAuthentication.Controls.Add(this.label4);
			this.panelSqlAuthentication.Controls.Add(this.textBoxPassword);
			this.panelSqlAuthentication.Location = new Point(37, 116);
			this.panelSqlAuthentication.Name = "panelSqlAuthentication";
			this.panelSqlAuthentication.Size = new Size(376, 53);
			this.panelSqlAuthentication.TabIndex = 18;
			//
			// label6
			//
			this.label6.AutoSize = true;
			this.label6.Font = new Font("Segoe UI", 24F, FontStyle.Regular, GraphicsUnit.Point);
			this.label6.Location = new Point(173, 30);
			this.label6.Name = "label6";
			this.label6.Size = new Size(173, 45);
			this.label6.TabIndex = 19;
			this.label6.Text = "SQL Server";
			//
			// panel1
			//
			this.panel1.BackColor = SystemColors.Window;
			this.panel1.Controls.Add(this.label6);
			this.panel1.Dock = DockStyle.Top;
			this.panel1.Location = new Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(569, 105);
			this.panel1.TabIndex = 20;
			//
			// groupBox1
			//
			this.groupBox1.Controls.Add(this.pictureCheckBox1);
			this.groupBox1.Controls.Add(this.buttonTest);
			this.groupBox1.Controls.Add(this.panelSqlAuthentication);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBoxServerName);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.comboBoxAuthentication);
			this.groupBox1.Location = new Point(12, 127);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(541, 195);
			this.groupBox1.TabIndex = 21;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "SQL Server";
			//
			// pictureCheckBox1
			//
			this.pictureCheckBox1.Location = new Point(446, 95);
			this.pictureCheckBox1.Name = "pictureCheckBox1";
			this.pictureCheckBox1.Size = new Size(59, 73);
			this.pictureCheckBox1.TabIndex = 19;
			//
			// buttonShowPassword
			//
			this.buttonShowPassword.Location = new Point(288, 27);
			this.buttonShowPassword.Name = "buttonShowPassword";
			this.buttonShowPassword.Size = new Size(75, 23);
			this.buttonShowPassword.TabIndex = 16;
			this.buttonShowPassword.Text = "Show";
			this.buttonShowPassword.UseVisualStyleBackColor = true;
			this.buttonShowPassword.Click += this.buttonShowPassword_Click;
			//
			// panelAuthInfo
			//
			this.panelAuthInfo.BackColor = Color.FromArgb(232, 245, 253);
			this.panelAuthInfo.BorderStyle = BorderStyle.FixedSingle;
			this.panelAuthInfo.Controls.Add(this.labelAuthInfoHeader);
			this.panelAuthInfo.Controls.Add(this.labelAuthInfoSqlServer);
			this.panelAuthInfo.Controls.Add(this.labelAuthInfoSqlServerDesc1);
			this.panelAuthInfo.Controls.Add(this.labelAuthInfoSqlServerDesc2);
			this.panelAuthInfo.Controls.Add(this.labelAuthInfoWindows);
			this.panelAuthInfo.Controls.Add(this.labelAuthInfoWindowsDesc1);
			this.panelAuthInfo.Controls.Add(this.labelAuthInfoWindowsDesc2);
			this.panelAuthInfo.Location = new Point(12, 330);
			this.panelAuthInfo.Name = "panelAuthInfo";
			this.panelAuthInfo.Size = new Size(541, 125);
			this.panelAuthInfo.TabIndex = 22;
			//
			// labelAuthInfoHeader
			//
			this.labelAuthInfoHeader.AutoSize = true;
			this.labelAuthInfoHeader.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			this.labelAuthInfoHeader.Location = new Point(10, 8);
			this.labelAuthInfoHeader.Name = "labelAuthInfoHeader";
			this.labelAuthInfoHeader.Size = new Size(200, 15);
			this.labelAuthInfoHeader.Text = "Authentication Type Information";
			//
			// labelAuthInfoSqlServer
			//
			this.labelAuthInfoSqlServer.AutoSize = true;
			this.labelAuthInfoSqlServer.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			this.labelAuthInfoSqlServer.Location = new Point(10, 30);
			this.labelAuthInfoSqlServer.Name = "labelAuthInfoSqlServer";
			this.labelAuthInfoSqlServer.Size = new Size(250, 15);
			this.labelAuthInfoSqlServer.Text = "SQL Server Authentication (Recommended)";
			//
			// labelAuthInfoSqlServerDesc1
			//
			this.labelAuthInfoSqlServerDesc1.AutoSize = true;
			this.labelAuthInfoSqlServerDesc1.Location = new Point(25, 48);
			this.labelAuthInfoSqlServerDesc1.Name = "labelAuthInfoSqlServerDesc1";
			this.labelAuthInfoSqlServerDesc1.Size = new Size(400, 15);
			this.labelAuthInfoSqlServerDesc1.Text = "- Simpler setup: IIS and Windows Service can use default LocalSystem account";
			//
			// labelAuthInfoSqlServerDesc2
			//
			this.labelAuthInfoSqlServerDesc2.AutoSize = true;
			this.labelAuthInfoSqlServerDesc2.Location = new Point(25, 63);
			this.labelAuthInfoSqlServerDesc2.Name = "labelAuthInfoSqlServerDesc2";
			this.labelAuthInfoSqlServerDesc2.Size = new Size(250, 15);
			this.labelAuthInfoSqlServerDesc2.Text = "- Credentials stored securely in configuration";
			//
			// labelAuthInfoWindows
			//
			this.labelAuthInfoWindows.AutoSize = true;
			this.labelAuthInfoWindows.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			this.labelAuthInfoWindows.Location = new Point(10, 83);
			this.labelAuthInfoWindows.Name = "labelAuthInfoWindows";
			this.labelAuthInfoWindows.Size = new Size(150, 15);
			this.labelAuthInfoWindows.Text = "Windows Authentication";
			//
			// labelAuthInfoWindowsDesc1
			//
			this.labelAuthInfoWindowsDesc1.AutoSize = true;
			this.labelAuthInfoWindowsDesc1.Location = new Point(25, 101);
			this.labelAuthInfoWindowsDesc1.Name = "labelAuthInfoWindowsDesc1";
			this.labelAuthInfoWindowsDesc1.Size = new Size(480, 15);
			this.labelAuthInfoWindowsDesc1.Text = "- Requires IIS App Pool and Windows Service to run under an account with SQL Server access";
			//
			// labelAuthInfoWindowsDesc2
			//
			this.labelAuthInfoWindowsDesc2.AutoSize = true;
			this.labelAuthInfoWindowsDesc2.Location = new Point(25, 116);
			this.labelAuthInfoWindowsDesc2.Name = "labelAuthInfoWindowsDesc2";
			this.labelAuthInfoWindowsDesc2.Size = new Size(450, 15);
			this.labelAuthInfoWindowsDesc2.Visible = false;
			this.labelAuthInfoWindowsDesc2.Text = "- Use a domain or local account that has been granted SQL Server login permissions";
			//
			// DatabaseSettingsForm
			//
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(569, 502);
			this.Controls.Add(this.panelAuthInfo);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DatabaseSettingsForm";
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Database Source";
			this.Load += this.DatabaseSettingsForm_Load;
			this.panelSqlAuthentication.ResumeLayout(false);
			this.panelSqlAuthentication.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panelAuthInfo.ResumeLayout(false);
			this.panelAuthInfo.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
