using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of an enrichment to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class ValdetorEnrichmentConfiguration
	{
        /// <summary>
        /// Version number of the enrichment configuration
        /// </summary>
        public Int32 Version { get; set; } = 2;

        /// <summary>
        /// Id of the enrichment
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Name of the enrichment
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Description of the enrichment
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Id of the source dataset for the enrichment
        /// </summary>
        public Guid? SourceDatasetId { get; set; }

        /// <summary>
        /// Id of the target dataset for the enrichment
        /// </summary>
        public Guid? TargetDatasetId { get; set; }

        /// <summary>
        /// Name of the target dataset for the enrichment
        /// </summary>
        public String TargetDatasetName { get; set; }

        /// <summary>
        /// Set of notebooks making up this enrichment
        /// </summary>
        public List<ValdetorEnrichmentNotebookConfiguration> Notebooks { get; set; }
    }
}
