using System.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.IO.Csv
{
	/// <summary>
	/// Generates synthetic process mining data that matches the schema and characteristics of a source dataset.
	/// </summary>
	public class SyntheticDataGenerator
	{
		private readonly Random _random;

		/// <summary>
		/// Default constructor using system random
		/// </summary>
		public SyntheticDataGenerator()
		{
			_random = new Random();
		}

		/// <summary>
		/// Constructor with seed for reproducible generation
		/// </summary>
		public SyntheticDataGenerator(int seed)
		{
			_random = new Random(seed);
		}

		/// <summary>
		/// Configuration options for data generation
		/// </summary>
		public class Options
		{
			/// <summary>
			/// Number of cases to generate
			/// </summary>
			public int NumberOfCases { get; set; } = 10000;

			/// <summary>
			/// Whether to preserve actual activity names or use synthetic ones
			/// </summary>
			public bool PreserveActivityNames { get; set; } = true;
		}

		/// <summary>
		/// Represents column statistics from the source data
		/// </summary>
		private class ColumnInfo
		{
			public required string Name { get; init; }
			public TypeEnum DataType { get; init; }
			public bool IsEventLevel { get; init; }
			public bool IsActivityColumn { get; init; }
			public bool IsCaseIdColumn { get; init; }
			public bool IsTimestampColumn { get; init; }
			public Dictionary<string, double>? CategoryDistribution { get; set; }
			public List<string>? SyntheticCategories { get; set; }
			public double Mean { get; set; }
			public double StdDev { get; set; }
			public double Min { get; set; }
			public double Max { get; set; }
		}

		/// <summary>
		/// Analysis of the source dataset
		/// </summary>
		private class SourceDataAnalysis
		{
			public List<ColumnInfo> Columns { get; set; } = new();
			public List<int> EventsPerCaseDistribution { get; set; } = new();
			public VariantDistribution VariantInfo { get; set; } = new();
			public Dictionary<string, TimeSpan> ActivityDurations { get; set; } = new();
		}

		/// <summary>
		/// Statistical distribution of variants in source data
		/// </summary>
		private class VariantDistribution
		{
			public int TotalCaseCount { get; set; }
			public string[]? VariantKeys { get; set; }
			public double[]? CumulativeProbabilities { get; set; }
			public Dictionary<string, VariantData> Variants { get; set; } = new();
		}

		/// <summary>
		/// Data for a single variant (unique sequence of activities)
		/// </summary>
		private class VariantData
		{
			public int CaseCount { get; set; }
			public double Proportion { get; set; }
			public List<string> ActivitySequence { get; set; } = new();
		}

		/// <summary>
		/// Result of synthetic data generation
		/// </summary>
		public class Result
		{
			public bool Success { get; init; }
			public string? ErrorMessage { get; init; }
			public byte[]? CsvData { get; init; }
			public int CasesGenerated { get; init; }
			public int EventsGenerated { get; init; }

			public static Result Ok(byte[] csvData, int cases, int events)
			{
				return new Result
				{
					Success = true,
					CsvData = csvData,
					CasesGenerated = cases,
					EventsGenerated = events
				};
			}

			public static Result Fail(string message)
			{
				return new Result { Success = false, ErrorMessage = message };
			}
		}

		/// <summary>
		/// Generate synthetic data based on the source case view and options
		/// </summary>
		public Result Generate(
			SuperCaseView sourceCaseView,
			Options options,
			IProgress<int>? progress = null,
			CancellationToken cancellationToken = default)
		{
			try
			{
				// Validate input
				if (sourceCaseView.Rows.Count == 0)
				{
					return Result.Fail("Source dataset has no case data.");
				}

				progress?.Report(0);

				// Step 1: Analyze source data
				var analysis = AnalyzeSourceData(sourceCaseView, options);

				if (cancellationToken.IsCancellationRequested)
					return Result.Fail("Generation was cancelled.");

				progress?.Report(10);

				// Step 2: Generate synthetic data
				var generationResult = GenerateSyntheticCsv(analysis, options, progress, cancellationToken);

				if (cancellationToken.IsCancellationRequested)
					return Result.Fail("Generation was cancelled.");

				progress?.Report(100);

				return Result.Ok(
					generationResult.csvData,
					generationResult.casesGenerated,
					generationResult.eventsGenerated);
			}
			catch (OperationCanceledException)
			{
				return Result.Fail("Generation was cancelled.");
			}
			catch (Exception ex)
			{
				return Result.Fail($"Failed to generate synthetic data: {ex.Message}");
			}
		}

		/// <summary>
		/// Analyze the source data to understand its structure and characteristics
		/// </summary>
		private SourceDataAnalysis AnalyzeSourceData(SuperCaseView caseView, Options options)
		{
			var analysis = new SourceDataAnalysis();

			// Analyze case-level attributes
			AnalyzeCaseTableColumns(caseView, analysis);

			// Analyze event-level attributes
			AnalyzeEventTableColumns(caseView, analysis);

			// Collect events per case distribution
			CollectEventsPerCaseDistribution(caseView, analysis);

			// Collect variant distribution
			CollectVariantDistribution(caseView, analysis);

			// Analyze activity durations
			AnalyzeActivityDurations(caseView, analysis);

			return analysis;
		}

		/// <summary>
		/// Analyze columns in the case table
		/// </summary>
		private void AnalyzeCaseTableColumns(SuperCaseView caseView, SourceDataAnalysis analysis)
		{
			var caseTable = caseView.CaseTable;
			if (caseTable == null)
			{
				return;
			}

			foreach (var col in caseTable.ColumnList)
			{
				if (col.ColumnType == SuperColumnType.Calculated)
					continue;

				var info = CreateColumnInfo(col, caseView, false);
				analysis.Columns.Add(info);
			}
		}

		/// <summary>
		/// Analyze columns in the event table
		/// </summary>
		private void AnalyzeEventTableColumns(SuperCaseView caseView, SourceDataAnalysis analysis)
		{
			var eventTable = caseView.Log.EventTable;
			if (eventTable == null)
			{
				return;
			}

			foreach (var col in eventTable.ColumnList)
			{
				if (col.ColumnType == SuperColumnType.Calculated)
					continue;

				// Skip if already added (sometimes columns appear in both tables)
				if (analysis.Columns.Any(c => c.Name == col.ColumnName))
					continue;

				var info = CreateColumnInfo(col, caseView, true);
				analysis.Columns.Add(info);
			}
		}

		/// <summary>
		/// Collect distribution of events per case
		/// </summary>
		private static void CollectEventsPerCaseDistribution(SuperCaseView caseView, SourceDataAnalysis analysis)
		{
			foreach (var caseRow in caseView.Rows)
			{
				var events = caseRow.GetEventArray();
				// Null event arrays are counted as one event. This distribution is collected here
				// but is not used when cases are generated.
				analysis.EventsPerCaseDistribution.Add(events?.Length ?? 1);
			}
		}

		/// <summary>
		/// Collect distribution of variants in the source data
		/// This preserves the actual statistical distribution of activity sequences
		/// </summary>
		private static void CollectVariantDistribution(SuperCaseView caseView, SourceDataAnalysis analysis)
		{
			var variants = new Dictionary<string, (List<string> ActivitySequence, int CaseCount)>();
			int totalCases = 0;

			foreach (var caseRow in caseView.Rows)
			{
				var events = caseRow.GetEventArray();
				if (events == null || events.Length == 0)
					continue;

				// Create variant key from activity sequence
				var activities = events
					.Select(e => e.Activity ?? string.Empty)
					.Where(a => !string.IsNullOrEmpty(a))
					.ToList();

				if (activities.Count == 0)
					continue;

				// Only cases with at least one named activity count, so proportions are relative
				// to this total and not to Rows.Count.
				totalCases++;

				// Create variant key by joining activities with a delimiter
				var variantKey = string.Join("|", activities);

				if (variants.TryGetValue(variantKey, out var existing))
				{
					// The stored sequence is the list from the first case seen. Later matching
					// cases only raise the count.
					variants[variantKey] = (existing.ActivitySequence, existing.CaseCount + 1);
				}
				else
				{
					variants[variantKey] = (activities, 1);
				}
			}

			analysis.VariantInfo.TotalCaseCount = totalCases;

			// Convert to variant data with proportions
			foreach (var kvp in variants)
			{
				analysis.VariantInfo.Variants[kvp.Key] = new VariantData
				{
					ActivitySequence = kvp.Value.Item1,
					CaseCount = kvp.Value.Item2,
					Proportion = totalCases > 0 ? (double)kvp.Value.Item2 / totalCases : 0.0
				};
			}

			// Build cumulative probabilities for efficient random selection
			BuildCumulativeProbabilities(analysis.VariantInfo);
		}

		/// <summary>
		/// Build cumulative probability distribution for weighted random selection
		/// </summary>
		private static void BuildCumulativeProbabilities(VariantDistribution distribution)
		{
			if (distribution.Variants.Count == 0)
			{
				distribution.VariantKeys = Array.Empty<string>();
				distribution.CumulativeProbabilities = Array.Empty<double>();
				return;
			}

			// Order variants by proportion (descending)
			var orderedVariants = distribution.Variants
				.OrderByDescending(v => v.Value.Proportion)
				.ToArray();

			distribution.VariantKeys = orderedVariants.Select(v => v.Key).ToArray();
			distribution.CumulativeProbabilities = new double[orderedVariants.Length];

			double cumulative = 0.0;
			for (int i = 0; i < orderedVariants.Length; i++)
			{
				cumulative += orderedVariants[i].Value.Proportion;
				distribution.CumulativeProbabilities[i] = cumulative;
			}

			// Ensure last value is exactly 1.0 (handle floating point rounding)
			if (orderedVariants.Length > 0)
			{
				// Summed doubles can end just below 1.0, for example 0.9999999999999999. Forcing
				// the last entry to 1.0 means every NextDouble draw, which is below 1.0, finds an
				// entry without running off the end.
				distribution.CumulativeProbabilities[^1] = 1.0;
			}
		}

		/// <summary>
		/// Select a variant based on the distribution weights
		/// </summary>
		private List<string> SelectVariantByDistribution(VariantDistribution distribution)
		{
			if (distribution.VariantKeys == null || distribution.VariantKeys.Length == 0)
			{
				// With no usable variant, each case becomes a single event named Activity_1.
				return new List<string> { "Activity_1" };
			}

			double randomValue = this._random.NextDouble();

			// Binary search to find the selected variant
			int index = Array.BinarySearch(distribution.CumulativeProbabilities!, randomValue);
			if (index < 0)
			{
				index = ~index; // Bitwise complement gives insertion point
			}

			// Handle edge case
			if (index >= distribution.VariantKeys.Length)
			{
				index = distribution.VariantKeys.Length - 1;
			}

			return distribution.Variants[distribution.VariantKeys[index]].ActivitySequence;
		}

		/// <summary>
		/// Analyze average durations for each activity
		/// </summary>
		private static void AnalyzeActivityDurations(SuperCaseView caseView, SourceDataAnalysis analysis)
		{
			var activityDurations = new Dictionary<string, List<TimeSpan>>();

			foreach (var caseRow in caseView.Rows)
			{
				var events = caseRow.GetEventArray();
				if (events == null || events.Length < 2)
					continue;

				// An activity's duration is the gap until the next event of the same case. The
				// last event of each case therefore contributes nothing.
				for (int i = 0; i < events.Length - 1; i++)
				{
					var activity = events[i].Activity ?? string.Empty;
					var startTime = events[i].Time;
					var endTime = events[i + 1].Time;

					if (!string.IsNullOrEmpty(activity))
					{
						var duration = endTime - startTime;
						// Negative gaps from out-of-order timestamps are ignored so they cannot
						// pull the average down.
						if (duration >= TimeSpan.Zero)
						{
							if (!activityDurations.TryGetValue(activity, out var durations))
							{
								durations = new List<TimeSpan>();
								activityDurations[activity] = durations;
							}
							durations.Add(duration);
						}
					}
				}
			}

			// Calculate average durations
			foreach (var kvp in activityDurations)
			{
				if (kvp.Value.Count > 0)
				{
					// The average is taken in ticks and truncated to a whole tick. For example,
					// gaps of 1 h and 2 h average to 1.5 h.
					analysis.ActivityDurations[kvp.Key] = TimeSpan.FromTicks(
						(long)kvp.Value.Average(d => d.Ticks));
				}
			}
		}

		/// <summary>
		/// Create column info from a column
		/// </summary>
		private ColumnInfo CreateColumnInfo(SuperColumn col, SuperCaseView caseView, bool isEventLevel)
		{
			var name = col.ColumnName ?? "Unknown";
			var isCaseIdColumn = name.Equals("CaseId", StringComparison.OrdinalIgnoreCase);
			var isActivityColumn = name.Equals("Activity", StringComparison.OrdinalIgnoreCase);
			var isTimestampColumn = name.Equals("Timestamp", StringComparison.OrdinalIgnoreCase);

			var info = new ColumnInfo
			{
				Name = name,
				DataType = col.DataType,
				IsEventLevel = isEventLevel,
				IsActivityColumn = isActivityColumn,
				IsCaseIdColumn = isCaseIdColumn,
				IsTimestampColumn = isTimestampColumn
			};

			// Skip special columns that we'll generate separately
			if (isCaseIdColumn || isActivityColumn || isTimestampColumn)
				return info;

			// Analyze value distribution for different types
			if (col.DataType == TypeEnum.String)
			{
				AnalyzeStringColumn(caseView, name, isEventLevel, info);
			}
			else if (IsNumericType(col.DataType))
			{
				AnalyzeNumericColumn(caseView, name, isEventLevel, info);
			}

			return info;
		}

		private static bool IsNumericType(TypeEnum dataType)
		{
			return dataType == TypeEnum.Int32 ||
			       dataType == TypeEnum.Int64 ||
			       dataType == TypeEnum.Single ||
			       dataType == TypeEnum.Double;
		}

		private static void AnalyzeStringColumn(SuperCaseView caseView, string colName, bool isEventLevel, ColumnInfo info)
		{
			var valueCounts = new Dictionary<string, int>();

			if (isEventLevel)
			{
				// Sample events for distribution
				foreach (var caseRow in caseView.Rows.Take(100))
				{
					var events = caseRow.GetEventArray();
					if (events == null)
						continue;

					foreach (var eventRow in events)
					{
						// Missing values are counted under the empty string, so they take a share
						// of the distribution and get their own synthetic category.
						string value = (eventRow.GetValue(colName)?.ToString()) ?? string.Empty;
						if (!valueCounts.TryGetValue(value, out var count))
							count = 0;
						valueCounts[value] = count + 1;
					}
				}
			}
			else
			{
				// Sample cases for distribution
				foreach (var caseRow in caseView.Rows.Take(100))
				{
					string value = (caseRow.GetValue(colName)?.ToString()) ?? string.Empty;
					if (!valueCounts.TryGetValue(value, out var count))
						count = 0;
					valueCounts[value] = count + 1;
				}
			}

			// Normalize to create distribution
			var total = valueCounts.Values.Sum();
			if (total > 0)
			{
				info.CategoryDistribution = valueCounts.ToDictionary(
					kvp => kvp.Key,
					kvp => (double)kvp.Value / total);

				// Create synthetic categories
				info.SyntheticCategories = new List<string>();
				// Categories are named colName_1 to colName_n, one per distinct sampled value. The
				// original values are never written out.
				for (int i = 1; i <= valueCounts.Count; i++)
				{
					info.SyntheticCategories.Add($"{colName}_{i}");
				}
			}
		}

		private static void AnalyzeNumericColumn(SuperCaseView caseView, string colName, bool isEventLevel, ColumnInfo info)
		{
			var values = new List<double>();

			if (isEventLevel)
			{
				foreach (var caseRow in caseView.Rows.Take(100))
				{
					var events = caseRow.GetEventArray();
					if (events == null)
						continue;

					foreach (var eventRow in events)
					{
						object? val = eventRow.GetValue(colName);
						if (val == null)
							continue;

						if (TryConvertToDouble(val, out var d))
						{
							values.Add(d);
						}
					}
				}
			}
			else
			{
				foreach (var caseRow in caseView.Rows.Take(100))
				{
					object? val = caseRow.GetValue(colName);
					if (val == null)
						continue;

					if (TryConvertToDouble(val, out var d))
					{
						values.Add(d);
					}
				}
			}

			// When no value could be read, Mean, Min, Max and StdDev stay 0, so every generated
			// number is 0.
			if (values.Count > 0)
			{
				info.Mean = values.Average();
				info.Min = values.Min();
				info.Max = values.Max();
				info.StdDev = CalculateStandardDeviation(values);
			}
		}

		private static bool TryConvertToDouble(object value, out double result)
		{
			result = 0;

			switch (value)
			{
				case double d:
					result = d;
					return true;
				case float f:
					result = f;
					return true;
				case int i:
					result = i;
					return true;
				case long l:
					result = l;
					return true;
				case decimal dec:
					result = (double)dec;
					return true;
				case short s:
					result = s;
					return true;
				case byte b:
					result = b;
					return true;
				default:
					var str = value?.ToString();
					// Boxed types not matched above are parsed as text with the invariant culture,
					// so "1,5" does not parse as 1.5.
					return str != null && double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
			}
		}

		private static double CalculateStandardDeviation(List<double> values)
		{
			// This is the population standard deviation, which divides by n. Below two values the
			// spread is reported as 0.
			if (values.Count < 2)
				return 0;

			var mean = values.Average();
			// For values 2, 4 and 6, the mean is 4, the variance is 8/3, and the result is about
			// 1.63.
			return Math.Sqrt(values.Average(v => Math.Pow(v - mean, 2)));
		}

		/// <summary>
		/// Generate synthetic CSV data
		/// </summary>
		private (byte[] csvData, int casesGenerated, int eventsGenerated) GenerateSyntheticCsv(
			SourceDataAnalysis analysis,
			Options options,
			IProgress<int>? progress,
			CancellationToken cancellationToken)
		{
			var sb = new System.Text.StringBuilder();
			var columnOrder = BuildCsvHeader(analysis, sb);

			var baseDate = new DateTime(2020, 1, 1, 8, 0, 0);
			var eventsGenerated = 0;

			for (int caseIndex = 0; caseIndex < options.NumberOfCases; caseIndex++)
			{
				// Breaking out still returns the partial CSV, but Generate checks the token again
				// and reports cancellation instead.
				if (cancellationToken.IsCancellationRequested)
					break;

				if (caseIndex % 100 == 0)
				{
					// Case generation spans 10 to 90 percent. Reports happen every 100 cases, for
					// example case 5000 of 10000 reports 50.
					var progressPercent = 10 + (int)((80.0 * caseIndex) / options.NumberOfCases);
					progress?.Report(progressPercent);
				}

				var eventsInCase = GenerateSyntheticCase(analysis, options, columnOrder, caseIndex, baseDate, sb);

				eventsGenerated += eventsInCase;
			}

			// The bytes are UTF-8 without a byte order mark.
			var csvBytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
			// The case count returned is the requested count, even when the loop stopped early.
			return (csvBytes, options.NumberOfCases, eventsGenerated);
		}

		private static List<string> BuildCsvHeader(SourceDataAnalysis analysis, System.Text.StringBuilder sb)
		{
			// CaseId, Activity and Timestamp always come first. GenerateEventRow relies on this
			// when it skips three columns.
			var columnOrder = new List<string> { "CaseId", "Activity", "Timestamp" };
			columnOrder.AddRange(analysis.Columns
				.Where(c => !c.IsCaseIdColumn && !c.IsActivityColumn && !c.IsTimestampColumn)
				.Select(c => c.Name));

			// Header names go through the same escaping as values, so names containing commas or
			// quotes still parse.
			sb.AppendLine(string.Join(",", columnOrder.Select(EscapeCsvValue)));
			return columnOrder;
		}

		/// <summary>
		/// Generate events for a single synthetic case. Returns number of events generated.
		/// </summary>
		private int GenerateSyntheticCase(
			SourceDataAnalysis analysis,
			Options options,
			List<string> columnOrder,
			int caseIndex,
			DateTime baseDate,
			System.Text.StringBuilder sb)
		{
			var caseAttributes = new Dictionary<string, object?>();
			foreach (var col in analysis.Columns.Where(c => !c.IsEventLevel && !c.IsCaseIdColumn && !c.IsActivityColumn && !c.IsTimestampColumn))
			{
				// Case-level values are drawn once per case and repeated on every event row of
				// that case.
				caseAttributes[col.Name] = GenerateSyntheticValue(col);
			}

			// Generate activity sequence based on variant distribution from source data
			// This ensures synthetic cases follow the same statistical patterns as real cases
			var activitySequence = SelectVariantByDistribution(analysis.VariantInfo);
			var eventsInCase = activitySequence.Count;

			// Case ids are numbered from 1 in generation order and carry nothing from the source.
			var caseId = $"Case_{caseIndex + 1}";
			// The start offset is 0 to 525599 minutes, which spreads case starts over 365 days.
			var currentTime = baseDate.AddMinutes(_random.Next(0, 525600));

			for (int eventIndex = 0; eventIndex < eventsInCase; eventIndex++)
			{
				currentTime = GenerateEventRow(
					analysis,
					options,
					columnOrder,
					caseId,
					caseAttributes,
					activitySequence,
					eventIndex,
					currentTime,
					sb);
			}

			return eventsInCase;
		}

		/// <summary>
		/// Generate a single event row and append it to the provided StringBuilder.
		/// Returns the updated current time (advanced by activity duration or a fallback).
		/// </summary>
		private DateTime GenerateEventRow(
			SourceDataAnalysis analysis,
			Options options,
			List<string> columnOrder,
			string caseId,
			Dictionary<string, object?> caseAttributes,
			List<string> activitySequence,
			int eventIndex,
			DateTime currentTime,
			System.Text.StringBuilder sb)
		{
			var csvRow = new List<string>
			{
				caseId
			};

			// Get activity from the selected sequence
			// This ensures synthetic events use the same activity names and order as real cases
			var activityIndex = Math.Min(eventIndex, activitySequence.Count - 1);
			var activityName = options.PreserveActivityNames
				? activitySequence[activityIndex]
				: $"Activity_{activityIndex + 1}";
			csvRow.Add(EscapeCsvValue(activityName));
			// Timestamps use a fixed invariant format, so the output does not depend on the
			// machine's culture.
			csvRow.Add(currentTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

			foreach (var colName in columnOrder.Skip(3))
			{
				// This lookup scans all columns for every cell. A name listed twice resolves to
				// its first entry.
				var col = analysis.Columns.FirstOrDefault(c => c.Name == colName);
				if (col == null)
				{
					csvRow.Add(string.Empty);
					continue;
				}

				// Event-level attributes generate new values per event
				if (col.IsEventLevel)
				{
					var value = GenerateSyntheticValue(col);
					csvRow.Add(FormatValue(value, col.DataType));
				}
				else
				{
					// Case-level attributes stay constant
					if (caseAttributes.TryGetValue(colName, out var value))
					{
						csvRow.Add(FormatValue(value, col.DataType));
					}
					else
					{
						csvRow.Add(string.Empty);
					}
				}
			}

			sb.AppendLine(string.Join(",", csvRow));

			// Advance time for next event (use derived duration if available)
			if (analysis.ActivityDurations.TryGetValue(activitySequence[activityIndex], out var duration))
			{
				// The multiplier lies in [0.5, 1.5). For example, a 2 h average becomes a step
				// between 1 h and 3 h.
				var variation = 0.5 + _random.NextDouble();
				return currentTime.AddTicks((long)(duration.Ticks * variation));
			}

			// For activities with no measured duration, including each case's last activity, the
			// time advances by 1 to 47 whole hours.
			return currentTime.AddHours(_random.Next(1, 48));
		}

		/// <summary>
		/// Generate a synthetic value for a column based on its type and distribution
		/// </summary>
		private object? GenerateSyntheticValue(ColumnInfo col)
		{
			return col.DataType switch
			{
				TypeEnum.String => GenerateSyntheticString(col),
				TypeEnum.Int32 => GenerateSyntheticInt32(col),
				TypeEnum.Int64 => GenerateSyntheticInt64(col),
				TypeEnum.Single => GenerateSyntheticSingle(col),
				TypeEnum.Double => GenerateSyntheticDouble(col),
				TypeEnum.Boolean => _random.NextDouble() > 0.5,
				_ => null
			};
		}

		private string GenerateSyntheticString(ColumnInfo col)
		{
			if (col.CategoryDistribution == null || col.SyntheticCategories == null || col.SyntheticCategories.Count == 0)
			{
				return $"{col.Name}_1";
			}

			// The weights follow the dictionary's enumeration order. Index i selects the i-th
			// synthetic name, so both lists must stay the same length and order.
			var weights = col.CategoryDistribution.Values.ToArray();

			// Select category based on distribution probabilities
			var randValue = _random.NextDouble();
			var cumulativeProbability = 0.0;
			var categoryIndex = 0;

			for (var i = 0; i < weights.Length; i++)
			{
				cumulativeProbability += weights[i];
				if (randValue <= cumulativeProbability)
				{
					categoryIndex = i;
					break;
				}
				// If rounding leaves the cumulative sum just below the draw, the last index is
				// kept and the loop never falls back to 0.
				categoryIndex = i;
			}

			// Ensure we don't go out of bounds
			if (categoryIndex >= col.SyntheticCategories.Count)
			{
				categoryIndex = col.SyntheticCategories.Count - 1;
			}

			// Return the corresponding synthetic category, not the original value
			return col.SyntheticCategories[categoryIndex];
		}

		private int GenerateSyntheticInt32(ColumnInfo col)
		{
			var value = GenerateNormalValue(col.Mean, col.StdDev);
			// Clamp to original min/max range
			value = Math.Max((double)col.Min, Math.Min(col.Max, value));
			// Rounding happens after clamping, so a result stays within the rounded bounds.
			return (int)Math.Round(value);
		}

		private long GenerateSyntheticInt64(ColumnInfo col)
		{
			var value = GenerateNormalValue(col.Mean, col.StdDev);
			// Clamp to original min/max range
			value = Math.Max((double)col.Min, Math.Min(col.Max, value));
			return (long)Math.Round(value);
		}

		private float GenerateSyntheticSingle(ColumnInfo col)
		{
			var value = GenerateNormalValue(col.Mean, col.StdDev);
			// Clamp to original min/max range
			value = Math.Max((double)col.Min, Math.Min(col.Max, value));
			return (float)value;
		}

		private double GenerateSyntheticDouble(ColumnInfo col)
		{
			var value = GenerateNormalValue(col.Mean, col.StdDev);
			// Clamp to original min/max range (Double has very large range)
			return Math.Max((double)col.Min, Math.Min(col.Max, value));
		}

		private double GenerateNormalValue(double mean, double stdDev)
		{
			// Box-Muller transform for normal distribution
			if (stdDev <= 0)
				return mean;

			// Two independent random values in (0,1]
			var u1 = 1.0 - _random.NextDouble();
			var u2 = 1.0 - _random.NextDouble();

			// Box-Muller transform
			var randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);

			// Scale by standard deviation and shift by mean
			return mean + stdDev * randStdNormal;
		}

		/// <summary>
		/// Escape a CSV value if needed
		/// </summary>
		private static string EscapeCsvValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return string.Empty;

			// Values are quoted only when they contain a comma, quote or line break. Inner quotes
			// are doubled, so a"b becomes "a""b".
			if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
			{
				return "\"" + value.Replace("\"", "\"\"") + "\"";
			}

			return value;
		}

		/// <summary>
		/// Format a value for CSV output
		/// </summary>
		private static string FormatValue(object? value, TypeEnum dataType)
		{
			if (value == null)
				return string.Empty;

			return dataType switch
			{
				TypeEnum.Single => ((float)value).ToString(CultureInfo.InvariantCulture),
				TypeEnum.Double => ((double)value).ToString(CultureInfo.InvariantCulture),
				TypeEnum.DateTime => ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
				TypeEnum.Boolean => (bool)value ? "True" : "False",
				TypeEnum.String => EscapeCsvValue(value.ToString() ?? string.Empty),
				_ => EscapeCsvValue(value.ToString() ?? string.Empty)
			};
		}
	}
}
