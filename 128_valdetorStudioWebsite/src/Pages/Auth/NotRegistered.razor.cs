/*
 * Backs the not-registered page. On initialization it reads the email and name query parameters
 * and the session's tenant, then stores that email and a UTC timestamp in session. Its handlers
 * either open the access-request page, clear the session and return to the tenant's company page,
 * or go home.
 */
namespace valdetor.Studio.Website.Pages.Auth
{
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Http;
	using Microsoft.AspNetCore.WebUtilities;
	using Microsoft.Extensions.Logging;
	using System;

	[Route("/auth/not-registered")]
	public partial class NotRegistered : ComponentBase
	{
		[CascadingParameter]
		private HttpContext HttpContext { get; set; }

		[Inject]
		private Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

		[Inject]
		private ILogger<NotRegistered> Logger { get; set; }

		[Inject]
		private NavigationManager Navigation { get; set; }

		private string UserEmail = string.Empty;
		private string UserName = string.Empty;
		private string TenantName = string.Empty;
		private string AdminContact = string.Empty;
		/// <summary>
		/// Created once per component instance, so each new instance gets a fresh value.
		/// </summary>
		private string RequestId = Guid.NewGuid().ToString();

		protected override void OnInitialized()
		{
			try
			{
				Logger.LogInformation("***** NOT REGISTERED PAGE ACCESSED *****");

				// Get query parameters
				var uri = new Uri(Navigation.Uri);
				// ParseQuery accepts a leading '?' and yields an empty dictionary for an empty
				// query, so absent parameters just leave the fields empty.
				var queryParams = QueryHelpers.ParseQuery(uri.Query);

				if (queryParams.TryGetValue("email", out var email))
				{
					UserEmail = email.ToString();
					Logger.LogInformation($"***** NOT REGISTERED USER EMAIL: {UserEmail} *****");
				}

				if (queryParams.TryGetValue("name", out var name))
				{
					UserName = name.ToString();
				}

				// Get tenant information from session
				if (HttpContext != null)
				{
					// HttpContext is null when no cascading value is supplied, and then the
					// session is neither read nor written. A missing tenant entry becomes
					// "Unknown".
					TenantName = HttpContext.Session.GetString("TenantName") ?? "Unknown";
					HttpContext.Session.SetString("LastNotRegisteredUser", UserEmail);
					HttpContext.Session.SetString("LastNotRegisteredTime", DateTime.UtcNow.ToString());
				}

				// Set default admin contact
				AdminContact = "Please contact your IT administrator or email: admin@vendor.example";
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "***** ERROR INITIALIZING NOT REGISTERED PAGE *****");
			}
		}

		private void ContactAdmin()
		{
			Logger.LogInformation($"***** ACCESS REQUEST INITIATED FOR: {UserEmail} *****");
			// Navigate to the access request page
			Navigation.NavigateTo($"/auth/access-requested?email={Uri.EscapeDataString(UserEmail)}", forceLoad: false);
		}

		private void TryAgain()
		{
			// Clear session and redirect to company page for retry
			var tenant = HttpContext?.Session.GetString("TenantName");
			// The tenant is read before Clear because clearing removes it. forceLoad below makes a
			// full request instead of client-side navigation.
			HttpContext?.Session.Clear();
			if (!string.IsNullOrEmpty(tenant))
			{
				Navigation.NavigateTo($"/company/{tenant}", forceLoad: true);
			}
			else
			{
				Navigation.NavigateTo("/", forceLoad: true);
			}
		}

		private void GoHome()
		{
			Navigation.NavigateTo("/", forceLoad: true);
		}
	}
}
