namespace galviZa
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            webViewMain = new Microsoft.Web.WebView2.WinForms.WebView2();
            textBoxUrl = new TextBox();
            panelUrl = new Panel();
            buttonClose = new Button();
            button1 = new Button();
            buttonRefresh = new Button();
            buttonBack = new Button();
            panelBrowser = new Panel();
            pictureBoxLoading = new PictureBox();
            timerLoadForm = new System.Windows.Forms.Timer(components);
            contextMenuStrip1 = new ContextMenuStrip(components);
            toolStripMenuItem1 = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripMenuItem();
            timerTurnOffMenu = new System.Windows.Forms.Timer(components);
            ((System.ComponentModel.ISupportInitialize)webViewMain).BeginInit();
            panelUrl.SuspendLayout();
            panelBrowser.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxLoading).BeginInit();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // webViewMain
            // 
            webViewMain.AllowExternalDrop = true;
            webViewMain.BackColor = SystemColors.Control;
            webViewMain.CreationProperties = null;
            webViewMain.DefaultBackgroundColor = Color.White;
            webViewMain.Dock = DockStyle.Fill;
            webViewMain.Location = new Point(0, 0);
            webViewMain.Margin = new Padding(3, 2, 3, 2);
            webViewMain.Name = "webViewMain";
            webViewMain.Size = new Size(1225, 671);
            webViewMain.TabIndex = 0;
            webViewMain.ZoomFactor = 1D;
            webViewMain.NavigationCompleted += webViewMain_NavigationCompleted;
            webViewMain.SourceChanged += webViewMain_SourceChanged;
            // 
            // textBoxUrl
            // 
            textBoxUrl.Location = new Point(99, 3);
            textBoxUrl.Margin = new Padding(3, 2, 3, 2);
            textBoxUrl.Name = "textBoxUrl";
            textBoxUrl.Size = new Size(551, 23);
            textBoxUrl.TabIndex = 2;
            textBoxUrl.Text = "http://localhost:4330";
            // 
            // panelUrl
            // 
            panelUrl.BackColor = SystemColors.ActiveCaption;
            panelUrl.Controls.Add(buttonClose);
            panelUrl.Controls.Add(button1);
            panelUrl.Controls.Add(buttonRefresh);
            panelUrl.Controls.Add(buttonBack);
            panelUrl.Controls.Add(textBoxUrl);
            panelUrl.Dock = DockStyle.Top;
            panelUrl.Location = new Point(0, 0);
            panelUrl.Name = "panelUrl";
            panelUrl.Size = new Size(1225, 29);
            panelUrl.TabIndex = 3;
            panelUrl.Visible = false;
            // 
            // buttonClose
            // 
            buttonClose.Location = new Point(1138, 0);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(75, 23);
            buttonClose.TabIndex = 8;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            button1.Location = new Point(752, 2);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 7;
            button1.Text = "...";
            button1.UseVisualStyleBackColor = true;
            // 
            // buttonRefresh
            // 
            buttonRefresh.Location = new Point(51, 4);
            buttonRefresh.Name = "buttonRefresh";
            buttonRefresh.Size = new Size(42, 23);
            buttonRefresh.TabIndex = 6;
            buttonRefresh.Text = "@";
            buttonRefresh.UseVisualStyleBackColor = true;
            buttonRefresh.Click += buttonRefresh_Click;
            // 
            // buttonBack
            // 
            buttonBack.Location = new Point(3, 4);
            buttonBack.Name = "buttonBack";
            buttonBack.Size = new Size(42, 23);
            buttonBack.TabIndex = 6;
            buttonBack.Text = "<-";
            buttonBack.UseVisualStyleBackColor = true;
            buttonBack.Click += buttonBack_Click;
            // 
            // panelBrowser
            // 
            panelBrowser.Controls.Add(pictureBoxLoading);
            panelBrowser.Controls.Add(webViewMain);
            panelBrowser.Dock = DockStyle.Fill;
            panelBrowser.Location = new Point(0, 29);
            panelBrowser.Name = "panelBrowser";
            panelBrowser.Size = new Size(1225, 671);
            panelBrowser.TabIndex = 4;
            // 
            // pictureBoxLoading
            // 
            pictureBoxLoading.BackColor = Color.White;
            pictureBoxLoading.Dock = DockStyle.Fill;
            pictureBoxLoading.Image = Properties.Resources.loading___small;
            pictureBoxLoading.Location = new Point(0, 0);
            pictureBoxLoading.Name = "pictureBoxLoading";
            pictureBoxLoading.Size = new Size(1225, 671);
            pictureBoxLoading.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBoxLoading.TabIndex = 1;
            pictureBoxLoading.TabStop = false;
            // 
            // timerLoadForm
            // 
            timerLoadForm.Enabled = true;
            timerLoadForm.Interval = 60;
            timerLoadForm.Tick += timerLoadForm_Tick;
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { toolStripMenuItem1, toolStripMenuItem2 });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(181, 48);
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(180, 22);
            toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(180, 22);
            toolStripMenuItem2.Text = "toolStripMenuItem2";
            // 
            // timerTurnOffMenu
            // 
            timerTurnOffMenu.Enabled = true;
            timerTurnOffMenu.Interval = 1000;
            timerTurnOffMenu.Tick += timerTurnOffMenu_Tick;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1225, 700);
            Controls.Add(panelBrowser);
            Controls.Add(panelUrl);
            HelpButton = true;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(3, 2, 3, 2);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "valdetor SyvoNo";
            WindowState = FormWindowState.Maximized;
            FormClosed += MainForm_FormClosed;
            Load += MainForm_Load;
            ((System.ComponentModel.ISupportInitialize)webViewMain).EndInit();
            panelUrl.ResumeLayout(false);
            panelUrl.PerformLayout();
            panelBrowser.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBoxLoading).EndInit();
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private Microsoft.Web.WebView2.WinForms.WebView2 webViewMain;
        private TextBox textBoxUrl;
        private Panel panelUrl;
        private Panel panelBrowser;
        private System.Windows.Forms.Timer timerLoadForm;
        private Button buttonRefresh;
        private Button buttonBack;
        private Button button1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private Button buttonClose;
        private System.Windows.Forms.Timer timerTurnOffMenu;
        private PictureBox pictureBoxLoading;
    }
}
