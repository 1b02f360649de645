/*
 * Edits a case-closed dataset operator through a single filter component. On initialization it
 * takes the operator from the shared editor wrapper, or creates a new one, and fills a fresh
 * filter list from the operator's stored settings text. Nothing is drawn until the first render
 * has finished. After that, each filter change writes the list into the operator, hands the
 * operator and its serialized settings to the wrapper, and regenerates the title. Validation
 * passes the operator through a rule set and tells the parent whether any messages came back.
 */
namespace valdetor.DatasetOperatorViews.Case.Logical;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.FilterAndCalculator.Filter;
using FluentValidation;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

public class CaseClosedEditor : ValdetorDatasetOperatorEditorBase
{
    /// <summary>
    /// Holds the wrapper's operator when it is of this type, or a new instance otherwise, so it is
    /// not null after initialization.
    /// </summary>
    private OperatorCaseClosed Operator { get; set; }

    public SuperFilterList FilterList { get; private set; } = null;

    private CaseClosedValidator Validator { get; set; }

    public bool Ready { get; private set; } = false;

    /// <summary>
    /// Gets called by the framework when the class is initialized
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    } // OnInitialized routine

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
        Validator = new CaseClosedValidator();
        // The as cast gives null when the wrapper holds no operator or one of another type; the
        // check below swaps that for a default instance.
        Operator = DatasetOperatorEditorWrapper.Operator as OperatorCaseClosed;
        FilterList = new SuperFilterList();
        if (Operator == null)
            Operator = new OperatorCaseClosed();

        // The list stays empty unless the operator already has one. Its entries are then loaded
        // from the stored settings text, not copied from that object.
        if (Operator.FilterList != null)
            FilterList.LoadSettingsFromText(Operator.FilterListSettings);
    } // SetDefaultValuesOnInitialized routine

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // BuildRenderTree draws nothing until this flag is set, so the first pass is empty and
            // the re-render requested below shows the filter.
            Ready = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    } // OnAfterRenderAsync method

    /// <summary>
    /// This routine is called when the parent of the editor need to be checked
    /// for valid settings between the values set in the editor
    /// </summary>
    public override void ValidateInputSettings()
    {
        try
        {
            ValidationErrorMessages = new List<string>();
            // CaseClosedValidator declares no rules, so this result is valid, no messages are
            // added, and the parent is told the settings are valid.
            var result = Validator.Validate(Operator);
            if (!result.IsValid)
            {
                ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
            }
            NotifyParent(ValidationErrorMessages.Any() == false);
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    } // ValidateInputSettings routine

    /// <summary>
    /// Writes the list into the operator, then stores the operator and its serialized settings on
    /// the wrapper; the wrapper is unchanged until a filter change calls this.
    /// </summary>
    private void SaveOperator()
    {
        Operator.FilterList = FilterList;
        DatasetOperatorEditorWrapper.Operator = (IEnrichmentOperator)Operator;
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    } // SaveOperator method

    private async Task HandleOnFilterListChanged(SuperFilterList filterList)
    {
        try
        {
            FilterList = filterList;
            SaveOperator();
            // This runs only after SaveOperator, so the wrapper already holds the updated operator
            // and settings.
            await AutoGenerateTitle();
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    } // HandleOnFilterListChanged routine

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Operator == null || !Ready)
            return;

        builder.OpenComponent<SuperFilter>(0);
        builder.AddComponentParameter(1, "Filters", FilterList);
        builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
        // The callback is created with this component as receiver, so after the handler completes
        // this editor re-renders with the new list.
        builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
        builder.CloseComponent();
    } // BuildRenderTree method
} // CaseClosedEditor class
