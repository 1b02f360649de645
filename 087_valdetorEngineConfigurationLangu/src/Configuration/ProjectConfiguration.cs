using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    /// <summary>
    /// Represents the configuration of a project to be imported export into a Model Configuration Language (MCL) ZIP file structure.
    /// </summary>
    public class ProjectConfiguration
	{
        /// <summary>
        /// Version number of the project configuration
        /// </summary>
        public Int32 Version { get; set; } = 2;

        /// <summary>
        /// Id of the project
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Name of the project
        /// </summary>
        public String ProjectName { get; set; }

        /// <summary>
        /// Id of the Tenant this project is associated with
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// Optional Tenant Name of the tenant the project is assigned to
        /// </summary>
        public String TenantName { get; set; }

        /// <summary>
        /// Optional description of the project
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Thumbnail image of the project
        /// </summary>
        public String Thumbnail { get; set; }

        /// <summary>
        /// Datasets included in the project
        /// </summary>
        public List<DatasetConfiguration> Datasets { get; set; } = new List<DatasetConfiguration>();

        /// <summary>
        /// Enrichments included in the project
        /// </summary>
        public List<ValdetorEnrichmentConfiguration> Enrichments { get; set; } = new List<ValdetorEnrichmentConfiguration>();

        /// <summary>
        /// Investigations in the project
        /// </summary>
        public List<InvestigationConfiguration> Investigations { get; set; } = new List<InvestigationConfiguration>();

        /// <summary>
        /// Investigation folders in the project
        /// </summary>
        public List<InvestigationFolderConfiguration> InvestigationFolders { get; set; } = new List<InvestigationFolderConfiguration>();

        /// <summary>
        /// Dashboards in the project
        /// </summary>
        public List<DashboardConfiguration> Dashboards { get; set; } = new List<DashboardConfiguration>();

        /// <summary>
        /// Report Packages in the project
        /// </summary>
        public List<ReportPackageConfiguration> ReportPackages { get; set; } = new List<ReportPackageConfiguration>();

        /// <summary>
        /// Generic settings stored at the project level
        /// </summary>
        public List<SettingsConfiguration> Settings { get; set; } = new List<SettingsConfiguration>();

    }
}
