using System;
using System.Collections.Generic;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of a notebook to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class NotebookConfiguration
	{
        /// <summary>
        /// Version number of the notebook configuration
        /// </summary>
        public Int32 Version { get; set; } = 2;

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
        /// Order of the notebook within an Investigation
        /// </summary>
        public Decimal? NotebookOrder { get; set; }

        /// <summary>
        /// Notebook blocks in a valdetor notebook
        /// </summary>
        public List<BlockConfiguration> Blocks { get; set; } = new List<BlockConfiguration>();

        /// <summary>
        /// Dashboard blocks in a valdetor dashboard
        /// </summary>
        public List<BlockConfiguration> DashboardBlocks { get; set; } = new List<BlockConfiguration>();

        /// <summary>
        /// Inline dashboard optionally attached to this notebook.
        /// </summary>
        public DashboardConfiguration NotebookDashboard { get; set; }

        /// <summary>
        /// Notebook type.
        /// 0 = Notebook, 1 = Dashboard, 2 = Template Notebook, 3 = Template Dashboard
        /// </summary>
        public Int32? NotebookType { get; set; }
    }
}
