using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Pages.Actions.Components.Wizard
{
	/// <summary>
	/// Child tab component with content
	/// </summary>
	public partial class TabbedWizardItem : ComponentBase
	{
		/// <summary>
		/// Parent containing component
		/// </summary>
		[CascadingParameter]
		public TabbedWizard Container { get; set; }

		/// <summary>
		/// Unique id of tab item
		/// </summary>
		public Guid TabId { get; private set; } = Guid.NewGuid();

		/// <summary>
		/// Tab title
		/// </summary>
		[Parameter]
		public string DisplayName { get; set; } = default!;

		/// <summary>
		/// Tab content
		/// </summary>
		[Parameter]
		public RenderFragment Content { get; set; } = default!;

		/// <summary>
		/// Tab icon content
		/// </summary>
		[Parameter]
		public RenderFragment IconContent { get; set; } = default!;

		/// <summary>
		/// Selected tab indicator
		/// </summary>
		[Parameter]
		public bool Selected { get; set; } = false;

		/// <summary>
		/// Run after rendering is complete
		/// </summary>
		/// <param name="firstRender"></param>
		protected override void OnAfterRender(bool firstRender)
		{
			// Registers with the cascaded parent once, after the first render, so side-list order
			// follows first-render order. The task is not awaited; AddTab logs its own errors, and
			// a missing parent leaves the tab unregistered.
			if (firstRender)
			{
				// This component is ready Container has been received.
				Container?.AddTab(this);
			}
		}
	}
}
