/*
 * Edits an activity-update operator held by a dataset operator wrapper. On initialization it reads
 * the wrapper's case view to build the lists of selectable event attributes and activity names,
 * creates a validator, and takes the wrapper's operator or a new one. Each input handler writes
 * one field of the operator, stores the operator and its serialized settings back on the wrapper,
 * then awaits AutoGenerateTitle. ValidateInputSettings runs the validator over the current
 * operator and reports the outcome to the parent. Exceptions in these steps go to RaiseException
 * instead of propagating.
 */
namespace valdetor.DatasetOperatorViews.Activity.Update
{
    using FluentValidation;
    using valdetor.BlockViews;
    using valdetor.Engine.Enrichment;
    using valdetor.Engine.Model.Super;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class ActivityUpdateEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Working instance being edited; SaveOperator assigns this same object to the wrapper
        /// after every change, so both refer to it. It stays null if initialization throws before
        /// the fallback is assigned, and then BuildRenderTree renders nothing.
        /// </summary>
        private OperatorActivityUpdate Operator { get; set; }

        private ActivityUpdateValidator Validator { get; set; }

        /// <summary>
        /// Options for both the Update Activity select and the Change Activities multi-select. It
        /// is null when no case view is given, which hides both.
        /// </summary>
        public List<string> ValidActivityNames { get; private set; }

        /// <summary>
        /// Event table columns offered as the event attribute. It is null when there is no case
        /// view or no column list, which hides that select.
        /// </summary>
        public List<string> ValidAttributeNames { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // The wrapper is read here, so it must already be set when the component
                // initializes.
                this.SetDefaultValuesOnInitialized(this.DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // The lists are filled before the operator is resolved. If either step throws, the
            // validator and operator are never set.
            this.SetValidAttributeNames(caseView);
            this.SetValidActivityNames(caseView);
            this.Validator = new ActivityUpdateValidator();

            // The as-cast gives null both when the wrapper has no operator and when it holds
            // another operator type. In either case a fresh OperatorActivityUpdate is used, and it
            // is not written to the wrapper until a handler calls SaveOperator.
            this.Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorActivityUpdate;
            if (this.Operator == null)
            {
                this.Operator = new OperatorActivityUpdate();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each call, so messages from an earlier validation do not
                // accumulate.
                this.ValidationErrorMessages = new List<string>();

                var results = this.Validator.Validate(this.Operator);
                if (!results.IsValid)
                {
                    // Each failed rule adds one message. Because every rule stops at its first
                    // failure, a property contributes at most one message.
                    this.ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }

                // Reports valid only when no message was collected. With all four fields set this
                // passes true; an empty ChangeActivities array passes false.
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                // The cast to SuperTable reaches ColumnList. Any other table type throws
                // InvalidCastException, which reaches RaiseException through OnInitialized.
                var columns = ((SuperTable)caseView.Log.EventTable).ColumnList;

                if (columns != null)
                {
                    // Keeps only visible, non-calculated columns and drops the case id, activity
                    // and time columns. For example, columns CaseId, Activity, Time, Resource, a
                    // hidden Cost and a calculated Duration leave only Resource.
                    this.ValidAttributeNames = columns.Where(c => !c.IsCalculated && !c.Hidden && c.ColumnName != caseView.Log.CaseTable.CaseIdColumnName && c.ColumnName != caseView.Log.EventTable.ActivityColumnName && c.ColumnName != caseView.Log.EventTable.TimeColumnName).Select(c => c.ColumnName).ToList();
                }
            }
        }

        private void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var activityNames = caseView.Log.ActivityNames;
                // ToList builds a new list, so the options stay fixed after initialization and can
                // be enumerated on every render.
                this.ValidActivityNames = activityNames.ToList();
            }
        }

        private void SaveOperator()
        {
            // The instance and its serialized settings are stored together, which keeps the
            // wrapper's operator and settings string in step before the title is regenerated.
            this.DatasetOperatorEditorWrapper.Operator = this.Operator;
            this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
        }

        private async Task HandleOnEventAttributeChanged(string value)
        {
            try
            {
                this.Operator.EventAttribute = value;
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        private async Task HandleOnUpdateActivityChanged(string value)
        {
            try
            {
                this.Operator.UpdateActivity = value;
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        private async Task HandleOnChangeActivitiesChanged(string[] args)
        {
            try
            {
                // The array is stored as given, so an empty selection is kept and is then rejected
                // by the validator.
                this.Operator.ChangeActivities = args;
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        private async Task HandleOnNewActivityNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A null event or value leaves the operator untouched. An emptied text box still
                // yields an empty string, which is stored and later fails validation.
                if (args != null && args.Value != null)
                {
                    // Interpolation turns the raw value into its string form.
                    this.Operator.NewActivityName = $"{args.Value}";
                    this.SaveOperator();
                    await this.AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        private async Task HandleOnNullAsValueChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // Direct cast: the checkbox change is expected to carry a bool. Any other
                    // value type throws and goes to RaiseException.
                    this.Operator.UseNullAsValue = (bool)args.Value;
                    this.SaveOperator();
                    await this.AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Nothing renders until an operator exists, which holds once initialization has
            // succeeded.
            if (this.Operator != null)
            {
                // The integer arguments are render-tree sequence numbers used for diffing. They
                // must stay constant and distinct.
                __builder.OpenElement(0, "div");
                __builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Activity Name:</label>\r\n        ");
                __builder.OpenElement(2, "input");
                __builder.AddAttribute(3, "type", "text");
                __builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(5, "id", "newAttributeName");
                __builder.AddAttribute(6, "value", Operator.NewActivityName);
                __builder.AddAttribute(7, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleOnNewActivityNameChanged));
                __builder.CloseElement();
                __builder.CloseElement();

                // Each select is rendered only when its option list was built.
                if (ValidAttributeNames != null)
                {
                    __builder.OpenElement(8, "div");
                    __builder.AddMarkupContent(9, "<span>Event Attribute</span>\r\n            ");
                    __builder.OpenComponent<valdetor.Super.Components.Select.SuperSelect<string>>(10);
                    __builder.AddComponentParameter(11, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Operator.EventAttribute));
                    __builder.AddComponentParameter(12, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, HandleOnEventAttributeChanged)));
                    __builder.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        // One option per name, re-evaluated each time the child content renders.
                        foreach (var attribute in this.ValidAttributeNames)
                        {
                            __builder2.OpenElement(14, "option");
                            __builder2.AddContent(15, attribute);
                            __builder2.CloseElement();
                        }
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                if (ValidActivityNames != null)
                {
                    __builder.OpenElement(16, "div");
                    __builder.AddMarkupContent(17, "<span>Update Activity</span>\r\n            ");
                    __builder.OpenComponent<valdetor.Super.Components.Select.SuperSelect<string>>(18);
                    __builder.AddComponentParameter(19, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Operator.UpdateActivity));
                    __builder.AddComponentParameter(20, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, HandleOnUpdateActivityChanged)));
                    __builder.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        foreach (var newActivity in this.ValidActivityNames)
                        {
                            __builder2.OpenElement(22, "option");
                            __builder2.AddContent(23, newActivity);
                            __builder2.CloseElement();
                        }
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                // The same list backs this multi-select, so Update Activity and Change Activities
                // offer identical options.
                if (ValidActivityNames != null)
                {
                    __builder.OpenElement(24, "div");
                    __builder.AddMarkupContent(25, "<span>Change Activities</span>\r\n            ");
                    __builder.OpenComponent<valdetor.Super.Components.Select.SuperMultiSelect<string>>(26);
                    __builder.AddComponentParameter(27, "Values", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String[]>(Operator.ChangeActivities));
                    __builder.AddComponentParameter(28, "ValuesChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String[]>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String[]>(this, HandleOnChangeActivitiesChanged)));
                    __builder.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        foreach (var newActivity in this.ValidActivityNames)
                        {
                            __builder2.OpenElement(30, "option");
                            __builder2.AddContent(31, newActivity);
                            __builder2.CloseElement();
                        }
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                __builder.OpenElement(32, "div");
                __builder.AddAttribute(33, "class", "form-check");
                __builder.OpenElement(34, "input");
                __builder.AddAttribute(35, "type", "checkbox");
                __builder.AddAttribute(36, "class", "form-check-input");
                __builder.AddAttribute(37, "id", "useNullAsValue");
                // Binds the flag both ways: checked shows the current value, and onchange sends
                // the new bool to HandleOnNullAsValueChanged.
                __builder.AddAttribute(38, "checked", Operator.UseNullAsValue);
                __builder.AddAttribute(39, "value", Operator.UseNullAsValue);
                __builder.AddAttribute(40, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleOnNullAsValueChanged));
                __builder.CloseElement();
                __builder.AddMarkupContent(41, "\r\n        ");
                __builder.AddMarkupContent(42, "<label class=\"form-check-label\" for=\"useNullAsValue\">Ignore Case</label>");
                __builder.CloseElement();
            }
        }
    }
}
