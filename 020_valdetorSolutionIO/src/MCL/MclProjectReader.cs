/*
 * Imports a zipped MCL project package: it extracts the archive to a temporary directory, reads
 * the project.mcl JSON, loads each dataset's binary file (trimming it to the licensed case count
 * when a limit is given), and then builds the project in the database. The project is built in a
 * fixed order: the project row, its settings, the datasets (stored encrypted), enrichments,
 * dashboards, investigation folders, investigations and report packages. Each original GUID in the
 * configuration is translated through the shared ReplaceGuidsList, which is also handed to every
 * sub-reader. The temporary directory is deleted in a finally block whether the import succeeds or
 * fails. Two static helpers separately parse color-setting MCL text into dictionaries or lists.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.IO.Binary;

namespace valdetor.SolutionIO.MCL
    {
    /// <summary>
    /// Holds the context for one import: the GUID map, the database, the tenant, the creating user
    /// and an optional report-package bridge. Every step of CreateProjectFromConfig reads these
    /// fields, and the methods never change them after construction.
    /// </summary>
    public class MclProjectReader
        {
        /// <summary>
        /// replaceGuidsList will match up the existing project GUIDs with the new GUIDs associated with this project
        /// </summary>
        private ReplaceGuidsList _replaceGuidsList;

        /// <summary>
        /// Used for every lookup (tenant, unique name, pipeline) and every insert made during the
        /// import.
        /// </summary>
        private ValdetorDatabase _database;

        /// <summary>
        /// Stamped as CreatedBy on imported settings and passed to the enrichment, dashboard,
        /// investigation and dataset readers.
        /// </summary>
        private Guid _createdByUserId;

        /// <summary>
        /// Owns the new project; its tenant row must carry an AES key and IV, and its name is
        /// passed to dataset storage and report packages.
        /// </summary>
        private Guid _tenantId;

        /// <summary>
        /// Optional; it is only needed when the configuration contains report packages, otherwise
        /// CreateProjectFromConfig throws before importing any of them.
        /// </summary>
        private IMclReportPackageBridge _reportPackageBridge;

        /// <summary>
        /// The bridge defaults to null, which is enough for projects without report packages.
        /// </summary>
        public MclProjectReader(ReplaceGuidsList replaceGuidsList, ValdetorDatabase database,
                                Guid tenantId, Guid createdByUserId,
                                IMclReportPackageBridge reportPackageBridge = null)
            {
            _replaceGuidsList = replaceGuidsList;
            _database = database;
            _tenantId = tenantId;
            _createdByUserId = createdByUserId;
            _reportPackageBridge = reportPackageBridge;
            }

        /// <summary>
        /// Invoked only through RaiseEventAsync; the import path in this class does not raise it
        /// itself.
        /// </summary>
        public event RunEnrichment RunEnrichmentEvent;

        /// <summary>
        /// Every failure is reported through the returned result rather than thrown, and only the
        /// first project in the MCL is imported. A maxCasesInLicense of zero or less turns off case
        /// trimming.
        /// </summary>
        public async Task<CreateProjectFromMCLResult> CreateProjectFromMCL(string mclProjectFilename, int maxCasesInLicense)
            {
            CreateProjectFromMCLResult result = new CreateProjectFromMCLResult();

            // Removed in the finally block below, so files read later must be used before this
            // method returns.
            string tempDir = MclProjectWriter.GetTempDir();

            try
                {
                // unzip the contents to a temporary directory
                ZipFile.ExtractToDirectory(mclProjectFilename, tempDir);

                // project.mcl is expected at the archive root; a JSON literal null deserializes to
                // null and takes the "Invalid MCL" path.
                var mcl = JsonConvert.DeserializeObject<MclConfiguration>(File.ReadAllText(Path.Combine(tempDir, "project.mcl")));
                if (mcl == null)
                    {
                    return result.SetError("Invalid MCL");
                    }

                // Thrown inside the try, so it reaches the catch and becomes an error result
                // instead of escaping.
                if (mcl.Projects == null || mcl.Projects.Count == 0)
                    {
                    throw new Exception("No projects found in MCL configuration");
                    }

                // Load the project configuration

                var projectConfig = mcl.Projects[0];

                // Datasets are loaded before the project is created because
                // CreateProjectFromConfig matches each dataset configuration to its binary by the
                // original DatasetId.
                var binaryDatasets = await LoadDatasetsFromMCL(tempDir, projectConfig, maxCasesInLicense);

                // tempDir is passed so report package files can still be read from the extracted
                // archive before the finally block deletes it.
                result.Project = await CreateProjectFromConfig(projectConfig, binaryDatasets, tempDir);

                return result;
                }
            catch (Exception ex)
                {
                // ToString keeps the exception type, message and stack trace in the error text.
                return result.SetError(ex.ToString());
                }
            finally
                {
                // Clean up temporary directory
                if (Directory.Exists(tempDir))
                    {
                    // Recursive delete, so extracted dataset files, including trimmed copies, go
                    // with it.
                    Directory.Delete(tempDir, true);
                    }
                }
            }

        /// <summary>
        /// Load all the datasets associated with this project
        /// </summary>
        /// <param name="tempDir"></param>
        /// <param name="projectConfig"></param>
        /// <param name="maxCasesInLicense"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private async Task<BinaryDataset[]> LoadDatasetsFromMCL(string tempDir, ProjectConfiguration projectConfig, int maxCasesInLicense)
            {
            // Produces one BinaryDataset per dataset configuration, in configuration order, and
            // throws on the first missing required field or missing file.
            List<BinaryDataset> binaryDatasets = new List<BinaryDataset>();
            // Load each dataset
            foreach (var dataset in projectConfig.Datasets)
                {
                ArgumentNullException.ThrowIfNull(dataset, nameof(dataset));
                ArgumentNullException.ThrowIfNull(dataset.DatasetId, nameof(dataset.DatasetId));
                ArgumentNullException.ThrowIfNull(dataset.Name, nameof(dataset.Name));
                ArgumentNullException.ThrowIfNull(dataset.CaseIdColumnName, nameof(dataset.CaseIdColumnName));
                ArgumentNullException.ThrowIfNull(dataset.ActivityColumnName, nameof(dataset.ActivityColumnName));
                ArgumentNullException.ThrowIfNull(dataset.ActivityTimeColumnName, nameof(dataset.ActivityTimeColumnName));

                // For example, a DatasetId of g gives tempDir/datasets/g.mzz, so the archive must
                // name each binary after its dataset's original id.
                string binaryFilename = Path.Combine(tempDir, "datasets", $"{dataset.DatasetId}.mzz");
                if (!File.Exists(binaryFilename))
                    {
                    throw new Exception("Dataset file not found: " + binaryFilename);
                    }

                // Example: with a limit of 1000 and a log of 1500 case rows, the log is reduced to
                // 1000 cases and written back over the extracted file. A log of 1000 or fewer rows
                // is left untouched.
                if (maxCasesInLicense > 0)
                    {
                    // trim the cases to the license limit

                    BinaryHelper superHelper = new BinaryHelper();
                    SuperLog superLog = BinaryHelper.LoadFromCompressedFile(binaryFilename);
                    if (superLog.CaseView.Rows.Count > maxCasesInLicense)
                        {
                        var reducedBinaryLog = superLog.ReduceLogToNCases(maxCasesInLicense);
                        // Overwriting the temp file means the bytes read just below are the
                        // trimmed ones.
                        await BinaryHelper.SaveToCompressedFileAsync(reducedBinaryLog, binaryFilename);
                        }
                    }
                // The whole file is read into memory, and the dataset keeps its original, not
                // replaced, DatasetId, which the lookup in CreateProjectFromConfig depends on.
                var binaryDataset = new BinaryDataset(await File.ReadAllBytesAsync(binaryFilename),
                                                                                                       dataset.DatasetId,
                                                                                                       dataset.Name,
                                                                                                       dataset.Description,
                                                                                                       dataset.Source,
                                                                                                       dataset.CaseIdColumnName,
                                                                                                       dataset.ActivityColumnName,
                                                                                                       dataset.ActivityTimeColumnName,
                                                                                                       dataset.ResourceColumnName,
                                                                                                       dataset.ActivityStartTimeColumnName);

                binaryDatasets.Add(binaryDataset);
                }

            return binaryDatasets.ToArray();
            }

        /// <summary>
        /// Create a new system project from configuration
        /// </summary>
        /// <param name="projectConfiguration"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<TblProject> CreateProjectFromConfig(ProjectConfiguration projectConfiguration, BinaryDataset[] binaryDatasets, string mclTempDir = null)
            {
            // The new project id comes from the GUID map, and every child row below is attached to
            // it.
            ArgumentNullException.ThrowIfNull(projectConfiguration.ProjectId, nameof(projectConfiguration.ProjectId));
            Guid newProjectId = _replaceGuidsList.GetReplaceGuid(projectConfiguration.ProjectId);

            // The tenant checks run before anything is written, so a missing tenant or missing AES
            // key or IV stops the import without adding a project row.
            var tblTenant = _database.Tenants.GetTenantById(_tenantId);
            ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));
            // Validate AES keys are available - required for importing datasets
            ArgumentNullException.ThrowIfNull(tblTenant.AesEncryptionKey, nameof(tblTenant.AesEncryptionKey));
            ArgumentNullException.ThrowIfNull(tblTenant.AesEncryptionIv, nameof(tblTenant.AesEncryptionIv));

            // The configured name is required before the unique-name lookup; the stored project
            // takes the name that lookup returns.
            ArgumentNullException.ThrowIfNull(projectConfiguration.ProjectName, nameof(projectConfiguration.ProjectName));
            // Get a unique project name
            var uniqueProjectName = _database.Projects.GetUniqueProjectName(_tenantId, projectConfiguration.ProjectName);

            // The project row is added before any child rows that reference newProjectId; its
            // format version is fixed at 2 and its timestamp is in UTC.
            var tblNewProject = _database.Projects.AddProject(new TblProject
                {
                ProjectId = newProjectId,
                TenantId = _tenantId,
                Name = uniqueProjectName,
                Description = projectConfiguration.Description,
                Thumbnail = projectConfiguration.Thumbnail,
                FormatVersion = 2,
                FormatVersionUpdatedAt = System.DateTime.UtcNow
                });

            // import all the project settings
            foreach (var projectSetting in projectConfiguration.Settings)
                {
                // Each setting is copied field for field and stamped with the importing user and
                // the current UTC time.
                TblProjectSetting tblProjectSetting = new TblProjectSetting
                    {
                    ProjectId = newProjectId,
                    SettingKey = projectSetting.SettingKey,
                    SettingValue = projectSetting.SettingValue,
                    SettingName = projectSetting.SettingName,
                    Category = projectSetting.Category,
                    SettingDescription = projectSetting.SettingDescription,
                    SettingType = projectSetting.SettingType,
                    CreatedBy = _createdByUserId,
                    DateCreated = System.DateTime.UtcNow
                    };

                // Settings are awaited one at a time, so they are inserted in configuration order.
                await _database.ProjectSettings.AddProjectSettingAsync(tblProjectSetting);
                }


            // For each dataset, its binary is stored encrypted under the new project and dataset
            // ids, then its metadata rows are created.
            foreach (var datasetConfig in projectConfiguration.Datasets)
                {
                Guid datasetId = datasetConfig.DatasetId;
                // Matched by the original id; the id translated on the next line is the one used
                // for storage and for the TblDataset row.
                var binaryDataset = binaryDatasets.Where(p => p.DatasetId == datasetId).FirstOrDefault();
                Guid newDatasetId = _replaceGuidsList.GetReplaceGuid(datasetId);

                // A dataset configuration without a matching binary throws here.
                ArgumentNullException.ThrowIfNull(binaryDataset, nameof(binaryDataset));

                // The data is stored under the tenant's name with the tenant's AES key.
                await SaveUnencryptedDatasetBinaryData(binaryDataset.BinaryData, newProjectId, newDatasetId, tblTenant.Name, tblTenant.AesEncryptionKey);

                // The returned TblDataset is not needed here; the call is made for its database
                // inserts.
                CreateDatasetFromConfig(datasetConfig, newProjectId);
                }

            // Create a new enrichments (pipeline) from configuration
            MclEnrichmentReader mclEnrichmentReader = new MclEnrichmentReader(_replaceGuidsList, _database, newProjectId, _createdByUserId);
            // Enrichments come after datasets because each one names a source dataset by its
            // original id.
            foreach (var enrichmentConfig in projectConfiguration.Enrichments)
                {
                // The lookup searches the configuration, not the database, so the SourceDatasetId
                // must be an original id present in this MCL.
                var sourceDataset = projectConfiguration.Datasets.Where(p => p.DatasetId == enrichmentConfig.SourceDatasetId).FirstOrDefault();
                ArgumentNullException.ThrowIfNull(sourceDataset, nameof(sourceDataset));

                var enrichment = mclEnrichmentReader.CreateEnrichmentFromConfig(enrichmentConfig, sourceDataset);
                // Checks that a pipeline row exists for the new enrichment, and throws if none is
                // found.
                var tblPipeLine = _database.DatasetPipelines.GetPipelineFromEnrichment(enrichment.EnrichmentId);
                ArgumentNullException.ThrowIfNull(tblPipeLine, nameof(tblPipeLine));
                }

            // Create a new dashboard from configuration
            MclDashboardReader mclDashboardReader = new MclDashboardReader(_replaceGuidsList, _database, newProjectId, _createdByUserId);
            // Dashboards are created after enrichments and datasets, all under the new project id.
            foreach (var dashboardConfig in projectConfiguration.Dashboards)
                {
                mclDashboardReader.CreateDashboardFromConfig(dashboardConfig);
                }

            // Create a new investigation folder from configuration
            MclInvestigationReader mclInvestigationReader = new MclInvestigationReader(_replaceGuidsList, _database, _createdByUserId);
            // Investigation folders are created before the investigations below, sharing one
            // MclInvestigationReader.
            foreach (var folderConfig in projectConfiguration.InvestigationFolders)
                {
                mclInvestigationReader.CreateInvestigationFolderFromConfig(folderConfig, newProjectId);
                }

            // Create a new investigation from configuration
            foreach (var investigationConfig in projectConfiguration.Investigations)
                {
                // DatasetId is nullable on investigations, but every investigation must name a
                // dataset.
                ArgumentNullException.ThrowIfNull(investigationConfig.DatasetId, nameof(investigationConfig.DatasetId));

                // Translated through the same GUID map that was used when the datasets were stored
                // above.
                Guid newDatasetId = _replaceGuidsList.GetReplaceGuid(investigationConfig.DatasetId.Value);

                mclInvestigationReader.CreateInvestigationFromConfig(investigationConfig, newDatasetId, newProjectId);
                }

            // Create a new report packages from configuration
            if (projectConfiguration.ReportPackages.Count > 0)
                {
                // Report packages need the bridge; the project and everything above it have
                // already been written when this throws.
                if (_reportPackageBridge == null)
                    {
                    throw new Exception($"MCL contains {projectConfiguration.ReportPackages.Count} report package(s) but no report package bridge was provided to MclProjectReader");
                    }
                // Callers that invoke CreateProjectFromConfig directly without a temp directory
                // can import only projects with no report packages.
                if (string.IsNullOrEmpty(mclTempDir))
                    {
                    throw new Exception("Cannot import report packages without an MCL temp directory");
                    }
                // The package reader is given the tenant name along with the bridge.
                MclReportPackageReader mclReportPackageReader = new MclReportPackageReader(_reportPackageBridge, tblTenant.Name);
                foreach (var packageConfig in projectConfiguration.ReportPackages)
                    {
                    // Packages are imported one at a time, reading their files from the extracted
                    // MCL directory.
                    await mclReportPackageReader.ImportPackageAsync(packageConfig, newProjectId, mclTempDir);
                    }
                }

            // This is the row returned by AddProject, not a fresh query.
            return tblNewProject;
            }

        /// <summary>
        /// With no subscribers this completes immediately; otherwise it awaits the value returned
        /// by the handler invocation.
        /// </summary>
        public async Task RaiseEventAsync(TblDatasetPipeline pipeline)
            {
            if (RunEnrichmentEvent != null)
                {
                await RunEnrichmentEvent(pipeline);
                }
            }

        /// <summary>
        /// Save dataset binary (mzz) data, stored encrypted with the given key
        /// </summary>
        /// <param name="binaryCompressedData"></param>
        /// <param name="projectId"></param>
        /// <param name="datasetId"></param>
        /// <param name="tenantName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static async Task SaveUnencryptedDatasetBinaryData(byte[] binaryCompressedData, Guid projectId, Guid datasetId, string tenantName, byte[] key)
            {
            // decompress the data and store it encrypted
            var superLog = BinaryHelper.LoadFromCompressedArray(binaryCompressedData);
            // The compressed bytes are decompressed into a log and then saved encrypted; the typed
            // null selects the overload that takes a ValdetorEnrichment.
            await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenantName, projectId, datasetId, superLog, key, (ValdetorEnrichment)null);
            }

        /// <summary>
        /// create a dataset from configuration
        /// </summary>
        /// <param name="datasetConfig"></param>
        /// <param name="newProjectId"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private TblDataset CreateDatasetFromConfig(DatasetConfiguration datasetConfig, Guid newProjectId)
            {
            // The same original id was translated in CreateProjectFromConfig, so the metadata row
            // and the stored binary share one new dataset id.
            ArgumentNullException.ThrowIfNull(datasetConfig.DatasetId, nameof(datasetConfig.DatasetId));
            Guid newDatasetId = _replaceGuidsList.GetReplaceGuid(datasetConfig.DatasetId);

            ArgumentNullException.ThrowIfNull(datasetConfig.Name, nameof(datasetConfig.Name));
            ArgumentNullException.ThrowIfNull(datasetConfig.CaseIdColumnName, nameof(datasetConfig.CaseIdColumnName));
            ArgumentNullException.ThrowIfNull(datasetConfig.ActivityColumnName, nameof(datasetConfig.ActivityColumnName));
            ArgumentNullException.ThrowIfNull(datasetConfig.ActivityTimeColumnName, nameof(datasetConfig.ActivityTimeColumnName));

            // Some config names map to differently named columns: ActivityTimeColumnName goes to
            // TimeColumnName and ActivityStartTimeColumnName goes to BeginTimeColumnName. The
            // format version is fixed at 3.
            var dataset = new TblDataset
                {
                ProjectId = newProjectId,
                DatasetId = newDatasetId,
                DatasetName = datasetConfig.Name,
                DatasetDescription = datasetConfig.Description,
                Source = datasetConfig.Source,
                CaseIdColumnName = datasetConfig.CaseIdColumnName,
                ActivityColumnName = datasetConfig.ActivityColumnName,
                TimeColumnName = datasetConfig.ActivityTimeColumnName,
                ResourceColumnName = datasetConfig.ResourceColumnName,
                BeginTimeColumnName = datasetConfig.ActivityStartTimeColumnName,
                DateCreated = DateTime.UtcNow,
                FormatVersion = 3
            };

            // The dataset row is added before its activity, attribute, edge and variant rows,
            // which all reference newDatasetId.
            _database.Datasets.Add(dataset);

            // Create a new dataset info from configuration
            MclDatasetReader mclDatasetReader = new MclDatasetReader(_replaceGuidsList, _database, newProjectId, _createdByUserId);
            // Each of the four info lists must be non-null, since the helpers iterate them
            // directly; empty lists simply add nothing.
            CreateActivityInfo(mclDatasetReader, datasetConfig.DatasetActivityInfos, newDatasetId);
            CreateAttributeView(mclDatasetReader, datasetConfig.DatasetAttributeViews, newDatasetId);
            CreateEdgeInfo(mclDatasetReader, datasetConfig.DatasetEdgeInfos, newDatasetId);
            CreateVariantInfo(mclDatasetReader, datasetConfig.DatasetVariantInfos, newDatasetId);

            return dataset;
            }

        /// <summary>
        /// Like the three helpers below, this maps each configuration entry to a row via
        /// MclDatasetReader and adds it to its table, one row per entry in list order.
        /// </summary>
        private void CreateVariantInfo(MclDatasetReader mclDatasetReader, List<DatasetVariantInfoConfiguration> datasetVariantInfos, Guid newDatasetId)
            {
            foreach (var variantInfoConfig in datasetVariantInfos)
                {
                var variantInfo = mclDatasetReader.CreateTblDatasetVariantInfo(variantInfoConfig, newDatasetId);

                _database.DatasetVariants.Add(variantInfo);
                }
            }

        private void CreateEdgeInfo(MclDatasetReader mclDatasetReader, List<DatasetEdgeInfoConfiguration> datasetEdgeInfos, Guid newDatasetId)
            {
            foreach (var datasetEdgeConfig in datasetEdgeInfos)
                {
                var edgeInfo = mclDatasetReader.CreateTblDatasetEdgeInfo(datasetEdgeConfig, newDatasetId);

                _database.DatasetEdgeInfos.Add(edgeInfo);
                }
            }

        private void CreateAttributeView(MclDatasetReader mclDatasetReader, List<DatasetAttributeViewConfiguration> datasetAttributeViews, Guid newDatasetId)
            {
            foreach (var attributeViewConfig in datasetAttributeViews)
                {
                var attributeView = mclDatasetReader.CreateTblDatasetAttributeView(attributeViewConfig, newDatasetId);
                _database.DatasetAttributeViews.Add(attributeView);
                }
            }

        private void CreateActivityInfo(MclDatasetReader mclDatasetReader, List<DatasetActivityInfoConfiguration> datasetActivityInfos, Guid newDatasetId)
            {
            foreach (var activityInfoConfig in datasetActivityInfos)
                {
                var activityInfo = mclDatasetReader.CreateTblDatasetActivityInfo(activityInfoConfig, newDatasetId);

                // Activity info rows go to the DataseActivityInfos table, named as the repository
                // spells it.
                _database.DataseActivityInfos.Add(activityInfo);
                }
            }

        /// <summary>
        /// Parses MCL text whose ContentType is ColorSettings and that holds exactly one setting,
        /// whose SettingValue is itself a JSON object of string pairs. For example, a SettingValue
        /// of {"a":"#fff"} yields a dictionary with key a.
        /// </summary>
        public static Dictionary<string, string> LoadColorsMclJson(string mclText)
            {
            var config = JsonConvert.DeserializeObject<MclConfiguration>(mclText);
            if (config == null)
                {
                throw new Exception("Not valid MCL data");
                }

            if (config.ContentType != MclContentType.ColorSettings)
                {
                throw new Exception("Invalid MCL content type");
                }

            // Zero settings or more than one are both rejected, so the index below is always
            // valid.
            if (config.Settings.Count != 1)
                {
                throw new Exception("Invalid number of settings");
                }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(config.Settings[0].SettingValue);
            }

        /// <summary>
        /// Same checks as LoadColorsMclJson, but it expects ChartColorSettings and returns the
        /// setting's SettingValue parsed as a JSON array of strings, in array order.
        /// </summary>
        public static List<string> LoadChartColorsMclJson(string mclText)
            {
            var config = JsonConvert.DeserializeObject<MclConfiguration>(mclText);
            if (config == null)
                {
                throw new Exception("Not valid MCL data");
                }

            if (config.ContentType != MclContentType.ChartColorSettings)
                {
                throw new Exception("Invalid MCL content type");
                }

            if (config.Settings.Count != 1)
                {
                throw new Exception("Invalid number of settings");
                }

            return JsonConvert.DeserializeObject<List<string>>(config.Settings[0].SettingValue);
            }

        }
    }
