namespace valdetor.Studio.Shared.Components.AIProjectWizard.Models
{
    /// <summary>
    /// Types of AI Reports that can be created during the wizard
    /// </summary>
    public enum AIReportType
    {
        /// <summary>
        /// AI Insights Report - executive summary of process insights
        /// </summary>
        InsightsReport,

        /// <summary>
        /// AI Process Analyst Report - full analysis of the scan results
        /// </summary>
        ProcessAnalystReport,

        /// <summary>
        /// AI GRC Report - governance, risk and compliance analysis
        /// </summary>
        GrcReport
    }

    /// <summary>
    /// Report generation frequency options
    /// </summary>
    public enum ReportFrequency
    {
        /// <summary>
        /// Generate only once
        /// </summary>
        Once,

        /// <summary>
        /// Generate weekly
        /// </summary>
        Weekly,

        /// <summary>
        /// Generate monthly
        /// </summary>
        Monthly
    }
}
