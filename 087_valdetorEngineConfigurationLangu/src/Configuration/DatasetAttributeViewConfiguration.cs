using System;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of a dataset attribute view to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class DatasetAttributeViewConfiguration
    {
        /// <summary>
        /// DatasetAttributeViewId
        /// </summary>
        public Guid DatasetAttributeViewId { get; set; }

        /// <summary>
        /// Id of the datset
        /// </summary>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Name of the data view
        /// </summary>
        public String DataViewName { get; set; }

        /// <summary>
        /// Description of the data view
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Type of data view Table = 0, ListOfValues = 1
        /// </summary>
        public Int32 ViewType { get; set; }

        /// <summary>
        /// JSON string for view settings
        /// </summary>
        public String ViewSettings { get; set; }
    }
}
