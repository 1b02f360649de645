using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.Engine.Model.Super;

namespace valdetor.SemanticKernel.Enrichment.DatasetWizardAgent;

/// <summary>
/// Semantic Kernel plugin providing tools for analyzing event log datasets.
/// This plugin enables the DatasetWizardAgent to inspect activities, columns, cases, and process flows.
/// </summary>
public class DatasetWizardPlugin
{
	private readonly SuperLog _log;
	private readonly string _datasetName;

	/// <summary>
	/// Initializes a new instance of the <see cref="DatasetWizardPlugin"/> class.
	/// </summary>
	/// <param name="log">The SuperLog containing the event log data to analyze.</param>
	/// <param name="datasetName">The name of the loaded dataset.</param>
	public DatasetWizardPlugin(SuperLog log, string datasetName)
	{
		// Both arguments are required. An empty dataset name throws as well as a null one.
		ArgumentNullException.ThrowIfNull(log);
		ArgumentException.ThrowIfNullOrEmpty(datasetName);
		_log = log;
		_datasetName = datasetName;
	}

	#region Kernel Functions

	/// <summary>
	/// Gets all activities in the event log with their frequencies.
	/// </summary>
	/// <returns>A formatted list of activities with their counts.</returns>
	[KernelFunction("get_activities")]
	[Description("Get all activities in the event log with their frequencies. Use this to understand what activities exist before determining process type or case closure.")]
	public string GetActivities()
	{
		// Failures come back as the tool's text result instead of an exception, so the assistant
		// receives the message as output.
		try
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("=== ACTIVITIES IN EVENT LOG ===");
			sb.AppendLine();

			var activities = _log.CaseView.GetAllEvents()
				.GroupBy(e => e.Activity)
				.Select(g => new { Activity = g.Key, Count = g.Count() })
				.OrderByDescending(x => x.Count)
				.ToList();

			// Every event falls into exactly one group, so this sum equals the total event count.
			int totalEvents = activities.Sum(f => f.Count);

			sb.AppendLine($"Total unique activities: {activities.Count}");
			sb.AppendLine($"Total events: {totalEvents:N0}");
			sb.AppendLine();

			foreach (var activity in activities)
			{
				// For example, 250 occurrences out of 1,000 events gives 25.0%.
				double percent = totalEvents > 0 ? (double)activity.Count / totalEvents * 100 : 0;
				sb.AppendLine($"  {activity.Activity}: {activity.Count:N0} occurrences ({percent:F1}%)");
			}

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error getting activities: {ex.Message}";
		}
	}

	/// <summary>
	/// Gets all columns/attributes in the event log.
	/// </summary>
	/// <returns>A formatted list of columns with their data types.</returns>
	[KernelFunction("get_columns")]
	[Description("Get all columns/attributes in the event log with their types. Use this to understand the data structure.")]
	public string GetColumns()
	{
		try
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("=== COLUMNS IN EVENT LOG ===");
			sb.AppendLine();

			sb.AppendLine("Case-level attributes (one value per case):");
			foreach (var column in _log.CaseTable.ColumnList)
			{
				sb.AppendLine($"  - {column.ColumnName} ({column.DataType})");
			}

			sb.AppendLine();
			sb.AppendLine("Event-level attributes (one value per event):");
			foreach (var column in _log.EventTable.ColumnList)
			{
				sb.AppendLine($"  - {column.ColumnName} ({column.DataType})");
			}

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error getting columns: {ex.Message}";
		}
	}

	/// <summary>
	/// Gets dataset metadata.
	/// </summary>
	/// <returns>Dataset name, case count, and event count.</returns>
	[KernelFunction("get_dataset_info")]
	[Description("Get dataset name, case count, and event count. Use this to understand the scale of the data.")]
	public string GetDatasetInfo()
	{
		try
		{
			int caseCount = _log.CaseView.Rows.Count;
			int eventCount = _log.CaseView.GetAllEvents().Count();

			var sb = new System.Text.StringBuilder();
			sb.AppendLine("=== DATASET INFORMATION ===");
			sb.AppendLine();
			sb.AppendLine($"Dataset name: {_datasetName}");
			sb.AppendLine($"Number of cases: {caseCount:N0}");
			sb.AppendLine($"Number of events: {eventCount:N0}");
			// Zero cases gives 0 rather than a division by zero. For example, 1,200 events over
			// 300 cases gives 4.0.
			sb.AppendLine($"Average events per case: {(caseCount > 0 ? (double)eventCount / caseCount : 0):F1}");

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error getting dataset info: {ex.Message}";
		}
	}

	/// <summary>
	/// Gets a sample of case activity sequences.
	/// </summary>
	/// <param name="count">Number of sample cases to return (default 5, max 10).</param>
	/// <returns>Activity sequences from sample cases.</returns>
	[KernelFunction("get_sample_cases")]
	[Description("Get a sample of cases showing their activity sequences. Useful for understanding typical process flows.")]
	public string GetSampleCases(
		[Description("Number of sample cases to return (default 5, max 10)")] int count = 5)
	{
		try
		{
			// Clamps the requested count into 1..10, so 0 or a negative value gives 1 case and 25
			// gives 10.
			count = Math.Min(Math.Max(count, 1), 10);

			var sb = new System.Text.StringBuilder();
			sb.AppendLine($"=== SAMPLE CASES ({count}) ===");
			sb.AppendLine();

			// These are the first rows in view order, not a random sample.
			var sampleCases = _log.CaseView.Rows.Take(count).ToList();

			foreach (var caseRow in sampleCases)
			{
				sb.AppendLine($"Case: {caseRow.RowIndex}");
				sb.AppendLine($"  Events ({caseRow.Events.Length}):");

				// At most 15 events per case are listed. A case with 40 events shows 15 and then
				// "... and 25 more events".
				foreach (var evt in caseRow.Events.Take(15))
				{
					sb.AppendLine($"    - {evt.Activity} ({evt.Time:yyyy-MM-dd HH:mm})");
				}

				if (caseRow.Events.Length > 15)
				{
					sb.AppendLine($"    ... and {caseRow.Events.Length - 15} more events");
				}

				sb.AppendLine();
			}

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error getting sample cases: {ex.Message}";
		}
	}

	/// <summary>
	/// Gets the start activities of cases.
	/// </summary>
	/// <returns>Activities that start cases, with frequencies.</returns>
	[KernelFunction("get_start_activities")]
	[Description("Get the activities that cases start with, ranked by frequency. Useful for understanding where processes begin.")]
	public string GetStartActivities()
	{
		try
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("=== START ACTIVITIES ===");
			sb.AppendLine();

			// Empty cases are filtered out first because Events[0] would throw on them.
			var startActivities = _log.CaseView.Rows
				.Where(c => c.Events.Length > 0)
				.GroupBy(c => c.Events[0].Activity)
				.Select(g => new { Activity = g.Key, Count = g.Count() })
				.OrderByDescending(x => x.Count)
				.ToList();

			int totalCases = _log.CaseView.Rows.Count;

			foreach (var item in startActivities)
			{
				// The denominator counts every case, including cases with no events, so the shares
				// can add up to less than 100%. With no cases the list is empty and this line
				// never runs, so it never divides by zero.
				double percent = (double)item.Count / totalCases * 100;
				sb.AppendLine($"  {item.Activity}: {item.Count:N0} cases ({percent:F1}%)");
			}

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error getting start activities: {ex.Message}";
		}
	}

	/// <summary>
	/// Gets the end activities of cases.
	/// </summary>
	/// <returns>Activities that end cases, with frequencies.</returns>
	[KernelFunction("get_end_activities")]
	[Description("Get the activities that cases end with, ranked by frequency. Useful for identifying case completion indicators.")]
	public string GetEndActivities()
	{
		try
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("=== END ACTIVITIES ===");
			sb.AppendLine();

			// Empty cases are filtered out first because Events[^1] would throw on them.
			var endActivities = _log.CaseView.Rows
				.Where(c => c.Events.Length > 0)
				.GroupBy(c => c.Events[^1].Activity)
				.Select(g => new { Activity = g.Key, Count = g.Count() })
				.OrderByDescending(x => x.Count)
				.ToList();

			int totalCases = _log.CaseView.Rows.Count;

			foreach (var item in endActivities)
			{
				// Same denominator as for start activities: empty cases still count, so the shares
				// may total under 100%.
				double percent = (double)item.Count / totalCases * 100;
				sb.AppendLine($"  {item.Activity}: {item.Count:N0} cases ({percent:F1}%)");
			}

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error getting end activities: {ex.Message}";
		}
	}

	#endregion
}
