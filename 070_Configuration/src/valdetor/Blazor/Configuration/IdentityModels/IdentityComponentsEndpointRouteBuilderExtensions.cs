using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using valdetor.IdentityAuthentication.Models;

namespace valdetor.Blazor.Configuration.IdentityModels;

public static class IdentityComponentsEndpointRouteBuilderExtensions
{
	/// <summary>
	/// Example implementation of additional endpoints.
	/// </summary>
	/// <param name="endpoints">The endpoint route builder to add the account endpoints to.</param>
	/// <returns>The builder of the account route group.</returns>
	public static IEndpointConventionBuilder MapAdditionalIdentityEndpoints(this IEndpointRouteBuilder endpoints)
	{
		ArgumentNullException.ThrowIfNull(endpoints);

		var accountGroup = endpoints.MapGroup("/Account");

		// The endpoint is POST-only and binds returnUrl from the form body.
		accountGroup.MapPost("/Logout", async (
			ClaimsPrincipal user,
			SignInManager<ApplicationUser> signInManager,
			[FromForm] string returnUrl) =>
		{
			await signInManager.SignOutAsync();
			// The "~/" prefix keeps the redirect app-relative. LocalRedirect rejects non-local
			// targets, and an empty returnUrl goes to the root.
			return TypedResults.LocalRedirect($"~/{returnUrl}");
		});

		// This group is created and protected by authorization, but no endpoints are mapped on it.
		var manageGroup = accountGroup.MapGroup("/Manage").RequireAuthorization();

		return accountGroup;
	}
}
