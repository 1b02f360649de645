/*
 * Builds, in code, a Blazor form for editing an OperatorAttributeBelongsToGroup. The form has a
 * text box for the new attribute name, a select of the case view's valid columns, and a
 * multi-select of the group values found in the chosen column. OnInitialized takes the operator
 * from DatasetOperatorEditorWrapper, or creates a fresh one, and loads the option lists;
 * BuildRenderTree draws nothing until Operator is set. Each change handler edits Operator, then
 * SaveOperator writes the operator and its serialized settings back to the wrapper before
 * AutoGenerateTitle is awaited. Picking a column empties the chosen groups and reloads the group
 * values, while ValidateInputSettings runs the validator and reports the outcome to the parent.
 */
namespace valdetor.DatasetOperatorViews.Case.AttributeBelongsToGroup;

using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class AttributeBelongsToGroupEditor : ValdetorDatasetOperatorEditorBase
{
    private const string TextInputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

    /// <summary>
    /// The operator being edited; SaveOperator hands this same instance to the wrapper, so edits
    /// made here are what gets saved.
    /// </summary>
    private OperatorAttributeBelongsToGroup Operator { get; set; }

    private AttributeBelongsToGroupValidator Validator { get; set; }

    /// <summary>
    /// Stays null when the case view is null, and then the column select is not rendered.
    /// </summary>
    public List<string> ValidColumnNames { get; set; }

    /// <summary>
    /// Starts as an empty list at initialization; while it is empty the group multi-select is shown
    /// disabled.
    /// </summary>
    public List<string> ValidGroupValues { get; set; }

    /// <summary>
    /// Exceptions during setup go to RaiseException instead of leaving the lifecycle method; if the
    /// failure comes before Operator is assigned, BuildRenderTree renders nothing.
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
        // Must come before SetValidGroupValues, which calls Clear on this list and would throw on
        // null.
        ValidGroupValues = new List<string>();

        this.SetValidColumnNames(caseView);

        Validator = new AttributeBelongsToGroupValidator();

        // A wrapper operator of another type, or none at all, gives null here, so a new empty
        // operator is used.
        Operator = DatasetOperatorEditorWrapper.Operator as OperatorAttributeBelongsToGroup;
        if (Operator == null)
        {
            Operator = new OperatorAttributeBelongsToGroup();
        }
        // An operator that already has a column, such as one being edited again, gets that
        // column's group values loaded now, so the multi-select can show its saved choices.
        if (!String.IsNullOrEmpty(Operator.ColumnName))
        {
            this.SetValidGroupValues(caseView, Operator.ColumnName);
        }
    }

    public override void ValidateInputSettings()
    {
        try
        {
            // A fresh list on each run, so messages from an earlier validation do not linger.
            ValidationErrorMessages = new List<string>();
            ValidationResult validationResult = Validator.Validate(Operator);
            if (!validationResult.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
            }
            // Passes true only when the validator reported no errors.
            NotifyParent(!ValidationErrorMessages.Any());
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    private void SetValidColumnNames(SuperCaseView caseView)
    {
        if (caseView != null)
        {
            // Only the names of the columns returned by
            // OperatorAttributeBelongsToGroup.GetValidColumns are kept for the select.
            ValidColumnNames = OperatorAttributeBelongsToGroup.GetValidColumns(caseView).Select(c => (c.ColumnName)).ToList();
        }
    }

    /// <summary>
    /// A null caseView leaves the current group values untouched.
    /// </summary>
    private void SetValidGroupValues(SuperCaseView caseView, string columnName)
    {
        if (caseView != null)
        {
            // Clear empties the old list in place; the assignment below then replaces it with a
            // new list object holding the column's group values.
            ValidGroupValues.Clear();

            //forces Blazor UI rerender
            StateHasChanged();

            ValidGroupValues = OperatorAttributeBelongsToGroup.GetAllGroupValues(caseView, columnName).ToList();

            //forces Blazor UI rerender
            StateHasChanged();
        }
    }

    /// <summary>
    /// Every handler calls this after changing Operator, so the wrapper holds both the object and
    /// its settings string in their current state.
    /// </summary>
    private void SaveOperator()
    {
        DatasetOperatorEditorWrapper.Operator = Operator;
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    }

    private async Task HandleOnColumnNameChanged(string value)
    {
        try
        {
            // A null or empty selection is ignored, leaving the column, the groups and the wrapper
            // unchanged.
            if (!String.IsNullOrEmpty(value))
            {
                Operator.ColumnName = value;
                // Groups picked for the previous column are dropped because they came from that
                // column's values; this empty array is what gets saved.
                Operator.GroupList = Array.Empty<string>();
                this.SetValidGroupValues(DatasetOperatorEditorWrapper.CaseView, value);
                this.SaveOperator();
                // The title step runs only after the wrapper has been updated.
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    private async Task HandleOnGroupListChanged(string[] values)
    {
        try
        {
            // An empty array is accepted and clears the selection; only null is ignored.
            if (values != null)
            {
                Operator.GroupList = values;
                this.SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
    {
        try
        {
            if (args != null)
            {
                if (args.Value != null)
                {
                    // Interpolation turns the raw event value into its string form.
                    Operator.NewAttributeName = $"{args.Value}";
                    this.SaveOperator();
                    await AutoGenerateTitle();
                }
            }
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Before initialization has set Operator, or if it failed early, nothing is drawn.
        if (Operator == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "text");
        builder.AddAttribute(4, "class", TextInputCssClass);
        builder.AddAttribute(5, "id", "newAttributeName");
        builder.AddAttribute(6, "value", Operator.NewAttributeName);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
        builder.CloseElement();
        builder.CloseElement();

        if (ValidColumnNames != null)
        {
            builder.OpenElement(8, "div");
            builder.AddMarkupContent(9, "<span>Column Name</span>");
            builder.OpenComponent<SuperSelect<string>>(10);
            builder.AddComponentParameter(11, "Value", Operator.ColumnName);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnColumnNameChanged));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var columnName in ValidColumnNames)
                {
                    // These options have no value attribute, so under HTML rules each option's
                    // value is its text, the column name.
                    options.OpenElement(14, "option");
                    options.AddContent(15, columnName);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (ValidGroupValues != null)
        {
            builder.OpenElement(16, "div");
            builder.AddMarkupContent(17, "<span>Group List</span>");
            if (ValidGroupValues.Any())
            {
                builder.OpenComponent<SuperMultiSelect<string>>(18);
                builder.AddComponentParameter(19, "Values", Operator.GroupList);
                builder.AddComponentParameter(20, "ValueField", "value");
                builder.AddComponentParameter(21, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnGroupListChanged));
                builder.AddAttribute(22, "ChildContent", (RenderFragment)(options =>
                {
                    // A "(Blank)" option with an empty string value comes first, so empty group
                    // values can be chosen alongside the listed ones.
                    options.OpenElement(23, "option");
                    options.AddAttribute(24, "value", string.Empty);
                    options.AddContent(25, "(Blank)");
                    options.CloseElement();
                    foreach (var groupValue in ValidGroupValues)
                    {
                        options.OpenElement(26, "option");
                        options.AddAttribute(27, "value", groupValue);
                        options.AddContent(28, groupValue);
                        options.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                // With no group values, for example before any column is chosen, a disabled
                // multi-select showing a single "Select a Column" placeholder is drawn instead.
                builder.OpenComponent<SuperMultiSelect<string>>(29);
                builder.AddComponentParameter(30, "ValueField", "value");
                builder.AddComponentParameter(31, "Values", Operator.GroupList);
                builder.AddComponentParameter(32, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnGroupListChanged));
                builder.AddComponentParameter(33, "Disable", true);
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(options =>
                {
                    options.AddMarkupContent(35, "<option selected>Select a Column</option>");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
