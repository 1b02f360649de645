/*
 * Holds a tenant's email delivery choice (the Valdetor service, a custom SMTP server, or disabled)
 * and lets the user send a test message and save the choice. On initialization it works out the
 * current mode from tenant settings first and server settings second, and it subscribes to
 * session-wide confirmation events. Saving is a two-step exchange over the session bus.
 * HandleOnSaveChangesClicked asks for a confirmation dialog, and HandleApplyChanges does the write
 * only when that confirmation comes back while this component's pending flag is set. Test sends go
 * through TestEmailConnection and ShowResults, which toggle busy flags and request re-renders
 * around the awaited send.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Email;
using valdetor.Email.Models;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{

    /// <summary>
    /// EmailSettingsComponent is responsible for managing tenant-wide email configuration. Allows saving, loading and testing of email configuration using provided SMTP or Valdetor email service settings.
    /// </summary>
    public partial class EmailSettingsComponent: ComponentBase, IDisposable
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        /// <summary>
        /// Options for the SMTP encryption picker, filled in OnInitializedAsync.
        /// </summary>
        public List<SMTPEncryptionType> SMTPSecurityList { get; private set; } = new List<SMTPEncryptionType>();

        public string? RecipientEmail { get; set; }

        public EmailServiceType EmailType { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until OnInitializedAsync assigns it.
        /// </summary>
        public List<EmailServiceType> ValidEmailServices { get; private set; }

        /// <summary>
        /// Edited in place by the form and passed as-is to the test send and the save.
        /// </summary>
        public SMTPServerSettings SMTPSettings { get; set; }

        /// <summary>
        /// Handle returned by SessionBus.Subscribe, kept so Dispose can unsubscribe.
        /// </summary>
        public Guid? Subscription { get; private set; }

        public Guid TenantId { get; private set; }

        /// <summary>
        /// True while a test send is in progress, so the view can show a busy state.
        /// </summary>
        public bool TestingSmtp { get; private set; }

        private bool TestDialogVisible { get; set; } = false;

        /// <summary>
        /// The confirmed event is published to the whole session, so a dialog opened by any
        /// component reaches HandleApplyChanges. This flag makes sure only confirmations requested
        /// by this component cause a save.
        /// </summary>
        private bool SaveConfirmationPending { get; set; } = false;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                ValidEmailServices = new List<EmailServiceType>
                {
                    EmailServiceType.Valdetor,
                    EmailServiceType.SMTP,
                    EmailServiceType.Disabled
                };

                SMTPSecurityList = new()
                {
                    SMTPEncryptionType.None,
                    SMTPEncryptionType.SSL,
                    SMTPEncryptionType.STARTTLS
                };

                SMTPSettings = new SMTPServerSettings { ServerAddress = string.Empty, Port = 0, FromAddress = string.Empty };

                // The subscription lives until Dispose, so without the unsubscribe the handler
                // would keep running for later confirmations.
                Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async (x) => await this.HandleApplyChanges(x));

                TenantId = ApplicationState.GetCurrentTenantId();

                // The mode is resolved in order of precedence: a tenant Email setting equal to
                // Disabled, then tenant SMTP settings, then a server-wide disable, then server
                // SMTP settings, and finally the Valdetor service as the fallback. For example,
                // with no tenant settings and server SMTP configured, the result is SMTP with the
                // server's values shown.
                var settingsEmailType = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "Email");

                if (settingsEmailType != null && settingsEmailType.GetValueAsInt() == (int)EmailServiceType.Disabled)
                {
                    EmailType = EmailServiceType.Disabled;
                }
                else
                {
                    var tenantSmtpServerSettings = await ServerSettingsHelper.GetTenantSMTPEmailSettings(TenantId);
                    if (tenantSmtpServerSettings != null)
                    {
                        // The loaded tenant settings replace the blank placeholder, so the form
                        // shows the stored values.
                        SMTPSettings = tenantSmtpServerSettings;
                        EmailType = EmailServiceType.SMTP;
                    }
                    else
                    {
                        if (ServerSettingsHelper.IsServerEmailsDisabled())
                        {
                            EmailType = EmailServiceType.Disabled;
                        }
                        else
                        {
                            var smtpServerSettings = ServerSettingsHelper.GetServerSMTPEmailSettings();

                            if (smtpServerSettings != null)
                            {
                                SMTPSettings = smtpServerSettings;
                                EmailType = EmailServiceType.SMTP;
                            }
                            else
                            {
                                EmailType = EmailServiceType.Valdetor;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If any step throws, the exception is only logged. Fields set before the failure
                // keep their values, and the rest keep their defaults.
                MessageService.LogError($"Cannot Deserialize<SMTPSettings> EmailSettingsComponent", ex);
            }
        }

        private async Task ShowResults(IEmailResponse emailResponse)
        {
            // The busy and dialog flags are cleared before the outcome is reported, so the UI
            // leaves its testing state whatever the result.
            TestingSmtp = false;
            TestDialogVisible = false;
            // The one-millisecond delay yields control before a re-render is requested, which lets
            // the cleared flags be drawn.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // A null response happens when EmailType is Disabled, because no switch branch in
            // TestEmailConnection assigns one.
            if (emailResponse == null)
            {
                MessageService.ShowError("No response from email service.");
                return;
            }

            if (emailResponse.Success)
            {
                MessageService.ShowSuccess("Email Sent");
            }
            else
            {
                // Configuration mistakes made by the user are logged as warnings, and other
                // failures as errors. Both kinds are then shown to the user.
                if (emailResponse.IsUserConfigurationError)
                {
                    MessageService.LogWarning(emailResponse.ErrorMessage, emailResponse.Exception);
                }
                else
                {
                    MessageService.LogError(emailResponse.ErrorMessage, emailResponse.Exception);
                }
                
                MessageService.OnShowError?.Invoke((emailResponse.ErrorMessage, emailResponse.Exception));
            }

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task TestEmailConnection()
        {
            try
            {
                // A blank or whitespace-only recipient stops the test before any busy state is
                // set.
                if (string.IsNullOrWhiteSpace(RecipientEmail))
                {
                    MessageService.ShowError("Please enter recipient email to test connection.");
                    return;
                }

                // The busy flag is set and drawn before the awaited send, so the user sees
                // progress while it runs.
                TestingSmtp = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                IEmailResponse emailResponse = null;

                switch (EmailType)
                {
                    case EmailServiceType.Valdetor: 
                        emailResponse = await ValdetorEmailHelper.SendEmailUsingValdetorEmailClient(TenantId,
                            $"Test email from {CyraNexStaticInfo.ServerSettings.ProductDisplayName}", 
                            $"Successfully sent email form {CyraNexStaticInfo.ServerSettings.ProductDisplayName}", new List<string> { RecipientEmail });
                        break;
                    case EmailServiceType.SMTP:
                        // Throws if the settings are null, and the catch block below turns that
                        // into the generic failure message.
                        ArgumentNullException.ThrowIfNull(SMTPSettings, nameof(SMTPSettings));
                        emailResponse = await ValdetorEmailHelper.SendEmailUsingSMTPClient(SMTPSettings, 
                            $"Test email from {CyraNexStaticInfo.ServerSettings.ProductDisplayName}", 
                            $"Successfully sent email form {CyraNexStaticInfo.ServerSettings.ProductDisplayName}",
                            new List<string>(){ RecipientEmail });
                        break;
                }

                await ShowResults(emailResponse);
            }
            catch (Exception ex)
            {
                // Repeats the flag reset from ShowResults, because an exception skips that call.
                TestingSmtp = false;
                TestDialogVisible = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError("Unable to test connection please verify credentials ans try again.", ex);
            }
        }

        private void HandleOnSaveChangesClicked()
        {
            // The flag is set before the dialog is requested, so the confirmation it produces
            // passes the check in HandleApplyChanges.
            SaveConfirmationPending = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = "Email Setting",
                Body = "Are you sure you want to apply these changes?"
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // Ignores confirmations this component did not ask for, and clears the flag right away
            // so each request saves at most once.
            if (!SaveConfirmationPending)
            {
                return;
            }
            SaveConfirmationPending = false;
            try
            {
                switch (EmailType)
                {
                    case EmailServiceType.Valdetor:
                        // Choosing the Valdetor service only removes the tenant's own email
                        // settings, which lets the fallback in OnInitializedAsync choose the
                        // service again on the next load.
                        await ServerSettingsHelper.DeleteTenantEmailSettings(TenantId);
                        break;
                    case EmailServiceType.SMTP:
                        if (SMTPSettings != null)
                        {
                            await ServerSettingsHelper.DeleteTenantEmailSettings(TenantId);
                            // When authentication is off, the password is cleared on the live
                            // settings object before saving, so no password is stored.
                            if(SMTPSettings.DisableAuthentication) {
                                SMTPSettings.Password = null;
                            }
                            await ServerSettingsHelper.SaveSMTPEmailSettings(SMTPSettings, TenantId);
                        }
                        break;
                    case EmailServiceType.Disabled:
                        await ServerSettingsHelper.DeleteTenantEmailSettings(TenantId);

                        // Writes the tenant setting keyed Email that OnInitializedAsync reads when
                        // it checks for the disabled mode.
                        var emailType = new TenantSetting
                        {
                            Category = "Email",
                            IsEncrypted = false,
                            SettingDescription = "Email Settings",
                            SettingKey = "Email",
                            SettingName = "Email",
                            TenantId = TenantId
                        };
                        
                        emailType.SetValueAsInt(99);
                        
                        await TenantSettingsHelper.AddTenantSettingAsync(TenantId, emailType);
                        break;
                }
                
                // Reached after any of the switch branches completes without throwing, including
                // when EmailType matches none of the cases.
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent
                {
                    Message = "You have successfully changed tenant email settings."
                });
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to save changes. Please try again.", ex);
            }
        }

        private void HandleEmailServiceChanged(EmailServiceType serviceType)
        {
            // Switching to SMTP with no settings object creates a blank one, so the form fields
            // and the save step have something to bind to.
            if (serviceType == EmailServiceType.SMTP && SMTPSettings == null)
            {
                SMTPSettings = new SMTPServerSettings { ServerAddress = string.Empty, Port = 0, FromAddress = string.Empty };
            }
            StateHasChanged();
        }

        public void Dispose()
        {
            // Subscription is null if initialization failed before subscribing, and in that case
            // there is nothing to remove.
            if (Subscription != null)
            {
                SessionBus.Unsubscribe(Subscription.Value);
            }
        }
    }
}
