using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Types;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Enrichment.Operators.Performance;

/// <summary>
/// Enrichment operator that enriches the case level performance. The following performance can be set:
/// Fast
/// Normal
/// Slow
/// Extream
/// </summary>
public class OperatorPerformanceActivityAsCaseCategory : IEnrichmentOperator
{
	[JsonIgnore]
	public SuperFilterList FilterList { get; set; } = new SuperFilterList();

	/// <summary>
	/// Gets the operator name.
	/// </summary>
	/// <value>The name of the operator.</value>
	[JsonIgnore]
	public string OperatorName => GetType().Name;

	/// <summary>
	/// Completely execute the enrichment operator.
	/// This will mutate the log to add the categorical based on values in the activity.
	/// </summary>
	/// <param name="log">Log to enrich</param>
	/// <param name="enrichmentBlockId">Id of the enrichment operators block / parent that will have access to the result</param>
	public  SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings )
	{
		if (ActivityName == null)
			throw new ValdetorEngineException("NewAttributeName == null");

		// because we will store most of the results in the case table, we need to make sure we have a start time
		if (string.IsNullOrEmpty(log.EventTable.StartTimeColumnName))
			throw new ValdetorEngineException("Log does not have start time");

		// Cases outside the filter are left unlabelled, and only the filtered cases feed the
		// default thresholds below.
		var cases = FilterList.Execute(log.CaseView );

		// if the values have not been set then we default to the current value
		if (FastDuration == TimeSpan.Zero && NormalDuration == TimeSpan.Zero && SlowDuration == TimeSpan.Zero)
		{
			(FastDuration, NormalDuration, SlowDuration) = CalculateDefaultDurations(cases, ActivityName);
		}

		// The column name comes from the activity name, so two instances on the same activity
		// write to the same case column.
		var columnName = ActivityName + " - Case Performance";

		// need to create the attribute if it does not exist
		if (!log.CaseTable.HasColumn(columnName))
			log.CaseTable.AddColumnLater(columnName, valdetor.Engine.Model.TypeEnum.String, false, SuperColumnType.Data, null, null, columnName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);

		// move across all of the cases
		foreach (var c in cases.Rows)
		{
			// A null category means the case has no event of the activity, so an existing value in
			// the column is kept.
			var category = GetCategoryText(c);
			if (category == null)
				continue;
			c.SetValue(columnName, category);
		}
		return log;
	}

	private string? GetCategoryText(SuperCaseRow c)
	{
		if (ActivityName == null)
			throw new ValdetorEngineException("NewAttributeName == null");

		// get the value from this event
		var duration = CalculateCaseDuration(c, ActivityName);

		if ( duration.HasValue )
			return CategoryText(duration.Value);

		return null;
	}

	private static TimeSpan? CalculateCaseDuration(SuperCaseRow c, string activityName)
	{
		// A case may hold the activity more than once, so all of its events are taken and their
		// durations added up.
		var events = c.SelectSpecificEvents(activityName);
		if (events == null || events.Length == 0) return null;

		// Events without a duration are skipped, so a case with only such events has an empty
		// array.
		var durations = events
			.Where(e => e.Duration.HasValue)
			.Select(e => e.Duration.Value)
			.ToArray();
		// An empty array gives no duration, so the case is left unlabelled.
		if (durations.Length > 0)
			return SuperStatistics.Sum(durations);
		else
			return null;
	}

	private string CategoryText(TimeSpan duration)
	{
		// The checks run in order and each threshold is an upper bound with <=, so they only make
		// sense when Fast <= Normal <= Slow. For example, with 2, 8 and 9 minutes, 8 minutes is
		// Normal and 9.5 minutes is Extreme.
		if (duration < TimeSpan.Zero)
			return "Negative";
		if (duration <= FastDuration)
			return "Fast";
		if (duration <= NormalDuration)
			return "Normal";
		if (duration <= SlowDuration)
			return "Slow";
		return "Extreme";
	}

	public static (TimeSpan fastDuration, TimeSpan normalDuration, TimeSpan slowDuration) CalculateDefaultDurations(SuperCaseView caseView, string activityName)
	{
		TimeSpan fastDuration = TimeSpan.Zero;
		TimeSpan normalDuration = TimeSpan.Zero;
		TimeSpan slowDuration = TimeSpan.Zero;

		// Defaults use the summed duration per case, the same value the labels are based on, so
		// the percentiles match what gets labelled.
		return CalculateDefaultDurations(caseView.Rows.Select(c => new { c, duration = CalculateCaseDuration( c, activityName ) })
			.Where(a => a.duration.HasValue)
			.Select(a => a.duration.Value)
			.ToArray());
	}

	public static (TimeSpan fastDuration, TimeSpan normalDuration, TimeSpan slowDuration) CalculateDefaultDurations(TimeSpan[] durations)
	{
		TimeSpan fastDuration = TimeSpan.Zero;
		TimeSpan normalDuration = TimeSpan.Zero;
		TimeSpan slowDuration = TimeSpan.Zero;

		if (durations != null)
		{
			// Negative durations are left out so they cannot pull the thresholds down. They are
			// still labelled Negative by CategoryText.
			var positiveDuration = durations
				.Where(p => p >= TimeSpan.Zero)
				.ToArray();

			var fast = (TimeSpan?)SuperStatistics.Percentile(positiveDuration, 0.20);
			var normal = (TimeSpan?)SuperStatistics.Percentile(positiveDuration, 0.80);
			var slow = (TimeSpan?)SuperStatistics.Percentile(positiveDuration, 0.90);

			// If any percentile is missing, all three stay zero. Execute then sees zero again,
			// recomputes on every run, and every duration of zero or more is labelled Fast.
			if (fast.HasValue && normal.HasValue && slow.HasValue)
			{
				fastDuration = fast.Value;
				normalDuration = normal.Value;
				slowDuration = slow.Value;
			}
		}

		return (fastDuration, normalDuration, slowDuration);
	}

	/// <summary>
	/// Determine if this log has already been enriched by this operator
	/// </summary>
	/// <param name="log">Log to examine</param>
	/// <returns>True if already enriched by this operator</returns>
	public bool IsAlreadyCalculated(SuperLog log)
	{
		// Always false, so Execute runs every time and overwrites earlier labels.
		return false;
	}

	/// <summary>
	/// Load operator settings from JSON.
	/// </summary>
	/// <param name="text">JSON string with operator settings.</param>
	public void LoadSettingsFromText(string text)
	{
		// we will not save the filter list in this JSON so we need to use the activity version
		var localSettings = JsonSuperConverter.DeserializeObject<OperatorPerformanceActivityCategory>(text);
		// If the text deserializes to null, the current settings are left as they are.
		if (localSettings != null)
		{
			if (localSettings.FilterListSettings != null)
				FilterList.LoadSettingsFromText(localSettings.FilterListSettings);

			// Thresholds are copied as stored. If all three are zero, Execute computes them from
			// the data.
			ActivityName = localSettings.ActivityName;
			FastDuration = localSettings.FastDuration;
			NormalDuration = localSettings.NormalDuration;
			SlowDuration = localSettings.SlowDuration;
		}
	}

	/// <summary>
	/// Saves the operator settings into JSON
	/// </summary>
	/// <returns>Returns a JSON string with the operator settings.</returns>
	public string SaveSettingsToString()
	{
		// The filter list is ignored by JSON, so its settings are saved into this string property
		// before serializing.
		FilterListSettings = FilterList.SaveSettingsToString();
		return JsonSuperConverter.SerializeObject(this);
	}

	public string? ActivityName { get; set; } = null;
	public TimeSpan FastDuration { get; set; } = TimeSpan.Zero;
	public TimeSpan NormalDuration { get; set; } = TimeSpan.Zero;
	public TimeSpan SlowDuration { get; set; } = TimeSpan.Zero;


	public string? FilterListSettings { get; set; } = null;
}
