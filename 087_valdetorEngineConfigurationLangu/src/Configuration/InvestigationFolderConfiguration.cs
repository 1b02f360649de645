/*
 * Describes one investigation folder of a project, listed in
 * ProjectConfiguration.InvestigationFolders.
 */
using System;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
	public class InvestigationFolderConfiguration
	{

        public Int32 Version { get; set; } = 2;

        public Guid InvestigationFolderId { get; set; }

        public Guid ProjectId { get; set; }

        public String FolderName { get; set; }

        public String FolderDescription { get; set; }

        /// <summary>
        /// This is not nullable, so an unset order reads as 0.
        /// </summary>
        public decimal FolderOrder { get; set; }
    }
}
