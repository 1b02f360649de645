namespace valdetor.Studio.Website.Middleware
{
	using Microsoft.AspNetCore.Authentication;
	using Microsoft.AspNetCore.Builder;
	using Microsoft.AspNetCore.Http;
	using Microsoft.Extensions.DependencyInjection;
	using Serilog;
	using System;
	using System.Linq;
	using System.Threading.Tasks;

	/// <summary>
	/// Middleware to validate and clean corrupted authentication cookies before they cause errors
	/// </summary>
	public class CookieValidationMiddleware
	{
		/// <summary>
		/// Middleware is constructed once for the app, so scoped services must come from a scope
		/// created per request rather than from the constructor.
		/// </summary>
		private readonly RequestDelegate _next;
		private readonly Serilog.ILogger _logger = Log.ForContext<CookieValidationMiddleware>();
		private readonly IServiceProvider _serviceProvider;

		public CookieValidationMiddleware(RequestDelegate next, IServiceProvider serviceProvider)
		{
			_next = next;
			_serviceProvider = serviceProvider;
		}

		public async Task InvokeAsync(HttpContext context)
		{
			try
			{
				// Check for corrupted authentication cookies
				var hasAuthCookies = context.Request.Cookies.Keys.Any(k =>
					k.StartsWith(".AspNetCore.") || k.StartsWith("Identity.")
				);

				// Only signed-in requests that carry framework or Identity cookies are checked;
				// anonymous requests go straight to the tenant check.
				if (hasAuthCookies && context.User?.Identity?.IsAuthenticated == true)
				{
					// Validate that claims contain valid GUIDs using FindFirst FIRST (before accessing .Value)
					var nameIdClaim = context.User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");

					// Check the name identifier claim for corrupted values
					if (nameIdClaim != null && !string.IsNullOrEmpty(nameIdClaim.Value))
					{
						// A non-GUID identifier is treated as a damaged cookie: cookies are
						// cleared and the request is redirected to login instead of running later
						// code that would fail on it.
						if (!Guid.TryParse(nameIdClaim.Value, out _))
						{
							// Corrupted Name Identifier detected
							_logger.Warning("Detected corrupted authentication cookie with invalid GUID: {InvalidGuid}. Clearing cookies to prevent 500 error.", nameIdClaim.Value);

							// Clear the corrupted cookies
							await ClearAuthenticationCookies(context);

							// Redirect to login
							var currentPath = context.Request.Path.Value ?? "/";
							context.Response.Redirect($"/Account/Login?ReturnUrl={Uri.EscapeDataString(currentPath)}");
							// Returning here skips the rest of the pipeline, so the redirect is
							// the whole response.
							return;
						}
					}

					// Check valdetor internal user ID claim
					var valdetorUserIdClaim = context.User.FindFirst("ValdetorUserId");
					if (valdetorUserIdClaim != null && !string.IsNullOrEmpty(valdetorUserIdClaim.Value))
					{
						if (!Guid.TryParse(valdetorUserIdClaim.Value, out _))
						{
							_logger.Warning("Detected corrupted ValdetorUserId claim with invalid GUID: {InvalidGuid}. Clearing cookies.", valdetorUserIdClaim.Value);
							await ClearAuthenticationCookies(context);

							var currentPath = context.Request.Path.Value ?? "/";
							context.Response.Redirect($"/Account/Login?ReturnUrl={Uri.EscapeDataString(currentPath)}");
							return;
						}
					}
				}

				// Additional check for tenant-specific authentication issues
				var requestPath = context.Request.Path.Value ?? string.Empty;
				// A path like "/company/acme/reports" splits into ["company", "acme", "reports"],
				// so index 1 is the tenant.
				if (requestPath.StartsWith("/company/", StringComparison.OrdinalIgnoreCase))
				{
					// Extract tenant from path
					var pathParts = requestPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
					if (pathParts.Length >= 2)
					{
						var tenant = pathParts[1];

						// Use scoped service provider to resolve services
						using (var scope = _serviceProvider.CreateScope())
						{
							var tenantCache = scope.ServiceProvider.GetRequiredService<valdetor.Studio.Website.Services.ITenantCacheService>();
							var usesAzureAD = tenantCache.TenantUsesAzureAD(tenant);

							if (usesAzureAD)
							{
								// This tenant should use Azure AD
								// Check if user is authenticated but via wrong scheme
								if (context.User?.Identity?.IsAuthenticated == true)
								{
									var authType = context.User.Identity.AuthenticationType;
									// A local cookie sign-in on a tenant that uses Azure AD is
									// cleared, but the request still continues down the pipeline
									// with the current user.
									if (authType == "Identity.Application" || authType == "Cookies")
									{
										// Wrong authentication scheme for this tenant
										_logger.Information("User authenticated via {AuthType} trying to access Azure AD tenant {Tenant}. Clearing Identity cookies.", authType, tenant);
										await ClearAuthenticationCookies(context);
									}
								}
							}
						}
					}
				}

				try
				{
					// GUID format errors thrown further down the pipeline are caught here so they
					// end in a login redirect rather than an error response.
					await _next(context);
				}
				catch (FormatException fex) when (fex.Message.Contains("Guid should contain 32 digits"))
				{
					// Catch any Guid format exceptions that might slip through
					_logger.Warning(fex, "Invalid GUID format detected in authentication cookie. Clearing cookies and redirecting to login.");

					await ClearAuthenticationCookies(context);

					var currentPath = context.Request.Path.Value ?? "/";
					context.Response.Redirect($"/Account/Login?ReturnUrl={Uri.EscapeDataString(currentPath)}");
				}
			}
			catch (FormatException fex) when (fex.Message.Contains("Guid"))
			{
				// Handle GUID parsing errors in the middleware itself
				_logger.Warning(fex, "GUID format error in CookieValidationMiddleware. Clearing cookies and redirecting to login.");

				// Reached when GUID parsing fails in this middleware's own checks; the message
				// match keeps other format errors propagating.
				await ClearAuthenticationCookies(context);

				var currentPath = context.Request.Path.Value ?? "/";
				context.Response.Redirect($"/Account/Login?ReturnUrl={Uri.EscapeDataString(currentPath)}");
			}
		}

		/// <summary>
		/// Signs out both cookie schemes, deletes matching cookies with root path and clears
		/// session; failures are logged only, so callers always go on to redirect.
		/// </summary>
		private async Task ClearAuthenticationCookies(HttpContext context)
		{
			try
			{
				// Sign out from authentication
				await context.SignOutAsync("Cookies");
				await context.SignOutAsync("Identity.Application");

				// List of cookie names to clear
				var cookiesToClear = context.Request.Cookies.Keys.Where(key =>
					key.StartsWith(".AspNetCore.") ||
					key.StartsWith("Identity.") ||
					key.Contains("Auth")
				).ToList();

				// Clear each authentication cookie
				foreach (var cookieName in cookiesToClear)
				{
					var cookieOptions = new CookieOptions
					{
						Path = "/",
						Secure = true,
						SameSite = SameSiteMode.Lax,
						HttpOnly = true,
						Expires = DateTimeOffset.UtcNow.AddDays(-1)
					};

					// Deletion only matches cookies set with the same path, so cookies issued
					// under another path are not removed here.
					context.Response.Cookies.Delete(cookieName, cookieOptions);
					_logger.Information("Deleted corrupted cookie: {CookieName}", cookieName);
				}

				// Clear session
				context.Session?.Clear();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error clearing authentication cookies");
			}
		}
	}

	/// <summary>
	/// Extension method to easily add the middleware
	/// </summary>
	public static class CookieValidationMiddlewareExtensions
	{
		public static IApplicationBuilder UseCookieValidation(this IApplicationBuilder builder)
		{
			return builder.UseMiddleware<CookieValidationMiddleware>();
		}
	}
}
