/*
 * Converts in-memory project objects into configuration objects and serializes them to JSON. Each
 * public Save method builds one MclConfiguration tagged with a content type, fills the list for
 * that type through the private converters, and returns SaveToText's output. The converters nest:
 * InvestigationToConfig calls NotebookToConfig, which calls BlockToConfig, DashboardBlockToConfig
 * and DashboardToConfig, and DashboardToConfig calls PanelToConfig. SaveProject also writes
 * package.mcl, an optional thumbnail and the raw dataset bytes into a fresh temp folder. It then
 * zips that folder to the output path and deletes the folder.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Project;

namespace valdetor.Engine.ConfigurationLanguage
{
    public class MclWriter
    {
        /// <summary>
        /// Returns a unique path under the system temp folder, named with a new GUID. It does not
        /// create the directory, so the caller must create it.
        /// </summary>
        public static string GetTempDir()
        {
            return (Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// Save out the Valdetor Project as an MCL instance.
        /// This is the complete valdetor "configuration" of the project.
        /// </summary>
        /// <param name="binaryDatasets"></param>
        public static void SaveProject(BinaryDataset[] binaryDatasets, ValdetorProject project, string outFilename)
        {
            // The path is computed before the try, so the finally block can delete whatever was
            // created even if a later step throws.
            var tempDir = GetTempDir();
            try
            {
                // create the temp project folder
                Directory.CreateDirectory(tempDir);

                // A project package holds exactly one ProjectConfiguration, built by copying the
                // project's identity fields.
                MclConfiguration mclConfig = new MclConfiguration(MclContentType.Project)
                {
                    Projects = new List<ProjectConfiguration> { new ProjectConfiguration()
                {
                    ProjectId = project.ProjectId,
                    ProjectName = project.ProjectName,
                    TenantId = project.TenantId,
                    TenantName = project.TenantName,
                    Description = project.Description,
                } },
                    Datasets = new List<DatasetConfiguration>(),
                };

                // output the datasets
                foreach (var dataset in binaryDatasets)
                {
                    // Only the dataset's metadata and column-name mappings go into the
                    // configuration. The dataset's binary data is written separately into the
                    // datasets folder further down.
                    DatasetConfiguration datasetConfig = new DatasetConfiguration
                    {
                        DatasetId = dataset.DatasetId,
                        Name = dataset.DatasetName,
                        CaseIdColumnName = dataset.CaseIdColumnName,
                        ActivityColumnName = dataset.ActivityColumnName,
                        ActivityTimeColumnName = dataset.ActivityTimeColumnName,
                        ResourceColumnName = dataset.ResourceColumnName,
                        ActivityStartTimeColumnName = dataset.ActivityStartTimeColumnName
                    };
                    mclConfig.Datasets.Add(datasetConfig);
                }

                // now the investigations
                List<InvestigationConfiguration> investigations = new List<InvestigationConfiguration>();
                foreach (ValdetorInvestigation investigation in project.Investigations)
                {
                    // Base-knowledge investigations are left out of the package. SaveInvestigation
                    // applies the same rule.
                    if (!investigation.IsBaseKnowledge)
                    {
                        var investigationConfig = InvestigationToConfig(investigation);
                        investigations.Add(investigationConfig);
                    }
                }
                mclConfig.Investigations = investigations;

                // now the enrichments
                List<ValdetorEnrichmentConfiguration> enrichments = new List<ValdetorEnrichmentConfiguration>();
                foreach (ValdetorEnrichment enrichment in project.Enrichments)
                {
                    // EnrichmentToConfiguration does not set Notebooks, so the enrichment's
                    // notebooks are converted here and attached to each config afterwards.
                    var enrichmentConfig = EnrichmentToConfiguration(enrichment);
                    List<ValdetorEnrichmentNotebookConfiguration> notebooks = new List<ValdetorEnrichmentNotebookConfiguration>();
                    foreach (var notebook in enrichment.NotebookList)
                    {
                        notebooks.Add(EnrichmentNotebookToConfig(notebook));
                    }
                    enrichmentConfig.Notebooks = notebooks;
                    enrichments.Add(enrichmentConfig);
                }
                mclConfig.Enrichments = enrichments;


                // now the dashboards
                mclConfig.Dashboards = new List<DashboardConfiguration>();
                foreach (var dashboard in project.Dashboards)
                {
                    var config = DashboardToConfig(dashboard);
                    mclConfig.Dashboards.Add(config);
                }

                // get the MCL version of the dataset
                var text = SaveToText(mclConfig);

                // Write out the text to the temp directory
                string packageFilename = Path.Combine(tempDir, "package.mcl");
                // WriteAllText overwrites any existing file. The folder is new, though, so
                // package.mcl is always written fresh.
                File.WriteAllText(packageFilename, text);
                Console.WriteLine("Saved project to " + packageFilename);
                // The full serialized package is echoed to the console after the saved path.
                Console.WriteLine(text);

                // get any thumbnail
                var thumbnail = project.GetThumbnailJpgArray();
                // A thumbnail is optional. When there is none, the archive simply has no
                // thumbnail.jpg.
                if (thumbnail != null)
                {
                    // write it out to the temp directory
                    File.WriteAllBytes(Path.Combine(tempDir, "thumbnail.jpg"), thumbnail);
                }

                // create the dataset folder
                var datasetDir = Path.Combine(tempDir, "datasets");
                Directory.CreateDirectory(datasetDir);

                // now output the source datasets
                foreach (var dataset in binaryDatasets)
                {
                    // Each dataset's bytes are stored as datasets/{DatasetId}.mzz. Two datasets
                    // with the same DatasetId write to one file, and the later one wins.
                    File.WriteAllBytes(Path.Combine(datasetDir, $"{dataset.DatasetId}.mzz"), dataset.BinaryData);
                }

                // ZipFile.CreateFromDirectory throws if the destination file already exists, so
                // any earlier output at this path is deleted first.
                if (File.Exists(outFilename))
                {
                    File.Delete(outFilename);
                }

                // zip up the folder and place the file in the provided filename
                System.IO.Compression.ZipFile.CreateFromDirectory(tempDir, outFilename);
            }
            finally
            {
                // clean up the temp files
                SafelyDeleteDir(tempDir);
            }
        }

        /// <summary>
        /// Deletes the folder recursively and swallows every exception. A cleanup failure inside
        /// SaveProject's finally therefore cannot replace the original error or fail a save that
        /// succeeded, though the folder may be left behind.
        /// </summary>
        public static void SafelyDeleteDir(string tempDir)
        {
            try
            {
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            catch
            {
                // ignore
            }
        }

        private static ValdetorEnrichmentConfiguration EnrichmentToConfiguration(ValdetorEnrichment enrichment)
        {
            // Copies only the enrichment's identity and its source and target dataset fields. The
            // notebook list is attached by the caller.
            return new ValdetorEnrichmentConfiguration
            {
                Id = enrichment.EnrichmentId,
                Name = enrichment.Name,
                Description = enrichment.Description,
                SourceDatasetId = enrichment.OriginalDatasetId,
                TargetDatasetId = enrichment.TargetDatasetId,
                TargetDatasetName = enrichment.TargetDatasetName,
            };
        }

        /// <summary>
        /// Turn a ValdetorDashboard into a .mcl dashboard
        /// </summary>
        /// <param name="dashboard"></param>
        /// <returns></returns>
        public static string SaveDashboard(ValdetorDashboard dashboard)
        {
            // Produces a Dashboard-type document with only this one dashboard and an empty,
            // non-null investigation list. The blocks that the panels refer to through
            // InputblockId are not included.
            MclConfiguration mclConfig = new MclConfiguration(MclContentType.Dashboard)
            {
                Investigations = []
            };

            // dashboards
            DashboardConfiguration dashboardConfig = DashboardToConfig(dashboard);
            mclConfig.Dashboards = new List<DashboardConfiguration> { dashboardConfig };

            // get the MCL version of the dataset
            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Turn a ValdetorDashboard into a .mcl dashboard
        /// </summary>
        /// <param name="dashboard"></param>
        /// <returns></returns>
        public static string SaveDashboardFull(ValdetorDashboard dashboard, ValdetorInvestigation[] valdetorInvestigations)
        {
            // The dashboard and the investigations passed in are both put into the output.
            MclConfiguration mclConfig = new MclConfiguration(MclContentType.Dashboard)
            {
                Investigations = []
            };

            // dashboards
            DashboardConfiguration dashboardConfig = DashboardToConfig(dashboard);
            // Unlike SaveProject, every investigation passed in is added without filtering, so
            // base-knowledge investigations are included too.
            mclConfig.Dashboards = new List<DashboardConfiguration> { dashboardConfig };
            foreach (var investigation in valdetorInvestigations)
            {
                mclConfig.Investigations.Add(InvestigationToConfig(investigation));
            }

            // get the MCL version of the dataset
            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Turn a ValdetorInvestigation into a .mcl investigation
        /// </summary>
        /// <param name="investigation"></param>
        /// <returns></returns>
        public static string SaveInvestigation(ValdetorInvestigation investigation)
        {
            // Base-knowledge investigations are never serialized. The method returns null in that
            // case, so callers must check for null before using the text.
            if (investigation.IsBaseKnowledge)
            {
                return null;
            }

            MclConfiguration mclConfig = new MclConfiguration(MclContentType.Investigation)
            {
                Investigations = []
            };

            var investigationConfig = InvestigationToConfig(investigation);
            mclConfig.Investigations.Add(investigationConfig);

            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Turn a ValdetorNotebook into a json notebook config
        /// </summary>
        /// <param name="valdetorNotebook"></param>
        /// <returns></returns>
        public static string SaveNotebookToJson(ValdetorNotebook valdetorNotebook)
        {
            // The notebook is wrapped in a Notebook-type document with a one-element Notebooks
            // list.
            MclConfiguration mclConfig = new MclConfiguration(MclContentType.Notebook)
            {
                Notebooks = []
            };

            var notebookConfig = NotebookToConfig(valdetorNotebook);
            mclConfig.Notebooks.Add(notebookConfig);
            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Turn a block into a json block config
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        public static string SaveBlockToJson(BaseBlock block)
        {
            // A placeholder BlockConfiguration fills the list, then slot 0 is replaced by the real
            // converted block, so the list always has exactly one entry.
            MclConfiguration mclConfig = new MclConfiguration(MclContentType.Block)
            {
                Blocks = [new BlockConfiguration()]
            };
            mclConfig.Blocks[0] = BlockToConfig(block);
            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Turn a enrichment block into a json enrichment block config
        /// </summary>
        /// <param name="enrichmentBlock"></param>
        /// <returns></returns>
        public static string SaveEnrichmentBlockToJson(EnrichmentBlock enrichmentBlock)
        {
            // The enrichment block is converted first and becomes the only entry of an
            // EnrichmentBlock-type document.
            var enrichmentBlockConfig = EnrichmentBlockToConfig(enrichmentBlock);
            MclConfiguration mclConfig = new MclConfiguration(MclContentType.EnrichmentBlock)
            {
                EnrichmentBlocks = [enrichmentBlockConfig]
            };
            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Turn a enrichment notebook into json
        /// </summary>
        /// <param name="enrichmentNotebook"></param>
        /// <returns></returns>
        public static string SaveEnrichmentNotebook(ValdetorEnrichmentNotebook enrichmentNotebook)
        {
            var enrichmentNotebookConfig = EnrichmentNotebookToConfig(enrichmentNotebook);
            // A single enrichment notebook is stored as a one-element EnrichmentNotebooks list
            // under the Enrichment content type.
            MclConfiguration mclConfig = new MclConfiguration(MclContentType.Enrichment)
            {
                EnrichmentNotebooks = [enrichmentNotebookConfig]
            };

            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Turn enrichment notebooks into json
        /// </summary>
        /// <param name="enrichmentNotebooks"></param>
        /// <returns></returns>
        public static string SaveEnrichmentNotebooks(ValdetorEnrichmentNotebook[] enrichmentNotebooks)
        {
            // Same content type as SaveEnrichmentNotebook, but for many notebooks. They are
            // converted in array order, and an empty array gives an empty list.
            MclConfiguration mclConfig = new MclConfiguration(MclContentType.Enrichment);

            List<ValdetorEnrichmentNotebookConfiguration> notebookConfigs = new List<ValdetorEnrichmentNotebookConfiguration>();
            foreach (var enrichmentNotebook in enrichmentNotebooks)
            {
                var enrichmentNotebookConfig = EnrichmentNotebookToConfig(enrichmentNotebook);
                notebookConfigs.Add(enrichmentNotebookConfig);
            }

            mclConfig.EnrichmentNotebooks = notebookConfigs;
            return SaveToText(mclConfig);
        }

        /// <summary>
        /// Serialize a MclConfiguration to JSON text.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static string SaveToText(MclConfiguration configuration)
        {
            // Every Save method ends here, so ValdetorJson's settings alone decide the exact JSON
            // shape of each output.
            return ValdetorJson.SerializeObject(configuration);
        }

        /// <summary>
        /// Convert a ValdetorInvestigation instance into an InvestigationConfiguration instance
        /// </summary>
        /// <param name="investigation"></param>
        /// <returns></returns>
        private static InvestigationConfiguration InvestigationToConfig(ValdetorInvestigation investigation)
        {
            // Notebooks starts as an empty list so that the loop below can Add to it. MainNotebook
            // stays unset when the investigation has none.
            var investigationConfig = new InvestigationConfiguration()
            {
                Id = investigation.InvestigationId,
                Name = investigation.Name,
                Description = investigation.Description,
                DatasetId = investigation.DatasetId,
                Notebooks = new List<NotebookConfiguration>()
            };

            if (investigation.MainNotebook != null)
            {
                investigationConfig.MainNotebook = NotebookToConfig(investigation.MainNotebook);
            }

            // The main notebook and the entries in NotebookList are converted separately. A
            // notebook that appears in both places is serialized twice.
            foreach (var valdetorNotebook in investigation.NotebookList)
            {
                var notebookConfig = NotebookToConfig(valdetorNotebook);
                investigationConfig.Notebooks.Add(notebookConfig);
            }

            return investigationConfig;
        }

        /// <summary>
        /// Convert a notebook to a notebook config
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        private static NotebookConfiguration NotebookToConfig(ValdetorNotebook notebook)
        {
            // Ordinary blocks and dashboard blocks go into separate lists. Each list keeps the
            // order of its source collection.
            var result = new NotebookConfiguration
            {
                Id = notebook.NotebookId,
                Name = notebook.Name,
                Description = notebook.Description,
                NotebookType = notebook.NotebookType,
                Blocks = new List<BlockConfiguration>()
            };

            foreach (BaseBlock block in notebook.Blocks)
            {
                var config = BlockToConfig(block);
                result.Blocks.Add(config);
            }

            // Dashboard blocks use DashboardBlockToConfig, which also records the id of the parent
            // block.
            foreach (DashboardBlock block in notebook.DashboardBlocks)
            {
                var config = DashboardBlockToConfig(block);
                result.DashboardBlocks.Add(config);
            }

            // add the dashboard
            if (notebook.NotebookDashboard != null)
            {
                var dashboard = notebook.NotebookDashboard;

                // A notebook's own dashboard is embedded in the notebook configuration rather than
                // listed among the top-level dashboards.
                result.NotebookDashboard = DashboardToConfig(dashboard);
            }

            return result;
        }

        /// <summary>
        /// Convert a .Net Block into a BlockConfiguration instance
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        private static BlockConfiguration BlockToConfig(BaseBlock block)
        {
            // The block serializes its own operator settings into a string. ParentBlockId and
            // IsFirstBlock are left null for ordinary blocks.
            return new BlockConfiguration
            {
                BlockType = block.GetBlockType(),
                Id = block.BlockId,
                Title = block.Title,
                Description = block.Description,
                OperatorTypeName = block.GetOperatorTypeName(),
                OperatorSettings = block.SaveOperatorSettingsToString(),
                DisplaySettings = block.DisplaySettings,
                Disabled = block.Disabled,
                AutoTitle = block.AutoTitle,
                ImportanceScore = block.ImportanceScore,
                Prompt = block.Prompt,
                PromptId = block.PromptId,
            };
        }

        /// <summary>
        /// Differs from BlockToConfig in two ways. It sets ParentBlockId, which is null when
        /// ParentBlock is null. It does not copy ImportanceScore, Prompt or PromptId, so those stay
        /// null.
        /// </summary>
        private static BlockConfiguration DashboardBlockToConfig(DashboardBlock block)
        {
            return new BlockConfiguration
            {
                BlockType = block.GetBlockType(),
                Id = block.BlockId,
                Title = block.Title,
                Description = block.Description,
                ParentBlockId = block.ParentBlock?.BlockId,
                OperatorTypeName = block.GetOperatorTypeName(),
                OperatorSettings = block.SaveOperatorSettingsToString(),
                DisplaySettings = block.DisplaySettings,
                Disabled = block.Disabled,
                AutoTitle = block.AutoTitle,
            };
        }

        /// <summary>
        /// Convert a .Net Dashboard to a JSON dashboard config
        /// </summary>
        /// <param name="dashboard"></param>
        /// <returns></returns>
        private static DashboardConfiguration DashboardToConfig(ValdetorDashboard dashboard)
        {
            // Only the id, description, notebook flag, name and panels are copied. ProjectId,
            // DashboardOrder, ThumbnailUrl and CopilotInitialStatus keep their defaults (null, 0,
            // null, 0), and Version stays 2.
            var result = new DashboardConfiguration
            {
                Id = dashboard.DashboardId,
                Description = dashboard.Description,
                IsNotebookDashboard = dashboard.IsNotebookDashboard,
                Name = dashboard.Name,
                Panels = new List<DashboardPanelConfiguration>()
            };

            // Panels keep the order of DashboardPanels. Each panel is converted independently.
            foreach (var panel in dashboard.DashboardPanels)
            {
                var panelConfig = PanelToConfig(panel);
                result.Panels.Add(panelConfig);
            }

            return result;
        }

        /// <summary>
        /// Convert a .Net Panel to an MCL Dashboard panel
        /// </summary>
        /// <param name="panel"></param>
        /// <returns></returns>
        private static DashboardPanelConfiguration PanelToConfig(DashboardPanelBase panel)
        {
            // DashboardPanelClassname is GetType().Name, the short runtime class name without its
            // namespace. So a panel whose runtime class is ChartPanel is recorded as "ChartPanel".
            // ExtraOptions comes from the panel's own text serialization.
            return new DashboardPanelConfiguration
            {
                Id = panel.Id,
                Title = panel.Title,
                Description = panel.Description,
                Dashboardid = panel.DashboardId,
                DashboardPanelClassname = panel.GetType().Name,
                ExtraOptions = panel.SaveExtraOptionsToText(),
                InputblockId = panel.InputBlockId,
                Row = panel.Row,
                Column = panel.Column,
                SizeX = panel.SizeX,
                SizeY = panel.SizeY
            };
        }

        /// <summary>
        /// Convert a .Net enrichment block to an enrichment block config
        /// for serialization
        /// </summary>
        /// <param name="enrichment"></param>
        /// <returns></returns>
        private static EnrichmentBlockConfiguration EnrichmentBlockToConfig(EnrichmentBlock enrichment)
        {
            // OperatorTypeName is copied from OperatorName even when Operator is null.
            var enrichmentBlockConfig = new EnrichmentBlockConfiguration()
            {
                Id = enrichment.EnrichmentBlockId,
                Title = enrichment.Title,
                Description = enrichment.Description,
                OperatorTypeName = enrichment.OperatorName,
                BlockOrder = enrichment.Order,
            };
            // Settings can only be serialized through a live operator, so without one
            // OperatorSettings stays at its default.
            if (enrichment.Operator != null)
            {
                enrichmentBlockConfig.OperatorSettings = enrichment.Operator.SaveSettingsToString();
            }
            return enrichmentBlockConfig;
        }

        /// <summary>
        /// Convert an EnrichmentNotebook instance into an ValdetorEnrichmentNotebookConfiguration instance
        /// </summary>
        /// <param name="enrichmentNotebook"></param>
        /// <returns></returns>
        private static ValdetorEnrichmentNotebookConfiguration EnrichmentNotebookToConfig(ValdetorEnrichmentNotebook enrichmentNotebook)
        {
            var enrichmentNotebookConfig = new ValdetorEnrichmentNotebookConfiguration
            {
                Id = enrichmentNotebook.EnrichmentNotebookId,
                Name = enrichmentNotebook.Name,
                Description = enrichmentNotebook.Description,
                NotebookType = enrichmentNotebook.NotebookType,
            };

            // Blocks are converted in the notebook's order, and each one goes through
            // EnrichmentBlockToConfig.
            enrichmentNotebookConfig.Blocks = new List<EnrichmentBlockConfiguration>();
            foreach (var block in enrichmentNotebook.Blocks)
            {
                var config = EnrichmentBlockToConfig(block);
                enrichmentNotebookConfig.Blocks.Add(config);
            }

            return enrichmentNotebookConfig;
        }
    }
}
