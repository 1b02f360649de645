/*
 * Shows three counters (normal, warning, high), each with a coloured icon. The counts are totals
 * of the alerts produced by the case-stage calculator blocks that feed the dashboard's panels.
 * After the first render, UpdateCounts goes from each panel's input block to its parent block and
 * keeps the parents of the CalculatorCaseStage type. It then sums their outputs into the public
 * count properties, which BuildRenderTree reads. If data is missing, no outputs exist or an error
 * occurs, Empty is set and nothing renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Project;
using valdetor.Shared.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Performance.CaseStage;

public class CaseStageAlerts : ComponentBase
{
    #region Private Constants

    /// <summary>
    /// This prefix leaves the class attribute open, so a colour class can be appended before a path
    /// string closes the SVG.
    /// </summary>
    private const string IconStart = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-8 tw-h-8 ";

    private const string CheckPath = "\"><path fill-rule=\"evenodd\" d=\"M2.25 12c0-5.385 4.365-9.75 9.75-9.75s9.75 4.365 9.75 9.75-4.365 9.75-9.75 9.75S2.25 17.385 2.25 12Zm13.36-1.814a.75.75 0 1 0-1.22-.872l-3.236 4.53L9.53 12.22a.75.75 0 0 0-1.06 1.06l2.25 2.25a.75.75 0 0 0 1.14-.094l3.75-5.25Z\" clip-rule=\"evenodd\"></path></svg>";

    private const string AlertPath = "\"><path fill-rule=\"evenodd\" d=\"M2.25 12c0-5.385 4.365-9.75 9.75-9.75s9.75 4.365 9.75 9.75-4.365 9.75-9.75 9.75S2.25 17.385 2.25 12ZM12 8.25a.75.75 0 0 1 .75.75v3.75a.75.75 0 0 1-1.5 0V9a.75.75 0 0 1 .75-.75Zm0 8.25a.75.75 0 1 0 0-1.5.75.75 0 0 0 0 1.5Z\" clip-rule=\"evenodd\"></path></svg>";

    private const string SuccessIcon = IconStart + "tw-text-success" + CheckPath;
    private const string WarningIcon = IconStart + "tw-text-warning" + AlertPath;
    private const string DangerIcon = IconStart + "tw-text-danger" + AlertPath;

    #endregion Private Constants

    #region Public Properties

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Parameter]
    public ValdetorDashboard Dashboard { get; set; }

    [Parameter]
    public ValdetorProject Project { get; set; }

    public int HighCount { get; private set; }
    public int WarningCount { get; private set; }
    public int NormalCount { get; private set; }

    /// <summary>
    /// Starts false, so the first render shows three zeros until UpdateCounts runs after that
    /// render.
    /// </summary>
    public bool Empty { get; private set; }

    #endregion Public Properties

    #region Protected Methods

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Empty)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-space-x-6 tw-items-center");
        // Each counter sits in its own region, so RenderCount can reuse sequence numbers 0 to 5
        // without clashing in Blazor's diff.
        RenderCount(builder, 2, NormalCount, SuccessIcon);
        RenderCount(builder, 3, WarningCount, WarningIcon);
        RenderCount(builder, 4, HighCount, DangerIcon);
        builder.CloseElement();
    }

    private static void RenderCount(RenderTreeBuilder builder, int sequence, int count, string icon)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-space-x-1 tw-items-center");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-text-sm tw-font-semibold");
        builder.AddContent(4, count);
        builder.CloseElement();
        // The icon is raw SVG, so it is added as markup rather than as HTML-encoded text.
        builder.AddMarkupContent(5, icon);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Counts load only after the first render; later parameter changes do not recalculate them
        // unless UpdateCounts is called again.
        if(firstRender)
            await UpdateCounts();
    }

    public async Task SetEmptyState()
    {
        Empty = true;
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, so re-rendering works
        // even when the call starts outside that context.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    public async Task UpdateCounts()
    {
        try
        {
            // Clearing first means an early exit never keeps totals from a previous run.
            HighCount = 0;
            WarningCount = 0;
            NormalCount = 0;

            if (Dashboard?.DashboardPanels == null)
            {
                await SetEmptyState();
                return;
            }

            if (Project == null)
            {
                await SetEmptyState();
                return;
            }

            var inputIds = Dashboard.DashboardPanels.Select(x => x.InputBlockId);

            if (inputIds == null)
            {
                await SetEmptyState();
                return;
            }

            var panelBlocks = Project.FindBlocksByIds(inputIds);

            if (panelBlocks == null)
            {
                await SetEmptyState();
                return;
            }

            // There is no Distinct, so a parent that feeds several panel blocks is counted once
            // for each of them.
            var caseStageParents = panelBlocks.Where(x => x.ParentBlock?.GetOperatorTypeName() == nameof(CalculatorCaseStage))
                .Select(x => x.ParentBlock).OfType<CalculatorBlock>().ToList();

            if (caseStageParents == null)
            {
                await SetEmptyState();
                return;
            }

            // Stages with no output, or with output of another type, add nothing.
            var caseStageData = caseStageParents.Where(x => x.OutputData != null).Select(x => x.OutputData).OfType<CalculatorCaseStageOutput>().ToList();

            if (caseStageData == null)
            {
                await SetEmptyState();
                return;
            }

            if(caseStageData.Any())
            {
                Empty = false;
                // The output's MediumCount feeds the warning counter. For example, two outputs
                // with HighCount 2 and 3 give a HighCount of 5.
                HighCount = caseStageData.Sum(x => x.HighCount);
                WarningCount = caseStageData.Sum(x => x.MediumCount);
                NormalCount = caseStageData.Sum(x => x.NormalCount);

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                await SetEmptyState();
            }
        }
        catch(Exception ex)
        {

            // A failure is logged and the component renders nothing, so the exception does not
            // reach the render cycle.
            MessageService.LogError("Error loading case stage alerts", ex);
            await SetEmptyState();
        }
    }

    #endregion Protected Methods
}
