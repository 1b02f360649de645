/*
 * Runs a three-step offline license activation dialog: the user enters a key and saves a request
 * file, is sent to a web portal to exchange it, then picks the returned response file to activate.
 * Each step lives in its own stacked panel, and finishing a step disables the current panel and
 * reveals the next, so the steps run in order and cannot be revisited. The request and activation
 * work is handed to LicenseHelper. The form reports success by closing with DialogResult.OK.
 */
using valdetor.Engine.Licensing;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace galviZa.License
{
    /// <summary>
    /// Form for activating a license offline using request/response files
    /// </summary>
    public class OfflineLicenseForm : Form
    {
        /// <summary>
        /// Path returned by LicenseHelper for the generated request file; it stays null until step
        /// 1 succeeds and is used only for display.
        /// </summary>
        private string _requestFilePath;

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container only on explicit disposal; the null check skips it while
        /// no container exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Panels 2 and 3 and the request-path label start hidden, and the click handlers reveal
        /// them later. Cancel is also the form's CancelButton, so Escape closes the dialog with
        /// DialogResult.Cancel at any step.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfflineLicenseForm));
            this.panelStep1 = new System.Windows.Forms.Panel();
            this.labelStep1Description = new System.Windows.Forms.Label();
            this.buttonGenerateRequest = new System.Windows.Forms.Button();
            this.textBoxLicenseKey = new System.Windows.Forms.TextBox();
            this.labelLicenseKey = new System.Windows.Forms.Label();
            this.labelStep1Title = new System.Windows.Forms.Label();
            this.panelStep2 = new System.Windows.Forms.Panel();
            this.buttonContinueToStep3 = new System.Windows.Forms.Button();
            this.labelRequestFilePath = new System.Windows.Forms.Label();
            this.linkLabelPortal = new System.Windows.Forms.LinkLabel();
            this.labelStep2Instructions = new System.Windows.Forms.Label();
            this.labelStep2Title = new System.Windows.Forms.Label();
            this.panelStep3 = new System.Windows.Forms.Panel();
            this.labelStep3Description = new System.Windows.Forms.Label();
            this.buttonActivate = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textBoxResponseFile = new System.Windows.Forms.TextBox();
            this.labelResponseFile = new System.Windows.Forms.Label();
            this.labelStep3Title = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelStep1.SuspendLayout();
            this.panelStep2.SuspendLayout();
            this.panelStep3.SuspendLayout();
            this.SuspendLayout();
            //
            // panelStep1
            //
            this.panelStep1.Controls.Add(this.labelStep1Description);
            this.panelStep1.Controls.Add(this.buttonGenerateRequest);
            this.panelStep1.Controls.Add(this.textBoxLicenseKey);
            this.panelStep1.Controls.Add(this.labelLicenseKey);
            this.panelStep1.Controls.Add(this.labelStep1Title);
            this.panelStep1.Location = new System.Drawing.Point(12, 12);
            this.panelStep1.Name = "panelStep1";
            this.panelStep1.Size = new System.Drawing.Size(460, 150);
            this.panelStep1.TabIndex = 0;
            //
            // labelStep1Description
            //
            this.labelStep1Description.Location = new System.Drawing.Point(20, 35);
            this.labelStep1Description.Name = "labelStep1Description";
            this.labelStep1Description.Size = new System.Drawing.Size(420, 30);
            this.labelStep1Description.TabIndex = 3;
            this.labelStep1Description.Text = "Enter your license key below to generate an offline activation request file.";
            //
            // buttonGenerateRequest
            //
            this.buttonGenerateRequest.Location = new System.Drawing.Point(120, 110);
            this.buttonGenerateRequest.Name = "buttonGenerateRequest";
            this.buttonGenerateRequest.Size = new System.Drawing.Size(200, 30);
            this.buttonGenerateRequest.TabIndex = 2;
            this.buttonGenerateRequest.Text = "Generate Request File";
            this.buttonGenerateRequest.UseVisualStyleBackColor = true;
            this.buttonGenerateRequest.Click += new System.EventHandler(this.buttonGenerateRequest_Click);
            //
            // textBoxLicenseKey
            //
            this.textBoxLicenseKey.Location = new System.Drawing.Point(120, 70);
            this.textBoxLicenseKey.Name = "textBoxLicenseKey";
            this.textBoxLicenseKey.Size = new System.Drawing.Size(320, 23);
            this.textBoxLicenseKey.TabIndex = 1;
            //
            // labelLicenseKey
            //
            this.labelLicenseKey.AutoSize = true;
            this.labelLicenseKey.Location = new System.Drawing.Point(20, 73);
            this.labelLicenseKey.Name = "labelLicenseKey";
            this.labelLicenseKey.Size = new System.Drawing.Size(71, 15);
            this.labelLicenseKey.TabIndex = 1;
            this.labelLicenseKey.Text = "License Key:";
            //
            // labelStep1Title
            //
            this.labelStep1Title.AutoSize = true;
            this.labelStep1Title.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.labelStep1Title.Location = new System.Drawing.Point(10, 10);
            this.labelStep1Title.Name = "labelStep1Title";
            this.labelStep1Title.Size = new System.Drawing.Size(230, 21);
            this.labelStep1Title.TabIndex = 0;
            this.labelStep1Title.Text = "Step 1: Generate Request File";
            //
            // panelStep2
            //
            this.panelStep2.Controls.Add(this.buttonContinueToStep3);
            this.panelStep2.Controls.Add(this.labelRequestFilePath);
            this.panelStep2.Controls.Add(this.linkLabelPortal);
            this.panelStep2.Controls.Add(this.labelStep2Instructions);
            this.panelStep2.Controls.Add(this.labelStep2Title);
            this.panelStep2.Location = new System.Drawing.Point(12, 168);
            this.panelStep2.Name = "panelStep2";
            this.panelStep2.Size = new System.Drawing.Size(460, 185);
            this.panelStep2.TabIndex = 1;
            this.panelStep2.Visible = false;
            //
            // buttonContinueToStep3
            //
            this.buttonContinueToStep3.Location = new System.Drawing.Point(120, 136);
            this.buttonContinueToStep3.Name = "buttonContinueToStep3";
            this.buttonContinueToStep3.Size = new System.Drawing.Size(220, 30);
            this.buttonContinueToStep3.TabIndex = 3;
            this.buttonContinueToStep3.Text = "Continue to Step 3";
            this.buttonContinueToStep3.UseVisualStyleBackColor = true;
            this.buttonContinueToStep3.Click += new System.EventHandler(this.buttonContinueToStep3_Click);
            //
            // labelRequestFilePath
            //
            this.labelRequestFilePath.Location = new System.Drawing.Point(20, 118);
            this.labelRequestFilePath.Name = "labelRequestFilePath";
            this.labelRequestFilePath.Size = new System.Drawing.Size(420, 15);
            this.labelRequestFilePath.TabIndex = 4;
            this.labelRequestFilePath.Visible = false;
            //
            // linkLabelPortal
            //
            this.linkLabelPortal.AutoSize = true;
            this.linkLabelPortal.Location = new System.Drawing.Point(20, 100);
            this.linkLabelPortal.Name = "linkLabelPortal";
            this.linkLabelPortal.Size = new System.Drawing.Size(180, 15);
            this.linkLabelPortal.TabIndex = 2;
            this.linkLabelPortal.TabStop = true;
            this.linkLabelPortal.Text = "https://offline.licensespring.com";
            this.linkLabelPortal.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelPortal_LinkClicked);
            //
            // labelStep2Instructions
            //
            this.labelStep2Instructions.Location = new System.Drawing.Point(20, 35);
            this.labelStep2Instructions.Name = "labelStep2Instructions";
            this.labelStep2Instructions.Size = new System.Drawing.Size(420, 60);
            this.labelStep2Instructions.TabIndex = 1;
            this.labelStep2Instructions.Text = resources.GetString("labelStep2Instructions.Text");
            //
            // labelStep2Title
            //
            this.labelStep2Title.AutoSize = true;
            this.labelStep2Title.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.labelStep2Title.Location = new System.Drawing.Point(10, 10);
            this.labelStep2Title.Name = "labelStep2Title";
            this.labelStep2Title.Size = new System.Drawing.Size(191, 21);
            this.labelStep2Title.TabIndex = 0;
            this.labelStep2Title.Text = "Step 2: Upload to Portal";
            //
            // panelStep3
            //
            this.panelStep3.Controls.Add(this.labelStep3Description);
            this.panelStep3.Controls.Add(this.buttonActivate);
            this.panelStep3.Controls.Add(this.buttonBrowse);
            this.panelStep3.Controls.Add(this.textBoxResponseFile);
            this.panelStep3.Controls.Add(this.labelResponseFile);
            this.panelStep3.Controls.Add(this.labelStep3Title);
            this.panelStep3.Location = new System.Drawing.Point(12, 359);
            this.panelStep3.Name = "panelStep3";
            this.panelStep3.Size = new System.Drawing.Size(460, 150);
            this.panelStep3.TabIndex = 2;
            this.panelStep3.Visible = false;
            //
            // labelStep3Description
            //
            this.labelStep3Description.Location = new System.Drawing.Point(20, 35);
            this.labelStep3Description.Name = "labelStep3Description";
            this.labelStep3Description.Size = new System.Drawing.Size(420, 30);
            this.labelStep3Description.TabIndex = 5;
            this.labelStep3Description.Text = "Select the response file (.lic) downloaded from the offline portal.";
            //
            // buttonActivate
            //
            this.buttonActivate.Location = new System.Drawing.Point(140, 108);
            this.buttonActivate.Name = "buttonActivate";
            this.buttonActivate.Size = new System.Drawing.Size(200, 30);
            this.buttonActivate.TabIndex = 4;
            this.buttonActivate.Text = "Activate License";
            this.buttonActivate.UseVisualStyleBackColor = true;
            this.buttonActivate.Click += new System.EventHandler(this.buttonActivate_Click);
            //
            // buttonBrowse
            //
            this.buttonBrowse.Location = new System.Drawing.Point(370, 68);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(70, 25);
            this.buttonBrowse.TabIndex = 3;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            //
            // textBoxResponseFile
            //
            this.textBoxResponseFile.Location = new System.Drawing.Point(120, 70);
            this.textBoxResponseFile.Name = "textBoxResponseFile";
            this.textBoxResponseFile.ReadOnly = true;
            this.textBoxResponseFile.Size = new System.Drawing.Size(240, 23);
            this.textBoxResponseFile.TabIndex = 2;
            //
            // labelResponseFile
            //
            this.labelResponseFile.AutoSize = true;
            this.labelResponseFile.Location = new System.Drawing.Point(20, 73);
            this.labelResponseFile.Name = "labelResponseFile";
            this.labelResponseFile.Size = new System.Drawing.Size(81, 15);
            this.labelResponseFile.TabIndex = 1;
            this.labelResponseFile.Text = "Response File:";
            //
            // labelStep3Title
            //
            this.labelStep3Title.AutoSize = true;
            this.labelStep3Title.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.labelStep3Title.Location = new System.Drawing.Point(10, 10);
            this.labelStep3Title.Name = "labelStep3Title";
            this.labelStep3Title.Size = new System.Drawing.Size(227, 21);
            this.labelStep3Title.TabIndex = 0;
            this.labelStep3Title.Text = "Step 3: Activate Your License";
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(397, 515);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // OfflineLicenseForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(484, 551);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.panelStep3);
            this.Controls.Add(this.panelStep2);
            this.Controls.Add(this.panelStep1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OfflineLicenseForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Offline License Activation";
            this.panelStep1.ResumeLayout(false);
            this.panelStep1.PerformLayout();
            this.panelStep2.ResumeLayout(false);
            this.panelStep2.PerformLayout();
            this.panelStep3.ResumeLayout(false);
            this.panelStep3.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelStep1;
        private System.Windows.Forms.Button buttonGenerateRequest;
        private System.Windows.Forms.TextBox textBoxLicenseKey;
        private System.Windows.Forms.Label labelLicenseKey;
        private System.Windows.Forms.Label labelStep1Title;
        private System.Windows.Forms.Label labelStep1Description;
        private System.Windows.Forms.Panel panelStep2;
        private System.Windows.Forms.LinkLabel linkLabelPortal;
        private System.Windows.Forms.Label labelStep2Instructions;
        private System.Windows.Forms.Label labelStep2Title;
        private System.Windows.Forms.Button buttonContinueToStep3;
        private System.Windows.Forms.Label labelRequestFilePath;
        private System.Windows.Forms.Panel panelStep3;
        private System.Windows.Forms.Button buttonActivate;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.TextBox textBoxResponseFile;
        private System.Windows.Forms.Label labelResponseFile;
        private System.Windows.Forms.Label labelStep3Title;
        private System.Windows.Forms.Label labelStep3Description;
        private System.Windows.Forms.Button buttonCancel;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineLicenseForm"/> class.
        /// </summary>
        public OfflineLicenseForm()
        {
            InitializeComponent();
        }

        private void buttonGenerateRequest_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only key stops here before any dialog opens. Otherwise the key
            // is passed on trimmed, so surrounding spaces are dropped.
            if (string.IsNullOrWhiteSpace(textBoxLicenseKey.Text))
            {
                MessageBox.Show("Please enter a license key.", "License Key Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxLicenseKey.Focus();
                return;
            }

            using var saveDialog = new SaveFileDialog
            {
                Title = "Save Activation Request File",
                Filter = "License Request Files (*.req)|*.req|All Files (*.*)|*.*",
                FilterIndex = 1,
                FileName = "ls_activation.req"
            };

            // Cancelling the save dialog leaves step 1 as it was.
            if (saveDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.WaitCursor;

                // The path LicenseHelper returns, not the dialog's choice, is what gets stored and
                // shown.
                _requestFilePath = LicenseHelper.GenerateOfflineActivationRequest(textBoxLicenseKey.Text.Trim(), saveDialog.FileName);

                MessageBox.Show(
                    $"Request file saved to:\n{_requestFilePath}\n\nPlease proceed to Step 2 for instructions on uploading this file.",
                    "Request File Generated",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                // Show Step 2
                panelStep1.Enabled = false;
                // Step 2 opens only if generation returns without an exception. If it throws, step
                // 1 stays enabled so the user can retry.
                panelStep2.Visible = true;
                labelRequestFilePath.Text = $"File: {_requestFilePath}";
                labelRequestFilePath.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error generating request file:\n{ex.Message}",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Restores the cursor on both the success path and the error path.
                this.Cursor = Cursors.Default;
            }
        }

        private void linkLabelPortal_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the address open in the default browser instead of being
                // started as an executable. On failure the message gives the address for manual
                // entry.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://offline.licensespring.com",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Could not open browser:\n{ex.Message}\n\nPlease manually navigate to: https://offline.licensespring.com",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void buttonContinueToStep3_Click(object sender, EventArgs e)
        {
            // Disabling step 2 keeps its link and continue button out of use once step 3 is shown.
            panelStep2.Enabled = false;
            panelStep3.Visible = true;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using var openDialog = new OpenFileDialog
            {
                Title = "Select Activation Response File",
                Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*",
                FilterIndex = 1
            };

            if (openDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The response box is read-only for the user, so browsing is how a path gets in.
                textBoxResponseFile.Text = openDialog.FileName;
            }
        }

        private void buttonActivate_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(textBoxResponseFile.Text))
            {
                MessageBox.Show(
                    "Please select the response file (.lic) downloaded from the offline portal.",
                    "Response File Required",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // Existence is checked again here, because the file may have been moved or deleted
            // after it was picked.
            if (!File.Exists(textBoxResponseFile.Text))
            {
                MessageBox.Show(
                    "The selected file does not exist.",
                    "File Not Found",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            try
            {
                this.Cursor = Cursors.WaitCursor;

                var license = LicenseHelper.ActivateLicenseOffline(textBoxResponseFile.Text);

                // A null result, or a license that fails IsValid, counts as failure. The form then
                // stays open so another file can be tried.
                if (license != null && license.IsValid())
                {
                    MessageBox.Show(
                        $"License activated successfully!\n\n" +
                        $"License Key: {license.Key()}\n" +
                        $"Valid Until: {license.ValidityPeriod():d}",
                        "Activation Successful",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    // Setting DialogResult to OK tells the caller of ShowDialog that activation
                    // succeeded.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    MessageBox.Show(
                        "License activation failed. The license may be invalid or expired.",
                        "Activation Failed",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception from activation is shown together with a reminder that the
                // response file must belong to the same license key.
                MessageBox.Show(
                    $"Error activating license:\n{ex.Message}\n\nPlease ensure you are using the correct response file for this license key.",
                    "Activation Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }
    }
}
