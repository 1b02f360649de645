/*
 * Base for public API controllers: it marks them as API controllers and requires this handler's
 * authentication scheme.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace valdetor.Studio.Api.Controllers;

[ApiController]
[Authorize(AuthenticationSchemes = Handlers.CyraNexApiAuthenticationHandler.AuthenticationSchema)]
public class PublicApiControllerBase : ControllerBase
{
}
