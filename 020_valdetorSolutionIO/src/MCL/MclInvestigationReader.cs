using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using Newtonsoft.Json;
using System;

namespace valdetor.SolutionIO.MCL
{
    /// <summary>
    /// Class used to convert MCL configurations into the objects required to import the notebook to a database.
    /// </summary>
    public class MclInvestigationReader
    {
        ReplaceGuidsList _replaceGuidsList;
        ValdetorDatabase _database;
        Guid? _createdByUserId;

        /// <summary>
        /// Constructor to manage the MCL to notebook object conversion.  Use the CreateInvestigationFromMCL() to perform the conversion.
        /// </summary>
        /// <param name="replaceGuidsList">List of the guids that need to be changed/updated when importing them to a project</param>
        /// <param name="database">Database linked to as the target to write our notebook configuration to</param>
        /// <param name="createdByUserId">The ID of the user that created this new notebook if a new user is created</param>
        public MclInvestigationReader (ReplaceGuidsList replaceGuidsList, ValdetorDatabase database, Guid? createdByUserId = null)
        {
            _replaceGuidsList = replaceGuidsList;
            _database = database;
            _createdByUserId = createdByUserId;
        }

        /// <summary>
        /// Generates new notebook configuration records in the database being managed by this project based on the input MCL JSON text.
        /// </summary>
        /// <param name="mclText">String of text that represent the MCL configuration we are converting to objects in our database</param>
        /// <param name="datasetId">ID of the dataset that this notebook will bind to</param>
        /// <param name="projectId">The ID of the project that the notebook is being written to.</param>
        /// <returns>TblInvestigation object representing the Main notebook configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblInvestigation CreateInvestigationFromMCL(string mclText, Guid datasetId, Guid projectId)
        {
            // A null result is treated as invalid data; malformed JSON throws from Newtonsoft
            // before reaching the check.
            MclConfiguration? mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mclText);
            if (mclConfiguration == null)
            {
                throw new Exception("Not valid MCL data");
            }

            return CreateInvestigationFromMCL(mclConfiguration, datasetId, projectId);
        }

        /// <summary>
        /// Generates new notebook configuration records in the database being managed by this project based on the input MCL configuration.
        /// </summary>
        /// <param name="mclConfiguration">MCL configuration object that describes how to setup the notebook</param>
        /// <param name="datasetId">ID of the dataset that this notebook will bind to</param>
        /// <param name="projectId">The ID of the project that the notebook is being written to.</param>
        /// <returns>TblInvestigation object representing the Main notebook configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblInvestigation CreateInvestigationFromMCL (MclConfiguration mclConfiguration, Guid datasetId, Guid projectId)
        {
            if (mclConfiguration.ContentType != MclContentType.Investigation)
            {
                throw new Exception("MCL configuration is not an investigation");
            }

            if(mclConfiguration.Investigations == null)
            {
                throw new Exception("No investigations found in MCL configuration");
            }
            if (mclConfiguration.Investigations.Count == 0)
            {
                throw new Exception("No investigations found in MCL configuration");
            }

            // Only the first investigation in the configuration is imported.
            InvestigationConfiguration investigationConfiguration = mclConfiguration.Investigations[0];

            return CreateInvestigationFromConfig(investigationConfiguration, datasetId, projectId);
        }

        /// <summary>
        /// Generates new notebook configuration records in the database being managed by this project based on the input MCL configuration.
        /// </summary>
        /// <param name="investigationConfiguration">Configuration object that describes how to setup the notebook</param>
        /// <param name="datasetId">ID of the dataset that this notebook will bind to</param>
        /// <param name="projectId">The ID of the project that the notebook is being written to.</param>
        /// <returns>TblInvestigation object representing the Main notebook configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblInvestigation? CreateInvestigationFromConfig (InvestigationConfiguration investigationConfiguration, Guid datasetId, Guid projectId)
        {
            ArgumentNullException.ThrowIfNull(investigationConfiguration.Id, nameof(investigationConfiguration.Id));
            ArgumentNullException.ThrowIfNull(investigationConfiguration.Name, nameof(investigationConfiguration.Name));
            ArgumentNullException.ThrowIfNull(investigationConfiguration.DatasetId, nameof(investigationConfiguration.DatasetId));

            // Investigations whose name contains this marker, in any letter case, are skipped and
            // null is returned with nothing written; callers must handle the null result.
            if (investigationConfiguration.Name.Contains ("(Base Knowledge)", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var investigationId = _replaceGuidsList.GetReplaceGuid(investigationConfiguration.Id!.Value);

            var investigationName = investigationConfiguration.Name;
            // Duplicate names get a numeric suffix starting at 2, e.g. "Sales", then "Sales - 2",
            // then "Sales - 3", checking the database each time until a free name is found within
            // the project.
            int index = 2;
            while(_database.Investigations.NameExists(projectId, investigationName))
            {
                // The suffix is always added to the original name, so suffixes never stack as
                // "Sales - 2 - 3".
                investigationName = investigationConfiguration.Name + " - " + index;
                index++;
            }

            decimal order = 0;
            if (investigationConfiguration.InvestigationOrder == null)
            {
                // Without an exported order, the investigation is placed after the existing ones
                // in the project.
                order = _database.Investigations.GenerateNewOrderAtEnd(projectId);
            }
            else
            {
                order = investigationConfiguration.InvestigationOrder.Value;
            }
            TblInvestigation tblInvestigation = new TblInvestigation()
            {
                CreatedBy = _createdByUserId,
                ProjectId = projectId,
                InvestigationId = investigationId,
                InvestigationName = investigationName,
                InvestigationDescription = investigationConfiguration.Description,
                DatasetId = datasetId,
                InvestigationOrder = order,
            };
            // The folder is linked only if the mapped folder already exists, so folders must be
            // imported before investigations; otherwise the investigation is left without a
            // folder.
            if (investigationConfiguration.InvestigationFolderId != null)
            {
                var replaceFolderId = _replaceGuidsList.GetReplaceGuid(investigationConfiguration.InvestigationFolderId.Value);
                //  check to see if this InvestigationFolder exists
                if (_database.InvestigationFolders.GetById(replaceFolderId) != null)
                {
                    tblInvestigation.InvestigationFolderId = replaceFolderId;
                }
            }
            // The investigation is added before its notebooks are created, and MainNotebook is
            // checked only after this add, so a missing main notebook leaves the investigation
            // already added.
            _database.Investigations.Add(tblInvestigation);

            MclNotebookReader mclNotebookReader = new MclNotebookReader(_replaceGuidsList, _database, _createdByUserId);

            ArgumentNullException.ThrowIfNull(investigationConfiguration.MainNotebook, nameof(investigationConfiguration.MainNotebook));

            // The main notebook is created first, then the other notebooks in list order.
            mclNotebookReader.CreateNotebookFromConfig(investigationConfiguration.MainNotebook, investigationId);

            if (investigationConfiguration.Notebooks != null && investigationConfiguration.Notebooks.Count > 0)
            {
                foreach (NotebookConfiguration notebookConfiguration in investigationConfiguration.Notebooks)
                {
                    mclNotebookReader.CreateNotebookFromConfig(notebookConfiguration, investigationId);
                }
            }
            return tblInvestigation;
        }

        /// <summary>
        /// Generates new notebook configuration records in the database being managed by this project based on the input MCL configuration.
        /// </summary>
        /// <param name="investigationFolderConfiguration">Configuration object that describes how to setup the notebook folder</param>
        /// <param name="projectId">The ID of the project that the notebook folder is being written to.</param>
        /// <returns>TblInvestigationFolder object representing the notebook folder configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblInvestigationFolder CreateInvestigationFolderFromConfig (InvestigationFolderConfiguration investigationFolderConfiguration, Guid projectId)
        {
            // The folder ID is mapped so that investigations imported later with the same exported
            // folder ID resolve to this folder.
            var investigationFolderId = _replaceGuidsList.GetReplaceGuid(investigationFolderConfiguration.InvestigationFolderId);

            TblInvestigationFolder tblInvestigationFolder = new TblInvestigationFolder()
            {
                InvestigationFolderId = investigationFolderId,
                ProjectId = projectId,
                FolderName = investigationFolderConfiguration.FolderName,
                FolderDescription = investigationFolderConfiguration.FolderDescription,
                FolderOrder = investigationFolderConfiguration.FolderOrder,
            };
            _database.InvestigationFolders.Add(tblInvestigationFolder);

            return tblInvestigationFolder;
        }
    }
}
