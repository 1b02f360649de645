/*
 * A test page for sending one email, restricted to the employee admin policy. It checks that a
 * recipient address was typed in and sends a fixed "Test Email" subject with the body text, either
 * with or without the current tenant's id. It then clears the sending flag, forces a re-render and
 * reports the outcome through MessageService, logging failures as warnings or errors depending on
 * their kind.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Email;
using valdetor.Shared.Services;
using valdetor.Studio.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Email
{
    [Authorize(Policy = "ValdetorEmployeeAdminPolicy")]
	[Route("/email/test")]
    public partial class EmailTestPage : ComponentBase
	{
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        public string ToEmail { get; set; }

        /// <summary>
        /// The default body is built once per page instance, from the product display name in the
        /// static server settings.
        /// </summary>
        public string EmailBody { get; private set; } = "This is a test email from " + CyraNexStaticInfo.ServerSettings.ProductDisplayName;

        public DatabaseRepository.Models.TblTenant CurrentTenant { get; private set; }

        public bool SendNoTenant { get; set; }

        public bool SendingEmail { get; private set; }

        protected override void OnInitialized()
        {
            // The tenant is read only once, when the component initializes, so every later send
            // uses this snapshot.
            CurrentTenant = ApplicationState.GetCurrentTenant();
        }

        private async Task SendEmail()
        {
            // Blank or whitespace-only input stops here: nothing is sent and SendingEmail is never
            // set.
            if (string.IsNullOrWhiteSpace(ToEmail))
            {
                MessageService.ShowError("A valid email is required.");
                return;
            }

            SendingEmail = true;

            IEmailResponse response;
            // The tenant-less call passes only subject, body and recipients; the other call also
            // passes null as its fourth argument and the tenant id, which is null when no current
            // tenant was found.
            if (SendNoTenant)
            {
                response = await ValdetorEmailHelper.SendEmail(
                    "Test Email",
                    EmailBody,
                    new List<string> { ToEmail }
                );
            }
            else
            {
                response = await ValdetorEmailHelper.SendEmail(
                    "Test Email",
                    EmailBody,
                    new List<string> { ToEmail },
                    null,
                    CurrentTenant?.TenantId
                );
            }

            // The flag is cleared and the component re-rendered before any result message is
            // shown, after a one-millisecond yield.
            SendingEmail = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            ShowResults(response);
        }

        private void ShowResults(IEmailResponse emailResponse)
        {
            // Failures always end in OnShowError being raised with the message and exception. The
            // null-conditional call means nothing happens if no handler is attached, although the
            // failure is still logged first.
            if (emailResponse.Success)
            {
                MessageService.ShowSuccess("Email Sent");
            }
            else
            {
                // User configuration errors are logged at warning level; every other failure is
                // logged as an error.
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
        }
    }
}
