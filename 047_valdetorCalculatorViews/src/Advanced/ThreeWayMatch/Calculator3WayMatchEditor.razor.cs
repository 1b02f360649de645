/*
 * Edits the settings of a three-way-match calculator block. On initialization it creates a new
 * calculator and validator, fills the activity, quantity-column and value-column choice lists from
 * the case view, and in edit mode copies the existing block's six settings into the new
 * calculator. ValidateInputSettings runs the validator rules against that instance and tells the
 * parent whether it passed. GetCalculator returns the same edited instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.Advanced.ThreeWayMatch
{
	public partial class Calculator3WayMatchEditor : ValdetorCalculatorEditorBase
	{
		[Inject]
		private ILogger<Calculator3WayMatchEditor> Log { get; set; }

		public Calculator3WayMatch Calculator { get; set; }
		public Calculator3WayMatchValidator Validator { get; set; }

		public List<string> ActivityNames { get; set; }
		public List<string> QuantityColumnNames { get; set; }
		public List<string> ValueColumnNames { get; set; }

		protected override void OnInitialized()
		{
			try
			{
				// SetDefaultValues catches its own exceptions, so this handler only sees failures
				// that happen before the call, such as reading CaseView.
				this.SetDefaultValues(EditorWrapper.CaseView);
			}
			catch (Exception ex)
			{
				this.MessageService?.ShowError(ex);
			}
		}

		public override Dictionary<string, object> GetParameters(BaseBlock block)
		{
			// Only a calculator block that holds a three-way-match calculator yields labelled
			// settings; any other block gets an empty dictionary.
			if (block is CalculatorBlock calculatorBlock &&
				calculatorBlock.Calculator is Calculator3WayMatch calculator)
			{
				return new Dictionary<string, object>
				{
					{ "Activity 1", calculator.Activity1Name },
					{ "Activity 2", calculator.Activity2Name },
					{ "Activity 3", calculator.Activity3Name },
					{ "Quantity Name", calculator.QuantityColumnName },
					{ "Value Name", calculator.ValueColumnName },
					{ "Value Threshold", calculator.ValueThreshold }
				};
			}
			return new Dictionary<string, object>();
		}

		public override Task AutoGenerateTitle()
		{
			return Task.CompletedTask;
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			try
			{
				this.Calculator = new Calculator3WayMatch();
				this.Validator = new Calculator3WayMatchValidator();

				// Load activity names
				var activityValues = Calculator3WayMatch.GetValidActivityValues(caseView);
				// Only the first column of each row is kept, and null cells become empty strings;
				// a null table leaves ActivityNames null.
				this.ActivityNames = activityValues?.AsEnumerable().Select(r => r.Field<string>(0) ?? "").ToList();

				// Load quantity column names
				this.QuantityColumnNames = Calculator3WayMatch.GetValidQuantityColumnNames(caseView).ToList();

				// Load value column names
				this.ValueColumnNames = Calculator3WayMatch.GetValidValueColumnNames(caseView).ToList();

				// In edit mode the settings go into the new instance, so changes do not touch the
				// existing block's calculator. If the existing block is not a calculator block
				// with this calculator type, the `as` casts yield null, and the resulting
				// exception is logged and shown below.
				if (this.EditorWrapper.SettingsViewState == valdetor.BlockViews.ESettingsViewState.Edit)
				{
					var existingCalculator = (this.EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as Calculator3WayMatch;
					this.Calculator.Activity1Name = existingCalculator.Activity1Name;
					this.Calculator.Activity2Name = existingCalculator.Activity2Name;
					this.Calculator.Activity3Name = existingCalculator.Activity3Name;
					this.Calculator.QuantityColumnName = existingCalculator.QuantityColumnName;
					this.Calculator.ValueColumnName = existingCalculator.ValueColumnName;
					this.Calculator.ValueThreshold = existingCalculator.ValueThreshold;
				}
			}
			catch (Exception ex)
			{
				Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				this.MessageService.ShowError(ex);
			}
		}

		public override void ValidateInputSettings()
		{
			try
			{
				// A new list on each run drops messages left over from the previous validation.
				this.ValidationErrorMessages = new List<string>();
				var validationResult = this.Validator.Validate(this.Calculator);
				if (!validationResult.IsValid)
				{
					this.ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
				}

				// The parent is told true only when no failure messages were collected.
				this.NotifyParent(!this.ValidationErrorMessages.Any());
			}
			catch (Exception ex)
			{
				Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				this.MessageService.ShowError(ex);
			}
		}

		protected override object GetCalculator()
		{
			return this.Calculator;
		}
	}

	public class Calculator3WayMatchValidator : AbstractValidator<Calculator3WayMatch>
	{
		public Calculator3WayMatchValidator()
		{
			this.RuleFor(c => c.QuantityColumnName).NotEmpty();
			this.RuleFor(c => c.ValueColumnName).NotEmpty();
			// The bounds are inclusive, so 1.0 passes and 1.01 fails.
			this.RuleFor(c => c.ValueThreshold).InclusiveBetween(0.0, 1.0);
			// Stop cascade means an empty name reports only the NotEmpty failure. If Activity1 and
			// Activity2 are both "A", the rules on this line and the next each fail, which gives
			// two messages.
			this.RuleFor(c => c.Activity1Name).Cascade(CascadeMode.Stop).NotEmpty().NotEqual(c => c.Activity2Name).NotEqual(c => c.Activity3Name);
			this.RuleFor(c => c.Activity2Name).Cascade(CascadeMode.Stop).NotEmpty().NotEqual(c => c.Activity1Name).NotEqual(c => c.Activity3Name);
			this.RuleFor(c => c.Activity3Name).Cascade(CascadeMode.Stop).NotEmpty().NotEqual(c => c.Activity1Name).NotEqual(c => c.Activity2Name);
		}
	}
}
