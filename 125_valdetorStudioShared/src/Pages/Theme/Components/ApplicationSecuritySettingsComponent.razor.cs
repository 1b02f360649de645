/*
 * Edits the server's default MFA setting behind a shared confirmation dialog. Saving publishes a
 * show-dialog event, and the confirmed event that comes back over the session bus writes the
 * setting and publishes a success event. The subscription taken at init is released in Dispose.
 */
using Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
	public partial class ApplicationSecuritySettingsComponent : ComponentBase, IDisposable
	{
		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		public required ISessionBus SessionBus { get; set; }


		public Boolean EnableMfaByDefault { get; set; }
		/// <summary>
		/// True once the server holds a stored value, either at load or after changes are applied.
		/// </summary>
		public Boolean HasServerSetting { get; set; }

		public Guid Subscription { get; private set; }

		private bool AwaitingConfirmation { get; set; }

		protected override void OnInitialized()
		{
			// The returned id is kept so Dispose can remove exactly this handler.
			this.Subscription = this.SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async void (x) => await HandleApplyChanges(x));
			var serverMfaSetting = new ServerSettingsHelper().GetServerMfaSetting();
			this.HasServerSetting = serverMfaSetting.HasValue;
			// A missing server value is shown as disabled.
			this.EnableMfaByDefault = serverMfaSetting ?? false;
		}

		private void HandleOnSaveChangesClicked()
		{
			this.AwaitingConfirmation = true;
			this.SessionBus.Publish(new ConfirmationDialogOnShowEvent
			{
				Title = "Security Settings",
				Body = "Are you sure you want to apply these changes?"
			});
		}

		private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
		{
			// Confirmed events from dialogs opened elsewhere also arrive here; the flag limits
			// saving to confirmations this component asked for.
			if (!this.AwaitingConfirmation)
			{
				return;
			}
			// Cleared before saving so a repeated confirmation does not save twice.
			this.AwaitingConfirmation = false;
			var helper = new ServerSettingsHelper();
			helper.SaveServerMfaSetting(this.EnableMfaByDefault);
			this.HasServerSetting = true;
			this.SessionBus.Publish(new ConfirmationDialogOnSucceedEvent
			{
				Message = "You have successfully changed security settings."
			});
			await InvokeAsync(StateHasChanged);

		}

		public void Dispose()
		{
			this.SessionBus.Unsubscribe(this.Subscription);
		}

	} // public partial class ApplicationSecuritySettingsComponent : ComponentBase
} // namespace valdetor.Studio.Shared.Pages.Theme.Components
