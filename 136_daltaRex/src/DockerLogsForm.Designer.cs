namespace daltaRex
{
    partial class DockerLogsForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelTail;
        private System.Windows.Forms.ComboBox comboTail;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.TextBox textBoxLogs;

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
            labelTail = new System.Windows.Forms.Label();
            comboTail = new System.Windows.Forms.ComboBox();
            buttonRefresh = new System.Windows.Forms.Button();
            buttonClose = new System.Windows.Forms.Button();
            textBoxLogs = new System.Windows.Forms.TextBox();
            SuspendLayout();

            // labelTail
            labelTail.AutoSize = true;
            labelTail.Location = new System.Drawing.Point(12, 14);
            labelTail.Text = "Tail lines:";

            // comboTail
            comboTail.Location = new System.Drawing.Point(78, 11);
            comboTail.Size = new System.Drawing.Size(80, 23);
            comboTail.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboTail.Items.AddRange(new object[] { "100", "500", "2000", "10000" });
            comboTail.SelectedIndex = 1;

            // buttonRefresh
            buttonRefresh.Location = new System.Drawing.Point(170, 9);
            buttonRefresh.Size = new System.Drawing.Size(90, 26);
            buttonRefresh.Text = "Refresh";
            buttonRefresh.UseVisualStyleBackColor = true;
            buttonRefresh.Click += new System.EventHandler(buttonRefresh_Click);

            // buttonClose
            buttonClose.Location = new System.Drawing.Point(680, 9);
            buttonClose.Size = new System.Drawing.Size(80, 26);
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new System.EventHandler(buttonClose_Click);

            // textBoxLogs
            textBoxLogs.Location = new System.Drawing.Point(12, 44);
            textBoxLogs.Size = new System.Drawing.Size(748, 470);
            textBoxLogs.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                                 | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            textBoxLogs.Multiline = true;
            textBoxLogs.ReadOnly = true;
            textBoxLogs.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            textBoxLogs.WordWrap = false;
            textBoxLogs.Font = new System.Drawing.Font("Consolas", 9F);
            textBoxLogs.BackColor = System.Drawing.Color.Black;
            textBoxLogs.ForeColor = System.Drawing.Color.White;

            // Form
            ClientSize = new System.Drawing.Size(774, 526);
            Controls.Add(labelTail);
            Controls.Add(comboTail);
            Controls.Add(buttonRefresh);
            Controls.Add(buttonClose);
            Controls.Add(textBoxLogs);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(500, 300);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Load += new System.EventHandler(DockerLogsForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
