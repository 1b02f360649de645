/*
 * Holds settings for one variant of a dataset, and DatasetConfiguration keeps these in
 * DatasetVariantInfos. Severity is a string, separate from the nullable numeric conformance
 * values.
 */
using System;


namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
	public class DatasetVariantInfoConfiguration
	{
        public Guid DatasetId { get; set; }

        public String VariantFullString { get; set; }

        public String VariantName { get; set; }

        public String VarientDescription { get; set; }

        public String VariantGroupname { get; set; }

        public String Severity { get; set; }

        public Int32? ConformanceIssueSeverity { get; set; }

        public Int32? ConformanceSource { get; set; }

        public String ConformanceNotes { get; set; }

        /// <summary>
        /// When this is null the flag was not set, which differs from false.
        /// </summary>
        public Boolean? ConformanceIssue { get; set; }
    }
}
