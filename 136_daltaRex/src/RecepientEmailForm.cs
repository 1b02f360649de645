/*
 * Modal dialog that asks for one address and hands it back through RecipientEmail when the user
 * presses OK.
 */
using System;
using System.Windows.Forms;

namespace daltaRex {
    public partial class RecepientEmailForm : Form {
        public string RecipientEmail { get; set; }

        public RecepientEmailForm() {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, EventArgs e) {
            // Only empty text is rejected; whitespace or a malformed address passes.
            if (string.IsNullOrEmpty(textBoxRecipientEmail.Text)) {
                MessageBox.Show(this, "Please enter a recipient email address.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            RecipientEmail = textBoxRecipientEmail.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

    }
}
