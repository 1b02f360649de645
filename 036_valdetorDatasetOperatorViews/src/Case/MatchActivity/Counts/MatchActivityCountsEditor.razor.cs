/*
 * Provides the settings editor for a match activity counts operator. It takes the operator from
 * the shared editor wrapper, or creates a new one, and renders a filter, a new-attribute-name box
 * and two single selects. Those selects pick Activity1 and Activity2 from the activities of the
 * current case view. Each handler updates the operator, calls SaveOperator to store the object and
 * its serialized settings in the wrapper, then regenerates the title. ValidateInputSettings
 * applies the validator at the end of the file and tells the parent whether the settings pass.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment.Operators.Case.Lookup;
using valdetor.Engine.FilterAndCalculator.Filter;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.MatchActivity.Counts
{
    public class MatchActivityCountsEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Working copy of the operator; SaveOperator stores this same reference into the wrapper.
        /// </summary>
        private MatchActivityCounts Operator { get; set; }

        private MatchActivityCountsValidator Validator { get; set; }

        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Options for both activity selects; those select blocks are rendered only when this is
        /// not null.
        /// </summary>
        public List<string> ValidActivityNames { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Setup errors are routed to RaiseException; if one occurs before Operator is
                // assigned, BuildRenderTree renders nothing.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "MatchActivityCountsEditor.razor.cs", "OnInitialized");
            }
        }

        protected override void SetDefaultValuesOnInitialized(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            // The activity list is read once here and is not refreshed if the case view changes
            // later.
            ValidActivityNames = caseView.GetAllActivities(false).ToList();
            FilterList = new SuperFilterList();
            Validator = new MatchActivityCountsValidator();
            // A null or differently typed wrapper operator makes the cast yield null, which is
            // then replaced by a new default operator.
            Operator = DatasetOperatorEditorWrapper.Operator as MatchActivityCounts;
            if (Operator is null)
            {
                Operator = new MatchActivityCounts();
            }

            // The editor's FilterList is rebuilt from the saved settings text instead of reusing
            // the operator's object; without a saved list it stays empty.
            if (Operator.FilterList is not null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Cleared on each run so stale messages vanish; the parent is told the settings
                // are valid only when no message remains.
                ValidationErrorMessages = new List<string>();
                var validation = Validator.Validate(Operator);
                if (!validation.IsValid)
                {
                    ValidationErrorMessages.AddRange(validation.Errors.Select(failure => failure.ErrorMessage));
                }

                NotifyParent(ValidationErrorMessages.Any() == false);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "MatchActivityCountsEditor.razor.cs", "ValidateInputSettings");
            }
        }

        /// <summary>
        /// Called after every edit so the wrapper holds both the current operator and its
        /// serialized settings.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // After this, both the editor and the operator refer to the list supplied by the
                // filter component.
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex, "MatchActivityCountsEditor.razor.cs", "HandleOnFilterListChanged");
            }
        }


        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // No null check here: a null Value interpolates to an empty string, which the
                // validator then rejects, while a null args throws and is sent to RaiseException.
                Operator.NewAttributeName = $"{args.Value}";
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex, "MatchActivityCountsEditor.razor.cs", "HandleOnNewAttributeNameChanged");
            }
        }

        /// <summary>
        /// Unlike the other handlers this has no try/catch, so an exception from saving or titling
        /// propagates out of this handler instead of reaching RaiseException.
        /// </summary>
        private async Task HandleOnActivity1Changed(string value)
        {
            Operator.Activity1 = value;
            SaveOperator();
            await AutoGenerateTitle();
        }

        /// <summary>
        /// Same flow as Activity1; nothing in this editor or its validator stops both selects from
        /// picking the same activity.
        /// </summary>
        private async Task HandleOnActivity2Changed(string value)
        {
            Operator.Activity2 = value;
            SaveOperator();
            await AutoGenerateTitle();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Rendering waits for Operator. Sequence numbers are fixed per source position for
            // Blazor's diffing, so each option loop reuses its own pair (19/20 and 27/28) for
            // every item.
            if (Operator is not null)
            {
                __builder.OpenComponent<valdetor.BlockViews.CommonViews.Filter.SuperFilter>(0);
                __builder.AddComponentParameter(1, "Filters", (object?)FilterList);
                __builder.AddComponentParameter(2, "CaseView", (object?)DatasetOperatorEditorWrapper.CaseView);
                __builder.AddComponentParameter(3, "OnFiltersChanged", (object?)(EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(4, "\r\n    ");
                __builder.OpenElement(5, "div");
                __builder.AddMarkupContent(6, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
                __builder.OpenElement(7, "input");
                __builder.AddAttribute(8, "type", "text");
                __builder.AddAttribute(9, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(10, "id", "newAttributeName");
                __builder.AddAttribute(11, "value", Operator.NewAttributeName);
                __builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                __builder.CloseElement();
                __builder.CloseElement();

                if (ValidActivityNames != null)
                {
                    __builder.OpenElement(13, "div");
                    __builder.AddMarkupContent(14, "<label>Activity 1</label>\r\n            ");

                    // Both selects draw options from the same ValidActivityNames list but bind to
                    // separate operator properties and handlers.
                    __builder.OpenComponent<valdetor.Super.Components.Select.SuperSelect<string>>(15);
                    __builder.AddComponentParameter(16, "Value", Operator.Activity1);
                    __builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivity1Changed));
                    __builder.AddComponentParameter(18, "ChildContent", (RenderFragment)((__builder2) => {
                        foreach (string caseType in ValidActivityNames)
                        {
                            __builder2.OpenElement(19, "option");
                            __builder2.AddContent(20, caseType);
                            __builder2.CloseElement();
                        }
                    }));
                    __builder.CloseComponent();

                    __builder.CloseElement();

                    __builder.OpenElement(21, "div");
                    __builder.AddMarkupContent(22, "<label>Activity 2</label>\r\n            ");

                    __builder.OpenComponent<valdetor.Super.Components.Select.SuperSelect<string>>(23);
                    __builder.AddComponentParameter(24, "Value", Operator.Activity2);
                    __builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivity2Changed));
                    __builder.AddComponentParameter(26, "ChildContent", (RenderFragment)((__builder2) => {
                        foreach (string caseType in ValidActivityNames)
                        {
                            __builder2.OpenElement(27, "option");
                            __builder2.AddContent(28, caseType);
                            __builder2.CloseElement();
                        }
                    }));
                    __builder.CloseComponent();

                    __builder.CloseElement();
                }
            }
        }
    }

    /// <summary>
    /// Checked by ValidateInputSettings; every rule below adds its own message when it fails.
    /// </summary>
    internal class MatchActivityCountsValidator : AbstractValidator<MatchActivityCounts>
    {
        public MatchActivityCountsValidator()
        {
            // Stop ends a rule at its first failing check, but separate rules still all run, so an
            // empty Activity1 and an empty NewAttributeName yield two messages.
            RuleLevelCascadeMode = CascadeMode.Stop;
            // NotEmpty rejects null, empty and whitespace-only strings, so an activity left
            // unselected fails.
            RuleFor(f => f.Activity1).NotEmpty();
            RuleFor(f => f.Activity2).NotEmpty();
            RuleFor(f => f.NewAttributeName).NotEmpty();
        }
    }
}
