/*
 * Renders the footer of a notebook block panel, which offers "add to dashboard" buttons for
 * calculator blocks to users who satisfy AnalysisManagePolicy. Nothing is drawn in mini mode or
 * when collapsed, and only an empty wrapper is drawn in read-only mode. For a CalculatorBlock,
 * initialization computes the output-shape flags and whether the block's view implements
 * ICalculatorDashboardPanel, then subscribes to ExecutedEvent so the shape flags are recomputed
 * after each run. Dispose removes that subscription. One button raises OnBlockFooterCommand with
 * AddToDashboard; the other forwards the block and the panel's child view to the dashboard
 * component's OnAddCalculatorDashboardBlock callback.
 */
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Components.ValdetorBlockNotebook
{
    public class ValdetorBlockPanelFooterComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Policy name used by both AuthorizeView wrappers; each wrapper renders its buttons only
        /// for users the policy authorizes.
        /// </summary>
        private const string AnalysisManagePolicy = "AnalysisManagePolicy";

        /// <summary>
        /// Inline SVG shared by both buttons and emitted as raw markup; fill="currentColor" makes
        /// it take the button's text colour.
        /// </summary>
        private const string AddToDashboardIcon =
            "<svg class=\"object-contain tw-h-4\" width=\"20\" height=\"20 \" viewBox=\"0 0 25 25\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">" +
            "<path d=\"M23.0469 13.2812H14.4531C13.8059 13.2812 13.2812 13.8059 13.2812 14.4531V23.0469C13.2812 23.6941 13.8059 24.2188 14.4531 24.2188H23.0469C23.6941 24.2188 24.2188 23.6941 24.2188 23.0469V14.4531C24.2188 13.8059 23.6941 13.2812 23.0469 13.2812Z\" fill=\"currentColor\"></path>" +
            "<path d=\"M10.5469 13.2812H1.95312C1.30592 13.2812 0.78125 13.8059 0.78125 14.4531V23.0469C0.78125 23.6941 1.30592 24.2188 1.95312 24.2188H10.5469C11.1941 24.2188 11.7188 23.6941 11.7188 23.0469V14.4531C11.7188 13.8059 11.1941 13.2812 10.5469 13.2812Z\" fill=\"currentColor\"></path>" +
            "<path d=\"M23.0469 0.78125H14.4531C13.8059 0.78125 13.2812 1.30592 13.2812 1.95312V10.5469C13.2812 11.1941 13.8059 11.7188 14.4531 11.7188H23.0469C23.6941 11.7188 24.2188 11.1941 24.2188 10.5469V1.95312C24.2188 1.30592 23.6941 0.78125 23.0469 0.78125Z\" fill=\"currentColor\"></path>" +
            "<path d=\"M10.5469 0.78125H1.95312C1.30592 0.78125 0.78125 1.30592 0.78125 1.95312V10.5469C0.78125 11.1941 1.30592 11.7188 1.95312 11.7188H10.5469C11.1941 11.7188 11.7188 11.1941 11.7188 10.5469V1.95312C11.7188 1.30592 11.1941 0.78125 10.5469 0.78125Z\" fill=\"currentColor\"></path>" +
            "</svg>";

        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
        [CascadingParameter] public required ValdetorBlockNotebookDashboardComponent NotebookDashboardComponent { get; set; }
        [CascadingParameter] public required ValdetorBlockPanelComponent PanelComponent { get; set; }

        [Parameter] public BaseBlock Block { get; set; }
        [Parameter] public EventCallback<EBlockCommand> OnBlockFooterCommand { get; set; }
        [Parameter] public EventCallback<EBlockCommand> OnAddCalculatorDashboardBlock { get; set; }
        [Parameter] public bool ReadOnlyMode { get; set; }
        [Parameter] public bool IsCollapsed { get; set; }

        [Inject] public required ValdetorViewFactory ValdetorViewFactory { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        public bool IsCalculatorBlock { get; set; }
        public bool IsCalculatorOutputSingle { get; set; }
        public bool IsCalculatorOutputDatatable { get; set; }
        /// <summary>
        /// Set only in OnInitialized and not refreshed by HandleBlockExecuted, so it reflects the
        /// view resolved for the block when the component first initialized.
        /// </summary>
        public bool ShowAddToDashboardButton { get; private set; }
        public bool IsSingleOnDashboard { get; set; }

        /// <summary>
        /// Only CalculatorBlock instances get the flags and the event subscription; for any other
        /// block every flag stays false, so RenderCalculatorButtons draws nothing.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Block != null && Block is CalculatorBlock)
            {
                IsCalculatorBlock = true;
                IsCalculatorOutputSingle = CheckCalculatorOutputIsSingle(Block);
                IsCalculatorOutputDatatable = CheckCalculatorOutputIsDatatable(Block);

                // Check if we should show the "Add to Dashboard" button for custom panels
                ShowAddToDashboardButton = ImplementsCalculatorPanel();

                // Must be paired with the unsubscription in Dispose; otherwise the block keeps a
                // reference to this component after it leaves the page.
                Block.ExecutedEvent += HandleBlockExecuted;
            }
        }

        /// <summary>
        /// Runs for any non-null Block, including non-calculator blocks that never subscribed; with
        /// a standard event, removing a handler that was never added has no effect.
        /// </summary>
        public void Dispose()
        {
            if (Block != null)
                Block.ExecutedEvent -= HandleBlockExecuted;
        }

        /// <summary>
        /// Ignores the block argument and re-reads the component's own Block. Because the event may
        /// be raised off the renderer's context, the re-render goes through
        /// InvokeAsync(StateHasChanged).
        /// </summary>
        private void HandleBlockExecuted(BaseBlock block)
        {
            if (Block != null && Block is CalculatorBlock)
            {
                IsCalculatorBlock = true;
                IsCalculatorOutputSingle = CheckCalculatorOutputIsSingle(Block);
                IsCalculatorOutputDatatable = CheckCalculatorOutputIsDatatable(Block);
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Returns true only when all three lookups succeed. Example: for notebook id N, find the
        /// project dashboard named "N", find the notebook dashboard block D whose ParentBlock is
        /// this block, then check for a panel with InputBlockId equal to D.BlockId. A miss at any
        /// step returns false.
        /// </summary>
        private bool IsOnNotebookDashboard()
        {
            var dashboard = ApplicationState.ApplicationStateContainer.CurrentProject.Dashboards.FirstOrDefault(x => x.Name == PanelComponent.NotebookId.ToString());

            var currentBlockDashboard = PanelComponent.NotebookDashboardComponent.Notebook.DashboardBlocks
                               .FirstOrDefault(x => x.ParentBlock.BlockId == Block.BlockId);

            if (currentBlockDashboard != null && dashboard != null)
            {
                return dashboard.DashboardPanels.Any(x => x.InputBlockId == currentBlockDashboard.BlockId);
            }

            return false;
        }

        /// <summary>
        /// Check if calculator block can be displayed as a single value on the dashboard
        /// </summary>
        private bool CheckCalculatorOutputIsSingle(BaseBlock block)
        {
            return BlockHelper.IsSingleValueOutput(block);
        }

        /// <summary>
        /// Check if calculator block's output is a datatable
        /// </summary>
        private bool CheckCalculatorOutputIsDatatable(BaseBlock block)
        {
            return BlockHelper.IsDatatableValueOutput(block);
        }

        /// <summary>
        /// Notify ValdetorBlockNotebookDashboardComponent to add a dashboard panel from calculator block.
        /// </summary>
        private async Task AddCalculatorDisplayToDashboard()
        {
            // Sends a tuple of the block as CalculatorBlock together with the panel's ChildView.
            // This is reachable only from the second button, which is rendered only for calculator
            // blocks.
            await NotebookDashboardComponent.OnAddCalculatorDashboardBlock.InvokeAsync((Block as CalculatorBlock, PanelComponent.ChildView));
        }

        /// <summary>
        /// Check if the loaded block content view supports calculator block panel.
        /// </summary>
        private bool ImplementsCalculatorPanel()
        {
            // A null view type yields false. Otherwise the type is checked for an implemented
            // interface, looked up by the name ICalculatorDashboardPanel.
            var view = ValdetorViewHelper.GetViewSafely(ValdetorViewFactory, Block, NotebookDashboardComponent.MiniMode);
            return view?.GetInterface("ICalculatorDashboardPanel") != null;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returns before opening any element, so mini mode and collapsed panels render no
            // footer markup at all.
            if (NotebookDashboardComponent.MiniMode || IsCollapsed)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-px-8 tw-pb-8");
            // In read-only mode only the empty outer div is rendered.
            if (!ReadOnlyMode)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-justify-between tw-w-full");
                builder.OpenComponent<AuthorizeView>(4);
                builder.AddComponentParameter(5, "Policy", AnalysisManagePolicy);
                // The AuthenticationState context is ignored; AuthorizeView invokes this fragment
                // only when the policy succeeds.
                builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => content => RenderCalculatorButtons(content)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// For non-calculator blocks the authorized content is empty. Otherwise an empty flex div
        /// fills the left slot of the parent justify-between row, and the right-aligned button
        /// group follows it.
        /// </summary>
        private void RenderCalculatorButtons(RenderTreeBuilder builder)
        {
            if (!IsCalculatorBlock)
            {
                return;
            }

            builder.AddMarkupContent(7, "<div class=\"tw-flex tw-justify-start tw-space-x-2\"></div>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
            if (IsCalculatorOutputSingle)
            {
                // Recomputed on every render, so once the block has a panel on the notebook
                // dashboard, the next render greys out and disables this button.
                var alreadyOnDashboard = IsOnNotebookDashboard();
                builder.OpenElement(10, "div");
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "class", "tw-border tw-rounded-lg tw-text-secondary tw-text-xs tw-font-semibold tw-h-10 tw-px-3 tw-flex tw-items-center tw-justify-center tw-space-x-1 " + (alreadyOnDashboard ? "tw-bg-gray-50 tw-cursor-not-allowed" : ""));
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "disabled", alreadyOnDashboard);
                // Delegates the action to the parent through OnBlockFooterCommand instead of
                // modifying the dashboard here.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBlockFooterCommand.InvokeAsync(EBlockCommand.AddToDashboard)));
                builder.AddMarkupContent(16, AddToDashboardIcon);
                builder.OpenElement(17, "span");
                builder.AddContent(18, L["Dashboard.Panel.AddToDashboard"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // A second AuthorizeView re-checks the same policy around the custom-panel button.
            // That button does not depend on IsCalculatorOutputSingle, so a block can show both
            // buttons.
            builder.OpenComponent<AuthorizeView>(19);
            builder.AddComponentParameter(20, "Policy", AnalysisManagePolicy);
            builder.AddAttribute(21, "Authorized", (RenderFragment<AuthenticationState>)(calculatorDashboardContext => content => RenderAddToDashboardButton(content)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders only when the block's view implements ICalculatorDashboardPanel, as computed at
        /// initialization.
        /// </summary>
        private void RenderAddToDashboardButton(RenderTreeBuilder builder)
        {
            if (!ShowAddToDashboardButton)
            {
                return;
            }

            builder.OpenElement(22, "div");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "tw-border tw-rounded-lg  tw-text-secondary tw-text-xs tw-font-semibold tw-h-10 tw-px-3 tw-flex tw-items-center tw-justify-center tw-space-x-1");
            builder.AddAttribute(25, "type", "button");
            // Unlike the single-value button, this one goes straight to the dashboard component
            // through AddCalculatorDisplayToDashboard and has no already-on-dashboard check.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCalculatorDisplayToDashboard));
            builder.AddMarkupContent(27, AddToDashboardIcon);
            builder.OpenElement(28, "span");
            builder.AddContent(29, L["Dashboard.Panel.AddToDashboard"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
