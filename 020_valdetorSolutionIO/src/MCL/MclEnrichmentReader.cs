using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using System;
using System.Collections.Generic;
using ConfigurationDataset = valdetor.Engine.ConfigurationLanguage.Configuration.DatasetConfiguration;
using ConfigurationEnrichment = valdetor.Engine.ConfigurationLanguage.Configuration.ValdetorEnrichmentConfiguration;

namespace valdetor.SolutionIO.MCL
{
    /// <summary>
    /// Class used to convert MCL configurations into the objects required to import the enrichment to a database as part of an mpack.
    /// </summary>
    public class MclEnrichmentReader
    {
        /// <summary>
        /// Maps exported IDs to the IDs used in the target project; every record, parent link and
        /// dataset reference goes through it, so related records keep pointing at each other after
        /// import.
        /// </summary>
        ReplaceGuidsList _replaceGuidsList;
        ValdetorDatabase _database;
        Guid? _createdByUserId;
        Guid _projectId;

        /// <summary>
        /// Constructor to manage the MCL to enrichment object conversion.  Use the CreateEnrichmentFromMCL() to perform the conversion.
        /// </summary>
        /// <param name="replaceGuidsList">List of the guids that need to be changed/updated when importing them to a project</param>
        /// <param name="database">Database linked to as the target to write our enrichment configuration to</param>
        /// <param name="projectId">The ID of the project that we are importing the enrichment into.</param>
        /// <param name="createdByUserId">The ID of the user that created this new notebook if a new user is created</param>
        public MclEnrichmentReader (ReplaceGuidsList replaceGuidsList, ValdetorDatabase database, Guid projectId, Guid? createdByUserId = null)
        {
            _replaceGuidsList = replaceGuidsList;
            _database = database;
            _projectId = projectId;
            _createdByUserId = createdByUserId;
        }

        /// <summary>
        /// Records the input MCL into the database for the workspace the object is connected to.
        /// </summary>
        /// <param name="mclConfiguration">The MCL configuration of the enrichment to convert and save in the workspace that this object is connected to</param>
        /// <param name="sourceDataset">This converter does not record the source dataset, but this parameter is required to build the enrichment data pipeline.</param>
        /// <returns>TblEnrichment object representing the enrichment configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblEnrichment CreateEnrichmentFromMCL (MclConfiguration mclConfiguration, ConfigurationDataset sourceDataset)
        {
            // Only the first enrichment in the configuration is imported; any further entries in
            // the list are ignored.
            if(mclConfiguration.ContentType != MclContentType.Enrichment)
            {
                throw new Exception("MCL configuration is not an enrichment");
            }

            if (mclConfiguration.Enrichments == null || mclConfiguration.Enrichments.Count == 0)
            {
                throw new Exception("No enrichments found in MCL configuration");
            }

            // Taking index 0 is valid because the null and empty cases were rejected above.
            ConfigurationEnrichment enrichmentConfiguration = mclConfiguration.Enrichments[0];

            return CreateEnrichmentFromConfig(enrichmentConfiguration, sourceDataset);
        }

        /// <summary>
        /// Records the input enrichment object into the database for the workspace this object is connected to.
        /// </summary>
        /// <param name="enrichmentConfiguration">Enrichment object that will be recorded into the workspace</param>
        /// <param name="sourceDataset">This converter does not record the source dataset, but this parameter is required to build the enrichment data pipeline.</param>
        /// <returns>TblEnrichment object representing the enrichment configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblEnrichment CreateEnrichmentFromConfig (ConfigurationEnrichment enrichmentConfiguration, ConfigurationDataset sourceDataset)
        {
            // The exported ID must be present because it is the key for the replacement mapping;
            // without it the enrichment and its notebooks could not be linked.
            ArgumentNullException.ThrowIfNull(enrichmentConfiguration.Id, nameof(enrichmentConfiguration.Id));
            // Reusing the same mapped ID for the pipeline, the enrichment record and each
            // notebook's parent link keeps those three consistent.
            var enrichmentId = _replaceGuidsList.GetReplaceGuid(enrichmentConfiguration.Id.Value);

            var projectId = _projectId;
            // The tenant is resolved from the project so the pipeline and enrichment are written
            // under the tenant that owns the target project; an unknown project stops the import
            // before anything is added.
            var tblTenant = _database.Tenants.GetTenantFromProjectId(projectId);
            ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));

            // All required inputs are checked before the first record is added, so a missing value
            // fails without leaving a partial selector or pipeline behind.
            ArgumentNullException.ThrowIfNull(enrichmentConfiguration.TargetDatasetId, nameof(enrichmentConfiguration.TargetDatasetId));
            ArgumentNullException.ThrowIfNull(enrichmentConfiguration.TargetDatasetName, nameof(enrichmentConfiguration.TargetDatasetName));

            // The source dataset's activity, time and case ID columns must be set even though they
            // are not stored here; the dataset ID below is the only value taken from it.
            ArgumentNullException.ThrowIfNull(sourceDataset.ActivityColumnName, nameof(sourceDataset.ActivityColumnName));
            ArgumentNullException.ThrowIfNull(sourceDataset.ActivityTimeColumnName, nameof(sourceDataset.ActivityTimeColumnName));
            ArgumentNullException.ThrowIfNull(sourceDataset.CaseIdColumnName, nameof(sourceDataset.CaseIdColumnName));

            var targetDatasetId = _replaceGuidsList.GetReplaceGuid(enrichmentConfiguration.TargetDatasetId.Value);
            var newDatasetName = enrichmentConfiguration.TargetDatasetName;

            // The source dataset ID is mapped as well, so it must refer to a dataset that is
            // imported, or otherwise known to the mapping, in the same operation.
            var sourceDatasetId = _replaceGuidsList.GetReplaceGuid(sourceDataset.DatasetId);

            // A new selector is created for every import rather than reused, and it gets a fresh
            // random ID instead of a mapped one because no exported ID exists for it.
            TblDatasetSelector datasetSelector = new TblDatasetSelector()
            {
                CreatedBy = _createdByUserId,
                DatasetSelectorId = Guid.NewGuid(),
                DatasetId = sourceDatasetId,
            };
            // The selector is added before the pipeline because the pipeline refers to it through
            // SelectorId.
            _database.DatasetSelectors.Add(datasetSelector);

            // The pipeline is named after the target dataset and links the imported enrichment,
            // the selector over the source dataset and the target dataset.
            var tblPipeline = new TblDatasetPipeline()
            {
                CreatedBy = _createdByUserId,
                Name = newDatasetName,
                DatasetPipelineId = Guid.NewGuid(),
                EnrichmentId = enrichmentId,
                TargetDatasetId = targetDatasetId,
                SelectorId = datasetSelector.DatasetSelectorId,
                TenantId = tblTenant.TenantId,
            };            
            _database.DatasetPipelines.Add(tblPipeline);

            // Name is checked only after the selector and pipeline have been added, so a missing
            // name leaves those two records already added.
            ArgumentNullException.ThrowIfNull(enrichmentConfiguration.Name, nameof(enrichmentConfiguration.Name));
            TblEnrichment tblEnrichment = new TblEnrichment()
            {
                TenantId = tblTenant.TenantId,
                ProjectId = _projectId,
                CreatedBy = _createdByUserId,
                EnrichmentId = enrichmentId,
                Name = enrichmentConfiguration.Name,
                Description = enrichmentConfiguration.Description,
            };
            _database.Enrichments.Add(tblEnrichment);

            // A null or empty notebook list is allowed and produces an enrichment with no
            // notebooks.
            if (enrichmentConfiguration.Notebooks != null && enrichmentConfiguration.Notebooks.Count > 0)
            {
                foreach (var notebook in enrichmentConfiguration.Notebooks)
                {
                    // Notebooks are attached using the mapped enrichment ID, not the exported one.
                    CreateEnrichmentNotebookFromConfig(notebook, enrichmentId);
                }
            }

            return tblEnrichment;
        }

        /// <summary>
        /// Records the input enrichment notebook object into the database for the workspace this object is connected to.
        /// </summary>
        /// <param name="mclConfiguration">The MCL configuration of the enrichment notebook that will be recorded into the workspace</param>
        /// <param name="newEnrichmentId">The ID of the enrichment that this new notebook belongs to</param>
        /// <returns>TblEnrichmentNotebook object representing the enrichment notebook configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblEnrichmentNotebook CreateEnrichmentNotebookFromMCL (MclConfiguration mclConfiguration, Guid newEnrichmentId)
        {
            // As with enrichments, only the first notebook in the configuration is imported.
            if (mclConfiguration.ContentType != MclContentType.EnrichmentNotebook)
            {
                throw new Exception("MCL configuration is not an enrichment notebook");
            }
            if(mclConfiguration.EnrichmentNotebooks == null || mclConfiguration.EnrichmentNotebooks.Count == 0)
            {
                throw new Exception("No enrichment notebooks found in MCL configuration");
            }

            ValdetorEnrichmentNotebookConfiguration enrichmentNotebookConfiguration = mclConfiguration.EnrichmentNotebooks[0];

            return CreateEnrichmentNotebookFromConfig(enrichmentNotebookConfiguration, newEnrichmentId);
        }

        /// <summary>
        /// Records the input enrichment notebook object into the database for the workspace this object is connected to.
        /// </summary>
        /// <param name="enrichmentNotebookConfiguration">Enrichment notebook object that will be recorded into the workspace</param>
        /// <param name="newEnrichmentId">The ID of the enrichment that this new notebook belongs to</param>
        /// <returns>TblEnrichmentNotebook object representing the enrichment notebook configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblEnrichmentNotebook CreateEnrichmentNotebookFromConfig (ValdetorEnrichmentNotebookConfiguration enrichmentNotebookConfiguration, Guid newEnrichmentId)
        {
            ArgumentNullException.ThrowIfNull(enrichmentNotebookConfiguration.Id, nameof(enrichmentNotebookConfiguration.Id));
            // The mapped notebook ID is also used as the parent ID for this notebook's blocks.
            var enrichmentNotebookId = _replaceGuidsList.GetReplaceGuid(enrichmentNotebookConfiguration.Id.Value);

            ArgumentNullException.ThrowIfNull(enrichmentNotebookConfiguration.Name, nameof(enrichmentNotebookConfiguration.Name));
            // NotebookOrder is required here, unlike investigation order, which falls back to a
            // generated value.
            ArgumentNullException.ThrowIfNull(enrichmentNotebookConfiguration.NotebookOrder, nameof(enrichmentNotebookConfiguration.NotebookOrder));
            TblEnrichmentNotebook tblEnrichmentNotebook = new TblEnrichmentNotebook()
            {
                CreatedBy = _createdByUserId,
                EnrichmentNotebookId = enrichmentNotebookId,
                Name = enrichmentNotebookConfiguration.Name,
                Description = enrichmentNotebookConfiguration.Description,
                EnrichmentId = newEnrichmentId,
                NotebookOrder = enrichmentNotebookConfiguration.NotebookOrder.Value,
                NotebookType = enrichmentNotebookConfiguration.NotebookType,
            };
            _database.EnrichmentNotebooks.Add(tblEnrichmentNotebook);

            // Blocks are not null-checked, unlike the notebook list of an enrichment; a null
            // Blocks list throws after the notebook record has been added.
            foreach (EnrichmentBlockConfiguration blockConfiguration in enrichmentNotebookConfiguration.Blocks)
            {
                CreateEnrichmentBlockFromConfig(blockConfiguration, enrichmentNotebookId);
            }

            return tblEnrichmentNotebook;
        }

        /// <summary>
        /// Records the input enrichment block object into the database for the workspace this object is connected to.
        /// </summary>
        /// <param name="mclConfiguration">The MCL configuration of the block that will be recorded into the workspace</param>
        /// <param name="newEnrichmentNotebookId">The ID of the enrichment notebook that this new block belongs to</param>
        /// <returns>TblEnrichmentBlock object representing the enrichment block configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblEnrichmentBlock CreateEnrichmentBlockFromMCL (MclConfiguration mclConfiguration, Guid newEnrichmentNotebookId)
        {
            // Only the first block in the configuration is imported.
            if (mclConfiguration.ContentType != MclContentType.Block)
            {
                throw new Exception("MCL configuration is not a block");
            }
            if(mclConfiguration.EnrichmentBlocks == null || mclConfiguration.EnrichmentBlocks.Count == 0)
            {
                throw new Exception("No blocks found in MCL configuration");
            }

            EnrichmentBlockConfiguration blockConfiguration = mclConfiguration.EnrichmentBlocks[0];

            return CreateEnrichmentBlockFromConfig(blockConfiguration, newEnrichmentNotebookId);
        }

        /// <summary>
        /// Records the input enrichment block object into the database for the workspace this object is connected to.
        /// </summary>
        /// <param name="enrichmentBlockConfiguration">Enrichment block object that will be recorded into the workspace</param>
        /// <param name="newEnrichmentNotebookId">The ID of the enrichment notebook that this new block belongs to</param>
        /// <returns>TblEnrichmentBlock object representing the enrichment block configuration loaded from the MCL file.</returns>
        /// <exception cref="Exception">Returned if there are issues decoding the MCL file.</exception>
        public TblEnrichmentBlock CreateEnrichmentBlockFromConfig (EnrichmentBlockConfiguration enrichmentBlockConfiguration, Guid newEnrichmentNotebookId)
        {
            ArgumentNullException.ThrowIfNull(enrichmentBlockConfiguration.Id, nameof(enrichmentBlockConfiguration.Id));
            var enrichmentBlockId = _replaceGuidsList.GetReplaceGuid(enrichmentBlockConfiguration.Id.Value);

            // Title, operator name and order are required, while Description and OperatorSettings
            // are copied as they are, including null.
            ArgumentNullException.ThrowIfNull(enrichmentBlockConfiguration.Title, nameof(enrichmentBlockConfiguration.Title));
            ArgumentNullException.ThrowIfNull(enrichmentBlockConfiguration.OperatorTypeName, nameof(enrichmentBlockConfiguration.OperatorTypeName));
            ArgumentNullException.ThrowIfNull(enrichmentBlockConfiguration.BlockOrder, nameof(enrichmentBlockConfiguration.BlockOrder));
            TblEnrichmentBlock tblEnrichmentBlock = new TblEnrichmentBlock()
            {
                CreatedBy = _createdByUserId,
                EnrichmentBlockId = enrichmentBlockId,
                Title = enrichmentBlockConfiguration.Title,
                Description = enrichmentBlockConfiguration.Description,
                OperatorName = enrichmentBlockConfiguration.OperatorTypeName,
                OperatorSettings = enrichmentBlockConfiguration.OperatorSettings,
                EnrichmentNotebookId = newEnrichmentNotebookId,
                BlockOrder = enrichmentBlockConfiguration.BlockOrder.Value
            };
            _database.EnrichmentBlocks.Add(tblEnrichmentBlock);

            return tblEnrichmentBlock;
        }
    }
}
