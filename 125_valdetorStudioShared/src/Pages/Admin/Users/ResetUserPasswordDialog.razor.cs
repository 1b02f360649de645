/*
 * Renders an admin dialog for setting a new password on another user's account, built by hand as a
 * render tree of a SuperDialog with header, body and footer fragments. The body binds two password
 * inputs to PasswordDTO. The footer's confirm button runs ResetPassword, which validates the DTO
 * and stores the result for GetPasswordValidationError to show per field on the next render. When
 * the input is valid, it finds the account by email, generates a reset token and applies the new
 * password through Identity's UserManager. ServiceUnavailable, set during initialization, replaces
 * the inputs with an error panel and disables the confirm button.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.Extensions.Localization;
using valdetor.Actions;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.IdentityAuthentication.Models;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Pages.Admin.Identity;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Admin.Users
{
    public class ResetUserPasswordDialog : ComponentBase
    {
        [Inject]
        public ActionLogScopedService ActionLogService { get; set; }

        /// <summary>
        /// Only Email is read. A null User makes ResetPassword throw, and the catch block reports
        /// the error.
        /// </summary>
        [Parameter]
        public UserObject User { get; set; }

        /// <summary>
        /// IsDialogShown is passed as true on every render, so the dialog closes only through this
        /// callback: the cancel button, the dialog's own close event, or a successful reset.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        [Inject]
        public UserManager<ApplicationUser> UserManager { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Filled by the inputs' ValueChanged callbacks. It is kept after a failed attempt, so the
        /// user can correct the values and retry.
        /// </summary>
        public ResetPasswordDTO PasswordDTO { get; set; } = new ResetPasswordDTO();

        public PasswordValidator PasswordValidator { get; private set; } = new PasswordValidator();

        /// <summary>
        /// Null until the first submit, so no field messages appear before then. It keeps the last
        /// result until the next click, so editing a field does not clear its message.
        /// </summary>
        public ValidationResult PasswordValidatorResult { get; private set; }

        /// <summary>
        /// Drives the confirm button's spinner. Every failure path sets it back to false, but after
        /// a success it stays true while OnClose runs.
        /// </summary>
        public bool ResettingPassword { get; private set; }

        private bool ServiceUnavailable { get; set; }

        protected override void OnInitialized()
        {
            // MessageService is also used with ?. throughout, so a missing message service only
            // suppresses the popup.
            if (UserManager == null)
            {
                Log.Error("ResetUserPasswordDialog: UserManager service is not available");
                ServiceUnavailable = true;
                MessageService?.ShowError("Password reset service is temporarily unavailable. Please refresh the page and try again.");
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders.
        /// They must stay constants, not values computed at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "40%");
            builder.AddComponentParameter(2, "MinWidth", "750px");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "HideCloseButton", true);
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
            builder.AddAttribute(6, "Header", new RenderFragment(RenderHeader));
            builder.AddAttribute(10, "Body", new RenderFragment(RenderBody));
            builder.AddAttribute(37, "Footer", new RenderFragment(RenderFooter));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder header)
        {
            header.OpenElement(7, "div");
            header.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            header.AddContent(9, L["Admin.Users.ChangeUserPassword"].Value);
            header.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder body)
        {
            body.OpenComponent<AuthorizeView>(11);
            body.AddComponentParameter(12, "Policy", "ManageUsersPolicy");
            // The AuthenticationState context is ignored. With no NotAuthorized fragment, users
            // failing ManageUsersPolicy see an empty body. Only the body is wrapped, so the header
            // and footer render regardless.
            body.AddAttribute(13, "Authorized", (RenderFragment<AuthenticationState>)(context => new RenderFragment(RenderAuthorizedContent)));
            body.CloseComponent();
        }

        private void RenderAuthorizedContent(RenderTreeBuilder content)
        {
            // The error panel is drawn instead of the inputs, and the early return skips them
            // entirely.
            if (ServiceUnavailable)
            {
                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-p-4");
                content.OpenElement(16, "div");
                content.AddAttribute(17, "class", "tw-text-danger tw-text-center");
                content.AddMarkupContent(18, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-2\"></i>");
                content.OpenElement(19, "p");
                content.AddAttribute(20, "class", "tw-font-semibold");
                content.AddContent(21, L["Admin.Users.ServiceUnavailable"].Value);
                content.CloseElement();
                // Unlike the localized line above, this sentence is fixed English markup.
                content.AddMarkupContent(23, "<p class=\"tw-text-sm tw-text-secondary\">Password reset service is temporarily unavailable. Please refresh the page and try again.</p>");
                content.CloseElement();
                content.CloseElement();
                return;
            }

            content.OpenElement(24, "div");
            content.AddAttribute(25, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3 tw-overflow-auto");

            content.OpenComponent<ValdetorSimpleInputPassword>(26);
            // The string must equal the PropertyName FluentValidation reports, which for RuleFor(p
            // => p.Password) is "Password".
            content.AddComponentParameter(27, "ValidationMessage", GetPasswordValidationError("Password"));
            content.AddComponentParameter(28, "LabelText", L["Admin.Users.Password"].Value);
            content.AddComponentParameter(29, "Value", PasswordDTO.Password);
            // The callback only stores the value; the EventCallback then re-renders this
            // component.
            content.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PasswordDTO.Password = value));
            content.CloseComponent();

            content.OpenComponent<ValdetorSimpleInputPassword>(32);
            content.AddComponentParameter(33, "ValidationMessage", GetPasswordValidationError("ConfirmPassword"));
            content.AddComponentParameter(34, "LabelText", L["Admin.Users.ConfirmPassword"].Value);
            content.AddComponentParameter(35, "Value", PasswordDTO.ConfirmPassword);
            content.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PasswordDTO.ConfirmPassword = value));
            content.CloseComponent();

            content.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder footer)
        {
            footer.OpenElement(38, "div");
            footer.AddAttribute(39, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            footer.OpenComponent<SuperButton>(40);
            footer.AddComponentParameter(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync()));
            footer.AddComponentParameter(42, "ButtonStyle", ButtonStyle.Outlined);
            footer.AddComponentParameter(43, "ButtonClassColor", "danger");
            footer.AddAttribute(44, "ChildContent", (RenderFragment)(child => child.AddContent(45, L["Action.Cancel"].Value)));
            footer.CloseComponent();

            footer.OpenComponent<SuperButton>(47);
            footer.AddComponentParameter(48, "Loading", ResettingPassword);
            // Loading is left to SuperButton to show; ServiceUnavailable blocks clicks entirely.
            footer.AddComponentParameter(49, "Disabled", ServiceUnavailable);
            footer.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPassword));
            footer.AddAttribute(51, "ChildContent", (RenderFragment)(child => child.AddContent(52, L["Admin.Users.ChangePassword"].Value)));
            footer.CloseComponent();

            footer.CloseElement();
        }

        private async Task ResetPassword()
        {
            try
            {
                // Checked again at click time because the button can still be reached if
                // initialization flagged nothing.
                if (UserManager == null)
                {
                    MessageService?.ShowError("Password reset service is not available. Please refresh the page and try again.");
                    return;
                }

                ResettingPassword = true;
                // Re-renders before the awaited work so the spinner shows while validation and the
                // Identity calls run.
                await InvokeAsync(StateHasChanged);

                // Validate the password first
                PasswordValidator = new PasswordValidator();
                // Example: Password "Secret12" has the upper, lower and digit characters but none
                // of @!?*, so one error is stored under "Password". ConfirmPassword "Secret1" adds
                // "Password don't match." under "ConfirmPassword".
                PasswordValidatorResult = PasswordValidator.Validate(PasswordDTO);

                if (!PasswordValidatorResult.IsValid)
                {
                    ResettingPassword = false;
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // Get the user
                ArgumentNullException.ThrowIfNull(User, nameof(User));
                // FindByEmailAsync returns null when no account matches (including the "" used for
                // a null email), and the next line then throws.
                var user = await UserManager.FindByEmailAsync(User.Email ?? "");
                ArgumentNullException.ThrowIfNull(user, nameof(user));

                // Generate password reset token
                var token = await UserManager.GeneratePasswordResetTokenAsync(user);
                ArgumentNullException.ThrowIfNull(token, nameof(token));

                // Reset password using the token
                ArgumentNullException.ThrowIfNull(PasswordDTO.Password, nameof(PasswordDTO.Password));
                // The token is generated and used at once, so no email round-trip is involved.
                // Identity also applies its own configured password validators here, which can
                // reject a password the form validator accepted.
                var result = await UserManager.ResetPasswordAsync(user, token, PasswordDTO.Password);

                if (result.Succeeded)
                {
                    Log.Information("Password reset successful for {Email} by admin", User.Email);
                    // Recorded only after Identity reports success.
                    ActionLogService?.LogSimpleAction("Edit", "User Password Changed", "User");
                    MessageService?.ShowSuccess($"Password has been changed for {User.Email}.");
                    await OnClose.InvokeAsync();
                }
                else
                {
                    // Identity's error descriptions are joined with commas, logged here, and shown
                    // to the user below.
                    Log.Warning("Password reset failed for {Email}. Errors: {Errors}", User.Email, string.Join(", ", result.Errors.Select(e => e.Description)));
                    ResettingPassword = false;
                    await InvokeAsync(StateHasChanged);
                    var errorMessages = string.Join(", ", result.Errors.Select(e => e.Description));
                    MessageService?.ShowError($"Password not changed for {User.Email}: {errorMessages}");
                }
            }
            catch (Exception exc)
            {
                // Every ArgumentNullException above, and any exception from UserManager, ends here
                // with a generic message.
                ResettingPassword = false;
                await InvokeAsync(StateHasChanged);
                MessageService?.ShowError("Unable to change user password", exc);
            }
        }

        /// <summary>
        /// Returns null when nothing has been validated yet, when there are no errors, or when none
        /// belong to propertyName.
        /// </summary>
        private string? GetPasswordValidationError(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return null;
            }

            if (PasswordValidatorResult?.Errors != null && PasswordValidatorResult.Errors.Any())
            {
                // Return the first error message for the specified property
                return PasswordValidatorResult.Errors.FirstOrDefault(x => x.PropertyName == propertyName)?.ErrorMessage;
            }

            return null; // No error message if there are no errors or the list is null
        }
    }
}
