using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst
{
	/// <summary>
	/// Output from Process Analyst report generation
	/// </summary>
	public class ProcessAnalystReportOutput
	{
		/// <summary>
		/// HTML content of the generated report
		/// </summary>
		public string Html { get; set; } = string.Empty;

		/// <summary>
		/// PDF bytes (if PDF conversion was successful)
		/// </summary>
		public byte[] PdfBytes { get; set; }

		/// <summary>
		/// Summary for programmatic access
		/// </summary>
		public ProcessAnalystSummary Summary { get; set; } = new ProcessAnalystSummary();
	}

	/// <summary>
	/// Summary information from the Process Analyst report
	/// </summary>
	public class ProcessAnalystSummary
	{
		/// <summary>
		/// Estimated annual savings in currency
		/// </summary>
		public decimal EstimatedAnnualSavings { get; set; }

		/// <summary>
		/// Estimated time savings in hours
		/// </summary>
		public decimal EstimatedTimeSavingsHours { get; set; }

		/// <summary>
		/// List of prioritized improvements
		/// </summary>
		public List<ProcessImprovement> TopImprovements { get; set; } = new List<ProcessImprovement>();

		/// <summary>
		/// Overall process assessment summary
		/// </summary>
		public string OverallAssessment { get; set; } = string.Empty;
	}

	/// <summary>
	/// Individual process improvement recommendation
	/// </summary>
	public class ProcessImprovement
	{
		/// <summary>
		/// Priority ranking (1 = highest priority)
		/// </summary>
		public int Priority { get; set; }

		/// <summary>
		/// Title of the improvement
		/// </summary>
		public string Title { get; set; } = string.Empty;

		/// <summary>
		/// Description of the issue or opportunity
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// Estimated monetary savings for this improvement
		/// </summary>
		public decimal? EstimatedSavings { get; set; }

		/// <summary>
		/// Business impact description
		/// </summary>
		public string BusinessImpact { get; set; } = string.Empty;

		/// <summary>
		/// Implementation effort level (High, Medium, Low)
		/// </summary>
		public string EffortLevel { get; set; } = string.Empty;

		/// <summary>
		/// Impact level (High, Medium, Low)
		/// </summary>
		public string ImpactLevel { get; set; } = string.Empty;

		/// <summary>
		/// Category of improvement
		/// </summary>
		public string Category { get; set; } = string.Empty;
	}
}
