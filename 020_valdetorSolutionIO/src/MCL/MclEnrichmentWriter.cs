using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using System;
using System.Collections.Generic;

namespace valdetor.SolutionIO.MCL
{
    /// <summary>
    /// Object to write valdetor objects to MCL language configuration files and JSON.
    /// </summary>
    public class MclEnrichmentWriter
    {
        /// <summary>
        /// Returns the JSON text representing this enrichment as the MCL configuration.
        /// </summary>
        /// <param name="enrichmentNotebookId">The GUID of the enrichment to export as MCL</param>
        /// <returns>MCL language JSON text of the enrichment requested</returns>
        /// <exception cref="Exception">Exception thrown if we cannot locate the requested enrichment in the database.</exception>
        public string CreateEnrichmentMclJson (Guid enrichmentNotebookId)
        {
            // The parameter is passed as an enrichment ID even though it is named as a notebook
            // ID.
            return MclHelper.MclToJson(CreateEnrichmentMcl(enrichmentNotebookId));
        }

        /// <summary>
        /// Returns the MCL configuration representing this enrichment.
        /// </summary>
        /// <param name="enrichmentId">The GUID of the enrichment to export as MCL</param>
        /// <returns>MCL language configuration of the enrichment requested</returns>
        /// <exception cref="Exception">Exception thrown if we cannot locate the requested enrichment in the database.</exception>
        public MclConfiguration CreateEnrichmentMcl (Guid enrichmentId)
        {
            // Each export opens its own database instance instead of a shared one.
            ValdetorDatabase database = new ValdetorDatabase();
            var tblEnrichment = database.Enrichments.GetEnrichment(enrichmentId);
            if (tblEnrichment == null)
            {
                throw new Exception("Cannot find enrichment");
            }

            var enrichmentConfig = TblEnrichmentToConfig(tblEnrichment);

            MclConfiguration mclConfiguration = new MclConfiguration()
            {
                ContentType = MclContentType.Enrichment,
                Enrichments = new List<ValdetorEnrichmentConfiguration>()
                {
                    enrichmentConfig
                }
            };

            return mclConfiguration;
        }

        /// <summary>
        /// Builds the full enrichment tree: source and target dataset references, then each
        /// notebook with its blocks in stored order.
        /// </summary>
        public ValdetorEnrichmentConfiguration TblEnrichmentToConfig (TblEnrichment tblEnrichment)
        {
            ValdetorEnrichmentConfiguration enrichmentConfig = new ValdetorEnrichmentConfiguration()
            {
                Name = tblEnrichment.Name,
                Description = tblEnrichment.Description,
                Id = tblEnrichment.EnrichmentId,
                Notebooks = new List<ValdetorEnrichmentNotebookConfiguration>(),
            };

            ValdetorDatabase database = new ValdetorDatabase();
            TblDataset? tblSourceDataset = database.Enrichments.GetSourceDataset(tblEnrichment);
            // An enrichment without a resolvable source or target dataset cannot be exported; the
            // reader needs both dataset IDs and the target name.
            ArgumentNullException.ThrowIfNull(tblSourceDataset, nameof(tblSourceDataset));

            TblDataset? tblTargetDataset = database.Enrichments.GetTargetDataset(tblEnrichment);
            ArgumentNullException.ThrowIfNull(tblTargetDataset, nameof(tblTargetDataset));

            enrichmentConfig.SourceDatasetId = tblSourceDataset.DatasetId;
            enrichmentConfig.TargetDatasetId = tblTargetDataset.DatasetId;
            enrichmentConfig.TargetDatasetName = tblTargetDataset.DatasetName;

            // Notebooks are fetched in their stored order, so the exported list keeps that order.
            var tblNotebooks = database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(tblEnrichment.EnrichmentId);
            if (tblNotebooks == null)
            {
                throw new Exception("Cannot find enrichment notebooks");
            }

            foreach (var tblNotebook in tblNotebooks)
            {
                ValdetorEnrichmentNotebookConfiguration tblEnrichmentNotebook = TblEnrichmentNotebookToConfig(tblNotebook);

                enrichmentConfig.Notebooks.Add(tblEnrichmentNotebook);
            }

            return enrichmentConfig;
        }

        /// <summary>
        /// Returns the JSON text representing this enrichment notebook as the MCL configuration.
        /// </summary>
        /// <param name="enrichmentNotebookId">The GUID of the enrichment notebook to export as MCL</param>
        /// <returns>MCL language JSON text of the enrichment notebook requested</returns>
        /// <exception cref="Exception">Exception thrown if we cannot locate the requested enrichment notebook in the database.</exception>
        public string CreateEnrichmentNotebookMclJson (Guid enrichmentNotebookId)
        {
            return MclHelper.MclToJson(CreateEnrichmentNotebookMcl(enrichmentNotebookId));
        }

        /// <summary>
        /// Returns the MCL configuration representing this enrichment notebook.
        /// </summary>
        /// <param name="enrichmentNotebookId">The GUID of the enrichment notebook to export as MCL</param>
        /// <returns>MCL language configuration of the enrichment notebook requested</returns>
        /// <exception cref="Exception">Exception thrown if we cannot locate the requested enrichment notebook in the database.</exception>
        public MclConfiguration CreateEnrichmentNotebookMcl (Guid enrichmentNotebookId)
        {
            ValdetorDatabase database = new ValdetorDatabase();
            var tblEnrichmentNotebook = database.EnrichmentNotebooks.Get(enrichmentNotebookId);
            if (tblEnrichmentNotebook == null)
            {
                throw new Exception("Cannot find block");
            }

            var enrichmentNotebookConfig = TblEnrichmentNotebookToConfig(tblEnrichmentNotebook);

            MclConfiguration mclConfiguration = new MclConfiguration()
            {
                ContentType = MclContentType.EnrichmentNotebook,
                EnrichmentNotebooks = new List<ValdetorEnrichmentNotebookConfiguration>()
                {
                    enrichmentNotebookConfig
                }
            };

            return mclConfiguration;
        }

        /// <summary>
        /// Builds a notebook with all of its blocks, fetched in block order.
        /// </summary>
        public ValdetorEnrichmentNotebookConfiguration TblEnrichmentNotebookToConfig (TblEnrichmentNotebook tblEnrichmentNotebook)
        {
            ValdetorEnrichmentNotebookConfiguration enrichmentNotebookConfig = new ValdetorEnrichmentNotebookConfiguration()
            {
                Name = tblEnrichmentNotebook.Name,
                Description = tblEnrichmentNotebook.Description,
                Id = tblEnrichmentNotebook.EnrichmentNotebookId,
                NotebookOrder = tblEnrichmentNotebook.NotebookOrder,
                NotebookType = tblEnrichmentNotebook.NotebookType, 
                Blocks = new List<EnrichmentBlockConfiguration>()
            };

            // Unlike the notebook lookup above, a null block result is not checked here.
            var tblBlocks = new ValdetorDatabase().EnrichmentBlocks.GetBlocksInOrder(tblEnrichmentNotebook.EnrichmentNotebookId);
            foreach (var tblBlock in tblBlocks)
            {
                var blockConfig = TblEnrichmentBlockToConfig(tblBlock);

                enrichmentNotebookConfig.Blocks.Add(blockConfig);
            }

            return enrichmentNotebookConfig;
        }

        /// <summary>
        /// Returns the JSON text representing this enrichment block as the MCL configuration.
        /// </summary>
        /// <param name="enrichmentBlockId">The GUID of the enrichment block to export as MCL</param>
        /// <returns>MCL language JSON text of the enrichment block requested</returns>
        /// <exception cref="Exception">Exception thrown if we cannot locate the enrichment block in the database.</exception>
        public string CreateEnrichmentBlockMclJson (Guid enrichmentBlockId)
        {
            return MclHelper.MclToJson(CreateEnrichmentBlockMcl(enrichmentBlockId));
        }

        /// <summary>
        /// Returns the MCL configuration representing this enrichment block.
        /// </summary>
        /// <param name="enrichmentBlockId">The GUID of the enrichment block to export as MCL</param>
        /// <returns>MCL language configuration of the enrichment block requested</returns>
        /// <exception cref="Exception">Exception thrown if we cannot locate the enrichment block in the database.</exception>
        public MclConfiguration CreateEnrichmentBlockMcl (Guid enrichmentBlockId)
        {
            ValdetorDatabase database = new ValdetorDatabase();
            var tblEnrichmentBlock = database.EnrichmentBlocks.Get(enrichmentBlockId);
            if(tblEnrichmentBlock == null)
            {
                throw new Exception("Cannot find block");
            }

            var enrichmentBlockConfig = TblEnrichmentBlockToConfig(tblEnrichmentBlock);

            MclConfiguration mclConfiguration = new MclConfiguration()
            {
                ContentType = MclContentType.EnrichmentBlock,
                EnrichmentBlocks = new List<EnrichmentBlockConfiguration>()
                {
                    enrichmentBlockConfig
                }
            };

            return mclConfiguration;
        }

        /// <summary>
        /// Exported IDs are the database IDs as they are; mapping to new IDs happens only on
        /// import.
        /// </summary>
        public EnrichmentBlockConfiguration TblEnrichmentBlockToConfig (TblEnrichmentBlock tblEnrichmentBlock)
        {
            return new EnrichmentBlockConfiguration()
            {
                BlockOrder = tblEnrichmentBlock.BlockOrder,
                Id = tblEnrichmentBlock.EnrichmentBlockId,
                Title = tblEnrichmentBlock.Title,
                Description = tblEnrichmentBlock.Description,
                OperatorTypeName = tblEnrichmentBlock.OperatorName,
                OperatorSettings = tblEnrichmentBlock.OperatorSettings
            };
        }
    }
}
