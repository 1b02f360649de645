/*
 * Lets a user choose the event attribute for a first-event case-frequency calculator.
 * SetDefaultValues builds a fresh calculator and validator and loads and sorts the valid event
 * columns. It then seeds the column from the log's activity column when adding, or from the
 * existing block when editing. The select renders those columns and writes the choice into the
 * calculator through HandleOnEventColumnNameChanged. Errors during setup and validation are logged
 * and shown through MessageService, while errors in the change handler go to RaiseException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Shared;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByFirstEvent
{
    public class CalculatorCaseFrequencyByFirstEventEditor : ValdetorCalculatorEditorBase
    {
        public string EventColumnName { get; set; }

        [Inject]
        private ILogger<CalculatorCaseFrequencyByFirstEventEditor> Log { get; set; }

        public CalculatorCaseFrequencyByFirstEvent Calculator { get; set; }

        public CalculatorCaseFrequencyByFirstEventValidator CalculatorValidator { get; set; }

        public string[] EventColumns { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // SetDefaultValues has no try of its own here, so any failure in it lands in this
                // catch.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                // The log text joins the type name and the current method, for example
                // "CalculatorCaseFrequencyByFirstEventEditor::Void OnInitialized()".
                Log.LogError(e, $"{GetType().Name}::{MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // This returns null rather than an empty dictionary, so callers get no parameter
            // summary for this calculator.
            return null;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Calculator = new CalculatorCaseFrequencyByFirstEvent();
            CalculatorValidator = new CalculatorCaseFrequencyByFirstEventValidator();

            // EventColumns can be null here, so the sort and the options loop in
            // BuildRenderTree are both guarded.
            EventColumns = CalculatorCaseFrequencyByFirstEvent.GetValidEventColumns(caseView);
            if (EventColumns != null)
            {
                // The array is sorted in place with the default culture-aware string comparison,
                // so the options appear alphabetically.
                Array.Sort(EventColumns);
            }

            // Any other state leaves EventColumnName unset, and the NotEmpty rule then fails at
            // validation.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    // A null anywhere in this chain throws, and OnInitialized's catch logs and
                    // shows the error.
                    Calculator.EventColumnName = caseView.CaseTable.Log.EventTable.ActivityColumnName;
                    break;
                case ESettingsViewState.Edit:
                    // A block holding another calculator type makes currentCalculator null, so the
                    // next line throws into the same catch.
                    var calculatorBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
                    var currentCalculator = calculatorBlock.Calculator as CalculatorCaseFrequencyByFirstEvent;
                    Calculator.EventColumnName = currentCalculator.EventColumnName;
                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                var validationResult = CalculatorValidator.Validate(Calculator);
                if (!validationResult.IsValid)
                {
                    // On failure the message list is replaced; on success it is left unchanged.
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                    NotifyParent(validationResult.IsValid);
                }
                else
                {
                    NotifyParent(validationResult.IsValid);
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        private void HandleOnEventColumnNameChanged(string args)
        {
            try
            {
                Calculator.EventColumnName = args;
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", " tw-flex tw-flex-col tw-space-y-2");
            builder.AddMarkupContent(2, "<span>Activity Attribute</span>");

            builder.OpenComponent<SuperSelect<string>>(3);
            builder.AddComponentParameter(4, "Value", Calculator.EventColumnName);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnEventColumnNameChanged));
            // The options are built as child content of the select, one option per column, with
            // the column name used as both value and text.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // Null EventColumns yields an empty select rather than an exception.
                foreach (var eventColumn in EventColumns ?? Array.Empty<string>())
                {
                    optionsBuilder.OpenElement(7, "option");
                    optionsBuilder.AddAttribute(8, "value", eventColumn);
                    optionsBuilder.AddContent(9, eventColumn);
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
