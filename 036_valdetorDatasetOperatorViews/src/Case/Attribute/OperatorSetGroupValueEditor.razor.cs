/*
 * Backs the editor for a group-value operator, which takes a group-by column, a value column, an
 * aggregate function, a new attribute name and an optional filter list. On initialization it reads
 * the candidate columns from the case view and takes the operator from the shared wrapper,
 * creating an empty one if none fits. Each change handler writes the operator and its serialized
 * settings back to the wrapper through SaveOperator and then regenerates the title. Validation
 * runs the FluentValidation rules and reports a pass or fail to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using EnumAggregateFunction = valdetor.Engine.SuperMath.EnumAggregateFunction;
using IEnrichmentOperator = valdetor.Engine.EnrichmentAPI.IEnrichmentOperator;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;

namespace valdetor.DatasetOperatorViews.Case.Attribute
{
    public partial class OperatorSetGroupValueEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorSetGroupValue Operator { get; set; }
        public SuperFilterList FilterList { get; private set; }
        private OperatorSetGroupValueValidator Validator { get; set; } = new OperatorSetGroupValueValidator();

        public List<SuperColumn> ValidGroupByColumns { get; set; }
        public List<SuperColumn> ValidValueColumns { get; set; }
        /// <summary>
        /// Starts as an empty list because UpdateValidAggregateFucntions clears and refills this
        /// same instance rather than replacing it.
        /// </summary>
        public List<EnumAggregateFunction> ValidAggregateFunctions { get; set; } = new ();

        public ValdetorDropdownEnumSingle<EnumAggregateFunction> AggregateFunctionDropdownRef { get; set; }
        public string FilterListSettings { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Any failure during setup, including the ArgumentNullException thrown for missing
                // filter settings, is routed to RaiseException instead of escaping the component.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            ValidValueColumns = OperatorSetGroupValue.GetValidValueColumns(caseView).ToList();
            ValidGroupByColumns = OperatorSetGroupValue.GetValidGroupByColumns(caseView).ToList();

            FilterList = new SuperFilterList();
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorSetGroupValue;

            if (Operator == null)
            {
                // The cast yields null when the wrapper holds no operator or one of another type,
                // so the editor starts from a blank operator.
                Operator = new OperatorSetGroupValue();
            }

            // The editor rebuilds its own FilterList from the stored settings text. It does not
            // reuse the operator's list object, so a filter without settings text fails here.
            if (Operator.FilterList != null)
            {
                var value = Operator.FilterListSettings ?? throw new ArgumentNullException(nameof(Operator.FilterListSettings));
                FilterList.LoadSettingsFromText(value);
            }

            // This must run after Operator and ValidValueColumns are set, because it looks up the
            // operator's value column among the valid columns.
            UpdateValidAggregateFucntions();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // The message list is replaced on every run, so errors from a previous validation
                // never carry over.
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Operator);

                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }
                // The parent is told the settings are valid only when no rule produced a message.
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
                // The new list is stored on both the editor and the operator before saving, so the
                // serialized settings include it.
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

        private async Task HandleOnGroupByColumnNameChanged(SuperColumn superColumn)
        {
            try
            {
                StateHasChanged();
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnValueColumnNameChanged(string valueColumnName)
        {
            try
            {
                // The allowed functions depend on the chosen value column. Resetting to the enum
                // default makes the validator's NotEmpty rule fail until the user picks a function
                // again.
                Operator.AggregateFunction = default(EnumAggregateFunction);
                UpdateValidAggregateFucntions();
                StateHasChanged();
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnAggregateFunctionChanged(EnumAggregateFunction args)
        {
            try
            {
                StateHasChanged();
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
            // The operator object and its serialized settings are written together so that the
            // wrapper never holds one without the matching other.
            DatasetOperatorEditorWrapper.Operator = (IEnrichmentOperator)Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private void UpdateValidAggregateFucntions()
        {
            ValidAggregateFunctions.Clear();
            // The column is resolved by name among the valid value columns. If no name is set or
            // the name matches none of them, the list stays empty. For example, an operator naming
            // a column that the case view no longer offers gets no functions.
            SuperColumn valueColumn = Operator.ValueColumnName != null ? ValidValueColumns.FirstOrDefault(p => p.ColumnName == Operator.ValueColumnName) : null;

            if (valueColumn != null)
            {
                ValidAggregateFunctions.AddRange(OperatorSetGroupValue.GetAggregateFunctions(DatasetOperatorEditorWrapper.CaseView, valueColumn));
            }
        }
    }
}
