/*
 * Edits the settings of a calculator that measures time from one activity value to another within
 * a chosen event column. On initialization it builds a fresh calculator, starting from defaults
 * when adding or copying every setting from the existing block when editing. UI handlers then
 * change that object, and changing the column clears the chosen activities and reloads the allowed
 * values. Validation runs the FluentValidation rules against the calculator and reports the
 * outcome to the parent, which gets the edited object through GetCalculator.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.CalculatorViews.Durations.TimeFromActivityToActivity;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Studio.Helpers;

namespace valdetor.CalculatorViews.Durations.TimeFromActivityToActivity
{
    public partial class CalculatorTimeFromActivityToActivityEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Our Calculator
        /// </summary>
        public CalculatorTimeFromActivityToActivity Calculator { get; set; }

        /// <summary>
        /// Our calculator validator
        /// </summary>
        public CalculatorTimeFromActivityToActivityValidator CalculatorValidator { get; set; }

        /// <summary>
        /// Slowest Count
        /// </summary>
        public int SlowestCount { get; set; } = 1000000;

        /// <summary>
        /// Holds the columns the calculator accepts as event columns, computed from the case view
        /// in SetDefaultValues.
        /// </summary>
        public List<SuperColumn> EventColumns { get; private set; }

        /// <summary>
        /// The dropdown choices for the start and end selection types.
        /// </summary>
        public Dictionary<int, string> SelectionTypes { get; set; }

        /// <summary>
        /// Holds the distinct values allowed for the chosen column; it is null until a column is
        /// selected.
        /// </summary>
        public List<string> EventValues { get; private set; }

        /// <summary>
        /// Reads the calculator's own setting; when there is no calculator, it falls back to the
        /// log's default, and to false when the case view, log or wrapper is missing.
        /// </summary>
        private bool UseWorkingCalendarEnabled => Calculator?.UseWorkingCalendar ?? EditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;

        /// <summary>
        /// Only boolean change values are applied; anything else leaves the setting unchanged.
        /// </summary>
        private void HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            if (Calculator != null && args.Value is bool value)
            {
                Calculator.UseWorkingCalendar = value ? true : false;
            }
        }

        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        /// <summary>
        /// No title is generated for this calculator; the task completes at once.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns labelled settings for showing the block's parameters, with the column shown by
        /// its display name. The result is an empty dictionary when the block is not a calculator
        /// block holding this calculator type.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            CalculatorTimeFromActivityToActivity calculator = (block as CalculatorBlock)?.Calculator as CalculatorTimeFromActivityToActivity;
            if (calculator is not null)
            {
                return new Dictionary<string, object>
                {
                    { "Column Name", GetAttributeDisplayName(calculator.ColumnName, block)},
                    { "Start Activity", calculator.FromEventValue },
                    { "End Activity", calculator.ToEventValue},
                    { "Start Type", calculator.FromSelectionType.GetEnumName() },
                    { "End Type", calculator.ToSelectionType.GetEnumName() },
                    { "Slowest Count", calculator.SlowestCount }
                };
            }
            else
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// A new calculator is always created, so the edit path copies values instead of editing
        /// the existing block's calculator in place. Any failure is passed to RaiseException.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                /// Create our calculator with our slowest count
                Calculator = new CalculatorTimeFromActivityToActivity
                {
                    SlowestCount = SlowestCount
                };

                CalculatorValidator = new CalculatorTimeFromActivityToActivityValidator();
                EventColumns = CalculatorTimeFromActivityToActivity.GetValidEventColumns(caseView).ToList();
                // States other than Add and Edit keep only the SlowestCount default.
                switch (EditorWrapper.SettingsViewState)
                {
                    case ESettingsViewState.Add:
                        // By default a new calculator measures from the first start occurrence to
                        // the last end occurrence.
                        Calculator.ToSelectionType = EventSelectionType.Last;
                        Calculator.FromSelectionType = EventSelectionType.First;
                        break;
                    case ESettingsViewState.Edit:
                        CalculatorTimeFromActivityToActivity editCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorTimeFromActivityToActivity;
                        Calculator.SlowestCount = editCalculator.SlowestCount;
                        Calculator.ColumnName = editCalculator.ColumnName;
                        // This load happens after ColumnName is copied, because the allowed values
                        // depend on the column.
                        EventValues = CalculatorTimeFromActivityToActivity.GetValidEventValues(caseView, Calculator.ColumnName).ToList();
                        Calculator.FromSelectionType = editCalculator.FromSelectionType;
                        Calculator.FromEventValue = editCalculator.FromEventValue;
                        Calculator.ToSelectionType = editCalculator.ToSelectionType;
                        Calculator.ToEventValue = editCalculator.ToEventValue;
                        Calculator.UseWorkingCalendar = editCalculator.UseWorkingCalendar;
                        break;
                }
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        /// <summary>
        /// Failed results replace ValidationErrorMessages with one message per rule failure. In
        /// both branches the parent is notified with the validity flag.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                var results = CalculatorValidator.Validate(Calculator);

                if (!results.IsValid)
                {
                    ValidationErrorMessages = results.Errors.Select((failure) => failure.ErrorMessage).ToList();
                    NotifyParent(results.IsValid);
                }
                else
                {
                    NotifyParent(results.IsValid);
                }
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// The chosen start and end activities are cleared because they belong to the previous
        /// column's values.
        /// </summary>
        private void OnColumnNameChanged(string column)
        {
            if (column is not null)
            {
                Calculator.ColumnName = column;
                Calculator.FromEventValue = null;
                Calculator.ToEventValue = null;
                EventValues = CalculatorTimeFromActivityToActivity.GetValidEventValues(EditorWrapper.CaseView, Calculator.ColumnName).ToList();
            }
            else
            {
                // With no column there are no values to offer, so the calculator settings and the
                // list are all cleared.
                Calculator.ColumnName = null;
                Calculator.FromEventValue = null;
                Calculator.ToEventValue = null;
                EventValues = null;
            }
        }
    }
}
