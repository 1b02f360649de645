/*
 * Blazor editor code-behind for an enrichment operator that measures the duration between a case
 * attribute and an activity occurrence. On initialization it fills the dropdown lists from the
 * case view and either adopts the operator held by the wrapper or creates a new one. Each change
 * handler writes one field onto that operator, then calls SaveOperator to push the operator and
 * its serialized settings back to the wrapper, and most also regenerate the title.
 * ValidateInputSettings runs the validator defined at the end of the file and reports the outcome
 * to the parent. Exceptions in handlers go to RaiseException rather than propagating to the UI.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Microsoft.AspNetCore.Components;

namespace valdetor.DatasetOperatorViews.Case.DurationFromAttributeToActivity
{
    public partial class DurationFromAttributeToActivityEditor : ValdetorDatasetOperatorEditorBase
    {
        #region Bindable properties

        /// <summary>
        /// Operator being edited; handlers mutate it in place and SaveOperator copies it and its
        /// settings string into the wrapper.
        /// </summary>
        private OperatorDurationFromAttributeToActivity Operator { get; set; }

        #endregion Bindable properties

        #region Drop downs

        public List<string> ValidAttributeNames { get; set; }
        public List<string> ValidActivityNames { get; set; }
        public List<FirstOrLastEnum> ValidFirstLast { get; set; }
        public List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; private set; }

        /// <summary>
        /// Shows enabled only if case view has working calendar configured.
        /// Unchecked (false) = total duration (all seconds count, even during breaks/nights).
        /// Checked (true) = productive duration (only working calendar business hours).
        /// </summary>
        private bool UseWorkingCalendarEnabled
        {
            get
            {
                // The operator's own setting wins; if it is null, or there is no operator, the
                // log's default applies, and false if the case view or log is missing.
                return Operator?.UseWorkingCalendar ?? DatasetOperatorEditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;
            }
        }

        private async Task HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            // Values that are not booleans are ignored; unlike the other handlers this one does
            // not regenerate the title.
            if (Operator != null && args.Value is bool isChecked)
            {
                Operator.UseWorkingCalendar = isChecked ? true : false;
                SaveOperator();
            }
        }

        #endregion Drop downs

        private DurationFromAttributeToActivityValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // SetDefaultValuesOnInitialized reads the case view, so a missing one is reported
                // through RaiseException and the dropdown lists stay null.
                ArgumentNullException.ThrowIfNull(DatasetOperatorEditorWrapper.CaseView, "DatasetOperatorEditorWrapper.CaseView");
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        public SourceEnum SelectedNewAttributeType { get; set; } = SourceEnum.Case;

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            ValidAttributeNames = OperatorDurationFromAttributeToActivity.GetValidAttributeName(caseView).ToList();
            ValidDurationTypes = OperatorDurationFromAttributeToActivity.GetValidDurationTypes().ToList();
            // Activities are sorted alphabetically for display.
            ValidActivityNames = caseView.GetAllActivities().OrderBy(d => d).ToList();
            // Offers every member of the enum, in declaration order.
            ValidFirstLast = ((FirstOrLastEnum[])Enum.GetValues(typeof(FirstOrLastEnum))).Cast<FirstOrLastEnum>().ToList();
            Validator = new DurationFromAttributeToActivityValidator();

            // The cast yields null when the wrapper has no operator or one of another type; the
            // replacement is not stored in the wrapper until a handler calls SaveOperator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorDurationFromAttributeToActivity;
            if (Operator == null)
            {
                Operator = new OperatorDurationFromAttributeToActivity();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A fresh list on each call keeps messages from earlier runs from piling up.
                ValidationErrorMessages = new List<string>();
                ArgumentNullException.ThrowIfNull(Validator, "Validator");
                ArgumentNullException.ThrowIfNull(Operator, "Operator");
                var results = Validator.Validate(Operator);

                if (!results.IsValid)
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }
                // The parent is told the settings are valid only when no messages were collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private void SaveOperator()
        {
            // Both wrapper fields are rewritten on every change, so the settings string always
            // matches the operator's current state.
            DatasetOperatorEditorWrapper.Operator = Operator as IEnrichmentOperator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                Operator.AttributeName = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnActivityNameChanged(string value)
        {
            try
            {
                Operator.ActivityName = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnAttributeShouldComeFirstChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // Formatting to a string and parsing accepts both a bool and a "true"/"false"
                    // text value; anything else is ignored without saving.
                    if (bool.TryParse($"{args.Value}", out bool newValue))
                    {
                        Operator.AttributeShouldComeFirst = newValue;

                        SaveOperator();
                        await AutoGenerateTitle();
                    }
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnActivityFirstOrLastChanged(string value)
        {
            try
            {
                // Enum.TryParse also accepts numeric strings, so a number outside the defined
                // members would still be stored.
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out FirstOrLastEnum state))
                {
                    Operator.ActivityFirstOrLast = state;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // Interpolation turns any value into text; an empty name is stored here and
                    // only rejected later by the validator.
                    Operator.NewAttributeName = (string)$"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnDurationTypeChanged(string value)
        {
            try
            {
                // A null or unparsable value returns false from TryParse, leaving the current
                // duration type unchanged.
                if (Enum.TryParse(value, out TimeSpanDurationTypeEnum state))
                {
                    Operator.DurationType = state;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnAllowFractionalPeriodsChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // The cast throws if Value is not a bool, and that exception is caught below;
                    // a null args instead resets the flag to false.
                    Operator.AllowFractionalPeriods = (bool)args.Value!;
                }
                else
                {
                    Operator.AllowFractionalPeriods = false;
                }

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }
    }

    /// <summary>
    /// FluentValidation rules checked by ValidateInputSettings; each failing rule contributes one
    /// message.
    /// </summary>
    internal class DurationFromAttributeToActivityValidator : AbstractValidator<OperatorDurationFromAttributeToActivity>
    {
        public DurationFromAttributeToActivityValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings.
            RuleFor(d => d.AttributeName).Cascade(CascadeMode.Stop).NotEmpty();

            RuleFor(d => d.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();

            // For enum properties NotEmpty fails when the value equals the enum's default, so a
            // member with value zero is treated as unset.
            RuleFor(d => d.DurationType).Cascade(CascadeMode.Stop).NotEmpty();

            RuleFor(d => d.ActivityFirstOrLast).Cascade(CascadeMode.Stop).NotEmpty();

            RuleFor(d => d.ActivityName).Cascade(CascadeMode.Stop).NotEmpty();
        }
    }
}
