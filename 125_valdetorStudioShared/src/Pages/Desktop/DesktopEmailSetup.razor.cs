/*
 * Shows a setup form for desktop users who still have a default desktop email, and skips straight
 * to the projects page when the current user already has any other email. Both actions, sending a
 * test message to the current tenant and saving the address to the current user, run the same way.
 * They call ValidateEmail and check IsValidEmail, then set a busy flag, clear StatusMessage and
 * rerender. They then call DesktopUserService and reset the flag in finally. BuildRenderTree turns
 * this shared state into the inline error, the coloured status banner, the button labels and the
 * disabled states.
 */
namespace valdetor.Studio.Shared.Pages.Desktop
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using valdetor.Shared.Services;
    using valdetor.Studio.Shared.Layout;
    using valdetor.Studio.Shared.Resources;
    using valdetor.Studio.Shared.Services;
    using valdetor.Studio.Types;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Desktop Email Setup page for configuring email in Desktop edition.
    /// Prompts for an email address, allows sending a test email, and saves the address for the current user.
    /// </summary>
    [Layout(typeof(BlankLayout))]
    [Route("/desktop/setup")]
    [Authorize(Policy = "LoggedInPolicy")]
    public class DesktopEmailSetup : ComponentBase
    {
        /// <summary>
        /// Navigator for navigation.
        /// </summary>
        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Localization service for translations.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Service for desktop user operations.
        /// </summary>
        [Inject]
        public required DesktopUserService DesktopUserService { get; set; }

        /// <summary>
        /// Application state container.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Logger.
        /// </summary>
        [Inject]
        public required ILogger<DesktopEmailSetup> Log { get; set; }

        /// <summary>
        /// Message service for showing popup dialogs.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Bound to the input through the oninput binder below, which maps a null value to empty,
        /// so Email is never null.
        /// </summary>
        private string Email { get; set; } = string.Empty;
        /// <summary>
        /// Localized message set by ValidateEmail and cleared on every keystroke, so it only blocks
        /// IsValidEmail between a failed validation and the next edit.
        /// </summary>
        private string? ValidationError { get; set; }
        /// <summary>
        /// Shown in the banner when not empty; IsStatusSuccess picks green for success and red for
        /// failure.
        /// </summary>
        private string? StatusMessage { get; set; }
        private bool IsStatusSuccess { get; set; }
        /// <summary>
        /// Busy flags that disable their own button and switch its label while the service call is
        /// in flight.
        /// </summary>
        private bool IsSendingTestEmail { get; set; }
        private bool IsSaving { get; set; }

        /// <summary>
        /// Cheap check used to enable the buttons; it is looser than ValidateEmail. For example
        /// "a.b@c" passes here because a dot appears anywhere, but ValidateEmail rejects it because
        /// the domain "c" has no dot. That is why both handlers run ValidateEmail before trusting
        /// this property.
        /// </summary>
        private bool IsValidEmail => !string.IsNullOrWhiteSpace(Email) &&
                                     Email.Contains('@') &&
                                     Email.Contains('.') &&
                                     string.IsNullOrEmpty(ValidationError);

        /// <summary>
        /// Called when the page is initialized.
        /// If user already has a real email, redirect to projects page.
        /// </summary>
        protected override void OnInitialized()
        {
            // Get CurrentUser from state container
            var user = ApplicationState.ApplicationStateContainer?.CurrentUser;

            // Check if user has a real email (not a default desktop email)
            var currentEmail = user?.Emails;
            // An empty email and a default desktop email both fall through, so the form is shown;
            // only a non-default address redirects.
            if (!string.IsNullOrEmpty(currentEmail) && !Shared.Services.DesktopUserService.IsDefaultEmail(currentEmail))
            {
                // User already has real email configured, redirect to projects
                Navigator.NavigateTo("projects", forceLoad: false, replace: false);
                return;
            }
        }

        private void ValidateEmail()
        {
            // Cleared first so an earlier message cannot linger; the checks then run in order, and
            // the first failure sets its message and returns.
            ValidationError = null;

            if (string.IsNullOrWhiteSpace(Email))
            {
                ValidationError = L["Desktop.EmailRequired"];
                return;
            }

            if (!Email.Contains('@'))
            {
                ValidationError = L["Desktop.InvalidEmailFormat"];
                return;
            }

            var atIndex = Email.IndexOf('@');
            var domain = Email.Substring(atIndex + 1);
            if (string.IsNullOrWhiteSpace(domain) || !domain.Contains('.'))
            {
                ValidationError = L["Desktop.InvalidEmailDomain"];
                return;
            }

            // Spaces are checked last, so "a b" with no '@' reports the format error rather than
            // the spaces error.
            if (Email.Contains(' '))
            {
                ValidationError = L["Desktop.EmailCannotContainSpaces"];
                return;
            }
        }

        /// <summary>
        /// Sends a test email to the entered address using the current tenant.
        /// </summary>
        private async Task SendTestEmail()
        {
            ValidateEmail();
            // When ValidateEmail has set an error, this returns before any flag or status changes,
            // so only the inline error appears.
            if (!IsValidEmail)
            {
                return;
            }

            IsSendingTestEmail = true;
            StatusMessage = null;
            // Rerenders before the await so the "Sending" label and the disabled button show while
            // the request runs.
            StateHasChanged();

            try
            {
                // Get TenantId from state container
                var tenantId = ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId;
                // With no current tenant, nothing is sent; the early return still passes through
                // finally, which clears the flag and rerenders.
                if (tenantId == null)
                {
                    StatusMessage = L["Desktop.NoTenantConfigured"];
                    IsStatusSuccess = false;
                    return;
                }

                // The service reports the outcome as a tuple; its message is used only when
                // success is false.
                var (success, message) = await DesktopUserService.SendTestEmailAsync(Email, tenantId.Value);

                if (success)
                {
                    StatusMessage = L["Desktop.TestEmailSentSuccess"];
                    IsStatusSuccess = true;
                }
                else
                {
                    // The service's own message takes precedence, and the generic localized text
                    // covers a null message.
                    StatusMessage = message ?? L["Desktop.FailedToSendTestEmail"];
                    IsStatusSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error sending test email");
                // The exception text is passed as a format argument into the localized string
                // instead of being shown raw.
                StatusMessage = L["Desktop.ErrorWithMessage", ex.Message];
                IsStatusSuccess = false;
            }
            finally
            {
                // Runs on every path, including the early return and the catch, so the button can
                // never stay in its busy state.
                IsSendingTestEmail = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Updates the current user's email and reloads the application.
        /// </summary>
        private async Task SaveAndContinue()
        {
            ValidateEmail();
            if (!IsValidEmail)
            {
                return;
            }

            IsSaving = true;
            StatusMessage = null;
            StateHasChanged();

            try
            {
                // Get current user ID from state container
                var currentUserId = ApplicationState.ApplicationStateContainer?.CurrentUser?.UserId;
                // Without a user id there is nothing to update, so the handler reports it and
                // stops without calling the service.
                if (currentUserId == null)
                {
                    StatusMessage = L["Desktop.UserNotFound"];
                    IsStatusSuccess = false;
                    IsSaving = false;
                    return;
                }

                // Saves the typed address against the current user id; on failure the page stays
                // open and shows the message.
                var (success, message) = await DesktopUserService.UpdateDesktopUserEmailAsync(currentUserId.Value, Email);

                if (success)
                {
                    // Email is logged as a structured property of the message template.
                    Log.LogInformation("Desktop user email updated successfully to {Email}", Email);
                    // forceLoad makes the browser fully reload from the root, so the app starts
                    // again and picks up the updated user.
                    Navigator.NavigateTo("/", forceLoad: true);
                }
                else
                {
                    StatusMessage = message ?? L["Desktop.FailedToSaveEmail"];
                    IsStatusSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error saving email");
                StatusMessage = L["Desktop.ErrorWithMessage", ex.Message];
                IsStatusSuccess = false;
            }
            finally
            {
                IsSaving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Renders the welcome header and the email form with test and continue buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Used for both the browser tab title and the logo alt text.
            var productName = CyraNexStaticInfo.ServerSettings.ProductDisplayName;

            // Sequence numbers are literal constants tied to each source position, which the
            // Blazor diff relies on. New elements need new unique numbers, not computed ones.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleContent =>
            {
                titleContent.AddContent(2, $"Welcome to {productName}!");
            }));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-h-screen tw-w-screen tw-overflow-hidden tw-relative tw-bg-sitebackground");

            // Background gradient
            builder.AddMarkupContent(5, "<div class=\"tw-absolute tw-z-10 tw-top-0 tw-left-0 tw-w-full tw-h-2/3 tw-p-6\"><div class=\"tw-bg-gradient-to-r tw-from-primary/20 tw-to-primary/90 tw-rounded-2xl tw-w-full tw-h-full\"></div></div>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-absolute tw-overflow-hidden tw-flex tw-z-20 tw-flex-col tw-items-center tw-justify-center tw-space-y-4 xl:tw-space-y-8 tw-font-Poppins tw-w-full tw-h-full tw-p-8");

            // Logo and welcome text
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-flex-col tw-justify-center tw-items-center tw-space-y-1 xl:tw-space-y-2");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-h-8 xl:tw-h-10 tw-mb-2 xl:tw-mb-4 tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(12, "img");
            builder.AddAttribute(13, "class", "tw-h-full tw-object-contain");
            // The logo source comes from the cascaded application state.
            builder.AddAttribute(14, "src", ApplicationState?.LogoUrl);
            builder.AddAttribute(15, "alt", productName + " Logo");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-text-white tw-font-bold tw-text-2xl xl:tw-text-5xl tw-text-center");
            builder.AddContent(18, L["Desktop.WelcomeTitle"].Value);
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-text-white tw-font-medium tw-text-center tw-text-sm xl:tw-text-base");
            builder.AddContent(21, L["Desktop.WelcomeSubtitle"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Email card
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-bg-background tw-shadow-lg tw-rounded-2xl tw-flex tw-flex-col tw-w-full tw-mx-auto tw-max-w-lg tw-p-4 tw-space-y-4 xl:tw-p-6 xl:tw-space-y-6");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-text-sm tw-text-text tw-text-center");
            builder.AddContent(26, L["Desktop.EmailDescription"].Value);
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex tw-flex-col tw-space-y-2");
            builder.OpenElement(29, "label");
            builder.AddAttribute(30, "class", "tw-text-sm tw-font-medium tw-text-text");
            builder.AddContent(31, L["Desktop.EmailAddress"].Value);
            builder.CloseElement();
            builder.OpenElement(32, "input");
            builder.AddAttribute(33, "type", "email");
            builder.AddAttribute(34, "placeholder", L["Desktop.EnterEmailPlaceholder"].Value);
            builder.AddAttribute(35, "class", "tw-w-full tw-px-4 tw-py-3 tw-border tw-border-border tw-rounded-lg tw-bg-background tw-text-text focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-transparent");
            // Hand-written two-way binding: the value comes from Email, and the oninput binder
            // writes each keystroke back and clears ValidationError.
            builder.AddAttribute(36, "value", BindConverter.FormatValue(Email));
            builder.AddAttribute(37, "oninput", EventCallback.Factory.CreateBinder(this, value =>
            {
                Email = value ?? string.Empty;
                ValidationError = null;
            }, Email));
            // Tells the renderer that the oninput handler updates "value", which keeps the DOM
            // input and the field in step during diffing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The inline error shows only after a handler has run ValidateEmail, and it disappears
            // on the next keystroke.
            if (!string.IsNullOrEmpty(ValidationError))
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "tw-text-red-500 tw-text-xs");
                builder.AddContent(40, ValidationError);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (!string.IsNullOrEmpty(StatusMessage))
            {
                // IsStatusSuccess decides only the colour classes; the text always comes from
                // StatusMessage.
                var statusColors = IsStatusSuccess ? "tw-bg-green-100 tw-text-green-800" : "tw-bg-red-100 tw-text-red-800";
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "tw-p-3 tw-rounded-lg " + statusColors + " tw-text-sm");
                builder.AddContent(43, StatusMessage);
                builder.CloseElement();
            }

            // Buttons
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "tw-flex tw-flex-col tw-space-y-3 sm:tw-flex-row sm:tw-space-y-0 sm:tw-space-x-3");

            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendTestEmail));
            // Updated on every keystroke because the binding uses oninput. The button enables as
            // soon as the text is non-blank and contains both '@' and '.'.
            builder.AddAttribute(48, "disabled", IsSendingTestEmail || !IsValidEmail);
            builder.AddAttribute(49, "class", "tw-flex-1 tw-px-4 tw-py-3 tw-rounded-lg tw-border tw-border-primary tw-text-primary hover:tw-bg-primary/10 disabled:tw-opacity-50 disabled:tw-cursor-not-allowed tw-font-medium tw-transition-colors");
            builder.OpenElement(50, "span");
            builder.AddContent(51, IsSendingTestEmail ? L["Desktop.Sending"].Value : L["Desktop.SendTestEmail"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAndContinue));
            // The same rule as the test button, with its own busy flag, so the two actions disable
            // independently.
            builder.AddAttribute(54, "disabled", IsSaving || !IsValidEmail);
            builder.AddAttribute(55, "class", "tw-flex-1 tw-px-4 tw-py-3 tw-rounded-lg tw-bg-primary tw-text-white hover:tw-bg-primary/90 disabled:tw-opacity-50 disabled:tw-cursor-not-allowed tw-font-medium tw-transition-colors");
            builder.OpenElement(56, "span");
            builder.AddContent(57, IsSaving ? L["Common.Saving"].Value : L["Desktop.Continue"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // These close, in order, the button row, the email card, the centred content column
            // and the full-screen page wrapper.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
