/*
 * Edits a group-count operator: a text input for the new attribute name and a multi-select of
 * attribute names to group by. Initialization first builds the list of selectable columns from the
 * case view, then reuses the wrapper's operator when it is an OperatorGroupCount or creates a new
 * one. Each change handler writes to the operator, saves it and its serialized settings into the
 * wrapper, and regenerates the title. Validation does not save; it checks the operator as it
 * stands and tells the parent whether any errors came up.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment.Operators.Case.GroupByAttribute;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DatasetOperatorViews.Case.GroupCount;

public class OperatorGroupCountEditor : ValdetorDatasetOperatorEditorBase
{
    private OperatorGroupCount Operator { get; set; }
    private OperatorGroupCountValidator Validator { get; set; }

    /// <summary>
    /// Stays null when no case view is supplied, and then the attribute selector is not rendered.
    /// </summary>
    public List<string>? ValidAttributeNames { get; set; }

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
        SetValidAttributeNames(caseView);

        Validator = new OperatorGroupCountValidator();
        Operator = DatasetOperatorEditorWrapper.Operator as OperatorGroupCount;
        if (Operator == null)
            Operator = new OperatorGroupCount();

    }

    public override void ValidateInputSettings()
    {
        try
        {
            // Messages are rebuilt on each call, so errors from a previous run do not linger.
            ValidationErrorMessages = new List<string>();
            ValidationResult validationResult = Validator.Validate(Operator);
            if (!validationResult.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
            }
            NotifyParent(!ValidationErrorMessages.Any());
        }
        catch(Exception ex)
        {
            RaiseException(ex);
        }
    }

    private void SetValidAttributeNames(SuperCaseView? caseView)
    {
        if (caseView != null)
        {
            // Keeps only columns a user can group by, leaving out calculated, hidden, case id,
            // activity and time columns. For example, columns CaseId, Activity, Time, Amount and a
            // hidden Region would leave just Amount.
            var columns = caseView.Log.GetAllColumns().ToList();

            this.ValidAttributeNames = columns
                .Where(a => !a.IsCalculated && !a.Hidden && a.ColumnName != caseView.Log.CaseTable.CaseIdColumnName && a.ColumnName != caseView.Log.EventTable.ActivityColumnName && a.ColumnName != caseView.Log.EventTable.TimeColumnName)
                .Select(c => c.ColumnName)
                .ToList();
        }
    }

    private void SaveOperator()
    {
        DatasetOperatorEditorWrapper.Operator = this.Operator;
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    }

    private async Task HandleOnAttributeNamesChanged(string[] values)
    {
        try
        {
            Operator.AttributeNames = values;
            SaveOperator();
            await AutoGenerateTitle();
        }
        catch(Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
    {
        try
        {
            if (args != null && args.Value != null)
            {
                // Concatenating with an empty string turns the posted value into text; clearing
                // the box sets an empty name, while a null value leaves the operator unchanged.
                Operator.NewAttributeName = "" + args.Value;
                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Operator == null)
            return;

        builder.OpenElement(0, "div");
        builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name:</label>");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "text");
        builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
        builder.AddAttribute(5, "id", "newAttributeName");
        builder.AddAttribute(6, "value", Operator.NewAttributeName);
        // Bound to the HTML change event, so the name is saved when the input is committed, such
        // as on blur or Enter, and not on each keystroke.
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
        builder.CloseElement();
        builder.CloseElement();

        if (ValidAttributeNames != null)
        {
            builder.OpenElement(8, "div");
            builder.AddMarkupContent(9, "<span>Attribute Names</span>");
            builder.OpenComponent<SuperMultiSelect<string[]>>(10);
            builder.AddComponentParameter(11, "Values", Operator.AttributeNames);
            builder.AddComponentParameter(12, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnAttributeNamesChanged));
            // Each selectable name becomes an option element; the loop reuses sequence numbers 14
            // and 15 for every option inside this child fragment.
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var attributeName in ValidAttributeNames)
                {
                    options.OpenElement(14, "option");
                    options.AddContent(15, attributeName);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
