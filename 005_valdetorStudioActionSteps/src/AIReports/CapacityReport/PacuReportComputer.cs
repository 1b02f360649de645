using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport;

/// <summary>
/// The PACU (recovery unit) report: each case's stay runs from its first "PACU In" to its first
/// "PACU Out"; cases without both, or with the Out before the In, are not PACU stays.
/// </summary>
public class PacuReportComputer
{
	private static readonly string[] DayNames = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

	/// <summary>
	/// Heatmap rows, Monday first.
	/// </summary>
	private static readonly DayOfWeek[] HeatmapDays =
	{
		DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
		DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday
	};

	public PacuReportOutput Compute(SuperCaseView caseView)
	{
		ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));

		var output = new PacuReportOutput();
		var stays = ExtractStays(caseView);

		output.TotalCases = stays.Count;
		// With no stays every section stays empty, so the generator leaves its charts out.
		if (stays.Count == 0)
		{
			return output;
		}

		var minutes = stays.Select(s => s.Minutes).ToList();
		output.MedianPacuStayMinutes = CapacityReportComputer.Percentile(minutes, 50);
		output.AvgPacuStayMinutes = minutes.Average();
		output.P90PacuStayMinutes = CapacityReportComputer.Percentile(minutes, 90);
		output.StayDurationValues = minutes;
		output.StayDurationMedian = output.MedianPacuStayMinutes;
		output.StayDurationP90 = output.P90PacuStayMinutes;

		foreach (var s in stays)
		{
			Add(output.StayByRoomType, OtReportPreset.RoomType(s.Room), s.Minutes);
			Add(output.StayByCaseType, s.CaseType ?? "Unknown", s.Minutes);
		}

		ComputeOccupancy(output, stays);

		// Rooms in name order, cases without a room under "Unknown".
		foreach (var room in stays.GroupBy(s => s.Room ?? "Unknown").OrderBy(g => g.Key, StringComparer.Ordinal))
		{
			output.DemandByRoom.Add(new PacuRoomDemand
			{
				RoomName = room.Key,
				CaseCount = room.Count(),
				MedianStayMinutes = CapacityReportComputer.Percentile(room.Select(s => s.Minutes).ToList(), 50)
			});
		}

		return output;
	}

	private static List<PacuStay> ExtractStays(SuperCaseView caseView)
	{
		var stays = new List<PacuStay>();
		foreach (var row in caseView.Rows)
		{
			// First occurrence of each activity, as the other reports read them.
			DateTime? pacuIn = null, pacuOut = null;
			foreach (var evt in row.Events)
			{
				if (evt.Activity == "PACU In" && pacuIn == null) pacuIn = evt.Time;
				else if (evt.Activity == "PACU Out" && pacuOut == null) pacuOut = evt.Time;
			}

			if (pacuIn == null || pacuOut == null || pacuOut < pacuIn)
			{
				continue;
			}

			stays.Add(new PacuStay
			{
				In = pacuIn.Value,
				Out = pacuOut.Value,
				Room = CapacityReportComputer.GetCaseAttribute(row, OtReportPreset.RoomColumnName),
				CaseType = CapacityReportComputer.GetCaseAttribute(row, "CASE_TYPE")
			});
		}

		return stays;
	}

	/// <summary>
	/// Patients in PACU per five-minute bin of each day (a stay counts on the day it began, in the
	/// bins whose start lies in [In, Out)), the weekday average and P90, the per-day peaks and the
	/// day-of-week by hour heatmap.
	/// </summary>
	private static void ComputeOccupancy(PacuReportOutput output, List<PacuStay> stays)
	{
		const int binsPerDay = 288;
		for (int m = 0; m < 1440; m += 5)
		{
			output.TimeOfDayLabels.Add($"{m / 60:D2}:{m % 60:D2}");
		}

		var byDate = stays.GroupBy(s => s.In.Date).OrderBy(g => g.Key).ToList();
		var daily = new Dictionary<DateTime, double[]>();
		foreach (var day in byDate)
		{
			var bins = new double[binsPerDay];
			for (int bin = 0; bin < binsPerDay; bin++)
			{
				var binTime = day.Key.AddMinutes(bin * 5);
				bins[bin] = day.Count(s => s.In <= binTime && binTime < s.Out);
			}
			daily[day.Key] = bins;

			bool isWeekend = IsWeekend(day.Key);
			var label = $"{DayNames[(int)day.Key.DayOfWeek]} {day.Key:MM-dd}";
			output.DailyOccupancyTraces.Add(new PacuDailyOccupancyTrace { DateLabel = label, Values = bins.ToList(), IsWeekend = isWeekend });
			// The peak falls at the start of some stay: the stays under way at that instant.
			output.DailyPeakOccupancy.Add(new PacuDailyPeak
			{
				DateLabel = label,
				PeakConcurrent = day.Max(s => day.Count(t => t.In <= s.In && s.In < t.Out || t == s)),
				IsWeekend = isWeekend
			});
		}

		output.MaxConcurrent = output.DailyPeakOccupancy.Max(p => p.PeakConcurrent);
		output.AvgPeakConcurrent = output.DailyPeakOccupancy.Average(p => p.PeakConcurrent);

		var weekdays = daily.Keys.Where(d => !IsWeekend(d)).ToList();
		for (int bin = 0; bin < binsPerDay; bin++)
		{
			var values = weekdays.Select(d => daily[d][bin]).ToList();
			output.OccupancyAverage.Add(values.Count > 0 ? values.Average() : 0);
			output.OccupancyP90.Add(CapacityReportComputer.Percentile(values, 90));
		}

		// Per day of the week present, the average over its dates of each hour's mean occupancy.
		foreach (var dow in HeatmapDays.Where(d => daily.Keys.Any(k => k.DayOfWeek == d)))
		{
			var dates = daily.Keys.Where(k => k.DayOfWeek == dow).ToList();
			output.HeatmapDayLabels.Add(dow.ToString());
			output.OccupancyHeatmap.Add(Enumerable.Range(0, 24)
				.Select(h => dates.Average(d => daily[d].Skip(h * 12).Take(12).Average()))
				.ToList());
		}
	}

	private static bool IsWeekend(DateTime date) => date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;

	private static void Add(Dictionary<string, List<double>> groups, string key, double value)
	{
		if (!groups.TryGetValue(key, out var list))
		{
			groups[key] = list = new List<double>();
		}
		list.Add(value);
	}

	private class PacuStay
	{
		public DateTime In { get; set; }
		public DateTime Out { get; set; }
		public double Minutes => (Out - In).TotalMinutes;
		public string? Room { get; set; }
		public string? CaseType { get; set; }
	}
}
