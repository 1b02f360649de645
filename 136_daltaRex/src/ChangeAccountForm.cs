using System;
using System.Windows.Forms;

namespace daltaRex
{
    /// <summary>
    /// Asks which account a Windows service or an IIS application pool should run as: the built-in system
    /// account, or a user with its password.
    /// </summary>
    public class ChangeAccountForm : Form
    {
        private readonly RadioButton radioLocalSystem = new RadioButton { Text = "Built-in system account", Left = 20, Top = 48, Width = 360 };
        private readonly RadioButton radioUser = new RadioButton { Text = "This account (DOMAIN\\User):", Left = 20, Top = 76, Width = 360 };
        private readonly TextBox textUsername = new TextBox { Left = 40, Top = 102, Width = 340 };
        private readonly Label labelPassword = new Label { Text = "Password:", Left = 40, Top = 132, Width = 340 };
        private readonly TextBox textPassword = new TextBox { Left = 40, Top = 150, Width = 340, UseSystemPasswordChar = true };
        private readonly Button buttonOk = new Button { Text = "OK", Left = 224, Top = 190, Width = 75 };
        private readonly Button buttonCancel = new Button { Text = "Cancel", Left = 305, Top = 190, Width = 75, DialogResult = DialogResult.Cancel };

        /// <param name="target">What the account is for, e.g. "Windows Service".</param>
        /// <param name="currentAccount">The account it runs as now.</param>
        /// <param name="isCurrentSystem">Whether that is a built-in system account.</param>
        public ChangeAccountForm(string target, string currentAccount, bool isCurrentSystem)
        {
            Text = "Change Account - " + target;
            ClientSize = new System.Drawing.Size(400, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            var labelCurrent = new Label { Text = "Current account: " + ServiceAccountHelper.FormatAccountForDisplay(currentAccount), Left = 20, Top = 16, Width = 360 };
            Controls.AddRange(new Control[] { labelCurrent, radioLocalSystem, radioUser, textUsername, labelPassword, textPassword, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            radioLocalSystem.Checked = isCurrentSystem;
            radioUser.Checked = !isCurrentSystem;
            if (!isCurrentSystem)
                textUsername.Text = currentAccount;
            radioUser.CheckedChanged += (_, _) => UpdateEnabled();
            buttonOk.Click += buttonOk_Click;
            UpdateEnabled();
        }

        /// <summary>True when the built-in system account was chosen.</summary>
        public bool UseLocalSystem => radioLocalSystem.Checked;

        public string Username => textUsername.Text.Trim();

        public string Password => textPassword.Text;

        private void UpdateEnabled()
        {
            textUsername.Enabled = radioUser.Checked;
            textPassword.Enabled = radioUser.Checked;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // A user account needs its name and password; the system account needs neither.
            if (radioUser.Checked && (Username.Length == 0 || Password.Length == 0))
            {
                MessageBox.Show(this, "Please enter the account name and its password.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
