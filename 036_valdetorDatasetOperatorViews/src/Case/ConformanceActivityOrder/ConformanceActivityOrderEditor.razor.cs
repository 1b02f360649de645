/*
 * Hosts the settings editor for an activity-order conformance operator: two dropdowns choose the
 * activities, two text inputs set the rule name and rule group name, and a select sets the
 * severity. Initialization loads activity names from the case view and reuses the wrapper's
 * operator when it has this type, otherwise it creates a new one. Each change handler writes one
 * property and calls SaveOperator, which copies the operator and its settings text into
 * DatasetOperatorEditorWrapper; initialization itself saves nothing. ValidateInputSettings checks
 * the local operator with ConformanceActivityOrderValidator and passes the outcome to the parent.
 */
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;
using valdetor.Blazor.SimpleComponents.Inputs;
using FluentValidation;
using FluentValidation.Results;
using valdetor.Engine.Types;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.ConformanceActivityOrder
{
    public class ConformanceActivityOrderEditor : ValdetorDatasetOperatorEditorBase
    {
        private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        private OperatorConformanceActivityOrder Operator { get; set; }
        private ConformanceActivityOrderValidator Validator { get; set; }

        public List<string> ValidActivityNames { get; set; }

        public List<SeverityEnum> ValidSeverities { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // The validator and the operator are created inside SetDefaultValuesOnInitialized,
                // so it must run before validation or rendering.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidActivityNames(caseView);          
            Validator = new ConformanceActivityOrderValidator();

            // An operator of another type, or none, gives null here and leads to a new default
            // operator below.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorConformanceActivityOrder;

            if(Operator == null)
            {
                Operator = new OperatorConformanceActivityOrder();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new();
                // Validates the local instance; the wrapper receives this instance only once a
                // change handler has called SaveOperator.
                var validationResult = Validator.Validate(Operator);
                if(!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        private void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                // A null case view leaves the list null, which hides both activity dropdowns.
                var activityNames = caseView.GetAllActivities(false);
                ValidActivityNames = activityNames.ToList();
            }
        }

        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private void HandleOnActivityName1Changed(string value)
        {
            try
            {
                // Null or empty selections are ignored, so the stored activity keeps its previous
                // name and cannot be cleared from this dropdown.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.ActivityName1 = value;
                    SaveOperator();
                }
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }
        
        private void HandleOnActivityName2Changed(string value)
        {
            try
            {
                // Same rule as for the first activity: an empty value keeps the previous name.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.ActivityName2 = value;
                    SaveOperator();
                }
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        private void HandleOnRuleNameChanged(ChangeEventArgs args)
        {
            try
            {
                // The value is formatted as text, so an emptied input stores an empty string
                // rather than null, which the validator's either-or check treats as empty.
                if (args != null && args.Value != null)
                {
                    Operator.RuleName = $"{args.Value}";
                    SaveOperator();
                }
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        private void HandleOnRuleGroupNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    Operator.RuleGroupName = $"{args.Value}";
                    SaveOperator();
                }
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        private void HandleOnSeverityChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // The blank first option sends an empty value, which TryParse rejects, so
                    // choosing it keeps the previous severity and saves nothing.
                    if (System.Enum.TryParse($"{args.Value}", out SeverityEnum operatorSeverity))
                    {
                        Operator.Severity = operatorSeverity;
                        SaveOperator();
                    }
                }
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null)
            {
                return;
            }

            // Both activity dropdowns are left out together when no case view supplied activity
            // names.
            if (ValidActivityNames != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-space-x-2");

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(4, "<span>Activity 1</span>\r\n                ");
                builder.OpenComponent<SuperSelect<string[]>>(5);
                builder.AddComponentParameter(6, "Value", Operator.ActivityName1);
                builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivityName1Changed));
                // The options are passed as SuperSelect's ChildContent; each carries only its
                // text, with no value attribute.
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(options =>
                {
                    // Sequence numbers 9 and 10 repeat on every pass because they mark the same
                    // place in code, and Blazor matches the options by position.
                    foreach (var activityName in ValidActivityNames)
                    {
                        options.OpenElement(9, "option");
                        options.AddContent(10, activityName);
                        options.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(11, "\r\n\r\n            ");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(14, "<span>Activity 2</span>\r\n                ");
                builder.OpenComponent<SuperSelect<string[]>>(15);
                builder.AddComponentParameter(16, "Value", Operator.ActivityName2);
                builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivityName2Changed));
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var activityName in ValidActivityNames)
                    {
                        options.OpenElement(19, "option");
                        options.AddContent(20, activityName);
                        options.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-flex tw-space-x-2");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "form-group tw-w-1/2");
            builder.AddMarkupContent(25, "<label for=\"ruleName\">Rule Name</label>\r\n            ");
            builder.OpenElement(26, "input");
            builder.AddAttribute(27, "type", "text");
            builder.AddAttribute(28, "class", InputCssClass);
            builder.AddAttribute(29, "id", "ruleName");
            builder.AddAttribute(30, "value", Operator.RuleName);
            builder.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnRuleNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(32, "\r\n\r\n        ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "form-group tw-w-1/2");
            builder.AddMarkupContent(35, "<label for=\"ruleGroupName\">Rule Group Name</label>\r\n            ");
            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "type", "text");
            builder.AddAttribute(38, "class", InputCssClass);
            builder.AddAttribute(39, "id", "ruleGroupName");
            builder.AddAttribute(40, "value", Operator.RuleGroupName);
            builder.AddAttribute(41, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnRuleGroupNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-group tw-w-1/2");
            builder.AddMarkupContent(44, "<label>Severity</label>\r\n        ");
            builder.OpenElement(45, "select");
            builder.AddAttribute(46, "class", InputCssClass);
            // The current severity is given as the select's value and each option's value is the
            // same enum, so the stored severity shows as chosen.
            builder.AddAttribute(47, "value", Operator.Severity);
            builder.AddAttribute(48, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnSeverityChanged));
            // Blank first option with no content; choosing it is ignored by
            // HandleOnSeverityChanged.
            builder.OpenElement(49, "option");
            builder.CloseElement();
            foreach (var severity in System.Enum.GetValues<SeverityEnum>())
            {
                builder.OpenElement(50, "option");
                builder.AddAttribute(51, "value", severity);
                builder.AddContent(52, severity);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
