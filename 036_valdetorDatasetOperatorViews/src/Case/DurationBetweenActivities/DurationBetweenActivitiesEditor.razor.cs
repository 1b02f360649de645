/*
 * Provides a Blazor editor for an operator that measures the duration between two activities of a
 * case, building its whole UI by hand in BuildRenderTree. Initialization loads the case's activity
 * names, the first/last options and a validator, then takes the operator from the wrapper or
 * creates a new one. In single mode the user picks one activity per side from dropdowns; in
 * multiple mode the user ticks activities in two checklists. Each change handler mutates Operator
 * in place and calls SaveOperator to publish both the object and its serialized settings to the
 * wrapper, and most handlers then await AutoGenerateTitle. ValidateInputSettings reports pass or
 * fail to the parent, and caught exceptions go to RaiseException with this file's path and the
 * method name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Super.Components.Select;
using FluentValidation;
using FirstOrLastEnum = valdetor.Engine.Types.FirstOrLastEnum;


namespace valdetor.DatasetOperatorViews.Case.DurationBetweenActivities
{
    public class DurationBetweenActivitiesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Shared CSS for each labelled column drawn by RenderActivityCheckList and RenderSelect;
        /// the half width lets two columns sit side by side in one flex row.
        /// </summary>
        private const string SelectColumnClass = "form-group tw-flex tw-flex-col tw-space-y-2 tw-w-1/2";

        /// <summary>
        /// The operator being edited. It is null until SetDefaultValuesOnInitialized runs, and
        /// BuildRenderTree draws nothing while it is null.
        /// </summary>
        private OperatorDurationBetweenActivities Operator {  get; set; }

        private DurationBetweenActivitiesValidator Validator { get; set; }

        /// <summary>
        /// Stays null if the case view is null at initialization, in which case the activity
        /// dropdowns and checklists are not rendered.
        /// </summary>
        public List<string> ValidActivityNames { get; set; }

        public List<FirstOrLastEnum> ValidFirstOrLastEnum { get; set; }

        /// <summary>
        /// Checkbox state for the working-calendar option: the operator's own flag wins, and the
        /// log's default is used only when Operator?.UseWorkingCalendar yields null, with false as
        /// the last fallback.
        /// </summary>
        private bool UseWorkingCalendarEnabled => Operator?.UseWorkingCalendar ?? base.DatasetOperatorEditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;

        /// <summary>
        /// Does nothing unless an operator exists and the event carries a bool. Unlike the other
        /// value handlers it does not regenerate the title.
        /// </summary>
        private async Task HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            if (Operator != null)
            {
                if (args.Value is bool value)
                {
                    Operator.UseWorkingCalendar = value ? true : false;
                    SaveOperator();
                }
            }
        }

        /// <summary>
        /// Any failure during setup, including a null DatasetOperatorEditorWrapper, is reported
        /// through RaiseException instead of escaping the lifecycle method.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(base.DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "OnInitialized");
            }
        }

        /// <summary>
        /// Option lists and the validator are set before the operator is resolved. The `as` cast
        /// yields null when the wrapper holds no operator or one of another type, and a fresh
        /// default operator is then used; it reaches the wrapper only at the first SaveOperator
        /// call.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidActivityNames(caseView);
            SetValidFirstLastEnum();
            Validator = new DurationBetweenActivitiesValidator();

            Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorDurationBetweenActivities;
            if (Operator == null)
            {
                Operator = new OperatorDurationBetweenActivities();
            }
        }

        private void SetValidFirstLastEnum()
        {
            // Lists every enum value in declaration order; this list is both the option source for
            // the first/last dropdowns and the membership check in GetFirstOrLastValue.
            ValidFirstOrLastEnum = Enum.GetValues(typeof(FirstOrLastEnum))
                .Cast<FirstOrLastEnum>()
                .ToList();
        }

        /// <summary>
        /// A new message list is created on every call, so errors from an earlier run do not
        /// linger. NotifyParent receives true only when no failure message was collected; if this
        /// runs before initialization, the null Validator throws and the error goes to
        /// RaiseException.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                this.ValidationErrorMessages = new List<string>();
                var result = this.Validator.Validate(this.Operator);
                if (!result.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "ValidateInputSettings");
            }
        }

        /// <summary>
        /// When caseView is null the names are left untouched, so on first load they stay null.
        /// </summary>
        private void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var activities = caseView.GetAllActivities(false);
                ValidActivityNames = activities.ToList();
            }
        }

        /// <summary>
        /// Publishes the edited state in two forms, the live object and the string from
        /// SaveSettingsToString, so the wrapper's Settings never lags behind Operator after a
        /// handler succeeds.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        /// <summary>
        /// Order matters: the value is stored and saved before AutoGenerateTitle runs, so the title
        /// is built from the new selection.
        /// </summary>
        private async Task HandleOnFirstActivityChanged(string value)
        {
            try
            {
                Operator.FirstActivityName = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "HandleOnFirstActivityChanged");
            }
        }

        private async Task HandleOnSecondActivityChanged(string value)
        {
            try
            {
                Operator.SecondActivityName = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "HandleOnSecondActivityChanged");
            }
        }

        /// <summary>
        /// Text that does not parse as a FirstOrLastEnum is ignored, so nothing is saved and no
        /// title is generated. Enum.TryParse is case-sensitive in this overload and also accepts
        /// numeric strings.
        /// </summary>
        private async Task HandleOnFirstActivityFirstLastChanged(string args)
        {
            try
            {
                if (Enum.TryParse<FirstOrLastEnum>(args,out FirstOrLastEnum enumValue))
                {
                    Operator.FirstActivityFirstOrLast = enumValue;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "HandleOnFirstActivityFirstLastChanged");
            }
        }

        private async Task HandleOnSecondActivityFirstLastChanged(string args)
        {
            try
            {
                if (Enum.TryParse<FirstOrLastEnum>(args, out FirstOrLastEnum enumValue))
                {
                    Operator.SecondActivityFirstOrLast = enumValue;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "HandleOnSecondActivityFirstLastChanged");
            }
        }

        /// <summary>
        /// Only a null value is skipped; an empty string still passes, is stored as the new
        /// attribute name, and is saved.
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
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "HandleOnNewAttributeNameChanged");
            }
        }

        /// <summary>
        /// Runs synchronously and does not regenerate the title. Turning the mode off only flips
        /// the flag, so the arrays and single names stay on the operator.
        /// </summary>
        private void HandleUseMultipleActivitiesChanged(ChangeEventArgs args)
        {
            try
            {
                if (args.Value is bool value)
                {
                    Operator.UseMultipleActivities = value;
                    
                    // If using multiple activities, initialize arrays from existing single values
                    if (value)
                    {
                        // The arrays are seeded only when null, so switching the mode off and back
                        // on keeps earlier ticks. Example: FirstActivityName "A" with
                        // FirstActivityNames null gives ["A"]; an empty name gives an empty array.
                        Operator.FirstActivityNames ??= !string.IsNullOrEmpty(Operator.FirstActivityName) 
                            ? new string[] { Operator.FirstActivityName } 
                            : Array.Empty<string>();
                        Operator.SecondActivityNames ??= !string.IsNullOrEmpty(Operator.SecondActivityName) 
                            ? new string[] { Operator.SecondActivityName } 
                            : Array.Empty<string>();
                        
                        // Set sensible defaults if not already set
                        if (Operator.FirstActivityFirstOrLast == default(FirstOrLastEnum))
                        {
                            Operator.FirstActivityFirstOrLast = FirstOrLastEnum.First;
                        }
                        if (Operator.SecondActivityFirstOrLast == default(FirstOrLastEnum))
                        {
                            Operator.SecondActivityFirstOrLast = FirstOrLastEnum.Last;
                        }
                    }
                    
                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "HandleUseMultipleActivitiesChanged");
            }
        }

        /// <summary>
        /// A null array counts as nothing selected for this activity.
        /// </summary>
        private bool IsFirstActivitySelected(string activity)
        {
            return Operator.FirstActivityNames?.Contains(activity) == true;
        }

        private bool IsSecondActivitySelected(string activity)
        {
            return Operator.SecondActivityNames?.Contains(activity) == true;
        }

        /// <summary>
        /// Works on a copy and assigns a new array, so the previous array is never mutated. Ticking
        /// a name already present adds no duplicate, and unticking removes its first occurrence.
        /// </summary>
        private async Task ToggleFirstActivity(string activity, bool isChecked)
        {
            try
            {
                var names = Operator.FirstActivityNames?.ToList() ?? new List<string>();
                if (isChecked && !names.Contains(activity))
                {
                    names.Add(activity);
                }
                else if (!isChecked)
                {
                    names.Remove(activity);
                }
                Operator.FirstActivityNames = names.ToArray();
                // Keeps the single-mode field in step with the list. Example: ["A","B"] with "A"
                // unticked becomes ["B"] and FirstActivityName "B"; an empty list sets it to null.
                Operator.FirstActivityName = names.FirstOrDefault();
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "ToggleFirstActivity");
            }
        }

        /// <summary>
        /// Mirrors ToggleFirstActivity for the target side, keeping SecondActivityName equal to the
        /// first ticked name or null.
        /// </summary>
        private async Task ToggleSecondActivity(string activity, bool isChecked)
        {
            try
            {
                var names = Operator.SecondActivityNames?.ToList() ?? new List<string>();
                if (isChecked && !names.Contains(activity))
                {
                    names.Add(activity);
                }
                else if (!isChecked)
                {
                    names.Remove(activity);
                }
                Operator.SecondActivityNames = names.ToArray();
                Operator.SecondActivityName = names.FirstOrDefault();
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                base.RaiseException(ex, Program.FilePath + "Case\\DurationBetweenActivities\\DurationBetweenActivitiesEditor.razor.cs", "ToggleSecondActivity");
            }
        }

        /// <summary>
        /// Returns the enum's name for the dropdown, or an empty string when the value is not among
        /// the listed options.
        /// </summary>
        private string GetFirstOrLastValue(FirstOrLastEnum value)
        {
            return ValidFirstOrLastEnum.Contains(value) ? value.ToString() : "";
        }

        /// <summary>
        /// Sequence numbers are fixed constants per call site, and values 21, 36, 53, 63, 74, 83,
        /// 95 and 104 only open regions, so the helpers' inner numbering starting at 0 cannot
        /// collide with this method's.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name:</label>\r\n        ");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(5, "id", "newAttributeName");
            builder.AddAttribute(6, "value", Operator.NewAttributeName);
            // The input's onchange event fires when the edit is committed, not on every keystroke,
            // so the attribute name is saved once per committed change.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "form-group tw-mt-2 tw-mb-3");
            builder.OpenElement(10, "label");
            builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-space-x-2 tw-cursor-pointer");
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "checkbox");
            builder.AddAttribute(14, "checked", Operator.UseMultipleActivities);
            builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleUseMultipleActivitiesChanged));
            builder.AddAttribute(16, "class", "tw-rounded tw-border-gray-300");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n            ");
            builder.AddMarkupContent(18, "<span class=\"tw-text-sm\">Multiple activities (min/max)</span>");
            builder.CloseElement();
            builder.CloseElement();

            // The mode flag picks the layout: checklists plus first/last dropdowns when true,
            // otherwise two rows each pairing an activity dropdown with its first/last dropdown.
            if (Operator.UseMultipleActivities)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "tw-flex tw-space-x-4");
                if (ValidActivityNames != null)
                {
                    // Both checklists share ValidActivityNames but use separate selection tests
                    // and toggles, so an activity can be ticked on both sides.
                    RenderActivityCheckList(builder, 21, "Source Activities (earliest of)", IsFirstActivitySelected, ToggleFirstActivity);
                    RenderActivityCheckList(builder, 36, "Target Activities (latest of)", IsSecondActivitySelected, ToggleSecondActivity);
                }
                builder.CloseElement();

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "tw-flex tw-space-x-4 tw-mt-2");
                if (ValidFirstOrLastEnum != null)
                {
                    // Both sides offer every enum value, and changes flow through the same
                    // handlers used in single mode.
                    RenderSelect(builder, 53, "Source Selection", GetFirstOrLastValue(Operator.FirstActivityFirstOrLast), HandleOnFirstActivityFirstLastChanged, ValidFirstOrLastEnum);
                    RenderSelect(builder, 63, "Target Selection", GetFirstOrLastValue(Operator.SecondActivityFirstOrLast), HandleOnSecondActivityFirstLastChanged, ValidFirstOrLastEnum);
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "tw-flex tw-space-x-4");
                if (ValidActivityNames != null)
                {
                    RenderSelect(builder, 74, "First Activity", Operator.FirstActivityName, HandleOnFirstActivityChanged, ValidActivityNames);
                }
                if (ValidFirstOrLastEnum != null)
                {
                    // When the stored enum value is not a listed option, GetFirstOrLastValue
                    // passes an empty string, so the dropdown shows no selection.
                    RenderSelect(builder, 83, "First Activity First Or Last", GetFirstOrLastValue(Operator.FirstActivityFirstOrLast), HandleOnFirstActivityFirstLastChanged, ValidFirstOrLastEnum);
                }
                builder.CloseElement();
                builder.AddMarkupContent(92, "\r\n        ");

                builder.OpenElement(93, "div");
                builder.AddAttribute(94, "class", "tw-flex tw-space-x-4");
                if (ValidActivityNames != null)
                {
                    RenderSelect(builder, 95, "Second Activity", Operator.SecondActivityName, HandleOnSecondActivityChanged, ValidActivityNames);
                }
                if (ValidFirstOrLastEnum != null)
                {
                    RenderSelect(builder, 104, "Second Activity First Or Last", GetFirstOrLastValue(Operator.SecondActivityFirstOrLast), HandleOnSecondActivityFirstLastChanged, ValidFirstOrLastEnum);
                }
                builder.CloseElement();
            }

            // The working-calendar section appears only when the case's log has a calendar; any
            // null link in the chain hides it.
            if (base.DatasetOperatorEditorWrapper?.CaseView?.Log?.WorkingCalendar != null)
            {
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "form-group tw-mt-4");
                builder.AddMarkupContent(115, "<label class=\"tw-text-sm tw-text-muted tw-mb-1\">Duration Calculation Mode</label>\r\n            ");
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "form-check");
                builder.OpenElement(118, "input");
                builder.AddAttribute(119, "type", "checkbox");
                builder.AddAttribute(120, "class", "form-check-input");
                builder.AddAttribute(121, "id", "useWorkingCalendar");
                // Reflects UseWorkingCalendarEnabled, so with no operator the box shows the log's
                // default rather than a stored choice.
                builder.AddAttribute(122, "checked", UseWorkingCalendarEnabled);
                builder.AddAttribute(123, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleUseWorkingCalendarChanged));
                builder.CloseElement();
                builder.AddMarkupContent(124, "\r\n                ");
                builder.AddMarkupContent(125, "<label class=\"form-check-label\" for=\"useWorkingCalendar\">\r\n                    Use Working Calendar (business hours only)\r\n                </label>");
                builder.CloseElement();
                builder.AddMarkupContent(126, "\r\n            ");
                builder.AddMarkupContent(127, "<small class=\"tw-text-muted\">\r\n                When enabled, durations exclude nights, weekends, and holidays defined in the working calendar.\r\n            </small>");
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Draws one labelled, scrollable column holding one checkbox per valid activity.
        /// OpenRegion gives it its own sequence space, so the same inner numbers can be reused by
        /// both calls, and each checkbox's state comes from isSelected at render time.
        /// </summary>
        private void RenderActivityCheckList(RenderTreeBuilder builder, int sequence, string title, Func<string, bool> isSelected, Func<string, bool, Task> toggle)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", SelectColumnClass);
            builder.AddMarkupContent(2, $"<span>{title}</span>\r\n                    ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-bg-background tw-border tw-border-containerwrapper tw-rounded-lg tw-p-2 tw-max-h-48 tw-overflow-y-auto");
            // Called only after the caller has checked ValidActivityNames for null.
            foreach (var activity in ValidActivityNames)
            {
                builder.OpenElement(5, "label");
                builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-2 tw-py-0.5 tw-text-sm tw-cursor-pointer");
                builder.OpenElement(7, "input");
                builder.AddAttribute(8, "type", "checkbox");
                builder.AddAttribute(9, "checked", isSelected(activity));
                // The foreach variable is fresh on each iteration, so every lambda toggles its own
                // activity. A null event value counts as unticked.
                builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => toggle(activity, (bool)(e.Value ?? false))));
                builder.AddAttribute(11, "class", "tw-rounded tw-border-gray-300");
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n                                ");
                builder.OpenElement(13, "span");
                builder.AddContent(14, activity);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws a labelled SuperSelect&lt;string&gt; bound to the given current value; each
        /// option's text is the option's ToString, and selections are passed as strings to
        /// onChanged.
        /// </summary>
        private void RenderSelect<T>(RenderTreeBuilder builder, int sequence, string title, string value, Func<string, Task> onChanged, IEnumerable<T> options)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", SelectColumnClass);
            builder.AddMarkupContent(2, $"<span>{title}</span>\r\n                    ");
            builder.OpenComponent<SuperSelect<string>>(3);
            builder.AddComponentParameter(4, "Value", value);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
            // The option list is enumerated each time the child content renders, so it reflects
            // the collection's contents at that moment.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                foreach (var option in options)
                {
                    optionsBuilder.OpenElement(0, "option");
                    optionsBuilder.AddContent(1, (object)option);
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
