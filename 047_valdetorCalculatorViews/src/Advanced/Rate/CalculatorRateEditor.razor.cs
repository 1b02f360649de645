/*
 * Edits the settings of a rate calculator: an aggregate function, an optional value column and a
 * filter list. SetDefaultValues builds a new CalculatorRate, and in edit mode it copies the
 * existing block's settings into it. The dropdown callbacks in BuildRenderTree write straight into
 * that object, and filter changes pass through SaveCalculator, which stores both the list and its
 * serialized text. ValidateInputSettings checks the object with a FluentValidation validator and
 * reports the result to the parent. GetParameters summarizes a saved block's calculator as
 * label/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Studio.Types;

namespace valdetor.CalculatorViews.Advanced.Rate;

public class CalculatorRateEditor : ValdetorCalculatorEditorBase
{
	private CalculatorRate Calculator { get; set; }

	private CalculatorRateValidator Validator { get; set; }

	public List<EnumAggregateFunction> ValidAggregateFunctions { get; private set; }

	public List<SuperColumn> ValidValueColumnNames { get; private set; }

	private bool ShowValueColumns { get; set; }

	public SuperFilterList FilterList { get; private set; }

	protected override void OnInitialized()
	{
		try
		{
			SetDefaultValues(base.EditorWrapper.CaseView);
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	public override Task AutoGenerateTitle()
	{
		return Task.CompletedTask;
	}

	protected override void SetDefaultValues(SuperCaseView caseView)
	{
		try
		{
			FilterList = new SuperFilterList();
			Calculator = new CalculatorRate();
			Validator = new CalculatorRateValidator();
			// These lists are computed once per initialization. The value-column list depends on
			// the case view passed in.
			ValidAggregateFunctions = CalculatorRate.GetValidEnumSummaryFunctions().ToList();
			ValidValueColumnNames = CalculatorRate.GetValidValueColumns(caseView).ToList();
			if (base.EditorWrapper.SettingsViewState != ESettingsViewState.Edit)
			{
				// In create mode, ShowValueColumns keeps its default false, so the value dropdown
				// stays hidden until a function is picked.
				return;
			}
			CalculatorRate calculatorRate = (base.EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorRate;
			Calculator.Function = calculatorRate.Function;
			// This call clears ValueColumnName, so it must run before the saved column is copied
			// on the next line. Reversing the order would erase the stored column.
			HandleOnAggregateFunctionChanged(calculatorRate.Function);
			Calculator.ValueColumnName = calculatorRate.ValueColumnName;
			if (calculatorRate.FilterList != null)
			{
				Calculator.FilterList = calculatorRate.FilterList;
				// The editor's own FilterList is rebuilt from the serialized text, not given the
				// saved object. An empty or whitespace serialization leaves it as a fresh, empty
				// list.
				string text = calculatorRate.FilterList.SaveSettingsToString();
				if (!string.IsNullOrWhiteSpace(text))
				{
					Calculator.FilterListSettings = text;
					FilterList.LoadSettingsFromText(text);
				}
			}
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	public override void ValidateInputSettings()
	{
		try
		{
			ValidationErrorMessages = new List<string>();
			FluentValidation.Results.ValidationResult validationResult = Validator.Validate(Calculator);
			if (!validationResult.IsValid)
			{
				ValidationErrorMessages.AddRange(validationResult.Errors.Select((FluentValidation.Results.ValidationFailure failure) => failure.ErrorMessage));
			}
			// The parent receives true only when the validator produced no error messages.
			NotifyParent(!ValidationErrorMessages.Any());
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	protected override object GetCalculator()
	{
		return Calculator;
	}

	public override Dictionary<string, object> GetParameters(BaseBlock block)
	{
		try
		{
			if ((block as CalculatorBlock)?.Calculator is CalculatorRate calculatorRate)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				if (!string.IsNullOrEmpty(calculatorRate?.ValueColumnName))
				{
					// The column's display name is looked up through the block's output log. If
					// any link in that chain is null, the value becomes an empty string.
					dictionary.Add("Value Attribute", block?.OutputCaseView?.Log?.GetColumn(calculatorRate.ValueColumnName)?.DisplayName ?? "");
				}
				dictionary.Add("Function", Enum.GetName(calculatorRate.Function) ?? "");
				if (calculatorRate?.FilterList != null)
				{
					// This reports only the number of filters, not their contents.
					dictionary.Add("Filters", calculatorRate.FilterList.List.Count);
				}
				return dictionary;
			}
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
		// This is reached when the block is not a CalculatorBlock holding a CalculatorRate, or
		// when an exception was raised.
		return new Dictionary<string, object>();
	}

	private void HandleOnAggregateFunctionChanged(EnumAggregateFunction args)
	{
		// Choosing Count hides the value-column dropdown, and any other function shows it. Every
		// change clears the selected column, even when it would still be valid.
		ShowValueColumns = args != EnumAggregateFunction.Count;
		Calculator.ValueColumnName = string.Empty;
	}

	private async Task HandleOnFilterListChanged(SuperFilterList filterList)
	{
		try
		{
			FilterList = filterList;
			SaveCalculator();
			await AutoGenerateTitle();
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	/// <summary>
	/// This keeps Calculator.FilterList and FilterListSettings in step. When the list is null or
	/// serializes to blank text, it ends up as a new empty list and the settings text is blank or
	/// null.
	/// </summary>
	private void SaveCalculator()
	{
		if (Calculator == null)
		{
			return;
		}
		if (FilterList != null)
		{
			Calculator.FilterList = FilterList;
		}
		else
		{
			Calculator.FilterList = new SuperFilterList();
		}
		Calculator.FilterListSettings = FilterList?.SaveSettingsToString();
		if (string.IsNullOrWhiteSpace(Calculator.FilterListSettings))
		{
			Calculator.FilterList = new SuperFilterList();
		}
		else
		{
			Calculator.FilterList.LoadSettingsFromText(FilterList.SaveSettingsToString());
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (Calculator == null)
		{
			return;
		}
		if (ValidAggregateFunctions != null)
		{
			builder.OpenComponent<ValdetorDropdownEnumSingle<EnumAggregateFunction>>(0);
			builder.AddComponentParameter(1, "LabelText", "Aggregate Function");
			builder.AddComponentParameter(2, "Items", ValidAggregateFunctions);
			// Both callbacks fire for a function change. This one toggles and clears the value
			// column, and the next one stores the chosen function on the calculator.
			builder.AddComponentParameter(3, "OnSelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, new Action<EnumAggregateFunction>(HandleOnAggregateFunctionChanged)));
			builder.AddComponentParameter(4, "SelectedItem", Calculator.Function);
			builder.AddComponentParameter(5, "SelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, new Action<EnumAggregateFunction>(delegate(EnumAggregateFunction value)
			{
				Calculator.Function = value;
			})));
			builder.CloseComponent();
		}
		// The value dropdown is drawn only when the chosen function needs a column and the valid
		// column list was built.
		if (ShowValueColumns && ValidValueColumnNames != null)
		{
			builder.OpenComponent<ValdetorDropdownAttributesSingle>(6);
			builder.AddComponentParameter(7, "LabelText", "Value Attribute");
			builder.AddComponentParameter(8, "Items", ValidValueColumnNames);
			builder.AddComponentParameter(9, "SelectedItemName", Calculator.ValueColumnName);
			builder.AddComponentParameter(10, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, new Action<string>(delegate(string value)
			{
				Calculator.ValueColumnName = value;
			})));
			builder.CloseComponent();
		}
		builder.OpenComponent<SuperFilter>(11);
		builder.AddComponentParameter(12, "Filters", FilterList);
		builder.AddComponentParameter(13, "CaseView", base.EditorWrapper.CaseView);
		// Filter edits go through HandleOnFilterListChanged, which saves them into the calculator
		// right away.
		builder.AddComponentParameter(14, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, new Func<SuperFilterList, Task>(HandleOnFilterListChanged)));
		builder.CloseComponent();
	}
}
