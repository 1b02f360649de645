/*
 * Loads a tenant's MFA-by-default flag, falling back to the server-wide value when the tenant has
 * none, and saves edits only after the user confirms in a dialog driven over the session bus.
 * Saving sets a pending flag and publishes a show event. The confirmed-event handler acts only
 * while that flag is set, so confirmations raised by other dialogs are ignored.
 */
namespace valdetor.Studio.Shared.Pages.Settings.Components;

using Microsoft.AspNetCore.Components;
using valdetor.Studio.Helpers;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;

/// <summary>
/// Tenant Security Settings Component - Configure MFA defaults for a tenant.
/// </summary>
public partial class TenantSecuritySettingsComponent : ComponentBase, IDisposable
{
	[CascadingParameter]
	public required ValdetorApplicationState ApplicationState { get; set; }

	[Inject]
	public required ISessionBus SessionBus { get; set; }

	[Inject]
	public required MessageService MessageService { get; set; }

	private Guid Subscription { get; set; }

	private bool AwaitingConfirmation { get; set; }

	private Guid TenantId { get; set; }

	public bool EnableMfaByDefault { get; set; }

	public bool HasTenantSetting { get; set; }

	public bool ServerMfaEnabled { get; set; }

	protected override async Task OnInitializedAsync()
	{
		// The returned id is kept so Dispose can unsubscribe.
		Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
		TenantId = ApplicationState.GetCurrentTenantId();

		var serverSettingsHelper = new ServerSettingsHelper();
		ServerMfaEnabled = serverSettingsHelper.GetServerMfaSetting() ?? false;

		var tenantMfaSetting = await serverSettingsHelper.GetTenantMfaSettingInternalAsync(TenantId);
		HasTenantSetting = tenantMfaSetting.HasValue;
		// Example: tenant value null and server true gives a checked box while HasTenantSetting
		// stays false.
		EnableMfaByDefault = tenantMfaSetting ?? ServerMfaEnabled;
	}

	private void HandleOnSaveChangesClicked()
	{
		AwaitingConfirmation = true;
		SessionBus.Publish(new ConfirmationDialogOnShowEvent
		{
			Title = "Tenant Security Settings",
			Body = "Are you sure you want to apply these changes?"
		});
	}

	private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
	{
		if (!AwaitingConfirmation)
		{
			return;
		}
		// Cleared before awaiting the save, so a repeated confirmation during it does nothing.
		AwaitingConfirmation = false;
		var serverSettingsHelper = new ServerSettingsHelper();
		await serverSettingsHelper.SaveTenantMfaSettingAsync(TenantId, EnableMfaByDefault);

		HasTenantSetting = true;

		SessionBus.Publish(new ConfirmationDialogOnSucceedEvent
		{
			Message = "You have successfully changed tenant security settings."
		});

		// Bus callbacks are not UI events, so re-rendering is requested through the component's
		// dispatcher.
		await InvokeAsync(StateHasChanged);
	}

	public void Dispose()
	{
		SessionBus.Unsubscribe(Subscription);
	}
}
