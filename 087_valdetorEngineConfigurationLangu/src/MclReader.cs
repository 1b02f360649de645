/*
 * Turns MCL JSON into engine objects, either from a zipped package or from loose text or files. A
 * package yields a whole project with its datasets, enrichments and investigations; loose MCL
 * yields a single investigation, notebook, block, enrichment block or set of enrichment notebooks.
 * The text and file entry points deserialize an MclConfiguration, check its ContentType and list
 * counts, then build objects from the configuration records. Original GUIDs are mapped to
 * replacement GUIDs through a ReplaceGuidsList. One list must serve every id that another object
 * refers to, because parent blocks, panel input blocks, dataset links and ids inside calculator
 * settings are resolved by mapping the stored id again and comparing. Notebook blocks are added
 * without running and are executed together afterwards.
 */
using System.IO.Compression;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.IO.Binary;
using valdetor.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.ConfigurationLanguage
{
    /// <summary>
    /// Reads an mcl project file, investigation or notebook file, and builds a valdetor investigation object.
    /// </summary>
    public class MclReader
    {
        /// <summary>
        /// Opens the package file and hands the stream to the stream overload. The using
        /// declaration keeps the file open until that call returns and closes it afterwards,
        /// including when a failed result comes back.
        /// </summary>
        public ValdetorProjectResult LoadProject(string packageFilename, string tenantName, Guid tenantId)
        {
            using var fileStream = File.OpenRead(packageFilename);
            return LoadProject(fileStream, tenantName, tenantId);
        }

        /// <summary>
        /// Extracts the zip into a temporary directory and reads package.mcl. It then loads every
        /// dataset file, creates the enrichments and runs them to produce further datasets, and
        /// builds each investigation on its dataset. Validation problems come back as a result with
        /// an error set. Any exception is caught and returned as a failed result carrying its
        /// message, so callers inspect the result rather than catch.
        /// </summary>
        public ValdetorProjectResult LoadProject(Stream fileStream, string tenantName, Guid tenantId)
        {
            // Resetting the shared field starts a new mapping for this package, so replacements
            // from earlier calls on this reader do not carry over. Every later lookup in this
            // method depends on this one list giving the same replacement for the same original
            // id.
            replaceGuidsList = new ReplaceGuidsList();
            // The result starts out successful; every early exit goes through SetError, and the
            // catch block sets Success to false.
            var projectResult = new ValdetorProjectResult { Success = true};
            // Keyed by replacement dataset id. It holds the loaded datasets first and then each
            // enrichment's output, and both enrichment sources and investigations are looked up
            // here.
            var datasets = new Dictionary<Guid, SuperLog>();
            // The finally block hands this directory to SafelyDeleteDir on every exit path.
            var tempDir = MclWriter.GetTempDir();

            try
            {
                // The archive is expected to hold package.mcl at its root and a datasets folder
                // with one .mzz file per dataset id.
                ZipFile.ExtractToDirectory(fileStream, tempDir);
                // A missing manifest throws here and ends in the catch as a failed result.
                var mcl = File.ReadAllText(Path.Combine(tempDir, "package.mcl"));
                var mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mcl);

                if (mclConfiguration == null)
                {
                    return projectResult.SetError("Invalid MCL");
                }

                // Only Project content is accepted; investigation, notebook and block MCL have
                // their own entry points below.
                if (mclConfiguration.ContentType != MclContentType.Project)
                {
                    return projectResult.SetError($"This is not mcl for a package. ContentType: {mclConfiguration.ContentType}");
                }

                if (mclConfiguration.Projects == null || mclConfiguration.Projects.Count == 0)
                {
                    return projectResult.SetError( "No projects found in mcl");
                }

                // Only the first project entry is used; any further entries are ignored.
                var projectConfig = mclConfiguration.Projects[0];

                if (projectConfig.ProjectName == null)
                {
                    return projectResult.SetError( "Project name is empty");
                }

                // The project gets a fresh random id rather than a mapped one, while the tenant
                // values come from the caller.
                var project = new ValdetorProject(tenantName)
                {
                    ProjectId = Guid.NewGuid(),
                    ProjectName = projectConfig.ProjectName,
                    Description = projectConfig.Description,
                    TenantId = tenantId
                };

                // Attached before the remaining checks, so error results returned after this point
                // still carry the partly built project.
                projectResult.Project = project;

                if (mclConfiguration.Datasets == null || mclConfiguration.Datasets.Count == 0)
                {
                    return projectResult.SetError( "No datasets found in mcl");
                }

                var enrichments = new List<SuperLog>();
                var datasetConfigs = Path.Combine(tempDir, "datasets");

                foreach (var datasetConfig in mclConfiguration.Datasets)
                {
                    if (datasetConfig == null)
                    {
                        return projectResult.SetError("Invalid dataset configuration: dataset is null");
                    }

                    // The file name is the dataset id in its default Guid string form with the
                    // .mzz extension, inside the extracted datasets folder.
                    var datasetFilename = Path.Combine(datasetConfigs, $"{datasetConfig.DatasetId}.mzz");

                    // A dataset listed in the MCL without a matching file fails the whole load.
                    if (!File.Exists(datasetFilename))
                    {
                        return projectResult.SetError($"Dataset file not found: {datasetConfig.DatasetId}");
                    }

                    // These guards throw ArgumentNullException instead of calling SetError; the
                    // catch turns the exception message into the failed result.
                    ArgumentNullException.ThrowIfNull(datasetConfig.Name, "dataset.Name");
                    ArgumentNullException.ThrowIfNull(datasetConfig.CaseIdColumnName, "dataset.CaseIdColumnName");
                    ArgumentNullException.ThrowIfNull(datasetConfig.ActivityColumnName, "dataset.ActivityColumnName");
                    ArgumentNullException.ThrowIfNull(datasetConfig.ActivityTimeColumnName, "dataset.ActivityTimeColumnName");

                    var dataset = BinaryHelper.LoadFromCompressedFile(datasetFilename);
                    // The loaded dataset is re-stamped with the replacement id, so it matches its
                    // dictionary key and the ids that later references map to.
                    var replaceGuid = replaceGuidsList.GetReplaceGuid(datasetConfig.DatasetId);
                    dataset.DatasetId = replaceGuid;
                    // Dictionary.Add throws on a key already present, for example two dataset
                    // entries with the same id; the catch then reports it as a failed result.
                    datasets.Add(replaceGuid, dataset);
                }

                // A package with no enrichment entries is rejected even after its datasets loaded.
                if (mclConfiguration.Enrichments == null || mclConfiguration.Enrichments.Count == 0)
                {
                    return projectResult.SetError( "No enrichments found in mcl");
                }

                foreach (var enrichmentConfig in mclConfiguration.Enrichments)
                {
                    if (enrichmentConfig == null)
                    {
                        return projectResult.SetError("Invalid enrichment configuration: enrichment is null");
                    }

                    if (enrichmentConfig.Name == null)
                    {
                        return projectResult.SetError("Invalid enrichment configuration: enrichment name is null");
                    }

                    if (!enrichmentConfig.Id.HasValue)
                    {
                        return projectResult.SetError("Invalid enrichment configuration: enrichment id is null");
                    }
                    // The ids are nullable; a missing one throws here, and the catch reports it.
                    ArgumentNullException.ThrowIfNull(enrichmentConfig.SourceDatasetId);
                    ArgumentNullException.ThrowIfNull(enrichmentConfig.TargetDatasetId);

                    // Mapping source and target through the same list as the datasets makes the
                    // source id equal the dataset's dictionary key.
                    var sourceDatasetGuid = replaceGuidsList.GetReplaceGuid(enrichmentConfig.SourceDatasetId.Value);
                    var targetDatasetGuid = replaceGuidsList.GetReplaceGuid(enrichmentConfig.TargetDatasetId.Value);

                    var enrichment = new ValdetorEnrichment(enrichmentConfig.Name)
                    {
                        EnrichmentId = replaceGuidsList.GetReplaceGuid(enrichmentConfig.Id.Value),
                        Name = enrichmentConfig.Name,
                        Description = enrichmentConfig.Description,
                        OriginalDatasetId = sourceDatasetGuid,
                        TargetDatasetId = targetDatasetGuid,
                        TargetDatasetName = enrichmentConfig.TargetDatasetName,
                        DateCreated = DateTime.UtcNow
                    };

                    // The enrichment's own id is also mapped, so it joins the same replacement
                    // scheme as the datasets.
                    project.AddEnrichment(enrichment);
                }

                // execute enrichments
                foreach (var valdetorEnrichment in project.Enrichments)
                {
                    // Each output is added to the same dictionary, so a source may be the target
                    // of an enrichment already executed in this loop. An enrichment whose source
                    // is produced only by a later one fails with this error.
                    var sourceDatasetId = valdetorEnrichment.OriginalDatasetId;
                    var dataset = datasets.GetValueOrDefault(sourceDatasetId);

                    if (dataset == null)
                    {
                        return projectResult.SetError($"Enrichment source dataset not found: {sourceDatasetId}");
                    }

                    // Execute receives a dataset rebuilt from the source's serialized bytes, not
                    // the instance stored under the source id.
                    var enrichedDataset = BinaryHelper.LoadFromArray(BinaryHelper.SaveToBinaryArray(dataset));

                    var enrichmentExecutionSettings = new EnrichmentExecutionSettings();
                    enrichedDataset = valdetorEnrichment.Execute(enrichedDataset, enrichmentExecutionSettings);

                    // targetDatasetId doesn't need to be replaced, because it is already replaced when the enrichment was created
                    enrichedDataset.DatasetId = valdetorEnrichment.TargetDatasetId;
                    // Add throws when the target id is already a key, as with an enrichment
                    // targeting a loaded dataset or two enrichments sharing one target. The catch
                    // then reports the failure.
                    datasets.Add(valdetorEnrichment.TargetDatasetId, enrichedDataset);
                }

                // Set before investigations are checked, so both loaded and enriched datasets are
                // in the result even if an investigation check fails.
                projectResult.EventLogs = datasets.Values.ToArray();

                // The list must be non-empty even though Base Knowledge entries are skipped below.
                // A package whose investigations are all Base Knowledge succeeds with no
                // investigation added.
                if (mclConfiguration.Investigations == null || mclConfiguration.Investigations.Count == 0)
                {
                    return projectResult.SetError( "No investigations found in mcl");
                }

                foreach (var investigationConfig in mclConfiguration.Investigations)
                {
                    if (investigationConfig == null)
                    {
                        return projectResult.SetError("Invalid investigation configuration: investigation is null");
                    }

                    // Entries whose name contains "(Base Knowledge)" in any letter case are
                    // skipped without further checks; a null name counts as a regular
                    // investigation.
                    if (investigationConfig.Name == null || !investigationConfig.Name.Contains("(Base Knowledge)", StringComparison.OrdinalIgnoreCase))
                    {
                        ArgumentNullException.ThrowIfNull(investigationConfig.DatasetId);
                        ArgumentNullException.ThrowIfNull(investigationConfig.Id);

                        // For example, an investigation pointing at an enrichment's target id maps
                        // to that enrichment's replacement target, so it finds the enriched
                        // dataset in the dictionary.
                        var datasetId = replaceGuidsList.GetReplaceGuid(investigationConfig.DatasetId.Value);
                        var investigationId = replaceGuidsList.GetReplaceGuid(investigationConfig.Id.Value);

                        // this investigation need the dataset that was already loaded or enriched
                        var dataset = datasets.GetValueOrDefault(datasetId);

                        if (dataset == null)
                        {
                            return projectResult.SetError( $"Investigation dataset not found: {datasetId}");
                        }

                        // Called with the default execute value. It uses the shared field reset at
                        // the start of this method, so block and notebook ids map consistently
                        // with the datasets.
                        var investigation = CreateInvestigationFromConfig(investigationConfig, dataset);

                        // CreateInvestigationFromConfig adds all notebooks to the investigation. We just need to make sure that we have a main notebook.
                        if (investigation.MainNotebook == null)
                        {
                            return projectResult.SetError( "Main notebook is null");
                        }

                        if (investigationConfig.MainNotebook == null)
                        {
                            return projectResult.SetError( "Main investigation notebook is null in the MCL configuration");
                        }

                        project.AddInvestigation(investigation);
                    }
                }

                // Reached only when every check passed; the project holds all enrichments and
                // every investigation that is not Base Knowledge.
                return projectResult;
            }
            catch (Exception ex)
            {
                // Also covers exceptions from extraction, file reading, JSON parsing, enrichment
                // execution and the ArgumentNullException guards above.
                projectResult.Success = false;
                projectResult.ErrorMessage = ex.Message;

                return projectResult;
            }
            finally
            {
                // Runs after every exit from the try, whether successful, error or exception,
                // handing the extraction folder to SafelyDeleteDir.
                MclWriter.SafelyDeleteDir(tempDir);
            }
        }

        /// <summary>
        /// A null text returns null instead of throwing, while text that deserializes to null
        /// throws ValdetorEngineException. Unlike LoadProject, failures here surface as exceptions.
        /// </summary>
        public ValdetorInvestigation? CreateInvestigationFromMcl(string mclText, SuperLog log, bool execute)
        {
            if (mclText == null)
            {
                return null;
            }

            var mclConfiguration       = JsonConvert.DeserializeObject<MclConfiguration>(mclText);

            if (mclConfiguration == null)
            {
                throw new ValdetorEngineException("Invalid MCL");
            }

            return CreateInvestigationFromMcl(mclConfiguration, log, execute);
        }

        /// <summary>
        /// Requires Investigation content, exactly one investigation and a non-null log; the
        /// investigation is bound to log. Mapping uses the instance field replaceGuidsList, which
        /// only LoadProject resets, so mappings made by earlier calls on this reader stay in
        /// effect.
        /// </summary>
        public ValdetorInvestigation? CreateInvestigationFromMcl(MclConfiguration mclConfiguration, SuperLog log, bool execute)
        {
            if (mclConfiguration.ContentType != MclContentType.Investigation)
            {
                throw new ValdetorEngineException($"This is not mcl for an investigation. ContentType: {mclConfiguration.ContentType}") ;
            }

            if (mclConfiguration.Investigations == null)
            {
                throw new ValdetorEngineException("No investigations found in mcl");
            }

            if (log == null)
            {
                throw new ValdetorEngineException( "Dataset is null");
            }

            // Zero entries and more than one entry both throw here.
            if (mclConfiguration.Investigations.Count != 1)
            {
                throw new ValdetorEngineException( "mcl should contain only one investigation");
            }

            var investigationConfig = mclConfiguration.Investigations[0];

            // Base Knowledge investigations are auto-generated and cannot be imported
            if (investigationConfig.Name != null && investigationConfig.Name.Contains("(Base Knowledge)", StringComparison.OrdinalIgnoreCase))
            {
                throw new ValdetorEngineException( "Cannot import base knowledge investigations - they are auto-generated");
            }

            return CreateInvestigationFromConfig(investigationConfig, log, execute);
        }

        /// <summary>
        /// Maps original MCL GUIDs to replacement GUIDs for LoadProject and the investigation path;
        /// the standalone notebook entry point uses its own list instead. LoadProject assigns a
        /// fresh list each time it runs.
        /// </summary>
        ReplaceGuidsList replaceGuidsList = new ReplaceGuidsList();

        /// <summary>
        /// Loads an investigation from a MclInvestigationConfiguration object.
        /// </summary>
        /// <param name="investigationConfiguration"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        private ValdetorInvestigation? CreateInvestigationFromConfig(InvestigationConfiguration investigationConfiguration, SuperLog log, bool execute = false)
        {
            // Builds the investigation on log. Main-notebook blocks come first and are run once;
            // then every other notebook is built with the main notebook's output block as its
            // input. All ids go through the shared replaceGuidsList, so notebooks, blocks and
            // panels that refer to each other resolve to matching replacement ids.
            if (investigationConfiguration == null)
            {
                throw new ValdetorEngineException("Investigation configuration is empty");
            }

            if (investigationConfiguration.Notebooks == null)
            {
                throw new ValdetorEngineException("Investigation notebooks configuration is empty");
            }

            if (investigationConfiguration.Name == null)
            {
                // A missing name defaults to "Investigation 1"; the default is written into the
                // configuration object the caller passed in.
                investigationConfiguration.Name = "Investigation 1";
            }

            if (!investigationConfiguration.Id.HasValue)
            {
                throw new ValdetorEngineException( "investigationConfiguration.Id empty");
            }

            var investigationId    = replaceGuidsList.GetReplaceGuid(investigationConfiguration.Id.Value);

            // DatasetId is taken from log, not from the investigation configuration.
            var investigation      = new ValdetorInvestigation(investigationConfiguration.Name, log)
            {
                InvestigationId    = investigationId,
                Description        = investigationConfiguration.Description,
                DatasetId = log.DatasetId
            };

            // Relies on the ValdetorInvestigation constructor having provided a main notebook;
            // checked before blocks are added to it.
            if (investigation.MainNotebook == null)
            {
                throw new ValdetorEngineException( "Main notebook is null");
            }

            if (investigationConfiguration.MainNotebook == null)
            {
                throw new ValdetorEngineException( "Main investigation notebook is null in the MCL configuration");
            }

            // Blocks are added in configuration order. A dashboard block resolves its parent only
            // among blocks added before it.
            foreach (var blockConfig in investigationConfiguration.MainNotebook.Blocks)
            {
                AddBlockFromConfig(investigation.MainNotebook, blockConfig, investigationConfiguration.MainNotebook, replaceGuidsList, false);
            }

            // Runs once after all main-notebook blocks exist, before the other notebooks are built
            // on its OutputBlock.
            investigation.MainNotebook.ExecuteAll();

            foreach (var notebookConfig in investigationConfiguration.Notebooks)
            {
                // Each notebook shares replaceGuidsList with the main notebook, so its ids and
                // references line up with the ids already assigned there.
                var notebook = CreateNotebookFromConfigWithoutDashboard(notebookConfig, replaceGuidsList, investigation.MainNotebook.OutputBlock, execute);
                investigation.AddNotebook(notebook);
            }

            return investigation;
        }

        /// <summary>
        /// The configuration overload then requires Notebook content and builds with a fresh GUID
        /// list of its own.
        /// </summary>
        public ValdetorNotebook? CreateNotebookFromMclWithoutDashboard(string mclText, BaseBlock inputBlock, bool execute)
        {
            if (mclText == null)
            {
                return null;
            }

            var mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mclText);

            if (mclConfiguration == null)
            {
                throw new ValdetorEngineException("Invalid MCL");
            }

            return CreateNotebookFromConfigWithoutDashboard(mclConfiguration, inputBlock, execute);
        }

        public ValdetorNotebook? ExecuteJustNotebookFromMclText(string mclText, SuperCaseView caseView)
        {
            // Wraps the case view in a BufferBlock with a new id, so it can serve as the
            // notebook's input block.
            var dummyBlock = new BufferBlock()
            {
                OutputCaseView = caseView,
                BlockId = Guid.NewGuid()
            };
            
            // Always passes true for execute.
            return CreateNotebookFromMclWithoutDashboard(mclText, dummyBlock, true);
        }

        /// <summary>
        /// File counterpart of the text method; a missing file gives null.
        /// </summary>
        public ValdetorNotebook? ExecuteJustNotebookFromMclFile(string mclFile, SuperCaseView caseView)
        {
            var dummyBlock = new BufferBlock()
            {
                OutputCaseView = caseView,
                BlockId        = Guid.NewGuid()
            };

            return CreateNotebookFromMclFile(mclFile, dummyBlock, true);
        }

        /// <summary>
        /// Same wrapping as above, with execute left to the caller.
        /// </summary>
        public ValdetorNotebook? CreateNotebookFromMclFile(string mclFile, SuperCaseView caseView, bool execute)
        {
            var dummyBlock = new BufferBlock()
            {
                OutputCaseView = caseView,
                BlockId = Guid.NewGuid()
            };

            return CreateNotebookFromMclFile(mclFile, dummyBlock, execute);
        }

        public ValdetorNotebook? CreateNotebookFromMclFile(string mclPath, BaseBlock inputBlock, bool execute)
        {
            // A missing file yields null rather than an exception, while an existing file whose
            // JSON deserializes to null throws.
            if (!File.Exists(mclPath))
            {
                return null;
            }

            var mclText = File.ReadAllText(mclPath);

            if (mclText == null)
            {
                return null;
            }

            var mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mclText);

            if (mclConfiguration == null)
            {
                throw new ValdetorEngineException("Invalid MCL");
            }

            return CreateNotebookFromConfigWithoutDashboard(mclConfiguration, inputBlock, execute);
        }

        /// <summary>
        /// A null text yields null; otherwise the parsed configuration goes to the overload below.
        /// </summary>
        public BaseBlock? CreateBlockFromMcl(string mclText)
        {
            if (mclText == null)
            {
                return null;
            }

            var mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mclText);

            if (mclConfiguration == null)
            {
                throw new ValdetorEngineException("Invalid MCL");
            }

            return CreateBlockFromMcl(mclConfiguration);
        }

        /// <summary>
        /// Requires Block content and exactly one non-null block with an id, operator type name and
        /// operator settings. Filter, Calculator and AlertBlock are built. Any other block type,
        /// Dashboard included, leaves block null, and the method returns null.
        /// </summary>
        public BaseBlock? CreateBlockFromMcl(MclConfiguration mclConfiguration)
        {
            if (mclConfiguration.ContentType != MclContentType.Block)
            {
                throw new ValdetorEngineException($"This is not mcl for a block. ContentType: {mclConfiguration.ContentType}");
            }

            if (mclConfiguration.Blocks == null)
            {
                throw new ValdetorEngineException("No blocks found in mcl");
            }

            if (mclConfiguration.Blocks.Count != 1)
            {
                throw new ValdetorEngineException("mcl should contain only one block");
            }

            var blockConfig = mclConfiguration.Blocks[0];
            BaseBlock? block = null;

            if (blockConfig == null)
            {
                throw new ValdetorEngineException("Block configuration is empty");
            }

            if (!blockConfig.Id.HasValue)
            {
                throw new ValdetorEngineException("Valdetor block id is empty");
            }

            ArgumentNullException.ThrowIfNull(blockConfig.OperatorTypeName);
            ArgumentNullException.ThrowIfNull(blockConfig.OperatorSettings);

            switch (blockConfig.BlockType)
            {
                case BlockTypeEnum.Filter:
                    var filterBlock = new FilterBlock()
                    {
                        Filter = BlockFactory.GenerateFilter(blockConfig.OperatorTypeName),
                    };

                    // Settings are applied after the filter operator has been generated from the
                    // type name.
                    filterBlock.LoadOperatorSettingsFromString(blockConfig.OperatorSettings);
                    block = filterBlock;

                    break;

                case BlockTypeEnum.Calculator:
                    var calculatorBlock = new CalculatorBlock()
                    {
                        Calculator = BlockFactory.GenerateCalculator(blockConfig.OperatorTypeName)
                    };

                    // Calculator settings are loaded unchanged here, with no GUID substitution.
                    calculatorBlock.LoadOperatorSettingsFromString(blockConfig.OperatorSettings);
                    block = calculatorBlock;

                    break;

                case BlockTypeEnum.AlertBlock:
                    var alertBlock = new AlertBlock()
                    {
                        AlertOperator = BlockFactory.GenerateAlertOperator(blockConfig.OperatorTypeName),
                    };

                    alertBlock.LoadOperatorSettingsFromString(blockConfig.OperatorSettings);
                    block = alertBlock;

                    break;
            }

            if (block != null)
            {
                // The imported block gets a fresh random id, not a mapped one; CopiedFromId keeps
                // the id from the MCL.
                block.BlockId = Guid.NewGuid();
                block.Title = blockConfig.Title;
                block.Description = blockConfig.Description;
                block.AutoTitle = blockConfig.AutoTitle;
                block.DisplaySettings = blockConfig.DisplaySettings;
                block.Prompt = blockConfig.Prompt;
                block.PromptId = blockConfig.PromptId;
                block.CopiedFromId = blockConfig.Id;
            }

            return block;
        }


        /// <summary>
        /// A null text yields null; otherwise the parsed configuration goes to the overload below.
        /// </summary>
        public EnrichmentBlock? CreateEnrichmentBlockFromMcl(string mclText)
        {
            if (mclText == null)
            {
                return null;
            }

            var mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mclText);

            if (mclConfiguration == null)
            {
                throw new ValdetorEngineException("Invalid MCL");
            }

            return CreateEnrichmentBlockFromMcl(mclConfiguration);
        }

        /// <summary>
        /// Requires EnrichmentBlock content and exactly one non-null entry with an id, an operator
        /// type name and settings. The operator comes from EnrichmentFactory and loads the settings
        /// text, and the same text is also kept on the block.
        /// </summary>
        public EnrichmentBlock? CreateEnrichmentBlockFromMcl(MclConfiguration mclConfiguration)
        {
            if (mclConfiguration.ContentType != MclContentType.EnrichmentBlock)
            {
                throw new ValdetorEngineException($"This is not mcl for an enrichment block. ContentType: {mclConfiguration.ContentType}");
            }

            if (mclConfiguration.EnrichmentBlocks == null)
            {
                throw new ValdetorEngineException("No enrichment blocks found in mcl");
            }

            if (mclConfiguration.EnrichmentBlocks.Count != 1)
            {
                throw new ValdetorEngineException("mcl should contain only one enrichment block");
            }

            var blockConfig = mclConfiguration.EnrichmentBlocks[0];

            if (blockConfig == null)
            {
                throw new ValdetorEngineException("Enrichment Block configuration is empty");
            }

            if (!blockConfig.Id.HasValue)
            {
                throw new ValdetorEngineException("Valdetor enrichment block id is empty");
            }

            if (blockConfig.OperatorTypeName == null)
            {
                throw new ValdetorEngineException("OperatorTypeName is empty");
            }

            // An operator that cannot be generated for the type name throws with that name.
            var blockOperator = EnrichmentFactory.GenerateOperator(blockConfig.OperatorTypeName);

            if (blockOperator == null)
            {
                throw new ValdetorEngineException("Couldn't generate operator: " + blockConfig.OperatorTypeName);
            }

            if (blockConfig.OperatorSettings == null)
            {
                throw new ValdetorEngineException("Operator settings are empty");
            }

            blockOperator.LoadSettingsFromText(blockConfig.OperatorSettings);

            var enrichmentBlock = new EnrichmentBlock(blockOperator)
            {
                Title = blockConfig.Title,
                Description = blockConfig.Description,
                OperatorSettings = blockConfig.OperatorSettings
            };

            return enrichmentBlock;
        }

        /// <summary>
        /// Parses the text and requires Enrichment content before building the notebooks.
        /// </summary>
        public ValdetorEnrichmentNotebook[] CreateEnrichmentNotebooksFromMcl(string mclText)
        {
            var mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mclText);

            if (mclConfiguration == null)
            {
                throw new ValdetorEngineException("Invalid MCL");
            }

            if (mclConfiguration.ContentType != MclContentType.Enrichment)
            {
                throw new ValdetorEngineException($"This is not mcl for an enrichment notebook. ContentType: {mclConfiguration.ContentType}");
            }

            return CreateEnrichmentNotebooksFromConfig(mclConfiguration);
        }

        /// <summary>
        /// A missing list gives an empty array; otherwise one notebook is built per entry, in list
        /// order.
        /// </summary>
        private ValdetorEnrichmentNotebook[] CreateEnrichmentNotebooksFromConfig(MclConfiguration mclConfiguration)
        {
            if (mclConfiguration.EnrichmentNotebooks == null)
            {
                return Array.Empty<ValdetorEnrichmentNotebook>();
            }

            var notebooks = new List<ValdetorEnrichmentNotebook>();

            foreach (var notebookConfig in mclConfiguration.EnrichmentNotebooks)
            {
                var notebook = CreateEnrichmentNotebookFromConfig(notebookConfig);
                notebooks.Add(notebook);
            }

            return notebooks.ToArray();
        }


        private ValdetorEnrichmentNotebook CreateEnrichmentNotebookFromConfig(ValdetorEnrichmentNotebookConfiguration enrichmentNotebookConfig)
        {
            // Each enrichment notebook gets a new random id and the current UTC time rather than
            // values from the configuration.
            var enrichmentNotebook = new ValdetorEnrichmentNotebook()
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                DateCreated = DateTime.UtcNow,
                Name = enrichmentNotebookConfig.Name,
                Description = enrichmentNotebookConfig.Description,
                NotebookType = enrichmentNotebookConfig.NotebookType
            };

            // A null block list leaves the notebook with an empty block array.
            if (enrichmentNotebookConfig.Blocks == null)
            {
                enrichmentNotebook.ReplaceBlocks(Array.Empty<EnrichmentBlock>());
            }
            else
            {
                // Blocks are appended in ascending BlockOrder. OrderBy is stable, so equal values
                // keep their configuration order; for example, entries a, b, c with orders 2, 1, 1
                // are added as b, c, a.
                foreach (var blockConfig in enrichmentNotebookConfig.Blocks.OrderBy(p => p.BlockOrder))
                {
                    var block = CreateEnrichmentBlockFromConfig(blockConfig);
                    enrichmentNotebook.AddLast(block);
                }
            }

            return enrichmentNotebook;
        }

        private EnrichmentBlock CreateEnrichmentBlockFromConfig(EnrichmentBlockConfiguration enrichmentBlockConfig)
        {
            // Only the operator type name is required; the settings go to
            // GenerateOperatorAndLoadSettings as they are.
            ArgumentNullException.ThrowIfNull(enrichmentBlockConfig.OperatorTypeName);

            var enrichmentBlock = new EnrichmentBlock()
            {
                EnrichmentBlockId = Guid.NewGuid(),
                Title = enrichmentBlockConfig.Title,
                Description = enrichmentBlockConfig.Description,
                OperatorSettings = enrichmentBlockConfig.OperatorSettings,
                OperatorName = enrichmentBlockConfig.OperatorTypeName,
                Operator = EnrichmentFactory.GenerateOperatorAndLoadSettings(enrichmentBlockConfig.OperatorTypeName, enrichmentBlockConfig.OperatorSettings)
            };

            return enrichmentBlock;
        }

        /// <summary>
        /// Requires Notebook content and exactly one non-null notebook with an id. A missing name
        /// defaults to "Analysis 1", written into the configuration.
        /// </summary>
        public ValdetorNotebook? CreateNotebookFromConfigWithoutDashboard(MclConfiguration mclConfiguration, BaseBlock inputBlock, bool execute)
        {
            if (mclConfiguration.ContentType != MclContentType.Notebook)
            {
                throw new ValdetorEngineException($"This is not mcl for a notebook. ContentType: {mclConfiguration.ContentType}");
            }

            if (mclConfiguration.Notebooks == null)
            {
                throw new ValdetorEngineException("No notebooks found in mcl");
            }

            if (mclConfiguration.Notebooks.Count != 1)
            {
                throw new ValdetorEngineException("mcl should contain only one notebook");
            }

            var notebookConfiguration = mclConfiguration.Notebooks[0];

            if (notebookConfiguration == null)
            {
                throw new ValdetorEngineException("Notebook configuration is empty");
            }

            if (notebookConfiguration.Name == null)
            {
                notebookConfiguration.Name = "Analysis 1";
            }

            if (!notebookConfiguration.Id.HasValue)
            {
                throw new ValdetorEngineException("notebookConfiguration.Id empty");
            }

            // A new list per call keeps this import's id mapping separate from the reader's shared
            // field and from other imports.
            var replaceGuidsList = new ReplaceGuidsList();
            return CreateNotebookFromConfigWithoutDashboard(notebookConfiguration, replaceGuidsList, inputBlock, execute);
        }

        /// <summary>
        /// Builds the notebook on inputBlock, orders its blocks into a parent chain, adds them,
        /// runs them together and attaches a notebook dashboard. The notebook id comes from
        /// replaceGuidsList, and CopiedFromId keeps the MCL id.
        /// </summary>
        private ValdetorNotebook CreateNotebookFromConfigWithoutDashboard(NotebookConfiguration notebookConfiguration, ReplaceGuidsList replaceGuidsList, BaseBlock inputBlock, bool execute)
        {
            ArgumentNullException.ThrowIfNull(notebookConfiguration.Id);

            var notebookId = replaceGuidsList.GetReplaceGuid(notebookConfiguration.Id.Value);

            ArgumentNullException.ThrowIfNull(notebookConfiguration.Name);

            var notebook = new ValdetorNotebook(notebookConfiguration.Name, notebookId, inputBlock)
            {
                Description = notebookConfiguration.Description,
                NotebookType = notebookConfiguration.NotebookType,
                CopiedFromId = notebookConfiguration.Id
            };

            // ToList copies the configured blocks, so the sorting below can remove entries without
            // touching the configuration; a null Blocks throws here.
            var blocks = notebookConfiguration.Blocks.ToList();

            if (blocks.Count > 0)
            {
                var sortedBlocks = new List<BlockConfiguration>();

                // The root is the block whose ParentBlockId matches no block Id in this notebook.
                // The left outer join keeps only rows with no matching parent.
                var firstBlock = (from block in blocks
                        join parent in blocks on block.ParentBlockId equals parent.Id into grp
                        from subparent in grp.DefaultIfEmpty()
                        where subparent == null
                        select block)
                    .ToArray();

                // Exactly one root is required; a cycle gives zero roots and several unlinked
                // blocks give more than one, and both throw. For example, A with B under A has
                // root A, and adding a D with no parent in the list gives two roots.
                if (firstBlock.Length != 1)
                {
                    throw new ValdetorEngineException( "Couldn't find the first block");
                }

                var blockConfiguration = firstBlock[0];
                sortedBlocks.Add(blockConfiguration);

                blocks.Remove(blockConfiguration);

                var currentParentId = blockConfiguration.Id;

                // Walks the chain from the root, each step taking the block whose parent is the
                // last block taken, so list order does not matter. For example, configuration
                // order C, A, B with B under A and C under B sorts to A, B, C. If two blocks share
                // a parent, only the first is taken and the walk later throws.
                while (blocks.Count > 0)
                {
                    var nextBlock = blocks.FirstOrDefault(block => block.ParentBlockId == currentParentId);

                    if (nextBlock == null)
                    {
                        throw new ValdetorEngineException( "Couldn't find the next block");
                    }

                    sortedBlocks.Add(nextBlock);
                    blocks.Remove(nextBlock);
                    currentParentId = nextBlock.Id;
                }

                // Parents are added before their children. A dashboard block can then find its
                // parent among the notebook's blocks, and each earlier block's id has already gone
                // through GetReplaceGuid when a calculator's settings are rewritten.
                foreach (var blockConfig in sortedBlocks)
                {
                    AddBlockFromConfig(notebook, blockConfig, notebookConfiguration, replaceGuidsList, false);
                }

                // After all the blocks have been created, we execute all the blocks
                notebook.ExecuteAll();
            }

            // The notebook dashboard reuses notebookId as both its name and its DashboardId.
            notebook.NotebookDashboard = new ValdetorDashboard($"{notebookId}")
            { 
                DashboardId = notebookId,
                IsNotebookDashboard = true
            };

            return notebook;
        }


        /// <summary>
        /// Creates a panel by class name from the DashboardPanelFactory singleton and copies layout
        /// and options from the configuration. The panel's id and InputBlockId are mapped through
        /// replaceGuidsList, so the caller must pass the list used for the blocks, or the panel
        /// points at an id no block carries.
        /// </summary>
        public DashboardPanelBase CreateDashboardPanelFromConfig(DashboardPanelConfiguration panelConfig, ReplaceGuidsList replaceGuidsList, Guid dashboardId)
        {
            if (DashboardPanelFactory.Instance == null)
            {
                throw new ValdetorEngineException( "DashboardPanelFactory.Instance is null");
            }

            if (string.IsNullOrEmpty(panelConfig.DashboardPanelClassname))
            {
                throw new ValdetorEngineException( "DashboardPanelClassname is empty.");
            }

            var panel = DashboardPanelFactory.Instance.CreateDashboardPanel(panelConfig.DashboardPanelClassname);

            if (panel == null)
            {
                throw new ValdetorEngineException( $"Dashboard panel class not found: {panelConfig.DashboardPanelClassname}");
            }

            if (!panelConfig.Id.HasValue)
            {
                throw new ValdetorEngineException("Valdetor panel id is empty");
            }

            panel.Id = replaceGuidsList.GetReplaceGuid(panelConfig.Id.Value);

            if (!panelConfig.InputblockId.HasValue)
            {
                throw new ValdetorEngineException( "Valdetor panel inputblock id is empty");
            }

            panel.InputBlockId = replaceGuidsList.GetReplaceGuid(panelConfig.InputblockId.Value);

            // Row, column and size are copied exactly as stored.
            panel.Row = panelConfig.Row;
            panel.Column = panelConfig.Column;
            panel.DashboardId = dashboardId;
            panel.SizeX = panelConfig.SizeX;
            panel.SizeY = panelConfig.SizeY;
            panel.Description = panelConfig.Description;

            // ExtraOptions are loaded only when present; otherwise the panel keeps what the
            // factory gave it.
            if (panelConfig.ExtraOptions != null)
            {
                panel.LoadExtraOptionsFrom(panelConfig.ExtraOptions);
            }

            panel.Title = panelConfig.Title;


            return panel;
        }


        /// <summary>
        /// Creates one block of the configured type, assigns its mapped id and shared fields, and
        /// adds it to the notebook with the given execute flag. An unsupported BlockType creates
        /// nothing, adds nothing and returns null.
        /// </summary>
        private BaseBlock? AddBlockFromConfig(ValdetorNotebook valdetorNotebook, BlockConfiguration blockConfig, NotebookConfiguration notebookConfiguration, ReplaceGuidsList replaceGuidsList, bool execute)
        {
            if (!blockConfig.Id.HasValue)
            {
                throw new ValdetorEngineException("Valdetor block id is empty");
            }

            BaseBlock? block = null;

            switch (blockConfig.BlockType)
            {
                case BlockTypeEnum.Filter:
                    // Filter blocks need both the operator type name and its settings.
                    ArgumentNullException.ThrowIfNull(blockConfig.OperatorTypeName);
                    ArgumentNullException.ThrowIfNull(blockConfig.OperatorSettings);

                    var filterBlock = new FilterBlock()
                    {
                        Filter = BlockFactory.GenerateFilter(blockConfig.OperatorTypeName),
                    };

                    filterBlock.LoadOperatorSettingsFromString(blockConfig.OperatorSettings);
                    block = filterBlock;

                    break;

                case BlockTypeEnum.Calculator:
                    // Only the type name is checked up front. Null settings pass through
                    // ReplaceGuidsInJson as null and then fail the check after it.
                    ArgumentNullException.ThrowIfNull(blockConfig.OperatorTypeName);

                    var calculatorBlock = new CalculatorBlock()
                    {
                        Calculator = BlockFactory.GenerateCalculator(blockConfig.OperatorTypeName)
                    };

                    // Calculator settings can hold GUIDs from the MCL; substituting them keeps
                    // those references aimed at the replacement ids. Only pairs in the list at
                    // this moment are substituted, and this block's own id goes through
                    // GetReplaceGuid only after the switch.
                    var fixedOperatorSettings = ReplaceGuidsInJson(blockConfig.OperatorSettings, replaceGuidsList);
                    ArgumentNullException.ThrowIfNull(fixedOperatorSettings);
                    calculatorBlock.LoadOperatorSettingsFromString(fixedOperatorSettings);
                    block = calculatorBlock;

                    break;

                case BlockTypeEnum.Dashboard:
                    ArgumentNullException.ThrowIfNull(blockConfig.OperatorTypeName);
                    ArgumentNullException.ThrowIfNull(blockConfig.OperatorSettings);

                    var dashboardBlock = new DashboardBlock();

                    // The type name picks the selector operator, and the settings are loaded into
                    // the block next.
                    dashboardBlock.DataSelector = BlockFactory.GenerateSelectorOperator(blockConfig.OperatorTypeName);
                    dashboardBlock.LoadOperatorSettingsFromString(blockConfig.OperatorSettings);

                    if (blockConfig.ParentBlockId.HasValue)
                    {
                        // get the Guid after it's been shifted to match the new case view
                        var parentBlockId = replaceGuidsList.GetReplaceGuid(blockConfig.ParentBlockId.Value);
                        // Searches only blocks already added to this notebook; a parent that is
                        // absent or not yet added leaves ParentBlock null without an error.
                        dashboardBlock.ParentBlock = valdetorNotebook.Blocks.Where(p => p.BlockId == parentBlockId).FirstOrDefault();
                    }

                    block = dashboardBlock;

                    break;

                case BlockTypeEnum.AlertBlock:
                    ArgumentNullException.ThrowIfNull(blockConfig.OperatorTypeName);
                    ArgumentNullException.ThrowIfNull(blockConfig.OperatorSettings);

                    var alertBlock = new AlertBlock()
                    {
                        AlertOperator = BlockFactory.GenerateAlertOperator(blockConfig.OperatorTypeName),
                    };

                    alertBlock.LoadOperatorSettingsFromString(blockConfig.OperatorSettings);
                    block = alertBlock;

                    break;
            }

            if (block != null)
            {
                // Mapping through the list gives the same id that panels, dashboard parents and
                // calculator settings referring to this block resolve to.
                block.BlockId = replaceGuidsList.GetReplaceGuid(blockConfig.Id.Value);
                block.Title = blockConfig.Title;
                block.Description = blockConfig.Description;
                block.AutoTitle = blockConfig.AutoTitle;
                block.DisplaySettings = blockConfig.DisplaySettings;
                block.Prompt = blockConfig.Prompt;
                block.PromptId = blockConfig.PromptId;
                block.CopiedFromId = blockConfig.Id;

                // Only blocks of a recognized type reach the notebook.
                valdetorNotebook.AddBlock(block, execute);
            }

            return block;
        }

        /// <summary>
        /// Replaces every original guid in the Json string with its replacement guid.
        /// </summary>
        /// <param name="operatorSettings"></param>
        /// <param name="replaceGuidsList"></param>
        /// <returns></returns>
        private string? ReplaceGuidsInJson(string? operatorSettings, ReplaceGuidsList replaceGuidsList)
        {
            // Null settings give null, which the calculator branch rejects.
            if (operatorSettings == null)
            {
                return null;
            }

            var fixedSettings = operatorSettings;

            // Each original Guid in its default string form (lowercase, hyphenated, no braces) is
            // replaced by the replacement's same form, at every occurrence, using ordinal
            // case-sensitive text matching. GUIDs written differently in the JSON, such as
            // uppercase or braced, stay unchanged. Pairs are applied one after another in the
            // list's enumeration order.
            foreach (var item in replaceGuidsList.ReplaceList)
            {
                fixedSettings = fixedSettings.Replace(item.Key.ToString(), item.Value.ToString());
            }

            return fixedSettings;
        }
    }
}
