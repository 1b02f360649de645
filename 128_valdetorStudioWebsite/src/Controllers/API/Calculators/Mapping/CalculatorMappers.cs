/*
 * Translates calculator settings between the web API's DTO objects and the configuration strings
 * that engine calculators save and load. Each To...Configuration extension null-checks its DTO,
 * builds a fresh engine calculator, copies the DTO's fields onto it and returns
 * SaveSettingsToString, so the calculator class, not this code, decides the string format. Each
 * From...Configuration method builds a default calculator and loads the string into it only when
 * the string has visible characters. It then reads the calculator's properties into a new DTO,
 * often turning null text into an empty string. The methods share no state and can be called in
 * any order; a value survives a round trip only if the calculator's save and load both keep it.
 */
using System;
using BusinessCausalAnalysis = valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis.CalculatorCausalAnalysis;
using BusinessDecisionTree = valdetor.Engine.FilterAndCalculator.Calculator.AI.CalculatorDecisionTree;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculator.Count;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Calculator.Process;
using valdetor.Engine.FilterAndCalculator.Calculator.ReWork;
using BusinessActivityInfo = valdetor.Engine.FilterAndCalculator.Calculators.CalculatorActivityInfo;
using CalculatorCaseFrequencyByFirstEvent = valdetor.Engine.FilterAndCalculator.Calculators.CalculatorCaseFrequencyByFirstEvent;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Calculator.Sales;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;
using CalculatorDuplicateInvoices = valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable.CalculatorDuplicateInvoices;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Mapping
{
	/// <summary>
	/// Holds one To/From pair per calculator kind, grouped in regions. The pairs are independent of
	/// each other, so a new calculator needs its own pair listing the same properties in both
	/// directions; a property copied on one side only is written but never read back, or read but
	/// never written.
	/// </summary>
	public static class CalculatorMappers
	{
		#region ReWork.Generic
		/// <summary>
		/// Converts a ReworkGenericDto to a configuration string.
		/// </summary>
		public static string ToReworkGenericConfiguration(this ReworkGenericDto dto)
		{
			// Rejects a null DTO with ArgumentNullException before any calculator is built; every
			// To method in this class starts with this check.
			ArgumentNullException.ThrowIfNull(dto);

			// No DTO field is copied here, so the returned string is whatever a freshly
			// constructed CalculatorReworkGeneric saves; the DTO only has to be non-null.
			var calculator = new CalculatorReworkGeneric();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ReworkGenericDto.
		/// </summary>
		public static ReworkGenericDto FromReworkGenericConfiguration(string configuration)
		{
			// Starting from a default calculator means a missing configuration still yields the
			// constructor's defaults rather than an error.
			var calculator = new CalculatorReworkGeneric();
			// Null, empty and whitespace-only text, for example "   ", skip loading entirely
			// instead of being handed to LoadSettingsFromText; every From method in this class
			// uses the same guard.
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new ReworkGenericDto();
		}
		#endregion

		#region Frequency.FrequencyByAttribute
		/// <summary>
		/// Converts a FrequencyByAttributeDto to a configuration string.
		/// </summary>
		public static string ToFrequencyByAttributeConfiguration(this FrequencyByAttributeDto dto)
		{
			// Only the column name is taken from the DTO; the null check still applies even though
			// the other pivot settings are fixed below.
			ArgumentNullException.ThrowIfNull(dto);

			// Frequency by attribute is stored as a two-column pivot whose first column comes from
			// the DTO. The second column is left null, and the Count aggregate, descending
			// category order, 50-category cap and AllowNull are fixed here, so callers cannot
			// change them through this DTO.
			var calculator = new CalculatorPivotTwoColumns
			{
				ColumnName1 = dto.ColumnName,
				ColumnName2 = null,
				Function = valdetor.Engine.SuperMath.EnumAggregateFunction.Count,
				CategoryOrdering = valdetor.Engine.FilterAndCalculator.Calculator.Advanced.EnumOrdering.Descending,
				MaxCategories = 50,
				AllowNull = true
			};
			// Properties not set in the initializer keep the values the CalculatorPivotTwoColumns
			// constructor gave them when the settings are saved.
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a FrequencyByAttributeDto.
		/// </summary>
		public static FrequencyByAttributeDto FromFrequencyByAttributeConfiguration(string configuration)
		{
			// The same pivot calculator type is used for reading, so a string written by the
			// method above loads back into matching properties.
			var calculator = new CalculatorPivotTwoColumns();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Only ColumnName1 is read back, with null turned into an empty string. The fixed
			// pivot settings written above are not part of the DTO, so they are neither shown to
			// nor editable by the caller.
			return new FrequencyByAttributeDto
			{
				ColumnName = calculator.ColumnName1 ?? string.Empty
			};
		}
		#endregion

		#region Statistics.Histogram
		/// <summary>
		/// Converts a HistogramDto to a configuration string.
		/// </summary>
		public static string ToHistogramConfiguration(this HistogramDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// MinValue and MaxValue are nullable on the DTO but stored on the calculator as plain
			// numbers, so a missing bound becomes 0; for example MinValue null and MaxValue 100
			// are saved as 0 and 100.
			var calculator = new CalculatorHistogram
			{
				ColumnName = dto.ColumnName,
				NumberOfBins = dto.NumberOfBins,
				CalculationMode = dto.CalculationMode,
				MinValue = dto.MinValue ?? 0,
				MaxValue = dto.MaxValue ?? 0,
				TimespanDurationType = dto.TimespanDurationType,
				ValueColumnName = dto.ValueColumnName,
				Function = dto.Function,
				ValueActivityName = dto.ValueActivityName,
				ActivitySelectionType = dto.ActivitySelectionType,
				TimespanAggregateDurationType = dto.TimespanAggregateDurationType
			};
			// The remaining histogram settings, including both duration types and the activity
			// selection, are saved exactly as the DTO gave them.
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a HistogramDto.
		/// </summary>
		public static HistogramDto FromHistogramConfiguration(string configuration)
		{
			var calculator = new CalculatorHistogram();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// The bounds are read back as plain numbers, so a DTO written with null bounds returns
			// 0 for both. Only ColumnName is coalesced to empty text; ValueColumnName and
			// ValueActivityName can come back null.
			return new HistogramDto
			{
				ColumnName = calculator.ColumnName ?? string.Empty,
				NumberOfBins = calculator.NumberOfBins,
				CalculationMode = calculator.CalculationMode,
				MinValue = calculator.MinValue,
				MaxValue = calculator.MaxValue,
				TimespanDurationType = calculator.TimespanDurationType,
				ValueColumnName = calculator.ValueColumnName,
				Function = calculator.Function,
				ValueActivityName = calculator.ValueActivityName,
				ActivitySelectionType = calculator.ActivitySelectionType,
				TimespanAggregateDurationType = calculator.TimespanAggregateDurationType
			};
		}
		#endregion

		#region Performance.MainDurationPairs
		/// <summary>
		/// Converts a MainDurationPairsDto to a configuration string.
		/// </summary>
		public static string ToMainDurationPairsConfiguration(this MainDurationPairsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Five thresholds and limits are copied one to one with no range checks, so values
			// such as a negative MaxVariants reach the calculator as given.
			var calculator = new CalculatorMainDurationPairs
			{
				MinimumActivityCaseFrequency = dto.MinimumActivityCaseFrequency,
				PercentVariantCaseCoverage = dto.PercentVariantCaseCoverage,
				MaxVariants = dto.MaxVariants,
				FollowMethod = dto.FollowMethod,
				MinimumPairCasePercent = dto.MinimumPairCasePercent
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a MainDurationPairsDto.
		/// </summary>
		public static MainDurationPairsDto FromMainDurationPairsConfiguration(string configuration)
		{
			var calculator = new CalculatorMainDurationPairs();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Reads back the same five properties written by ToMainDurationPairsConfiguration, so
			// the pair round-trips whatever the calculator saves.
			return new MainDurationPairsDto
			{
				MinimumActivityCaseFrequency = calculator.MinimumActivityCaseFrequency,
				PercentVariantCaseCoverage = calculator.PercentVariantCaseCoverage,
				MaxVariants = calculator.MaxVariants,
				FollowMethod = calculator.FollowMethod,
				MinimumPairCasePercent = calculator.MinimumPairCasePercent
			};
		}
		#endregion

		#region Advanced.RateOverTime
		/// <summary>
		/// Converts a RateOverTimeDto to a configuration string.
		/// </summary>
		public static string ToRateOverTimeConfiguration(this RateOverTimeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The scalar settings are set in the initializer. The optional attribute filter is
			// applied afterwards because it is written into the calculator's own AttributeFilter
			// object field by field rather than replaced as a whole.
			var calculator = new CalculatorRateOverTime
			{
				DateAttributeName = dto.DateAttributeName,
				DateActivityName = dto.DateActivityName,
				ActivitySelectionType = dto.ActivitySelectionType,
				OverTimePeriod = dto.OverTimePeriod,
				Function = dto.Function,
				ValueColumnName = dto.ValueColumnName
			};

			// A null filter on the DTO leaves the calculator's filter in its constructed state. A
			// non-null one has each field copied, which relies on the calculator exposing a
			// non-null AttributeFilter right after construction.
			if (dto.AttributeFilter != null)
			{
				calculator.AttributeFilter.ColumnName = dto.AttributeFilter.ColumnName;
				calculator.AttributeFilter.CompareMethod = dto.AttributeFilter.CompareMethod;
				// The compare value, compare array and both range bounds pass through
				// FilterMappers.UnwrapJsonElement or UnwrapJsonElementArray before being stored.
				// Column name, compare method, units, activity name and RemoveFilter are copied as
				// they are.
				calculator.AttributeFilter.CompareValue = FilterMappers.UnwrapJsonElement(dto.AttributeFilter.CompareValue);
				calculator.AttributeFilter.CompareArray = FilterMappers.UnwrapJsonElementArray(dto.AttributeFilter.CompareArray);
				calculator.AttributeFilter.LowerValue = FilterMappers.UnwrapJsonElement(dto.AttributeFilter.LowerValue);
				calculator.AttributeFilter.UpperValue = FilterMappers.UnwrapJsonElement(dto.AttributeFilter.UpperValue);
				calculator.AttributeFilter.TimeSpanUnits = dto.AttributeFilter.TimeSpanUnits;
				calculator.AttributeFilter.ActivityNameIfEventAttribute = dto.AttributeFilter.ActivityNameIfEventAttribute;
				calculator.AttributeFilter.RemoveFilter = dto.AttributeFilter.RemoveFilter;
			}

			// The attribute filter, when given, is saved as part of the same string as the date
			// and period settings.
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a RateOverTimeDto.
		/// </summary>
		public static RateOverTimeDto FromRateOverTimeConfiguration(string configuration)
		{
			var calculator = new CalculatorRateOverTime();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Stays null unless the loaded filter names a column. For example, a filter saved with
			// an empty ColumnName comes back as AttributeFilter = null, and its compare method and
			// values are not returned.
			FilterAttributeDto attributeFilterDto = null;
			var filter = calculator.AttributeFilter;
			if (filter != null && !string.IsNullOrEmpty(filter.ColumnName))
			{
				// CompareArray, LowerValue and UpperValue are copied to the DTO as well, so a read
				// followed by a write through this pair keeps them.
				attributeFilterDto = new FilterAttributeDto
				{
					ColumnName = filter.ColumnName ?? string.Empty,
					CompareMethod = filter.CompareMethod,
					CompareValue = filter.CompareValue,
					CompareArray = filter.CompareArray,
					LowerValue = filter.LowerValue,
					UpperValue = filter.UpperValue,
					TimeSpanUnits = filter.TimeSpanUnits,
					ActivityNameIfEventAttribute = filter.ActivityNameIfEventAttribute,
					RemoveFilter = filter.RemoveFilter
				};
			}

			// The date, period, function and value settings are returned as loaded, without
			// turning nulls into empty text.
			return new RateOverTimeDto
			{
				DateAttributeName = calculator.DateAttributeName,
				DateActivityName = calculator.DateActivityName,
				ActivitySelectionType = calculator.ActivitySelectionType,
				OverTimePeriod = calculator.OverTimePeriod,
				Function = calculator.Function,
				ValueColumnName = calculator.ValueColumnName,
				AttributeFilter = attributeFilterDto
			};
		}
		#endregion

		#region Advanced.CasesByCategoryOverTime
		/// <summary>
		/// Converts a CasesByCategoryOverTimeDto to a configuration string.
		/// </summary>
		public static string ToCasesByCategoryOverTimeConfiguration(this CasesByCategoryOverTimeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Fourteen settings are copied one to one, including category ordering and limits, the
			// automatic duration switch and the filter list settings; nothing is validated here.
			var calculator = new CalculatorCasesByCategoryOverTime
			{
				CategoryColumnName = dto.CategoryColumnName,
				DateAttributeName = dto.DateAttributeName,
				DateActivityName = dto.DateActivityName,
				ActivitySelectionType = dto.ActivitySelectionType,
				OverTimePeriod = dto.OverTimePeriod,
				MaxTimePeriods = dto.MaxTimePeriods,
				Function = dto.Function,
				ValueColumnName = dto.ValueColumnName,
				TimespanAggregateDurationType = dto.TimespanAggregateDurationType,
				AutomaticDurationCalculation = dto.AutomaticDurationCalculation,
				MinimumRate = dto.MinimumRate,
				CategoryOrdering = dto.CategoryOrdering,
				MaxCategories = dto.MaxCategories,
				FilterListSettings = dto.FilterListSettings
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a CasesByCategoryOverTimeDto.
		/// </summary>
		public static CasesByCategoryOverTimeDto FromCasesByCategoryOverTimeConfiguration(string configuration)
		{
			var calculator = new CalculatorCasesByCategoryOverTime();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Reads back the fourteen properties written above. Only CategoryColumnName is
			// coalesced, so DateAttributeName, DateActivityName and ValueColumnName can come back
			// null.
			return new CasesByCategoryOverTimeDto
			{
				CategoryColumnName = calculator.CategoryColumnName ?? string.Empty,
				DateAttributeName = calculator.DateAttributeName,
				DateActivityName = calculator.DateActivityName,
				ActivitySelectionType = calculator.ActivitySelectionType,
				OverTimePeriod = calculator.OverTimePeriod,
				MaxTimePeriods = calculator.MaxTimePeriods,
				Function = calculator.Function,
				ValueColumnName = calculator.ValueColumnName,
				TimespanAggregateDurationType = calculator.TimespanAggregateDurationType,
				AutomaticDurationCalculation = calculator.AutomaticDurationCalculation,
				MinimumRate = calculator.MinimumRate,
				CategoryOrdering = calculator.CategoryOrdering,
				MaxCategories = calculator.MaxCategories,
				FilterListSettings = calculator.FilterListSettings
			};
		}
		#endregion

		#region AI.DecisionTree
		/// <summary>
		/// Converts a DecisionTreeDto to a configuration string.
		/// </summary>
		public static string ToDecisionTreeConfiguration(this DecisionTreeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// A null InputColumnNames becomes an empty array, so this path never hands the
			// calculator a null list; for example a DTO with AutoInput true and no names saves an
			// empty list.
			var calculator = new BusinessDecisionTree
			{
				InputColumnNames = dto.InputColumnNames ?? Array.Empty<string>(),
				AutoInput = dto.AutoInput,
				MinPercent = dto.MinPercent,
				MinCaseCount = dto.MinCaseCount,
				LikelihoodIncreaseThreshold = dto.LikelihoodIncreaseThreshold,
				PercentExplainedThreshold = dto.PercentExplainedThreshold,
				MaximumRootCauses = dto.MaximumRootCauses,
				CategoryPercentThreshold = dto.CategoryPercentThreshold,
				OutcomeName = dto.OutcomeName,
				NumberOfFilters = dto.NumberOfFilters,
				FilterListSettings = dto.FilterListSettings
			};
			// The thresholds, root-cause limit, outcome name and filter settings are saved as
			// given.
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a DecisionTreeDto.
		/// </summary>
		public static DecisionTreeDto FromDecisionTreeConfiguration(string configuration)
		{
			var calculator = new BusinessDecisionTree();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// InputColumnNames is read back without coalescing, so whether it is null depends on
			// what the calculator holds after loading. OutcomeName alone gets the empty-string
			// fallback.
			return new DecisionTreeDto
			{
				InputColumnNames = calculator.InputColumnNames,
				AutoInput = calculator.AutoInput,
				MinPercent = calculator.MinPercent,
				MinCaseCount = calculator.MinCaseCount,
				LikelihoodIncreaseThreshold = calculator.LikelihoodIncreaseThreshold,
				PercentExplainedThreshold = calculator.PercentExplainedThreshold,
				MaximumRootCauses = calculator.MaximumRootCauses,
				CategoryPercentThreshold = calculator.CategoryPercentThreshold,
				OutcomeName = calculator.OutcomeName ?? string.Empty,
				NumberOfFilters = calculator.NumberOfFilters,
				FilterListSettings = calculator.FilterListSettings
			};
		}
		#endregion

		#region AI.CausalAnalysis
		/// <summary>
		/// Converts a CausalAnalysisDto to a configuration string.
		/// </summary>
		public static string ToCausalAnalysisConfiguration(this CausalAnalysisDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Unlike the decision-tree mapping, InputColumnNames is passed through unchanged, so a
			// null list on the DTO reaches the calculator as null.
			var calculator = new BusinessCausalAnalysis
			{
				InputColumnNames = dto.InputColumnNames,
				AutoInput = dto.AutoInput,
				BeamWidth = dto.BeamWidth,
				MaxDepth = dto.MaxDepth,
				MinCoverageCases = dto.MinCoverageCases,
				MinCoverageFraction = dto.MinCoverageFraction,
				MinLift = dto.MinLift,
				FdrAlpha = dto.FdrAlpha,
				MaxReturned = dto.MaxReturned,
				RedundancyJaccard = dto.RedundancyJaccard,
				SamplingThreshold = dto.SamplingThreshold,
				OutcomeName = dto.OutcomeName,
				NumberOfFilters = dto.NumberOfFilters,
				FilterListSettings = dto.FilterListSettings
			};
			// The beam search width and depth, the coverage, lift and FdrAlpha thresholds and the
			// redundancy and sampling settings are saved without range checks.
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a CausalAnalysisDto.
		/// </summary>
		public static CausalAnalysisDto FromCausalAnalysisConfiguration(string configuration)
		{
			var calculator = new BusinessCausalAnalysis();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Returns all fourteen settings as loaded, with only OutcomeName turned into empty
			// text when it is null.
			return new CausalAnalysisDto
			{
				InputColumnNames = calculator.InputColumnNames,
				AutoInput = calculator.AutoInput,
				BeamWidth = calculator.BeamWidth,
				MaxDepth = calculator.MaxDepth,
				MinCoverageCases = calculator.MinCoverageCases,
				MinCoverageFraction = calculator.MinCoverageFraction,
				MinLift = calculator.MinLift,
				FdrAlpha = calculator.FdrAlpha,
				MaxReturned = calculator.MaxReturned,
				RedundancyJaccard = calculator.RedundancyJaccard,
				SamplingThreshold = calculator.SamplingThreshold,
				OutcomeName = calculator.OutcomeName ?? string.Empty,
				NumberOfFilters = calculator.NumberOfFilters,
				FilterListSettings = calculator.FilterListSettings
			};
		}
		#endregion

		#region Count.CaseCount
		/// <summary>
		/// Converts a CaseCountDto to a configuration string.
		/// </summary>
		public static string ToCaseCountConfiguration(this CaseCountDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// As with the rework mapping, no DTO field is copied; the string holds the defaults of
			// a new CalculatorCaseCount.
			var calculator = new CalculatorCaseCount();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a CaseCountDto.
		/// </summary>
		public static CaseCountDto FromCaseCountConfiguration(string configuration)
		{
			// Whitespace-only or missing text leaves this calculator at its defaults, the same as
			// any other From method.
			var calculator = new CalculatorCaseCount();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new CaseCountDto();
		}
		#endregion

		#region Count.EventCount
		/// <summary>
		/// Converts an EventCountDto to a configuration string.
		/// </summary>
		public static string ToEventCountConfiguration(this EventCountDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The DTO only has to be non-null; the saved string comes from a default
			// CalculatorEventCount.
			var calculator = new CalculatorEventCount();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an EventCountDto.
		/// </summary>
		public static EventCountDto FromEventCountConfiguration(string configuration)
		{
			var calculator = new CalculatorEventCount();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new EventCountDto();
		}
		#endregion

		#region Info.LastExtractionDateTime
		/// <summary>
		/// Converts a LastExtractionDateTimeDto to a configuration string.
		/// </summary>
		public static string ToLastExtractionDateTimeConfiguration(this LastExtractionDateTimeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The saved string is that of a default CalculatorLastExtractionDateTime; nothing is
			// read from the DTO beyond the null check.
			var calculator = new CalculatorLastExtractionDateTime();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a LastExtractionDateTimeDto.
		/// </summary>
		public static LastExtractionDateTimeDto FromLastExtractionDateTimeConfiguration(string configuration)
		{
			var calculator = new CalculatorLastExtractionDateTime();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new LastExtractionDateTimeDto();
		}
		#endregion

		#region Info.ActivityInfo
		/// <summary>
		/// Converts an ActivityInfoDto to a configuration string.
		/// </summary>
		public static string ToActivityInfoConfiguration(this ActivityInfoDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// BusinessActivityInfo is the using alias, declared at the top of the file, for the
			// CalculatorActivityInfo type in the Calculators namespace; the saved string holds its
			// defaults.
			var calculator = new BusinessActivityInfo();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an ActivityInfoDto.
		/// </summary>
		public static ActivityInfoDto FromActivityInfoConfiguration(string configuration)
		{
			// Uses the same alias as the write side, so both directions work on the same
			// calculator type.
			var calculator = new BusinessActivityInfo();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new ActivityInfoDto();
		}
		#endregion

		#region Info.ColumnInfo
		/// <summary>
		/// Converts a ColumnInfoDto to a configuration string.
		/// </summary>
		public static string ToColumnInfoConfiguration(this ColumnInfoDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// No settings are copied; a default CalculatorColumnInfo is saved.
			var calculator = new CalculatorColumnInfo();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ColumnInfoDto.
		/// </summary>
		public static ColumnInfoDto FromColumnInfoConfiguration(string configuration)
		{
			var calculator = new CalculatorColumnInfo();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new ColumnInfoDto();
		}
		#endregion

		#region Info.DataInformation
		/// <summary>
		/// Converts a DataInformationDto to a configuration string.
		/// </summary>
		public static string ToDataInformationConfiguration(this DataInformationDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// No settings are copied; a default CalculatorDataInformation is saved.
			var calculator = new CalculatorDataInformation();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a DataInformationDto.
		/// </summary>
		public static DataInformationDto FromDataInformationConfiguration(string configuration)
		{
			var calculator = new CalculatorDataInformation();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new DataInformationDto();
		}
		#endregion

		#region SingleValue.AttributeAverage
		/// <summary>
		/// Converts an AttributeAverageDto to a configuration string.
		/// </summary>
		public static string ToAttributeAverageConfiguration(this AttributeAverageDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Only the attribute column name is configurable for this single-value calculator, and
			// it is copied even when null.
			var calculator = new CalculatorAttributeAverage
			{
				AttributeColumnName = dto.AttributeColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an AttributeAverageDto.
		/// </summary>
		public static AttributeAverageDto FromAttributeAverageConfiguration(string configuration)
		{
			var calculator = new CalculatorAttributeAverage();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null column name comes back as empty text, so a DTO built from a blank
			// configuration has AttributeColumnName "" unless the calculator's constructor sets
			// another value.
			return new AttributeAverageDto
			{
				AttributeColumnName = calculator.AttributeColumnName ?? string.Empty
			};
		}
		#endregion

		#region SingleValue.AttributeMax
		/// <summary>
		/// Converts an AttributeMaxDto to a configuration string.
		/// </summary>
		public static string ToAttributeMaxConfiguration(this AttributeMaxDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Mirrors the average mapping: the one column name is the whole configuration.
			var calculator = new CalculatorAttributeMax
			{
				AttributeColumnName = dto.AttributeColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an AttributeMaxDto.
		/// </summary>
		public static AttributeMaxDto FromAttributeMaxConfiguration(string configuration)
		{
			var calculator = new CalculatorAttributeMax();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Null becomes an empty string here too, so callers always receive a non-null column
			// name.
			return new AttributeMaxDto
			{
				AttributeColumnName = calculator.AttributeColumnName ?? string.Empty
			};
		}
		#endregion

		#region SingleValue.AttributeMin
		/// <summary>
		/// Converts an AttributeMinDto to a configuration string.
		/// </summary>
		public static string ToAttributeMinConfiguration(this AttributeMinDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Same single-column shape as the average and max mappings, on CalculatorAttributeMin.
			var calculator = new CalculatorAttributeMin
			{
				AttributeColumnName = dto.AttributeColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an AttributeMinDto.
		/// </summary>
		public static AttributeMinDto FromAttributeMinConfiguration(string configuration)
		{
			var calculator = new CalculatorAttributeMin();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Null becomes an empty string, so callers always receive a non-null column name.
			return new AttributeMinDto
			{
				AttributeColumnName = calculator.AttributeColumnName ?? string.Empty
			};
		}
		#endregion

		#region SingleValue.AttributeMedian
		/// <summary>
		/// Converts an AttributeMedianDto to a configuration string.
		/// </summary>
		public static string ToAttributeMedianConfiguration(this AttributeMedianDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Same single-column shape, on CalculatorAttributeMedian; the column name is copied
			// even when null.
			var calculator = new CalculatorAttributeMedian
			{
				AttributeColumnName = dto.AttributeColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an AttributeMedianDto.
		/// </summary>
		public static AttributeMedianDto FromAttributeMedianConfiguration(string configuration)
		{
			var calculator = new CalculatorAttributeMedian();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Null becomes an empty string, so callers always receive a non-null column name.
			return new AttributeMedianDto
			{
				AttributeColumnName = calculator.AttributeColumnName ?? string.Empty
			};
		}
		#endregion

		#region CaseFrequencyByFirstEvent
		/// <summary>
		/// Converts a CaseFrequencyByFirstEventDto to a configuration string.
		/// </summary>
		public static string ToCaseFrequencyByFirstEventConfiguration(this CaseFrequencyByFirstEventDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// CalculatorCaseFrequencyByFirstEvent resolves through the using alias at the top of
			// the file to the type in the Calculators namespace.
			var calculator = new CalculatorCaseFrequencyByFirstEvent
			{
				EventColumnName = dto.EventColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a CaseFrequencyByFirstEventDto.
		/// </summary>
		public static CaseFrequencyByFirstEventDto FromCaseFrequencyByFirstEventConfiguration(string configuration)
		{
			var calculator = new CalculatorCaseFrequencyByFirstEvent();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null event column comes back as empty text.
			return new CaseFrequencyByFirstEventDto
			{
				EventColumnName = calculator.EventColumnName ?? string.Empty
			};
		}
		#endregion

		#region CaseFrequencyByLastEvent
		/// <summary>
		/// Converts a CaseFrequencyByLastEventDto to a configuration string.
		/// </summary>
		public static string ToCaseFrequencyByLastEventConfiguration(this CaseFrequencyByLastEventDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The event column name is the only setting stored.
			var calculator = new CalculatorCaseFrequencyByLastEvent
			{
				EventColumnName = dto.EventColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a CaseFrequencyByLastEventDto.
		/// </summary>
		public static CaseFrequencyByLastEventDto FromCaseFrequencyByLastEventConfiguration(string configuration)
		{
			var calculator = new CalculatorCaseFrequencyByLastEvent();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null event column comes back as empty text.
			return new CaseFrequencyByLastEventDto
			{
				EventColumnName = calculator.EventColumnName ?? string.Empty
			};
		}
		#endregion

		#region EndsWithFrequency
		/// <summary>
		/// Converts an EndsWithFrequencyDto to a configuration string.
		/// </summary>
		public static string ToEndsWithFrequencyConfiguration(this EndsWithFrequencyDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The column name is the only setting stored for ends-with frequency.
			var calculator = new CalculatorEndsWithFrequency
			{
				ColumnName = dto.ColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an EndsWithFrequencyDto.
		/// </summary>
		public static EndsWithFrequencyDto FromEndsWithFrequencyConfiguration(string configuration)
		{
			var calculator = new CalculatorEndsWithFrequency();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null column name comes back as empty text.
			return new EndsWithFrequencyDto
			{
				ColumnName = calculator.ColumnName ?? string.Empty
			};
		}
		#endregion

		#region StartsWithFrequency
		/// <summary>
		/// Converts a StartsWithFrequencyDto to a configuration string.
		/// </summary>
		public static string ToStartsWithFrequencyConfiguration(this StartsWithFrequencyDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The column name is the only setting stored for starts-with frequency.
			var calculator = new CalculatorStartsWithFrequency
			{
				ColumnName = dto.ColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a StartsWithFrequencyDto.
		/// </summary>
		public static StartsWithFrequencyDto FromStartsWithFrequencyConfiguration(string configuration)
		{
			var calculator = new CalculatorStartsWithFrequency();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null column name comes back as empty text.
			return new StartsWithFrequencyDto
			{
				ColumnName = calculator.ColumnName ?? string.Empty
			};
		}
		#endregion

		#region EventFrequencyByDay
		/// <summary>
		/// Converts an EventFrequencyByDayDto to a configuration string.
		/// </summary>
		public static string ToEventFrequencyByDayConfiguration(this EventFrequencyByDayDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// No settings are copied; a default CalculatorEventFrequencyByDay is saved.
			var calculator = new CalculatorEventFrequencyByDay();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an EventFrequencyByDayDto.
		/// </summary>
		public static EventFrequencyByDayDto FromEventFrequencyByDayConfiguration(string configuration)
		{
			var calculator = new CalculatorEventFrequencyByDay();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new EventFrequencyByDayDto();
		}
		#endregion

		#region Durations.CaseDurations
		/// <summary>
		/// Converts a CaseDurationsDto to a configuration string.
		/// </summary>
		public static string ToCaseDurationsConfiguration(this CaseDurationsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Only the working-calendar switch is configurable, and it is copied unchanged in both
			// directions.
			var calculator = new CalculatorCaseDurations
			{
				UseWorkingCalendar = dto.UseWorkingCalendar
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a CaseDurationsDto.
		/// </summary>
		public static CaseDurationsDto FromCaseDurationsConfiguration(string configuration)
		{
			var calculator = new CalculatorCaseDurations();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new CaseDurationsDto
			{
				UseWorkingCalendar = calculator.UseWorkingCalendar
			};
		}
		#endregion

		#region Count.ActivityCountByPeriod
		/// <summary>
		/// Converts an ActivityCountByPeriodDto to a configuration string.
		/// </summary>
		public static string ToActivityCountByPeriodConfiguration(this ActivityCountByPeriodDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Only the duration type used to bucket activities by period is stored.
			var calculator = new CalculatorActivityCountByPeriod
			{
				TimeSpanDurationType = dto.TimeSpanDurationType
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an ActivityCountByPeriodDto.
		/// </summary>
		public static ActivityCountByPeriodDto FromActivityCountByPeriodConfiguration(string configuration)
		{
			var calculator = new CalculatorActivityCountByPeriod();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// The duration type is returned exactly as loaded, with no fallback.
			return new ActivityCountByPeriodDto
			{
				TimeSpanDurationType = calculator.TimeSpanDurationType
			};
		}
		#endregion

		#region Durations.TimeFromActivityToActivity
		/// <summary>
		/// Converts a TimeFromActivityToActivityDto to a configuration string.
		/// </summary>
		public static string ToTimeFromActivityToActivityConfiguration(this TimeFromActivityToActivityDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Seven settings are copied directly, including both selection types and SlowestCount;
			// there are no range checks here, so any validation is left to the calculator.
			var calculator = new CalculatorTimeFromActivityToActivity
			{
				ColumnName = dto.ColumnName,
				FromEventValue = dto.FromEventValue,
				ToEventValue = dto.ToEventValue,
				FromSelectionType = dto.FromSelectionType,
				ToSelectionType = dto.ToSelectionType,
				SlowestCount = dto.SlowestCount,
				UseWorkingCalendar = dto.UseWorkingCalendar
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a TimeFromActivityToActivityDto.
		/// </summary>
		public static TimeFromActivityToActivityDto FromTimeFromActivityToActivityConfiguration(string configuration)
		{
			var calculator = new CalculatorTimeFromActivityToActivity();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// The three text settings are coalesced to empty strings; the selection types,
			// SlowestCount and UseWorkingCalendar are returned as loaded.
			return new TimeFromActivityToActivityDto
			{
				ColumnName = calculator.ColumnName ?? string.Empty,
				FromEventValue = calculator.FromEventValue ?? string.Empty,
				ToEventValue = calculator.ToEventValue ?? string.Empty,
				FromSelectionType = calculator.FromSelectionType,
				ToSelectionType = calculator.ToSelectionType,
				SlowestCount = calculator.SlowestCount,
				UseWorkingCalendar = calculator.UseWorkingCalendar
			};
		}
		#endregion

		#region Durations.TimeToActivity
		/// <summary>
		/// Converts a TimeToActivityDto to a configuration string.
		/// </summary>
		public static string ToTimeToActivityConfiguration(this TimeToActivityDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Five settings are copied directly; this is the single-activity counterpart of the
			// activity-to-activity mapping above.
			var calculator = new CalculatorTimeToActivity
			{
				ColumnName = dto.ColumnName,
				EventValue = dto.EventValue,
				SelectionType = dto.SelectionType,
				SlowestCount = dto.SlowestCount,
				UseWorkingCalendar = dto.UseWorkingCalendar
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a TimeToActivityDto.
		/// </summary>
		public static TimeToActivityDto FromTimeToActivityConfiguration(string configuration)
		{
			var calculator = new CalculatorTimeToActivity();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// ColumnName and EventValue fall back to empty text; the selection type, SlowestCount
			// and calendar flag are returned as loaded.
			return new TimeToActivityDto
			{
				ColumnName = calculator.ColumnName ?? string.Empty,
				EventValue = calculator.EventValue ?? string.Empty,
				SelectionType = calculator.SelectionType,
				SlowestCount = calculator.SlowestCount,
				UseWorkingCalendar = calculator.UseWorkingCalendar
			};
		}
		#endregion

		#region Process.ProcessFollows
		/// <summary>
		/// Converts a ProcessFollowsDto to a configuration string.
		/// </summary>
		public static string ToProcessFollowsConfiguration(this ProcessFollowsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The legacy-map flag and the default number of top variants are the only settings
			// stored.
			var calculator = new CalculatorProcessFollows
			{
				IsLegacyMap = dto.IsLegacyMap,
				DefaultTopNVariants = dto.DefaultTopNVariants
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ProcessFollowsDto.
		/// </summary>
		public static ProcessFollowsDto FromProcessFollowsConfiguration(string configuration)
		{
			var calculator = new CalculatorProcessFollows();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Both values are returned as loaded, with no fallback.
			return new ProcessFollowsDto
			{
				IsLegacyMap = calculator.IsLegacyMap,
				DefaultTopNVariants = calculator.DefaultTopNVariants
			};
		}
		#endregion

		#region Process.ProcessMap
		/// <summary>
		/// Converts a ProcessMapDto to a configuration string.
		/// </summary>
		public static string ToProcessMapConfiguration(this ProcessMapDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Only the variant sort method is stored.
			var calculator = new CalculatorProcessMap
			{
				VariantSortMethod = dto.VariantSortMethod
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ProcessMapDto.
		/// </summary>
		public static ProcessMapDto FromProcessMapConfiguration(string configuration)
		{
			var calculator = new CalculatorProcessMap();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new ProcessMapDto
			{
				VariantSortMethod = calculator.VariantSortMethod
			};
		}
		#endregion

		#region Process.ProcessPerformanceMatrix
		/// <summary>
		/// Converts a ProcessPerformanceMatrixDto to a configuration string.
		/// </summary>
		public static string ToProcessPerformanceMatrixConfiguration(this ProcessPerformanceMatrixDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// PerformanceAttributeName is always copied, even when it is null.
			var calculator = new CalculatorProcessPerformanceMatrix
			{
				PerformanceAttributeName = dto.PerformanceAttributeName
			};
			// ConformanceIssueAttribute is set only when the DTO gives non-empty text, so null or
			// "" keeps the calculator's constructor default. For example, a DTO with
			// ConformanceIssueAttribute "" saves that default, and the From method then reports
			// the default instead of "".
			if (!string.IsNullOrEmpty(dto.ConformanceIssueAttribute))
			{
				calculator.ConformanceIssueAttribute = dto.ConformanceIssueAttribute;
			}
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ProcessPerformanceMatrixDto.
		/// </summary>
		public static ProcessPerformanceMatrixDto FromProcessPerformanceMatrixConfiguration(string configuration)
		{
			var calculator = new CalculatorProcessPerformanceMatrix();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Neither attribute is coalesced, so both may come back null.
			return new ProcessPerformanceMatrixDto
			{
				ConformanceIssueAttribute = calculator.ConformanceIssueAttribute,
				PerformanceAttributeName = calculator.PerformanceAttributeName
			};
		}
		#endregion

		#region Performance.ConcurrentActivities
		/// <summary>
		/// Converts a ConcurrentActivitiesDto to a configuration string.
		/// </summary>
		public static string ToConcurrentActivitiesConfiguration(this ConcurrentActivitiesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The minimum case-percent threshold and the self-loop switch are copied without range
			// checks.
			var calculator = new CalculatorConcurrentActivities
			{
				MinCasePercentThreshold = dto.MinCasePercentThreshold,
				IncludeSelfLoops = dto.IncludeSelfLoops
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ConcurrentActivitiesDto.
		/// </summary>
		public static ConcurrentActivitiesDto FromConcurrentActivitiesConfiguration(string configuration)
		{
			var calculator = new CalculatorConcurrentActivities();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Both values are returned as loaded.
			return new ConcurrentActivitiesDto
			{
				MinCasePercentThreshold = calculator.MinCasePercentThreshold,
				IncludeSelfLoops = calculator.IncludeSelfLoops
			};
		}
		#endregion

		#region Advanced.CaseOutcomeByCategory
		/// <summary>
		/// Converts a CaseOutcomeByCategoryDto to a configuration string.
		/// </summary>
		public static string ToCaseOutcomeByCategoryConfiguration(this CaseOutcomeByCategoryDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The category attribute name is the only setting stored for case outcome by category.
			var calculator = new CalculatorCaseOutcomeByCategory
			{
				AttributeName = dto.AttributeName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a CaseOutcomeByCategoryDto.
		/// </summary>
		public static CaseOutcomeByCategoryDto FromCaseOutcomeByCategoryConfiguration(string configuration)
		{
			var calculator = new CalculatorCaseOutcomeByCategory();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null attribute name comes back as empty text.
			return new CaseOutcomeByCategoryDto
			{
				AttributeName = calculator.AttributeName ?? string.Empty
			};
		}
		#endregion

		#region Advanced.DuplicateCases
		/// <summary>
		/// Converts a DuplicateCasesDto to a configuration string.
		/// </summary>
		public static string ToDuplicateCasesConfiguration(this DuplicateCasesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// ColumnNames and MaxRows are copied without checks, so a null list or a zero row cap
			// is passed to the calculator as given.
			var calculator = new CalculatorDuplicateCases
			{
				ColumnNames = dto.ColumnNames,
				MaxRows = dto.MaxRows
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a DuplicateCasesDto.
		/// </summary>
		public static DuplicateCasesDto FromDuplicateCasesConfiguration(string configuration)
		{
			var calculator = new CalculatorDuplicateCases();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// The column list is not coalesced, so it may come back null.
			return new DuplicateCasesDto
			{
				ColumnNames = calculator.ColumnNames,
				MaxRows = calculator.MaxRows
			};
		}
		#endregion

		#region DuplicateEvents
		/// <summary>
		/// Converts a DuplicateEventsDto to a configuration string.
		/// </summary>
		public static string ToDuplicateEventsConfiguration(this DuplicateEventsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The timestamp switch and the row cap are the only settings stored for duplicate
			// events.
			var calculator = new CalculatorDuplicateEvents
			{
				IncludeTimestamp = dto.IncludeTimestamp,
				MaxRowsToReturn = dto.MaxRowsToReturn
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a DuplicateEventsDto.
		/// </summary>
		public static DuplicateEventsDto FromDuplicateEventsConfiguration(string configuration)
		{
			var calculator = new CalculatorDuplicateEvents();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Both values are returned as loaded.
			return new DuplicateEventsDto
			{
				IncludeTimestamp = calculator.IncludeTimestamp,
				MaxRowsToReturn = calculator.MaxRowsToReturn
			};
		}
		#endregion

		#region Calculator3WayMatch
		/// <summary>
		/// Converts a ThreeWayMatchDto to a configuration string.
		/// </summary>
		public static string ToThreeWayMatchConfiguration(this ThreeWayMatchDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Three activity names, two column names and the value threshold are copied one to
			// one.
			var calculator = new Calculator3WayMatch
			{
				Activity1Name = dto.Activity1Name,
				Activity2Name = dto.Activity2Name,
				Activity3Name = dto.Activity3Name,
				QuantityColumnName = dto.QuantityColumnName,
				ValueColumnName = dto.ValueColumnName,
				ValueThreshold = dto.ValueThreshold
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ThreeWayMatchDto.
		/// </summary>
		public static ThreeWayMatchDto FromThreeWayMatchConfiguration(string configuration)
		{
			var calculator = new Calculator3WayMatch();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Every text field is coalesced to an empty string, while ValueThreshold is returned
			// as loaded.
			return new ThreeWayMatchDto
			{
				Activity1Name = calculator.Activity1Name ?? string.Empty,
				Activity2Name = calculator.Activity2Name ?? string.Empty,
				Activity3Name = calculator.Activity3Name ?? string.Empty,
				QuantityColumnName = calculator.QuantityColumnName ?? string.Empty,
				ValueColumnName = calculator.ValueColumnName ?? string.Empty,
				ValueThreshold = calculator.ValueThreshold
			};
		}
		#endregion

		#region Sales.OutstandingInvoices
		/// <summary>
		/// Converts an OutstandingInvoicesDto to a configuration string.
		/// </summary>
		public static string ToOutstandingInvoicesConfiguration(this OutstandingInvoicesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The outstanding-flag attribute and the value attribute are the only settings stored.
			var calculator = new CalculatorOutstandingInvoices
			{
				IsInvoiceOutstandingAttribute = dto.IsInvoiceOutstandingAttribute,
				ValueAttribute = dto.ValueAttribute
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an OutstandingInvoicesDto.
		/// </summary>
		public static OutstandingInvoicesDto FromOutstandingInvoicesConfiguration(string configuration)
		{
			var calculator = new CalculatorOutstandingInvoices();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Both attribute names fall back to empty text when null.
			return new OutstandingInvoicesDto
			{
				IsInvoiceOutstandingAttribute = calculator.IsInvoiceOutstandingAttribute ?? string.Empty,
				ValueAttribute = calculator.ValueAttribute ?? string.Empty
			};
		}
		#endregion

		#region AccountsPayable.DuplicateInvoices
		/// <summary>
		/// Converts a DuplicateInvoicesDto to a configuration string.
		/// </summary>
		public static string ToDuplicateInvoicesConfiguration(this DuplicateInvoicesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// CalculatorDuplicateInvoices resolves through the alias at the top of the file to the
			// AccountsPayable type; the five column names are copied as given.
			var calculator = new CalculatorDuplicateInvoices
			{
				InvoiceNumberColumnName = dto.InvoiceNumberColumnName,
				VendorColumnName = dto.VendorColumnName,
				InvoiceAmountColumnName = dto.InvoiceAmountColumnName,
				InvoiceDateColumnName = dto.InvoiceDateColumnName,
				DueDateColumnName = dto.DueDateColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a DuplicateInvoicesDto.
		/// </summary>
		public static DuplicateInvoicesDto FromDuplicateInvoicesConfiguration(string configuration)
		{
			var calculator = new CalculatorDuplicateInvoices();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// DueDateColumnName is the one column name not coalesced, so it can come back null
			// while the other four are at least empty strings.
			return new DuplicateInvoicesDto
			{
				InvoiceNumberColumnName = calculator.InvoiceNumberColumnName ?? string.Empty,
				VendorColumnName = calculator.VendorColumnName ?? string.Empty,
				InvoiceAmountColumnName = calculator.InvoiceAmountColumnName ?? string.Empty,
				InvoiceDateColumnName = calculator.InvoiceDateColumnName ?? string.Empty,
				DueDateColumnName = calculator.DueDateColumnName
			};
		}
		#endregion

		#region SingleValue.SumEventColumn
		/// <summary>
		/// Converts a SumEventColumnDto to a configuration string.
		/// </summary>
		public static string ToSumEventColumnConfiguration(this SumEventColumnDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The event column name is the only setting stored for the plain sum.
			var calculator = new CalculatorSumEventColumn
			{
				EventColumnName = dto.EventColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a SumEventColumnDto.
		/// </summary>
		public static SumEventColumnDto FromSumEventColumnConfiguration(string configuration)
		{
			var calculator = new CalculatorSumEventColumn();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null event column comes back as empty text.
			return new SumEventColumnDto
			{
				EventColumnName = calculator.EventColumnName ?? string.Empty
			};
		}
		#endregion

		#region SingleValue.SumEventColumnWithValue
		/// <summary>
		/// Converts a SumEventColumnWithValueDto to a configuration string.
		/// </summary>
		public static string ToSumEventColumnWithValueConfiguration(this SumEventColumnWithValueDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// DurationType is stored alongside the column name and the activity value that select
			// which events are summed.
			var calculator = new CalculatorSumEventColumnWithValue
			{
				EventColumnName = dto.EventColumnName,
				ActivityValue = dto.ActivityValue,
				DurationType = dto.DurationType
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a SumEventColumnWithValueDto.
		/// </summary>
		public static SumEventColumnWithValueDto FromSumEventColumnWithValueConfiguration(string configuration)
		{
			var calculator = new CalculatorSumEventColumnWithValue();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// EventColumnName and ActivityValue fall back to empty text; DurationType is returned
			// as loaded.
			return new SumEventColumnWithValueDto
			{
				EventColumnName = calculator.EventColumnName ?? string.Empty,
				ActivityValue = calculator.ActivityValue ?? string.Empty,
				DurationType = calculator.DurationType
			};
		}
		#endregion

		#region Advanced.ValueOverTime
		/// <summary>
		/// Converts a ValueOverTimeDto to a configuration string.
		/// </summary>
		public static string ToValueOverTimeConfiguration(this ValueOverTimeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Five date, period and value settings are saved; unlike the rate-over-time mapping,
			// there is no activity selection type or attribute filter here.
			var calculator = new CalculatorValueOverTime
			{
				DateAttributeName = dto.DateAttributeName,
				DateActivityName = dto.DateActivityName,
				OverTimePeriod = dto.OverTimePeriod,
				Function = dto.Function,
				ValueColumnName = dto.ValueColumnName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a ValueOverTimeDto.
		/// </summary>
		public static ValueOverTimeDto FromValueOverTimeConfiguration(string configuration)
		{
			var calculator = new CalculatorValueOverTime();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Only DateAttributeName is coalesced; DateActivityName and ValueColumnName can come
			// back null.
			return new ValueOverTimeDto
			{
				DateAttributeName = calculator.DateAttributeName ?? string.Empty,
				DateActivityName = calculator.DateActivityName,
				OverTimePeriod = calculator.OverTimePeriod,
				Function = calculator.Function,
				ValueColumnName = calculator.ValueColumnName
			};
		}
		#endregion

		#region Advanced.Utilization
		/// <summary>
		/// Converts a UtilizationDto to a configuration string.
		/// </summary>
		public static string ToUtilizationConfiguration(this UtilizationDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The attribute name is the only setting stored for utilization.
			var calculator = new CalculatorUtilization
			{
				AttributeName = dto.AttributeName
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a UtilizationDto.
		/// </summary>
		public static UtilizationDto FromUtilizationConfiguration(string configuration)
		{
			var calculator = new CalculatorUtilization();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null attribute name comes back as empty text.
			return new UtilizationDto
			{
				AttributeName = calculator.AttributeName ?? string.Empty
			};
		}
		#endregion

		#region Bpmn.Bpmn
		/// <summary>
		/// Converts a BpmnDto to a configuration string.
		/// </summary>
		public static string ToBpmnConfiguration(this BpmnDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Ebsilon, Eta, the layout direction, the border label and the discovery algorithm are
			// copied as given, with no range checks.
			var calculator = new CalculatorBpmn
			{
				Ebsilon = dto.Ebsilon,
				Eta = dto.Eta,
				IsDiagramHorizontal = dto.IsDiagramHorizontal,
				BorderLabel = dto.BorderLabel,
				DiscoveryAlgorithm = dto.DiscoveryAlgorithm
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a BpmnDto.
		/// </summary>
		public static BpmnDto FromBpmnConfiguration(string configuration)
		{
			var calculator = new CalculatorBpmn();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// BorderLabel is the only field with a null fallback.
			return new BpmnDto
			{
				Ebsilon = calculator.Ebsilon,
				Eta = calculator.Eta,
				IsDiagramHorizontal = calculator.IsDiagramHorizontal,
				BorderLabel = calculator.BorderLabel ?? string.Empty,
				DiscoveryAlgorithm = calculator.DiscoveryAlgorithm
			};
		}
		#endregion

		#region Info.FindTextInAttributes
		/// <summary>
		/// Converts a FindTextInAttributesDto to a configuration string.
		/// </summary>
		public static string ToFindTextInAttributesConfiguration(this FindTextInAttributesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// FindText and CaseSensitive are copied together; an empty or null FindText is passed
			// through unchanged.
			var calculator = new CalculatorFindTextInAttributes
			{
				FindText = dto.FindText,
				CaseSensitive = dto.CaseSensitive
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a FindTextInAttributesDto.
		/// </summary>
		public static FindTextInAttributesDto FromFindTextInAttributesConfiguration(string configuration)
		{
			var calculator = new CalculatorFindTextInAttributes();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// A null search text comes back as empty text.
			return new FindTextInAttributesDto
			{
				FindText = calculator.FindText ?? string.Empty,
				CaseSensitive = calculator.CaseSensitive
			};
		}
		#endregion

		#region Data Quality.TimestampQuality
		/// <summary>
		/// Converts a TimestampQualityDto to a configuration string.
		/// </summary>
		public static string ToTimestampQualityConfiguration(this TimestampQualityDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// No settings are copied; a default CalculatorTimestampQuality is saved.
			var calculator = new CalculatorTimestampQuality();
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a TimestampQualityDto.
		/// </summary>
		public static TimestampQualityDto FromTimestampQualityConfiguration(string configuration)
		{
			var calculator = new CalculatorTimestampQuality();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			return new TimestampQualityDto();
		}
		#endregion

		#region Process.AttributeVsActivityMatrix
		/// <summary>
		/// Converts an AttributeVsActivityMatrixDto to a configuration string.
		/// </summary>
		public static string ToAttributeVsActivityMatrixConfiguration(this AttributeVsActivityMatrixDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The derived-attributes switch is the only setting stored for the
			// attribute-versus-activity matrix.
			var calculator = new CalculatorAttributeVsActivityMatrix
			{
				IncludeDerivedAttributes = dto.IncludeDerivedAttributes
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to an AttributeVsActivityMatrixDto.
		/// </summary>
		public static AttributeVsActivityMatrixDto FromAttributeVsActivityMatrixConfiguration(string configuration)
		{
			var calculator = new CalculatorAttributeVsActivityMatrix();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// The switch is returned as loaded.
			return new AttributeVsActivityMatrixDto
			{
				IncludeDerivedAttributes = calculator.IncludeDerivedAttributes
			};
		}
		#endregion

		#region WhatIf.Rework
		/// <summary>
		/// Converts a WhatIfReworkDto to a configuration string.
		/// </summary>
		public static string ToWhatIfReworkConfiguration(this WhatIfReworkDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Salary and reduction percent are set directly; AverageChangeTime arrives as text and
			// is parsed separately below.
			var calculator = new CalculatorWhatIfRework
			{
				AverageSalary = dto.AverageSalary,
				ReductionPercent = dto.ReductionPercent
			};

			// Text that is null, empty or not a valid TimeSpan leaves the calculator's default
			// change time. For example, "01:30:00" parses to 1 hour 30 minutes, while "90 min"
			// fails TryParse and is ignored without an error.
			if (!string.IsNullOrEmpty(dto.AverageChangeTime) && TimeSpan.TryParse(dto.AverageChangeTime, out var avgChangeTime))
			{
				calculator.AverageChangeTime = avgChangeTime;
			}
			// Whether or not the change time was parsed, the other two settings are always saved.
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a WhatIfReworkDto.
		/// </summary>
		public static WhatIfReworkDto FromWhatIfReworkConfiguration(string configuration)
		{
			var calculator = new CalculatorWhatIfRework();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// TimeSpan.ToString uses the constant format, so 1 hour 30 minutes comes back as
			// "01:30:00" and a day and a half as "1.12:00:00", both of which the write side's
			// TryParse accepts.
			return new WhatIfReworkDto
			{
				AverageChangeTime = calculator.AverageChangeTime.ToString(),
				AverageSalary = calculator.AverageSalary,
				ReductionPercent = calculator.ReductionPercent
			};
		}
		#endregion

		#region WhatIf.WorkingCapital
		/// <summary>
		/// Converts a WhatIfWorkingCapitalDto to a configuration string.
		/// </summary>
		public static string ToWhatIfWorkingCapitalConfiguration(this WhatIfWorkingCapitalDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// IncreaseLateDays and NumberOfMonth are copied directly, without range checks.
			var calculator = new CalculatorWhatIfWorkingCapital
			{
				IncreaseLateDays = dto.IncreaseLateDays,
				NumberOfMonth = dto.NumberOfMonth
			};
			return calculator.SaveSettingsToString();
		}

		/// <summary>
		/// Converts a configuration string to a WhatIfWorkingCapitalDto.
		/// </summary>
		public static WhatIfWorkingCapitalDto FromWhatIfWorkingCapitalConfiguration(string configuration)
		{
			var calculator = new CalculatorWhatIfWorkingCapital();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				calculator.LoadSettingsFromText(configuration);
			}

			// Both values are returned as loaded, with no fallback.
			return new WhatIfWorkingCapitalDto
			{
				IncreaseLateDays = calculator.IncreaseLateDays,
				NumberOfMonth = calculator.NumberOfMonth
			};
		}
		#endregion
	}
}
