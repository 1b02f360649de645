/*
 * Edits an outstanding-invoices calculator made of a date filter, a boolean case attribute marking
 * whether an invoice is outstanding, and a numeric case attribute for the amount. Initialization
 * creates the calculator and validator and fills the two attribute lists from the case table. When
 * editing, it also copies attribute names and date-filter settings from the existing block, then
 * snapshots the filter into CurrentFilter. ValidateInputSettings checks the date range, runs the
 * date filter against the case view, applies the FluentValidation rules and reports the outcome to
 * the parent. GetParameters rebuilds a readable summary from a saved block.
 */
namespace valdetor.CalculatorViews.SingleValue.Sales;

using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.CalculatorViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Sales;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterPeriod;
using valdetor.Super.Components.Status;
using FluentValidation;
using FluentValidation.Results;

public class CalculatorOutstandingInvoicesEditor : ValdetorCalculatorEditorBase
{
    /// <summary>
    /// This is the instance edited here and returned by GetCalculator; the dropdown callbacks write
    /// into it directly.
    /// </summary>
    public CalculatorOutstandingInvoices Calculator { get; set; }
    public FilterDate CurrentFilter { get; set; }
    public CalculatorOutstandingInvoicesValidator Validator { get; set; }
    public List<string> ValidBooleanCaseAttributes { get; set; }
    public List<string> ValidNumericCaseAttributes { get; set; }
    private ValdetorFilterDate ValdetorFilterDate { get; set; }

    private Dictionary<string, Object> AdditionalContentProperties { get; set; }
    protected override void OnInitialized()
    {
        Calculator = new CalculatorOutstandingInvoices();
        Validator = new CalculatorOutstandingInvoicesValidator();
        AdditionalContentProperties = new Dictionary<string, Object>
        {
            { "DisableEndDate", true }
        };
        // SetDefaultValues must run after the calculator exists because it copies into Calculator
        // and Calculator.DateFilter. OnInitialized has no try block of its own, but
        // SetDefaultValues catches its own exceptions.
        SetDefaultValues(EditorWrapper.CaseView);
    }


    public override Task AutoGenerateTitle()
    {
        return Task.CompletedTask;
    }
    protected override void SetDefaultValues(SuperCaseView caseView)
    {
        try
        {
            SetValidBooleanCaseAttributes(caseView);
            SetValidNumericCaseAttribtues(caseView);

            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var existingCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorOutstandingInvoices;
                Calculator.IsInvoiceOutstandingAttribute = existingCalculator.IsInvoiceOutstandingAttribute;
                Calculator.ValueAttribute = existingCalculator.ValueAttribute;

                // The filter settings are copied field by field onto the new calculator's
                // DateFilter rather than replacing it, so the existing block's filter object is
                // not shared with this editor.
                SetFilterDate(existingCalculator.DateFilter);
            }
            
            // This runs after SetFilterDate so that, in Edit state, CurrentFilter starts from the
            // loaded settings; in Add state it mirrors the new calculator's defaults.
            InitializeCurrentFilter();
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    public override void ValidateInputSettings()
    {
        try
        {
            ValidationErrorMessages = new List<string>();

            DateTime? start = Calculator.DateFilter.UsedStartDate;
            DateTime? end = Calculator.DateFilter.UsedEndDate;

            // Both values are nullable, so the lifted comparison is false when either date is
            // missing, and no range error is added in that case.
            if(start > end)
            {
                ValidationErrorMessages.Add("Start Date must be before End Date");
            }

            if(!ValidationErrorMessages.Any())
            {
                // The date filter and the validator run only when the range check passed.
                // NotifyParent then receives true exactly when neither step collected a message.
                Calculator.DateFilter.Filter(EditorWrapper.CaseView);

                ValidationResult result = Validator.Validate(Calculator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }
            }

            NotifyParent(!ValidationErrorMessages.Any());
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    protected override object GetCalculator() => Calculator;

    public override Dictionary<string, object> GetParameters(BaseBlock block)
    {

        try
        {
            var calculatorBlock = block as CalculatorBlock;
            var calculator = calculatorBlock?.Calculator as CalculatorOutstandingInvoices;
            if(calculator != null)
            {
                var parameters =  new Dictionary<string, object>()
                {
                    { "Is Invoice Outstanding Attribute", calculator.IsInvoiceOutstandingAttribute },
                    { "Value Attribute", calculator.ValueAttribute }
                };

                if(calculator.DateFilter != null)
                {
                    // The start date is resolved against the block's output case view and
                    // formatted with invariant culture as abbreviated month, unpadded day and
                    // four-digit year. If no date resolves, the entry holds null.
                    parameters.Add("Start Date", FilterDate.GetActualDate(calculator.DateFilter.StartDateSelection, block.OutputCaseView)?.ToString("MMM d yyyy", CultureInfo.InvariantCulture));
                }

                return parameters;
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }

        // Reached for blocks that are not CalculatorBlocks with this calculator type, and after an
        // exception has been reported.
        return new Dictionary<string, object>();
    }

    private void InitializeCurrentFilter()
    {
        // CurrentFilter is a separate FilterDate with the same five settings, so changes to it do
        // not reach Calculator.DateFilter by themselves.
        CurrentFilter = new FilterDate()
        {
            ActivityName = Calculator.DateFilter.ActivityName,
            AttributeName = Calculator.DateFilter.AttributeName,
            FilterType = Calculator.DateFilter.FilterType,
            StartDateSelection = Calculator.DateFilter.StartDateSelection,
            EndDateSelection = Calculator.DateFilter.EndDateSelection
        };
    }

    private void SetFilterDate(FilterDate currentFilter)
    {
        Calculator.DateFilter.ActivityName = currentFilter.ActivityName;
        Calculator.DateFilter.AttributeName = currentFilter.AttributeName;
        Calculator.DateFilter.FilterType = currentFilter.FilterType;
        Calculator.DateFilter.StartDateSelection = currentFilter.StartDateSelection;
        Calculator.DateFilter.EndDateSelection = currentFilter.EndDateSelection;
    }

    private void SetValidBooleanCaseAttributes(SuperCaseView caseView)
    {
        if (caseView != null)
        {
            var caseColumns = caseView.Log.CaseTable.ColumnList;
            // Only Boolean columns with a non-empty name are offered; a null name becomes an empty
            // string and is then dropped. With a null case view the list stays null and its
            // dropdown is not rendered.
            ValidBooleanCaseAttributes = caseColumns.Where(a => a.DataType == TypeEnum.Boolean).Select(a => a.ColumnName ?? "").Where(n => n.Length > 0).ToList();
        }
    }

    private void SetValidNumericCaseAttribtues(SuperCaseView caseView)
    {
        if (caseView != null)
        {
            var caseColumns = caseView.Log.CaseTable.ColumnList;
            // These are the numeric column types the calculator accepts for the amount. Any other type is left
            // out of the dropdown.
            var numericTypes = new List<TypeEnum> { TypeEnum.Int32, TypeEnum.Double };

            ValidNumericCaseAttributes = caseColumns
                .Where(a =>
                    numericTypes.Contains(a.DataType) &&
                    a.ColumnName != caseView.Log.CaseTable.CaseIdColumnName
                )
                .Select(a => a.ColumnName ?? "")
                .Where(n => n.Length > 0)
                .ToList();
        }
    }

    private void HandleException(Exception ex)
    {
        RaiseException(ex);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per position, as Blazor's diffing expects. The
        // loading component shows only while CurrentFilter is still null.
        builder.AddMarkupContent(0, "Dialog\r\n");
        if (Calculator != null)
        {
            builder.OpenElement(1, "div");
            builder.AddMarkupContent(2, "<span>Time Period Filter </span>");
            if (CurrentFilter == null)
            {
                builder.OpenComponent<SuperLoadingComponent>(3);
                builder.CloseComponent();
            }
            builder.CloseElement();

            if (ValidBooleanCaseAttributes != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(4);
                builder.AddComponentParameter(5, "LabelText", "Is Invoice Outstanding Attribute");
                builder.AddComponentParameter(6, "Items", ValidBooleanCaseAttributes);
                builder.AddComponentParameter(7, "SelectedItem", Calculator.IsInvoiceOutstandingAttribute);
                builder.AddComponentParameter(8, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Calculator.IsInvoiceOutstandingAttribute = value));
                builder.CloseComponent();
            }

            if (ValidNumericCaseAttributes != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(9);
                builder.AddComponentParameter(10, "LabelText", "Value Attribute");
                builder.AddComponentParameter(11, "Items", ValidNumericCaseAttributes);
                builder.AddComponentParameter(12, "SelectedItem", Calculator.ValueAttribute);
                builder.AddComponentParameter(13, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Calculator.ValueAttribute = value));
                builder.CloseComponent();
            }
        }
    }
}

public class CalculatorOutstandingInvoicesValidator : AbstractValidator<CalculatorOutstandingInvoices>
{
    public CalculatorOutstandingInvoicesValidator()
    {
        // NotEmpty on the two attribute names also rejects an empty string, so a cleared dropdown
        // selection fails validation with the rule's message.
        RuleFor(x => x.DateFilter).NotNull().NotEmpty();
        RuleFor(x => x.IsInvoiceOutstandingAttribute).NotNull().NotEmpty();
        RuleFor(x => x.ValueAttribute).NotNull().NotEmpty();
    }
}
