using Microsoft.AspNetCore.Components;
using System;
#pragma warning disable 1591
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Blocks;
using valdetor.BlockViews;
using valdetor.Shared.Enums;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
	/// <summary>
	/// Footer for a block panel; it renders nothing unless the block is a calculator, the panel is
	/// open, and the panel is neither read only nor base knowledge.
	/// </summary>
	public class BlockPanelFooter : ComponentBase, IDisposable
	{
		private const string DashboardIconMarkup =
			"<svg class=\"tw-object-contain tw-h-3 tw-w-3\" viewBox=\"0 0 25 25\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">" +
			"<path d=\"M23.0469 13.2812H14.4531C13.8059 13.2812 13.2812 13.8059 13.2812 14.4531V23.0469C13.2812 23.6941 13.8059 24.2188 14.4531 24.2188H23.0469C23.6941 24.2188 24.2188 23.6941 24.2188 23.0469V14.4531C24.2188 13.8059 23.6941 13.2812 23.0469 13.2812Z\" fill=\"currentColor\"></path>" +
			"<path d=\"M10.5469 13.2812H1.95312C1.30592 13.2812 0.78125 13.8059 0.78125 14.4531V23.0469C0.78125 23.6941 1.30592 24.2188 1.95312 24.2188H10.5469C11.1941 24.2188 11.7188 23.6941 11.7188 23.0469V14.4531C11.7188 13.8059 11.1941 13.2812 10.5469 13.2812Z\" fill=\"currentColor\"></path>" +
			"<path d=\"M23.0469 0.78125H14.4531C13.8059 0.78125 13.2812 1.30592 13.2812 1.95312V10.5469C13.2812 11.1941 13.8059 11.7188 14.4531 11.7188H23.0469C23.6941 11.7188 24.2188 11.1941 24.2188 10.5469V1.95312C24.2188 1.30592 23.6941 0.78125 23.0469 0.78125Z\" fill=\"currentColor\"></path>" +
			"<path d=\"M10.5469 0.78125H1.95312C1.30592 0.78125 0.78125 1.30592 0.78125 1.95312V10.5469C0.78125 11.1941 1.30592 11.7188 1.95312 11.7188H10.5469C11.1941 11.7188 11.7188 11.1941 11.7188 10.5469V1.95312C11.7188 1.30592 11.1941 0.78125 10.5469 0.78125Z\" fill=\"currentColor\"></path>" +
			"</svg>";

		#region parameters

		/// <summary>
		/// The panel that is used
		/// </summary>
		[CascadingParameter]
		public BlockPanelContainer PanelComponent { get; set; }

		/// <summary>
		/// The block that this panel is displaying.
		/// </summary>
		[Parameter]
		public BaseBlock Block { get; set; }

		[Parameter]
		public EventCallback<EBlockCommand> OnBlockFooterCommand { get; set; }

		[Parameter]
		public EventCallback<(CalculatorBlock Block, object View)> OnAddCalculatorDashboardBlock { get; set; }
		
		[Parameter]
		public bool ReadOnlyMode { get; set; } = false;

		[Parameter]
		public bool IsCollapsed { get; set; } = false;

		[Parameter]
		public bool IsBaseKnowledge { get; set; } = false;

		#endregion

		#region injected services

		[Inject]
		public required ValdetorViewFactory ValdetorViewFactory { get; set; }

		[Inject]
		public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

		#endregion

		#region properties

		public bool IsCalculatorBlock { get; set; } = false;

		/// <summary>
		///  Determines if the calculator block output is one value (scalar).
		/// </summary>
		public bool IsCalculatorOutputSingle { get; set; } = false;
		/// <summary>
		///  Determines if the calculator block output is a datatable.
		/// </summary>
		public bool IsCalculatorOutputDatatable { get; set; } = false;

		public bool ShowAddToDashboardButton { get; private set; }

		/// <summary>
		/// Determines if the calculator block output has been exported as a single value
		/// </summary>
		public bool IsSingleOnDashboard { get; set; } = false;

		public bool AddingCalculatorToDashboard { get; private set; } = false;

		public bool AddingSingleValueToDashboard { get; private set; } = false;

		#region override methods

		protected override void OnInitialized()
		{
			if ( Block is CalculatorBlock)
			{
				IsCalculatorBlock = true;
				IsCalculatorOutputSingle = CheckCalculatorOutputIsSingle(Block);
				IsCalculatorOutputDatatable = CheckCalculatorOutputIsDatatable(Block);
				ShowAddToDashboardButton = ImplementsCalculatorPanel();
				Block.ExecutedEvent += HandleBlockExecuted;
			}
		}

		public void Dispose()
		{
			if (Block != null)
				Block.ExecutedEvent -= HandleBlockExecuted;
		}

		/// <summary>
		/// Execution can change the output shape, so the single and datatable flags are recomputed;
		/// the dashboard button flag is left as set in OnInitialized.
		/// </summary>
		private void HandleBlockExecuted(BaseBlock block)
		{
			if (Block is CalculatorBlock)
			{
				IsCalculatorBlock = true;
				IsCalculatorOutputSingle = CheckCalculatorOutputIsSingle(Block);
				IsCalculatorOutputDatatable = CheckCalculatorOutputIsDatatable(Block);
				// The event may be raised off the renderer's context, so the render is marshalled
				// through InvokeAsync.
				InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// True only when a dashboard block whose parent is this block exists and the notebook
		/// dashboard has a panel fed by that dashboard block; a missing notebook or dashboard gives
		/// false.
		/// </summary>
		private bool IsOnNotebookDashboard ()
		{
			// Get the notebook dashboard
			var dashboard = Block?.Notebook?.NotebookDashboard;

			// Get the dashboard block
			var dashboardBlock = Block?.Notebook?.DashboardBlocks.FirstOrDefault(x => x.ParentBlock?.BlockId == Block.BlockId);

			// Check if the dashboard contains a panel with the CalculatorBlock type
			return dashboardBlock != null && dashboard != null && dashboard.DashboardPanels.Any(x => x.InputBlockId == dashboardBlock.BlockId);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// An empty render tree here hides the whole footer, including the authorization check.
			if (IsCollapsed || !IsCalculatorBlock || ReadOnlyMode || IsBaseKnowledge)
			{
				return;
			}

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-p-4");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "tw-flex tw-justify-between tw-w-full");
			builder.OpenComponent<AuthorizeView>(4);
			builder.AddAttribute(5, "Policy", "AnalysisManagePolicy");
			// The authentication state is not used; the policy only gates whether the buttons
			// render.
			builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => new RenderFragment(RenderDashboardButtons)));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
		}

		#endregion

		#region private methods

		/// <summary>
		/// Sequence numbers continue from the outer tree at 7 and jump to 21, so they stay distinct
		/// within this builder.
		/// </summary>
		private void RenderDashboardButtons(RenderTreeBuilder builder)
		{
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
			if (IsCalculatorOutputSingle)
			{
				builder.OpenComponent<SuperButton>(9);
				builder.AddAttribute(10, "ButtonSize", ButtonSize.Small);
				builder.AddAttribute(11, "ButtonStyle", ButtonStyle.Secondary);
				builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCalculatorsingleValueToDashboard));
				builder.AddAttribute(13, "Loading", AddingSingleValueToDashboard);
				// Disabled once the value is already on the notebook dashboard, so it is not added
				// twice; this is re-evaluated on every render.
				builder.AddAttribute(14, "Disabled", IsOnNotebookDashboard());
				builder.AddAttribute(15, "ChildContent", new RenderFragment(RenderAddToDashboardLabel));
				builder.CloseComponent();
			}
			// A second check of the same policy inside the first one; both must pass for the panel
			// button to show.
			builder.OpenComponent<AuthorizeView>(21);
			builder.AddAttribute(22, "Policy", "AnalysisManagePolicy");
			builder.AddAttribute(23, "Authorized", (RenderFragment<AuthenticationState>)(calculatorDashboardContext => new RenderFragment(RenderCalculatorPanelButton)));
			builder.CloseComponent();
			builder.CloseElement();
		}

		private void RenderCalculatorPanelButton(RenderTreeBuilder builder)
		{
			if (ShowAddToDashboardButton)
			{
				builder.OpenComponent<SuperButton>(24);
				builder.AddAttribute(25, "ButtonSize", ButtonSize.Small);
				builder.AddAttribute(26, "ButtonStyle", ButtonStyle.Secondary);
				builder.AddAttribute(27, "Loading", AddingCalculatorToDashboard);
				builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCalculatorDisplayToDashboard));
				builder.AddAttribute(29, "ChildContent", new RenderFragment(RenderAddToDashboardLabel));
				builder.CloseComponent();
			}
		}

		private void RenderAddToDashboardLabel(RenderTreeBuilder builder)
		{
			// This fragment renders into each button's own child content, so its sequence numbers
			// may restart at 0.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-1.5");
			builder.AddMarkupContent(2, DashboardIconMarkup);
			builder.OpenElement(3, "span");
			builder.AddContent(4, L["Notebook.AddToDashboard"].Value);
			builder.CloseElement();
			builder.CloseElement();
		}

		private bool CheckCalculatorOutputIsSingle( BaseBlock block )
		{
			return BlockHelper.IsSingleValueOutput( block );
		}

		private bool CheckCalculatorOutputIsDatatable( BaseBlock block )
		{
			return BlockHelper.IsDatatableValueOutput( block );
		}

		/// <summary>
		/// A CalculatorBlock was added to the notebook, or we modified the panel components that will be shown on the dashboard
		/// We will add a a DashboardBlock to the notebook. That will then also create a DashboardPanel, and will cause the
		/// render of the block panel to bubble up the block tree, getting to the Valdetor dashboard that will update to render
		/// the new notebook, the new dashboard, the new dashboard panel, so that the updated calculator will then be rendered for the user
		/// </summary>
		private async Task AddCalculatorDisplayToDashboard ()
		{
			// The loading flag is rendered before the callback so the spinner shows while the
			// parent adds the block.
			AddingCalculatorToDashboard = true;
			await InvokeAsync(StateHasChanged);

			// Make sure the parent block is a CalculatorBlock (which should be anyway)
			if (Block is CalculatorBlock calculatorBlock)
			{
				// get the view to show on the dashboard. From the notebook.
				if (PanelComponent?.ChildView != null )
				{
					// Nothing is raised when the panel has no child view, yet the loading state is
					// still cleared below.
					await OnAddCalculatorDashboardBlock.InvokeAsync((calculatorBlock, PanelComponent.ChildView));
				}
			}

			// The one millisecond delay yields once before clearing the flag, so the loading
			// render has a chance to reach the screen even if the callback finished at once.
			await Task.Delay(1);
			AddingCalculatorToDashboard = false;
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Add the calculatorblock with single value to the dashboard
		/// We will add a DashboardBlock to the notebook. That will then also create a DashboardPanel, and will cause the
		/// render of the block panel to bubble up the block tree, getting to the Valdetor dashboard that will update to render
		/// the new notebook, the new dashboard, the new dashboard panel, so that the updated calculator will then be rendered for the user
		/// </summary>
		private async Task AddCalculatorsingleValueToDashboard()
		{
			// Same loading pattern as the calculator view button, but with its own flag so only
			// the clicked button shows loading.
			AddingSingleValueToDashboard = true;
			await InvokeAsync(StateHasChanged);
			
			// Make sure the parent block is a CalculatorBlock (which should be anyway)
			if (Block is CalculatorBlock)
			{
				// start the process of showing the value.
				if (PanelComponent?.ChildView != null)
				{
					// The parent handles the command; the button's disabled state then follows
					// from IsOnNotebookDashboard on the next render.
					await OnBlockFooterCommand.InvokeAsync(EBlockCommand.AddSelectorSingleValue);
				}
			}

			await Task.Delay(1);
			AddingSingleValueToDashboard = false;
			await InvokeAsync(StateHasChanged);
        }

		/// <summary>
		/// Evaluated once in OnInitialized; the view type is looked up by interface name, so a
		/// renamed interface would silently hide the button.
		/// </summary>
		private bool ImplementsCalculatorPanel()
		{
			var blockView = ValdetorViewHelper.GetViewSafely(ValdetorViewFactory,Block);
			return blockView?.GetInterface("ICalculatorDashboardPanel") != null;
		}

        #endregion


        #endregion
    }
}
