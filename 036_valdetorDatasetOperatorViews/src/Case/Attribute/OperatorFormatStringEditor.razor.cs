/*
 * Provides a Blazor editor for configuring a format-string operator on a case view, letting the
 * user pick columns, a filter list and a display format. On initialization it reads the wrapper's
 * case view and existing operator, creating a new operator if none is there. It restores filter
 * settings from their stored text. Each change handler writes into the operator, then SaveOperator
 * pushes the operator and its serialized settings back into the shared wrapper before the title is
 * regenerated. ValidateInputSettings runs the FluentValidation rules below and reports pass or
 * fail to the parent.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.DatasetOperatorViews.Case.Attribute;

public partial class OperatorFormatStringEditor : ValdetorDatasetOperatorEditorBase
{
    private OperatorFormatStringValidator Validator { get; set; } = new OperatorFormatStringValidator();

    private OperatorFormatString Operator { get; set; } = null!;

    public SuperFilterList FilterList { get; private set; } = null!;

    public List<SuperColumn>? ValidColumns { get; set; } = null!;

    public List<DisplayFormatEnum> ValidDisplayTypes { get; private set; } = null!;

    public string[] SelectedColumnNames { get; set; }

    #region ValdetorDatasetOperatorEditorBase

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

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
        // Load Data Columns
        ValidColumns = OperatorFormatString.GetValidColumns(caseView)?.ToList();
        FilterList = new SuperFilterList();

        // Initialize operator
        Operator = (DatasetOperatorEditorWrapper.Operator as OperatorFormatString) ?? new OperatorFormatString();

        // Set ValidDisplayTypes from the operator
        ValidDisplayTypes = Operator?.GetValidDisplayFormats()?.ToList()!;

        if (Operator.FilterList != null)
        {
            // If the operator has a filter list but no stored settings text, this throws;
            // OnInitialized routes the exception to RaiseException, and the editor's FilterList
            // stays empty.
            var fs = Operator.FilterListSettings ?? throw new ArgumentNullException(nameof(Operator.FilterListSettings));
            FilterList.LoadSettingsFromText(fs);
        }

        // Initialize SelectedColumnNames
        if (Operator.ColumnNames != null)
        {
            SelectedColumnNames = Operator.ColumnNames;
        }

        // An Unknown format is replaced with Text so the editor starts with a concrete display
        // choice.
        if (Operator.DisplayFormat == DisplayFormatEnum.Unknown)
        {
            Operator.DisplayFormat = DisplayFormatEnum.Text;
        }

    }

    public override void ValidateInputSettings()
    {
        try
        {
            ValidationErrorMessages = new List<string>();

            // Validate the Operator using FluentValidation
            var result = Validator?.Validate(Operator);

            if (result != null && !result.IsValid)
            {
                ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
            }

            // The parent is told the input is valid only when no message was collected; a null
            // validation result also counts as valid.
            NotifyParent(!ValidationErrorMessages.Any());
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnFilterListChanged(SuperFilterList filterList)
    {
        try
        {
            FilterList = filterList;
            Operator.FilterList = FilterList;
            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnNewAttributeNameChanged()
    {
        try
        {
            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleItemsChanged(SuperColumn[] values)
    {
        try
        {
            if (values == null)
            {
                Operator.ColumnNames = null;
            }
            else
            {
                // Columns with a null name become empty strings, so the array keeps one entry per
                // selected column. An empty selection yields an empty array, which the NotEmpty
                // rule on ColumnNames rejects.
                Operator.ColumnNames = values?.Select(x => x.ColumnName ?? string.Empty)?.ToArray();
            }

            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private void SaveOperator()
    {
        // The operator reference and its serialized string are stored together so the wrapper
        // holds them in step. Every handler calls this before AutoGenerateTitle.
        DatasetOperatorEditorWrapper.Operator = Operator;
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    }
    #endregion
}

internal class OperatorFormatStringValidator: AbstractValidator<OperatorFormatString>
{
    public OperatorFormatStringValidator()
    {
        // Cascade Stop halts a property's rule chain at its first failure, so each empty property
        // adds exactly one message.
        RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();
        RuleFor(f => f.NewAttributeDisplayName).Cascade(CascadeMode.Stop).NotEmpty();
        RuleFor(f => f.ColumnNames).Cascade(CascadeMode.Stop).NotEmpty();
    }
}
