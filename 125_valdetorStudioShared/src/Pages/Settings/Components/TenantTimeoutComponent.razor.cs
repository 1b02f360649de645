/*
 * Lets a user view and change the current tenant's timeout in minutes. On init it subscribes to
 * dialog confirmations on the session bus, then loads and parses the tenant's "TimeoutMinutes"
 * setting. Saving checks the range, sets a flag and asks for a confirmation dialog. The
 * confirmation handler acts only while that flag is set. It then stores the value, reapplies the
 * application timeout and publishes a success event.
 */
using Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Pages.Settings.Components;

public partial class TenantTimeoutComponent : ComponentBase, IDisposable
{
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    private TenantSetting? TenantSetting { get; set; }
    private Guid Subscription { get; set; }
    private bool AwaitingConfirmation { get; set; }
    private Guid TenantId { get; set; }
    public int? TimeoutInterval { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        // The bus delivers confirmations from any dialog, so the handler returns unless this
        // component asked for one; the flag is cleared before saving so a second confirmation does
        // nothing.
        Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x =>
        {
            if (!AwaitingConfirmation)
            {
                return;
            }

            AwaitingConfirmation = false;
            await HandleApplyChanges(x);
        });

        TenantId = ApplicationState.GetCurrentTenantId();

        TenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "TimeoutMinutes");

        // A missing setting or a non-numeric value leaves TimeoutInterval null.
        if (TenantSetting is not null && int.TryParse(TenantSetting.GetValueAsString(), out var value))
        {
            TimeoutInterval = value;
        }
    }

    private void HandleOnSaveChangesClicked()
    {
        // The range is 5 to 4320 inclusive: 4 and 4321 are rejected, while 5 and 4320 go on to
        // confirmation.
        if (TimeoutInterval.HasValue)
        {
            if (TimeoutInterval < 5)
            {
                MessageService.ShowError($"Interval cannot be less than {5} minutes", null);
                return;
            }

            if (TimeoutInterval > 4320)
            {
                MessageService.ShowError($"Interval cannot be more than {4320} minutes", null);
                return;
            }
        }

        AwaitingConfirmation = true;
        SessionBus.Publish(new ConfirmationDialogOnShowEvent
        {
            Title = "Tenant Timeout",
            Body = "Are you sure you want to apply these changes?"
        });
    }

    private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
    {
        // With no stored setting, a default one is built and added, and it is kept so later saves
        // take the update branch.
        if (TenantSetting is null)
        {
            TenantSetting = TenantSettingDefaultsFactory.CreateDefaultTimeout(TenantId, $"{TimeoutInterval}");

            await TenantSettingsHelper.AddTenantSettingAsync(TenantId, TenantSetting);
        }
        else
        {
            TenantSetting.SettingValue = $"{TimeoutInterval}";
            await TenantSettingsHelper.UpdateTenantSettingAsync(TenantSetting);
        }

        await ApplicationState.SetApplicationTimeout(ApplicationState.GetCurrentTenant());

        SessionBus.Publish(new ConfirmationDialogOnSucceedEvent
        {
            Message = "You have successfully changed the application timeout interval."
        });
    }

    public void Dispose()
    {
        // Uses the id returned by Subscribe in OnInitializedAsync.
        SessionBus.Unsubscribe(Subscription);
    }
}
