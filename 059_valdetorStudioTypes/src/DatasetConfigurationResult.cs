/*
 * A plain settable result whose string defaults are "InsightsReport" for the report type and
 * "Once" for the email frequency.
 */
namespace valdetor.Studio.Types
{
    public class DatasetConfigurationResult
    {
        /// <summary>
        /// Starts false, like every flag here except CreateStandardAnalysis.
        /// </summary>
        public bool WizardWasRun { get; set; }
        public bool CreateStandardAnalysis { get; set; } = true;
        public bool EnableAIReports { get; set; }
        public bool EnableEmailNotification { get; set; }
        public string SelectedReportType { get; set; } = "InsightsReport";
        public string EmailFrequency { get; set; } = "Once";
        public bool NeedsEnrichmentRerun { get; set; }
    }
}
