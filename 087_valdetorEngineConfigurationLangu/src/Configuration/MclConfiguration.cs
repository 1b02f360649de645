using System;
using System.Collections.Generic;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Top level class to represent the configuration of a valdetor structures to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class MclConfiguration
	{
        /// <summary>
        /// Version number of the Mcl code
        /// </summary>
        public Int32 MclVersion { get; set; } = 2;

        /// <summary>
        /// Version number of the Log code
        /// </summary>
        public Int32 LogVersion { get; set; } = 12;

        /// <summary>
        /// Version number of the Notebook code
        /// </summary>
        public Int32 NotebookVersion { get; set; } = 3;

        /// <summary>
        /// Any notes related to the packaging of the Model Configuration Language (MCL) ZIP file
        /// </summary>
        public String PackageNotes { get; set; }

        /// <summary>
        /// Type of content in this configuration
        /// </summary>
        public MclContentType ContentType { get; set; }

        /// <summary>
        /// List of projects included in the configuration
        /// </summary>
        public List<ProjectConfiguration> Projects { get; set; }

        /// <summary>
        /// List of valdetor datasets included in the configuration
        /// </summary>
        public List<DatasetConfiguration> Datasets { get; set; }


        /// <summary>
        /// List of valdetor enrichments included in the configuration
        /// </summary>
        public List<ValdetorEnrichmentConfiguration> Enrichments { get; set; }


        /// <summary>
        /// List of valdetor investigations included in the configuration
        /// </summary>
        public List<InvestigationConfiguration> Investigations { get; set; }

        /// <summary>
        /// List of valdetor dashboards included in the configuration
        /// </summary>
        public List<DashboardConfiguration> Dashboards { get; set; }

        /// <summary>
        /// List of valdetor notebooks included in the configuration
        /// </summary>
        public List<NotebookConfiguration> Notebooks { get; set; }

        /// <summary>
        /// Enrichment tables for valdetor blocks included in the configuration
        /// </summary>
        public List<BlockConfiguration> Blocks { get; set; }

        /// <summary>
        /// Enrichment tables for valdetor enrichment blocks included in the configuration
        /// </summary>
        public List<EnrichmentBlockConfiguration> EnrichmentBlocks { get; set; }

        /// <summary>
        /// Enrichment tables for valdetor enrichment notebooks included in the configuration
        /// </summary>
        public List<ValdetorEnrichmentNotebookConfiguration> EnrichmentNotebooks { get; set; }

        /// <summary>
        /// List of generic settings stored at the project level
        /// </summary>
        public List<SettingsConfiguration> Settings { get; set; } = new List<SettingsConfiguration>();

        /// <summary>
        /// Empty public constructor for this class
        /// </summary>
        public MclConfiguration()
        {
        }

        /// <summary>
        /// Parameterized constructor to create a MCL Configuration structure for the specified type of content
        /// </summary>
        /// <param name="contentType"></param>
        public MclConfiguration(MclContentType contentType)
        {
            // Only ContentType is set here. The version properties keep their defaults of 2, 12
            // and 3, and Settings starts as an empty list. Every other list property stays null
            // until the caller assigns it, so code reading this object must allow for null
            // collections.
            ContentType = contentType;
        }
    }
}
