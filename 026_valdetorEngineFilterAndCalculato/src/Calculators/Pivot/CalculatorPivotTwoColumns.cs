using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Pivot;

/// <summary>
/// Calculates a pivot table with a pre-parameterized pivot table result. Since this is pre-parameterized it is easier to convert
/// the pivot into valdetor English. You can suggest aggregations and validations on the attributes. If you use it as an operator you need
/// to create the pivot table using the code behind and it's associated constructor. Or you can create a default using the parameterless constructor.
/// </summary>
public class CalculatorPivotTwoColumns : CalculatorBase, ICalculator<CalculatorPivotOutput>
{
    private const string Blank = "(Blank)";

    /// <summary>
    /// Column name for the first pivot column/category. A pivot table computes an aggregation
    /// (count, average, max, etc.) for each value, or combination of values, in the selected columns.
    /// </summary>
    public string? ColumnName1 { get; set; }

    /// <summary>
    /// Column name for the second (nested) pivot column/category. Optional - when null or empty
    /// the result contains only a single category column (<see cref="ColumnName1"/>).
    /// </summary>
    public string? ColumnName2 { get; set; }

    /// <summary>
    /// The aggregation to calculate per cell (count, count of events, sum, average, max, min, median).
    /// </summary>
    public EnumAggregateFunction Function { get; set; }

    /// <summary>
    /// Column name of the value attribute used by sum/average/max/min/median aggregations.
    /// Not required for count / event count.
    /// </summary>
    public string? ValueColumnName { get; set; }

    /// <summary>
    /// The maximum number of distinct categories shown for the pivot columns. Default 20.
    /// </summary>
    public int MaxCategories { get; set; } = 20;

    /// <summary>
    /// Minimum share (0 to 1) of pivot results that must exist for a sub-category to be output.
    /// Any category nodes below this percentage will be placed in an Other node. Default 0.01 (1%).
    /// This improves visualisation of the pivot output.
    /// </summary>
    public double MinNodeSizeThreshold { get; set; } = 0.01;

    /// <summary>
    /// Indicates whether additional categories (beyond <see cref="MaxCategories"/>) should be
    /// placed in an Other category. Currently not used.
    /// </summary>
    public bool CalculateOther { get; set; }

    /// <summary>
    /// The sorting order applied to the pivot categories - counts, frequency, etc.
    /// </summary>
    public EnumOrdering CategoryOrdering { get; set; } = EnumOrdering.Descending;

    /// <summary>
    /// Duration unit used when the Value Attribute is a timespan, for example when computing a sum of duration.
    /// </summary>
    public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.Day;

    /// <summary>
    /// When false, rows where one of the category values is missing will not be added to the pivot output.
    /// </summary>
    public bool AllowNull { get; set; } = true;

    /// <summary>
    /// String representation of the filter list used to pre-filter the data before calculating the pivot.
    /// </summary>
    public string? FilterListSettings { get; set; }

    /// <summary>
    /// The filter list applied (in whole or in part) prior to calculating the pivot.
    /// </summary>
    [JsonIgnore]
    public SuperFilterList? FilterList { get; set; } = new SuperFilterList();

    /// <summary>
    /// Progress event invoked as the pivot calculation progresses.
    /// </summary>
    public event CalculateProgressChangedEventHandler? ProgressEvent;

    /// <summary>
    /// Constructor that pre-populates the pivot definition.
    /// </summary>
    /// <param name="columnName1">Name of first pivot column.</param>
    /// <param name="columnName2">Name of second pivot column (optional).</param>
    /// <param name="valueColumnName">Name of the value attribute used by the aggregation function.</param>
    /// <param name="function">The aggregation function to compute.</param>
    public CalculatorPivotTwoColumns(string? columnName1, string? columnName2, string? valueColumnName, EnumAggregateFunction function)
    {
        ColumnName1 = columnName1;
        ColumnName2 = columnName2;
        ValueColumnName = valueColumnName;
        Function = function;
    }

    /// <summary>
    /// Creates a pivot calculator with default settings.
    /// </summary>
    public CalculatorPivotTwoColumns()
    {
    }

    /// <summary>
    /// Validate if the case view is valid to perform the calculation over.
    /// </summary>
    /// <param name="caseView">The case view to validate.</param>
    /// <returns>CalculatorResult with OK status or the proper error message.</returns>
    public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
	{
		// The checks run in order and stop at the first problem. A missing column gives a warning,
		// while a wrong type or an empty name gives an error.
		var result = new CalculatorResult(BlockResultTypeEnum.Success);

		if (string.IsNullOrEmpty(ColumnName1))
		{
			result.AddErrorMessage("ColumnName1 is empty");
			return result;
		}

		// Count and CountEvents take their value column from the log itself, so only the other
		// aggregations need ValueColumnName.
		if (Function != EnumAggregateFunction.Count && Function != EnumAggregateFunction.CountEvents && string.IsNullOrEmpty(ValueColumnName))
		{
			return result.AddErrorMessage("ValueColumnName is empty");
		}

		// A column that is not in the log is reported as a warning rather than an error.
		if (!caseView.Log.HasColumn(ColumnName1))
		{
            return result.AddWarningMessage($"Column name 1: {ColumnName1} doesn't exist");
		}

		var column1 = caseView.Log.GetColumn(ColumnName1);

        if (column1 == null)
		{
			return result.AddErrorMessage($"Column name 1: {ColumnName1} doesn't exist");
		}

		switch (column1.DataType)
		{
			case TypeEnum.String:
			case TypeEnum.Int64:
			case TypeEnum.Boolean:
			case TypeEnum.DateTime:
                break;

            default:
                return result.AddErrorMessage($"CalculatorPivotTwoColumns - Not a valid column type: {column1.ColumnName}, Source: {column1.Source}");
        }

        if (!string.IsNullOrEmpty(ColumnName2))
        {
            if (!caseView.Log.HasColumn(ColumnName2))
            {
                return result.AddWarningMessage($"Column name 2: {ColumnName2} doesn't exist");
            }

            var column2 = caseView.Log.GetColumn(ColumnName2);

            if (column2 != null)
            {
                switch (column2.DataType)
                {
                    case TypeEnum.String:
                    case TypeEnum.Int64:
                    case TypeEnum.Boolean:
                    case TypeEnum.DateTime:
                        break;

                    default:
                        return result.AddErrorMessage($"CalculatorPivotTwoColumns - Not a valid column type: {column2.ColumnName}, Source: {column2.Source}");
                }
            }
        }

        if (!string.IsNullOrEmpty(ValueColumnName))
        {
            if (!caseView.Log.HasColumn(ValueColumnName))
            {
                return result.AddWarningMessage($"Column name: {ValueColumnName} doesn't exist");
            }

            var valueColumn = caseView.Log.GetColumn(ValueColumnName);
            // Once HasColumn has passed, a null column here points to an inconsistent log, so it
            // throws instead of returning a result.
            ArgumentNullException.ThrowIfNull(valueColumn, nameof(valueColumn));

            // No aggregation handles a DateTime value, so a date value column is refused here.
            switch (valueColumn.DataType)
            {
                case TypeEnum.Int64:
                case TypeEnum.Double:
                case TypeEnum.TimeSpan:
                    break;

                default:
                    return result.AddErrorMessage($"CalculatorPivotTwoColumns - Not a valid column type: {valueColumn.ColumnName}, Source: {valueColumn.Source}");
            }
        }

        // Progress is only reported as complete after every check has passed.
        ProgressEvent?.Invoke(100);

		return result;
	}

	/// <summary>
	/// Calculate the pivot table over one or two category columns with a value aggregation.
	/// The data is pre-filtered with <see cref="FilterList"/> when it holds any filters.
	/// </summary>
	/// <param name="caseView">The case view to calculate the pivot from.</param>
	/// <returns>Calculator result with the output pivot returned from the One Row pivot calculator.</returns>
	public CalculatorPivotOutput Calculate(SuperCaseView caseView)
	{
		var result = IsCaseViewValid(caseView);
		if (!result.IsOk)
		{
			return EmptyReturn(result);
		}

		ArgumentNullException.ThrowIfNull(ColumnName1, nameof(ColumnName1));

		var column1 = caseView.Log.GetColumn(ColumnName1);

		ArgumentNullException.ThrowIfNull(column1, nameof(column1));

		// The calculation runs on the filtered view, but column metadata is still read from the
		// unfiltered log.
		var filteredCaseView = caseView;

		if (FilterList != null)
		{
			if (FilterList.List.Count > 0)
			{
				// The filter list is only executed when it holds at least one filter.
				filteredCaseView = FilterList.Execute(caseView);
			}
		}

		valdetor.Engine.Model.Super.SuperColumn? valueColumn;
		// Count groups on the case-ID column and CountEvents on the activity column. The column
		// chosen here only decides the duration unit and how the group shares are computed.
		if (Function == EnumAggregateFunction.Count)
		{
			valueColumn = caseView.Log.GetColumn(caseView.Log.CaseTable.CaseIdColumnName);
		}
        else if (Function == EnumAggregateFunction.CountEvents)
        { 
            valueColumn = caseView.Log.GetColumn(caseView.Log.EventTable.ActivityColumnName);
        }
        else if (!string.IsNullOrEmpty(ValueColumnName))
		{
			valueColumn = caseView.Log.GetColumn(ValueColumnName);
		}
		else
		{
			return EmptyReturn(result.AddErrorMessage("The value column name must be set."));
		}

		ArgumentNullException.ThrowIfNull(valueColumn, nameof(valueColumn));

		var durationType = TimeSpanDurationTypeEnum.Standard;
		if (valueColumn.DataType == TypeEnum.TimeSpan)
		{
			// The configured unit applies only to TimeSpan values. Every other type keeps
			// Standard, and GetValue then passes those values through unchanged.
			durationType = TimespanAggregateDurationType;
		}

		if (string.IsNullOrEmpty(ColumnName2))
		{
			return CalculateOneColumn(filteredCaseView, durationType);
		}

		return CalculateTwoColumns(caseView, result, filteredCaseView, valueColumn, durationType);
    }

    private CalculatorPivotOutput CalculateTwoColumns(
		SuperCaseView caseView,
		CalculatorResult result,
		SuperCaseView filteredCaseView,
		valdetor.Engine.Model.Super.SuperColumn valueColumn,
		TimeSpanDurationTypeEnum durationType)
    {
		ArgumentNullException.ThrowIfNull(ColumnName2, nameof(ColumnName2));

		var column2 = caseView.Log.GetColumn(ColumnName2);
		ArgumentNullException.ThrowIfNull(column2, nameof(column2));

		ArgumentNullException.ThrowIfNull(ColumnName1, nameof(ColumnName1));

		// First level - col1 only.
		var calculator = new CalculatorPivotOneRow();
		calculator.CategoryColumnNames = new string[] { ColumnName1 };
		calculator.AggregationSettingsList = GetAggregationSettings();
		var oneColumnOutput =calculator.Calculate(filteredCaseView);

		// Second level - two-category pivot
		var pivotCalculator = new CalculatorPivotOneRow();
		pivotCalculator.CategoryColumnNames = new string[] { ColumnName1, ColumnName2 };
		pivotCalculator.AggregationSettingsList = GetAggregationSettings();
		var pivotOutput = pivotCalculator.Calculate(filteredCaseView);

		if (pivotOutput == null || pivotOutput.Result == null)
		{
			return EmptyReturn(result.AddErrorMessage("Unknown error"));
		}

		if (!pivotOutput.Result.IsOk)
		{
			return EmptyReturn(result.AddErrorMessage(pivotOutput.Result.GetFullMessage()));
		}

		// The first pass is passed in without a null check. Only the second pass's result is
		// checked above.
		var pivotArray = GetPivotArray(oneColumnOutput, pivotOutput, durationType);
		ArgumentNullException.ThrowIfNull(pivotArray, nameof(pivotArray));

		var dataTable = ConvertToDataTable(pivotArray);

		var valdetorOutput = new CalculatorPivotOutput()
		{
			NumberOfColumns = 2,
			OperatorName = "CalculatorPivotTwoColumns",
			Tables = [dataTable],
			PivotArray = pivotArray,
			Tree = ConvertToTree(pivotArray),
			DurationType = durationType
		};
		ArgumentNullException.ThrowIfNull(valueColumn, nameof(valueColumn));
		// Sub-layer shares are relative to their parent's own value, not to the grand total. The
		// two-column path never sets shares on the parent layers.
		CalculateGroupPercentage(valdetorOutput, valueColumn);

		return valdetorOutput;
	}

	/// <summary>
	/// Calculates a single-column pivot.
	/// </summary>
	private CalculatorPivotOutput CalculateOneColumn(SuperCaseView caseView, TimeSpanDurationTypeEnum durationType)
    {
		ArgumentNullException.ThrowIfNull(ColumnName1, nameof(ColumnName1));

		var calculator2 = new CalculatorPivotOneRow();
		calculator2.CategoryColumnNames = new string[] { ColumnName1 };

		calculator2.AggregationSettingsList = GetAggregationSettings();
		var oneColumnOutput =calculator2.Calculate(caseView);

		var pivotArray = GetPivotArray(caseView, oneColumnOutput, durationType);
		ArgumentNullException.ThrowIfNull(pivotArray, nameof(pivotArray));

		var dataTable = ConvertOneColumnToDataTable(pivotArray, caseView);

		var valdetorOutput = new CalculatorPivotOutput()
		{
			NumberOfColumns = 1,
			OperatorName = "CalculatorPivotTwoColumns",
			Tables = [dataTable],
			PivotArray = pivotArray,
			Tree = ConvertToTree(pivotArray),
			DurationType = durationType
		};

		return valdetorOutput;
	}

	private PivotLayer[] GetPivotArray(SuperCaseView caseView, PivotOneRowOutput oneColumnOutput, TimeSpanDurationTypeEnum durationType)
	{
		var pivotList = new List<PivotLayer>();

		double total = 0;

		foreach (DataRow row in oneColumnOutput.GetFirstTable().Rows)
		{
			var catValue = row[0];

			// A TimeSpan value is turned into a double in the chosen unit before it is added to
			// the total. With the Standard unit a TimeSpan comes back null and adds nothing.
			var value = GetValue(row[1], durationType);

			if (value != null)
			{
				// Null-category rows are counted in the total even when AllowNull drops them from
				// the list. The shares of the remaining layers can then add up to less than 1.
				total += Convert.ToDouble(value);
			}

			if (catValue == DBNull.Value)
			{
				if (AllowNull)
				{
					var pivotLayer = new PivotLayer()
					{
						Category = null,
						Value = value,
						SubLayers = null
					};

					pivotList.Add(pivotLayer);
				}
			}
			else
			{
				var pivotLayer = new PivotLayer()
				{
					Category = catValue,
					Value = value,
					SubLayers = null
				};

				pivotList.Add(pivotLayer);
			}
		}

		ArgumentNullException.ThrowIfNull(ColumnName1, nameof(ColumnName1));

		var categoryColumn = caseView.Log.GetColumn(ColumnName1);
		ArgumentNullException.ThrowIfNull(categoryColumn, nameof(categoryColumn));

        // Example: 100 cases in the view and categories with counts 50, 30 and 20 give shares of
        // 0.5, 0.3 and 0.2. If the case count and the summed counts differ, the case count wins.
        if ((Function == EnumAggregateFunction.Count) &&
            (categoryColumn.Source == SourceEnum.Case))
        {
			// When the category is a case column we don't do the outer limiting
			// Because of this we must use the RowCount as the total number which
			// represents the number of cases we are using in this calculation.
            total = caseView.Rows.Count;
        }

		foreach (var layer in pivotList)
		{
			if (layer.Value != null)
			{
				// A total of zero gives infinity or NaN rather than an exception, because this is
				// floating-point division.
				layer.GroupPercentage = (Convert.ToDouble(layer.Value) / total);
			}
		}

		return pivotList.ToArray();
	}

	private PivotLayer[] GetPivotArray(
		PivotOneRowOutput oneColumnOutput,
		PivotOneRowOutput pivotOutput,
		TimeSpanDurationTypeEnum durationType)
	{
		var pivotList = new List<PivotLayer>();

		foreach (DataRow row in oneColumnOutput.GetFirstTable().Rows)
		{
			var catValue = row[0];
			var value = GetValue(row[1], durationType);

			// A null first-level category is passed on as DBNull. GetSubLayers then pairs it only
			// with second-pass rows whose first column is also DBNull.
			if (catValue == DBNull.Value)
			{
				if (AllowNull)
				{
					var pivotLayer = new PivotLayer()
					{
						Category = null,
						Value = value,
						SubLayers = GetSubLayers(catValue, pivotOutput, durationType) 
					};

					pivotList.Add(pivotLayer);
				}
			}
			else
			{
				var pivotLayer = new PivotLayer()
				{
					Category = catValue,
					Value = value,
					SubLayers = GetSubLayers(catValue, pivotOutput, durationType)
				};

				pivotList.Add(pivotLayer);
			}
		}

		return pivotList.ToArray();
	}

	private object? GetValue(object rowValue, TimeSpanDurationTypeEnum durationType)
	{
		if (rowValue == null)
		{
			return null;
		}

		if (rowValue == DBNull.Value)
		{
			return null;
		}

		// TimeSpan values are converted to a number in the unit chosen in durationType. All other
		// values pass through unchanged.
		if (rowValue is TimeSpan)
		{
			var durationValue = (TimeSpan)rowValue;

			switch (durationType)
			{
				case TimeSpanDurationTypeEnum.Second:
					return durationValue.TotalSeconds;

				case TimeSpanDurationTypeEnum.Minute:
					return durationValue.TotalMinutes;

				case TimeSpanDurationTypeEnum.Hour:
					return durationValue.TotalHours;

				case TimeSpanDurationTypeEnum.Day:
					return durationValue.TotalDays;

				case TimeSpanDurationTypeEnum.Week:
					return (durationValue.TotalDays / 7);

				case TimeSpanDurationTypeEnum.Month:
					// A month is taken as an average of 30.44 days. For example, 61 days becomes
					// about 2.0 months and 365 days about 11.99 months.
					return (durationValue.TotalDays / 30.44);

				case TimeSpanDurationTypeEnum.Year:
					// A year is taken as a flat 365 days, so 730.5 days becomes about 2.001 years.
					return (durationValue.TotalDays / 365);

				case TimeSpanDurationTypeEnum.Standard:
				default:
					// Standard has no numeric unit, so a TimeSpan aggregate shows no value.
					// Calculate only passes Standard when the value column is not a TimeSpan.
					return null;
			}
		}

		return rowValue;
	}

	/// <summary>
	/// This scans every row of the two-column output once per parent. The cost grows with parents
	/// times pairs.
	/// </summary>
	private PivotLayer[] GetSubLayers(object category, PivotOneRowOutput pivotOutput, TimeSpanDurationTypeEnum durationType)
	{
		var subLayers = new List<PivotLayer>();

		foreach (DataRow row in pivotOutput.GetFirstTable().Rows)
		{
			var layerCategory = row[0];

			if (CompareObjectValue(layerCategory, category))
			{
				var subCategory = row[1];
				var value = GetValue(row[2], durationType);

				if (subCategory == DBNull.Value)
				{
					if (AllowNull)
					{
						var subLayer = new PivotLayer() {
							Category = null,
							Value = value };

						subLayers.Add(subLayer);
					}
				}
				else
				{
					var subLayer = new PivotLayer() {
						Category = subCategory,
						Value = value };

					subLayers.Add(subLayer);
				}
            }
		}

		return subLayers.ToArray();
	}

	/// <summary>
	/// DBNull only matches DBNull. Non-null values are compared by the category's runtime type, and
	/// only string, int, long, bool and DateTime can match. Any other type returns false, so those
	/// parents get an empty sub-layer array.
	/// </summary>
	private bool CompareObjectValue(object rowValue, object category)
	{
		if (rowValue == DBNull.Value)
		{
			if (category == DBNull.Value)
			{
				return true;
			}

			return false;
		}

		if (category == DBNull.Value)
		{
			if (rowValue == DBNull.Value)
			{
				return true;
			}

			return false;
		}

		// The cast of rowValue assumes both grouping passes produced the same runtime type for the
		// first column.
		if (category.GetType() == typeof(string))
		{
			return ((string)rowValue == (string)category);
		}

		if (category.GetType() == typeof(int))
		{
			return ((int)rowValue == (int)category);
		}

		if (category.GetType() == typeof(long))
		{
			return ((long)rowValue == (long)category);
		}

		if (category.GetType() == typeof(bool))
		{
			return ((bool)rowValue == (bool)category);
		}

		if (category.GetType() == typeof(DateTime))
		{
			return ((DateTime)rowValue == (DateTime)category);
		}

		return false;
	}

	/// <summary>
	/// The whole calculator uses exactly one aggregation. The AggregateColumnName chosen here is
	/// the column header in the one-row output, and the value is read back by position, not by
	/// name.
	/// </summary>
	private List<AggregationSettings> GetAggregationSettings()
	{
		var settingsList = new List<AggregationSettings>();

		var settings = new AggregationSettings();

        settings.AggregateFunction = Function;
        settings.ValueColumnName = ValueColumnName;

        switch (Function)
		{
			case EnumAggregateFunction.Count:
				settings.AggregateColumnName = "CaseCount";
                break;

			case EnumAggregateFunction.CountEvents:
                settings.AggregateColumnName = "EventCount";
                break;

			case EnumAggregateFunction.Sum:
				settings.AggregateColumnName = "Sum";
                break;

			case EnumAggregateFunction.Average:
				settings.AggregateColumnName = "Average";
                break;

			case EnumAggregateFunction.Max:
				settings.AggregateColumnName = "Max";
                break;

			case EnumAggregateFunction.Min:
				settings.AggregateColumnName = "Min";
                break;

			case EnumAggregateFunction.Median:
				settings.AggregateColumnName = "Median";
                break;

            // An enum value with no case here throws. Calculate reaches this only after
            // IsCaseViewValid has passed.
            default:
				throw new ArgumentException($"Unknown aggregate function: {Function}");
		}
		settingsList.Add(settings);

		return settingsList;
	}

	/// <summary>
	/// Calculates the percentage breakdown within all sub-layers, ensuring categories with fewer cases 
	/// get represented properly even if they have relatively low values.
	/// </summary>
	/// <param name="output">The output of the pivot calculator.</param>
	/// <param name="valueColumn">The value column used to decide how to compute the group percentage.</param>
	public void CalculateGroupPercentage(CalculatorPivotOutput output, valdetor.Engine.Model.Super.SuperColumn valueColumn)
	{
		ArgumentNullException.ThrowIfNull(output.PivotArray, nameof(output.PivotArray));
		foreach (var layerValue in output.PivotArray)
		{
			double total = Convert.ToDouble(layerValue.Value);

			if (layerValue.SubLayers != null)
			{
				if (total > 0)
				{
					// The switch is on the value column's type. For Count this is the case-ID
					// column and for CountEvents the activity column. A column type not listed
					// here, such as Boolean, leaves the shares unset.
					switch (valueColumn.DataType)
					{
						case TypeEnum.String:
						case TypeEnum.DateTime:
						case TypeEnum.Int64:
						case TypeEnum.Double:

							foreach (var subLayer in layerValue.SubLayers)
							{
								if (subLayer.Value != null)
								{
									subLayer.GroupPercentage = (Convert.ToDouble(subLayer.Value) / total);
								}
							}
							break;

						case TypeEnum.TimeSpan:

							foreach (var subLayer in layerValue.SubLayers)
							{
								if (subLayer.Value != null)
								{
									subLayer.GroupPercentage = (Convert.ToDouble(subLayer.Value) / total);
								}
							}
							break;
					}
				}	// end if total > 0
			}
		}	// end for each layer
	}

	/// <summary>
	/// Generates an empty pivot array for when there the input parameters are not correct and potentially throw an error..
	/// This is due to the pivot table needing to be created before the calculations are done so there is at least something in the tree array.
	/// </summary>
	/// <param name="result">The result which needs to be returned from the calculator and contains error status.</param>
	/// <returns>The empty calculator output for the pivot table.</returns>
	private CalculatorPivotOutput EmptyReturn(CalculatorResult result)
    {
        var pivotArray = Array.Empty<PivotLayer>();

        var dataTable = ConvertToDataTable(pivotArray);

        return new CalculatorPivotOutput()
        {
            OperatorName = this.GetType().Name,
            Result = result,
			NumberOfColumns = 2,
            Tables = [dataTable],
            PivotArray = pivotArray,
            Tree = ConvertToTree(pivotArray),
            DurationType = TimeSpanDurationTypeEnum.Standard
        };
    }

    /// <summary>
    /// The tree is built from every layer, and only then compacted. Nodes below
    /// MinNodeSizeThreshold and those beyond MaxCategories are handled by CreateCompactTree, not
    /// here.
    /// </summary>
    private TreeList ConvertToTree(PivotLayer[] pivotArray)
	{
		var tree = new TreeList();

		foreach (var pivotLayer in pivotArray)
		{
			var category = new TreeDataItem()
			{
				Name = $"{pivotLayer.Category}",
				Value = Convert.ToDouble(pivotLayer.Value)
			};

			if (pivotLayer.SubLayers != null)
			{
				var subCategories = new List<TreeDataItem>();
				foreach (var subLayer in pivotLayer.SubLayers)
				{
					var subCategory = new TreeDataItem()
					{
						Name = $"{subLayer.Category}",
						Value = Convert.ToDouble(subLayer.Value)
					};

					subCategories.Add(subCategory);
				}
				category.Children = subCategories.ToArray();

				category.Value = Convert.ToDouble(pivotLayer.Value);
			}
			tree.Add(category);
		}

		tree.ChangeNullOrEmptyToBlank();

		var compactTree = tree.CreateCompactTree(MinNodeSizeThreshold, MaxCategories);

		return compactTree;
	}


	/// <summary>
	/// The single-column table is sorted by value and cut to MaxCategories rows. The tree does its
	/// own limiting separately.
	/// </summary>
	private DataTable ConvertOneColumnToDataTable(PivotLayer[] pivotArray, SuperCaseView caseView)
	{
		var categoryColumn = caseView.Log.GetColumn(ColumnName1);
		ArgumentNullException.ThrowIfNull(categoryColumn, nameof(categoryColumn));

		var dataTable = new DataTable("Default");

		AddColumn(dataTable, "Category", typeof(string), categoryColumn.DisplayName);

		// Count and CountEvents produce whole numbers, so the value column is typed int. The other
		// aggregations use double.
		if ((Function == EnumAggregateFunction.Count) ||
            (Function == EnumAggregateFunction.CountEvents))
        { 
			dataTable.Columns.Add("Value", typeof(int));
		}
		else
		{
			dataTable.Columns.Add("Value", typeof(double));
		}
        
		dataTable.Columns.Add("Percent", typeof(double));

		IOrderedEnumerable<PivotLayer> orderedList;

		if (CategoryOrdering == EnumOrdering.Ascending)
		{
			orderedList = pivotArray.OrderBy(x => x.Value);
        }
		else
		{
			orderedList = pivotArray.OrderByDescending(x => x.Value);
        }

		foreach (var pivotLayer in orderedList)
		{
            var row = dataTable.NewRow();
			row[0] = $"{pivotLayer.Category}";

			row[1] = pivotLayer.Value;

			row[2] = pivotLayer.GroupPercentage;

			dataTable.Rows.Add(row);

			// The check comes after the add, so the table holds at most MaxCategories rows. A
			// MaxCategories of zero or less still keeps one row.
			if (dataTable.Rows.Count >= MaxCategories)
			{
				break;
			}
        }

		return dataTable;
	}
	

    private static void AddColumn(DataTable dataTable, string columnName, Type type, string? displayName)
    {
        var column = dataTable.Columns.Add(columnName, type);
        if (displayName != null)
        {
            column.Caption = displayName;
        }
        else
        {
            column.Caption = columnName;
        }
    }

    /// <summary>
    /// The pivot grid has one row per first-level category and one column per distinct second-level
    /// category. A cell is DBNull when that pair has no value.
    /// </summary>
    private DataTable ConvertToDataTable(PivotLayer[] pivotArray)
	{
		var dataTable = new DataTable("Default");

		dataTable.Columns.Add("Row Labels", typeof(string));

		// The cap of 20 sub-category columns is fixed and does not follow MaxCategories.
		// Sub-categories are compared by their text, so values with the same text share a column.
		var subCategoryValues = pivotArray.Where((p) => p.SubLayers is not null)
			.SelectMany((p) => p.SubLayers!)
			.Select((subLayer) => $"{subLayer.Category}")
			.Distinct()
			.Take(20).ToArray();

		var valueType = typeof(double);

		// Only Count gets int cells here, while CountEvents stays double. The single-column table
		// treats both as int.
		if (Function == EnumAggregateFunction.Count)
		{
			valueType = typeof(int);
		}

		// Add in the sub categories to the table columns
		foreach (var subCategory in subCategoryValues)
		{
			// A null or empty sub-category cannot be used as a readable column name, so it goes
			// under the "(Blank)" header. The same mapping is repeated when cells are filled.
			if (DynamicHelper.IsNullOrEmptyString(subCategory))
			{
				dataTable.Columns.Add(Blank, valueType);
			}
			else
			{
				dataTable.Columns.Add(subCategory, valueType);
			}
		}

		// Create each row and fill it with all of the values.
		foreach (var pivotLayer in pivotArray)
		{
			var categoryValue = pivotLayer.Category;

			var row = dataTable.NewRow();
			row[0] = $"{categoryValue}";

			foreach (var subCategory in subCategoryValues)
			{
				PivotLayer? aggregationValue = null;

				if (pivotLayer.SubLayers != null)
				{
					// Sub-layers are matched by their text form, in the same way the column
					// headers were built. The first match wins.
					aggregationValue = pivotLayer.SubLayers.Where((p) => $"{p.Category}" == subCategory).FirstOrDefault();
				}

				string columnName = $"{subCategory}";
				if (DynamicHelper.IsNullOrEmptyString(subCategory))
				{
					columnName = Blank;
				}

				if (aggregationValue == null)
				{
					// we need to add a null value
					row[columnName] = DBNull.Value;
				}
				else
				{
					if (Function == EnumAggregateFunction.Count)
					{
						row[columnName] = Convert.ToInt32(aggregationValue.Value);
					}
					else
					{
						row[columnName] = aggregationValue.Value;
					}
				}
			}

			dataTable.Rows.Add(row);

			// Rows follow the order of the first pass and are cut at MaxCategories. Unlike the
			// single-column table, they are not sorted by value.
			if (dataTable.Rows.Count >= MaxCategories)
			{
				break;
			}
		}

		return dataTable;
	}


	/// <summary>
	/// Saves the current operator settings to a string.
	/// </summary>
	/// <returns>String representation of the current operator settings.</returns>
	public string SaveSettingsToString()
    {
        // The filter list is serialized on its own into FilterListSettings, because the FilterList
        // property itself is skipped by the JSON serializer.
        FilterListSettings = FilterList.SaveSettingsToString();
        return ValdetorJson.SerializeObject(this);
    }

    /// <summary>
    /// Loads the current operator settings from a string.
    /// </summary>
    /// <param name="text">The strings which contains serialized version of the operator settings.</param>
    public void LoadSettingsFromText(string text)
    {
        // A fresh instance is deserialized and its fields are copied over this one, so this object
        // keeps its own FilterList and ProgressEvent subscribers.
        var data = JsonConvert.DeserializeObject<CalculatorPivotTwoColumns>(text);
        if (data != null)
        {
            if (data.FilterListSettings != null)
            {
                // The filter settings load into the existing FilterList, not into a replacement
                // object.
                FilterList.LoadSettingsFromText(data.FilterListSettings);
            }

			ColumnName1 = data.ColumnName1;
			ColumnName2 = data.ColumnName2;
			ValueColumnName = data.ValueColumnName;
			MaxCategories = data.MaxCategories;
			MinNodeSizeThreshold = data.MinNodeSizeThreshold;
			Function = data.Function;
			CalculateOther = data.CalculateOther;
			CategoryOrdering = data.CategoryOrdering;
			TimespanAggregateDurationType = data.TimespanAggregateDurationType;
			AllowNull = data.AllowNull;
        }
    }

    /// <summary>
    /// Returns a human-readable English description of the pivot table settings.
    /// </summary>
    /// <param name="caseView">The case view used to resolve the column display names.</param>
    /// <returns>English description of the pivot table settings.</returns>
    public string ToEnglish(SuperCaseView caseView)
	{
		string? column1Name = null;
		if (ColumnName1 != null)
		{
			var column1 = caseView.Log.GetColumn(ColumnName1);
			if (column1 != null)
				column1Name = ModelToEnglishHelper.ShowAttributeName(column1);
        }

		string? column2Name = null;
		if (ColumnName2 != null)
		{
			var column2 = caseView.Log.GetColumn(ColumnName2);
			if (column2 != null)
				column2Name = ModelToEnglishHelper.ShowAttributeName(column2);
		}

		if (column1Name == null && column2Name == null)
		{
			return "Invalid block settings";
		}

		string? valueName = null;
		if (ValueColumnName != null)
		{
			var valueColumn = caseView.Log.GetColumn(ValueColumnName);
			if (valueColumn != null)
				valueName = ModelToEnglishHelper.ShowAttributeName(valueColumn);
		}

		string? countLabel = null;

        switch (Function)
		{
			case EnumAggregateFunction.Count:
				countLabel = " by case count";
				break;

            case EnumAggregateFunction.CountEvents:
                countLabel = " by event count";
				break;

			case EnumAggregateFunction.Sum:
				countLabel = " by sum of " + valueName;
				break;

			case EnumAggregateFunction.Average:
				countLabel = " by average of " + valueName;
				break;

			case EnumAggregateFunction.Max:
				countLabel = " by max of " + valueName;
				break;

			case EnumAggregateFunction.Min:
				countLabel = " by min of " + valueName;
				break;

			case EnumAggregateFunction.Median:
				countLabel = " by median of " + valueName;
                break;
        }

		string? activityLabel = null;
		// The category limit is only mentioned when it differs from the default of 20.
		if (MaxCategories != 20)
		{
			activityLabel = $" up to {MaxCategories} categories";
        }

		string verbString = "show";

		if (column1Name != null && column2Name == null)
		{
            return $"{verbString} breakdown of {column1Name}{countLabel}{activityLabel}";
		}
		if (column1Name != null && column2Name != null)
		{
            return $"{verbString} two level breakdown of {column1Name} and {column2Name}{countLabel}{activityLabel}";
        }
		return "Invalid block settings";
	}


	/// <summary>
	/// Validates the settings for the calculator block against the source data.
	/// If something is not valid it will suggest a correct setting to use.
	/// </summary>
	/// <param name="caseView">The case view.</param>
	/// <returns>Validation results containing the validation failure and/or suggested corrections.</returns>
	public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
{
		if (string.IsNullOrEmpty(ColumnName1))
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ColumnName1 cannot be empty");
		}

		var returnValue = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

		// The suggestion is built on a copy made by a save and load round trip, so suggested
		// corrections never change this instance's settings.
		var suggestedCalculator = new CalculatorPivotTwoColumns();
		// SaveSettingsToString also refreshes this instance's FilterListSettings as a side effect.
		suggestedCalculator.LoadSettingsFromText(SaveSettingsToString());

		SuggestForAttributeColumnName1(caseView, returnValue, suggestedCalculator);
		// Each step stops at its first error, and later attributes are then not checked.
		if (returnValue.HasError)
		{
			return returnValue;
		}

		if (!string.IsNullOrEmpty(ColumnName2))
		{
			SuggestForAttributeColumnName2(caseView, returnValue, suggestedCalculator);
			if (returnValue.HasError)
			{
				return returnValue;
			}
		}

		switch (Function)
		{
			case EnumAggregateFunction.Count:
            case EnumAggregateFunction.CountEvents:
				break;

			case EnumAggregateFunction.Sum:
			case EnumAggregateFunction.Average:
			case EnumAggregateFunction.Max:
			case EnumAggregateFunction.Min:
			case EnumAggregateFunction.Median:
				SuggestForValueColumnName(caseView, returnValue, suggestedCalculator);
				if (returnValue.HasError)
				{
					return returnValue;
				}
				break;

            default:
				return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, $"Invalid aggregation: {Function}");
		}

		// The suggested settings are returned even when no value changed. In that case they match
		// the current settings.
		returnValue.SuggestedOperatorSettings = suggestedCalculator.SaveSettingsToString();

		return returnValue;
	}

	private void SuggestForAttributeColumnName1(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorPivotTwoColumns suggestedOperator)
	{
		var validColumns = GetValidCategoryColums(caseView);

		var suggestionReturn = AttributeSuggestionHelper.SuggestAttribute(ColumnName1, validColumns, "First Category Attribute");
		if (suggestionReturn.HasError)
		{
			retVal.ChangeResult(suggestionReturn.Result, suggestionReturn.ErrorMessage);
			return;
		}
		suggestedOperator.ColumnName1 = suggestionReturn.SuggestedColumn.ColumnName;
		if (suggestionReturn.ValueWasChanged)
		{
			retVal.AddChangedText(suggestionReturn.SuggestionText);
		}
	}

	private void SuggestForAttributeColumnName2(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorPivotTwoColumns suggestedOperator)
	{
		// The second category must differ from the first, so the first column is taken out of the
		// candidates.
		var validColumns = GetValidCategoryColums(caseView).Where((p) => p.ColumnName != ColumnName1);

		var suggestionReturn = AttributeSuggestionHelper.SuggestAttribute(ColumnName2, validColumns, "Second Category Attribute");
		if (suggestionReturn.HasError)
		{
			retVal.ChangeResult(suggestionReturn.Result, suggestionReturn.ErrorMessage);
			return;
		}
		suggestedOperator.ColumnName2 = suggestionReturn.SuggestedColumn.ColumnName;
		if (suggestionReturn.ValueWasChanged)
		{
			retVal.AddChangedText(suggestionReturn.SuggestionText);
		}
	}

	private void SuggestForValueColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorPivotTwoColumns suggestedOperator)
	{
		var validColumns = GetValidValueColums(caseView);

		var suggestionReturn = AttributeSuggestionHelper.SuggestAttribute(ValueColumnName, validColumns, "Value Attribute");
		if (suggestionReturn.HasError)
		{
			retVal.ChangeResult(suggestionReturn.Result, suggestionReturn.ErrorMessage);
			return;
		}
		suggestedOperator.ValueColumnName = suggestionReturn.SuggestedColumn.ColumnName;
		if (suggestionReturn.ValueWasChanged)
		{
			retVal.AddChangedText(suggestionReturn.SuggestionText);
		}
	}

	/// <summary>
	/// Gets all valid category columns that can be used for grouping in the pivot table.
	/// </summary>
	/// <param name="caseView">The case view to get columns from.</param>
	/// <returns>Array of valid category columns.</returns>
	public static SuperColumn[] GetValidCategoryColums(SuperCaseView caseView)
	{
		// Hidden columns and the case-ID column are never offered as categories. The allowed types
		// match the category types accepted in IsCaseViewValid.
		var log = caseView.Log;
		return log.GetAllColumns().Where(
		column =>
		{
			if (column.DataType == TypeEnum.String ||
				column.DataType == TypeEnum.DateTime ||
				column.DataType == TypeEnum.Int64 ||
				column.DataType == TypeEnum.Boolean)
			{
				if (!column.Hidden)
				{
					return (column.ColumnName != log.CaseTable.CaseIdColumnName);
                }
			}

			return false;
		}).ToArray();
    }


	/// <summary>
	/// The aggregations Calculate handles, for the chosen categories: none when a given category
	/// is not one of GetValidCategoryColums, as IsCaseViewValid then rejects the settings.
	/// </summary>
	public static EnumAggregateFunction[] GetValidFunctions(SuperCaseView caseView, string? columnName1, string? columnName2)
	{
		var categories = GetValidCategoryColums(caseView).Select(p => p.ColumnName).ToHashSet();
		if ((!string.IsNullOrEmpty(columnName1) && !categories.Contains(columnName1)) ||
			(!string.IsNullOrEmpty(columnName2) && !categories.Contains(columnName2)))
		{
			return [];
		}

		return
		[
			EnumAggregateFunction.Count, EnumAggregateFunction.CountEvents, EnumAggregateFunction.Sum, EnumAggregateFunction.Average,
			EnumAggregateFunction.Max, EnumAggregateFunction.Min, EnumAggregateFunction.Median
		];
	}

	/// <summary>
	/// Gets all valid value columns that can be used for aggregation in the pivot table.
	/// </summary>
	/// <param name="caseView">The case view to get columns from.</param>
	/// <returns>Array of valid value columns.</returns>
	public static SuperColumn[] GetValidValueColums(SuperCaseView caseView)
	{
		// Boolean and DateTime are not valid value types, and neither is the case-ID column.
		var log = caseView.Log;
		return log.GetAllColumns().Where(
		column =>
		{
			if (column.DataType == TypeEnum.Int64 ||
				column.DataType == TypeEnum.Double ||
				column.DataType == TypeEnum.Double ||
				column.DataType == TypeEnum.TimeSpan)
			{
				if (!column.Hidden)
				{
					return (column.ColumnName != log.CaseTable.CaseIdColumnName);
                }
			}

			return false;
		}).ToArray();
    }

    /// <summary>
    /// Get the selected values as a SuperCaseView when the pivot has only one column.
    /// </summary>
    /// <param name="ColumnValue1">The value of column 1 to filter on.</param>
    /// <param name="caseView">The case view to filter.</param>
    /// <param name="durationType">The duration type used for TimeSpan columns.</param>
    /// <returns>Filtered case view containing only the selected column value.</returns>
    public SuperCaseView GetSelectedOneColumnData(object ColumnValue1, SuperCaseView caseView, TimeSpanDurationTypeEnum durationType)
	{
		ArgumentNullException.ThrowIfNull(ColumnName1, nameof(ColumnName1));

		if (!caseView.Log.HasColumn(ColumnName1))
		{
			throw new FilterWarningException($"ColumnName1 = [{ColumnName1}] cannot be found");
		}

		var column1 = caseView.Log.GetColumn(ColumnName1);
		if (column1 == null)
		{
			throw new ArgumentException($"ColumnName1 = [{ColumnName1}] cannot be found");
		}

		// Because of the TimeSpan type we need to call this using the Dynamic System defined in the model.
		dynamic column1Type = TypeHelper.GetTypeEnum(ColumnValue1.GetType());

		if (column1.DataType != column1Type)
		{
			throw new ArgumentException($"For value 1 this data type was expected: {column1.DataType}, but this type was passed in: {column1Type}");
		}

		// The selected cell is turned into an equality filter on the first column. The result
		// holds only the cases behind that category.
		var calculator = new FilterAttribute();
		calculator.ColumnName = ColumnName1;
		calculator.CompareMethod = CompareMethodEnum.Equal;
		calculator.CompareValue = ColumnValue1;

		return calculator.Filter(caseView);
	}


	/// <summary>
	/// Get the selected value as a SuperCaseView when the pivot has two columns.
	/// </summary>
	/// <param name="ColumnValue1">The value of the first pivot column.</param>
	/// <param name="ColumnValue2">The value of the second pivot column.</param>
	/// <param name="caseView">The case view to filter.</param>
	/// <returns>Filtered case view containing only the selected column values.</returns>
	public SuperCaseView GetSelectedTwoColumnData(object? ColumnValue1, object? ColumnValue2, SuperCaseView caseView)
	{
		// Both column names are required here, even when the pivot was calculated with only one
		// column.
		if (ColumnName1 == null || ColumnName2 == null)
		{
			throw new ArgumentException("ColumnName1 and ColumnName2 must have values");
        }

        var column1 = caseView.Log.GetColumn(ColumnName1);
		if (column1 == null)
		{
            throw new ArgumentException($"ColumnName1 = [{ColumnName1}] cannot be found");
        }

        var column2 = caseView.Log.GetColumn(ColumnName2);
        if (column2 == null)
        {
            throw new ArgumentException($"ColumnName2 = [{ColumnName2}] cannot be found");
        }

        // Because of the TimeSpan type we call this using the dynamic type system in the model
        dynamic column1Type = TypeHelper.GetTypeEnum(ColumnValue1.GetType());

		if (column1.DataType != column1Type)
		{
			throw new ArgumentException($"For value 1 this data type was expected: {column1.DataType}, but this type was passed in: {column1Type}");
		}

        dynamic column2Type = TypeHelper.GetTypeEnum(ColumnValue2.GetType());

        if (column2.DataType != column2Type)
        {
            throw new ArgumentException($"For value 2 this data type was expected: {column2.DataType}, but this type was passed in: {column2Type}");
        }

        // The two equality filters are applied in sequence, so the result holds only cases that
        // match both values.
        var calculator1 = new FilterAttribute();
        calculator1.ColumnName = ColumnName1;
        calculator1.CompareMethod = CompareMethodEnum.Equal;
        calculator1.CompareValue = ColumnValue1;

        var filteredCaseView = calculator1.Filter(caseView);

        var calculator2 = new FilterAttribute();
        calculator2.ColumnName = ColumnName2;
        calculator2.CompareMethod = CompareMethodEnum.Equal;
        calculator2.CompareValue = ColumnValue2;

        var finalResult = calculator2.Filter(filteredCaseView);

        return finalResult;
	}
}
