namespace galviZa
{
    partial class TestForm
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
			menuStrip1 = new System.Windows.Forms.MenuStrip();
			panel1 = new System.Windows.Forms.Panel();
			toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
			statusStrip1 = new System.Windows.Forms.StatusStrip();
			toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			menuStrip1.SuspendLayout();
			panel1.SuspendLayout();
			toolStripContainer1.SuspendLayout();
			SuspendLayout();
			// 
			// menuStrip1
			// 
			menuStrip1.Dock = System.Windows.Forms.DockStyle.None;
			menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripMenuItem1 });
			menuStrip1.Location = new System.Drawing.Point(41, 47);
			menuStrip1.Name = "menuStrip1";
			menuStrip1.Size = new System.Drawing.Size(133, 24);
			menuStrip1.TabIndex = 0;
			menuStrip1.Text = "Settings";
			// 
			// panel1
			// 
			panel1.Controls.Add(menuStrip1);
			panel1.Location = new System.Drawing.Point(107, 68);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(200, 100);
			panel1.TabIndex = 1;
			// 
			// toolStripMenuItem1
			// 
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new System.Drawing.Size(125, 20);
			toolStripMenuItem1.Text = "toolStripMenuItem1";
			// 
			// contextMenuStrip1
			// 
			contextMenuStrip1.Name = "contextMenuStrip1";
			contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
			// 
			// statusStrip1
			// 
			statusStrip1.Location = new System.Drawing.Point(0, 428);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.Size = new System.Drawing.Size(800, 22);
			statusStrip1.TabIndex = 3;
			statusStrip1.Text = "statusStrip1";
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(150, 150);
			toolStripContainer1.Location = new System.Drawing.Point(378, 101);
			toolStripContainer1.Name = "toolStripContainer1";
			toolStripContainer1.Size = new System.Drawing.Size(150, 175);
			toolStripContainer1.TabIndex = 4;
			toolStripContainer1.Text = "toolStripContainer1";
			// 
			// TestForm
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(800, 450);
			Controls.Add(toolStripContainer1);
			Controls.Add(statusStrip1);
			Controls.Add(panel1);
			MainMenuStrip = menuStrip1;
			Name = "TestForm";
			Text = "TestForm";
			menuStrip1.ResumeLayout(false);
			menuStrip1.PerformLayout();
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			toolStripContainer1.ResumeLayout(false);
			toolStripContainer1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
        }

        #endregion

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
	}
}
