/*
 * Blazor component that loads, edits, saves, clears and tests the Teams bot credentials kept in
 * server settings. On init it subscribes to the session bus confirmation event and loads the three
 * setting keys, showing the stored secret only as a mask. Save and clear do not write directly:
 * each records a pending action and publishes a dialog-show event, and the later confirmed event
 * runs whichever action is pending. The connection test reads the saved values rather than the
 * form fields and asks for a client-credentials token. Dispose removes the bus subscription.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Helpers;

namespace valdetor.Studio.Shared.Pages.Settings.Components;

/// <summary>
/// Panel for configuring the Microsoft Teams Bot settings.
/// Stores Azure App Registration credentials used for Bot Framework authentication.
/// </summary>
public partial class TeamsBotSettingsPanel : ComponentBase, IDisposable
{
	[Inject]
	public required MessageService MessageService { get; set; }

	[Inject]
	public required ILogger<TeamsBotSettingsPanel> Log { get; set; }

	[Inject]
	public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

	[Inject]
	public required NavigationManager NavigationManager { get; set; }

	private string AppId { get; set; } = string.Empty;
	private string AppPassword { get; set; } = string.Empty;
	private string AzureTenantId { get; set; } = string.Empty;
	/// <summary>
	/// Masked form of the stored secret for display; the secret itself is never loaded into
	/// AppPassword, which stays empty until the user types a new one.
	/// </summary>
	private string _existingPasswordMask = string.Empty;

	/// <summary>
	/// Kept so Dispose can unsubscribe; stays null if Subscribe throws during init.
	/// </summary>
	private Guid? _confirmSubscription;
	/// <summary>
	/// Holds "save" or "clear" between the dialog request and its confirmation; any other value
	/// makes a confirmation do nothing.
	/// </summary>
	private string _pendingAction = string.Empty;
	private bool _isTesting;
	private bool _testSuccess;
	private string? _testResult;

	/// <summary>
	/// The password is not part of this check, so a saved ID and tenant count as configured even
	/// without a secret.
	/// </summary>
	private bool IsConfigured => !string.IsNullOrWhiteSpace(AppId) && !string.IsNullOrWhiteSpace(AzureTenantId);

	private string EndpointUrl => NavigationManager.BaseUri.TrimEnd('/') + "/api/messages";

	protected override void OnInitialized()
	{
		try
		{
			_confirmSubscription = SessionBus.Subscribe<valdetor.Shared.Events.ConfirmationDialogOnConfirmedEvent>(
				async (_) => await HandleConfirmedAsync());

			var appId = ServerSettingsTableHelper.GetServerSettingValue("TeamsBotAppId");
			var appPassword = ServerSettingsTableHelper.GetServerSettingValue("TeamsBotAppPassword");
			var tenantId = ServerSettingsTableHelper.GetServerSettingValue("TeamsBotTenantId");

			AppId = appId ?? string.Empty;
			AzureTenantId = tenantId ?? string.Empty;

			// Only the mask is kept, so the form never shows the stored secret.
			if (!string.IsNullOrEmpty(appPassword))
			{
				_existingPasswordMask = MaskSecret(appPassword);
			}
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "Error loading Teams Bot settings");
			MessageService.ShowError("Failed to load Teams Bot settings.", ex);
		}
	}

	private void HandleSaveChanges()
	{
		_pendingAction = "save";
		SessionBus.Publish(new valdetor.Shared.Events.ConfirmationDialogOnShowEvent
		{
			Title = "Teams Bot Settings",
			Body = "Are you sure you want to save these changes? The API will need to be restarted for changes to take effect."
		});
	}

	private void HandleClearSettings()
	{
		_pendingAction = "clear";
		SessionBus.Publish(new valdetor.Shared.Events.ConfirmationDialogOnShowEvent
		{
			Title = "Clear Teams Bot Settings",
			Body = "Are you sure you want to clear all Teams Bot settings? The bot will stop authenticating requests."
		});
	}

	private async Task HandleConfirmedAsync()
	{
		try
		{
			// Confirmed events from the bus carry no payload here, so the recorded action alone
			// decides what runs.
			if (_pendingAction == "save")
			{
				await SaveSettingsAsync();
			}
			else if (_pendingAction == "clear")
			{
				await ClearSettingsAsync();
			}
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "Error applying Teams Bot settings");
			MessageService.ShowError("Failed to apply changes.", ex);
		}
		finally
		{
			// Reset after every confirmation, even a failed one, so a later confirmed event from
			// another dialog on the bus does not repeat this action.
			_pendingAction = string.Empty;
		}
	}

	private async Task SaveSettingsAsync()
	{
		await ServerSettingsTableHelper.SaveServerSettingValueAsync("TeamsBotAppId",
			AppId.Trim(), "TeamsBot", "Azure App Registration ID for Teams Bot");

		// A blank field leaves the stored secret unchanged, so saving other fields does not
		// require retyping it.
		if (!string.IsNullOrWhiteSpace(AppPassword))
		{
			await ServerSettingsTableHelper.SaveServerSettingValueAsync("TeamsBotAppPassword",
				AppPassword.Trim(), "TeamsBot", "Azure App Registration secret for Teams Bot");
			_existingPasswordMask = MaskSecret(AppPassword.Trim());
			// The typed secret is dropped from the field once stored and only its new mask
			// remains.
			AppPassword = string.Empty;
		}

		await ServerSettingsTableHelper.SaveServerSettingValueAsync("TeamsBotTenantId",
			AzureTenantId.Trim(), "TeamsBot", "Azure AD Tenant ID for Teams Bot");

		SessionBus.Publish(new valdetor.Shared.Events.ConfirmationDialogOnSucceedEvent
		{
			Message = "Teams Bot settings saved. Restart the API for changes to take effect."
		});

		// The save runs from a bus callback, so the re-render is sent through the component's
		// dispatcher.
		await InvokeAsync(StateHasChanged);
	}

	private async Task ClearSettingsAsync()
	{
		await ServerSettingsTableHelper.DeleteServerSettingAsync("TeamsBotAppId");
		await ServerSettingsTableHelper.DeleteServerSettingAsync("TeamsBotAppPassword");
		await ServerSettingsTableHelper.DeleteServerSettingAsync("TeamsBotTenantId");

		AppId = string.Empty;
		AppPassword = string.Empty;
		AzureTenantId = string.Empty;
		_existingPasswordMask = string.Empty;

		SessionBus.Publish(new valdetor.Shared.Events.ConfirmationDialogOnSucceedEvent
		{
			Message = "Teams Bot settings cleared. Restart the API for changes to take effect."
		});

		await InvokeAsync(StateHasChanged);
	}

	private static string MaskSecret(string secret)
	{
		// Secrets shorter than 8 characters show only a fixed mask; for 10 characters,
		// "abcdefghij" becomes "abcd**ghij" (4 kept, 2 starred, 4 kept).
		if (string.IsNullOrEmpty(secret) || secret.Length < 8)
			return "****";

		var visibleStart = secret[..4];
		var visibleEnd = secret[^4..];
		var masked = new string('*', secret.Length - 8);
		return visibleStart + masked + visibleEnd;
	}

	private async Task HandleTestConnection()
	{
		_isTesting = true;
		_testResult = null;
		// Renders before the network call so the testing state shows while the request is in
		// flight.
		await InvokeAsync(StateHasChanged);

		try
		{
			// Uses the stored values, so unsaved edits in the form are not what gets tested.
			var appId = ServerSettingsTableHelper.GetServerSettingValue("TeamsBotAppId");
			var appPassword = ServerSettingsTableHelper.GetServerSettingValue("TeamsBotAppPassword");
			var tenantId = ServerSettingsTableHelper.GetServerSettingValue("TeamsBotTenantId");

			if (string.IsNullOrWhiteSpace(appId) || string.IsNullOrWhiteSpace(appPassword))
			{
				_testSuccess = false;
				_testResult = "FAILED: Save the settings first before testing.";
				return;
			}

			using var httpClient = new HttpClient();
			var formContent = new FormUrlEncodedContent(new[]
			{
				new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "client_credentials"),
				new System.Collections.Generic.KeyValuePair<string, string>("client_id", appId),
				new System.Collections.Generic.KeyValuePair<string, string>("client_secret", appPassword),
				new System.Collections.Generic.KeyValuePair<string, string>("scope", "https://api.botframework.com/.default")
			});

			var tokenUrl = $"https://login.microsoftonline.com/{tenantId}/oauth2/v2.0/token";
			// A success status means the identity platform issued a token for these credentials.
			var response = await httpClient.PostAsync(tokenUrl, formContent);

			if (response.IsSuccessStatusCode)
			{
				_testSuccess = true;
				_testResult = "SUCCESS: Credentials are valid. Bot Framework authentication works.";
			}
			else
			{
				var body = await response.Content.ReadAsStringAsync();
				_testSuccess = false;
				try
				{
					var doc = JsonDocument.Parse(body);
					var desc = doc.RootElement.GetProperty("error_description").GetString() ?? "Unknown error";
					// Keeps only the text before the first period, so "A. B. C" shows as "A".
					var firstLine = desc.Split('.')[0];
					_testResult = $"FAILED: {firstLine}";
				}
				catch
				{
					// Reached when the body is not JSON or has no error_description string.
					_testResult = $"FAILED: HTTP {(int)response.StatusCode} - {response.ReasonPhrase}";
				}
			}
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "Error testing Teams Bot connection");
			_testSuccess = false;
			_testResult = $"FAILED: {ex.Message}";
		}
		finally
		{
			// Runs on the early return for missing settings too, so the testing flag is always
			// cleared and the result rendered.
			_isTesting = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	public void Dispose()
	{
		if (_confirmSubscription.HasValue)
			SessionBus.Unsubscribe(_confirmSubscription.Value);
	}
}
