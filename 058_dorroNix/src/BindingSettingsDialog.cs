/*
 * Modal dialog for choosing HTTP or HTTPS, a hostname and, for HTTPS, a certificate, then writing
 * them to the cyraNex site through IISInstallHelper.UpdateSiteBinding. The constructor pre-fills
 * the controls and loads certificates from CertificateHelper. Each protocol, hostname or radio
 * change re-runs UpdateCertificateControlsState, which keeps self-signed certificates limited to
 * localhost. DialogResult becomes OK only after validation passes and the binding write succeeds.
 */
using System;
using System.Windows.Forms;
using valdetor.SuperLogging;

namespace dorroNix;

public partial class BindingSettingsDialog : Form
{
	private readonly string _websitePath;

	public bool UseHttps
	{
		get
		{
			// Index 1 is the HTTPS entry in the designer's item order, so reordering those items
			// changes this property and Port.
			return ((ListControl)comboBoxProtocol).SelectedIndex == 1;
		}
	}

	public string Hostname
	{
		get
		{
			return ((Control)textBoxHostname).Text.Trim();
		}
	}

	public int Port
	{
		get
		{
			// Port depends only on the protocol, so a custom port passed to the constructor is
			// never returned.
			if (!UseHttps)
			{
				return 80;
			}
			return 443;
		}
	}

	public bool UseSelfSigned
	{
		get
		{
			return radioButtonSelfSigned.Checked;
		}
	}

	public string SelectedCertificateThumbprint
	{
		get
		{
			// Returns null for HTTP, for the self-signed choice, or when no certificate is
			// selected in the list.
			if (!UseHttps || radioButtonSelfSigned.Checked)
			{
				return null;
			}
			return (comboBoxCertificates.SelectedItem as CertificateHelper.CertificateInfo)?.Thumbprint;
		}
	}

	public BindingSettingsDialog(string websitePath, string currentHostname, int currentPort, string currentCertThumbprint, bool useHttps = true)
	{
		_websitePath = websitePath;
		InitializeComponent();
		((Control)textBoxHostname).Text = currentHostname;
		// useHttps defaults to true, so HTTP is chosen only when the caller passes false and the
		// port isn't 443. These assignments already fire change handlers; the explicit update
		// after loading certificates makes the final state reflect the loaded list.
		if (useHttps || currentPort == 443)
		{
			((ListControl)comboBoxProtocol).SelectedIndex = 1;
		}
		else
		{
			((ListControl)comboBoxProtocol).SelectedIndex = 0;
		}
		LoadCertificates(currentCertThumbprint);
		UpdateCertificateControlsState();
	}

	private void LoadCertificates(string currentCertThumbprint)
	{
		comboBoxCertificates.Items.Clear();
		try
		{
			foreach (CertificateHelper.CertificateInfo availableCertificate in CertificateHelper.GetAvailableCertificates())
			{
				comboBoxCertificates.Items.Add(availableCertificate);
				// Thumbprints are compared case-insensitively. A match also switches to the
				// existing-certificate radio; otherwise the self-signed default stays checked.
				if (!string.IsNullOrEmpty(currentCertThumbprint) && availableCertificate.Thumbprint.Equals(currentCertThumbprint, StringComparison.OrdinalIgnoreCase))
				{
					comboBoxCertificates.SelectedItem = availableCertificate;
					radioButtonExistingCert.Checked = true;
				}
			}
			// With no match, the first certificate (the one expiring last) is preselected without
			// changing the radio choice.
			if (comboBoxCertificates.Items.Count > 0 && ((ListControl)comboBoxCertificates).SelectedIndex < 0)
			{
				((ListControl)comboBoxCertificates).SelectedIndex = 0;
			}
		}
		catch (Exception ex)
		{
			Log.Warning("Could not load certificates: " + ex.Message);
		}
	}

	private void UpdateCertificateControlsState()
	{
		bool useHttps = UseHttps;
		bool isLocalhost = ((Control)textBoxHostname).Text.Trim().Equals("localhost", StringComparison.OrdinalIgnoreCase);
		((Control)groupBoxCertificate).Visible = useHttps;
		if (useHttps)
		{
			((Control)radioButtonSelfSigned).Enabled = isLocalhost;
			// Forcing the other radio fires CheckedChanged and re-enters this method once, and
			// that pass sees the existing radio checked and stops. For example, hostname
			// example.com with self-signed checked ends with the existing radio checked and the
			// list enabled.
			if (!isLocalhost && radioButtonSelfSigned.Checked)
			{
				radioButtonExistingCert.Checked = true;
			}
			((Control)comboBoxCertificates).Enabled = radioButtonExistingCert.Checked;
			((Control)labelSelfSignedNote).Visible = isLocalhost;
		}
	}

	private void comboBoxProtocol_SelectedIndexChanged(object sender, EventArgs e)
	{
		UpdateCertificateControlsState();
	}

	private void textBoxHostname_TextChanged(object sender, EventArgs e)
	{
		UpdateCertificateControlsState();
	}

	private void radioButtonSelfSigned_CheckedChanged(object sender, EventArgs e)
	{
		UpdateCertificateControlsState();
	}

	private void radioButtonExistingCert_CheckedChanged(object sender, EventArgs e)
	{
		UpdateCertificateControlsState();
	}

	private void buttonOK_Click(object sender, EventArgs e)
	{
		if (string.IsNullOrWhiteSpace(((Control)textBoxHostname).Text))
		{
			MessageBox.Show("Hostname cannot be empty.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			((Control)textBoxHostname).Focus();
		}
		else if (UseHttps && radioButtonExistingCert.Checked && comboBoxCertificates.SelectedItem == null)
		{
			MessageBox.Show("Please select a certificate.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		else
		{
			try
			{
				// The buttons are disabled while the certificate and binding work runs, and the
				// finally block restores them even after an early return.
				Cursor = Cursors.WaitCursor;
				((Control)buttonOK).Enabled = false;
				((Control)buttonCancel).Enabled = false;
				string thumbprint = null;
				if (UseHttps)
				{
					if (UseSelfSigned)
					{
						// Reached only for localhost, because the self-signed radio is forced off
						// for other hostnames. The helper reuses or creates a localhost
						// certificate and ignores Hostname.
						thumbprint = CertificateHelper.GetOrCreateLocalhostCertificate();
						if (string.IsNullOrEmpty(thumbprint))
						{
							MessageBox.Show("Failed to create self-signed certificate.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return;
						}
					}
					else
					{
						thumbprint = SelectedCertificateThumbprint;
					}
				}
				if (!IISInstallHelper.UpdateSiteBinding("cyraNex", Hostname, Port, thumbprint))
				{
					MessageBox.Show("Failed to update IIS binding. Check the log for details.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				string scheme = UseHttps ? "https" : "http";
				Log.Information($"Binding updated: {scheme}://{Hostname}:{Port}/" + (UseHttps ? (" with certificate " + thumbprint) : ""));
				base.DialogResult = DialogResult.OK;
				Close();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error applying binding settings");
				MessageBox.Show("Error applying settings: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				Cursor = Cursors.Default;
				((Control)buttonOK).Enabled = true;
				((Control)buttonCancel).Enabled = true;
			}
		}
	}

	private void buttonCancel_Click(object sender, EventArgs e)
	{
		base.DialogResult = DialogResult.Cancel;
		Close();
	}
}
