/*
 * Provides a Blazor editor for a duration-categorization operator, where the user picks a source
 * column, names the new column and sets fast, normal and slow thresholds. On initialization it
 * loads the column choices from the case view's log. It then either computes default thresholds
 * from the log or splits the operator's saved thresholds into a number and a unit for display.
 * Each input change updates that display pair, rebuilds the matching TimeSpan on the operator, and
 * passes the operator and its serialized settings to the wrapper through SaveOperator. Validation
 * runs on its own through ValidateInputSettings, which reports the outcome to the parent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Select;
using valdetor.Engine.Enrichment;
using FluentValidation.Results;

namespace valdetor.DatasetOperatorViews.Case.DurationCategorization
{
    /// <summary>
    /// The render tree is built by hand in BuildRenderTree; event handlers change Operator and the
    /// display properties, and the next render reads those properties back.
    /// </summary>
    public class DurationCategorizationEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Shared by the three number inputs that BuildDurationField renders.
        /// </summary>
        private const string DurationInputCss = "tw-rounded-lg tw-border tw-flex-1 tw-py-2 tw-px-3 tw-text-md tw-font-Poppins";

        /// <summary>
        /// Taken from the wrapper or created in SetDefaultValuesOnInitialized; BuildRenderTree
        /// renders nothing while it is null.
        /// </summary>
        private OperatorDurationCategorization Operator { get; set; }
        private DurationCategorizationValidator Validator { get; set; }
        /// <summary>
        /// Stays null when the case view is null, and the attribute select is then left out of the
        /// page.
        /// </summary>
        public List<string> ValidAttributeNames { get; private set; }
        /// <summary>
        /// Filled once with every EDurationSpan member, in declaration order, to populate each unit
        /// select.
        /// </summary>
        private List<EDurationSpan> ValidDurationTypes { get; set; }
        /// <summary>
        /// Each threshold is held twice: as a number plus a unit for the inputs, and as a TimeSpan
        /// on Operator. The handlers keep the two in step.
        /// </summary>
        public double FastDurationValue { get; private set; }
        public double NormalDurationValue { get; private set; }
        public double SlowDurationValue { get; private set; }
        private EDurationSpan FastDurationUnit { get; set; }
        private EDurationSpan NormalDurationUnit { get; set; }
        private EDurationSpan SlowDurationUnit { get; set; }

        /// <summary>
        /// Option text in the unit selects is the member name, and the handlers parse that text
        /// back with Enum.TryParse, so renaming a member changes both what the user sees and what
        /// gets parsed.
        /// </summary>
        private enum EDurationSpan
        {
            Days,
            Hours,
            Minutes,
            Seconds
        }

        /// <summary>
        /// Tells a shared duration handler whether the number input or the unit select raised the
        /// change.
        /// </summary>
        private enum EValueType
        {
            Unit,
            Value
        }

        /// <summary>
        /// Errors here go to RaiseException instead of being thrown, so a failure while loading
        /// defaults does not escape the lifecycle method.
        /// </summary>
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

        /// <summary>
        /// The order matters: the validator and Operator must exist before any rendering or
        /// validation, and the duration branch below reads Operator.AttributeName.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            SetValidActivityNames(caseView);
            SetValidDurationTypes();
            this.Validator = new DurationCategorizationValidator();
            // If the wrapper holds an operator of another type, or none, the cast yields null and
            // a fresh operator takes its place.
            Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorDurationCategorization;
            if (Operator == null)
            {
                Operator = new OperatorDurationCategorization();
            }

            // A chosen column with all three thresholds at zero counts as never configured, so
            // defaults are computed from the log. Any other state, including a new operator with
            // no column, has its stored thresholds split for display.
            if (Operator.AttributeName != null &&
                Operator.FastDuration == TimeSpan.Zero &&
                Operator.NormalDuration == TimeSpan.Zero &&
                Operator.SlowDuration == TimeSpan.Zero)
            {
                SetDefaultDurationValues();
                return;
            }

            SetDurationValues((Operator.FastDuration, Operator.NormalDuration, Operator.SlowDuration));
        }

        /// <summary>
        /// The message list is replaced on each call, so messages from earlier runs do not pile up.
        /// The parent is told true only when no message was collected.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();
                ValidationResult validationResult = this.Validator.Validate(Operator);
                if (validationResult.IsValid == false)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidActivityNames(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            if (caseView != null)
            {
                // Lists, by name, only the columns that
                // OperatorDurationCategorization.GetValidColumns returns for the log.
                ValidAttributeNames = OperatorDurationCategorization.GetValidColumns(caseView.Log)
                    .Select(c => c.ColumnName).ToList();
            }
        }

        private void SetValidDurationTypes()
        {
            ValidDurationTypes = Enum.GetValues(typeof(EDurationSpan))
                .Cast<EDurationSpan>().ToList();
        }

        /// <summary>
        /// Reads the log through the wrapper's case view, not the argument given at initialization,
        /// and needs Operator.AttributeName to be set already.
        /// </summary>
        private void SetDefaultDurationValues()
        {
            var duration = OperatorDurationCategorization.CalculateDefaultDurations(
                DatasetOperatorEditorWrapper.CaseView.Log, Operator.AttributeName);
            SetDurationValues(duration);
        }

        /// <summary>
        /// Besides filling the display properties, this writes the three TimeSpans back onto
        /// Operator, so the operator holds exactly the values passed in.
        /// </summary>
        private void SetDurationValues((TimeSpan fastDuration, TimeSpan normalDuration, TimeSpan slowDuration) duration)
        {
            var durationTuple = GetDuration(duration.fastDuration);
            FastDurationValue = durationTuple.value;
            FastDurationUnit = durationTuple.unit;

            durationTuple = GetDuration(duration.normalDuration);
            NormalDurationValue = durationTuple.value;
            NormalDurationUnit = durationTuple.unit;

            durationTuple = GetDuration(duration.slowDuration);
            SlowDurationValue = durationTuple.value;
            SlowDurationUnit = durationTuple.unit;

            Operator.FastDuration = duration.fastDuration;
            Operator.NormalDuration = duration.normalDuration;
            Operator.SlowDuration = duration.slowDuration;
        }

        /// <summary>
        /// Picks the largest unit in which the duration is at least 1 and rounds to one decimal.
        /// For example, 90 minutes has TotalDays 0.0625 and TotalHours 1.5, giving (1.5, Hours),
        /// and 36 hours gives (1.5, Days). Below one minute the seconds come back unrounded: 45.25
        /// seconds stays 45.25 Seconds, and zero gives (0, Seconds).
        /// </summary>
        private (double value, EDurationSpan unit) GetDuration(TimeSpan duration)
        {
            var value = duration.TotalSeconds;
            var unit = EDurationSpan.Seconds;
            if (duration.TotalDays >= 1)
            {
                value = Math.Round(duration.TotalDays, 1);
                unit = EDurationSpan.Days;
            }
            else if (duration.TotalHours >= 1)
            {
                value = Math.Round(duration.TotalHours, 1);
                unit = EDurationSpan.Hours;
            }
            else if (duration.TotalMinutes >= 1)
            {
                value = Math.Round(duration.TotalMinutes, 1);
                unit = EDurationSpan.Minutes;
            }

            return (value, unit);
        }

        /// <summary>
        /// Called after each change so the wrapper's operator and its settings string match the
        /// current Operator state.
        /// </summary>
        private void SaveOperator()
        {
            this.DatasetOperatorEditorWrapper.Operator = Operator;
            this.DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        /// <summary>
        /// An empty or null selection is ignored. Otherwise the thresholds are zeroed before
        /// defaults are computed, and the new column name is derived, so "Duration" becomes
        /// "Duration - Category". The title is updated before the operator is saved.
        /// </summary>
        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.AttributeName = value;
                    Operator.NewAttributeName = value + " - Category";
                    Operator.FastDuration = TimeSpan.Zero;
                    Operator.NormalDuration = TimeSpan.Zero;
                    Operator.SlowDuration = TimeSpan.Zero;
                    SetDefaultDurationValues();
                    await this.DatasetOperatorEditorWrapper.UpdateTitle(
                        "Duration Categorization - " + Operator.NewAttributeName);
                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Stores whatever text the input holds, including an empty string, since only a null value
        /// is skipped.
        /// </summary>
        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Each event changes only one half of the pair, and the TimeSpan is then rebuilt from the
        /// current pair. For example, value 2 with unit Hours gives 2 hours; switching the unit to
        /// Minutes keeps the value 2 and gives 2 minutes, with no conversion. Text that fails to
        /// parse leaves the stored half unchanged, but the operator is still rebuilt and saved.
        /// </summary>
        private async Task HandleOnFastDurationChanged(EValueType valueType, ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    switch (valueType)
                    {
                        case EValueType.Unit:
                        {
                            if (Enum.TryParse($"{args.Value}", out EDurationSpan unit))
                            {
                                FastDurationUnit = unit;
                            }
                        }
                            break;
                        case EValueType.Value:
                        {
                            if (double.TryParse($"{args.Value}", out double value))
                            {
                                FastDurationValue = value;
                            }
                        }
                            break;
                    }

                    // The TimeSpan comes from the displayed, rounded value. A threshold of 62.4
                    // minutes shows as 1 Hours (TotalHours 1.04 rounds to 1.0), so any edit to
                    // this field rebuilds it from 1, not 1.04.
                    Operator.FastDuration = FastDurationUnit switch
                    {
                        EDurationSpan.Days => TimeSpan.FromDays(FastDurationValue),
                        EDurationSpan.Hours => TimeSpan.FromHours(FastDurationValue),
                        EDurationSpan.Minutes => TimeSpan.FromMinutes(FastDurationValue),
                        EDurationSpan.Seconds => TimeSpan.FromSeconds(FastDurationValue),
                        _ => TimeSpan.FromDays(FastDurationValue)
                    };
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Follows the same steps as the fast handler, applied to the normal threshold and its own
        /// display pair.
        /// </summary>
        private async Task HandleOnNormalDurationChanged(EValueType valueType, ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    switch (valueType)
                    {
                        case EValueType.Unit:
                        {
                            if (Enum.TryParse($"{args.Value}", out EDurationSpan unit))
                            {
                                NormalDurationUnit = unit;
                            }
                        }
                            break;
                        case EValueType.Value:
                        {
                            if (double.TryParse($"{args.Value}", out double value))
                            {
                                NormalDurationValue = value;
                            }
                        }
                            break;
                    }

                    Operator.NormalDuration = NormalDurationUnit switch
                    {
                        EDurationSpan.Days => TimeSpan.FromDays(NormalDurationValue),
                        EDurationSpan.Hours => TimeSpan.FromHours(NormalDurationValue),
                        EDurationSpan.Minutes => TimeSpan.FromMinutes(NormalDurationValue),
                        EDurationSpan.Seconds => TimeSpan.FromSeconds(NormalDurationValue),
                        _ => TimeSpan.FromDays(NormalDurationValue)
                    };
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Follows the same steps as the fast handler, applied to the slow threshold and its own
        /// display pair.
        /// </summary>
        private async Task HandleOnSlowDurationChanged(EValueType valueType, ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    switch (valueType)
                    {
                        case EValueType.Unit:
                        {
                            if (Enum.TryParse($"{args.Value}", out EDurationSpan unit))
                            {
                                SlowDurationUnit = unit;
                            }
                        }
                            break;
                        case EValueType.Value:
                        {
                            if (double.TryParse($"{args.Value}", out double value))
                            {
                                SlowDurationValue = value;
                            }
                        }
                            break;
                    }

                    Operator.SlowDuration = SlowDurationUnit switch
                    {
                        EDurationSpan.Days => TimeSpan.FromDays(SlowDurationValue),
                        EDurationSpan.Hours => TimeSpan.FromHours(SlowDurationValue),
                        EDurationSpan.Minutes => TimeSpan.FromMinutes(SlowDurationValue),
                        EDurationSpan.Seconds => TimeSpan.FromSeconds(SlowDurationValue),
                        _ => TimeSpan.FromDays(SlowDurationValue)
                    };
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnResetClicked()
        {
            // Like the attribute change handler, this calls SaveOperator after the defaults are set.
            try
            {
                // Recomputes defaults for the current column, overwriting the operator's
                // thresholds as well as the display fields.
                SetDefaultDurationValues();
                SaveOperator();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Sequence numbers are literal constants so Blazor's diffing can match elements between
        /// renders; elements made inside loops reuse the same numbers on each pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null)
            {
                return;
            }

            // Attribute selection row
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-space-x-2");
            if (ValidAttributeNames != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(4, "<span>Attribute Name</span>");
                builder.OpenComponent<SuperSelect<string>>(5);
                builder.AddComponentParameter(6, "Value", Operator.AttributeName);
                builder.AddComponentParameter(7, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                // The options have no value attribute, so the browser uses each option's text, the
                // column name, as the selected value passed to HandleOnAttributeNameChanged.
                builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    foreach (var attributeName in ValidAttributeNames)
                    {
                        optionBuilder.OpenElement(9, "option");
                        optionBuilder.AddContent(10, attributeName);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "form-group tw-w-1/2");
            builder.AddMarkupContent(13, "<span for=\"newAttributeName\">New Attribute Name:</span>");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "type", "text");
            builder.AddAttribute(16, "class",
                "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(17, "id", "newAttributeName");
            builder.AddAttribute(18, "value", Operator.NewAttributeName);
            builder.AddAttribute(19, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            // Closes the input, then the new-name group, then the row opened at sequence 0.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Durations panel
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex tw-flex-col tw-space-y-2 tw-border tw-border-primary tw-rounded-lg tw-p-2");
            builder.AddMarkupContent(22, "<div class=\"tw-flex tw-justify-start\"><span>Durations</span></div>");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-flex tw-space-x-2");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "tw-flex tw-space-x-2 tw-flex-1");

            // Each region gives BuildDurationField its own sequence-number scope, so its numbers 0
            // to 16 do not clash with the outer ones or with the other two fields.
            builder.OpenRegion(27);
            // Each lambda binds the field's handler to the half it edits, so the value input and
            // the unit select share one handler per threshold.
            BuildDurationField(builder, "Fast Duration:", "fastDuration", FastDurationValue, FastDurationUnit,
                e => HandleOnFastDurationChanged(EValueType.Value, e),
                e => HandleOnFastDurationChanged(EValueType.Unit, e));
            builder.CloseRegion();

            builder.OpenRegion(28);
            BuildDurationField(builder, "Normal Duration:", "normalDuration", NormalDurationValue, NormalDurationUnit,
                e => HandleOnNormalDurationChanged(EValueType.Value, e),
                e => HandleOnNormalDurationChanged(EValueType.Unit, e));
            builder.CloseRegion();

            builder.OpenRegion(29);
            BuildDurationField(builder, "Slow Duration:", "slowDuration", SlowDurationValue, SlowDurationUnit,
                e => HandleOnSlowDurationChanged(EValueType.Value, e),
                e => HandleOnSlowDurationChanged(EValueType.Unit, e));
            builder.CloseRegion();

            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-items-end");
            builder.OpenComponent<SuperButton>(32);
            builder.AddComponentParameter(33, "CssClass",
                "tw-bg-danger tw-w-24 tw-h-10 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
            builder.AddComponentParameter(34, "ButtonType", ButtonType.Button);
            // The reset handler takes no arguments; the factory wraps it so it can serve as a
            // MouseEventArgs callback.
            builder.AddComponentParameter(35, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnResetClicked));
            builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.AddMarkupContent(37, "Reset");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // Closes the row opened at sequence 23, then the panel opened at sequence 20.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one labelled number input beside a unit select; the caller passes the current
        /// pair and the two change handlers.
        /// </summary>
        private void BuildDurationField(RenderTreeBuilder builder, string label, string inputId, double value,
            EDurationSpan unit, Func<ChangeEventArgs, Task> onValueChanged, Func<ChangeEventArgs, Task> onUnitChanged)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-1/3");
            builder.AddMarkupContent(2, $"<span for=\"{inputId}\">{label}</span>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-space-x-2");

            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "text");
            builder.AddAttribute(7, "class", DurationInputCss);
            builder.AddAttribute(8, "id", inputId);
            // The double is written out as the input's text, and the handler later reads it back
            // with double.TryParse.
            builder.AddAttribute(9, "value", value);
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onValueChanged));
            builder.CloseElement();

            builder.OpenElement(11, "select");
            builder.AddAttribute(12, "class", "form-control tw-w-32");
            // The select's value is the enum member, which lines up with the option whose text is
            // that member's name.
            builder.AddAttribute(13, "value", unit);
            builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onUnitChanged));
            foreach (var durationType in ValidDurationTypes)
            {
                builder.OpenElement(15, "option");
                builder.AddContent(16, durationType);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
