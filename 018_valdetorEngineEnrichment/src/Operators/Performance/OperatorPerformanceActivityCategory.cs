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
/// Enrichment operator that enriches the activity level performance based on the activity duration. 
/// The following performance categories can be set:
/// Fast
/// Normal
/// Slow
/// Extream
/// </summary>
public class OperatorPerformanceActivityCategory : IEnrichmentOperator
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
	/// This will mutate the log to add the categorical based on values in the timespan column.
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

		// Only events of the filtered cases are labelled, and only they feed the default
		// thresholds.
		var cases = FilterList.Execute(log.CaseView );

		// if the values have not been set then we default to the current value
		if (FastDuration == TimeSpan.Zero && NormalDuration == TimeSpan.Zero && SlowDuration == TimeSpan.Zero)
		{
			(FastDuration, NormalDuration, SlowDuration) = CalculateDefaultDurations(cases, ActivityName);
		}

		// Labels go on the event table, one per event, unlike the case variant which writes to the
		// case table.
		var columnName = ActivityName + " - Performance";

		// need to create the attribute if it does not exist
		if (!log.EventTable.HasColumn(columnName))
			log.EventTable.AddColumnLater(columnName, valdetor.Engine.Model.TypeEnum.String, false, SuperColumnType.Data, null, null, columnName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);

		// move across all of the cases
		foreach (var c in cases.GetAllEvents())
		{
			var duration = c.Duration;
			if ( duration.HasValue && c.Activity == ActivityName )
			{
				var category = CategoryText(duration.Value);
				c.SetValue(columnName, category);
			}
		}
		return log;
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

		// Activity is matched by exact string equality, so a name that differs only by case or
		// spacing gives no durations and leaves all thresholds at zero.
		return CalculateDefaultDurations( caseView.GetAllEvents().Select(e => new { e, duration = e.Duration } )
			.Where(a => a.e.Activity == activityName && a.duration.HasValue)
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
			// Negative durations are left out of the percentiles but still labelled Negative.
			var positiveDuration = durations
				.Where(p => p >= TimeSpan.Zero)
				.ToArray();

			var fast = (TimeSpan?)SuperStatistics.Percentile(positiveDuration, 0.20);
			var normal = (TimeSpan?)SuperStatistics.Percentile(positiveDuration, 0.80);
			var slow = (TimeSpan?)SuperStatistics.Percentile(positiveDuration, 0.90);

			// All three percentiles must exist. Otherwise the zeros are returned and recalculated
			// on the next Execute.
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
	public bool IsAlreadyCalculated(SuperLog log )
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
