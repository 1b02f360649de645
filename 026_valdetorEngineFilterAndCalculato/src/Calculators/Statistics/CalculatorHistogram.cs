/*
 * Builds a histogram over one numeric or timespan column of a case view and returns it as a bin
 * table, a statistics table and a plain-text summary. Calculate validates the settings, resolves
 * the aggregate function and collects (x, y) pairs through GetXCaseColumnQuery or
 * GetXEventColumnQuery, depending on whether the column belongs to cases or events.
 * DetectTimeScaleAndConvertQuery then turns those pairs into doubles, choosing time units for
 * timespans, and HistogramHelperTuple does the binning. Settings round-trip through JSON, which
 * ValidateAndSuggest uses to clone itself before substituting suggested column names.
 * GetCasesSelectedByFromAndToValue maps a bin row back to the cases it came from. In Automatic
 * mode Calculate overwrites MinValue, MaxValue and both duration settings on the instance itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Statistics
{
	public class CalculatorHistogram : CalculatorBase, ICalculator<CalculatorOutputHistogram>
	{
		public string ColumnName { get; set; }

		/// <summary>
		/// Default of 16 bins. ToEnglish mentions the bin count only when it differs from 16, and
		/// IsCaseViewValid rejects zero or negative values only when CalculationMode is not
		/// Automatic.
		/// </summary>
		public int NumberOfBins { get; set; } = 16;

		/// <summary>
		/// Automatic makes Calculate reset the duration types and MinValue/MaxValue before binning
		/// and write the detected range back afterwards. FixedIntervals additionally requires
		/// MinValue &lt; MaxValue.
		/// </summary>
		public CalculationModeEnum CalculationMode { get; set; }

		/// <summary>
		/// Lower bound of the range for non-automatic modes. After an Automatic run it holds the
		/// histogram's detected minimum.
		/// </summary>
		public double MinValue { get; set; }

		/// <summary>
		/// Upper bound of the range for non-automatic modes. After an Automatic run it holds the
		/// histogram's detected maximum.
		/// </summary>
		public double MaxValue { get; set; }

		/// <summary>
		/// Unit used to turn timespan x values into doubles. Automatic means
		/// DetectTimeScaleAndConvertQuery picks the unit from the data. Any other value is also
		/// printed by ToEnglish.
		/// </summary>
		public TimeSpanDurationTypeEnum TimespanDurationType { get; set; }

		/// <summary>
		/// These four names serve both as the histogram table's column names and as the row keys
		/// used by AddRow.
		/// </summary>
		public const string FromValue = "FromValue";
		public const string ToValue = "ToValue";
		public const string Label = "Label";
		public const string Count = "Count";

		/// <summary>
		/// Weighting applied to each x value. Calculate treats any value other than the seven it
		/// lists (Undefined included) as CaseCount for case columns and EventCount for event
		/// columns. LoadSettingsFromText turns every unlisted value into CaseCount.
		/// </summary>
		public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Undefined;

		/// <summary>
		/// Column supplying the y weight for Sum, Average, Max, Min and Media. It is ignored for
		/// the count functions, which use a weight of 1.0.
		/// </summary>
		public string ValueColumnName { get; set; }

		public string ValueActivityName { get; set; }

		public EventSelectionType ActivitySelectionType { get; set; }

		/// <summary>
		/// Unit used to turn timespan y values (from ValueColumnName) into doubles. Automatic means
		/// the unit is detected from the data.
		/// </summary>
		public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; }

		/// <summary>
		/// Raised once, with 100, near the end of a successful Calculate. Exceptions thrown by a
		/// handler are logged and do not fail the calculation.
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Builds a one-line description from the current settings. Example: column shown as
		/// "Duration", Function Average over a column shown as "Cost", Automatic duration and 20
		/// bins gives "show histogram for Duration using average Cost with 20 bins".
		/// </summary>
		public string ToEnglish(SuperCaseView caseView)
		{
			// Stays null when ColumnName is unset or unknown to the log, so the text then ends in
			// "show histogram for " with nothing after it.
			string chartTile = null;
			if (ColumnName != null)
			{
				var column = caseView.Log.GetColumn(this.ColumnName);
				if (column != null)
				{
					chartTile = column.ShowAttributeName();
				}
			}

			string chartText = $"show histogram for {chartTile}";

			// CaseCount adds no suffix. Undefined passes this test but matches no case below, so
			// it adds none either.
			if (this.Function != EnumAggregateFunction.CaseCount)
			{
				string valueColumnName = null;
				if (ValueColumnName != null)
				{
					var column = caseView.Log.GetColumn(ValueColumnName);
					if (column != null)
					{
						valueColumnName = column.ShowAttributeName();
					}
				}
				switch (this.Function)
				{
					case EnumAggregateFunction.EventCount:
						chartText += " using Event Count";
						break;
					case EnumAggregateFunction.Sum:
						chartText += $" using total {valueColumnName}";
						break;
					case EnumAggregateFunction.Average:
						chartText += $" using average {valueColumnName}";
						break;
					case EnumAggregateFunction.Max:
						chartText += $" using max {valueColumnName}";
						break;
					case EnumAggregateFunction.Min:
						chartText += $" using min {valueColumnName}";
						break;
					case EnumAggregateFunction.Media:
						chartText += $" using media {valueColumnName}";
						break;
				}
			}
			// Calculate invokes this after an Automatic reset, so in that mode the unit never
			// appears in the title.
			if (this.TimespanDurationType != TimeSpanDurationTypeEnum.Automatic)
			{
				chartText += $" in {TimespanDurationType}";
			}
			if (NumberOfBins != 16)
			{
				chartText += $" with {NumberOfBins} bins";
			}

			return chartText;
		}

		/// <summary>
		/// Checks the settings against the case view and returns a copy of them with column names
		/// replaced by the nearest valid names. Errors from either name lookup downgrade retVal,
		/// while accepted substitutions are recorded as change text.
		/// </summary>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			if (ColumnName == null)
			{
				return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ColumnName can't be empty");
			}

			var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
			// The copy is made by a JSON round trip so suggestions never touch this instance.
			// Because loading normalizes Function, a copy of an Undefined setting comes back as
			// CaseCount.
			var suggestedOperator = new CalculatorHistogram();
			suggestedOperator.LoadSettingsFromText(this.SaveSettingsToString());
			SuggestColumnName(caseView, suggestedOperator, retVal);

			// Only the value-based functions need a value column. EventCount, CaseCount and
			// Undefined skip the value-column suggestion.
			switch (this.Function)
			{
				case EnumAggregateFunction.Sum:
				case EnumAggregateFunction.Average:
				case EnumAggregateFunction.Max:
				case EnumAggregateFunction.Media:
				case EnumAggregateFunction.Min:
					SuggestValueColumnName(caseView, suggestedOperator, retVal);
					break;
			}

			retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();

			return retVal;
		}

		/// <summary>
		/// Matches ColumnName against the numeric and timespan columns. On error it only changes
		/// retVal's result and leaves the copy's ColumnName as loaded. Otherwise it writes the
		/// matched name into the copy.
		/// </summary>
		private void SuggestColumnName(SuperCaseView caseView, CalculatorHistogram suggestedOperator, ValidationAndSuggestionReturn retVal)
		{
			var suggestionResult = NameSuggestionHelper.SuggestColumn(ColumnName, GetValidAttibuteColumns(caseView), nameof(ColumnName));
			if (suggestionResult.HasError)
			{
				retVal.ChangeResult(suggestionResult.Result, suggestionResult.ErrorMessage);
			}
			else
			{
				if (suggestionResult.ValueWasChanged)
				{
					retVal.AddChangedText(suggestionResult.SuggestionText);
				}
				suggestedOperator.ColumnName = suggestionResult.SuggestedItem.ColumnName;
			}
		}

		/// <summary>
		/// Same matching as SuggestColumnName, applied to ValueColumnName against the same column
		/// list.
		/// </summary>
		private void SuggestValueColumnName(SuperCaseView caseView, CalculatorHistogram suggestedOperator, ValidationAndSuggestionReturn retVal)
		{
			var suggestionResult = NameSuggestionHelper.SuggestColumn(ValueColumnName, GetValidValueColumns(caseView), nameof(ValueColumnName));
			if (suggestionResult.HasError)
			{
				retVal.ChangeResult(suggestionResult.Result, suggestionResult.ErrorMessage);
			}
			else
			{
				if (suggestionResult.ValueWasChanged)
				{
					retVal.AddChangedText(suggestionResult.SuggestionText);
				}
				suggestedOperator.ValueColumnName = suggestionResult.SuggestedItem.ColumnName;
			}
		}

		/// <summary>
		/// Checks the settings against the log in a fixed order and returns on the first problem
		/// with a warning or error message. When every check passes it returns a fresh successful
		/// result. A null ColumnName throws instead of producing a message.
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			var retVal = new CalculatorResult(BlockResultTypeEnum.Success);

			if (ColumnName == null)
				throw new ValdetorEngineException("ColumnName is null");

			var log = caseView.CaseTable.Log;

			// A column unknown to the log is reported as a warning, while HasColumn succeeding but
			// GetColumn returning null is reported as an error.
			if (!log.HasColumn(ColumnName))
			{
				retVal.AddWarningMessage($"Attribute: {ColumnName} doesn't exist.");
				return retVal;
			}

			var column = log.GetColumn(ColumnName);
			if (column == null)
			{
				retVal.AddErrorMessage($"Attribute: {ColumnName} doesn't exist.");
				return retVal;
			}

			// Only integer, double, timespan and Unknown columns can be binned. Calculate repeats
			// this same list when it chooses a query.
			switch (column.DataType)
			{
				case TypeEnum.Int32:
				case TypeEnum.Double:
				case TypeEnum.Int64:
				case TypeEnum.TimeSpan:
				case TypeEnum.Unknown:
					break;
				default:
					retVal.AddErrorMessage($"Not a valid column type: {column.ColumnName}, DataType: {column.DataType}");
					return retVal;
			}

			if (this.CalculationMode != CalculationModeEnum.Automatic)
			{
				if (NumberOfBins <= 0)
				{
					retVal.AddErrorMessage($"NumberOfBins: {NumberOfBins} must be greater than 0");
					return retVal;
				}
			}

			if (this.CalculationMode == CalculationModeEnum.FixedIntervals)
			{
				if (MinValue >= MaxValue)
				{
					retVal.AddErrorMessage($"MinValue must be smaller than MaxValue");
					return retVal;
				}
			}

			// The nested tests mean a value column is required exactly when Function is not
			// EventCount, CaseCount or Undefined.
			if (this.Function != EnumAggregateFunction.EventCount)
			{
				if (this.Function != EnumAggregateFunction.CaseCount)
				{
					if (this.Function != EnumAggregateFunction.Undefined)
					{
						if (string.IsNullOrEmpty(this.ValueColumnName))
						{
							retVal.AddErrorMessage("ValueColumnName must be set if not using Count as aggregate function");
							return retVal;
						}
						var valueColumn = log.GetColumn(ValueColumnName);
						// A value column missing from the log is only a warning here, matching the
						// missing-column case above.
						if (valueColumn == null)
						{
							retVal.AddWarningMessage($"ValueColumnName: {ValueColumnName} doesn't exist.");
							return retVal;
						}

						switch (valueColumn.DataType)
						{
							case TypeEnum.Int32:
							case TypeEnum.Double:
							case TypeEnum.Int64:
							case TypeEnum.TimeSpan:
							case TypeEnum.Unknown:
								break;
							default:
								retVal.AddErrorMessage($"Not a valid value column type: {valueColumn.ColumnName}, DataType: {valueColumn.DataType}");
								return retVal;
						}
					}
				}
			}

			return new CalculatorResult(true);
		}

		/// <summary>
		/// Runs validation, data collection, binning and output building. Every failure after the
		/// null check comes back as an empty result carrying a message rather than an exception.
		/// </summary>
		public CalculatorOutputHistogram Calculate(SuperCaseView caseView)
		{
			// This check sits outside the try block, so a null view reaches the caller as an
			// exception instead of being turned into an error result.
			if (caseView == null)
			{
				throw new System.InvalidOperationException("CalculatorHistogram cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");
			}

			try
			{
				if (ColumnName == null)
					throw new ValdetorEngineException("ColumnName is null");

				var validityCheck = this.IsCaseViewValid(caseView);
				if (!validityCheck.IsOk)
				{
					return EmptyResult(validityCheck);
				}

				// This mutates the instance, so later calls and saved settings see the reset
				// values until the range is written back below.
				if (CalculationMode == CalculationModeEnum.Automatic)
				{
					TimespanDurationType = TimeSpanDurationTypeEnum.Automatic;
					TimespanAggregateDurationType = TimeSpanDurationTypeEnum.Automatic;
					MinValue = 0;
					MaxValue = 0;
				}

				var log = caseView.CaseTable.Log;

				// Repeated here because IsCaseViewValid may report a missing column as a warning,
				// and whether that passes IsOk is decided by CalculatorResult.
				if (!log.HasColumn(ColumnName))
				{
					return EmptyResult(BlockResultTypeEnum.Warning, $"ColumnName: {ColumnName} doesn't exist");
				}

				var column = log.GetColumn(ColumnName);
				if (column == null)
				{
					return EmptyResult(BlockResultTypeEnum.Warning, "Column " + ColumnName + " not found");
				}

				EnumAggregateFunction aggregateFunction;
				// Resolves the effective function without changing the Function property. Example:
				// Undefined on an event-sourced column becomes EventCount for this run only.
				switch (Function)
				{
					case EnumAggregateFunction.EventCount:
					case EnumAggregateFunction.CaseCount:
					case EnumAggregateFunction.Sum:
					case EnumAggregateFunction.Average:
					case EnumAggregateFunction.Max:
					case EnumAggregateFunction.Media:
					case EnumAggregateFunction.Min:
						aggregateFunction = this.Function;
						break;
					default:
						if (column.Source == SourceEnum.Case)
						{
							aggregateFunction = EnumAggregateFunction.CaseCount;
						}
						else
						{
							aggregateFunction = EnumAggregateFunction.EventCount;
						}
						break;
				}

				HistogramTuple[] histogramTuple = null;
				CalculatorOutputHistogram outputResult;

				switch (column.DataType)
				{
					case TypeEnum.Int32:
					case TypeEnum.Double:
					case TypeEnum.Int64:
					case TypeEnum.TimeSpan:
					case TypeEnum.Unknown:
						// Case-sourced columns take x from case rows and event-sourced columns
						// take x from events. A null tuple array means the query method has
						// already put a warning or error into outputResult.
						if (column.Source == SourceEnum.Case)
						{
							histogramTuple = this.GetXCaseColumnQuery(caseView, aggregateFunction, out outputResult);
							if (histogramTuple == null)
							{
								return outputResult;
							}
						}
						else
						{
							histogramTuple = GetXEventColumnQuery(caseView, aggregateFunction, out outputResult);
							if (histogramTuple == null)
							{
								return outputResult;
							}
						}
						break;
					default:
						return EmptyResult(BlockResultTypeEnum.Error, $"CalculatorHistogram - Not a valid column type: {column.ColumnName}, Source: {column.Source}");
				}

				HistogramBins histogram = null;

				// An empty input still yields a one-bin histogram so that the table and text
				// building below has bins to walk.
				if (histogramTuple == null || histogramTuple.Length == 0)
				{
					histogram = new HistogramBins(1);
				}
				else
				{
					histogram = HistogramHelperTuple.CalculateHistogram(histogramTuple, NumberOfBins, CalculationMode, this.MinValue, this.MaxValue, aggregateFunction);
				}

				var detailedChatText = new System.Text.StringBuilder();
				var titleText = this.ToEnglish(caseView);
				detailedChatText.AppendLine(titleText);
				detailedChatText.AppendLine();

				// The unit name comes from the histogram rather than from the settings, so the
				// statistics lines carry whatever unit the binning reports.
				var timespanDurationTypeString = histogram.TimespanDurationType.ToString();
				detailedChatText.AppendLine($"Average = {LlmFormatHelper.GetTextValueForJson(histogram.Mean)} {timespanDurationTypeString}");
				detailedChatText.AppendLine($"Median = {LlmFormatHelper.GetTextValueForJson(histogram.Median)} {timespanDurationTypeString}");
				detailedChatText.AppendLine($"Max = {LlmFormatHelper.GetTextValueForJson(histogram.MaxValue)} {timespanDurationTypeString}");
				detailedChatText.AppendLine($"Stdev = {LlmFormatHelper.GetTextValueForJson(histogram.Stdev)} {timespanDurationTypeString}");
				detailedChatText.AppendLine();

				// Writes the detected range onto the instance so it now describes the bins just
				// produced.
				if (CalculationMode == CalculationModeEnum.Automatic)
				{
					this.MinValue = histogram.MinValue;
					this.MaxValue = histogram.MaxValue;
				}

				var table = CreateHistogramTable();

				detailedChatText.AppendLine("Histogram Bins:");

				// The underflow row is stored with From equal to To (both MinValue).
				// GetCasesSelectedByFromAndToValue reads equal bounds, together with isFirstBar,
				// as "everything below".
				if (histogram.TooLowCount > 0)
				{
					var firstLabel = GenerateStartLabel(histogram);
					AddRow(table, histogram.MinValue, histogram.MinValue, firstLabel, histogram.TooLowCount);
					detailedChatText.AppendLine($"{firstLabel} = {histogram.TooLowCount}");
				}

				// Each bin's lower bound is the previous bin's upper bound, starting from
				// MinValue. For example, MinValue 0 with upper values 10 and 20 gives rows 0–10
				// and 10–20.
				double prevValue = histogram.MinValue;
				for (int x = 0; x < histogram.Bins.Length; x++)
				{
					var binValue = histogram.CalculateBinUpperValue(x);

					var label = GenerateLabel(histogram, prevValue, binValue);
					AddRow(table, prevValue, binValue, label, histogram.Bins[x]);
					var detailedBin = $"{label} = {histogram.Bins[x]}";
					detailedChatText.AppendLine(detailedBin);
					prevValue = binValue;
				}
				// The overflow row also has equal bounds (both MaxValue), which the selection
				// method reads as "at or above" when isFirstBar is false.
				if (histogram.TooHighCount > 0)
				{
					var endLabel = GenerateEndLabel(histogram);
					AddRow(table, histogram.MaxValue, histogram.MaxValue, endLabel, histogram.TooHighCount);
					detailedChatText.AppendLine($"{endLabel} = {histogram.TooHighCount}");
				}

				// AddStatsRow writes by column position, so these rows depend on CreateStatsTable
				// keeping Name first and Value second.
				var statsTable = CreateStatsTable();
				AddStatsRow(statsTable, "Mean", histogram.Mean);
				AddStatsRow(statsTable, "Standard Deviation", histogram.Stdev);
				AddStatsRow(statsTable, "Median", histogram.Median);
				AddStatsRow(statsTable, "Skewness", histogram.Skewness);

				var tableList = new[] { table, statsTable };

				try
				{
					ProgressEvent?.Invoke(100);
				}
				catch (Exception error)
				{
					valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
				}

				// The duration types come from the query method's out result, so callers know
				// which units the doubles in the tables are expressed in.
				var finalResult = new CalculatorOutputHistogram()
				{
					OperatorName = this.GetType().Name ?? "",
					Tables = tableList,
					Histogram = histogram,
					Result = new CalculatorResult(true),
					RemovedCaseView = null,
					XDurationType = outputResult.XDurationType,
					YDurationType = outputResult.YDurationType,
					ChatText = detailedChatText.ToString(),
				};

				return finalResult;
			}
			catch (Exception e)
			{
				valdetor.SuperLogging.Log.Error(e, $"CalculatorHistogram.Calculate Error: {e.Message}");
				return EmptyResult(BlockResultTypeEnum.Error, "CalculatorHistogram - Unknown System Error", e);
			}
		}

		/// <summary>
		/// Collects (x, y) pairs where x is a case attribute, dropping any pair with a null x or
		/// null y. With EventCount, every event contributes its case's x with weight 1, so a case
		/// with 5 events is counted 5 times. With CaseCount, each case counts once.
		/// </summary>
		private HistogramTuple[] GetXCaseColumnQuery(SuperCaseView caseView, EnumAggregateFunction aggregateFunction, out CalculatorOutputHistogram result)
		{
			result = new CalculatorOutputHistogram();
			var log = caseView.Log;

			IEnumerable<HistogramDynamicTuple> dynamicQuery = null;

			if (aggregateFunction == EnumAggregateFunction.CaseCount)
			{
				dynamicQuery = from c in caseView.Rows
							   let xValue = c.GetValue(this.ColumnName)
							   let yValue = 1.0
							   where xValue != null
							   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
			}
			else if (aggregateFunction == EnumAggregateFunction.EventCount)
			{
				dynamicQuery = from e in caseView.GetAllEvents()
							   where e.Case != null
							   let xValue = e.Case.GetValue(this.ColumnName)
							   let yValue = 1.0
							   where xValue != null
							   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
			}
			else
			{
				// This check is repeated from IsCaseViewValid because the query methods can also
				// be reached through the resolved aggregate function.
				if (string.IsNullOrEmpty(this.ValueColumnName))
				{
					result = EmptyResult(BlockResultTypeEnum.Error, "ValueColumnName must be set if not using Count as aggregate function");
					return null;
				}
				if (!log.HasColumn(ValueColumnName))
				{
					result = EmptyResult(BlockResultTypeEnum.Warning, "ValueColumnName is not valid column");
					return null;
				}
				// The value column's location decides the grain. A case value column yields one
				// pair per case, and an event value column pairs the case's x with each of that
				// case's events.
				var isValueColumnCaseColumn = log.CaseTable.HasColumn(ValueColumnName);
				if (isValueColumnCaseColumn)
				{
					dynamicQuery = from c in caseView.Rows
								   let xValue = c.GetValue(this.ColumnName)
								   let yValue = c.GetValue(this.ValueColumnName)
								   where xValue != null && yValue != null
								   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
				}
				else
				{
					dynamicQuery = from e in caseView.GetAllEvents()
								   where e.Case != null
								   let xValue = e.Case.GetValue(this.ColumnName)
								   let yValue = e.GetValue(this.ValueColumnName)
								   where xValue != null && yValue != null
								   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
				}
			}

			// Any() runs the query, and ToArray below runs it again to materialize the pairs.
			if (dynamicQuery == null || dynamicQuery.Any() == false)
			{
				result = EmptyResult(BlockResultTypeEnum.Warning, "No data to base histogram on");
				return null;
			}

			var histogramTuple = this.DetectTimeScaleAndConvertQuery(dynamicQuery.ToArray(),
				out var xDurationType, out var yDurationType);

			// A failed conversion replaces result with an error. The duration types are still
			// copied onto it, and the null array tells Calculate to return it.
			if (histogramTuple == null)
			{
				result = EmptyResult(BlockResultTypeEnum.Error, "Couldn't convert dynamicQuery");
			}
			result.XDurationType = xDurationType;
			result.YDurationType = yDurationType;

			return histogramTuple;
		}

		/// <summary>
		/// Collects (x, y) pairs where x is an event attribute. Both count functions produce the
		/// same query: one pair of weight 1 per event with a non-null x.
		/// </summary>
		private HistogramTuple[] GetXEventColumnQuery(SuperCaseView caseView, EnumAggregateFunction aggregateFunction, out CalculatorOutputHistogram result)
		{
			result = new CalculatorOutputHistogram();
			var log = caseView.Log;

			IEnumerable<HistogramDynamicTuple> dynamicQuery = null;

			if (aggregateFunction == EnumAggregateFunction.CaseCount)
			{
				dynamicQuery = from e in caseView.GetAllEvents()
							   let xValue = e.GetValue(this.ColumnName)
							   let yValue = 1.0
							   where xValue != null
							   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
			}
			else if (aggregateFunction == EnumAggregateFunction.EventCount)
			{
				dynamicQuery = from e in caseView.GetAllEvents()
							   let xValue = e.GetValue(this.ColumnName)
							   let yValue = 1.0
							   where xValue != null
							   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
			}
			else
			{
				if (string.IsNullOrEmpty(this.ValueColumnName))
				{
					result = EmptyResult(BlockResultTypeEnum.Error, "ValueColumnName must be set if not using Count as aggregate function");
					return null;
				}
				if (!log.HasColumn(ValueColumnName))
				{
					result = EmptyResult(BlockResultTypeEnum.Warning, "ValueColumnName doesn't exist");
					return null;
				}

				var isValueColumnCaseColumn = log.CaseTable.HasColumn(ValueColumnName);
				if (isValueColumnCaseColumn)
				{
					// Each event's x is paired with its case's value, so a case's value is
					// repeated once for every event in that case with a non-null x.
					dynamicQuery = from e in caseView.GetAllEvents()
								   where e.Case != null
								   let xValue = e.GetValue(this.ColumnName)
								   let yValue = e.Case.GetValue(this.ValueColumnName)
								   where xValue != null && yValue != null
								   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
				}
				else
				{
					dynamicQuery = from e in caseView.GetAllEvents()
								   let xValue = e.GetValue(this.ColumnName)
								   let yValue = e.GetValue(this.ValueColumnName)
								   where xValue != null && yValue != null
								   select new HistogramDynamicTuple { XValue = xValue, YValue = yValue };
				}
			}

			// Materialized once here, and the same array is used both for the emptiness test and
			// for the conversion.
			HistogramDynamicTuple[] dynamicArray = dynamicQuery.ToArray();
			if (dynamicArray == null || dynamicArray.Length == 0)
			{
				result = EmptyResult(BlockResultTypeEnum.Warning, "No data to base histogram on using", null);
				return null;
			}

			var histogramTuple = this.DetectTimeScaleAndConvertQuery(dynamicArray,
				out var xDurationType, out var yDurationType);

			if (histogramTuple == null)
			{
				result = EmptyResult(BlockResultTypeEnum.Error, "Couldn't convert dynamicQuery");
			}
			result.XDurationType = xDurationType;
			result.YDurationType = yDurationType;

			return histogramTuple;
		}

		/// <summary>
		/// Converts the collected pairs into double pairs and reports the time unit chosen for each
		/// axis. The runtime type of the first pair's x and y alone selects one of four conversion
		/// branches, and every pair is then cast the same way.
		/// </summary>
		public HistogramTuple[] DetectTimeScaleAndConvertQuery(HistogramDynamicTuple[] dynamicArray, out TimeSpanDurationTypeEnum xDurationType, out TimeSpanDurationTypeEnum yDurationType)
		{
			// In Automatic mode the configured units are ignored. Otherwise the configured units
			// are used, and any that are themselves Automatic are detected from the data below.
			if (CalculationMode == CalculationModeEnum.Automatic)
			{
				xDurationType = TimeSpanDurationTypeEnum.Automatic;
				yDurationType = TimeSpanDurationTypeEnum.Automatic;
			}
			else
			{
				xDurationType = TimespanDurationType;
				yDurationType = TimespanAggregateDurationType;
			}

			// Null only for an empty array or a null first element. Both query methods already
			// return early on empty data.
			var tdFirst = dynamicArray.FirstOrDefault();
			if (tdFirst == null)
			{
				return null;
			}

			// The query filters guarantee non-null x and y, and count functions always put a
			// double 1.0 in YValue.
			Type firstXValueType = tdFirst.XValue.GetType();
			Type firstYValueType = tdFirst.YValue.GetType();


			if (firstXValueType == typeof(System.TimeSpan))
			{
				if (xDurationType == TimeSpanDurationTypeEnum.Automatic)
				{
					var dynamicQuery = from a in dynamicArray
									   let xValue = a.XValue
									   where xValue != null
									   select (System.TimeSpan)xValue;

					// The unit is chosen from all x timespans together, so every bin shares one
					// unit.
					xDurationType = TimeSpanHelper.BestTimeSpanDurationType(dynamicQuery.ToArray());
				}
			}

			if (firstYValueType == typeof(System.TimeSpan))
			{
				if (yDurationType == TimeSpanDurationTypeEnum.Automatic)
				{
					var dynamicQuery = from a in dynamicArray
									   let yValue = a.YValue
									   where yValue != null
									   select (System.TimeSpan)yValue;

					yDurationType = TimeSpanHelper.BestTimeSpanDurationType(dynamicQuery.ToArray());
				}
			}

			var xBestDurationType = xDurationType;
			var yBestDurationType = yDurationType;

			// Neither axis is a timespan, so both values are cast directly to double.
			if (firstXValueType != typeof(System.TimeSpan) && firstYValueType != typeof(System.TimeSpan))
			{
				var tupleQuery = from a in dynamicArray
								 select new HistogramTuple
								 {
									 XValue = (double)a.XValue,
									 YValue = (double)a.YValue
								 };

				return tupleQuery.ToArray();
			}
			else if (firstXValueType == typeof(System.TimeSpan) && firstYValueType == typeof(System.TimeSpan))
			{
				var tupleQuery = from a in dynamicArray
								 select new HistogramTuple
								 {
									 XValue = TimespanToDouble((System.TimeSpan)a.XValue, xBestDurationType),
									 YValue = TimespanToDouble((System.TimeSpan)a.YValue, yBestDurationType)
								 };
				return tupleQuery.ToArray();
			}
			else if (firstXValueType == typeof(System.TimeSpan) && firstYValueType != typeof(System.TimeSpan))
			{
				var tupleQuery = from a in dynamicArray
								 select new HistogramTuple
								 {
									 XValue = TimespanToDouble((System.TimeSpan)a.XValue, xBestDurationType),
									 YValue = (double)a.YValue
								 };

				return tupleQuery.ToArray();
			}
			else if (firstXValueType != typeof(System.TimeSpan) && firstYValueType == typeof(System.TimeSpan))
			{
				var tupleQuery = from a in dynamicArray
								 select new HistogramTuple
								 {
									 XValue = (double)a.XValue,
									 YValue = TimespanToDouble((System.TimeSpan)a.YValue, yBestDurationType)
								 };

				return tupleQuery.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Converts a timespan into the given unit. When GetTimeValueByType gives no value, the
		/// result is 0, which places that item in whichever bin covers 0.
		/// </summary>
		private static double TimespanToDouble(TimeSpan timespanValue, TimeSpanDurationTypeEnum durationType)
		{
			double? retVal = timespanValue.GetTimeValueByType(durationType);
			if (retVal.HasValue)
			{
				return retVal.Value;
			}

			return 0;
		}

		/// <summary>
		/// Two-column Name/Value table. Calculate fills it with Mean, Standard Deviation, Median
		/// and Skewness, while empty results leave it with no rows.
		/// </summary>
		private static DataTable CreateStatsTable()
		{
			var retVal = new DataTable("Statistics");
			retVal.Columns.Add("Name", typeof(string));
			retVal.Columns.Add("Value", typeof(double));
			return retVal;
		}

		/// <summary>
		/// Wraps an existing validation result unchanged, keeping its messages. The same two empty
		/// tables are returned so consumers always receive the histogram table and the statistics
		/// table.
		/// </summary>
		private CalculatorOutputHistogram EmptyResult(CalculatorResult result)
		{
			var table = CreateHistogramTable();

			var statsTable = CreateStatsTable();
			var tableList = new[] { table, statsTable };

			var finalResult = new CalculatorOutputHistogram()
			{
				OperatorName = this.GetType().Name ?? "",
				Tables = tableList,
				Histogram = null,
				Result = result,
				RemovedCaseView = null,
			};

			return finalResult;
		}

		/// <summary>
		/// Builds a fresh result of the given type carrying one message and an optional exception.
		/// Histogram is null and both tables are empty.
		/// </summary>
		private CalculatorOutputHistogram EmptyResult(BlockResultTypeEnum resultType, string message, Exception exception = null)
		{
			var table = CreateHistogramTable();
			var statsTable = CreateStatsTable();
			var tableList = new[] { table, statsTable };

			var finalResult = new CalculatorOutputHistogram()
			{
				OperatorName = this.GetType().Name ?? "",
				Tables = tableList,
				Histogram = null,
				RemovedCaseView = null,
				Result = new CalculatorResult(resultType)
			};

			finalResult.Result.AddMessage(message);
			finalResult.Result.Exception = exception;

			return finalResult;
		}

		/// <summary>
		/// Schema shared by real and empty results. Column names come from the public constants,
		/// and captions are the display text.
		/// </summary>
		private static DataTable CreateHistogramTable()
		{
			var retVal = new DataTable("Histogram");
			retVal.Columns.Add(new DataColumn() { ColumnName = FromValue, DataType = typeof(double), Caption = "From Value" });
			retVal.Columns.Add(new DataColumn() { ColumnName = ToValue, DataType = typeof(double), Caption = "To Value" });
			retVal.Columns.Add(new DataColumn() { ColumnName = Label, DataType = typeof(string), Caption = Label });
			retVal.Columns.Add(new DataColumn() { ColumnName = Count, DataType = typeof(double), Caption = Count });
			return retVal;
		}

		/// <summary>
		/// Uses " - " when the histogram minimum is non-negative and " to " otherwise, so a
		/// negative range reads "-5 to 0" instead of "-5 - 0". Whether prevValue is whole chooses
		/// the format for both numbers, so a lower bound 0 with an upper bound 2.4 reads "0 - 2".
		/// </summary>
		private static string GenerateLabel(HistogramBins histogram, double prevValue, double binValue)
		{
			if (histogram.MinValue >= 0)
			{
				if (prevValue.IsInt())
				{
					return $"{prevValue:0} - {binValue:0}";
				}
				else
				{
					return $"{prevValue:0.0} - {binValue:0.0}";
				}
			}
			else
			{
				if (prevValue.IsInt())
				{
					return $"{prevValue:0} to {binValue:0}";
				}
				else
				{
					return $"{prevValue:0.0} to {binValue:0.0}";
				}
			}
		}

		/// <summary>
		/// The format is chosen by BinWidth, not by MaxValue, and the int cast truncates. For
		/// example, width 2 with MaxValue 12.7 yields "&gt; 12".
		/// </summary>
		private static string GenerateEndLabel(HistogramBins histogram)
		{
			if (histogram.BinWidth.IsInt())
			{
				return $"> {(int)histogram.MaxValue}";
			}
			else
			{
				return $"> {histogram.MaxValue:0.0}";
			}
		}

		/// <summary>
		/// Mirrors GenerateEndLabel for the underflow row. With an integral BinWidth, a MinValue of
		/// 3.9 prints as "&lt; 3".
		/// </summary>
		private static string GenerateStartLabel(HistogramBins histogram)
		{
			if (histogram.BinWidth.IsInt())
			{
				return $"< {(int)histogram.MinValue}";
			}
			else
			{
				return $"< {histogram.MinValue:0.0}";
			}
		}

		/// <summary>
		/// Writes by position, so the name must be the string column and the value the double
		/// column.
		/// </summary>
		private static void AddStatsRow(DataTable table, string name, double value)
		{
			var row = table.NewRow();
			row[0] = name;
			row[1] = value;
			table.Rows.Add(row);
		}

		/// <summary>
		/// The four named columns must exist, which means the table must come from
		/// CreateHistogramTable.
		/// </summary>
		private static void AddRow(DataTable table, double fromValue, double toValue, string label, double value)
		{
			var row = table.NewRow();
			row[FromValue] = fromValue;
			row[ToValue] = toValue;
			row[Label] = label;
			row[Count] = value;
			table.Rows.Add(row);
		}

		/// <summary>
		/// Serializes the whole object with ValdetorJson. LoadSettingsFromText is its counterpart,
		/// and ValidateAndSuggest depends on the pair to clone settings.
		/// </summary>
		public String SaveSettingsToString()
		{
			var retVal = ValdetorJson.SerializeObject(this);
			return retVal;
		}

		public void LoadSettingsFromText(string text)
		{
			// Newtonsoft returns null for a "null" text, in which case this instance is left
			// unchanged.
			var operatorCalculateFilterResult = JsonConvert.DeserializeObject<CalculatorHistogram>(text);
			if (operatorCalculateFilterResult != null)
			{
				this.ColumnName = operatorCalculateFilterResult.ColumnName;
				this.NumberOfBins = operatorCalculateFilterResult.NumberOfBins;
				this.CalculationMode = operatorCalculateFilterResult.CalculationMode;
				this.MinValue = operatorCalculateFilterResult.MinValue;
				this.MaxValue = operatorCalculateFilterResult.MaxValue;
				this.TimespanDurationType = operatorCalculateFilterResult.TimespanDurationType;

				// Any Function outside these seven (Undefined included) is stored as CaseCount, so
				// a loaded instance never holds Undefined.
				if (operatorCalculateFilterResult.Function == EnumAggregateFunction.EventCount ||
					operatorCalculateFilterResult.Function == EnumAggregateFunction.CaseCount ||
					operatorCalculateFilterResult.Function == EnumAggregateFunction.Sum ||
					operatorCalculateFilterResult.Function == EnumAggregateFunction.Average ||
					operatorCalculateFilterResult.Function == EnumAggregateFunction.Max ||
					operatorCalculateFilterResult.Function == EnumAggregateFunction.Media ||
					operatorCalculateFilterResult.Function == EnumAggregateFunction.Min)
				{
					this.Function = operatorCalculateFilterResult.Function;
				}
				else
				{
					this.Function = EnumAggregateFunction.CaseCount;
				}

				// ValueActivityName and ActivitySelectionType are not copied by this method.
				this.ValueColumnName = operatorCalculateFilterResult.ValueColumnName;
				this.TimespanAggregateDurationType = operatorCalculateFilterResult.TimespanAggregateDurationType;
			}
		}

		/// <summary>
		/// Valid choices for ColumnName: numeric attributes plus timespans, taken from the case
		/// view.
		/// </summary>
		public static SuperColumn[] GetValidAttibuteColumns(SuperCaseView caseView)
		{
			return SuperLog.GetNumericAttributesIncludingTimespan(caseView);
		}

		/// <summary>
		/// Calculate and LoadSettingsFromText also accept EventCount and Average, which this list
		/// does not include.
		/// </summary>
		public static EnumAggregateFunction[] GetValidAggregateFunctions()
		{
			return new EnumAggregateFunction[]
			{
				EnumAggregateFunction.CaseCount,
				EnumAggregateFunction.Sum,
				EnumAggregateFunction.Max,
				EnumAggregateFunction.Media,
				EnumAggregateFunction.Min,
			};
		}

		/// <summary>
		/// Same source as GetValidAttibuteColumns, so any valid x column is also a valid value
		/// column.
		/// </summary>
		public static SuperColumn[] GetValidValueColumns(SuperCaseView caseView)
		{
			return SuperLog.GetNumericAttributesIncludingTimespan(caseView);
		}

		/// <summary>
		/// Returns the cases behind one histogram row. Equal from and to values mark the open-ended
		/// rows that Calculate writes: with isFirstBar the test is below toValue, otherwise at or
		/// above fromValue. Normal rows use the half-open range [from, to). For event-sourced
		/// columns a case is selected when any of its events matches. An unknown column gives a
		/// view built from the case table without the query.
		/// </summary>
		public SuperCaseView GetCasesSelectedByFromAndToValue(
			double fromValue,
			double toValue,
			SuperCaseView caseView,
			TimeSpanDurationTypeEnum timespanDurationType,
			bool isFirstBar = false)
		{
			IEnumerable<SuperCaseRow> query = null;

			var superColumn = caseView.Log.GetColumn(this.ColumnName);
			if (superColumn == null)
			{
				return new SuperCaseView(caseView.CaseTable);
			}
			else if (superColumn.Source == SourceEnum.Case)
			{
				if (superColumn.DataType == TypeEnum.TimeSpan)
				{
					// Timespans are compared after conversion with timespanDurationType, so
					// callers should pass the unit the histogram used, such as the result's
					// XDurationType. Otherwise the bounds are read in the wrong unit.
					if (fromValue == toValue)
					{
						if (isFirstBar)
						{
							query = from c in caseView.Rows
									let value = c.GetValue(this.ColumnName) as TimeSpan?
									where (value != null && IsTimeSpanBelowFromValue((TimeSpan)value, toValue, timespanDurationType))
									select c;
						}
						else
						{
							query = from c in caseView.Rows
									let value = c.GetValue(this.ColumnName) as TimeSpan?
									where (value != null && IsTimeSpanAboveOrEqualFromValue((TimeSpan)value, fromValue, timespanDurationType))
									select c;
						}
					}
					else
					{
						query = from c in caseView.Rows
								let value = c.GetValue(this.ColumnName) as TimeSpan?
								where (value != null && IsTimeSpanInRange((TimeSpan)value, fromValue, toValue, timespanDurationType))
								select c;
					}
				}
				else
				{
					if (fromValue == toValue)
					{
						if (isFirstBar)
						{
							query = from c in caseView.Rows
									let value = c.GetValue(this.ColumnName)
									where (value != null && value < toValue)
									select c;
						}
						else
						{
							query = from c in caseView.Rows
									let value = c.GetValue(this.ColumnName)
									where (value != null && value >= fromValue)
									select c;
						}
					}
					else
					{
						query = from c in caseView.Rows
								let value = c.GetValue(this.ColumnName)
								where (value != null && value >= fromValue && value < toValue)
								select c;
					}
				}
			}
			else if (superColumn.DataType == TypeEnum.TimeSpan)
			{
				if (fromValue == toValue)
				{
					if (isFirstBar)
					{
						query = from c in caseView.Rows
								where c.Events.Any(p =>
								{
									var value = (p.GetValue(this.ColumnName) as TimeSpan?);
									return (value != null && IsTimeSpanBelowFromValue((TimeSpan)value, toValue, timespanDurationType));
								})
								select c;
					}
					else
					{
						query = from c in caseView.Rows
								where c.Events.Any(p =>
								{
									var value = (p.GetValue(this.ColumnName) as TimeSpan?);
									return (value != null && IsTimeSpanAboveOrEqualFromValue((TimeSpan)value, fromValue, timespanDurationType));
								})
								select c;
					}
				}
				else
				{
					query = from c in caseView.Rows
							where c.Events.Any(p =>
							{
								var value = (p.GetValue(this.ColumnName) as TimeSpan?);
								return (value != null && IsTimeSpanInRange((TimeSpan)value, fromValue, toValue, timespanDurationType));
							})
							select c;
				}
			}
			else
			{
				if (fromValue == toValue)
				{
					if (isFirstBar)
					{
						query = from c in caseView.Rows
								where c.Events.Any(p =>
								{
									var value = (p.GetValue(this.ColumnName));
									return (value != null && value < toValue);
								})
								select c;
					}
					else
					{
						query = from c in caseView.Rows
								where c.Events.Any(p =>
								{
									var value = (p.GetValue(this.ColumnName));
									return (value != null && value >= fromValue);
								})
								select c;
					}
				}
				else
				{
					query = from c in caseView.Rows
							where c.Events.Any(p =>
							{
								var value = (p.GetValue(this.ColumnName));
								return (value != null && value >= fromValue && value < toValue);
							})
							select c;
				}
			}

			return new SuperCaseView(caseView.CaseTable, query);
		}

		/// <summary>
		/// Half-open test in the given unit. A timespan that cannot be converted is never in range.
		/// </summary>
		private static bool IsTimeSpanInRange(TimeSpan value, double fromValue, double toValue, TimeSpanDurationTypeEnum timespanDurationType)
		{
			var testValue = value.GetTimeValueByType(timespanDurationType);
			if (testValue != null)
			{
				return (testValue >= fromValue && testValue < toValue);
			}

			return false;
		}

		/// <summary>
		/// Used for the overflow row. A value that cannot be converted is excluded.
		/// </summary>
		private static bool IsTimeSpanAboveOrEqualFromValue(TimeSpan value, double fromValue, TimeSpanDurationTypeEnum timespanDurationType)
		{
			var testValue = value.GetTimeValueByType(timespanDurationType);
			if (testValue != null)
			{
				return (testValue >= fromValue);
			}

			return false;
		}

		/// <summary>
		/// Used for the underflow row. The bound passed in is toValue, which equals fromValue for
		/// that row, and a value that cannot be converted is excluded.
		/// </summary>
		private static bool IsTimeSpanBelowFromValue(TimeSpan value, double fromValue, TimeSpanDurationTypeEnum timespanDurationType)
		{
			var testValue = value.GetTimeValueByType(timespanDurationType);
			if (testValue != null)
			{
				return (testValue < fromValue);
			}

			return false;
		}
	}
}
