/*
 * Middleware that runs the ValdetorUI scheme for requests under /viewer and ends the pipeline with
 * a challenge if authentication fails; all other paths go straight on.
 */
namespace valdetor.Authorization;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

public class ValdetorUIAuthenticationMiddleware
{
    private readonly RequestDelegate _next;

    public ValdetorUIAuthenticationMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // StartsWithSegments matches whole path segments: /viewer and /viewer/a match, but
        // /viewerx does not.
        if (context.Request.Path.StartsWithSegments(new PathString("/viewer")))
        {
            var result = await context.AuthenticateAsync(ValdetorUIAuthenticationHandler.ValdetorUIAuthenticationSchema);
            if (!result.Succeeded)
            {
                await context.ChallengeAsync(ValdetorUIAuthenticationHandler.ValdetorUIAuthenticationSchema);
                return;
            }
        }

        await _next.Invoke(context);
    }
}
