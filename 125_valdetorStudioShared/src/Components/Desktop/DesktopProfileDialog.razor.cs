/*
 * Code-behind for a Blazor dialog that shows the current desktop user's display name and initials
 * and lets them change their email address. Whenever parameters arrive while the dialog is
 * visible, the email and display name are reloaded from the cascaded application state. Sending a
 * test email and saving both call ValidateEmail first and then read IsValidEmail, which depends on
 * the ValidationError that validation has just set. A successful save forces a full page reload to
 * the root instead of updating the dialog in place.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Components.Desktop
{
    /// <summary>
    /// A dialog for editing the desktop user's profile.
    /// Allows updating the user's email address.
    /// </summary>
    public partial class DesktopProfileDialog : ComponentBase
    {
        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required DesktopUserService DesktopUserService { get; set; }

        [Inject]
        public required Microsoft.Extensions.Logging.ILogger<DesktopProfileDialog> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Parameter]
        public bool IsVisible { get; set; }

        [Parameter]
        public EventCallback<bool> IsVisibleChanged { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback OnSaved { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        // Form fields
        private string Email { get; set; } = string.Empty;
        /// <summary>
        /// Holds the email as it was loaded. HasChanges compares against it, so saving does nothing
        /// when the user has not changed the address.
        /// </summary>
        private string OriginalEmail { get; set; } = string.Empty;
        private string DisplayName { get; set; } = "Desktop User";

        private string? ValidationError { get; set; }
        private string? StatusMessage { get; set; }
        private bool IsStatusSuccess { get; set; }
        private bool IsSendingTestEmail { get; set; }
        private bool IsSaving { get; set; }

        /// <summary>
        /// This check can only trust ValidationError after ValidateEmail has run. If validation has
        /// not run, the error is still null, so "a.b@c" passes here on '@' and '.' alone, even
        /// though ValidateEmail would reject its domain.
        /// </summary>
        private bool IsValidEmail => !string.IsNullOrWhiteSpace(Email) &&
                                      Email.Contains('@') &&
                                      Email.Contains('.') &&
                                      string.IsNullOrEmpty(ValidationError);

        private bool HasChanges => Email != OriginalEmail;

        protected override void OnParametersSet()
        {
            // This reload runs on every parameter update while the dialog is visible. A parent
            // re-render therefore replaces whatever the user has typed with the stored values.
            if (IsVisible)
            {
                LoadUserData();
            }
        }

        private void LoadUserData()
        {
            StatusMessage = null;
            ValidationError = null;

            var currentUser = ApplicationState.ApplicationStateContainer?.CurrentUser;
            if (currentUser != null)
            {
                var email = currentUser.Emails;
                // When DesktopUserService treats the stored address as a default, the field is
                // shown empty. OriginalEmail is also set to empty, so any address the user enters
                // counts as a change.
                if (!DesktopUserService.IsDefaultEmail(email))
                {
                    Email = email ?? string.Empty;
                    OriginalEmail = Email;
                }
                else
                {
                    Email = string.Empty;
                    OriginalEmail = string.Empty;
                }

                DisplayName = currentUser.DisplayName ?? "Desktop User";
            }
        }

        private string GetInitials()
        {
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                return "DU";
            }

            // Empty entries are removed, so extra spaces do not produce empty parts. "Jane  Doe"
            // gives "JD", "madonna" gives "MA", and "x" gives "X". A blank name returns "DU"
            // above.
            var parts = DisplayName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                return $"{parts[0][0]}{parts[1][0]}".ToUpper();
            }

            return DisplayName.Substring(0, Math.Min(2, DisplayName.Length)).ToUpper();
        }

        private async Task HandleClose()
        {
            // The flag is cleared locally, and the parent is told through the two-way binding
            // callback before OnClose runs.
            IsVisible = false;
            await IsVisibleChanged.InvokeAsync(false);
            await OnClose.InvokeAsync();
        }

        private void ValidateEmail()
        {
            // The checks run in order and the first failure wins. The domain is the text after the
            // first '@'. For example, "a @b.c" passes the '@' and domain checks but fails on the
            // space.
            ValidationError = null;

            if (string.IsNullOrWhiteSpace(Email))
            {
                ValidationError = "Email is required";
                return;
            }

            if (!Email.Contains('@'))
            {
                ValidationError = "Invalid email format";
                return;
            }

            var atIndex = Email.IndexOf('@');
            var domain = Email.Substring(atIndex + 1);
            if (string.IsNullOrWhiteSpace(domain) || !domain.Contains('.'))
            {
                ValidationError = "Invalid email domain";
                return;
            }

            if (Email.Contains(' '))
            {
                ValidationError = "Email cannot contain spaces";
                return;
            }
        }

        private async Task SendTestEmail()
        {
            ValidateEmail();
            if (!IsValidEmail)
                return;

            IsSendingTestEmail = true;
            StatusMessage = null;
            // The status is rendered before the await, so the sending state is visible while the
            // service call is in progress.
            StateHasChanged();

            try
            {
                var tenantId = ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId;
                // A test email needs a tenant. Returning here is still inside the try block, so
                // finally clears IsSendingTestEmail and re-renders.
                if (!tenantId.HasValue)
                {
                    StatusMessage = "No tenant configured";
                    IsStatusSuccess = false;
                    return;
                }

                var (success, message) = await DesktopUserService.SendTestEmailAsync(Email, tenantId.Value);

                if (success)
                {
                    StatusMessage = "Test email sent! Check your inbox.";
                    IsStatusSuccess = true;
                }
                else
                {
                    // A failure message from the service is shown when one is returned; otherwise
                    // a generic text is used.
                    StatusMessage = message ?? "Failed to send test email";
                    IsStatusSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error sending test email");
                // The raw exception message is shown in the dialog and the full exception is
                // logged.
                StatusMessage = "Error: " + ex.Message;
                IsStatusSuccess = false;
            }
            finally
            {
                IsSendingTestEmail = false;
                StateHasChanged();
            }
        }

        private async Task SaveChanges()
        {
            ValidateEmail();
            // An invalid or unchanged email returns without setting any status message.
            if (!IsValidEmail || !HasChanges)
                return;

            IsSaving = true;
            StatusMessage = null;
            StateHasChanged();

            try
            {
                var userId = ApplicationState.ApplicationStateContainer?.CurrentUser?.UserId;
                // Without a user id there is nothing to update, so the user sees an error status
                // instead of a service call.
                if (!userId.HasValue)
                {
                    StatusMessage = "User not found";
                    IsStatusSuccess = false;
                    IsSaving = false;
                    return;
                }

                var (success, message) = await DesktopUserService.UpdateDesktopUserEmailAsync(userId.Value, Email);

                if (success)
                {
                    Log.LogInformation("Desktop user email updated to {Email}", Email);
                    MessageService.ShowSuccess("Email updated successfully! Reloading...");
                    // forceLoad reloads the whole app from the root, so the state is rebuilt and
                    // will include the updated email.
                    Navigator.NavigateTo("/", forceLoad: true);
                }
                else
                {
                    StatusMessage = message ?? "Failed to save email";
                    IsStatusSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error saving email");
                StatusMessage = "Error: " + ex.Message;
                IsStatusSuccess = false;
            }
            finally
            {
                IsSaving = false;
                StateHasChanged();
            }
        }
    }
}
