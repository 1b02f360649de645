using System;
using System.Collections.Generic;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of a dataset to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class DatasetConfiguration
	{
        /// <summary>
        /// Version number of the dataset configuration
        /// </summary>
        public Int32 Version { get; set; } = 2;

        /// <summary>
        /// Id of the dataset
        /// </summary>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Name of the dataset
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Description of the dataset
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Source of the dataset when imported
        /// </summary>
        public String Source { get; set; }

        /// <summary>
        /// Case Id column name
        /// </summary>
        public String CaseIdColumnName { get; set; }

        /// <summary>
        /// Activity column name
        /// </summary>
        public String ActivityColumnName { get; set; }

        /// <summary>
        /// Activity time column name
        /// </summary>
        public String ActivityTimeColumnName { get; set; }

        /// <summary>
        /// Resource column name
        /// </summary>
        public String ResourceColumnName { get; set; }

        /// <summary>
        /// Activity start column name
        /// </summary>
        public String ActivityStartTimeColumnName { get; set; }

        /// <summary>
        /// Set of activity infos in the dataset
        /// </summary>
        public List<DatasetActivityInfoConfiguration> DatasetActivityInfos { get; set; } = new List<DatasetActivityInfoConfiguration>();

        /// <summary>
        /// Set of attribute view in the dataset
        /// </summary>
        public List<DatasetAttributeViewConfiguration> DatasetAttributeViews { get; set; } = new List<DatasetAttributeViewConfiguration>();

        /// <summary>
        /// Set of edge infos in the dataset
        /// </summary>
        public List<DatasetEdgeInfoConfiguration> DatasetEdgeInfos { get; set; } = new List<DatasetEdgeInfoConfiguration>();

        /// <summary>
        /// Set of variant infos in the dataet
        /// </summary>
        public List<DatasetVariantInfoConfiguration> DatasetVariantInfos { get; set; } = new List<DatasetVariantInfoConfiguration>();
    }
}
