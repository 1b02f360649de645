/*
 * Turns stored calculator blocks back into the shapes the API returns. MapBlockToTypedConfig maps
 * a backend operator name to a UI slug and parses the block's configuration string into a typed
 * config DTO through CalculatorMappers; SlugForOperator reuses that switch to get only the slug.
 * ProjectOutput then switches on that slug and casts the block's OutputData to the engine output
 * type each mapper expects. It passes that output, together with the envelope and settings pulled
 * from the configuration string, to CalculatorOutputMappers. The Extract helpers parse the
 * configuration and fall back to fixed defaults when it is blank or cannot be read, and
 * LevenshteinDistance gives a case-insensitive edit distance between two strings.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Website.Controllers.API.Calculators
{
	public partial class CalculatorsController : PublicApiControllerBase
	{
		#region Suggest variable name (X2 / X3 / X4)

		/// <summary>
		/// Plain Levenshtein edit distance, compared case-insensitively.
		/// </summary>
		private static int LevenshteinDistance(string a, string b)
		{
			// A null or empty first string makes the distance the length of the other string, and
			// 0 when both are null or empty; for example ("", "abc") gives 3.
			if (string.IsNullOrEmpty(a))
			{
				return b?.Length ?? 0;
			}

			// Here a is known to be non-empty, so turning it into an empty b costs one deletion
			// per character.
			if (string.IsNullOrEmpty(b))
			{
				return a.Length;
			}

			// Both inputs are lowered with the invariant culture, so "Amount" and "amount" are at
			// distance 0 whatever the current thread culture is.
			string lower1 = a.ToLowerInvariant();
			string lower2 = b.ToLowerInvariant();

			// matrix[i, j] holds the distance between the first i characters of lower1 and the
			// first j characters of lower2. The extra row and column hold the empty prefixes, and
			// memory grows with the product of both lengths.
			int[,] matrix = new int[lower1.Length + 1, lower2.Length + 1];

			for (int i = 0; i <= lower1.Length; i++)
			{
				// First column: reducing a prefix of i characters to the empty string takes i
				// deletions.
				matrix[i, 0] = i;
			}

			for (int j = 0; j <= lower2.Length; j++)
			{
				// First row: building a prefix of j characters from the empty string takes j
				// insertions.
				matrix[0, j] = j;
			}

			for (int i = 1; i <= lower1.Length; i++)
			{
				for (int j = 1; j <= lower2.Length; j++)
				{
					// A matching pair of characters carries on the diagonal at no cost, and a
					// differing pair counts as one substitution.
					int cost = (lower1[i - 1] == lower2[j - 1]) ? 0 : 1;
					// Each cell takes the cheapest of a deletion from above, an insertion from the
					// left, or a match or substitution from the diagonal. This is why "kitten"
					// against "sitting" comes to 3.
					matrix[i, j] = System.Math.Min(
						System.Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1),
						matrix[i - 1, j - 1] + cost);
				}
			}

			// The bottom-right cell is the distance between the full strings. Swapped neighbours
			// count as two edits, not one: "Cost" against "cots" lowers to "cost" and "cots" and
			// gives 2.
			return matrix[lower1.Length, lower2.Length];
		}

		#endregion

		#region Projection helpers (BlockLink → CalculatorBlockPropertiesResponseDto)

		/// <summary>
		/// Reverse-map a backend operator name back to its UI slug + typed config DTO.
		/// </summary>
		private static (string slug, object config) MapBlockToTypedConfig(string operatorName, string configuration)
		{
			// A null or empty operator name yields no slug and no config, the same result as an
			// unknown operator.
			if (string.IsNullOrEmpty(operatorName))
			{
				return (null, null);
			}

			// A null configuration is passed on as an empty string, so every From mapper below
			// receives a non-null string.
			string config = configuration ?? string.Empty;

			// The match is exact and case-sensitive on the operator name. The slug does not always
			// echo the operator: PivotTwoColumns becomes "breakdown" and DecisionTree becomes
			// "root-cause". Each slug returned here must also appear as a case in ProjectOutput,
			// or projecting that block throws.
			switch (operatorName)
			{
				case "CalculatorReworkGeneric":
					return ("repeated-activities", CalculatorMappers.FromReworkGenericConfiguration(config));
				case "CalculatorPivotTwoColumns":
					// The breakdown slug is paired with the frequency-by-attribute config mapper,
					// not a pivot-named one.
					return ("breakdown", CalculatorMappers.FromFrequencyByAttributeConfiguration(config));
				case "CalculatorHistogram":
					return ("histogram", CalculatorMappers.FromHistogramConfiguration(config));
				case "CalculatorMainDurationPairs":
					return ("time-between-pairs", CalculatorMappers.FromMainDurationPairsConfiguration(config));
				case "CalculatorRateOverTime":
					return ("rate-over-time", CalculatorMappers.FromRateOverTimeConfiguration(config));
				case "CalculatorCasesByCategoryOverTime":
					return ("cases-by-category", CalculatorMappers.FromCasesByCategoryOverTimeConfiguration(config));
				case "CalculatorDecisionTree":
					return ("root-cause", CalculatorMappers.FromDecisionTreeConfiguration(config));
				case "CalculatorCausalAnalysis":
					return ("causal-analysis", CalculatorMappers.FromCausalAnalysisConfiguration(config));
				case "CalculatorCaseCount":
					return ("case-count", CalculatorMappers.FromCaseCountConfiguration(config));
				case "CalculatorEventCount":
					return ("event-count", CalculatorMappers.FromEventCountConfiguration(config));
				case "CalculatorLastExtractionDateTime":
					return ("last-extraction-date-time", CalculatorMappers.FromLastExtractionDateTimeConfiguration(config));
				case "CalculatorActivityInfo":
					return ("activity-info", CalculatorMappers.FromActivityInfoConfiguration(config));
				case "CalculatorColumnInfo":
					return ("column-info", CalculatorMappers.FromColumnInfoConfiguration(config));
				case "CalculatorDataInformation":
					return ("data-information", CalculatorMappers.FromDataInformationConfiguration(config));
				case "CalculatorAttributeAverage":
					return ("attribute-average", CalculatorMappers.FromAttributeAverageConfiguration(config));
				case "CalculatorAttributeMax":
					return ("attribute-max", CalculatorMappers.FromAttributeMaxConfiguration(config));
				case "CalculatorAttributeMin":
					return ("attribute-min", CalculatorMappers.FromAttributeMinConfiguration(config));
				case "CalculatorAttributeMedian":
					return ("attribute-median", CalculatorMappers.FromAttributeMedianConfiguration(config));
				case "CalculatorCaseFrequencyByFirstEvent":
					return ("case-frequency-by-first-event", CalculatorMappers.FromCaseFrequencyByFirstEventConfiguration(config));
				case "CalculatorCaseFrequencyByLastEvent":
					return ("case-frequency-by-last-event", CalculatorMappers.FromCaseFrequencyByLastEventConfiguration(config));
				case "CalculatorEndsWithFrequency":
					return ("ends-with-frequency", CalculatorMappers.FromEndsWithFrequencyConfiguration(config));
				case "CalculatorStartsWithFrequency":
					return ("starts-with-frequency", CalculatorMappers.FromStartsWithFrequencyConfiguration(config));
				case "CalculatorEventFrequencyByDay":
					return ("event-frequency-by-day", CalculatorMappers.FromEventFrequencyByDayConfiguration(config));
				case "CalculatorCaseDurations":
					return ("case-durations", CalculatorMappers.FromCaseDurationsConfiguration(config));
				case "CalculatorActivityCountByPeriod":
					return ("activity-count-by-period", CalculatorMappers.FromActivityCountByPeriodConfiguration(config));
				case "CalculatorTimeFromActivityToActivity":
					return ("time-from-activity-to-activity", CalculatorMappers.FromTimeFromActivityToActivityConfiguration(config));
				case "CalculatorTimeToActivity":
					return ("time-to-activity", CalculatorMappers.FromTimeToActivityConfiguration(config));
				case "CalculatorProcessFollows":
					return ("process-follows", CalculatorMappers.FromProcessFollowsConfiguration(config));
				case "CalculatorProcessMap":
					return ("process-map", CalculatorMappers.FromProcessMapConfiguration(config));
				case "CalculatorProcessPerformanceMatrix":
					return ("process-performance-matrix", CalculatorMappers.FromProcessPerformanceMatrixConfiguration(config));
				case "CalculatorConcurrentActivities":
					return ("concurrent-activities", CalculatorMappers.FromConcurrentActivitiesConfiguration(config));
				case "CalculatorCaseOutcomeByCategory":
					return ("case-outcome-by-category", CalculatorMappers.FromCaseOutcomeByCategoryConfiguration(config));
				case "CalculatorDuplicateCases":
					return ("duplicate-cases", CalculatorMappers.FromDuplicateCasesConfiguration(config));
				case "CalculatorDuplicateEvents":
					return ("duplicate-events", CalculatorMappers.FromDuplicateEventsConfiguration(config));
				case "Calculator3WayMatch":
					// The operator name starts with a digit segment ("3Way"), while the mapper
					// method spells it as ThreeWayMatch.
					return ("3-way-match", CalculatorMappers.FromThreeWayMatchConfiguration(config));
				case "CalculatorOutstandingInvoices":
					return ("outstanding-invoices", CalculatorMappers.FromOutstandingInvoicesConfiguration(config));
				case "CalculatorDuplicateInvoices":
					return ("duplicate-invoices", CalculatorMappers.FromDuplicateInvoicesConfiguration(config));
				case "CalculatorSumEventColumn":
					return ("sum-event-column", CalculatorMappers.FromSumEventColumnConfiguration(config));
				case "CalculatorSumEventColumnWithValue":
					return ("sum-event-column-with-value", CalculatorMappers.FromSumEventColumnWithValueConfiguration(config));
				case "CalculatorValueOverTime":
					return ("value-over-time", CalculatorMappers.FromValueOverTimeConfiguration(config));
				case "CalculatorUtilization":
					return ("utilization", CalculatorMappers.FromUtilizationConfiguration(config));
				case "CalculatorBpmn":
					return ("bpmn", CalculatorMappers.FromBpmnConfiguration(config));
				case "CalculatorFindTextInAttributes":
					return ("find-text-in-attributes", CalculatorMappers.FromFindTextInAttributesConfiguration(config));
				case "CalculatorTimestampQuality":
					return ("timestamp-quality", CalculatorMappers.FromTimestampQualityConfiguration(config));
				case "CalculatorAttributeVsActivityMatrix":
					return ("attribute-vs-activity-matrix", CalculatorMappers.FromAttributeVsActivityMatrixConfiguration(config));
				case "CalculatorWhatIfRework":
					return ("what-if-rework", CalculatorMappers.FromWhatIfReworkConfiguration(config));
				case "CalculatorWhatIfWorkingCapital":
					return ("what-if-working-capital", CalculatorMappers.FromWhatIfWorkingCapitalConfiguration(config));
				// An operator with no case here gives (null, null), so SlugForOperator returns
				// null for it as well.
				default:
					return (null, null);
			}
		}

		// Reuse the same operator→slug mapping as MapBlockToTypedConfig so
		// adding a new calculator only requires the switch above to grow.
		private static string SlugForOperator(string operatorName) => MapBlockToTypedConfig(operatorName, string.Empty).slug;

		#region Output projection per slug

		/// <summary>
		/// Builds the response payload for one block. The slug selects both the target engine type
		/// for the cast and the output mapper, and configuration is only read to pull extra
		/// settings for some mappers. A block whose OutputData is not of the type its slug case
		/// expects fails at the cast with an InvalidCastException.
		/// </summary>
		private static object ProjectOutput(string slug, CalculatorBlock cachedBlock, CalculatorOutputMappers.OutputEnvelope env, string configuration)
		{
			// OutputData is typed as object. Most cases cast it to CalculatorOutputBase, while
			// histogram, repeated-activities, time-between-pairs, rate-over-time,
			// cases-by-category, root-cause, causal-analysis and duplicate-events cast to their
			// own concrete output classes.
			object rawOutput = cachedBlock.OutputData;

			switch (slug)
			{
				// The histogram mapper needs both the column and the mode, each read separately
				// from the configuration.
				case "histogram":
					return CalculatorOutputMappers.ToHistogramOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.Statistics.CalculatorOutputHistogram)rawOutput,
						env,
						ExtractHistogramColumn(configuration),
						ExtractHistogramMode(configuration));
				// Breakdown receives the base output type plus the column chosen in its
				// configuration.
				case "breakdown":
					return CalculatorOutputMappers.ToBreakdownOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractBreakdownColumn(configuration));
				case "repeated-activities":
					return CalculatorOutputMappers.ToRepeatedActivitiesOutput(
						(valdetor.Engine.FilterAndCalculator.Calculator.ReWork.CalculatorOutputReworkGeneric)rawOutput,
						env);
				case "time-between-pairs":
					return CalculatorOutputMappers.ToMainDurationPairsOutput(
						(valdetor.Engine.FilterAndCalculator.Calculator.Performance.CalculatorMainDurationPairsOutput)rawOutput,
						env);
				case "rate-over-time":
					return CalculatorOutputMappers.ToRateOverTimeOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.Advanced.CalculatorRateOverTimeOutput)rawOutput,
						env,
						ExtractRateOverTimePeriod(configuration));
				// The period for cases-by-category has its own extractor, separate from the one
				// used by rate-over-time.
				case "cases-by-category":
					return CalculatorOutputMappers.ToCasesByCategoryOverTimeOutput(
						(valdetor.Engine.FilterAndCalculator.Calculator.Advanced.OutputCasesByCategoryOverTime)rawOutput,
						env,
						ExtractCasesByCategoryPeriod(configuration));
				case "root-cause":
					return CalculatorOutputMappers.ToDecisionTreeOutput(
						(valdetor.Engine.FilterAndCalculator.Calculator.AI.CalculatorDecisionTreeOutput)rawOutput,
						env);
				case "causal-analysis":
					return CalculatorOutputMappers.ToCausalAnalysisOutput(
						(valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis.CalculatorCausalAnalysisOutput)rawOutput,
						env);
				case "case-count":
					return CalculatorOutputMappers.ToCaseCountOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "event-count":
					return CalculatorOutputMappers.ToEventCountOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "last-extraction-date-time":
					return CalculatorOutputMappers.ToLastExtractionDateTimeOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "activity-info":
					return CalculatorOutputMappers.ToActivityInfoOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "column-info":
					return CalculatorOutputMappers.ToColumnInfoOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "data-information":
					return CalculatorOutputMappers.ToDataInformationOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				// The four attribute-* cases share ExtractAttributeColumnName and pass the slug
				// in, so one helper serves all of them.
				case "attribute-average":
					return CalculatorOutputMappers.ToAttributeAverageOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractAttributeColumnName(configuration, slug));
				case "attribute-max":
					return CalculatorOutputMappers.ToAttributeMaxOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractAttributeColumnName(configuration, slug));
				case "attribute-min":
					return CalculatorOutputMappers.ToAttributeMinOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractAttributeColumnName(configuration, slug));
				case "attribute-median":
					return CalculatorOutputMappers.ToAttributeMedianOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractAttributeColumnName(configuration, slug));
				// The four frequency cases below share ExtractFreqColumnName in the same way, each
				// passing its slug.
				case "case-frequency-by-first-event":
					return CalculatorOutputMappers.ToCaseFrequencyByFirstEventOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractFreqColumnName(configuration, slug));
				case "case-frequency-by-last-event":
					return CalculatorOutputMappers.ToCaseFrequencyByLastEventOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractFreqColumnName(configuration, slug));
				case "ends-with-frequency":
					return CalculatorOutputMappers.ToEndsWithFrequencyOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractFreqColumnName(configuration, slug));
				case "starts-with-frequency":
					return CalculatorOutputMappers.ToStartsWithFrequencyOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractFreqColumnName(configuration, slug));
				case "event-frequency-by-day":
					return CalculatorOutputMappers.ToEventFrequencyByDayOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "case-durations":
					return CalculatorOutputMappers.ToCaseDurationsOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				// The period type read from the configuration is handed to the mapper alongside
				// the output.
				case "activity-count-by-period":
					return CalculatorOutputMappers.ToActivityCountByPeriodOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractActivityCountByPeriodType(configuration));
				// ExtractTimeFromTo is called twice, once for From and once for To, so the
				// configuration is parsed twice for this case.
				case "time-from-activity-to-activity":
					return CalculatorOutputMappers.ToTimeFromActivityToActivityOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractTimeFromTo(configuration).From,
						ExtractTimeFromTo(configuration).To);
				case "time-to-activity":
					return CalculatorOutputMappers.ToTimeToActivityOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractTimeToActivityValue(configuration));
				// Only the top-N setting from the configuration reaches the process-follows
				// mapper.
				case "process-follows":
					return CalculatorOutputMappers.ToProcessFollowsOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractProcessFollowsTopN(configuration));
				// Process-map output takes its sort setting from the configuration.
				case "process-map":
					return CalculatorOutputMappers.ToProcessMapOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractProcessMapSort(configuration));
				case "process-performance-matrix":
					return CalculatorOutputMappers.ToProcessPerformanceMatrixOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "concurrent-activities":
					return CalculatorOutputMappers.ToConcurrentActivitiesOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				// The attribute name comes from ExtractCaseOutcomeAttribute, which yields an empty
				// string when the configuration is blank or unreadable.
				case "case-outcome-by-category":
					return CalculatorOutputMappers.ToCaseOutcomeByCategoryOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractCaseOutcomeAttribute(configuration));
				case "duplicate-cases":
					return CalculatorOutputMappers.ToDuplicateCasesOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "duplicate-events":
					return CalculatorOutputMappers.ToDuplicateEventsOutput(
						(valdetor.Engine.FilterAndCalculator.Calculator.DataQuality.CalculatorDuplicateEventsOutput)rawOutput,
						env);
				// The 3-way-match output needs no extra setting from the configuration.
				case "3-way-match":
					return CalculatorOutputMappers.ToThreeWayMatchOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "outstanding-invoices":
					return CalculatorOutputMappers.ToOutstandingInvoicesOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "duplicate-invoices":
					return CalculatorOutputMappers.ToDuplicateInvoicesOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				// An unreadable or blank configuration gives the mapper an empty column name, not
				// null.
				case "sum-event-column":
					return CalculatorOutputMappers.ToSumEventColumnOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractSumEventColumn(configuration));
				// ExtractSumWithValue is also evaluated twice. A failed parse gives empty strings
				// to both arguments together.
				case "sum-event-column-with-value":
					return CalculatorOutputMappers.ToSumEventColumnWithValueOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractSumWithValue(configuration).eventColumnName,
						ExtractSumWithValue(configuration).activityValue);
				// The period defaults to "PeriodMonth" when the configuration cannot supply one.
				case "value-over-time":
					return CalculatorOutputMappers.ToValueOverTimeOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractValueOverTimePeriod(configuration));
				case "utilization":
					return CalculatorOutputMappers.ToUtilizationOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractUtilizationAttribute(configuration));
				// The algorithm name reaches the mapper as text, defaulting to "InductiveMinerV2".
				case "bpmn":
					return CalculatorOutputMappers.ToBpmnOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractBpmnAlgorithm(configuration));
				// The search text may be null here, since ExtractFindText returns null rather than
				// an empty string.
				case "find-text-in-attributes":
					return CalculatorOutputMappers.ToFindTextInAttributesOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractFindText(configuration));
				case "timestamp-quality":
					return CalculatorOutputMappers.ToTimestampQualityOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "attribute-vs-activity-matrix":
					return CalculatorOutputMappers.ToAttributeVsActivityMatrixOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				case "what-if-rework":
					return CalculatorOutputMappers.ToWhatIfReworkOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env);
				// The two settings come from two separate parses, and each falls back on its own:
				// 2 late days and 12 months.
				case "what-if-working-capital":
					return CalculatorOutputMappers.ToWhatIfWorkingCapitalOutput(
						(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorOutputBase)rawOutput,
						env,
						ExtractWcIncreaseLateDays(configuration),
						ExtractWcNumberOfMonth(configuration));
				// A slug with no case, including a null slug from an unknown operator, throws
				// InvalidOperationException; a null slug prints as empty quotes in the message.
				default:
					throw new InvalidOperationException($"No output mapper for slug '{slug}'");
			}
		}

		/// <summary>
		/// Returns the text form of the configured discovery algorithm, or "InductiveMinerV2" when
		/// it cannot.
		/// </summary>
		private static string ExtractBpmnAlgorithm(string configuration)
		{
			// The bare catch below turns any failure into the default, including a parse error or
			// a NullReferenceException if the mapper returned null.
			try
			{
				// Null, empty or whitespace-only configuration skips parsing entirely and uses the
				// default.
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return "InductiveMinerV2";
				}
				var config = CalculatorMappers.FromBpmnConfiguration(configuration);
				return config.DiscoveryAlgorithm.ToString();
			}
			catch
			{
				return "InductiveMinerV2";
			}
		}

		/// <summary>
		/// Unlike the other string helpers, this one falls back to null, not an empty string.
		/// </summary>
		private static string ExtractFindText(string configuration)
		{
			try
			{
				// A blank configuration gives null without calling the mapper.
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return null;
				}
				var config = CalculatorMappers.FromFindTextInAttributesConfiguration(configuration);
				return config.FindText;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The late-days increase for the working-capital what-if defaults to 2, both for a blank
		/// configuration and for one that fails to parse.
		/// </summary>
		private static int ExtractWcIncreaseLateDays(string configuration)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return 2;
				}
				// This parse is independent of the one in ExtractWcNumberOfMonth, so one value can
				// fall back while the other is read.
				var config = CalculatorMappers.FromWhatIfWorkingCapitalConfiguration(configuration);
				return config.IncreaseLateDays;
			}
			catch
			{
				return 2;
			}
		}

		/// <summary>
		/// The number of months defaults to 12 on blank or unreadable configuration.
		/// </summary>
		private static int ExtractWcNumberOfMonth(string configuration)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return 12;
				}
				var config = CalculatorMappers.FromWhatIfWorkingCapitalConfiguration(configuration);
				return config.NumberOfMonth;
			}
			catch
			{
				return 12;
			}
		}

		/// <summary>
		/// The column to sum falls back to an empty string when nothing can be read.
		/// </summary>
		private static string ExtractSumEventColumn(string configuration)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return string.Empty;
				}
				var config = CalculatorMappers.FromSumEventColumnConfiguration(configuration);
				return config.EventColumnName;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Both fields come from one parse, so a failure resets both to empty strings at once; one
		/// field is never kept while the other is lost.
		/// </summary>
		private static (string eventColumnName, string activityValue) ExtractSumWithValue(string configuration)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return (string.Empty, string.Empty);
				}
				// The event column name and the activity value are read from the same parsed
				// config object.
				var config = CalculatorMappers.FromSumEventColumnWithValueConfiguration(configuration);
				return (config.EventColumnName, config.ActivityValue);
			}
			catch
			{
				return (string.Empty, string.Empty);
			}
		}

		/// <summary>
		/// Returns the text form of OverTimePeriod, with "PeriodMonth" as the fallback in both the
		/// blank and the failure path.
		/// </summary>
		private static string ExtractValueOverTimePeriod(string configuration)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return "PeriodMonth";
				}
				var config = CalculatorMappers.FromValueOverTimeConfiguration(configuration);
				return config.OverTimePeriod.ToString();
			}
			catch
			{
				return "PeriodMonth";
			}
		}

		/// <summary>
		/// The attribute name for utilization falls back to an empty string on blank or unreadable
		/// configuration.
		/// </summary>
		private static string ExtractUtilizationAttribute(string configuration)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return string.Empty;
				}
				var config = CalculatorMappers.FromUtilizationConfiguration(configuration);
				return config.AttributeName;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Same pattern for the case-outcome attribute: the parsed AttributeName, or an empty
		/// string when the configuration is blank or fails to parse.
		/// </summary>
		private static string ExtractCaseOutcomeAttribute(string configuration)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(configuration))
				{
					return string.Empty;
				}
				var config = CalculatorMappers.FromCaseOutcomeByCategoryConfiguration(configuration);
				return config.AttributeName;
			}
			catch
			{
				return string.Empty;
			}
		}

		#endregion
		#endregion

	}

}
