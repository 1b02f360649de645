using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.Actions.Components.Wizard
{
	/// <summary>
	/// TabbedWizart Razor code behind logic
	/// </summary>
	public partial class TabbedWizard
	{
		/// <summary>
		/// List of included tabs
		/// </summary>
		public List<TabbedWizardItem> Tabs { get; set; } = new();

		/// <summary>
		/// current tabs content
		/// </summary>
		public RenderFragment CurrentTabContent { get; set; }

		/// <summary>
		/// Main container child content
		/// </summary>
		[Parameter]
		public RenderFragment HeaderContent { get; set; }

		/// <summary>
		/// Main container child content
		/// </summary>
		[Parameter]
		public RenderFragment FooterContent { get; set; }

		[Parameter]
		public RenderFragment SideFooterContent { get; set; }

		/// <summary>
		/// Container content where tabs are placed
		/// </summary>
		[Parameter]
		public RenderFragment Content { get; set; }

		/// <summary>
		/// Toast service
		/// </summary>
		[Inject]
		public required valdetor.Shared.Services.MessageService MessageService { get; set; }

		/// <summary>
		/// Get active tab class if selected
		/// </summary>
		/// <param name="tab"></param>
		/// <returns></returns>
		private string GetActiveClass(TabbedWizardItem tab)
		{
			string active = "tw-bg-gradient-to-r tw-from-gray-200 tw-to-white tw-text-secondary";
			string inactive = "tw-text-white";

			// Nothing is highlighted while no tab is current; tabs are matched by TabId, not by
			// reference.
			if (CurrentTab is not null && CurrentTab.TabId == tab.TabId)
				return active;
			return inactive;
		}

		/// <summary>
		/// Current tab
		/// </summary>
		public TabbedWizardItem? CurrentTab { get; set; }

		/// <summary>
		/// Manually set active tab and re-render
		/// </summary>
		/// <param name="tab"></param>
		/// <returns></returns>
		public async Task SetActiveTab(TabbedWizardItem tab)
		{
			try
			{
				CurrentTab = tab;
				CurrentTabContent = tab.Content;

				// Yields once before re-rendering; InvokeAsync keeps StateHasChanged on the
				// component's dispatcher after the await.
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				MessageService.LogError(ex.Message, ex);
			}
		}

		/// <summary>
		/// Every tab's content stays rendered; only the current one gets full height, the others
		/// collapse and hide, so their state survives tab switches.
		/// </summary>
		private string IsCurrentTab(TabbedWizardItem tab)
		{
			if (CurrentTab is not null && tab is not null && CurrentTab.TabId == tab.TabId)
				return "tw-h-full tw-visible";
			return "tw-h-0 tw-invisible";
		}

		/// <summary>
		/// Cumulative add of tabs
		/// </summary>
		/// <param name="tabbedContainerTab"></param>
		/// <returns></returns>
		public async Task AddTab(TabbedWizardItem tabbedContainerTab)
		{
			try
			{
				Tabs ??= new();

				// Null tabs and tabs whose TabId is already registered are ignored.
				if (tabbedContainerTab is not null && !Tabs.Any(x => x.TabId == tabbedContainerTab.TabId))
				{
					Tabs.Add(tabbedContainerTab);

					//if only one, select by default
					if (Tabs.Count == 1)
					{
						// The first registered tab becomes current; SetActiveTab already
						// re-renders, so returning avoids a second render.
						await SetActiveTab(tabbedContainerTab);
						return;
					}

					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
			}
			catch (Exception ex)
			{
				MessageService.LogError(ex.Message, ex);
			}
		}
	}
}
