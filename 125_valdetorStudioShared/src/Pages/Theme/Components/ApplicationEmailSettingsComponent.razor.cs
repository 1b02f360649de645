/*
 * Lets the user choose how the server sends email (the built-in client, an SMTP server, or
 * disabled), send a test message, and save the choice. On initialization it reads the stored
 * server settings through ServerSettingsHelper to preselect the mode and fill the SMTP fields.
 * Saving takes two steps: the save handler raises the AwaitingConfirmation flag and publishes a
 * confirmation dialog on the session bus, and the bus subscription then calls HandleApplyChanges,
 * which writes the settings and publishes a success event. Testing sets TestingSmtp, sends through
 * the helper that matches EmailType, and reports the outcome via ShowResults.
 */
using valdetor.ComponentBus;
using valdetor.Email;
using valdetor.Email.Models;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    public partial class ApplicationEmailSettingsComponent
    {
        [Inject]
        public required MessageService MessageService { get; set; }
        [Inject]
        public required ISessionBus SessionBus { get; set; }
        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }
        public string? RecipientEmail { get; set; } = null!;
        /// <summary>
        /// This default stays in place when server emails are enabled but no SMTP settings are
        /// stored.
        /// </summary>
        public EmailServiceType EmailType { get; set; } = EmailServiceType.ValdetorEmailClient;
        public List<EmailServiceType> ValidEmailServices { get; private set; } = null!;
        public List<SMTPEncryptionType> SMTPSecurityList { get; private set; } = new List<SMTPEncryptionType>();
        public SMTPServerSettings? SMTPSettings { get; set; }
        public Guid? Subscription { get; private set; }
        /// <summary>
        /// Set only by HandleOnSaveChangesClicked, so confirmations of dialogs raised by other code
        /// on the same bus are ignored.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }
        /// <summary>
        /// True while a test send is running; it is reset by ShowResults or by the catch block in
        /// TestEmailConnection.
        /// </summary>
        public bool TestingSmtp { get; private set; } = false;
        private bool TestDialogVisible { get; set; } = false;

        protected override void OnInitialized()
        {
            try
            {
                // Every confirmed confirmation dialog on the session bus reaches
                // HandleApplyChanges, which saves only when this page raised the dialog. The
                // subscription is released in Dispose.
                this.Subscription = this.SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x =>
                {
                    await HandleApplyChanges(x);
                });
                ValidEmailServices = new List<EmailServiceType>
                {
                    EmailServiceType.ValdetorEmailClient,
                    EmailServiceType.SMTPClient,
                    EmailServiceType.Disabled
                };

                SMTPSecurityList = new List<SMTPEncryptionType>
                {
                    SMTPEncryptionType.None,
                    SMTPEncryptionType.Auto,
                    SMTPEncryptionType.StartTLS
                };

                // A blank settings object gives the SMTP fields something to bind to, including on
                // the disabled path, which returns before reading stored settings.
                SMTPSettings = new SMTPServerSettings { ServerAddress = string.Empty, Port = 0, FromAddress = string.Empty };

                // The disabled flag wins over any stored SMTP settings, and SMTPSettings stays
                // blank in that case.
                if (ServerSettingsHelper.IsServerEmailsDisabled())
                {
                    EmailType = EmailServiceType.Disabled;
                    return;
                }

                // When nothing is stored this can be null, leaving EmailType as
                // ValdetorEmailClient; HandleEmailServiceChanged recreates a blank object if SMTP
                // is picked later.
                SMTPSettings = ServerSettingsHelper.GetServerSMTPEmailSettings();
                if (SMTPSettings != null)
                {
                    EmailType = EmailServiceType.SMTPClient;
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the component keeps whatever state was assigned
                // before the exception.
                MessageService.LogError("Error ApplicationEmailSettingsComponent", ex);
            }
        }

        /// <summary>
        /// Clears the busy and dialog flags and re-renders before showing the message; the
        /// one-millisecond delay yields so the render can run first.
        /// </summary>
        private async Task ShowResults(IEmailResponse emailResponse)
        {
            this.TestingSmtp = false;
            this.TestDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // A null response arrives when EmailType is Disabled, because the switch in
            // TestEmailConnection has no case for it.
            if (emailResponse == null)
            {
                this.MessageService.ShowError("No response from email service.");
                return;
            }
            if (emailResponse.Success)
                this.MessageService.ShowSuccess("Email Sent");
            else
                this.MessageService.ShowError(emailResponse.ErrorMessage, emailResponse.Exception);
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        private async Task TestEmailConnection()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.RecipientEmail))
                {
                    this.MessageService.ShowError("Please enter recipient email to test connection.");
                    return;
                }
                this.TestingSmtp = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                IEmailResponse? result = default;
                // Each case sends the same subject and body to the single recipient and differs
                // only in the transport used.
                switch (EmailType)
                {
                    case EmailServiceType.ValdetorEmailClient:
                        result = await ValdetorEmailHelper.SendEmailUsingValdetorEmailClient(null, $"Test email from {valdetor.Studio.Types.CyraNexStaticInfo.ServerSettings.ProductDisplayName}", $"Successfully sent email form {valdetor.Studio.Types.CyraNexStaticInfo.ServerSettings.ProductDisplayName}", new List<string> { RecipientEmail });
                        break;
                    case EmailServiceType.SMTPClient:
                        // A null settings object throws here, so the catch block resets the flags
                        // and shows the generic error.
                        ArgumentNullException.ThrowIfNull(SMTPSettings, nameof(SMTPSettings));
                        result = await ValdetorEmailHelper.SendEmailUsingSMTPClient(SMTPSettings, $"Test email from {valdetor.Studio.Types.CyraNexStaticInfo.ServerSettings.ProductDisplayName}", $"Successfully sent email form {valdetor.Studio.Types.CyraNexStaticInfo.ServerSettings.ProductDisplayName}", new List<string> { RecipientEmail });
                        break;
                }
                await ShowResults(result);

            }
            catch (Exception ex)
            {
                this.TestingSmtp = false;
                this.TestDialogVisible = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                MessageService.ShowError("Unable to test connection please verify credentials ans try again.", ex: ex);
            }
        }

        /// <summary>
        /// Nothing is saved here; the write happens only after the dialog is confirmed and
        /// HandleApplyChanges runs.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            AwaitingConfirmation = true;
            this.SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = "Server Email Setting",
                Body = "Are you sure you want to apply these changes?"
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!AwaitingConfirmation)
            {
                return;
            }
            // The flag is cleared before any work starts, so a repeated confirmation cannot save
            // twice, even if this save throws.
            AwaitingConfirmation = false;
            try
            {
                switch (EmailType)
                {
                    case EmailServiceType.ValdetorEmailClient:
                        // Removing any stored SMTP settings matters because OnInitialized chooses
                        // SMTP mode whenever such settings exist.
                        ServerSettingsHelper.DeleteServerSMTPEmailSettings();
                        ServerSettingsHelper.EnableServerEmailService();
                        break;
                    case EmailServiceType.SMTPClient:
                        // With no settings object, nothing is saved and the email service is not
                        // enabled in this branch.
                        if (this.SMTPSettings != null)
                        {
                            if (SMTPSettings.DisableAuthentication)
                            {
                                // Clearing the password on the held object means it is not stored
                                // when authentication is off.
                                SMTPSettings.Password = null;
                            }
                            await ServerSettingsHelper.SaveSMTPEmailSettings(SMTPSettings);
                            ServerSettingsHelper.EnableServerEmailService();
                        }
                        break;
                    case EmailServiceType.Disabled:
                        ServerSettingsHelper.DeleteServerSMTPEmailSettings();
                        ServerSettingsHelper.DisableServerEmailService();
                        break;
                }

                // Published once whichever branch ran has finished without throwing.
                this.SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
                {
                    Message = $"You have successfully changed server email settings."
                });
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError("Unable to change changes. Please try again.", ex);
            }
        }

        private void HandleEmailServiceChanged(EmailServiceType serviceType)
        {
            // Covers switching to SMTP after initialization found no stored settings, which left
            // SMTPSettings null.
            if (serviceType == EmailServiceType.SMTPClient && SMTPSettings == null)
            {
                SMTPSettings = new SMTPServerSettings { ServerAddress = string.Empty, Port = 0, FromAddress = string.Empty };
            }


            StateHasChanged();
        }
        public void Dispose()
        {
            if (this.Subscription != null)
            {
                // Releasing the subscription stops the bus from calling HandleApplyChanges on a
                // discarded component.
                this.SessionBus.Unsubscribe((Guid)this.Subscription);
            }
        }
    }
}
