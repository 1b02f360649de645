/*
 * Editor for the calculator that shows one case's data, with a single text input bound to its
 * CaseId. OnInitialized calls SetDefaultValues, which creates a new calculator and validator and,
 * in Edit state, copies the CaseId from the existing block's calculator. ValidateInputSettings
 * runs the FluentValidation rule and then calls NotifyParent, which either hands the wrapper a new
 * CalculatorBlock holding this calculator or passes it the error messages. Exceptions are logged
 * and shown through MessageService, except in NotifyParent, which only logs.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.ShowData;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.ShowData
{
    public class CalculatorShowCaseDataEditor : ValdetorEditorBase
    {
        [Microsoft.AspNetCore.Components.Inject]
        private ILogger<CalculatorShowCaseDataEditor> Log { get; set; }
        /// <summary>
        /// Working copy edited by the input; it is a new object even in Edit state, so the existing
        /// block's calculator only provides the CaseId.
        /// </summary>
        public CalculatorShowCaseData Calculator { get; set; }
        public CalculatorShowCaseDataValidator CalculatorValidator { get; set; }
        protected override void OnInitialized()
        {
            try
            {
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                // The log text names the component type and the current method.
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Returns null, not an empty dictionary, for any block.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            
            return null;
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            this.Calculator = new CalculatorShowCaseData();
            this.CalculatorValidator = new CalculatorShowCaseDataValidator();
            // In Edit state, a block that is not a CalculatorBlock holding a
            // CalculatorShowCaseData makes a cast give null, and the exception is caught in
            // OnInitialized.
            if(this.EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var calculatorBlock = this.EditorWrapper.ExistingBlock as CalculatorBlock;
                var calculator = calculatorBlock.Calculator as CalculatorShowCaseData;
                this.Calculator.CaseId = calculator.CaseId;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // NotEmpty fails for a null, empty or whitespace-only CaseId, so "  " is rejected.
                ValidationResult result = CalculatorValidator.Validate(Calculator);

                if (result.IsValid == false)
                {
                    // Error messages are stored before NotifyParent runs, because the failure
                    // branch passes this list to the wrapper.
                    this.ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                    this.NotifyParent(result.IsValid);
                }
                else
                {
                    this.NotifyParent(result.IsValid);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                this.MessageService.ShowError(ex);
            }
        }
        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    // The block receives this same calculator instance, so later edits in the
                    // input also change it.
                    CalculatorBlock calculatorBlock = new CalculatorBlock()
                    {
                        Calculator = this.Calculator
                    };

                    this.EditorWrapper.SetValidBlock(calculatorBlock);
                }
                else
                {
                    this.EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        /// <summary>
        /// The input is bound with onchange, so CaseId is updated when the browser commits the
        /// change, not on each keystroke.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label for=\"blockTitle\">Case Id</label>");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(5, "id", "caseId");
            builder.AddAttribute(6, "placeholder", "Case Id");
            builder.AddAttribute(7, "value", BindConverter.FormatValue(this.Calculator.CaseId));
            // The binder converts the event value to a string and writes it to CaseId; the third
            // argument is the current value.
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, value => this.Calculator.CaseId = value, this.Calculator.CaseId));
            // Marks value as set by the browser, so Blazor tracks that attribute for the bound
            // input.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
    public class CalculatorShowCaseDataValidator : AbstractValidator<CalculatorShowCaseData>
    {
        public CalculatorShowCaseDataValidator()
        {
            // The only rule: a case id must be given.
            RuleFor(c => c.CaseId).NotEmpty();
        }
    }
}
