/*
 * Lets the user pick the two attribute columns that a process performance matrix calculator needs,
 * then checks the picks. OnInitialized creates a fresh calculator and validator, then
 * SetDefaultValues loads the allowed columns from the case view. In edit mode it also copies the
 * saved block's two attribute names into the new calculator. BuildRenderTree shows one dropdown
 * per attribute, each bound to the calculator. ValidateInputSettings tells the parent whether both
 * attributes are set, and GetParameters summarises a saved block's two attributes for display.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using FluentValidation;

namespace valdetor.CalculatorViews.Process.ProcessPerformance
{
    public class CalculatorProcessPerformanceMatrixEditor : ValdetorCalculatorEditorBase
    {
        CalculatorProcessPerformanceMatrix Calculator { get; set; }

        List<SuperColumn> ValidConformanceColumns { get; set; }

        List<SuperColumn> ValidPerformanceColumns { get; set; }

        CalculatorProcessPerformanceMatrixValidator Validator { get; set; }

        /// <summary>
        /// Calculator and Validator must exist before SetDefaultValues runs, because it writes into
        /// Calculator; an exception is passed to RaiseException instead of propagating.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Calculator = new CalculatorProcessPerformanceMatrix();
                Validator = new CalculatorProcessPerformanceMatrixValidator();
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception exc)
            {
                RaiseException(exc, "D:\\Agents\\N_Net8_1\\_work\\2\\s\\Components\\valdetor.CalculatorViews\\Process\\ProcessPerformance\\CalculatorProcessPerformanceMatrixEditor.razor.cs", "OnInitialized");
            }
        }

        /// <summary>
        /// No title is generated for this calculator; the method just returns an already completed
        /// task.
        /// </summary>
        public override System.Threading.Tasks.Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a CalculatorBlock holding this calculator type yields entries; any other block gets
        /// an empty dictionary, never null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorProcessPerformanceMatrix config)
            {
                return new Dictionary<string, object>
                {
                    { "Conformance Issue Attribute", GetAttributeDisplayName(config.ConformanceIssueAttribute, block) },
                    { "Performance Attribute", GetAttributeDisplayName(config.PerformanceAttributeName, block) }
                };
            }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Hands back the same instance the dropdowns edit, so it carries the user's current
        /// selections.
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            SetValidConformanceColumns(caseView);
            SetValidPerformanceColumns(caseView);

            // In edit mode the saved block's two attribute names are copied so the dropdowns open
            // on the existing choices; nothing else from the saved calculator is carried over.
            if(EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var block = EditorWrapper.ExistingBlock as CalculatorBlock;
                var currentCalculator = block.Calculator as CalculatorProcessPerformanceMatrix;

                Calculator.PerformanceAttributeName = currentCalculator.PerformanceAttributeName;
                Calculator.ConformanceIssueAttribute = currentCalculator.ConformanceIssueAttribute;
            }
        }

        void SetValidConformanceColumns(SuperCaseView caseView)
        {
            ValidConformanceColumns = CalculatorProcessPerformanceMatrix.GetValidConformanceSupesColumns(caseView).ToList();
        }

        void SetValidPerformanceColumns(SuperCaseView caseView)
        {
            ValidPerformanceColumns = CalculatorProcessPerformanceMatrix.GetValidPerformanceSuperColumns(caseView).ToList();
        }

        /// <summary>
        /// Old messages are cleared first so only current errors remain, and the parent is told
        /// true only when that list is empty.
        /// </summary>
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages.Clear();

            var validationResult = Validator.Validate(Calculator);
            if (!validationResult.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(e => e.ErrorMessage));
            }

            NotifyParent(!ValidationErrorMessages.Any());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until OnInitialized has created Calculator.
            if (Calculator == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-2 tw-gap-4");

            // Each dropdown is emitted only once its column list has been loaded; the sequence
            // numbers stay fixed per position so Blazor's diffing can match frames between
            // renders.
            if (ValidConformanceColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(2);
                builder.AddComponentParameter(3, "LabelText", "Conformance Issue Attribute");
                builder.AddComponentParameter(4, "Items", ValidConformanceColumns);
                builder.AddComponentParameter(5, "SelectedItemName", Calculator.ConformanceIssueAttribute);
                // The callback writes the chosen name straight into Calculator, so validation and
                // GetCalculator see it without further state.
                builder.AddComponentParameter(6, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.ConformanceIssueAttribute = value));
                builder.CloseComponent();
            }

            if (ValidPerformanceColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(7);
                builder.AddComponentParameter(8, "LabelText", "Performance Attribute");
                builder.AddComponentParameter(9, "Items", ValidPerformanceColumns);
                builder.AddComponentParameter(10, "SelectedItemName", Calculator.PerformanceAttributeName);
                builder.AddComponentParameter(11, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.PerformanceAttributeName = value));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
