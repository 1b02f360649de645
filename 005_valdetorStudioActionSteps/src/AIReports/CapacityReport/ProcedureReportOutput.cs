using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport
{
	/// <summary>
	/// Data for the Procedure Report: the scalars and typed arrays the report template's loops expect.
	/// </summary>
	public class ProcedureReportOutput
	{
		/// <summary>Total unique surgical cases across all procedures in scope (distinct CaseIds).</summary>
		public int TotalCases { get; set; }

		/// <summary>Number of distinct procedure codes after grouping.</summary>
		public int ProcedureTypeCount { get; set; }

		/// <summary>Procedure code of the highest-volume procedure.</summary>
		public string MostCommonProcedure { get; set; } = string.Empty;

		/// <summary>Case count behind MostCommonProcedure.</summary>
		public int MostCommonProcedureCount { get; set; }

		/// <summary>Mean duration across all procedures in minutes.</summary>
		public double AvgCaseDurationMinutes { get; set; }

		/// <summary>By-volume ranking, elective + emergency split per row.</summary>
		public List<ProcedureVolumeRow> CaseVolumeByProcedure { get; set; } = new List<ProcedureVolumeRow>();

		/// <summary>List of durations per procedure for the histogram panels.</summary>
		public List<ProcedureDurationDistribution> SurgeryDurationDistributions { get; set; } = new List<ProcedureDurationDistribution>();

		/// <summary>Capacity impact, one row per procedure with volume + duration + elective pct.</summary>
		public List<ProcedureCapacityRow> CapacityImpact { get; set; } = new List<ProcedureCapacityRow>();

		/// <summary>Per-step time breakdown.</summary>
		public List<ProcedureTimeBreakdownRow> TimeBreakdown { get; set; } = new List<ProcedureTimeBreakdownRow>();

		/// <summary>Duration variability, one row per procedure.</summary>
		public List<ProcedureVariabilityRow> DurationVariability { get; set; } = new List<ProcedureVariabilityRow>();

		/// <summary>Elective proportion + PACU median per code.</summary>
		public List<ProcedureCaseTypeRow> CaseTypeAndRecovery { get; set; } = new List<ProcedureCaseTypeRow>();

		/// <summary>Scheduling reference: one compound row per procedure.</summary>
		public List<ProcedureSchedulingRow> SchedulingReference { get; set; } = new List<ProcedureSchedulingRow>();
	}

	public class ProcedureVolumeRow
	{
		/// <summary>
		/// Each per-procedure row type keys on this code, so the tables can be joined by it.
		/// </summary>
		public string ProcedureCode { get; set; } = string.Empty;

		public int TotalCases { get; set; }

		/// <summary>
		/// Elective and emergency counts are kept as separate fields; the class does not check them
		/// against TotalCases.
		/// </summary>
		public int ElectiveCases { get; set; }

		public int EmergencyCases { get; set; }
	}

	public class ProcedureDurationDistribution
	{
		public string ProcedureCode { get; set; } = string.Empty;

		/// <summary>Per-case durations in minutes.</summary>
		public List<double> Durations { get; set; } = new List<double>();

		public double Median { get; set; }

		/// <summary>
		/// A percentile, so it is never below Median when both come from the same Durations list.
		/// </summary>
		public double P90 { get; set; }

		public double Mean { get; set; }
	}

	public class ProcedureCapacityRow
	{
		public string ProcedureCode { get; set; } = string.Empty;

		public int CaseCount { get; set; }

		public double AvgDurationMinutes { get; set; }

		/// <summary>
		/// Hours, whereas the other duration fields here are in minutes; a sum of case minutes must
		/// be divided by 60 before it is stored.
		/// </summary>
		public double TotalOrHours { get; set; }

		/// <summary>
		/// A percentage on a 0–100 scale, matching the CoefficientOfVariation fields rather than a
		/// 0–1 fraction.
		/// </summary>
		public double ElectivePercent { get; set; }
	}

	public class ProcedureTimeBreakdownRow
	{
		public string ProcedureCode { get; set; } = string.Empty;

		/// <summary>Ordered median durations per in-room step in minutes.</summary>
		public List<double> StepMedians { get; set; } = new List<double>();
	}

	public class ProcedureVariabilityRow
	{
		public string ProcedureCode { get; set; } = string.Empty;

		/// <summary>Coefficient of variation (SD / mean * 100).</summary>
		public double CoefficientOfVariation { get; set; }

		public int CaseCount { get; set; }
	}

	public class ProcedureCaseTypeRow
	{
		public string ProcedureCode { get; set; } = string.Empty;

		public double ElectivePercent { get; set; }

		/// <summary>
		/// PACU recovery time in minutes, kept apart from the in-room StepMedians.
		/// </summary>
		public double MedianPacuMinutes { get; set; }

		public int CaseCount { get; set; }
	}

	public class ProcedureSchedulingRow
	{
		public string ProcedureCode { get; set; } = string.Empty;

		public int CaseCount { get; set; }

		public double MedianDurationMinutes { get; set; }

		/// <summary>
		/// Lies between MedianDurationMinutes and P90DurationMinutes, because all three are
		/// percentiles of one set of durations.
		/// </summary>
		public double P75DurationMinutes { get; set; }

		public double P90DurationMinutes { get; set; }

		/// <summary>
		/// Uses the same SD / mean * 100 scale as ProcedureVariabilityRow, so both tables show one
		/// procedure at the same value.
		/// </summary>
		public double CoefficientOfVariation { get; set; }

		public double ElectivePercent { get; set; }

		public double MedianPacuMinutes { get; set; }

		/// <summary>Number of distinct rooms this procedure is scheduled in.</summary>
		public int RoomCount { get; set; }
	}
}
