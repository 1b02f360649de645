/*
 * Holds settings for one activity of a dataset. DatasetConfiguration keeps these in its
 * DatasetActivityInfos list, and DatasetId links each one back to its dataset.
 */
using System;


namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
	public class DatasetActivityInfoConfiguration
	{
        public Guid DatasetId { get; set; }

        public String ActivityName { get; set; }

        public String DisplayName { get; set; }

        public Boolean IsDerived { get; set; }

        public String Color { get; set; }

        public String Description { get; set; }

        public Int32? ConformanceIssueSeverity { get; set; }

        public Int32? ConformanceSource { get; set; }

        public String ConformanceNotes { get; set; }

        /// <summary>
        /// Like the other nullable values here, this stays null when no cost is set, which keeps it
        /// apart from a real zero.
        /// </summary>
        public Double? EstimatedCost { get; set; }

        public int? ExpectedOrder { get; set; }

        public Int64? EsimatedTime { get; set; }
    }
}
