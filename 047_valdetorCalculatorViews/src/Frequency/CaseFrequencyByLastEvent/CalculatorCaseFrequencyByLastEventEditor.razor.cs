/*
 * Edits the settings of a case-frequency-by-last-event calculator, where the only setting is the
 * event column. OnInitialized calls SetDefaultValues, which creates a new calculator and validator
 * and loads the valid event columns from the case view in sorted order. It then fills in the
 * column: the log's activity column when adding, or the existing block's column when editing. The
 * select in BuildRenderTree writes each choice back to Calculator.EventColumnName.
 * ValidateInputSettings checks that same calculator and tells the parent the result, and
 * GetCalculator returns that instance. Title generation and parameter lookup do nothing here.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Super.Components;
using valdetor.Super.Components.Select;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByLastEvent
{
    public class CalculatorCaseFrequencyByLastEventEditor : ValdetorCalculatorEditorBase
    {
        public string EventColumnName { get; set; }
        [Inject]
        private ILogger<CalculatorCaseFrequencyByLastEventEditor> Log { get; set; }
        public CalculatorCaseFrequencyByLastEvent Calculator { get; set; }

        public CalculatorCaseFrequencyByLastEventValidator CalculatorValidator { get; set; }
        /// <summary>
        /// The code allows this to be null, and rendering then shows no options.
        /// </summary>
        public string[] EventColumns { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // Any failure while setting defaults is logged with the type and method name and
                // also shown to the user through MessageService.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            return null;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Calculator = new CalculatorCaseFrequencyByLastEvent();
            CalculatorValidator = new CalculatorCaseFrequencyByLastEventValidator();
            EventColumns = CalculatorCaseFrequencyByLastEvent.GetValidEventColumns(caseView);
            // Sorts in place so the options appear in order; for example {"Resource","Activity"}
            // becomes {"Activity","Resource"}.
            if (EventColumns != null)
                Array.Sort(EventColumns);

            // For any other view state, the column name stays whatever the new calculator starts
            // with.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    Calculator.EventColumnName = caseView.CaseTable.Log.EventTable.ActivityColumnName;
                    break;
                case ESettingsViewState.Edit:
                    // Only the column name is copied from the block's calculator, and the editor
                    // keeps working on its own new instance.
                    var existingCalculator = ((CalculatorBlock)EditorWrapper.ExistingBlock).Calculator as CalculatorCaseFrequencyByLastEvent;
                    Calculator.EventColumnName = existingCalculator.EventColumnName;
                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try {
               
                // Validates the same Calculator instance that the select updates, so the result
                // reflects the user's latest choice.
                var result = CalculatorValidator.Validate(this.Calculator);
                if (!result.IsValid)
                {
                    // Gathers the message of each failure for display before telling the parent
                    // that validation failed.
                    this.ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                    this.NotifyParent(result.IsValid);
                }
                else
                {
                    // A valid result is reported to the parent as true.
                    this.NotifyParent(result.IsValid);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Returns the instance this editor has changed, not the block's original calculator.
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Receives changes from the select; errors here go to RaiseException instead of the logger
        /// used elsewhere in this editor.
        /// </summary>
        private void HandleOnEventColumnNameChanged(string args)
        {
            try
            {
                Calculator.EventColumnName = args;
            }
            catch(Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", " tw-flex tw-flex-col tw-space-y-2");
            builder.AddMarkupContent(2, "<span>Activity Attribute</span>");
            builder.OpenComponent<SuperSelect<string>>(3);
            // Value together with ValueChanged gives two-way binding to the calculator's column
            // name.
            builder.AddComponentParameter(4, "Value", Calculator.EventColumnName);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnEventColumnNameChanged));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(childBuilder =>
            {
                // A null column list is treated as empty, so the select renders with no options.
                foreach (var column in EventColumns ?? Array.Empty<string>())
                {
                    childBuilder.OpenElement(7, "option");
                    childBuilder.AddAttribute(8, "value", column);
                    childBuilder.AddContent(9, column);
                    childBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
