/*
 * Shows the signed-in user's applications and lets them search, open one or sign out. After the
 * first render it loads the user's apps once, keeps the full sorted list in AllApps and a filtered
 * copy in Apps, and logs the count. The search handler rebuilds Apps from AllApps, and the
 * remaining helpers pick thumbnail sources, format dates by tenant culture and build the sign-out
 * navigation.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Api.Dto.GlobalLog;

namespace valdetor.Studio.Shared.Pages.ValdetorApps;

[Authorize(Policy = "LoggedInPolicy")]
[Layout(typeof(BlankLayout))]
[Route("/applications")]
public partial class ValdetorAppsUserIndex : ComponentBase
{
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get;set; }

    [Inject]
    public required MessageService MessageService { get;set; }

    [Inject]
    public required NavigationManager Navigator { get;set; }

    public string SearchString { get;set; }

    public List<TblApp> Apps { get; private set; } = new List<TblApp>();

    public List<TblApp> AllApps { get; private set; } = new List<TblApp>();

    public bool Loading { get; private set; }

    public bool Ready { get; private set; }

    private async Task NavigateToApp(TblApp app)
    {
        await ApplicationState.NavigateToApp(app.AppId);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading only on the first render keeps later re-renders from querying again.
        if (firstRender)
        {
            await GetApps();
            Ready = true;
            StateHasChanged();
        }
    }

    private async Task GetApps()
    {
        try
        {
            Loading = true;
            // The short delay yields so the render showing Loading can run before the database
            // call.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            var apps = await DbService.Database.MindizeApps.GetMyAppsAsync(ApplicationState.GetCurrentUserId());
            // Sorted by name, with duplicate names ordered newest first.
            AllApps = apps.OrderBy(x => x.Name).ThenByDescending(x => x.DateCreated).ToList();
            // Apps is a separate list, so search filtering never removes entries from AllApps.
            Apps = new List<TblApp>(AllApps);
            ApplicationState.SendEntityGlobalLogSession(
                GlobalActionConstants.ListApps, "Apps", $"User App count: {apps.Count()}");

            Loading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Errors go to the message service, and Loading is not reset on this path.
            MessageService.ShowError(ex);
        }
    }

    private async Task HandleOnSearch(string text)
    {
        // Filtering reads SearchString, not the passed text, as a case-insensitive substring
        // match, so "rep" matches "Reports".
        if (string.IsNullOrWhiteSpace(SearchString))
        {
            Apps = new List<TblApp>(AllApps);
        }
        else
        {
            Apps = AllApps.Where(x => x.Name.Contains(SearchString, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private string GetAppImage(TblApp app)
    {
        // A missing thumbnail falls back to the logo, data URIs pass through, and anything else is
        // treated as raw base64 PNG.
        if (string.IsNullOrWhiteSpace(app.Thumbnail))
            return ApplicationState.LogoUrl;

        if (app.Thumbnail.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            return app.Thumbnail;

        return $"data:image/png;base64,{app.Thumbnail}";
    }

    private void SignOut()
    {
        var endpoint = GenerateSignoutEndpoint();
        // A forced load makes the browser request the endpoint from the server instead of routing
        // inside the app.
        Navigator?.NavigateTo(endpoint ?? "", true);
    }

    private string? GenerateSignoutEndpoint()
    {
        // Only Identity authentication has a sign-out path, and the other cases yield an empty
        // string.
        return CyraNexStaticInfo.AuthenticationMethod switch
        {
            AuthenticationType.Desktop => string.Empty,
            AuthenticationType.Identity => "Account/Signout",
            _ => string.Empty,
        };
    }

    private string FormatDate(DateTime dateTime)
    {
        var tenantId = ApplicationState?.GetCurrentTenantId();
        // Without a tenant the en-US culture is used, and "d" gives that culture's short date
        // pattern.
        var culture = CultureInfo.GetCultureInfo(tenantId.HasValue ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US");
        return dateTime.ToString("d", culture);
    }
}
