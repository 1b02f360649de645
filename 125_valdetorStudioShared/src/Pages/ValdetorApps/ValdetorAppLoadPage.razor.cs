/*
 * Declares a memberless page component at /apploading, reachable only by users meeting
 * LoggedInPolicy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    [Route("/apploading")]
    [Authorize(Policy = "LoggedInPolicy")]
    public class ValdetorAppLoadPage : ComponentBase
    {
    }
}
