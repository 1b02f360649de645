/*
 * Holds settings for the edge between two named activities of a dataset. DatasetConfiguration
 * keeps these in DatasetEdgeInfos.
 */
using System;


namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
	public class DatasetEdgeInfoConfiguration
	{
        public Guid DatasetId { get; set; }

        public String ActivityName1 { get; set; }

        public String ActivityName2 { get; set; }

        public String Color { get; set; }

        /// <summary>
        /// This is nullable, so an edge can carry no conformance data.
        /// </summary>
        public Int32? ConformanceIssueSeverity { get; set; }

        public Int32? ConformanceSource { get; set; }

        public String ConformanceNotes { get; set; }

        public String Description { get; set; }
    }
}
