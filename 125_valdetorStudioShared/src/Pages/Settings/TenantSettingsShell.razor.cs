/*
 * Renders a tenant settings page, tracking which setting item is selected and a data source for
 * the current tenant. On initialization it subscribes to confirmation-dialog success events so the
 * page re-renders, selects the Time item, and builds the data source. Each parameter update
 * rebuilds the source only if the tenant id changed. Dispose removes the subscriptions.
 */
namespace valdetor.Studio.Shared.Pages.Settings;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using valdetor.Blazor.Components.Settings;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Pages.Settings.Components;
using valdetor.Studio.Shared.Resources;

/// <summary>
/// Tenant-wide settings page with sidebar navigation and content panels.
/// </summary>
public partial class TenantSettingsShell : ComponentBase, IDisposable
{
	[Parameter]
	[EditorRequired]
	public Guid TenantId { get; set; }

	[Parameter]
	[EditorRequired]
	public string TenantName { get; set; } = string.Empty;

	[Parameter]
	public string? SidebarSubtitle { get; set; }

	[Inject] public required ISessionBus SessionBus { get; set; }
	[Inject] public required IStringLocalizer<SharedResources> L { get; set; }

	private SettingItems SelectedSettingItem { get; set; }
	private TenantSettingsDataSource? TenantDataSource { get; set; }

	private string SidebarTitle => L["Settings.Title"].Value;

	private readonly List<Guid> _subscriptions = new();

	protected override void OnInitialized()
	{
		_subscriptions.Add(SessionBus.Subscribe<ConfirmationDialogOnSucceedEvent>(args =>
		{
			// InvokeAsync runs the re-render on the renderer's dispatcher, since the bus callback
			// may arrive on another thread.
			InvokeAsync(StateHasChanged);
		}));

		SelectedSettingItem = SettingItems.Time;
		BuildTenantDataSource();
	}

	protected override void OnParametersSet()
	{
		BuildTenantDataSource();
	}

	private Guid _lastBuiltTenantId;

	private void BuildTenantDataSource()
	{
		// An empty id clears both the source and the remembered id, so a later valid id always
		// builds fresh.
		if (TenantId == Guid.Empty)
		{
			TenantDataSource = null;
			_lastBuiltTenantId = Guid.Empty;
			return;
		}

		// A new TenantName with an unchanged TenantId does not rebuild the source.
		if (TenantDataSource is null || _lastBuiltTenantId != TenantId)
		{
			var name = string.IsNullOrWhiteSpace(TenantName) ? "Unknown" : TenantName;
			TenantDataSource = new TenantSettingsDataSource(TenantId, name);
			_lastBuiltTenantId = TenantId;
		}
	}

	private void HandleOnClickSettingItem(SettingItems selectedItem)
	{
		SelectedSettingItem = selectedItem;
		StateHasChanged();
	}

	private const string SelectedCss = "tw-bg-primary tw-bg-opacity-10 tw-font-bold tw-rounded-lg";

	private string SelectedSettingCss(SettingItems selectedItem)
	{
		// Only the selected item gets the highlight classes; every other item gets an empty class
		// string.
		return SelectedSettingItem.Equals(selectedItem) ? SelectedCss : string.Empty;
	}

	public void Dispose()
	{
		foreach (var subscription in _subscriptions)
		{
			SessionBus.Unsubscribe(subscription);
		}
	}
}
