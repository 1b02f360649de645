namespace dorroNix;

/// <summary>
/// Chooses the account the solvoVex service runs as: Local System, or a named account
/// (DOMAIN\User or a local user). The password is asked for when the configuration is applied.
/// </summary>
public class ServiceIdentityDialog : Form
{
	private readonly RadioButton radioLocalSystem = new RadioButton { Text = "Local System", Left = 20, Top = 48, Width = 340 };
	private readonly RadioButton radioCustom = new RadioButton { Text = "This account (DOMAIN\\User):", Left = 20, Top = 76, Width = 340 };
	private readonly TextBox textUsername = new TextBox { Left = 40, Top = 104, Width = 320 };
	private readonly Button buttonOk = new Button { Text = "OK", Left = 200, Top = 150, Width = 75 };
	private readonly Button buttonCancel = new Button { Text = "Cancel", Left = 285, Top = 150, DialogResult = DialogResult.Cancel, Width = 75 };

	public bool UseLocalSystem => radioLocalSystem.Checked;

	public string Username => textUsername.Text.Trim();

	public ServiceIdentityDialog(string servicePath, bool useLocalSystem, string currentUsername)
	{
		Text = "Service Identity";
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = MinimizeBox = false;
		StartPosition = FormStartPosition.CenterParent;
		ClientSize = new Size(380, 190);

		var labelPath = new Label { Text = $"Service: {servicePath}", Left = 20, Top = 16, Width = 340, AutoEllipsis = true };
		radioLocalSystem.Checked = useLocalSystem;
		radioCustom.Checked = !useLocalSystem;
		textUsername.Text = currentUsername ?? "";
		textUsername.Enabled = !useLocalSystem;
		radioCustom.CheckedChanged += (s, e) => textUsername.Enabled = radioCustom.Checked;
		buttonOk.Click += buttonOk_Click;

		Controls.AddRange(new Control[] { labelPath, radioLocalSystem, radioCustom, textUsername, buttonOk, buttonCancel });
		AcceptButton = buttonOk;
		CancelButton = buttonCancel;
	}

	private void buttonOk_Click(object sender, EventArgs e)
	{
		// A custom account needs a name; the dialog stays open until one is given.
		if (!UseLocalSystem && Username.Length == 0)
		{
			MessageBox.Show(this, "Enter the account name (DOMAIN\\User).", "Service Identity", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}

		DialogResult = DialogResult.OK;
		Close();
	}
}
