/*
 * Shows a popup card for one process-map node: a header with an edit icon, action buttons, a table
 * of statistics and, when allowed, quick activity filters. OnInitialized runs once and turns the
 * Node and its activity info into label/value strings in ActivityData. BuildRenderTree then draws
 * the card from that dictionary and the current parameters. The component does not act on button
 * clicks itself. It forwards them to the parent's EventCallbacks, except for the histogram, which
 * it publishes on the session bus as a request to open a display-only notebook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using static valdetor.BlockViews.CommonViews.Process.Filters.ProcessMapQuickFilter;
using valdetor.Super.Components.Button;
using valdetor.BlockViews.CommonViews.Process.Filters;

namespace valdetor.BlockViews.CommonViews.Process;

/// <summary>
/// Renders its markup by hand in BuildRenderTree rather than from Razor markup. Each section is
/// wrapped in its own region so that its sequence numbers can restart at zero.
/// </summary>
public class ProcessNodePopupComponent : ComponentBase
{

    [Inject]
    public ILogger<ProcessNodePopupComponent> Log { get; set; }

    [Inject]
    public ISessionBus SessionBus { get; set; }

    [Parameter]
    public bool IsFilterHidden { get; set; }

    [Parameter]
    public ProcessMapNode Node { get; set; }

    [Parameter]
    public EventCallback<FilterBlock> OnAddFilter { get; set; }

    [Parameter]
    public EventCallback<FilterBlock> OnRemoveFilter { get; set; }

    [Parameter]
    public EventCallback<string> OnEditActivity { get; set; }

    [Parameter]
    public ValdetorNotebook Notebook { get; set; }

    [Parameter]
    public EventCallback<SuperCaseView> OnShowData { get; set; }

    [Parameter]
    public EventCallback OnTakeAction { get; set; }

    [Parameter]
    public List<FilterBlock> ExistingFilters { get; set; }

    [Parameter]
    public SuperCaseView CaseView { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public ValdetorProcessMap ProcessMap { get; set; }

    /// <summary>
    /// Maps each row label to its display text and is filled once, in OnInitialized. Because the
    /// keys are distinct literals, Add never hits a duplicate key.
    /// </summary>
    public Dictionary<string, string> ActivityData { get; set; }

    /// <summary>
    /// Method invoked when the component is ready to start, having received its
    /// initial parameters from its parent in the render tree.
    /// </summary>
    protected override void OnInitialized()
    {
        // Created before the Node check, so a null Node still leaves an empty dictionary and
        // BuildActivityData draws an empty section instead of returning early.
        ActivityData = new Dictionary<string, string>();

        // Every statistic below comes from Node, so a null Node means no rows are added at all.
        if (Node != null)
        {
            var activityInfo = GetNodeActivityInfo(Node?.Name);

            ActivityData.Add("Activity Name", Node?.DisplayName);

            if (activityInfo is not null)
            {
                if (!string.IsNullOrEmpty(activityInfo?.DisplayName))
                {
                    // The negation applies to the nullable result of an ordinal, case-sensitive
                    // Equals, so the row is added only when the activity's display name differs
                    // from the node's. For example, "Approve" and "approve" count as different and
                    // both are shown.
                    if (!activityInfo?.DisplayName.Equals(Node?.DisplayName) == true)
                    {
                        ActivityData.Add("Display Name", activityInfo?.DisplayName);
                    }
                }
            }

            // Interpolating a null count gives an empty string, not "N/A".
            ActivityData.Add("Case Count", $"{Node?.CaseCount}");
            ActivityData.Add("Event Count", $"{Node?.Events?.Count()}");
            ActivityData.Add("Case Percent", FormatPercentage(Node?.CasePercent));

            // Each duration row is computed separately, so one aggregate that throws shows "N/A"
            // without hiding the others.
            if (Node?.HasDuration == true)
            {
                ActivityData.Add("Average Duration", GetAggregateTimeSpanAsString(EnumAggregateFunction.Average));
                ActivityData.Add("Sum Duration", GetAggregateTimeSpanAsString(EnumAggregateFunction.Sum));
                ActivityData.Add("Median Duration", GetAggregateTimeSpanAsString(EnumAggregateFunction.Median));
                ActivityData.Add("Max Duration", GetAggregateTimeSpanAsString(EnumAggregateFunction.Max));
            }

            // Added last so that the colour swatch is the final entry; BuildActivityData
            // recognises it by its key.
            if (activityInfo is not null)
            {
                ActivityData.Add("Activity Color", activityInfo?.Color);
            }

            base.OnInitialized();
        }
    }
    /// <summary>
    /// Wraps the node's aggregate calculation so that any exception is logged and the row reads
    /// "N/A" instead of breaking initialization.
    /// </summary>
    private string GetAggregateTimeSpanAsString(EnumAggregateFunction aggregateFunction)
    {
        try
        {
            var value = Node?.CalculateAggregateTimeSpan(aggregateFunction);
            return FormatTimeSpanValue(value);
        }
        catch (Exception ex)
        {
            // The message names this type and method, and no format arguments are passed.
            Log?.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}", Array.Empty<object>());
        }
        return "N/A";
    }

    /// <summary>
    /// A missing node or a null aggregate both give "N/A"; otherwise the shared helper does the
    /// formatting.
    /// </summary>
    private string FormatTimeSpanValue(TimeSpan? durationValue)
    {
        if (Node == null || durationValue == null)
            return "N/A";

        return TimeSpanFormatHelper.FormatTimeSpanValue(durationValue.GetValueOrDefault());
    }

    /// <summary>
    /// Returns null for a null or empty name. Otherwise it looks the name up in the case view's log
    /// activity list, and the null-conditional chain also gives null when any link is missing.
    /// </summary>
    public SuperActivityInfo GetNodeActivityInfo(string nodeName)
    {
        if (!string.IsNullOrEmpty(nodeName))
        {
            return CaseView?.Log?.ActivityInfoList?.FindInfo(nodeName);
        }
        return null;
    }

    /// <summary>
    /// Expects a fraction, not a percentage: the "%" format specifier multiplies by 100.
    /// </summary>
    private string FormatPercentage(double? percentage)
    {
        if (percentage == null)
            return "N/A";

        var percentageValue = percentage.GetValueOrDefault();

        // The number of decimals grows as the value shrinks, so small shares don't round to zero.
        // For example, 0.0005 gives "0.05%" and 0.005 gives "0.5%", while 0.255 gives "25.5%".
        // Zero and negative values also take this first branch, and 0 gives "0%".
        if (percentageValue < 0.001)
        {
            return percentageValue.ToString("0.##%");
        }
        else if (percentageValue < 0.01)
        {
            return percentageValue.ToString("0.#%");
        }
        else
        {
            // When the fraction has no digits, the decimal point is dropped, so 0.25 formats as
            // "25%" and 1.0 as "100%".
            return percentageValue.ToString("#.#%");
        }
    }
    /// <summary>
    /// Both handlers only relay the quick-filter child's callbacks to the parent's OnAddFilter and
    /// OnRemoveFilter.
    /// </summary>
    private async Task HandleRemoveFilter(FilterBlock filter)
    {
        await OnRemoveFilter.InvokeAsync(filter);
    }
    private async Task HandleAddFilter(FilterBlock filter)
    {
        await OnAddFilter.InvokeAsync(filter);
    }


    /// <summary>
    /// Without a process map the popup treats the view as not in duration mode, which hides the
    /// histogram button.
    /// </summary>
    private bool IsDurationMode()
    {
        if (ProcessMap == null) { return false; }

        return ProcessMap.IsDurationMode();
    }

    /// <summary>
    /// Builds a one-block list: a histogram that counts over the "~calc~CaseDuration" column. It
    /// asks, through the session bus, for that list to be shown read-only in the given notebook. If
    /// SessionBus is null, the click does nothing.
    /// </summary>
    private void HandleShowHistogram()
    {
        var publishBlocks = new List<BaseBlock>();

        var CalculatorBlock = new CalculatorBlock()
        {
            Title = "Histogram",
            Calculator = new CalculatorHistogram()
            {
                ColumnName = "~calc~CaseDuration",
                Function = EnumAggregateFunction.Count
            }
        };

        publishBlocks.Add(CalculatorBlock);

        SessionBus?.Publish(new OpenAdhocNotebookEvent()
        {
            Blocks = publishBlocks,
            TargetNotebook = Notebook,
            NotebookTitle = "Histogram",
            DisplayOnly = true

        });

    }

    /// <summary>
    /// Passes the node's own case view, not the CaseView parameter, to the parent.
    /// </summary>
    private async Task HandleShowData()
    {
        await OnShowData.InvokeAsync(Node?.CaseView);
    }

    /// <summary>
    /// The order of these calls sets the top-to-bottom order of the sections inside the card.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-bg-background tw-rounded-lg tw-font-Poppins tw-w-96 tw-shadow tw-divide-y tw-border tw-border-containerwrapper");
        builder.AddMarkupContent(2, "<div class=\"tw-p-1 tw-text-xs tw-flex tw-items-center tw-justify-center tw-font-semibold tw-text-white tw-bg-secondary tw-rounded-t-lg tw-overflow-hidden\">Activity</div>");

        BuildHeader(builder);
        BuildActionButtons(builder);
        BuildActivityData(builder);
        BuildQuickFilters(builder);

        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        // Regions 10, 20, 40 and 60 give each section its own sequence-number space. This keeps
        // diffing stable when a section is skipped or drawn differently.
        builder.OpenRegion(10);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-1");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-w-full tw-font-semibold tw-text-headertext tw-text-sm tw-flex tw-items-center tw-space-x-1.5");
        builder.OpenElement(4, "div");
        builder.AddContent(5, Node?.DisplayName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(6, "svg");
        builder.AddAttribute(7, "class", "tw-w-3 tw-h-3 hover:tw-text-headertext-hover tw-cursor-pointer");
        builder.AddAttribute(8, "fill", "currentColor");
        builder.AddAttribute(9, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(10, "viewBox", "0 0 24 24");
        // Sends the node's Name, not its DisplayName, to OnEditActivity. The icon's title element
        // provides the hover tooltip.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnEditActivity.InvokeAsync(Node.Name)));
        builder.AddMarkupContent(12, "<title>Edit Activity Info</title><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path>");
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    private void BuildActionButtons(RenderTreeBuilder builder)
    {
        builder.OpenRegion(20);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-flex-col tw-px-2 tw-py-1 tw-space-y-1");

        // The conditional histogram button keeps fixed sequence numbers 2–7, and Show Data always
        // uses 8–12. Blazor can therefore tell the two buttons apart when the mode changes between
        // renders.
        if (IsDurationMode())
        {
            builder.OpenComponent<SuperButton>(2);
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowHistogram));
            builder.AddComponentParameter(4, "FullWidth", true);
            builder.AddComponentParameter(5, "ButtonSize", ButtonSize.Small);
            builder.AddComponentParameter(6, "ButtonClassColor", "secondary/75");
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(0, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M7 19h-6v-11h6v11zm8-18h-6v18h6v-18zm8 11h-6v7h6v-7zm1 9h-24v2h24v-2z\"></path></svg>\r\n                    <span>Show Histogram </span></div>")));
            builder.CloseComponent();
        }

        builder.OpenComponent<SuperButton>(8);
        builder.AddComponentParameter(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowData));
        builder.AddComponentParameter(10, "FullWidth", true);
        builder.AddComponentParameter(11, "ButtonSize", ButtonSize.Small);
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(0, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M20 0v2h-18v18h-2v-20h20zm3.889 22.333l-4.76-4.761c.51-.809.809-1.764.809-2.791 0-2.9-2.35-5.25-5.25-5.25s-5.25 2.35-5.25 5.25 2.35 5.25 5.25 5.25c1.027 0 1.982-.299 2.791-.809l4.761 4.76 1.649-1.649zm-13.201-7.552c0-2.205 1.795-4 4-4s4 1.795 4 4-1.795 4-4 4-4-1.795-4-4zm6.74 7.219h-11.428v-16h16v11.615l2 2v-15.615h-20v20h15.428l-2-2z\"></path></svg>\r\n                <span>Show Data </span></div>")));
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one row per ActivityData entry: the label on the left and the value right-aligned.
    /// </summary>
    private void BuildActivityData(RenderTreeBuilder builder)
    {
        // Guards against rendering before OnInitialized has created the dictionary.
        if (ActivityData == null)
            return;

        builder.OpenRegion(40);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-px-3 tw-py-1 tw-w-full tw-space-y-1.5 tw-text-xs tw-text-headertext tw-font-medium");

        // Every loop pass reuses the same sequence numbers, as is usual for loops, so rows are
        // matched by position when diffing.
        foreach (var item in ActivityData)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(4, "div");
            builder.AddContent(5, item.Key);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-text-right");

            // Colour is the only entry shown as a swatch instead of text.
            if (item.Key != "Activity Color")
            {
                builder.AddContent(8, item.Value);
            }
            else
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "tw-flex tw-item-center tw-justify-end tw-w-full");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "tw-h-4 tw-w-8 tw-border tw-rounded");
                // The colour value is placed straight into the inline style. A null colour from
                // the activity info leaves the declaration empty.
                builder.AddAttribute(13, "style", "background-color:" + item.Value);
                // A non-breaking space gives the swatch content, so its border and background
                // render as a visible box.
                builder.AddContent(14, "\u00A0");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// The filters need a notebook to act on, so they are hidden when none is given or when the
    /// parent sets IsFilterHidden.
    /// </summary>
    private void BuildQuickFilters(RenderTreeBuilder builder)
    {
        if (Notebook == null || IsFilterHidden)
            return;

        builder.OpenRegion(60);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-px-3 tw-py-2");

        builder.OpenComponent<ProcessMapQuickFilter>(2);
        builder.AddComponentParameter(3, "CaseView", CaseView);
        builder.AddComponentParameter(4, "OnAddFilter", EventCallback.Factory.Create<FilterBlock>(this, HandleAddFilter));
        builder.AddComponentParameter(5, "OnRemoveFilter", EventCallback.Factory.Create<FilterBlock>(this, HandleRemoveFilter));
        builder.AddComponentParameter(6, "Notebook", Notebook);
        // The filter options are supplied as child content, so ProcessMapQuickFilter hosts
        // whatever items BuildQuickFilterItems produces.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildQuickFilterItems);
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Reads Node.Name directly, so it requires a non-null Node whenever filters are shown.
    /// </summary>
    private void BuildQuickFilterItems(RenderTreeBuilder builder)
    {
        // Each tuple holds the label shown in the list, the filter kind, and the Display text
        // passed on to the details component.
        var filterItems = new (string DisplayName, ValidActivityFilters Filter, string Display)[]
        {
            ("With", ValidActivityFilters.With, "With"),
            ("Without", ValidActivityFilters.Without, "Without"),
            ("Starts With", ValidActivityFilters.StartsWith, "Starts With"),
            ("Doesn't Start With", ValidActivityFilters.DoesntStartWith, "Doesn't Start With"),
            ("Ends With", ValidActivityFilters.EndsWith, "End's With"),
            ("Doesn't End With", ValidActivityFilters.DoesntEndWith, "Doesn't End With"),
            ("Repeats", ValidActivityFilters.Repeat, "Repeats"),
            ("Doesn't Repeat", ValidActivityFilters.DoesntRepeat, "Doesn't Repeat"),
        };

        foreach (var filterItem in filterItems)
        {
            builder.OpenComponent<QuickFilterItemComponent>(0);
            builder.AddComponentParameter(1, "DisplayName", filterItem.DisplayName);
            builder.AddComponentParameter(2, "ComponentType", typeof(QuickFilterDetailsComponent));
            builder.AddComponentParameter(3, "ActivityFilter", filterItem.Filter);
            // QuickFilterDetailsComponent receives these values, with this node's name as
            // ActivityName1, as its parameters. This ties every filter option to the activity this
            // popup is showing.
            builder.AddComponentParameter(4, "ComponentParameters", new Dictionary<string, object>()
            {
                { "ActivityName1", Node.Name },
                { "Display", filterItem.Display }
            });
            builder.CloseComponent();
        }
    }

}

/// <summary>
/// Holds four size values as plain settable doubles, with no behaviour of its own.
/// </summary>
public class SuperDocumentViewport
{
    public double InnerWidth { get; set; }
    public double InnerHeight { get; set; }
    public double ClientHeight { get; set; }
    public double ClientWidth { get; set; }
}
