namespace valdetor.Studio.Website.Controllers
{
	using Microsoft.AspNetCore.Authentication;
	using Microsoft.AspNetCore.Authentication.Cookies;
	using Microsoft.AspNetCore.Authentication.OpenIdConnect;
	using Microsoft.AspNetCore.Authorization;
	using Microsoft.AspNetCore.Http;
	using Microsoft.AspNetCore.Mvc;
	using valdetor.Studio.Website.Services;
	using Serilog;
	using System;
	using System.Data;
	using System.Linq;
	using System.Threading.Tasks;

	/// <summary>
	/// Anonymous access is required because both actions run for users who are not, or no longer,
	/// signed in.
	/// </summary>
	[Route("[controller]/[action]")]
	[AllowAnonymous]
	public class AccountController : Controller
	{
		private readonly IAzureADConfigurationService _azureAdService;
		private readonly IAuthenticationSchemeProvider _schemeProvider;
		private readonly Serilog.ILogger _logger = Log.ForContext<AccountController>();

		public AccountController(IAzureADConfigurationService azureAdService, IAuthenticationSchemeProvider schemeProvider)
		{
			_azureAdService = azureAdService;
			_schemeProvider = schemeProvider;
		}

		/// <summary>
		/// Azure AD-only login endpoint for individual users
		/// </summary>
		[HttpGet]
		public async Task<IActionResult> LoginAzureAD(string tenant, string returnUrl = "/")
		{
			_logger.Information("***** AZURE AD LOGIN CHALLENGE INITIATED FOR TENANT: {Tenant} *****", tenant);

			try
			{
				// Verify tenant configuration
				if (!_azureAdService.IsAzureADEnabled(tenant))
				{
					_logger.Error("Azure AD not enabled for tenant: {Tenant}", tenant);
					return BadRequest($"Azure AD not configured for tenant: {tenant}");
				}

				// Scheme names follow the "AzureAD-{tenant}" pattern, e.g. tenant "acme" uses
				// "AzureAD-acme"; Logout builds the same name.
				var schemeName = $"AzureAD-{tenant}";

				// CRITICAL: Check if the authentication scheme exists before attempting challenge
				// Schemes are registered at startup, and new tenants won't have schemes until app restart
				var scheme = await _schemeProvider.GetSchemeAsync(schemeName);
				// Schemes are registered at startup, so a tenant added later has configuration but
				// no scheme; challenging an unknown scheme would throw.
				if (scheme == null)
				{
					_logger.Error("Azure AD authentication scheme {SchemeName} not registered for tenant {Tenant}. " +
						"The tenant configuration may have been added after application startup. " +
						"Please restart the application to register the scheme.", schemeName, tenant);
					return BadRequest($"Azure AD authentication scheme not registered for tenant: {tenant}. " +
						"Please contact your administrator. The application may need to be restarted.");
				}

				// Store the tenant name in session to prevent cross-tenant authentication
				// This ensures the callback processes the authentication for the correct tenant
				HttpContext.Session.SetString("TenantName", tenant);

				// Only return to addresses within this application after sign-in
				if (!string.IsNullOrEmpty(returnUrl) && !Url.IsLocalUrl(returnUrl))
				{
					// Replacing a non-local returnUrl with "/" keeps the post-login redirect
					// inside this application.
					_logger.Warning("Ignoring non-local return URL for tenant {Tenant}", tenant);
					returnUrl = "/";
				}

				// The tenant is placed both in session and in the auth properties so the callback
				// can identify the tenant either way.
				var properties = new AuthenticationProperties
				{
					RedirectUri = returnUrl, // Direct to the original requested URL
					Items = { { "tenant", tenant } }
				};

				_logger.Information("Initiating authentication challenge with scheme: {SchemeName}", schemeName);

				// Challenge ONLY the specific tenant scheme - no combined authentication
				// This provides direct user property access from Azure AD for Active Users logging
				return Challenge(properties, schemeName);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error during Azure AD login for tenant: {Tenant}", tenant);
				return BadRequest($"Authentication error for tenant: {tenant}");
			}
		}

		/// <summary>
		/// Logout endpoint that works for both Azure AD and Identity users
		/// Redirects to provider logout (Azure AD or Identity), then back to /Account/LoggedOut
		/// </summary>
		[HttpGet]
		public async Task<IActionResult> Logout()
		{
			_logger.Information("***** USER SIGN OUT INITIATED *****");

			// Get tenant from session before clearing it
			var tenant = HttpContext.Session.GetString("TenantName");
			_logger.Information("Current authentication state - Tenant: {Tenant}, IsAuthenticated: {IsAuth}",
				tenant, User?.Identity?.IsAuthenticated);

			// Clear the session
			HttpContext.Session.Clear();
			_logger.Information("Session cleared");

			// Clear any Anti-forgery tokens and auth cookies
			var cookiesToClear = Request.Cookies.Keys.Where(key =>
				key.StartsWith(".AspNetCore.") || key.StartsWith("Identity.") ||
				key.Contains("Antiforgery") || key.Contains("Session") || key.Contains("Auth")
			).ToList();

			// Each cookie is deleted once at root path and once under the tenant path, because a
			// browser only drops a cookie whose path matches the deletion.
			foreach (var cookieName in cookiesToClear)
			{
				// Delete with both root path and tenant-specific path to ensure complete removal
				var cookieOptions = new CookieOptions
				{
					Path = "/",
					Secure = true,
					SameSite = SameSiteMode.Lax,
					HttpOnly = true,
					Expires = DateTimeOffset.UtcNow.AddDays(-1)
				};

				Response.Cookies.Delete(cookieName, cookieOptions);

				// Also try deleting tenant-specific cookies if we have a tenant
				if (!string.IsNullOrEmpty(tenant))
				{
					var tenantCookieOptions = new CookieOptions
					{
						Path = $"/company/{tenant}",
						Secure = true,
						SameSite = SameSiteMode.Lax,
						HttpOnly = true,
						Expires = DateTimeOffset.UtcNow.AddDays(-1)
					};
					Response.Cookies.Delete(cookieName, tenantCookieOptions);
				}

				_logger.Information("Deleted cookie: {CookieName}", cookieName);
			}

			// Determine if user is Azure AD or Identity authenticated
			if (!string.IsNullOrEmpty(tenant))
			{
				var schemeName = $"AzureAD-{tenant}";

				// Check if we have an Azure AD authentication for this tenant
				try
				{
					// Authenticating with the tenant scheme decides whether a provider sign-out is
					// needed; any failure falls through to the local sign-out below.
					var authenticateResult = await HttpContext.AuthenticateAsync(schemeName);
					if (authenticateResult?.Succeeded == true)
					{
						// Azure AD authentication exists, sign out from it with redirect to our logout page
						_logger.Information("Signing out Azure AD user from tenant: {Tenant}", tenant);

						// CRITICAL: Also sign out from CookieAuthenticationDefaults to clear the main auth cookie
						await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
						_logger.Information("Signed out from CookieAuthenticationDefaults");

						// Also need to add prompt=select_account parameter to force Azure re-authentication
						// Using RedirectUri with prompt parameter
						var properties = new AuthenticationProperties
						{
							RedirectUri = "/Account/LoggedOut",
							Items =
							{
								{ "tenant", tenant },
								{ "prompt", "select_account" } // Forces account selection on next login
							}
						};
						// Returning here hands the response to the OpenID Connect handler, which
						// redirects to Azure AD and then to /Account/LoggedOut.
						return SignOut(properties, schemeName);
					}
				}
				catch (Exception ex)
				{
					_logger.Warning(ex, "Could not sign out from Azure AD scheme {SchemeName}, falling back to Identity", schemeName);
				}
			}

			// Identity user: sign out from Identity cookies
			_logger.Information("Signing out from Identity.Application");
			try
			{
				// Sign out from both authentication schemes
				// Cookies is for Azure AD and potentially other OAuth providers
				// Identity.Application is for local Identity users
				await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
				// Reached when there is no tenant, the tenant scheme did not authenticate, or it
				// threw; both local schemes are signed out.
				await HttpContext.SignOutAsync(Microsoft.AspNetCore.Identity.IdentityConstants.ApplicationScheme);
				_logger.Information("Successfully signed out from all authentication schemes");
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, "Error during sign out from authentication schemes");
			}

			// Redirect to logged out page
			return LocalRedirect("/Account/LoggedOut");
		}
	}
}
