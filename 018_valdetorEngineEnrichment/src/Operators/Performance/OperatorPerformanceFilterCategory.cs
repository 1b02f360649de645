using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Enrichment.Operators.Performance;

/// <summary>
/// Enrichment operator that enriches the case level performance. The following performance can be set:
/// Fast
/// Normal
/// Slow
/// Extreme
/// </summary>
public class OperatorPerformanceFilterCategory : IEnrichmentOperator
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
	/// This will mutate the log to add the categorical based on values.
	/// </summary>
	/// <param name="log">Log to enrich</param>
	/// <param name="enrichmentBlockId">Id of the enrichment operators block / parent that will have access to the result</param>
	public  SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings )
	{
		// Missing or unusable settings make the operator do nothing and return the log unchanged,
		// rather than throw.
		if (NewAttributeName == null)
			return log;

		if (AttributeName == null)
			return log;

		if (!log.HasColumn(AttributeName))
			return log;

		var column = log.GetColumn(AttributeName);
		if (column == null)
			return log;

		// Only TimeSpan columns can be labelled, since the values are read with "as TimeSpan?".
		if (column.DataType != TypeEnum.TimeSpan)
			return log;

		// Only filtered cases are labelled, and only they feed the default thresholds.
		var cases = FilterList.Execute(log.CaseView);

		// if the values have not been set then we default to the current value
		if (FastDuration == TimeSpan.Zero && NormalDuration == TimeSpan.Zero && SlowDuration == TimeSpan.Zero)
		{
			// Thresholds are computed only when all three are zero, then stored on the instance,
			// so later runs reuse them.
			ArgumentNullException.ThrowIfNull(column.ColumnName);
			(FastDuration, NormalDuration, SlowDuration) = CalculateDefaultDurations(cases, column.ColumnName);
		}

		// need to create the column if it does not exist
		if (!log.CaseTable.HasColumn(NewAttributeName))
			log.CaseTable.AddColumnLater(NewAttributeName, valdetor.Engine.Model.TypeEnum.String, false, SuperColumnType.Data, null, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);

		// move across all of the cases
		foreach (var c in cases.Rows)
		{
			// Values are read per case row, so an event-level attribute gives no case value here
			// and no label, even though the defaults may have been computed from its event values.
			var duration = c.GetValue(column.ColumnName) as TimeSpan?;
			if ( duration != null )
			{
				var category = CategoryText(duration.Value);
				c.SetValue(NewAttributeName, category);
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

	public static (TimeSpan fastDuration, TimeSpan normalDuration, TimeSpan slowDuration) CalculateDefaultDurations(SuperCaseView caseView, string attributeName)
	{
		TimeSpan fastDuration = TimeSpan.Zero;
		TimeSpan normalDuration = TimeSpan.Zero;
		TimeSpan slowDuration = TimeSpan.Zero;

		// validate the column and type
		if (!caseView.Log.HasColumn(attributeName))
		{
			throw new ArgumentException("Column: " + attributeName + " doesn't exist");
		}

		var column = caseView.Log.GetColumn(attributeName);
		if (column != null && column.DataType != TypeEnum.TimeSpan)
		{
			throw new ArgumentException("Column: " + attributeName + " is not a TimeSpan column");
		}

		TimeSpan[]? durations = null;
		// Case columns give one value per case. Any other source is read per event, so a case with
		// many events weighs more.
		if ( column != null && column.Source == SourceEnum.Case )
		{
			durations = caseView.Rows.Select(c => new { c, duration = c.GetValue(attributeName) as TimeSpan? })
				.Where(a => a.duration.HasValue)
				.Select(a => a.duration.Value)
				.ToArray();
		}
		else
		{
			durations = caseView.GetAllEvents().Select(e => new { e, duration = e.GetValue(attributeName) as TimeSpan? })
				.Where(a => a.duration.HasValue)
				.Select(a => a.duration.Value)
				.ToArray();

		}

		return CalculateDefaultDurations(durations);
	}

	public static (TimeSpan fastDuration, TimeSpan normalDuration, TimeSpan slowDuration) CalculateDefaultDurations(TimeSpan[]? durations)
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
		// This class reads its own type with Newtonsoft directly, unlike the other operators.
		var localSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<OperatorPerformanceFilterCategory>(text);
		if (localSettings != null)
		{
			if (localSettings.FilterListSettings != null)
				FilterList.LoadSettingsFromText(localSettings.FilterListSettings);

			AttributeName = localSettings.AttributeName;
			// Without NewAttributeName, Execute returns the log unchanged.
			NewAttributeName = localSettings.NewAttributeName;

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
		return ValdetorJson.SerializeObject(this);
	}

	/// <summary>
	/// Gets or sets the name of the TimeSpan attribute whose values are categorized. If this value is null nothing will be added to the log
	/// </summary>
	public string? AttributeName { get; set; } = null;

	/// <summary>
	/// Name of the case column that receives the labels. It is created as a string column if
	/// missing.
	/// </summary>
	public string? NewAttributeName { get; set; } = null;
	public TimeSpan FastDuration { get; set; } = TimeSpan.Zero;
	public TimeSpan NormalDuration { get; set; } = TimeSpan.Zero;
	public TimeSpan SlowDuration { get; set; } = TimeSpan.Zero;


	public string? FilterListSettings { get; set; } = null;
}
