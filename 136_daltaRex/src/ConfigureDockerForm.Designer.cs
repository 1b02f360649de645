namespace daltaRex
{
    partial class ConfigureDockerForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelStateLabel = new System.Windows.Forms.Label();
            this.labelStateValue = new System.Windows.Forms.Label();
            this.labelMessage = new System.Windows.Forms.Label();
            this.groupBoxStages = new System.Windows.Forms.GroupBox();
            this.panelStages = new System.Windows.Forms.Panel();
            this.buttonPrimary = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelOutputLabel = new System.Windows.Forms.Label();
            this.textBoxOutput = new System.Windows.Forms.TextBox();
            this.linkHelp = new System.Windows.Forms.LinkLabel();
            this.groupBoxStages.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.labelTitle.Location = new System.Drawing.Point(15, 12);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(160, 21);
            this.labelTitle.Text = "Configure Docker";
            // 
            // linkHelp
            // 
            this.linkHelp.AutoSize = true;
            this.linkHelp.Location = new System.Drawing.Point(800, 18);
            this.linkHelp.Name = "linkHelp";
            this.linkHelp.Size = new System.Drawing.Size(50, 15);
            this.linkHelp.TabStop = true;
            this.linkHelp.Text = "Help...";
            this.linkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkHelp_LinkClicked);
            // 
            // labelStateLabel
            // 
            this.labelStateLabel.AutoSize = true;
            this.labelStateLabel.Location = new System.Drawing.Point(15, 45);
            this.labelStateLabel.Name = "labelStateLabel";
            this.labelStateLabel.Size = new System.Drawing.Size(40, 15);
            this.labelStateLabel.Text = "State:";
            // 
            // labelStateValue
            // 
            this.labelStateValue.AutoSize = true;
            this.labelStateValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelStateValue.Location = new System.Drawing.Point(60, 45);
            this.labelStateValue.Name = "labelStateValue";
            this.labelStateValue.Size = new System.Drawing.Size(70, 15);
            this.labelStateValue.Text = "Detecting...";
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = false;
            this.labelMessage.Location = new System.Drawing.Point(15, 64);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(840, 35);
            this.labelMessage.Text = "";
            // 
            // groupBoxStages
            // 
            this.groupBoxStages.Controls.Add(this.panelStages);
            this.groupBoxStages.Location = new System.Drawing.Point(15, 105);
            this.groupBoxStages.Name = "groupBoxStages";
            this.groupBoxStages.Size = new System.Drawing.Size(840, 205);
            this.groupBoxStages.TabStop = false;
            this.groupBoxStages.Text = "Stages";
            // 
            // panelStages
            // 
            this.panelStages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelStages.Padding = new System.Windows.Forms.Padding(8);
            // 
            // buttonPrimary
            // 
            this.buttonPrimary.Location = new System.Drawing.Point(15, 320);
            this.buttonPrimary.Name = "buttonPrimary";
            this.buttonPrimary.Size = new System.Drawing.Size(220, 32);
            this.buttonPrimary.Text = "Detecting...";
            this.buttonPrimary.UseVisualStyleBackColor = true;
            this.buttonPrimary.Enabled = false;
            this.buttonPrimary.Click += new System.EventHandler(this.buttonPrimary_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(245, 320);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(120, 32);
            this.buttonRefresh.Text = "Re-detect";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(770, 320);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(85, 32);
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // labelOutputLabel
            // 
            this.labelOutputLabel.AutoSize = true;
            this.labelOutputLabel.Location = new System.Drawing.Point(15, 360);
            this.labelOutputLabel.Name = "labelOutputLabel";
            this.labelOutputLabel.Size = new System.Drawing.Size(50, 15);
            this.labelOutputLabel.Text = "Output:";
            // 
            // textBoxOutput
            // 
            this.textBoxOutput.Font = new System.Drawing.Font("Consolas", 9F);
            this.textBoxOutput.Location = new System.Drawing.Point(15, 380);
            this.textBoxOutput.Multiline = true;
            this.textBoxOutput.Name = "textBoxOutput";
            this.textBoxOutput.ReadOnly = true;
            this.textBoxOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxOutput.Size = new System.Drawing.Size(840, 160);
            this.textBoxOutput.WordWrap = false;
            // 
            // ConfigureDockerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(870, 555);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.linkHelp);
            this.Controls.Add(this.labelStateLabel);
            this.Controls.Add(this.labelStateValue);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.groupBoxStages);
            this.Controls.Add(this.buttonPrimary);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.labelOutputLabel);
            this.Controls.Add(this.textBoxOutput);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureDockerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Docker";
            this.Load += new System.EventHandler(this.ConfigureDockerForm_Load);
            this.groupBoxStages.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelStateLabel;
        private System.Windows.Forms.Label labelStateValue;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.GroupBox groupBoxStages;
        private System.Windows.Forms.Panel panelStages;
        private System.Windows.Forms.Button buttonPrimary;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelOutputLabel;
        private System.Windows.Forms.TextBox textBoxOutput;
        private System.Windows.Forms.LinkLabel linkHelp;
    }
}
