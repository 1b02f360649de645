/*
 * Edits an event-count operator with a filter picker and a text box for the new attribute name,
 * keeping the shared editor wrapper's operator and settings string in step. Initialization takes
 * the wrapper's operator when it is an OperatorEventCount, otherwise a new one, then rebuilds the
 * filter list and saves at once, so the wrapper holds this operator and its settings before any
 * user input. A filter change replaces the operator's filter list, saves and regenerates the
 * title. Validation saves first and then reports the validator's verdict to the parent. Exceptions
 * are passed to RaiseException instead of propagating.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DatasetOperatorViews.Case.EventCount;

public class EventCountEditor : ValdetorDatasetOperatorEditorBase
{
    private  OperatorEventCount Operator { get; set; }
    private EventCountValidator Validator { get; set; }

    public SuperFilterList FilterList { get; private set; }


    // lifecycle method OnInitialized
    protected override void OnInitialized()
    {
        try
        {
            this.FilterList = new SuperFilterList();
            this.Validator = new EventCountValidator();
            this.Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorEventCount ?? new OperatorEventCount();
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    protected override void SetDefaultValuesOnInitialized(SuperCaseView? caseView)
    {
        // When the operator already has a filter list, the visual list is rebuilt from the
        // operator's filter settings text; a fresh operator keeps the empty list.
        if (Operator.FilterList != null)
            FilterList.LoadSettingsFromText(Operator.FilterListSettings);

        SaveOperator();
    }



    public override void ValidateInputSettings()
    {
        try
        {
            // Saving before validating means the wrapper holds the latest typed name even when
            // validation then fails.
            SaveOperator();
            ValidationErrorMessages = new List<string>();
            ValidationResult validationResult = Validator.Validate(Operator);
            if (!validationResult.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
            }
            // The parent is told the settings are valid only when no messages were collected.
            NotifyParent(!ValidationErrorMessages.Any());
        }
        catch(Exception ex)
        {
            RaiseException(ex);
        }
    }

    private void SaveOperator()
    {
        DatasetOperatorEditorWrapper.Operator = Operator;
        ArgumentNullException.ThrowIfNull(Operator, nameof(Operator));
        // Settings is the serialized form of the operator; it is recomputed on every save, so it
        // always reflects the operator as of the last save.
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    }

    private async Task HandleOnFilterListChanged(SuperFilterList filterList)
    {
        try
        {
            this.FilterList = filterList;

            ArgumentNullException.ThrowIfNull(Operator, nameof(Operator));
            Operator.FilterList = this.FilterList;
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
        // Operator stays null only if initialization threw before assigning it; in that case
        // nothing is rendered.
        if (Operator == null)
            return;

        builder.OpenComponent<SuperFilter>(0);
        builder.AddComponentParameter(1, "Filters", FilterList);
        builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
        builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
        builder.CloseComponent();

        builder.OpenComponent<ValdetorSimpleInputText>(4);
        builder.AddComponentParameter(5, "LabelText", "New Attribute Name");
        builder.AddComponentParameter(6, "Value", Operator.NewAttributeName);
        // The typed name is stored only on the operator; it reaches the wrapper's Settings the
        // next time validation or a filter change calls SaveOperator.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Operator.NewAttributeName = value; }));
        builder.CloseComponent();
    }
}
