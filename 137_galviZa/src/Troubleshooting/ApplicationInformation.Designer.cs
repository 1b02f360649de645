namespace galviZa.Troubleshooting
{
	partial class ApplicationInformation
	{
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Panel panelMain;
		private System.Windows.Forms.GroupBox groupBoxApplication;
		private System.Windows.Forms.TableLayoutPanel tableLayoutApplication;
		private System.Windows.Forms.Label labelVersionTitle;
		private System.Windows.Forms.Label labelVersionValue;
		private System.Windows.Forms.Label labelVaultTitle;
		private System.Windows.Forms.Label labelVaultValue;
		private System.Windows.Forms.Label labelAppPathTitle;
		private System.Windows.Forms.TextBox textBoxAppPath;
		private System.Windows.Forms.Label labelDatabaseTitle;
		private System.Windows.Forms.TextBox textBoxDatabase;
		private System.Windows.Forms.Label labelStorageTitle;
		private System.Windows.Forms.TextBox textBoxStorage;
		private System.Windows.Forms.GroupBox groupBoxLogs;
		private System.Windows.Forms.TableLayoutPanel tableLayoutLogs;
		private System.Windows.Forms.Label labelDesktopLogTitle;
		private System.Windows.Forms.TextBox textBoxDesktopLogPath;
		private System.Windows.Forms.Label labelDesktopLogStatus;
		private System.Windows.Forms.Button buttonOpenDesktopLogs;
		private System.Windows.Forms.Label labelWebLogTitle;
		private System.Windows.Forms.TextBox textBoxWebLogPath;
		private System.Windows.Forms.Label labelWebLogStatus;
		private System.Windows.Forms.Button buttonOpenWebLogs;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Button buttonCopyInfo;
		private System.Windows.Forms.Button buttonClose;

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
			panelMain = new System.Windows.Forms.Panel();
			groupBoxLogs = new System.Windows.Forms.GroupBox();
			tableLayoutLogs = new System.Windows.Forms.TableLayoutPanel();
			labelDesktopLogTitle = new System.Windows.Forms.Label();
			textBoxDesktopLogPath = new System.Windows.Forms.TextBox();
			labelDesktopLogStatus = new System.Windows.Forms.Label();
			buttonOpenDesktopLogs = new System.Windows.Forms.Button();
			labelWebLogTitle = new System.Windows.Forms.Label();
			textBoxWebLogPath = new System.Windows.Forms.TextBox();
			labelWebLogStatus = new System.Windows.Forms.Label();
			buttonOpenWebLogs = new System.Windows.Forms.Button();
			groupBoxApplication = new System.Windows.Forms.GroupBox();
			tableLayoutApplication = new System.Windows.Forms.TableLayoutPanel();
			labelVersionTitle = new System.Windows.Forms.Label();
			labelVersionValue = new System.Windows.Forms.Label();
			labelVaultTitle = new System.Windows.Forms.Label();
			labelVaultValue = new System.Windows.Forms.Label();
			labelAppPathTitle = new System.Windows.Forms.Label();
			textBoxAppPath = new System.Windows.Forms.TextBox();
			labelDatabaseTitle = new System.Windows.Forms.Label();
			textBoxDatabase = new System.Windows.Forms.TextBox();
			labelStorageTitle = new System.Windows.Forms.Label();
			textBoxStorage = new System.Windows.Forms.TextBox();
			panelButtons = new System.Windows.Forms.Panel();
			buttonCopyInfo = new System.Windows.Forms.Button();
			buttonClose = new System.Windows.Forms.Button();
			panelMain.SuspendLayout();
			groupBoxLogs.SuspendLayout();
			tableLayoutLogs.SuspendLayout();
			groupBoxApplication.SuspendLayout();
			tableLayoutApplication.SuspendLayout();
			panelButtons.SuspendLayout();
			SuspendLayout();
			// 
			// panelMain
			// 
			panelMain.AutoScroll = true;
			panelMain.Controls.Add(groupBoxLogs);
			panelMain.Controls.Add(groupBoxApplication);
			panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			panelMain.Location = new System.Drawing.Point(0, 0);
			panelMain.Name = "panelMain";
			panelMain.Padding = new System.Windows.Forms.Padding(12);
			panelMain.Size = new System.Drawing.Size(650, 390);
			panelMain.TabIndex = 0;
			// 
			// groupBoxLogs
			// 
			groupBoxLogs.Controls.Add(tableLayoutLogs);
			groupBoxLogs.Dock = System.Windows.Forms.DockStyle.Top;
			groupBoxLogs.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
			groupBoxLogs.Location = new System.Drawing.Point(12, 178);
			groupBoxLogs.Name = "groupBoxLogs";
			groupBoxLogs.Padding = new System.Windows.Forms.Padding(10);
			groupBoxLogs.Size = new System.Drawing.Size(626, 190);
			groupBoxLogs.TabIndex = 1;
			groupBoxLogs.TabStop = false;
			groupBoxLogs.Text = "Log Files";
			// 
			// tableLayoutLogs
			// 
			tableLayoutLogs.ColumnCount = 2;
			tableLayoutLogs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			tableLayoutLogs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
			tableLayoutLogs.Controls.Add(labelDesktopLogTitle, 0, 0);
			tableLayoutLogs.Controls.Add(textBoxDesktopLogPath, 0, 1);
			tableLayoutLogs.Controls.Add(labelDesktopLogStatus, 0, 2);
			tableLayoutLogs.Controls.Add(buttonOpenDesktopLogs, 1, 1);
			tableLayoutLogs.Controls.Add(labelWebLogTitle, 0, 3);
			tableLayoutLogs.Controls.Add(textBoxWebLogPath, 0, 4);
			tableLayoutLogs.Controls.Add(labelWebLogStatus, 0, 5);
			tableLayoutLogs.Controls.Add(buttonOpenWebLogs, 1, 4);
			tableLayoutLogs.Dock = System.Windows.Forms.DockStyle.Fill;
			tableLayoutLogs.Font = new System.Drawing.Font("Segoe UI", 9F);
			tableLayoutLogs.Location = new System.Drawing.Point(10, 25);
			tableLayoutLogs.Name = "tableLayoutLogs";
			tableLayoutLogs.RowCount = 6;
			tableLayoutLogs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
			tableLayoutLogs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
			tableLayoutLogs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutLogs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
			tableLayoutLogs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
			tableLayoutLogs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutLogs.Size = new System.Drawing.Size(606, 155);
			tableLayoutLogs.TabIndex = 0;
			// 
			// labelDesktopLogTitle
			// 
			labelDesktopLogTitle.AutoSize = true;
			tableLayoutLogs.SetColumnSpan(labelDesktopLogTitle, 2);
			labelDesktopLogTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			labelDesktopLogTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
			labelDesktopLogTitle.Location = new System.Drawing.Point(3, 0);
			labelDesktopLogTitle.Name = "labelDesktopLogTitle";
			labelDesktopLogTitle.Size = new System.Drawing.Size(600, 24);
			labelDesktopLogTitle.TabIndex = 0;
			labelDesktopLogTitle.Text = "Desktop Application Logs:";
			labelDesktopLogTitle.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// textBoxDesktopLogPath
			// 
			textBoxDesktopLogPath.BackColor = System.Drawing.SystemColors.Control;
			textBoxDesktopLogPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			textBoxDesktopLogPath.Dock = System.Windows.Forms.DockStyle.Fill;
			textBoxDesktopLogPath.Font = new System.Drawing.Font("Consolas", 8.25F);
			textBoxDesktopLogPath.Location = new System.Drawing.Point(3, 27);
			textBoxDesktopLogPath.Name = "textBoxDesktopLogPath";
			textBoxDesktopLogPath.ReadOnly = true;
			textBoxDesktopLogPath.Size = new System.Drawing.Size(500, 20);
			textBoxDesktopLogPath.TabIndex = 1;
			// 
			// labelDesktopLogStatus
			// 
			labelDesktopLogStatus.AutoSize = true;
			tableLayoutLogs.SetColumnSpan(labelDesktopLogStatus, 2);
			labelDesktopLogStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			labelDesktopLogStatus.ForeColor = System.Drawing.Color.Gray;
			labelDesktopLogStatus.Location = new System.Drawing.Point(3, 52);
			labelDesktopLogStatus.Name = "labelDesktopLogStatus";
			labelDesktopLogStatus.Size = new System.Drawing.Size(600, 22);
			labelDesktopLogStatus.TabIndex = 2;
			labelDesktopLogStatus.Text = "-";
			// 
			// buttonOpenDesktopLogs
			// 
			buttonOpenDesktopLogs.Dock = System.Windows.Forms.DockStyle.Fill;
			buttonOpenDesktopLogs.Location = new System.Drawing.Point(393, 27);
			buttonOpenDesktopLogs.Name = "buttonOpenDesktopLogs";
			buttonOpenDesktopLogs.Size = new System.Drawing.Size(94, 22);
			buttonOpenDesktopLogs.TabIndex = 3;
			buttonOpenDesktopLogs.Text = "Open Folder";
			buttonOpenDesktopLogs.UseVisualStyleBackColor = true;
			buttonOpenDesktopLogs.Click += buttonOpenDesktopLogs_Click;
			// 
			// labelWebLogTitle
			// 
			labelWebLogTitle.AutoSize = true;
			tableLayoutLogs.SetColumnSpan(labelWebLogTitle, 2);
			labelWebLogTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			labelWebLogTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
			labelWebLogTitle.Location = new System.Drawing.Point(3, 74);
			labelWebLogTitle.Name = "labelWebLogTitle";
			labelWebLogTitle.Size = new System.Drawing.Size(600, 24);
			labelWebLogTitle.TabIndex = 4;
			labelWebLogTitle.Text = "Web Server Logs:";
			labelWebLogTitle.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// textBoxWebLogPath
			// 
			textBoxWebLogPath.BackColor = System.Drawing.SystemColors.Control;
			textBoxWebLogPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			textBoxWebLogPath.Dock = System.Windows.Forms.DockStyle.Fill;
			textBoxWebLogPath.Font = new System.Drawing.Font("Consolas", 8.25F);
			textBoxWebLogPath.Location = new System.Drawing.Point(3, 101);
			textBoxWebLogPath.Name = "textBoxWebLogPath";
			textBoxWebLogPath.ReadOnly = true;
			textBoxWebLogPath.Size = new System.Drawing.Size(500, 20);
			textBoxWebLogPath.TabIndex = 5;
			// 
			// labelWebLogStatus
			// 
			labelWebLogStatus.AutoSize = true;
			tableLayoutLogs.SetColumnSpan(labelWebLogStatus, 2);
			labelWebLogStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			labelWebLogStatus.ForeColor = System.Drawing.Color.Gray;
			labelWebLogStatus.Location = new System.Drawing.Point(3, 126);
			labelWebLogStatus.Name = "labelWebLogStatus";
			labelWebLogStatus.Size = new System.Drawing.Size(600, 29);
			labelWebLogStatus.TabIndex = 6;
			labelWebLogStatus.Text = "-";
			// 
			// buttonOpenWebLogs
			// 
			buttonOpenWebLogs.Dock = System.Windows.Forms.DockStyle.Fill;
			buttonOpenWebLogs.Location = new System.Drawing.Point(393, 101);
			buttonOpenWebLogs.Name = "buttonOpenWebLogs";
			buttonOpenWebLogs.Size = new System.Drawing.Size(94, 22);
			buttonOpenWebLogs.TabIndex = 7;
			buttonOpenWebLogs.Text = "Open Folder";
			buttonOpenWebLogs.UseVisualStyleBackColor = true;
			buttonOpenWebLogs.Click += buttonOpenWebLogs_Click;
			// 
			// groupBoxApplication
			// 
			groupBoxApplication.Controls.Add(tableLayoutApplication);
			groupBoxApplication.Dock = System.Windows.Forms.DockStyle.Top;
			groupBoxApplication.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
			groupBoxApplication.Location = new System.Drawing.Point(12, 12);
			groupBoxApplication.Name = "groupBoxApplication";
			groupBoxApplication.Padding = new System.Windows.Forms.Padding(10);
			groupBoxApplication.Size = new System.Drawing.Size(626, 166);
			groupBoxApplication.TabIndex = 0;
			groupBoxApplication.TabStop = false;
			groupBoxApplication.Text = "Application Information";
			// 
			// tableLayoutApplication
			// 
			tableLayoutApplication.ColumnCount = 2;
			tableLayoutApplication.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
			tableLayoutApplication.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			tableLayoutApplication.Controls.Add(labelVersionTitle, 0, 0);
			tableLayoutApplication.Controls.Add(labelVersionValue, 1, 0);
			tableLayoutApplication.Controls.Add(labelVaultTitle, 0, 1);
			tableLayoutApplication.Controls.Add(labelVaultValue, 1, 1);
			tableLayoutApplication.Controls.Add(labelAppPathTitle, 0, 2);
			tableLayoutApplication.Controls.Add(textBoxAppPath, 1, 2);
			tableLayoutApplication.Controls.Add(labelDatabaseTitle, 0, 3);
			tableLayoutApplication.Controls.Add(textBoxDatabase, 1, 3);
			tableLayoutApplication.Controls.Add(labelStorageTitle, 0, 4);
			tableLayoutApplication.Controls.Add(textBoxStorage, 1, 4);
			tableLayoutApplication.Dock = System.Windows.Forms.DockStyle.Fill;
			tableLayoutApplication.Font = new System.Drawing.Font("Segoe UI", 9F);
			tableLayoutApplication.Location = new System.Drawing.Point(10, 25);
			tableLayoutApplication.Name = "tableLayoutApplication";
			tableLayoutApplication.RowCount = 5;
			tableLayoutApplication.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
			tableLayoutApplication.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
			tableLayoutApplication.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
			tableLayoutApplication.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
			tableLayoutApplication.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
			tableLayoutApplication.Size = new System.Drawing.Size(606, 131);
			tableLayoutApplication.TabIndex = 0;
			// 
			// labelVersionTitle
			// 
			labelVersionTitle.AutoSize = true;
			labelVersionTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			labelVersionTitle.Location = new System.Drawing.Point(3, 0);
			labelVersionTitle.Name = "labelVersionTitle";
			labelVersionTitle.Size = new System.Drawing.Size(114, 26);
			labelVersionTitle.TabIndex = 0;
			labelVersionTitle.Text = "Version:";
			labelVersionTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelVersionValue
			// 
			labelVersionValue.AutoSize = true;
			labelVersionValue.Dock = System.Windows.Forms.DockStyle.Fill;
			labelVersionValue.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
			labelVersionValue.Location = new System.Drawing.Point(123, 0);
			labelVersionValue.Name = "labelVersionValue";
			labelVersionValue.Size = new System.Drawing.Size(480, 26);
			labelVersionValue.TabIndex = 1;
			labelVersionValue.Text = "-";
			labelVersionValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelVaultTitle
			// 
			labelVaultTitle.AutoSize = true;
			labelVaultTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			labelVaultTitle.Location = new System.Drawing.Point(3, 26);
			labelVaultTitle.Name = "labelVaultTitle";
			labelVaultTitle.Size = new System.Drawing.Size(114, 26);
			labelVaultTitle.TabIndex = 2;
			labelVaultTitle.Text = "Vault Name:";
			labelVaultTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelVaultValue
			// 
			labelVaultValue.AutoSize = true;
			labelVaultValue.Dock = System.Windows.Forms.DockStyle.Fill;
			labelVaultValue.Location = new System.Drawing.Point(123, 26);
			labelVaultValue.Name = "labelVaultValue";
			labelVaultValue.Size = new System.Drawing.Size(480, 26);
			labelVaultValue.TabIndex = 3;
			labelVaultValue.Text = "-";
			labelVaultValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelAppPathTitle
			// 
			labelAppPathTitle.AutoSize = true;
			labelAppPathTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			labelAppPathTitle.Location = new System.Drawing.Point(3, 52);
			labelAppPathTitle.Name = "labelAppPathTitle";
			labelAppPathTitle.Size = new System.Drawing.Size(114, 26);
			labelAppPathTitle.TabIndex = 4;
			labelAppPathTitle.Text = "Application Path:";
			labelAppPathTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxAppPath
			// 
			textBoxAppPath.BackColor = System.Drawing.SystemColors.Window;
			textBoxAppPath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			textBoxAppPath.Dock = System.Windows.Forms.DockStyle.Fill;
			textBoxAppPath.Location = new System.Drawing.Point(123, 55);
			textBoxAppPath.Name = "textBoxAppPath";
			textBoxAppPath.ReadOnly = true;
			textBoxAppPath.Size = new System.Drawing.Size(480, 16);
			textBoxAppPath.TabIndex = 5;
			textBoxAppPath.Text = "-";
			// 
			// labelDatabaseTitle
			// 
			labelDatabaseTitle.AutoSize = true;
			labelDatabaseTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			labelDatabaseTitle.Location = new System.Drawing.Point(3, 78);
			labelDatabaseTitle.Name = "labelDatabaseTitle";
			labelDatabaseTitle.Size = new System.Drawing.Size(114, 27);
			labelDatabaseTitle.TabIndex = 6;
			labelDatabaseTitle.Text = "Database:";
			labelDatabaseTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxDatabase
			// 
			textBoxDatabase.BackColor = System.Drawing.SystemColors.Window;
			textBoxDatabase.BorderStyle = System.Windows.Forms.BorderStyle.None;
			textBoxDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
			textBoxDatabase.Location = new System.Drawing.Point(123, 81);
			textBoxDatabase.Name = "textBoxDatabase";
			textBoxDatabase.ReadOnly = true;
			textBoxDatabase.Size = new System.Drawing.Size(480, 16);
			textBoxDatabase.TabIndex = 7;
			textBoxDatabase.Text = "-";
			// 
			// labelStorageTitle
			// 
			labelStorageTitle.AutoSize = true;
			labelStorageTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			labelStorageTitle.Location = new System.Drawing.Point(3, 104);
			labelStorageTitle.Name = "labelStorageTitle";
			labelStorageTitle.Size = new System.Drawing.Size(114, 27);
			labelStorageTitle.TabIndex = 8;
			labelStorageTitle.Text = "Storage:";
			labelStorageTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxStorage
			// 
			textBoxStorage.BackColor = System.Drawing.SystemColors.Window;
			textBoxStorage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			textBoxStorage.Dock = System.Windows.Forms.DockStyle.Fill;
			textBoxStorage.Location = new System.Drawing.Point(123, 107);
			textBoxStorage.Name = "textBoxStorage";
			textBoxStorage.ReadOnly = true;
			textBoxStorage.Size = new System.Drawing.Size(480, 16);
			textBoxStorage.TabIndex = 9;
			textBoxStorage.Text = "-";
			// 
			// panelButtons
			// 
			panelButtons.Controls.Add(buttonCopyInfo);
			panelButtons.Controls.Add(buttonClose);
			panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			panelButtons.Location = new System.Drawing.Point(0, 390);
			panelButtons.Name = "panelButtons";
			panelButtons.Padding = new System.Windows.Forms.Padding(12, 8, 12, 12);
			panelButtons.Size = new System.Drawing.Size(650, 50);
			panelButtons.TabIndex = 1;
			// 
			// buttonCopyInfo
			// 
			buttonCopyInfo.Dock = System.Windows.Forms.DockStyle.Left;
			buttonCopyInfo.Location = new System.Drawing.Point(12, 8);
			buttonCopyInfo.Name = "buttonCopyInfo";
			buttonCopyInfo.Size = new System.Drawing.Size(130, 30);
			buttonCopyInfo.TabIndex = 0;
			buttonCopyInfo.Text = "Report Information";
			buttonCopyInfo.UseVisualStyleBackColor = true;
			buttonCopyInfo.Click += buttonCopyInfo_Click;
			// 
			// buttonClose
			// 
			buttonClose.Dock = System.Windows.Forms.DockStyle.Right;
			buttonClose.Location = new System.Drawing.Point(558, 8);
			buttonClose.Name = "buttonClose";
			buttonClose.Size = new System.Drawing.Size(80, 30);
			buttonClose.TabIndex = 1;
			buttonClose.Text = "Close";
			buttonClose.UseVisualStyleBackColor = true;
			buttonClose.Click += buttonClose_Click;
			// 
			// ApplicationInformation
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(650, 440);
			Controls.Add(panelMain);
			Controls.Add(panelButtons);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ApplicationInformation";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Application Information";
			Load += ApplicationInformation_Load;
			panelMain.ResumeLayout(false);
			groupBoxLogs.ResumeLayout(false);
			tableLayoutLogs.ResumeLayout(false);
			tableLayoutLogs.PerformLayout();
			groupBoxApplication.ResumeLayout(false);
			tableLayoutApplication.ResumeLayout(false);
			tableLayoutApplication.PerformLayout();
			panelButtons.ResumeLayout(false);
			ResumeLayout(false);

		}
	}
}
