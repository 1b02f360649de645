/*
 * Describes one report package, listed in ProjectConfiguration.ReportPackages and identified by
 * PackageId.
 */
using System;


namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
	public class ReportPackageConfiguration
	{
        public Guid PackageId { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String EntryPoint { get; set; }
        public String OriginalFilename { get; set; }
    }
}
