/*
 * Turns a view of case rows with timed events into a per-procedure report. ExtractCases flattens
 * each row into a private case record holding attribute strings, the first timestamp of each
 * activity, one duration per OtReportPreset.OtSteps entry, and surgery and PACU minutes. Compute
 * groups those records by procedure code, keeps procedures with at least MinCases cases, and hands
 * the groups to one method per report section; each method appends rows to its own list on the
 * shared output. Percentile, StdDev and CoefficientOfVariation supply the statistics, returning 0
 * when data is too sparse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport;

public class ProcedureReportComputer
{
	/// <summary>
	/// Threshold for the qualified set. Procedures below it still appear in case volume, but not in
	/// ProcedureTypeCount or any other section.
	/// </summary>
	private const int MinCases = 5;

	/// <summary>
	/// Throws on a null view. Cases with no procedure code still count in TotalCases and in the
	/// average surgery duration, but in no per-procedure section.
	/// </summary>
	public ProcedureReportOutput Compute(SuperCaseView caseView)
	{
		ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));

		var output = new ProcedureReportOutput();
		// Every row becomes a case, so TotalCases is the row count of the view.
		var cases = ExtractCases(caseView);

		output.TotalCases = cases.Count;
		// With no rows the output keeps its defaults apart from TotalCases = 0.
		if (cases.Count == 0)
		{
			return output;
		}

		// Group cases by procedure code
		var casesByProcedure = cases
			.Where(c => c.ProcedureCode != null)
			.GroupBy(c => c.ProcedureCode)
			.ToDictionary(g => g.Key, g => g.ToList());

		// Filter to procedures with >= MinCases
		var qualifiedProcedures = casesByProcedure
			.Where(kvp => kvp.Value.Count >= MinCases)
			.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

		// Counts only procedures that passed the MinCases filter.
		output.ProcedureTypeCount = qualifiedProcedures.Count;

		// KPI
		ComputeKpis(output, cases, qualifiedProcedures);

		// Section A: Case Volume by Procedure
		ComputeCaseVolume(output, casesByProcedure);

		// Section B: Surgery Duration — Median vs P90
		ComputeSurgeryDurations(output, qualifiedProcedures);

		// Section C: Capacity Impact
		ComputeCapacityImpact(output, qualifiedProcedures);

		// Section D: Procedure Time Breakdown
		ComputeTimeBreakdown(output, qualifiedProcedures);

		// Section E: Procedure Duration Variability
		ComputeDurationVariability(output, qualifiedProcedures);

		// Section F: Case Type & Recovery Link
		ComputeCaseTypeAndRecovery(output, qualifiedProcedures);

		// Scheduling Reference
		ComputeSchedulingReference(output, qualifiedProcedures);

		return output;
	}

	#region Data Extraction

	/// <summary>
	/// Durations are in minutes. Times are matched by exact activity name, so a differently spelled
	/// event leaves its field null.
	/// </summary>
	private static List<ProcedureCaseData> ExtractCases(SuperCaseView caseView)
	{
		var results = new List<ProcedureCaseData>();
		var steps = OtReportPreset.OtSteps;

		foreach (var row in caseView.Rows)
		{
			// Build activity timestamp lookup (first occurrence of each activity)
			var activityTimes = new Dictionary<string, DateTime>();
			// The first event in list order wins for each activity, not the earliest time, so this
			// relies on events being in time order.
			foreach (var evt in row.Events)
			{
				var activity = evt.Activity;
				if (activity != null && !activityTimes.ContainsKey(activity))
				{
					activityTimes[activity] = evt.Time;
				}
			}

			var d = new ProcedureCaseData
			{
				ProcedureCode = CapacityReportComputer.GetCaseAttribute(row, "STANDARD_PROCEDURE_CODE"),
				ProceduralRoom = CapacityReportComputer.GetCaseAttribute(row, "PROCEDURAL_ROOM"),
				CaseType = CapacityReportComputer.GetCaseAttribute(row, "CASE_TYPE"),
				Specialty = CapacityReportComputer.GetCaseAttribute(row, "SPECIALTY"),
				CaseDurationRaw = CapacityReportComputer.GetCaseAttribute(row, "CASE_DURATION"),
				CheckIn = GetActivityTime(activityTimes, "Check-in"),
				AnaesIn = GetActivityTime(activityTimes, "Anaesthesia Start"),
				InRoom = GetActivityTime(activityTimes, "In Room"),
				SurgIn = GetActivityTime(activityTimes, "Surgery Start"),
				SurgOut = GetActivityTime(activityTimes, "Surgery End"),
				AnaesOut = GetActivityTime(activityTimes, "Anaesthesia End"),
				OutRoom = GetActivityTime(activityTimes, "Out of Room"),
				PacuIn = GetActivityTime(activityTimes, "PACU In"),
				PacuOut = GetActivityTime(activityTimes, "PACU Out")
			};

			// Adds exactly one entry per preset step, at the same index as OtSteps;
			// ComputeTimeBreakdown reads StepDurations by that index. A missing endpoint or a
			// negative span (e.g. from 08:45 to 08:00) stores null, while 08:00 to 08:45 stores
			// 45.
			foreach (var step in steps)
			{
				if (activityTimes.TryGetValue(step.FromActivityName, out var fromTime) &&
					activityTimes.TryGetValue(step.ToActivityName, out var toTime))
				{
					var duration = (toTime - fromTime).TotalMinutes;
					d.StepDurations.Add(duration >= 0 ? duration : (double?)null);
				}
				else
				{
					d.StepDurations.Add(null);
				}
			}

			// Surgery Start to Surgery End duration
			if (d.SurgIn.HasValue && d.SurgOut.HasValue)
			{
				// Negative spans are dropped, leaving SurgeryDurationMinutes null so the case is
				// skipped by every duration statistic.
				var dur = (d.SurgOut.Value - d.SurgIn.Value).TotalMinutes;
				if (dur >= 0)
				{
					d.SurgeryDurationMinutes = dur;
				}
			}

			// PACU In to PACU Out duration
			if (d.PacuIn.HasValue && d.PacuOut.HasValue)
			{
				// Same rule as surgery: only a non-negative PACU span is kept.
				var pacuDur = (d.PacuOut.Value - d.PacuIn.Value).TotalMinutes;
				if (pacuDur >= 0)
				{
					d.PacuDurationMinutes = pacuDur;
				}
			}

			results.Add(d);
		}

		return results;
	}

	#endregion

	#region KPI

	/// <summary>
	/// The average covers all cases with a surgery duration, including those without a code or
	/// below MinCases.
	/// </summary>
	private static void ComputeKpis(
		ProcedureReportOutput output,
		List<ProcedureCaseData> cases,
		Dictionary<string, List<ProcedureCaseData>> qualifiedProcedures)
	{
		// Most common procedure
		if (qualifiedProcedures.Count > 0)
		{
			// OrderByDescending is a stable sort, so when two procedures tie on count, the one
			// enumerated first in the dictionary is chosen.
			var mostCommon = qualifiedProcedures
				.OrderByDescending(kvp => kvp.Value.Count)
				.First();
			output.MostCommonProcedure = mostCommon.Key;
			output.MostCommonProcedureCount = mostCommon.Value.Count;
		}

		// Average procedure duration
		var surgDurations = cases
			.Where(c => c.SurgeryDurationMinutes.HasValue)
			.Select(c => c.SurgeryDurationMinutes!.Value)
			.ToList();
		// 0 when no case has both surgery timestamps in order.
		output.AvgCaseDurationMinutes = surgDurations.Count > 0 ? surgDurations.Average() : 0;
	}

	#endregion

	#region Section A: Case Volume by Procedure

	/// <summary>
	/// Uses every coded procedure, not just qualified ones, so small procedures can appear here and
	/// nowhere else.
	/// </summary>
	private static void ComputeCaseVolume(
		ProcedureReportOutput output,
		Dictionary<string, List<ProcedureCaseData>> casesByProcedure)
	{
		// Top 20 by volume
		var topByVolume = casesByProcedure
			.OrderByDescending(kvp => kvp.Value.Count)
			.Take(20)
			.ToList();

		foreach (var kvp in topByVolume)
		{
			var elective = kvp.Value.Count(c => IsElective(c.CaseType));
			// Anything not elective counts as emergency, including a null or unrecognised case
			// type.
			var emergency = kvp.Value.Count - elective;
			output.CaseVolumeByProcedure.Add(new ProcedureVolumeRow
			{
				ProcedureCode = kvp.Key,
				TotalCases = kvp.Value.Count,
				ElectiveCases = elective,
				EmergencyCases = emergency
			});
		}
	}

	#endregion

	#region Section B: Surgery Duration Distribution

	/// <summary>
	/// Keeps the twelve largest qualified procedures. Median, P90 and Mean are 0 when none of a
	/// procedure's cases has a valid surgery duration.
	/// </summary>
	private static void ComputeSurgeryDurations(
		ProcedureReportOutput output,
		Dictionary<string, List<ProcedureCaseData>> qualifiedProcedures)
	{
		// Top 12 by volume
		var top12 = qualifiedProcedures
			.OrderByDescending(kvp => kvp.Value.Count)
			.Take(12)
			.ToList();

		foreach (var kvp in top12)
		{
			var durations = kvp.Value
				.Where(c => c.SurgeryDurationMinutes.HasValue)
				.Select(c => c.SurgeryDurationMinutes!.Value)
				.ToList();

			output.SurgeryDurationDistributions.Add(new ProcedureDurationDistribution
			{
				ProcedureCode = kvp.Key,
				Durations = durations,
				Median = Median(durations),
				P90 = Percentile(durations, 90),
				Mean = durations.Count > 0 ? durations.Average() : 0
			});
		}
	}

	#endregion

	#region Section C: Capacity Impact

	/// <summary>
	/// Covers every qualified procedure in dictionary order. For example, durations 90, 120 and 150
	/// give avg 120 and TotalOrHours 360 / 60 = 6; 3 elective out of 5 cases gives 60.
	/// </summary>
	private static void ComputeCapacityImpact(
		ProcedureReportOutput output,
		Dictionary<string, List<ProcedureCaseData>> qualifiedProcedures)
	{
		foreach (var kvp in qualifiedProcedures)
		{
			var durations = kvp.Value
				.Where(c => c.SurgeryDurationMinutes.HasValue)
				.Select(c => c.SurgeryDurationMinutes!.Value)
				.ToList();

			var avgDuration = durations.Count > 0 ? durations.Average() : 0;
			// Cases without a valid surgery duration add nothing to the hours but still count in
			// CaseCount.
			var totalHours = durations.Sum() / 60.0;
			var electivePercent = kvp.Value.Count > 0
				? (double)kvp.Value.Count(c => IsElective(c.CaseType)) / kvp.Value.Count * 100
				: 0;

			output.CapacityImpact.Add(new ProcedureCapacityRow
			{
				ProcedureCode = kvp.Key,
				CaseCount = kvp.Value.Count,
				AvgDurationMinutes = avgDuration,
				TotalOrHours = totalHours,
				ElectivePercent = electivePercent
			});
		}
	}

	#endregion

	#region Section D: Procedure Time Breakdown

	/// <summary>
	/// StepMedians[i] is the median of step i across the procedure's cases, ignoring null entries.
	/// It is 0 when no case has that step, which reads the same as a true zero median.
	/// </summary>
	private static void ComputeTimeBreakdown(
		ProcedureReportOutput output,
		Dictionary<string, List<ProcedureCaseData>> qualifiedProcedures)
	{
		var stepCount = OtReportPreset.OtSteps.Count;

		// Top 15 by volume
		var top15 = qualifiedProcedures
			.OrderByDescending(kvp => kvp.Value.Count)
			.Take(15)
			.ToList();

		foreach (var kvp in top15)
		{
			var medians = new List<double>(stepCount);
			for (int i = 0; i < stepCount; i++)
			{
				var stepIndex = i;
				var values = kvp.Value
					.Select(c => c.StepDurations[stepIndex])
					.Where(v => v.HasValue)
					.Select(v => v!.Value)
					.ToList();

				medians.Add(Median(values));
			}

			output.TimeBreakdown.Add(new ProcedureTimeBreakdownRow
			{
				ProcedureCode = kvp.Key,
				StepMedians = medians
			});
		}
	}

	#endregion

	#region Section E: Duration Variability

	/// <summary>
	/// CoefficientOfVariation is 0 when fewer than two cases have a surgery duration.
	/// </summary>
	private static void ComputeDurationVariability(
		ProcedureReportOutput output,
		Dictionary<string, List<ProcedureCaseData>> qualifiedProcedures)
	{
		// Top 15 by volume
		var top15 = qualifiedProcedures
			.OrderByDescending(kvp => kvp.Value.Count)
			.Take(15)
			.ToList();

		foreach (var kvp in top15)
		{
			var durations = kvp.Value
				.Where(c => c.SurgeryDurationMinutes.HasValue)
				.Select(c => c.SurgeryDurationMinutes!.Value)
				.ToList();

			var cv = CoefficientOfVariation(durations);

			output.DurationVariability.Add(new ProcedureVariabilityRow
			{
				ProcedureCode = kvp.Key,
				CoefficientOfVariation = cv,
				CaseCount = kvp.Value.Count
			});
		}
	}

	#endregion

	#region Section F: Case Type & Recovery Link

	/// <summary>
	/// MedianPacuMinutes is 0 when no case in the procedure has a valid PACU span.
	/// </summary>
	private static void ComputeCaseTypeAndRecovery(
		ProcedureReportOutput output,
		Dictionary<string, List<ProcedureCaseData>> qualifiedProcedures)
	{
		// Top 15 by volume
		var top15 = qualifiedProcedures
			.OrderByDescending(kvp => kvp.Value.Count)
			.Take(15)
			.ToList();

		foreach (var kvp in top15)
		{
			var electivePercent = kvp.Value.Count > 0
				? (double)kvp.Value.Count(c => IsElective(c.CaseType)) / kvp.Value.Count * 100
				: 0;

			var pacuDurations = kvp.Value
				.Where(c => c.PacuDurationMinutes.HasValue)
				.Select(c => c.PacuDurationMinutes!.Value)
				.ToList();

			output.CaseTypeAndRecovery.Add(new ProcedureCaseTypeRow
			{
				ProcedureCode = kvp.Key,
				ElectivePercent = electivePercent,
				MedianPacuMinutes = Median(pacuDurations),
				CaseCount = kvp.Value.Count
			});
		}
	}

	#endregion

	#region Scheduling Reference

	/// <summary>
	/// Rows are ordered by procedure code with the default string comparer, unlike the
	/// volume-ordered sections.
	/// </summary>
	private static void ComputeSchedulingReference(
		ProcedureReportOutput output,
		Dictionary<string, List<ProcedureCaseData>> qualifiedProcedures)
	{
		foreach (var kvp in qualifiedProcedures.OrderBy(k => k.Key))
		{
			var durations = kvp.Value
				.Where(c => c.SurgeryDurationMinutes.HasValue)
				.Select(c => c.SurgeryDurationMinutes!.Value)
				.ToList();

			var pacuDurations = kvp.Value
				.Where(c => c.PacuDurationMinutes.HasValue)
				.Select(c => c.PacuDurationMinutes!.Value)
				.ToList();

			var electivePercent = kvp.Value.Count > 0
				? (double)kvp.Value.Count(c => IsElective(c.CaseType)) / kvp.Value.Count * 100
				: 0;

			// Counts distinct non-null room strings, compared exactly, so case or spacing
			// differences count as separate rooms.
			var rooms = kvp.Value
				.Where(c => c.ProceduralRoom != null)
				.Select(c => c.ProceduralRoom!)
				.Distinct()
				.Count();

			output.SchedulingReference.Add(new ProcedureSchedulingRow
			{
				ProcedureCode = kvp.Key,
				CaseCount = kvp.Value.Count,
				MedianDurationMinutes = Median(durations),
				P75DurationMinutes = Percentile(durations, 75),
				P90DurationMinutes = Percentile(durations, 90),
				CoefficientOfVariation = CoefficientOfVariation(durations),
				ElectivePercent = electivePercent,
				MedianPacuMinutes = Median(pacuDurations),
				RoomCount = rooms
			});
		}
	}

	#endregion

	#region Helpers

	/// <summary>
	/// One record per row of the case view. Only ProcedureCode, ProceduralRoom, CaseType, the
	/// derived durations and StepDurations feed the report sections.
	/// </summary>
	private class ProcedureCaseData
	{
		public string? ProcedureCode { get; set; }
		public string? ProceduralRoom { get; set; }
		public string? CaseType { get; set; }
		public string? Specialty { get; set; }
		public string? CaseDurationRaw { get; set; }

		public DateTime? CheckIn { get; set; }
		public DateTime? AnaesIn { get; set; }
		public DateTime? InRoom { get; set; }
		public DateTime? SurgIn { get; set; }
		public DateTime? SurgOut { get; set; }
		public DateTime? AnaesOut { get; set; }
		public DateTime? OutRoom { get; set; }
		public DateTime? PacuIn { get; set; }
		public DateTime? PacuOut { get; set; }

		public double? SurgeryDurationMinutes { get; set; }
		public double? PacuDurationMinutes { get; set; }

		/// <summary>
		/// Index-aligned with OtReportPreset.OtSteps; null marks a step whose endpoints are missing
		/// or out of order.
		/// </summary>
		public List<double?> StepDurations { get; set; } = new();
	}

	private static DateTime? GetActivityTime(Dictionary<string, DateTime> activityTimes, string activityName)
	{
		return activityTimes.TryGetValue(activityName, out var time) ? time : null;
	}

	/// <summary>
	/// Returns the 50th percentile using the same interpolation, e.g. [10, 20, 30, 40] gives index
	/// 1.5 and a median of 25.
	/// </summary>
	private static double Median(List<double> data)
	{
		return Percentile(data, 50);
	}

	/// <summary>
	/// Linear interpolation between closest ranks on a sorted copy, leaving the input list
	/// unchanged. For [10, 20, 30, 40] at p = 90: index = 3 × 0.9 = 2.7, so 30 × 0.3 + 40 × 0.7 =
	/// 37. An empty list gives 0 and a single value gives that value.
	/// </summary>
	private static double Percentile(List<double> data, double p)
	{
		if (data.Count == 0)
			return 0;

		var sorted = data.OrderBy(x => x).ToList();
		var index = (sorted.Count - 1) * (p / 100.0);
		var lower = (int)Math.Floor(index);
		var upper = (int)Math.Ceiling(index);

		if (lower == upper)
			return sorted[lower];

		return sorted[lower] * (upper - index) + sorted[upper] * (index - lower);
	}

	/// <summary>
	/// Sample standard deviation, dividing by n − 1; fewer than two values give 0 to avoid dividing
	/// by zero.
	/// </summary>
	private static double StdDev(List<double> data)
	{
		if (data.Count < 2)
			return 0;

		var mean = data.Average();
		var sumSquaredDiff = data.Sum(x => (x - mean) * (x - mean));
		return Math.Sqrt(sumSquaredDiff / (data.Count - 1));
	}

	/// <summary>
	/// Returned as a percentage. For [90, 110]: mean 100, squared deviations sum to 200, std dev =
	/// √200 ≈ 14.14, so CV ≈ 14.14. A zero mean returns 0 rather than dividing by zero.
	/// </summary>
	private static double CoefficientOfVariation(List<double> data)
	{
		if (data.Count < 2)
			return 0;

		var mean = data.Average();
		if (mean == 0)
			return 0;

		return StdDev(data) / mean * 100;
	}

	private static bool IsElective(string? caseType)
	{
		if (caseType == null) return false;
		// Case-insensitive substring match, so any case type containing "elective" anywhere
		// counts.
		return caseType.Contains("Elective", StringComparison.OrdinalIgnoreCase);
	}

	#endregion
}
