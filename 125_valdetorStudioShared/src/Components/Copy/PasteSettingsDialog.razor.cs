/*
 * A generic paste dialog over CopySettingsCache<TItem>. The user either pastes text or picks one
 * of their recent copies, and the item rebuilt by PasteFromString goes to the parent through
 * OnPaste. The user's recent copies, and the tenant time zone used to show their dates, are loaded
 * after the first render, with Loading covering the gap. Removing one copy or all copies updates
 * the shared cache first, and updates the local dictionary only when that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Shared.Services.Copy;

namespace valdetor.Studio.Shared.Components.Copy;

public partial class PasteSettingsDialog<TItem> : ComponentBase
{
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public CopySettingsCache<TItem> CopySettingsCache { get; set; }

    [Parameter]
    public EventCallback<TItem> OnPaste { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    [Inject]
    public ValdetorDbService DbService { get; set; }

    private string PastedSettings { get; set; }

    private IEnumerable<PasteType> ValidPasteTypes { get; set; }

    private PasteType CurrentPasteType { get; set; }

    /// <summary>
    /// A local snapshot of the current user's copies, taken once after the first render. The
    /// removal handlers keep it in step with the cache.
    /// </summary>
    private Dictionary<ICopy, string> UserCopyCache { get; set; }

    private enum PasteType
    {
        Text,
        Recent
    }

    private bool Loading { get; set; }

    private TimeZoneInfo TimezoneInfo { get; set; }

    protected override void OnInitialized()
    {
        CurrentPasteType = PasteType.Text;
        Loading = true;
        SetValidPasteType();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // Because this runs after the first render, the dialog has already rendered once
                // with Loading true. If either step throws, Loading stays true and the error goes
                // to OnException.
                SetTenantTimeZone();
                SetUserCopyCache();
                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                await OnException.InvokeAsync(ex);
            }
        }
    }

    private void SetTenantTimeZone()
    {
        // The tenant setting is resolved with inheritance and falls back to UTC when absent. An id
        // the system does not know makes FindSystemTimeZoneById throw, and the first-render catch
        // passes that to OnException.
        var timeZone = DbService.Database.TenantSettings.GetSettingWithInheritance(
            this.ApplicationState.GetCurrentTenantId(),
            "MainTimeZone") ?? "UTC";

        TimezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
    }

    private void SetUserCopyCache()
    {
        UserCopyCache = CopySettingsCache.GetUserCopyCache(this.ApplicationState.GetCurrentUserId());
    }

    private void SetValidPasteType()
    {
        ValidPasteTypes = Enum.GetValues<PasteType>();
    }

    private string GetConvertedDate(DateTime utcDate)
    {
        // Until the time zone has been loaded, dates are shown in UTC as given.
        if (TimezoneInfo != null)
        {
            var localDateTime = TimeZoneInfo.ConvertTimeFromUtc(utcDate, TimezoneInfo);
            return FormatDateTime(localDateTime);
        }
        return FormatDateTime(utcDate);
    }

    private string FormatDateTime(DateTime dateTime)
    {
        var tenantId = ApplicationState?.GetCurrentTenantId();
        // The "f" pattern gives a long date with a short time, in the tenant's culture, or in
        // en-US when no tenant is known.
        var cultureInfo = CultureInfo.GetCultureInfo(tenantId is not null ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US");
        return dateTime.ToString("f", cultureInfo);
    }

    private async Task HandleOnPaste()
    {
        if (!string.IsNullOrEmpty(PastedSettings))
        {
            // paste logic
            var item = this.CopySettingsCache.PasteFromString(PastedSettings);
            await OnPaste.InvokeAsync(item);
        }
    }

    private async Task HandleOnClose()
    {
        Visible = false;
        await OnClose.InvokeAsync();
    }


    private async Task HandleOnCurrentPasteTypeChanged(PasteType args)
    {
        CurrentPasteType = args;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleOnRecentCopySelected(string args)
    {
        if (!string.IsNullOrEmpty(args))
        {
            // A recent copy is pasted by routing its text through the same path as typed text.
            PastedSettings = args;
            await HandleOnPaste();
        }
    }

    private async Task HandleOnRemoveSelectedCopy(ICopy args)
    {
        if (args == null)
            return;

        // The local entry is removed only when the cache reports success, so the list does not
        // drop a copy that the cache still holds.
        if (CopySettingsCache.ClearCopyFromCache(this.ApplicationState.GetCurrentUserId(), args.Id))
        {
            UserCopyCache.Remove(args);
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task HandleOnRemoveAllCopy()
    {
        if (CopySettingsCache.ClearAllFromCache(this.ApplicationState.GetCurrentUserId()))
        {
            UserCopyCache.Clear();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }
}
