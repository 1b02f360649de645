/*
 * Edits a log-filter operator through a single filter picker followed by fixed help text.
 * Initialization reuses the wrapper's operator when it is an OperatorFilterLog, otherwise creates
 * one, and rebuilds the filter list from its settings. It does not write to the wrapper. Nothing
 * is drawn until the first render has completed and Ready is set, after which a second render
 * shows the editor. Filter changes and validation both copy the filter list onto the operator and
 * store it and its serialized settings in the wrapper.
 */
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment.Operators.Filter;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DatasetOperatorViews.Case.FilterLog;

public class FilterLogEditor : ValdetorDatasetOperatorEditorBase
{
    private OperatorFilterLog Operator { get; set; }

    public SuperFilterList FilterList { get; private set; }

    /// <summary>
    /// False for the first render; OnAfterRenderAsync sets it so the following render draws the
    /// filter.
    /// </summary>
    public bool Ready { get; private set; }

    // lifecycle method OnInitialized
    protected override void OnInitialized()
    {
        try
        {
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    protected override void SetDefaultValuesOnInitialized(SuperCaseView? caseView)
    {
        Operator = DatasetOperatorEditorWrapper.Operator as OperatorFilterLog;

        FilterList = new SuperFilterList();

        if (Operator == null)
            Operator = new OperatorFilterLog();

        if (Operator.FilterList != null)
            FilterList.LoadSettingsFromText(Operator.FilterListSettings);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) {
            this.Ready = true;
            // Yields briefly before asking for a re-render, so the render that follows sees Ready
            // as true and draws the content skipped the first time.
            await Task.Delay(1);
            // refresh UI
            await this.InvokeAsync(StateHasChanged);
        }
    }

    public override void ValidateInputSettings()
    {
        try
        {
            SaveOperator();
            // No rules are checked here; after saving, the settings are always reported as valid.
            NotifyParent(true);
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private void SaveOperator()
    {
        // Copying the current list first makes the serialized settings include the filters the
        // user has chosen.
        Operator.FilterList = this.FilterList;
        DatasetOperatorEditorWrapper.Operator = Operator;
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    }

    private async Task HandleOnFilterListChanged(SuperFilterList filterList)
    {
        try
        {
            this.FilterList = filterList;
            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The first render returns here because Ready is still false.
        if (Operator == null || !Ready)
            return;

        builder.OpenElement(0, "div");
        builder.OpenComponent<SuperFilter>(1);
        builder.AddComponentParameter(2, "Filters", FilterList);
        builder.AddComponentParameter(3, "CaseView", DatasetOperatorEditorWrapper.CaseView);
        builder.AddComponentParameter(4, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
        builder.CloseComponent();
        builder.CloseElement();
        // The help text is static markup placed after the filter wrapper, so it appears below the
        // filter picker.
        builder.AddMarkupContent(5,
            "<body class=\"tw-flex tw-justify-center tw-items-center tw-min-h-screen tw-bg-gray-100 tw-mt-8\">" +
            "<div class=\"tw-bg-primary/50 tw-p-6 tw-w-4/5 tw-rounded-lg tw-shadow-md\">" +
            "<p class=\"tw-mb-4\">Select the three dots to access the filter list. Adding filters will streamline your data, making all subsequent calculations faster and more efficient.</p>" +
            "<p>Example: Include a \"Time Period\" filter with a start and end date to eliminate cases and exclude activities with invalid dates.</p>" +
            "</div></body>");
    }

}
