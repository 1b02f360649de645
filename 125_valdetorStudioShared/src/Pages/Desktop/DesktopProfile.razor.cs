/*
 * Renders the desktop profile page for logged-in users: an avatar with initials, the display name,
 * an editable email field and buttons to send a test email or save the address. Initialization
 * reads the current user from the cascading application state, and an address that
 * DesktopUserService treats as the default is left out, so the field starts empty. Both actions
 * first run ValidateEmail, then set a busy flag and re-render, call DesktopUserService and report
 * the outcome through StatusMessage and IsStatusSuccess. A successful save reloads the user into
 * the shared application state and moves OriginalEmail to the new address, which turns HasChanges
 * off again.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Desktop
{
	[Authorize(Policy = "LoggedInPolicy")]
	[Route("/desktop/profile")]
	public class DesktopProfile : ComponentBase
	{
		[Inject]
		public required NavigationManager Navigator { get; set; }

		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		[Inject]
		public required DesktopUserService DesktopUserService { get; set; }

		[Inject]
		public required ILogger<DesktopProfile> Log { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		private string Email { get; set; } = string.Empty;
		/// <summary>
		/// Baseline for HasChanges; set during initialization and again after every successful
		/// save.
		/// </summary>
		private string OriginalEmail { get; set; } = string.Empty;
		private string DisplayName { get; set; } = string.Empty;
		private string? ValidationError { get; set; }
		private string? StatusMessage { get; set; }
		private bool IsStatusSuccess { get; set; }
		private bool IsSendingTestEmail { get; set; }
		private bool IsSaving { get; set; }

		/// <summary>
		/// True only when the last ValidateEmail run left no error and the text has an '@' and a
		/// '.'. Typing clears ValidationError, and ValidateEmail sets it again when a button runs it.
		/// </summary>
		private bool IsValidEmail => !string.IsNullOrWhiteSpace(Email) && Email.Contains('@') && Email.Contains('.') && string.IsNullOrEmpty(ValidationError);
		/// <summary>
		/// Plain ordinal comparison, so changing only the letter case, or adding a trailing space,
		/// counts as a change.
		/// </summary>
		private bool HasChanges => Email != OriginalEmail;

		protected override void OnInitialized()
		{
			var user = ApplicationState.ApplicationStateContainer?.CurrentUser;
			if (user != null)
			{
				var email = user.Emails;
				// For a default address both Email and OriginalEmail stay empty, so the field
				// shows its placeholder and Save stays disabled until something is typed.
				if (!DesktopUserService.IsDefaultEmail(email))
				{
					Email = email ?? string.Empty;
					OriginalEmail = Email;
				}
				DisplayName = user.DisplayName ?? L["Desktop.DesktopUser"];
			}
		}

		/// <summary>
		/// Two or more words give the first letters of the first two words, so "red fox hunt" gives
		/// "RF"; one word gives its first two characters uppercased, "quinn" giving "QU" and "x"
		/// giving "X"; empty or whitespace gives "DU". RemoveEmptyEntries makes repeated spaces
		/// between words harmless.
		/// </summary>
		private string GetInitials()
		{
			if (string.IsNullOrWhiteSpace(DisplayName))
				return "DU";
			var parts = DisplayName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length >= 2)
				return $"{parts[0][0]}{parts[1][0]}".ToUpper();
			return DisplayName.Substring(0, Math.Min(2, DisplayName.Length)).ToUpper();
		}

		private void GoBack()
		{
			// A relative path, which NavigationManager resolves against the application's base
			// URI.
			Navigator.NavigateTo("projects");
		}

		private void ValidateEmail()
		{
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

			if (Email.Contains(' '))
			{
				ValidationError = L["Desktop.EmailCannotContainSpaces"];
				return;
			}
		}

		private async Task SendTestEmail()
		{
			ValidateEmail();
			// IsValidEmail also requires ValidationError to be empty, so this picks up whatever
			// message ValidateEmail has just set.
			if (!IsValidEmail)
				return;

			IsSendingTestEmail = true;
			StatusMessage = null;
			// Re-rendering before the await shows the "Sending" label and disables the button
			// while the call runs.
			StateHasChanged();

			try
			{
				var tenantId = ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId;
				// Returning inside the try still runs the finally block, which clears the busy
				// flag and re-renders so the message appears.
				if (tenantId == null)
				{
					StatusMessage = L["Desktop.NoTenantConfigured"];
					IsStatusSuccess = false;
					return;
				}

				var (success, message) = await DesktopUserService.SendTestEmailAsync(Email, tenantId.Value);

				if (success)
				{
					StatusMessage = L["Desktop.TestEmailSentSuccess"];
					IsStatusSuccess = true;
				}
				else
				{
					// A message from the service takes precedence over the generic localized
					// failure text.
					StatusMessage = message ?? L["Desktop.FailedToSendTestEmail"];
					IsStatusSuccess = false;
				}
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "Error sending test email");
				// The localized template receives the exception message as its format argument.
				StatusMessage = L["Desktop.ErrorWithMessage", ex.Message];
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
			// Saving does nothing when the address matches the last saved one, in addition to the
			// button being disabled in that case.
			if (!IsValidEmail || !HasChanges)
				return;

			IsSaving = true;
			StatusMessage = null;
			StateHasChanged();

			try
			{
				var userId = ApplicationState.ApplicationStateContainer?.CurrentUser?.UserId;
				if (userId == null)
				{
					StatusMessage = L["Desktop.UserNotFound"];
					IsStatusSuccess = false;
					IsSaving = false;
					return;
				}

				var (success, message) = await DesktopUserService.UpdateDesktopUserEmailAsync(userId.Value, Email);

				if (success)
				{
					// The user is fetched again so other components reading the shared application
					// state see the new address; if the lookup returns null or there is no state
					// container, only this page's baseline moves.
					var updatedUser = DesktopUserService.GetUser(userId.Value);
					if (updatedUser != null && ApplicationState.ApplicationStateContainer != null)
					{
						ApplicationState.ApplicationStateContainer.SetCurrentUser(updatedUser);
					}
					// Moving the baseline to the saved value makes HasChanges false, which
					// disables Save until the address is edited again.
					OriginalEmail = Email;
					StatusMessage = L["Desktop.EmailUpdatedSuccess"];
					IsStatusSuccess = true;
					Log.LogInformation("Desktop user email updated to {Email}", Email);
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

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
			{
				title.AddContent(2, "Edit Profile - ");
				title.AddContent(3, CyraNexStaticInfo.ServerSettings.ProductDisplayName);
			}));
			builder.CloseComponent();

			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-bg-sitebackground");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "tw-max-w-2xl tw-mx-auto tw-w-full");

			// Header with back button
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "tw-flex tw-items-center tw-space-x-4 tw-mb-6");
			builder.OpenElement(11, "button");
			builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
			builder.AddAttribute(13, "class", "tw-p-2 tw-rounded-lg hover:tw-bg-background tw-text-text tw-transition-colors");
			builder.AddMarkupContent(14, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M10.5 19.5 3 12m0 0 7.5-7.5M3 12h18\"></path></svg>");
			builder.CloseElement();
			builder.OpenElement(16, "h1");
			builder.AddAttribute(17, "class", "tw-text-2xl tw-font-bold tw-text-text");
			builder.AddContent(18, L["Desktop.EditProfile"].Value);
			builder.CloseElement();
			builder.CloseElement();

			// Card
			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "tw-bg-background tw-rounded-xl tw-shadow-md tw-p-6");
			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "tw-flex tw-flex-col tw-space-y-6");

			// Avatar and name
			builder.OpenElement(24, "div");
			builder.AddAttribute(25, "class", "tw-flex tw-items-center tw-space-x-4 tw-pb-6 tw-border-b tw-border-border");
			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "tw-w-16 tw-h-16 tw-rounded-full tw-bg-primary tw-flex tw-items-center tw-justify-center tw-text-white tw-text-2xl tw-font-bold");
			builder.AddContent(28, GetInitials());
			builder.CloseElement();
			builder.OpenElement(30, "div");
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "tw-text-lg tw-font-semibold tw-text-text");
			builder.AddContent(33, DisplayName);
			builder.CloseElement();
			builder.OpenElement(35, "div");
			builder.AddAttribute(36, "class", "tw-text-sm tw-text-muted");
			builder.AddContent(37, L["Desktop.DesktopUser"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			// Email input
			builder.OpenElement(39, "div");
			builder.AddAttribute(40, "class", "tw-flex tw-flex-col tw-space-y-2");
			builder.OpenElement(41, "label");
			builder.AddAttribute(42, "class", "tw-text-sm tw-font-medium tw-text-text");
			builder.AddContent(43, L["Desktop.EmailAddress"].Value);
			builder.CloseElement();
			builder.OpenElement(45, "input");
			builder.AddAttribute(46, "type", "email");
			builder.AddAttribute(47, "placeholder", L["Desktop.EnterEmailPlaceholder"].Value);
			builder.AddAttribute(48, "class", "tw-w-full tw-px-4 tw-py-3 tw-border tw-border-border tw-rounded-lg tw-bg-background tw-text-text focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-transparent");
			builder.AddAttribute(49, "value", BindConverter.FormatValue(Email));
			// Each keystroke stores the text and clears ValidationError, so a shown error
			// disappears while typing and the buttons enable again as soon as the text has an '@'
			// and a '.'; the full checks only run when a button is pressed.
			builder.AddAttribute(50, "oninput", EventCallback.Factory.CreateBinder(this, value => { Email = value; ValidationError = null; }, Email));
			// Tells the renderer that the oninput handler updates "value", so the DOM value and
			// Email stay in step without the cursor being reset on re-render.
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			if (!string.IsNullOrEmpty(ValidationError))
			{
				builder.OpenElement(51, "div");
				builder.AddAttribute(52, "class", "tw-text-red-500 tw-text-xs");
				builder.AddContent(53, ValidationError);
				builder.CloseElement();
			}
			builder.CloseElement();

			// Status message
			if (!string.IsNullOrEmpty(StatusMessage))
			{
				// Green styling for success, red for any failure or error message.
				var statusColors = IsStatusSuccess ? "tw-bg-green-100 tw-text-green-800" : "tw-bg-red-100 tw-text-red-800";
				builder.OpenElement(54, "div");
				builder.AddAttribute(55, "class", "tw-p-3 tw-rounded-lg " + statusColors + " tw-text-sm");
				builder.AddContent(56, StatusMessage);
				builder.CloseElement();
			}

			// Buttons
			builder.OpenElement(57, "div");
			builder.AddAttribute(58, "class", "tw-flex tw-flex-col tw-space-y-3 sm:tw-flex-row sm:tw-space-y-0 sm:tw-space-x-3 tw-pt-4");

			builder.OpenElement(59, "button");
			builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendTestEmail));
			// Disabled while a send is running or when the quick '@'/'.' check or a stored
			// validation error fails.
			builder.AddAttribute(61, "disabled", IsSendingTestEmail || !IsValidEmail);
			builder.AddAttribute(62, "class", "tw-flex-1 tw-px-4 tw-py-3 tw-rounded-lg tw-border tw-border-primary tw-text-primary hover:tw-bg-primary/10 disabled:tw-opacity-50 disabled:tw-cursor-not-allowed tw-font-medium tw-transition-colors");
			if (IsSendingTestEmail)
			{
				builder.OpenElement(63, "span");
				builder.AddContent(64, L["Desktop.Sending"].Value);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(65, "span");
				builder.AddContent(66, L["Desktop.SendTestEmail"].Value);
				builder.CloseElement();
			}
			builder.CloseElement();

			builder.OpenElement(68, "button");
			builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveChanges));
			// Save also requires an actual change against OriginalEmail and no save already in
			// progress.
			builder.AddAttribute(70, "disabled", IsSaving || !IsValidEmail || !HasChanges);
			builder.AddAttribute(71, "class", "tw-flex-1 tw-px-4 tw-py-3 tw-rounded-lg tw-bg-primary tw-text-white hover:tw-bg-primary/90 disabled:tw-opacity-50 disabled:tw-cursor-not-allowed tw-font-medium tw-transition-colors");
			if (IsSaving)
			{
				builder.OpenElement(72, "span");
				builder.AddContent(73, L["Common.Saving"].Value);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(74, "span");
				builder.AddContent(75, L["Desktop.SaveChanges"].Value);
				builder.CloseElement();
			}
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
