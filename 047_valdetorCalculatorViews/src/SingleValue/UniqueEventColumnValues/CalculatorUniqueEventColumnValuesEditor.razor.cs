/*
 * Edits the settings of a unique-event-column-values calculator. A text dropdown lists the event
 * column names the calculator accepts, and the selection is written straight into a fresh
 * calculator object that GetCalculator hands out. Initialization builds the calculator and
 * validator, loads the names and, when editing an existing block, copies its column name.
 * ValidateInputSettings rebuilds the error list on every call and tells the parent whether that
 * list is empty.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using System;
using System.Collections.Generic;
using valdetor.Engine.Model.Super;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.SingleValue.UniqueEventColumnValues
{
    public class CalculatorUniqueEventColumnValuesEditor : ValdetorCalculatorEditorBase
	{
		[Inject]
		private ILogger<CalculatorUniqueEventColumnValuesEditor> Log { get; set; }

		public CalculatorUniqueEventColumnValues Calculator { get; set; }

		public CalculatorUniqueEventColumnValuesValidator Validator { get; set; }

		private List<string> EventColumns { get; set; }

        protected override void OnInitialized()
        {
            try
			{
				SetDefaultValues(EditorWrapper.CaseView);
			}
			catch(Exception ex)
			{
				RaiseException(ex);
			}
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike the case-column editor, a block without this calculator type gives an empty
        /// dictionary rather than null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
		{
			var calculatorBlock = block as CalculatorBlock;
			var calculator = calculatorBlock?.Calculator as CalculatorUniqueEventColumnValues;

			if (calculator != null)
			{
				return new Dictionary<string, object> { { "Column Name", calculator.EventColumnName } };
			}

			return new Dictionary<string, object>();
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			Calculator = new CalculatorUniqueEventColumnValues();

			Validator = new CalculatorUniqueEventColumnValuesValidator();

			// A null result from GetValidEventColumns leaves EventColumns null, and the render
			// tree then shows no dropdown at all.
			EventColumns = CalculatorUniqueEventColumnValues.GetValidEventColumns(EditorWrapper.CaseView)?.ToList();

			if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
			{
				var calculatorBlock = EditorWrapper.ExistingBlock as CalculatorBlock;

				var calculator = calculatorBlock.Calculator as CalculatorUniqueEventColumnValues;

				// The existing block must hold this calculator type, or the member access throws
				// and OnInitialized reports it.
				Calculator.EventColumnName = calculator.EventColumnName;
			}
		}

		public override void ValidateInputSettings()
		{
			try
			{
				// Starting from a new list keeps messages from an earlier failed check out of a
				// later passing one, so validity can be judged from the list alone.
				ValidationErrorMessages = new List<string>();

				ValidationResult result = Validator.Validate(Calculator);

				if (!result.IsValid)
				{
					ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
				}

				NotifyParent(!ValidationErrorMessages.Any());
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}


		protected override object GetCalculator()
		{
			return Calculator;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (EventColumns != null)
			{
				builder.OpenComponent<ValdetorDropdownTextSingle>(0);
				builder.AddComponentParameter(1, "LabelText", "Activity Attribute");
				builder.AddComponentParameter(2, "Items", EventColumns);
				builder.AddComponentParameter(3, "SelectedItem", Calculator.EventColumnName);
				// The callback only sets the name; the dropdown's selection is read back from
				// Calculator.EventColumnName on the next render.
				builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Calculator.EventColumnName = value));
				builder.CloseComponent();
			}
		}

	}
}
