/*
 * Declares the injected services, the parameters and the state that the lifecycle and rendering
 * code share, plus a few event handlers. The tooltip handlers wait one second before showing a
 * tooltip and cancel that wait when the pointer leaves. The column view callback rebuilds the
 * tabs. The chart handlers rerun the line chart and check that MaxTimePeriod stays in range. All
 * state is held in plain properties, so a handler that changes them relies on a following render
 * to show the change.
 */
using valdetor.BlockViews.CommonViews.CaseFrequencyByVariant;
using valdetor.ComponentBus;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Shared.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.DashboardComponents.ValdetorGenericGrid;
using valdetor.Studio.DashboardComponents.ValdetorHistogram;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;
using valdetor.Studio.DashboardComponents.ValdetorOverviewGrid;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.SuperCharts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.BlockViews.CommonViews.LogOverview
{
    public partial class LogOverviewComponent : ComponentBase
    {
        [Inject]
        public required ILogger<LogOverviewComponent> Log { get; set; }

        [Inject]
        public required CaptureScreenshotService ScreenshotService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public Guid DatasetId { get; set; }

        [Parameter]        
        public ValdetorNotebook Notebook { get; set; }

        [Parameter]
        public Guid UserId { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Only SetLoader changes this, by flipping it, so its value depends on SetLoader calls
        /// coming in pairs.
        /// </summary>
        public bool Loading { get; set; }
        public string CurrentTab { get; set; }
        /// <summary>
        /// Holds the output of whichever calculator ran last. Views that check it show No Data when
        /// it is null.
        /// </summary>
        public DataTable CurrentOutputDatatable { get; set; }
        public string HistogramCategoryLabel { get; private set; }
        public string HistogramTitle { get; private set; }

        public List<DataRow> HistogramStatsRows { get; set; }

        public ValdetorHistogramComponentOptions HistogramOptions { get; set; }

        public List<string> CustomColumnHeaders { get; set; }

        public GridSortResult CurrentSortOption { get; private set; }
        public bool ComingSoonFlag { get; private set; }

        public string LoadingStatus { get; set; }

        public ValdetorGenericGridOptions GeneralGridOptions { get; set; }

        public string ActiveTabClass { get; set; }

        public SuperColumn SelectedTab { get; set; }

        private IEnumerable<TabDetails> Tabs { get; set; }

        private CalculatorVariantsOutput VariantsOutput { get; set; }
        public string OverviewId { get; set; }

        #region Chart Construction Values

        /// <summary>
        /// Chooses which branch of the right pane renders. SwitchTab sets it only when it receives
        /// a non-empty tab name.
        /// </summary>
        private SpecialColumnType CurrentTabColumnType { get; set; }
        /// <summary>
        /// Decides whether a double-valued chart offers the activity dropdown; only Event shows it.
        /// </summary>
        private SourceEnum CurrentColumnSource { get; set; }
        #endregion

        private TabDetails HoverTarget { get; set; }
        private double TooltipXPosition { get; set; }
        private double TooltipYPosition { get; set; }
        private bool TooltipVisible { get; set; }
        private string SearchInput { get; set; }

        /// <summary>
        /// Shared by the hover and leave handlers. Leaving cancels the pending hover wait and
        /// installs a new source for the next hover.
        /// </summary>
        private CancellationTokenSource TokenSource { get; set; }

        public DatasetAttributeViewSettings ColumnViewSettings { get; private set; }


        #region Unprotected area


        private string CategoryColumn { get; set; }

        private List<string> ValueColumns { get; set; }

        /// <summary>
        /// Valid from 1 to 10000, and reset to 100 on every tab change.
        /// </summary>
        private int MaxTimePeriod { get; set; }

        private List<DatePeriodSelectionObject> ValidOverTimePeriod { get; set; }

        private bool BarChartLoading { get; set; }

        private string DateTimeParameterErrorMessage { get; set; }

        private string ActivityName { get; set; }

        private List<string> ValidActivityNames { get; set; }

        public DatePeriodSelectionObject CurrentDatePeriod { get; private set; }

        #endregion
        #region StateHasChanged Methods

        /// <summary>
        /// Waits one second, then measures the tab list, the tab-padding element and the hovered
        /// tab through a JavaScript function and places the tooltip. X is the tab's left edge plus
        /// the list width; Y is the tab's top minus its height minus the padding element's height.
        /// For example, left 10, width 300, top 200, height 30 and padding 50 give 310 and 120. A
        /// cancelled wait still runs the continuation, which sees IsCanceled and does nothing.
        /// </summary>
        private async void HandleTabHover(TabDetails tab)
        {
            //add delay to prevent the tooltip pop up and open fast when switching between tabs
            if(TokenSource == null)
            {
                TokenSource = new CancellationTokenSource();
            }
                       

            await Task.Delay(1000, TokenSource.Token).ContinueWith(async (task) =>
            {
                if (!task.IsCanceled)
                {
                    var elementRect = await JSRuntime.InvokeAsync<DOMRect>("getElementDOMRect", "tablist");
                        
                    var tooltipContainerRect = await JSRuntime.InvokeAsync<DOMRect>("getElementDOMRect", "tab-padding");
                    var elementToolTipRect = await JSRuntime.InvokeAsync<DOMRect>("getElementDOMRect", tab.ColumnName);

                    HoverTarget = tab;
                    TooltipXPosition = elementToolTipRect.Left + elementRect.Width;
                    TooltipYPosition = (elementToolTipRect.Y - elementToolTipRect.Height) - tooltipContainerRect.Height;
                    TooltipVisible = true;

                    await InvokeAsync(StateHasChanged);
                }
            });
        }

        /// <summary>
        /// Cancels any pending hover and hides the tooltip at once.
        /// </summary>
        private void HandleTabLeave()
        {
            TokenSource?.Cancel();
            TokenSource = new CancellationTokenSource();

            TooltipVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// Null settings clear ColumnViewSettings, so PopulateTabNames falls back to listing every
        /// visible column.
        /// </summary>
        private void HandleOnColumnViewChanged(DatasetAttributeViewSettings settings)
        {
            ColumnViewSettings = null;
            if(settings != null)
            {
                ColumnViewSettings = settings;
            }
            LoadTabs();
        }

        #endregion
        /// <summary>
        /// Int32 and Int64 both map to Integer; other types return their enum name, such as Double.
        /// </summary>
        private static string GetDataTypeString(TypeEnum type)
        {
            switch(type)
            {
                case TypeEnum.Int32:
                    return "Integer";
                case TypeEnum.Int64:
                    return "Integer";
                default:
                    return Enum.GetName(type);
            }
        }

        /// <summary>
        /// Renders twice: first with BarChartLoading true so the spinner appears, then again after
        /// SetBarChart has replaced the table and series. SetBarChart reports its own errors, so
        /// the flag is always reset afterwards.
        /// </summary>
        private async void HandleOnApplyBarChartChanges()
        {
            this.BarChartLoading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            this.SetBarChart(SelectedTab);
            this.BarChartLoading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Stores the value, then clears or sets the error text used as the Apply button's tooltip.
        /// </summary>
        private void HandleOnMaxTimePeriodChanged(int args) 
        {
            MaxTimePeriod = args;
            if (this.HasValidDateTimeParameters()) 
            {
                DateTimeParameterErrorMessage = string.Empty;
            }
            else 
            {
                DateTimeParameterErrorMessage = "Max Time Period should have a value between 1 and 10000";
            }
        }

        /// <summary>
        /// The range is 1 to 10000 inclusive: 0 and 10001 fail, while 1 and 10000 pass.
        /// </summary>
        private bool HasValidDateTimeParameters() 
        {
            if (MaxTimePeriod <= 0 || MaxTimePeriod > 10000) 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the root element id that was created when the component initialized.
        /// </summary>
        public string GetContainerId() 
        {
            return OverviewId;
        }
    }
}
