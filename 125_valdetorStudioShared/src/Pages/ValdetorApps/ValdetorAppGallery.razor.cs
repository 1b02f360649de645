/*
 * Grid or list layout for the app gallery; an unset value means Grid, which is 0.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Api.Dto;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers;
using valdetor.Roles;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    public enum AppViewType
    {
        Grid,
        List
    }
}
