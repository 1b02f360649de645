using System.Drawing;
using System.Windows.Forms;

namespace galviZa
{
    partial class UpdateAvailableForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel panelContent;
        private System.Windows.Forms.Label lblCurrentVersion;
        private System.Windows.Forms.Label lblCurrentValue;
        private System.Windows.Forms.Label lblAvailableVersion;
        private System.Windows.Forms.Label lblAvailableValue;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Button btnLater;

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
            panelHeader = new Panel();
            lblTitle = new Label();
            panelContent = new Panel();
            lblCurrentVersion = new Label();
            lblCurrentValue = new Label();
            lblAvailableVersion = new Label();
            lblAvailableValue = new Label();
            progressBar = new ProgressBar();
            lblStatus = new Label();
            panelButtons = new Panel();
            btnInstall = new Button();
            btnLater = new Button();
            panelHeader.SuspendLayout();
            panelContent.SuspendLayout();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // panelHeader
            // 
            panelHeader.BackColor = Color.FromArgb(56, 56, 116);
            panelHeader.Controls.Add(lblTitle);
            panelHeader.Dock = DockStyle.Top;
            panelHeader.Location = new Point(0, 0);
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new Size(340, 50);
            panelHeader.TabIndex = 0;
            // 
            // lblTitle
            // 
            lblTitle.Dock = DockStyle.Fill;
            lblTitle.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold, GraphicsUnit.Point);
            lblTitle.ForeColor = Color.White;
            lblTitle.Location = new Point(0, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Padding = new Padding(15, 0, 0, 0);
            lblTitle.Size = new Size(340, 50);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Update Available";
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panelContent
            // 
            panelContent.BackColor = Color.White;
            panelContent.Controls.Add(lblCurrentVersion);
            panelContent.Controls.Add(lblCurrentValue);
            panelContent.Controls.Add(lblAvailableVersion);
            panelContent.Controls.Add(lblAvailableValue);
            panelContent.Controls.Add(progressBar);
            panelContent.Controls.Add(lblStatus);
            panelContent.Dock = DockStyle.Fill;
            panelContent.Location = new Point(0, 50);
            panelContent.Name = "panelContent";
            panelContent.Padding = new Padding(20, 15, 20, 10);
            panelContent.Size = new Size(340, 130);
            panelContent.TabIndex = 1;
            // 
            // lblCurrentVersion
            // 
            lblCurrentVersion.AutoSize = true;
            lblCurrentVersion.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);
            lblCurrentVersion.ForeColor = Color.FromArgb(100, 100, 100);
            lblCurrentVersion.Location = new Point(20, 18);
            lblCurrentVersion.Name = "lblCurrentVersion";
            lblCurrentVersion.Size = new Size(95, 17);
            lblCurrentVersion.TabIndex = 0;
            lblCurrentVersion.Text = "Current version:";
            // 
            // lblCurrentValue
            // 
            lblCurrentValue.AutoSize = true;
            lblCurrentValue.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold, GraphicsUnit.Point);
            lblCurrentValue.ForeColor = Color.FromArgb(60, 60, 60);
            lblCurrentValue.Location = new Point(130, 18);
            lblCurrentValue.Name = "lblCurrentValue";
            lblCurrentValue.Size = new Size(50, 17);
            lblCurrentValue.TabIndex = 1;
            lblCurrentValue.Text = "0.0.0.0";
            // 
            // lblAvailableVersion
            // 
            lblAvailableVersion.AutoSize = true;
            lblAvailableVersion.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);
            lblAvailableVersion.ForeColor = Color.FromArgb(100, 100, 100);
            lblAvailableVersion.Location = new Point(20, 42);
            lblAvailableVersion.Name = "lblAvailableVersion";
            lblAvailableVersion.Size = new Size(100, 17);
            lblAvailableVersion.TabIndex = 2;
            lblAvailableVersion.Text = "Latest version:";
            // 
            // lblAvailableValue
            // 
            lblAvailableValue.AutoSize = true;
            lblAvailableValue.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold, GraphicsUnit.Point);
            lblAvailableValue.ForeColor = Color.FromArgb(0, 150, 80);
            lblAvailableValue.Location = new Point(130, 42);
            lblAvailableValue.Name = "lblAvailableValue";
            lblAvailableValue.Size = new Size(80, 17);
            lblAvailableValue.TabIndex = 3;
            lblAvailableValue.Text = "2026.007.13";
            // 
            // progressBar
            // 
            progressBar.Location = new Point(20, 75);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(300, 20);
            progressBar.TabIndex = 4;
            progressBar.Visible = false;
            // 
            // lblStatus
            // 
            lblStatus.AutoSize = true;
            lblStatus.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            lblStatus.ForeColor = Color.FromArgb(80, 80, 80);
            lblStatus.Location = new Point(20, 100);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(0, 15);
            lblStatus.TabIndex = 5;
            // 
            // panelButtons
            // 
            panelButtons.BackColor = Color.FromArgb(245, 245, 250);
            panelButtons.Controls.Add(btnLater);
            panelButtons.Controls.Add(btnInstall);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Location = new Point(0, 180);
            panelButtons.Name = "panelButtons";
            panelButtons.Padding = new Padding(15, 10, 15, 10);
            panelButtons.Size = new Size(340, 55);
            panelButtons.TabIndex = 2;
            // 
            // btnInstall
            // 
            btnInstall.BackColor = Color.FromArgb(56, 56, 116);
            btnInstall.Cursor = Cursors.Hand;
            btnInstall.FlatAppearance.BorderSize = 0;
            btnInstall.FlatStyle = FlatStyle.Flat;
            btnInstall.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold, GraphicsUnit.Point);
            btnInstall.ForeColor = Color.White;
            btnInstall.Location = new Point(125, 10);
            btnInstall.Name = "btnInstall";
            btnInstall.Size = new Size(120, 35);
            btnInstall.TabIndex = 0;
            btnInstall.Text = "Install Update";
            btnInstall.UseVisualStyleBackColor = false;
            btnInstall.Click += btnInstall_Click;
            // 
            // btnLater
            // 
            btnLater.BackColor = Color.White;
            btnLater.Cursor = Cursors.Hand;
            btnLater.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
            btnLater.FlatStyle = FlatStyle.Flat;
            btnLater.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);
            btnLater.ForeColor = Color.FromArgb(80, 80, 80);
            btnLater.Location = new Point(255, 10);
            btnLater.Name = "btnLater";
            btnLater.Size = new Size(70, 35);
            btnLater.TabIndex = 1;
            btnLater.Text = "Later";
            btnLater.UseVisualStyleBackColor = false;
            btnLater.Click += btnLater_Click;
            // 
            // UpdateAvailableForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(340, 235);
            Controls.Add(panelContent);
            Controls.Add(panelButtons);
            Controls.Add(panelHeader);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UpdateAvailableForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "valdetor Desktop";
            TopMost = true;
            panelHeader.ResumeLayout(false);
            panelContent.ResumeLayout(false);
            panelContent.PerformLayout();
            panelButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
