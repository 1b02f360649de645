using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport
{
	/// <summary>
	/// What a capacity report measures: the resource (room, bed, ...) each case uses, the process steps
	/// timed between two activities, and the operating day the utilisation is measured against.
	/// Without InResourceActivityName/OutResourceActivityName the time in the resource runs from the
	/// first step's start activity to the last step's end activity.
	/// </summary>
	public class CapacityReportConfig
	{
		public string ReportTitle { get; set; } = "Capacity Report";

		/// <summary>
		/// The word for one resource in the report's text, e.g. "Room"; the plural adds "s".
		/// </summary>
		public string ResourceTerm { get; set; } = "Resource";

		public string ResourceColumnName { get; set; } = string.Empty;

		/// <summary>
		/// When not empty, only cases whose resource is listed are counted.
		/// </summary>
		public List<string> ResourceFilter { get; set; } = new List<string>();

		public string? CategoryColumnName { get; set; }

		public string? SpecialtyColumnName { get; set; }

		public string? InResourceActivityName { get; set; }

		public string? OutResourceActivityName { get; set; }

		public TimeSpan OperatingDayStart { get; set; } = TimeSpan.FromHours(8);

		public TimeSpan OperatingDayEnd { get; set; } = TimeSpan.FromHours(18);

		public List<CapacityProcessStep> Steps { get; set; } = new List<CapacityProcessStep>();

		/// <summary>
		/// The name of a resource as the report shows it: a bare number gets the resource term before
		/// it ("3" becomes "Room 3"), a blank name becomes "Unknown Room", any other name stays as it is.
		/// </summary>
		public string FormatResourceName(string resourceName)
		{
			if (string.IsNullOrWhiteSpace(resourceName))
			{
				return $"Unknown {ResourceTerm}";
			}

			var name = resourceName.Trim();
			return name.All(char.IsDigit) ? $"{ResourceTerm} {name}" : name;
		}
	}

	/// <summary>
	/// One timed step of the journey: from the time of one activity to the time of another, in minutes.
	/// </summary>
	public class CapacityProcessStep
	{
		public string Label { get; set; } = string.Empty;

		public string FromActivityName { get; set; } = string.Empty;

		public string ToActivityName { get; set; } = string.Empty;

		/// <summary>
		/// Chart colour of the step (CSS colour).
		/// </summary>
		public string Color { get; set; } = "#1a237e";
	}

	/// <summary>
	/// The figures of a capacity report; durations are in minutes unless the name says hours, percents are 0 to 100.
	/// </summary>
	public class CapacityReportOutput
	{
		public int TotalCases { get; set; }
		public int TotalWeekdays { get; set; }
		public int TotalResources { get; set; }
		public string DateRangeDisplay { get; set; } = string.Empty;
		public double CasesPerWeekday { get; set; }
		public double AverageCaseDurationMinutes { get; set; }
		public double TotalResourceHours { get; set; }
		public double ElectivePercent { get; set; }
		public double OverallUtilizationPercent { get; set; }

		public List<string> Resources { get; set; } = new List<string>();
		public List<string> ResourceDisplayNames { get; set; } = new List<string>();

		public List<StepKpi> StepKpis { get; set; } = new List<StepKpi>();
		public List<StepDurationSummary> StepDurations { get; set; } = new List<StepDurationSummary>();
		/// <summary>One row per resource (order of Resources), one median per step.</summary>
		public List<List<double>> StepByResourceMedians { get; set; } = new List<List<double>>();
		public List<StepHistogramData> StepHistograms { get; set; } = new List<StepHistogramData>();
		public List<ResourceUtilization> ResourceUtilizations { get; set; } = new List<ResourceUtilization>();

		/// <summary>Five-minute bins of the day ("00:00" ... "23:55").</summary>
		public List<string> TimeOfDayLabels { get; set; } = new List<string>();
		public List<DailyUsageTrace> DailyUsageTraces { get; set; } = new List<DailyUsageTrace>();
		public List<double> ConcurrentUsageAverage { get; set; } = new List<double>();
		public List<double> ConcurrentUsageP90 { get; set; } = new List<double>();
		/// <summary>One row per resource, 24 hourly values.</summary>
		public List<List<double>> ResourceByHourOccupancy { get; set; } = new List<List<double>>();

		/// <summary>Cases per day of the week, indexed by DayOfWeek (Sunday = 0).</summary>
		public int[] CasesByDayOfWeek { get; set; } = new int[7];
		/// <summary>Per category, cases per hour of the day (24 values).</summary>
		public Dictionary<string, int[]> CasesByHourByCategory { get; set; } = new Dictionary<string, int[]>();
		/// <summary>Per category (or specialty), case counts per resource in the order of Resources.</summary>
		public Dictionary<string, List<int>> CategoryMixByResource { get; set; } = new Dictionary<string, List<int>>();
		public Dictionary<string, List<int>> SpecialtyMixByResource { get; set; } = new Dictionary<string, List<int>>();

		public List<DailyResourceData> DailyResourceData { get; set; } = new List<DailyResourceData>();
		public List<ResourceSummaryRow> ResourceSummaryRows { get; set; } = new List<ResourceSummaryRow>();
	}

	public class StepKpi
	{
		public string Label { get; set; } = string.Empty;
		public double MedianMinutes { get; set; }
	}

	public class StepDurationSummary
	{
		public string Label { get; set; } = string.Empty;
		public string Color { get; set; } = string.Empty;
		public double Median { get; set; }
		public double Mean { get; set; }
		public double P25 { get; set; }
		public double P75 { get; set; }
		public double P90 { get; set; }
		public int Count { get; set; }
	}

	public class StepHistogramData
	{
		public string Label { get; set; } = string.Empty;
		public string Color { get; set; } = string.Empty;
		public List<double> Values { get; set; } = new List<double>();
		public double Median { get; set; }
		public double Mean { get; set; }
		public double P90 { get; set; }
	}

	public class ResourceUtilization
	{
		public string ResourceName { get; set; } = string.Empty;
		public double UtilizationPercent { get; set; }
		public double CasesPerWeekday { get; set; }
		public int TotalCases { get; set; }
	}

	/// <summary>
	/// Concurrent use over one day, one value per five-minute bin.
	/// </summary>
	public class DailyUsageTrace
	{
		public string DateLabel { get; set; } = string.Empty;
		public List<double> Values { get; set; } = new List<double>();
		public bool IsWeekend { get; set; }
	}

	public class DailyResourceData
	{
		public string DateLabel { get; set; } = string.Empty;
		public string DateString { get; set; } = string.Empty;
		public double ResourceHours { get; set; }
		public bool IsWeekend { get; set; }
		/// <summary>Cases per resource that day, in the order of Resources.</summary>
		public List<int> CasesPerResource { get; set; } = new List<int>();
	}

	public class ResourceSummaryRow
	{
		public string ResourceName { get; set; } = string.Empty;
		public int CaseCount { get; set; }
		public double UtilizationPercent { get; set; }
		public List<double> StepMedians { get; set; } = new List<double>();
		public double TotalJourneyMedian { get; set; }
	}

	/// <summary>
	/// The figures of a PACU (recovery unit) report: occupancy over the day, lengths of stay (minutes)
	/// and demand by source room.
	/// </summary>
	public class PacuReportOutput
	{
		public int TotalCases { get; set; }
		public int MaxConcurrent { get; set; }
		public double AvgPeakConcurrent { get; set; }
		public double MedianPacuStayMinutes { get; set; }
		public double AvgPacuStayMinutes { get; set; }
		public double P90PacuStayMinutes { get; set; }

		public List<string> TimeOfDayLabels { get; set; } = new List<string>();
		public List<PacuDailyOccupancyTrace> DailyOccupancyTraces { get; set; } = new List<PacuDailyOccupancyTrace>();
		public List<double> OccupancyAverage { get; set; } = new List<double>();
		public List<double> OccupancyP90 { get; set; } = new List<double>();

		public List<double> StayDurationValues { get; set; } = new List<double>();
		public double StayDurationMedian { get; set; }
		public double StayDurationP90 { get; set; }
		/// <summary>Stays by source room type ("OR", "END", "Other").</summary>
		public Dictionary<string, List<double>> StayByRoomType { get; set; } = new Dictionary<string, List<double>>();
		/// <summary>Stays by case type (e.g. elective, emergency).</summary>
		public Dictionary<string, List<double>> StayByCaseType { get; set; } = new Dictionary<string, List<double>>();

		/// <summary>Average occupancy, one row per day of the week (HeatmapDayLabels), 24 hourly values.</summary>
		public List<List<double>> OccupancyHeatmap { get; set; } = new List<List<double>>();
		public List<string> HeatmapDayLabels { get; set; } = new List<string>();

		public List<PacuDailyPeak> DailyPeakOccupancy { get; set; } = new List<PacuDailyPeak>();
		public List<PacuRoomDemand> DemandByRoom { get; set; } = new List<PacuRoomDemand>();
	}

	public class PacuDailyOccupancyTrace
	{
		public string DateLabel { get; set; } = string.Empty;
		public List<double> Values { get; set; } = new List<double>();
		public bool IsWeekend { get; set; }
	}

	public class PacuDailyPeak
	{
		public string DateLabel { get; set; } = string.Empty;
		public int PeakConcurrent { get; set; }
		public bool IsWeekend { get; set; }
	}

	public class PacuRoomDemand
	{
		public string RoomName { get; set; } = string.Empty;
		public int CaseCount { get; set; }
		public double MedianStayMinutes { get; set; }
	}
}
