/*
 * Shows and edits a tenant's main time zone setting. On first render it loads the system time
 * zones and the tenant's "MainTimeZone" setting, using UTC when the setting has no value. Saving
 * does not write at once: it sets a waiting flag and publishes a confirmation request on the
 * session bus. The confirmed-event handler subscribed in OnInitialized saves only while that flag
 * is set, then reports success or failure back over the bus. Dispose removes the subscription by
 * its stored id.
 */
using Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.Helpers;

using valdetor.Studio.SettingService.Settings;
using System.Collections.ObjectModel;
namespace valdetor.Studio.Shared.Pages.Settings.Components;

public partial class TimeZoneComponent : ComponentBase, IDisposable
{
    /// <summary>
    /// ValdetorApplicationState, allows access to the application and its state.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// ISessionBus, allows access to the session bus for events between pages/components.
    /// </summary>
    [Inject]
    public ISessionBus? SessionBus { get; set; }

    private TenantSetting? TenantSetting { get; set; }
    private TimeZoneInfo? NewTimeZone { get; set; }
    private TimeZoneInfo? CurrentTimeZone { get; set; }
    private Guid Subscription { get; set; }
    private bool IsEditDialogShown { get; set; } = false;
    private bool IsAwaitingConfirmation { get; set; } = false;
    public ReadOnlyCollection<TimeZoneInfo>? TimeZones { get; private set; }

    protected override void OnInitialized()
    {
        // Only a confirmation following this component's own dialog request triggers a save here.
        Subscription = SessionBus!.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x =>
        {
            if (!IsAwaitingConfirmation)
            {
                return;
            }
            // The flag is cleared before the save is awaited, so a second confirmation arriving
            // during the save does not start another write.
            IsAwaitingConfirmation = false;
            await HandleApplyChanges(x);
        });
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            TimeZones = TimeZoneInfo.GetSystemTimeZones();
            TenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(this.ApplicationState.GetCurrentTenantId(), "MainTimeZone");
            // A stored id that matches no system zone leaves CurrentTimeZone null rather than UTC.
            CurrentTimeZone = TenantSetting?.SettingValue != null
                ? TimeZones.FirstOrDefault(t => t.Id == TenantSetting?.SettingValue)
                : TimeZoneInfo.Utc;
            await Task.Delay(1);
            // The data is loaded after the first render, so a re-render must be requested to show
            // it.
            StateHasChanged();
        }
    }

    private void HandleOnSaveChangesClicked()
    {
        IsAwaitingConfirmation = true;
        SessionBus?.Publish(new ConfirmationDialogOnShowEvent
        {
            Title = "Time Zone Settings",
            Body = "Are you sure you want to apply these changes?"
        });
    }
    private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
    {
        try
        {
            if (TenantSetting != null)
            {
                // When no new zone was picked, the current zone is saved again; if both are null,
                // an empty string is stored.
                TenantSetting.SettingValue = (NewTimeZone ?? CurrentTimeZone)?.Id ?? "";
                await TenantSettingsHelper.UpdateTenantSettingAsync(TenantSetting);
            }
            else
            {
                var tenantId = this.ApplicationState.GetCurrentTenantId();
                // The "UTC" default is overwritten on the next line by the selected zone's id.
                TenantSetting = TenantSettingDefaultsFactory.CreateDefaultMainTimeZone(
                tenantId,
                "UTC"
            );
                TenantSetting.SettingValue = (NewTimeZone ?? CurrentTimeZone)?.Id ?? "";
                await TenantSettingsHelper.AddTenantSettingAsync(tenantId, TenantSetting);
            }

            // The zone is looked up again from the saved id, so the display follows what was
            // stored.
            CurrentTimeZone = TimeZones?.FirstOrDefault(t => t.Id == TenantSetting.SettingValue);
            IsEditDialogShown = false;

            SessionBus?.Publish(new ConfirmationDialogOnSucceedEvent());
            // This runs from a bus callback, so the re-render goes through InvokeAsync onto the
            // component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            SessionBus?.Publish(new ConfirmationDialogOnFailedEvent
            {
                Message = ex.Message
            });
        }
    }
    private void OnTimeZoneChanged(ChangeEventArgs e)
    {
        // A null value becomes an empty string, which matches no zone, so NewTimeZone is null and
        // a save keeps the current zone.
        var newTimeZoneId = $"{e.Value}";
        NewTimeZone = TimeZones?.FirstOrDefault(t => t.Id == newTimeZoneId);
    }

    public void Dispose()
    {
        // Without this the bus would keep calling the handler after the component is gone.
        SessionBus?.Unsubscribe(Subscription);
    }
}
