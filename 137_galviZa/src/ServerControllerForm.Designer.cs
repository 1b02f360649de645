namespace galviZa
{
	partial class ServerControllerForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonLoading = new System.Windows.Forms.Button();
			this.checkBoxHideWindow = new System.Windows.Forms.CheckBox();
			this.buttonEndServer = new System.Windows.Forms.Button();
			this.buttonStartServer = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonLoading
			// 
			this.buttonLoading.Location = new System.Drawing.Point( 23, 31 );
			this.buttonLoading.Name = "buttonLoading";
			this.buttonLoading.Size = new System.Drawing.Size( 104, 23 );
			this.buttonLoading.TabIndex = 9;
			this.buttonLoading.Text = "Loading...";
			this.buttonLoading.UseVisualStyleBackColor = true;
			this.buttonLoading.Click += new System.EventHandler( this.buttonLoading_Click );
			// 
			// checkBoxHideWindow
			// 
			this.checkBoxHideWindow.AutoSize = true;
			this.checkBoxHideWindow.Checked = true;
			this.checkBoxHideWindow.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxHideWindow.Location = new System.Drawing.Point( 23, 101 );
			this.checkBoxHideWindow.Name = "checkBoxHideWindow";
			this.checkBoxHideWindow.Size = new System.Drawing.Size( 98, 19 );
			this.checkBoxHideWindow.TabIndex = 8;
			this.checkBoxHideWindow.Text = "Hide Window";
			this.checkBoxHideWindow.UseVisualStyleBackColor = true;
			// 
			// buttonEndServer
			// 
			this.buttonEndServer.Location = new System.Drawing.Point( 23, 147 );
			this.buttonEndServer.Name = "buttonEndServer";
			this.buttonEndServer.Size = new System.Drawing.Size( 149, 23 );
			this.buttonEndServer.TabIndex = 6;
			this.buttonEndServer.Text = "End Server";
			this.buttonEndServer.UseVisualStyleBackColor = true;
			this.buttonEndServer.Click += new System.EventHandler( this.buttonEndServer_Click );
			// 
			// buttonStartServer
			// 
			this.buttonStartServer.Location = new System.Drawing.Point( 23, 72 );
			this.buttonStartServer.Name = "buttonStartServer";
			this.buttonStartServer.Size = new System.Drawing.Size( 104, 23 );
			this.buttonStartServer.TabIndex = 7;
			this.buttonStartServer.Text = "Start Server";
			this.buttonStartServer.UseVisualStyleBackColor = true;
			this.buttonStartServer.Click += new System.EventHandler( this.buttonStartServer_Click );
			// 
			// ServerControllerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 7F, 15F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 519, 223 );
			this.Controls.Add( this.buttonLoading );
			this.Controls.Add( this.checkBoxHideWindow );
			this.Controls.Add( this.buttonEndServer );
			this.Controls.Add( this.buttonStartServer );
			this.Name = "ServerControllerForm";
			this.Text = "ServerControllerForm";
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.Button buttonLoading;
		private System.Windows.Forms.CheckBox checkBoxHideWindow;
		private System.Windows.Forms.Button buttonEndServer;
		private System.Windows.Forms.Button buttonStartServer;
	}
}
