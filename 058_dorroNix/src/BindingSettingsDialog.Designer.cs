using System.Drawing;
using System.Windows.Forms;

namespace dorroNix;

public partial class BindingSettingsDialog
{
	private System.ComponentModel.IContainer components = null;

	private Label labelProtocol;

	private ComboBox comboBoxProtocol;

	private Label labelHostname;

	private TextBox textBoxHostname;

	private GroupBox groupBoxCertificate;

	private RadioButton radioButtonSelfSigned;

	private RadioButton radioButtonExistingCert;

	private ComboBox comboBoxCertificates;

	private Label labelSelfSignedNote;

	private Button buttonOK;

	private Button buttonCancel;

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
		labelProtocol = new Label();
		comboBoxProtocol = new ComboBox();
		labelHostname = new Label();
		textBoxHostname = new TextBox();
		groupBoxCertificate = new GroupBox();
		radioButtonSelfSigned = new RadioButton();
		radioButtonExistingCert = new RadioButton();
		comboBoxCertificates = new ComboBox();
		labelSelfSignedNote = new Label();
		buttonOK = new Button();
		buttonCancel = new Button();
		groupBoxCertificate.SuspendLayout();
		SuspendLayout();
		// labelProtocol
		labelProtocol.AutoSize = true;
		labelProtocol.Location = new Point(20, 25);
		labelProtocol.Text = "Protocol:";
		// comboBoxProtocol
		comboBoxProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
		comboBoxProtocol.Location = new Point(90, 22);
		comboBoxProtocol.Size = new Size(120, 23);
		comboBoxProtocol.Items.AddRange(new object[] { "HTTP (Port 80)", "HTTPS (Port 443)" });
		comboBoxProtocol.SelectedIndex = 0;
		comboBoxProtocol.SelectedIndexChanged += comboBoxProtocol_SelectedIndexChanged;
		// labelHostname
		labelHostname.AutoSize = true;
		labelHostname.Location = new Point(230, 25);
		labelHostname.Text = "Hostname:";
		// textBoxHostname
		textBoxHostname.Location = new Point(300, 22);
		textBoxHostname.Size = new Size(120, 23);
		textBoxHostname.Text = "localhost";
		textBoxHostname.TextChanged += textBoxHostname_TextChanged;
		// groupBoxCertificate
		groupBoxCertificate.Controls.Add(radioButtonSelfSigned);
		groupBoxCertificate.Controls.Add(radioButtonExistingCert);
		groupBoxCertificate.Controls.Add(comboBoxCertificates);
		groupBoxCertificate.Controls.Add(labelSelfSignedNote);
		groupBoxCertificate.Location = new Point(20, 60);
		groupBoxCertificate.Size = new Size(400, 130);
		groupBoxCertificate.Text = "SSL Certificate";
		// radioButtonSelfSigned
		radioButtonSelfSigned.AutoSize = true;
		radioButtonSelfSigned.Checked = true;
		radioButtonSelfSigned.Location = new Point(15, 25);
		radioButtonSelfSigned.TabStop = true;
		radioButtonSelfSigned.Text = "Create self-signed certificate (testing)";
		radioButtonSelfSigned.CheckedChanged += radioButtonSelfSigned_CheckedChanged;
		// radioButtonExistingCert
		radioButtonExistingCert.AutoSize = true;
		radioButtonExistingCert.Location = new Point(15, 50);
		radioButtonExistingCert.Text = "Use existing:";
		radioButtonExistingCert.CheckedChanged += radioButtonExistingCert_CheckedChanged;
		// comboBoxCertificates
		comboBoxCertificates.DropDownStyle = ComboBoxStyle.DropDownList;
		comboBoxCertificates.Enabled = false;
		comboBoxCertificates.Location = new Point(15, 75);
		comboBoxCertificates.Size = new Size(370, 23);
		// labelSelfSignedNote
		labelSelfSignedNote.AutoSize = true;
		labelSelfSignedNote.ForeColor = Color.Gray;
		labelSelfSignedNote.Location = new Point(15, 105);
		labelSelfSignedNote.Text = "(Self-signed certificates are only available for localhost)";
		// buttonOK
		buttonOK.Location = new Point(255, 205);
		buttonOK.Size = new Size(80, 28);
		buttonOK.Text = "OK";
		buttonOK.Click += buttonOK_Click;
		// buttonCancel
		buttonCancel.Location = new Point(340, 205);
		buttonCancel.Size = new Size(80, 28);
		buttonCancel.Text = "Cancel";
		buttonCancel.Click += buttonCancel_Click;
		// BindingSettingsDialog
		AutoScaleDimensions = new SizeF(7f, 15f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(440, 250);
		Controls.Add(labelProtocol);
		Controls.Add(comboBoxProtocol);
		Controls.Add(labelHostname);
		Controls.Add(textBoxHostname);
		Controls.Add(groupBoxCertificate);
		Controls.Add(buttonOK);
		Controls.Add(buttonCancel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Binding Settings";
		groupBoxCertificate.ResumeLayout(false);
		groupBoxCertificate.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
