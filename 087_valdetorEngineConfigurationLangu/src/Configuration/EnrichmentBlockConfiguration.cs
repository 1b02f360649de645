using System;
using Newtonsoft.Json.Linq;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of an enrichment block to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class EnrichmentBlockConfiguration
	{
        /// <summary>
        /// Id of the block
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Title of the block
        /// </summary>
        public String Title { get; set; }

        /// <summary>
        /// Description of the block
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Name of the operator for the block
        /// </summary>
        public String OperatorTypeName { get; set; }

        /// <summary>
        /// JSON string containing the operator settings
        /// </summary>
        public String OperatorSettings { get; set; }

        /// <summary>
        /// Order the block appears in the notebook, in decimal form, so it can be placed inbetween blocks.
        /// </summary>
        public Decimal? BlockOrder { get; set; }
    }
}
