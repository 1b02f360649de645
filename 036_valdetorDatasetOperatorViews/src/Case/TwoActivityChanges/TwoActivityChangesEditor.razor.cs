/*
 * Lets the user configure an OperatorTwoActivityChanges: two activities, a selection type for
 * each, a set of event columns and a create-activities flag. Setup fills the option lists from the
 * case view and takes the wrapper's existing operator of this type, or a new one if there is none.
 * Each change handler writes one field, saves the operator and its settings string to the wrapper,
 * then regenerates the title. ValidateInputSettings runs the validator and reports the result to
 * the parent. Exceptions are passed to RaiseException instead of being rethrown.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.TwoActivityChanges
{
    public partial class TwoActivityChangesEditor : valdetor.BlockViews.ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The single instance every handler mutates; SaveOperator copies it back to the wrapper
        /// after each change.
        /// </summary>
        OperatorTwoActivityChanges Operator { get; set; }

        TwoActivityChangesValidator Validator { get; set; }

        /// <summary>
        /// Stays null when the case view is null.
        /// </summary>
        List<string> ValidActivityNames { get; set; }

        /// <summary>
        /// Stays null when the case view is null or the event table has no columns.
        /// </summary>
        List<string> ValidEventColumnNames { get; set; }

        /// <summary>
        /// Holds every member of the enum, in the order Enum.GetValues returns them.
        /// </summary>
        List<EventSelectionType> ValidEventSelectionTypes { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Wrapped so a failure while building the option lists goes to RaiseException
                // instead of escaping initialization.
                SetDefaultValuesOnInitialized(this.DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidActivityNames(caseView);
            SetValidEventColumnNames(caseView);
            SetValidEventSelectionTypes();

            Validator = new TwoActivityChangesValidator();

            // `as` gives null when the wrapper holds no operator or one of another type, so
            // editing falls back to a fresh operator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorTwoActivityChanges;
            if (Operator == null)
            {
                Operator = new OperatorTwoActivityChanges();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A fresh list on each run keeps messages from an earlier validation from building
                // up.
                ValidationErrorMessages = new List<string>();

                var validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));

                // The parent sees true only when there are no messages; for example, one empty
                // Activity2 gives one message and false.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                ValidActivityNames = caseView.GetAllActivities(false).ToList();
            }
        }

        void SetValidEventColumnNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var columns = caseView.Log.EventTable.ColumnList;
                if (columns != null && columns.Any())
                {
                    ValidEventColumnNames = columns.Select(c => c.ColumnName).ToList();
                }
            }
        }

        void SetValidEventSelectionTypes()
        {
            var values = Enum.GetValues(typeof(EventSelectionType));
            ValidEventSelectionTypes = values.Cast<EventSelectionType>().ToList();
        }

        /// <summary>
        /// Both the object and its serialized settings are replaced together, so the two cannot
        /// drift apart between edits.
        /// </summary>
        void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        async Task HandleOnEventColumnNamesChanged(string[] values)
        {
            try
            {
                // A null or empty selection is ignored, so the previous columns stay and the list
                // cannot be cleared from here.
                if (values != null && values.Any())
                {
                    Operator.EventColumnNames = values;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnActivity1Changed(string value)
        {
            try
            {
                // Empty input is ignored, which leaves the previously chosen activity in place.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.Activity1 = value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnActivity2Changed(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.Activity2 = value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnActivity1SelectionChanged(string value)
        {
            try
            {
                // TryParse takes a member name or a numeric string; any other text leaves the
                // selection unchanged.
                if (Enum.TryParse(value, out EventSelectionType result))
                {
                    Operator.Activity1Selection = result;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnActivity2SelectionChanged(string value)
        {
            try
            {
                // Same parsing rule as for the first activity's selection.
                if (Enum.TryParse(value, out EventSelectionType result))
                {
                    Operator.Activity2Selection = result;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnCreateActivitiesChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // The cast needs a boxed bool; any other value throws InvalidCastException,
                    // which is caught below.
                    Operator.CreateActivities = (bool)args.Value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
