using System;
using System.Collections.Generic;


namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of an enrichment notebook to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class ValdetorEnrichmentNotebookConfiguration
	{
        /// <summary>
        /// Id of the notebook
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Name of the notebook
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Description of the notebook
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Type of notebook.  0 = Executed (normal), 1 = Parameterized
        /// </summary>
        public Int32? NotebookType { get; set; }

        /// <summary>
        /// Order of the notebook as a Decimal so it can be placed inbetween other notebooks
        /// </summary>
        public Decimal? NotebookOrder { get; set; }

        /// <summary>
        /// Set of blocks in the enrichment notebook
        /// </summary>
        public List<EnrichmentBlockConfiguration> Blocks { get; set; } = new List<EnrichmentBlockConfiguration>();

    }
}
