/*
 * Blazor editor for a duplicate-cases calculator. On initialization it creates a new calculator,
 * loads the columns that calculator accepts for the current case view and, when editing an
 * existing block, copies that block's column names and max rows. The render tree binds a column
 * multi-select and a max-rows input straight to the calculator. Validation runs the validator
 * rules on the calculator and reports pass or fail to the parent. Exceptions are passed to
 * RaiseException instead of being thrown.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Model.Super;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace valdetor.CalculatorViews.Advanced.DuplicateCases
{
	public class CalculatorDuplicateCasesEditor : ValdetorCalculatorEditorBase
	{
		#region Methods
		protected override void OnInitialized()
		{
			// Calculator and Validator must be set before SetDefaultValues runs, because it writes
			// into Calculator.
			Calculator = new Engine.FilterAndCalculator.Calculator.Advanced.CalculatorDuplicateCases();
			ValidColumns = new List<SuperColumn>();
			Validator = new CalculatorDuplicateCasesValidator();
			SetDefaultValues(EditorWrapper.CaseView);
		}

		public override Task AutoGenerateTitle()
		{
			return Task.CompletedTask;
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			try
			{
				SetValidColumnNames(caseView);

				if (EditorWrapper.SettingsViewState == valdetor.BlockViews.ESettingsViewState.Edit)
				{
					var block = EditorWrapper.ExistingBlock as CalculatorBlock;
					var calculator = block.Calculator as Engine.FilterAndCalculator.Calculator.Advanced.CalculatorDuplicateCases;
					// The array is assigned by reference, so the new calculator shares the
					// existing block's ColumnNames array.
					Calculator.ColumnNames = calculator.ColumnNames;
					Calculator.MaxRows = calculator.MaxRows;
				}
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		public override Dictionary<string, object> GetParameters(BaseBlock block)
		{
			try
			{
				if (block is CalculatorBlock calcBlock &&
					calcBlock.Calculator is Engine.FilterAndCalculator.Calculator.Advanced.CalculatorDuplicateCases duplicateCases)
				{
					return new Dictionary<string, object>()
					{
						{ "Column Names", $"{duplicateCases.ColumnNames?.Length ?? 0} selected" },
						{ "Max Rows", duplicateCases.MaxRows }
					};
				}
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
			// Reached when the block is not a calculator block holding this calculator type, or
			// when building the dictionary threw.
			return null;
		}

		protected override object GetCalculator()
		{
			return Calculator;
		}

		public override void ValidateInputSettings()
		{
			try
			{
				// A new list on each run keeps messages from earlier validations from piling up.
				ValidationErrorMessages = new List<string>();

				// Validate inputs
				var validationResult = Validator.Validate(Calculator);
				if (!validationResult.IsValid)
				{
					ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
				}
				// The parent gets true only when no error messages were collected.
				NotifyParent(!ValidationErrorMessages.Any());
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		private void SetValidColumnNames(SuperCaseView caseView)
		{
			ValidColumns = Engine.FilterAndCalculator.Calculator.Advanced.CalculatorDuplicateCases.GetValidSuperColumns(caseView).ToList();
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The dropdown is left out when there is no column list, but the max-rows input below
			// always renders.
			if (ValidColumns != null)
			{
				builder.OpenComponent<ValdetorDropdownAttributesMulti>(0);
				builder.AddAttribute(1, "LabelText", "Column Names");
				builder.AddAttribute(2, "Items", ValidColumns.ToList());
				builder.AddAttribute(3, "SelectedItemNames", Calculator.ColumnNames);
				builder.AddAttribute(4, "SelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, (string[] value) =>
				{
					// The callbacks write straight into Calculator and do not validate, so
					// ValidateInputSettings must be called to check the values.
					Calculator.ColumnNames = value;
				}));
				builder.CloseComponent();
			}

			// Sequence numbers continue from 5, so each attribute keeps a fixed, unique position
			// whether or not the dropdown block renders.
			builder.OpenComponent<ValdetorSimpleInputNumber<int>>(5);
			builder.AddAttribute(6, "LabelText", "Max Rows");
			builder.AddAttribute(7, "Value", Calculator.MaxRows);
			builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) =>
			{
				Calculator.MaxRows = value;
			}));
			builder.CloseComponent();
		}
		#endregion
		#region Properties
		private Engine.FilterAndCalculator.Calculator.Advanced.CalculatorDuplicateCases Calculator { get; set; }

		private List<SuperColumn> ValidColumns { get; set; }
		private CalculatorDuplicateCasesValidator Validator { get; set; }
		#endregion
	}
}
