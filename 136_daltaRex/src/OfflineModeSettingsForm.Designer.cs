namespace daltaRex {
    partial class OfflineModeSettingsForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelCurrentStatusLabel = new System.Windows.Forms.Label();
            this.labelCurrentStatus = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelNewSetting = new System.Windows.Forms.Label();
            this.comboBoxOfflineMode = new System.Windows.Forms.ComboBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelWarning = new System.Windows.Forms.Panel();
            this.labelWarning = new System.Windows.Forms.Label();
            this.panelWarning.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.labelTitle.Location = new System.Drawing.Point(20, 15);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(220, 25);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Offline Mode Settings";
            // 
            // labelCurrentStatusLabel
            // 
            this.labelCurrentStatusLabel.AutoSize = true;
            this.labelCurrentStatusLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelCurrentStatusLabel.Location = new System.Drawing.Point(20, 55);
            this.labelCurrentStatusLabel.Name = "labelCurrentStatusLabel";
            this.labelCurrentStatusLabel.Size = new System.Drawing.Size(95, 15);
            this.labelCurrentStatusLabel.TabIndex = 1;
            this.labelCurrentStatusLabel.Text = "Current Status:";
            // 
            // labelCurrentStatus
            // 
            this.labelCurrentStatus.AutoSize = true;
            this.labelCurrentStatus.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelCurrentStatus.Location = new System.Drawing.Point(120, 55);
            this.labelCurrentStatus.Name = "labelCurrentStatus";
            this.labelCurrentStatus.Size = new System.Drawing.Size(60, 15);
            this.labelCurrentStatus.TabIndex = 2;
            this.labelCurrentStatus.Text = "Disabled";
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(20, 85);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(400, 80);
            this.labelDescription.TabIndex = 3;
            this.labelDescription.Text = "When Offline Mode is ENABLED, the following features are disabled:\r\n  - Automatic template synchronization\r\n  - Software update checks\r\n  - Global error logging to valdetor support\r\n  - Cloud-based AI/Copilot services";
            // 
            // labelNewSetting
            // 
            this.labelNewSetting.AutoSize = true;
            this.labelNewSetting.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelNewSetting.Location = new System.Drawing.Point(20, 180);
            this.labelNewSetting.Name = "labelNewSetting";
            this.labelNewSetting.Size = new System.Drawing.Size(82, 15);
            this.labelNewSetting.TabIndex = 4;
            this.labelNewSetting.Text = "Offline Mode:";
            // 
            // comboBoxOfflineMode
            // 
            this.comboBoxOfflineMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOfflineMode.FormattingEnabled = true;
            this.comboBoxOfflineMode.Items.AddRange(new object[] {
            "Enabled",
            "Disabled"});
            this.comboBoxOfflineMode.Location = new System.Drawing.Point(110, 177);
            this.comboBoxOfflineMode.Name = "comboBoxOfflineMode";
            this.comboBoxOfflineMode.Size = new System.Drawing.Size(150, 23);
            this.comboBoxOfflineMode.TabIndex = 5;
            // 
            // panelWarning
            // 
            this.panelWarning.BackColor = System.Drawing.Color.LightYellow;
            this.panelWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelWarning.Controls.Add(this.labelWarning);
            this.panelWarning.Location = new System.Drawing.Point(20, 215);
            this.panelWarning.Name = "panelWarning";
            this.panelWarning.Size = new System.Drawing.Size(400, 45);
            this.panelWarning.TabIndex = 6;
            // 
            // labelWarning
            // 
            this.labelWarning.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelWarning.ForeColor = System.Drawing.Color.DarkOrange;
            this.labelWarning.Location = new System.Drawing.Point(0, 0);
            this.labelWarning.Name = "labelWarning";
            this.labelWarning.Padding = new System.Windows.Forms.Padding(5);
            this.labelWarning.Size = new System.Drawing.Size(398, 43);
            this.labelWarning.TabIndex = 0;
            this.labelWarning.Text = "WARNING: Changing this setting requires a service restart to take effect.";
            this.labelWarning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(240, 275);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(85, 30);
            this.buttonSave.TabIndex = 7;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(335, 275);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(85, 30);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // OfflineModeSettingsForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(440, 320);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.panelWarning);
            this.Controls.Add(this.comboBoxOfflineMode);
            this.Controls.Add(this.labelNewSetting);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelCurrentStatus);
            this.Controls.Add(this.labelCurrentStatusLabel);
            this.Controls.Add(this.labelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OfflineModeSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Offline Mode Settings";
            this.Load += new System.EventHandler(this.OfflineModeSettingsForm_Load);
            this.panelWarning.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelCurrentStatusLabel;
        private System.Windows.Forms.Label labelCurrentStatus;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelNewSetting;
        private System.Windows.Forms.ComboBox comboBoxOfflineMode;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panelWarning;
        private System.Windows.Forms.Label labelWarning;
    }
}
