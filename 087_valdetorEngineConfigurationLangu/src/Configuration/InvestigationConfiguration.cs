using System;
using System.Collections.Generic;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of an investigation to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class InvestigationConfiguration
	{
        /// <summary>
        /// Version number of the Investigation configuration
        /// </summary>
        public Int32 Version { get; set; } = 2;

        /// <summary>
        /// Id of the investigation
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Name of the investigation
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Description of the investigation
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Id of the dataset the investigation uses
        /// </summary>
        public Guid? DatasetId { get; set; }

        /// <summary>
        /// Id of the project the investigation is attached to
        /// </summary>
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// Order the investigation appears in the list in decimal form, so it can be placed inbetween other investigations.
        /// </summary>
        public Decimal? InvestigationOrder { get; set; }

        /// <summary>
        /// Id of the investigation folder the investigation lives in
        /// </summary>
        public Guid? InvestigationFolderId { get; set; }

        /// <summary>
        /// MainNotebook for the investigation
        /// </summary>
        public NotebookConfiguration MainNotebook { get; set; }

        /// <summary>
        /// List of other notebooks for the investigation
        /// </summary>
        public List<NotebookConfiguration> Notebooks { get; set; }    
    }
}
