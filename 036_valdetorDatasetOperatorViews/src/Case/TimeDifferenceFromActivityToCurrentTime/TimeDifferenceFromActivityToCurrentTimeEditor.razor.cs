/*
 * Backs a Blazor editor for an OperatorTimeDifferenceFromActivityToCurrentTime. Initialization
 * loads the activity-name and duration-type choices, creates the validator and takes the operator
 * from the shared wrapper or a new one, without writing anything back. Each change handler sets
 * one field on the operator, then copies the operator and its serialized settings to the wrapper;
 * every handler except the working-calendar toggle also regenerates the title.
 * ValidateInputSettings runs the nested validator's rules without saving first and tells the
 * parent whether any message arose. Exceptions are routed to RaiseException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Microsoft.AspNetCore.Components;

namespace valdetor.DatasetOperatorViews.Case.TimeDifferenceFromActivityToCurrentTime
{
    public partial class TimeDifferenceFromActivityToCurrentTimeEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorTimeDifferenceFromActivityToCurrentTime Operator { get; set; }

        private TimeDifferenceFromActivityToCurrentTimeValidator Validator { get; set; }

        public List<string> ValidActivityNames { get; set; }

        public List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; set; }

        /// <summary>
        /// Indicates if working calendar should be used for duration calculation
        /// </summary>
        private bool UseWorkingCalendarEnabled => Operator?.UseWorkingCalendar ?? DatasetOperatorEditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;

        private async Task HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            if (Operator != null)
            {
                // Only a boolean payload is applied, and any other value leaves the operator
                // untouched; unlike the other handlers, this one does not regenerate the title.
                if (args.Value is bool useCalendar)
                {
                    Operator.UseWorkingCalendar = useCalendar;
                    SaveOperator();
                }
            }
        }

        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            ValidActivityNames = OperatorTimeDifferenceFromActivityToCurrentTime.GetValidActivityNames(caseView)?.ToList();
            ValidDurationTypes = OperatorTimeDifferenceFromActivityToCurrentTime.GetValidDurationTypes()?.ToList();

            Validator = new TimeDifferenceFromActivityToCurrentTimeValidator();

            // The cast gives null when the wrapper holds no operator or one of another type, and a
            // new default operator replaces it; the wrapper is not updated until a handler saves.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorTimeDifferenceFromActivityToCurrentTime;
            if (Operator == null)
            {
                Operator = new OperatorTimeDifferenceFromActivityToCurrentTime();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();

                // When Validator or Operator is null no rules run, the list stays empty and the
                // parent is told the settings are valid.
                if (Validator != null && Operator != null)
                {
                    ValidationResult validationResult = Validator.Validate(Operator);
                    if (!validationResult.IsValid)
                    {
                        ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                    }
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

        private void SaveOperator()
        {
            if (Operator != null)
            {
                DatasetOperatorEditorWrapper.Operator = Operator;
                DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && Operator != null)
                {
                    // A null value is stored as null, which the NotNull rule reports at
                    // validation.
                    Operator.NewAttributeName = args.Value?.ToString();
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

        private async Task HandleOnActivityNameChanged(string value)
        {
            try
            {
                if (Operator != null)
                {
                    Operator.ActivityName = value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

        private async Task HandleOnDurationTypeChanged(string value)
        {
            try
            {
                // A string that TryParse cannot turn into the enum, such as an empty one, makes
                // the condition false, and the change is dropped without any message.
                if (Operator != null && System.Enum.TryParse<TimeSpanDurationTypeEnum>(value, out var durationType))
                {
                    Operator.DurationType = durationType;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

        private async Task HandleOnAllowFractionalPeriodsChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && Operator != null)
                {
                    // The direct cast throws when the value is not a boolean, for instance null,
                    // and the catch passes that exception to RaiseException.
                    Operator.AllowFractionalPeriods = (bool)args.Value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

    }

    internal class TimeDifferenceFromActivityToCurrentTimeValidator : AbstractValidator<OperatorTimeDifferenceFromActivityToCurrentTime>
    {
        /// <summary>
        /// With CascadeMode.Stop, a null ActivityName or NewAttributeName reports only the NotNull
        /// message and not NotEmpty as well.
        /// </summary>
        public TimeDifferenceFromActivityToCurrentTimeValidator()
        {
            RuleFor(f => f.ActivityName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();

            RuleFor(f => f.DurationType).Cascade(CascadeMode.Stop).NotNull();

            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
