/*
 * Exports one project from the database into a single zip file. SaveProject builds one
 * MclConfiguration holding project metadata, two colour settings, datasets with their activity,
 * attribute, edge and variant info, enrichments, dashboards, investigations, folders and optional
 * report packages, then writes it as project.mcl. A fresh temp directory also receives
 * thumbnail.jpg, one .mzz per loaded dataset under datasets/ and one zip per report package under
 * reports/. That directory is zipped to the output path and then removed. Static helpers build
 * standalone colour-setting MCL JSON and convert thumbnails between data-URI base64 and bytes.
 */
namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.IO.Binary;
using valdetor.Shared.Extensions;
using valdetor.Engine.Storage;
using Newtonsoft.Json;

/*Saving process: 
 
 1. LoadProject from DB
 2. Save all dataset as MCL.
 3. Save all the dashboards as MCL.
 4. Zip up all the MCL into the Export.
 
 */

public class MclProjectWriter
{
    /// <summary>
    /// Serves every project, tenant, setting, dataset, enrichment, dashboard, investigation and
    /// report-package lookup made by SaveProject and the Add* helpers.
    /// </summary>
    ValdetorDatabase _database;

    /// <summary>
    /// When null, SaveProject queries no report packages, creates no reports folder and adds no
    /// ReportPackages entries.
    /// </summary>
    IMclReportPackageBridge? _reportPackageBridge;

    /// <summary>
    /// The bridge may be omitted for exports that should carry no report packages.
    /// </summary>
    public MclProjectWriter(ValdetorDatabase database, IMclReportPackageBridge? reportPackageBridge = null)
    {
        _database = database;
        _reportPackageBridge = reportPackageBridge;
    }

    /// <summary>
    /// Throws if the project or its tenant is missing, or if the tenant has no AES key or IV. All
    /// output is staged in a new temp directory that the finally block removes whether or not the
    /// export succeeds. An existing file at outFilename is replaced.
    /// </summary>
    public async Task SaveProject(Guid projectId, string outFilename)
    {
        var tblProject = _database.Projects.GetById(projectId);

        if(tblProject == null)
        {
            throw new Exception("Cannot find project: " + projectId);
        }

        var tenant = _database.Tenants.GetTenantFromProjectId(projectId);

        if(tenant == null)
        {
            throw new Exception("Cannot find tenant for: " + projectId);
        }

        // Created before the try so the finally block always has a path to clean up.
        string tempDir = GetTempDir();

        // write everything to a temp dir
        try
        {
            // Everything below is attached to this single document and serialized at the end, so
            // additions after MclToJson would not reach project.mcl.
            var document = new MclConfiguration(MclContentType.Project);

            // construct project
            var project = new ProjectConfiguration()
            {
                ProjectId = tblProject.ProjectId,
                ProjectName = tblProject.Name,
                TenantId = tblProject.TenantId,
                TenantName = tenant.Name,
                Description = tblProject.Description,
                Thumbnail = tblProject.Thumbnail,
            };

            // The document holds exactly this one project, and every later collection hangs off
            // it.
            document.Projects = new List<ProjectConfiguration>(1)
            {
                project
            };

            // Application Colors - per Project
            var tblProjectSettingApplicationColors = _database.ProjectSettings.GetProjectSetting(projectId, "ApplicationColors");

            // A missing setting row is simply left out of project.Settings; ChartColors below
            // follows the same rule.
            if (tblProjectSettingApplicationColors != null)
            {
                // Transfer tblProjectSetting to project.Settings
                var applicationColorsProjectSetting = new SettingsConfiguration()
                {
                    ProjectId = tblProject.ProjectId,
                    SettingKey = tblProjectSettingApplicationColors.SettingKey,
                    SettingName = tblProjectSettingApplicationColors.SettingName,
                    Category = tblProjectSettingApplicationColors.Category,
                    SettingDescription = tblProjectSettingApplicationColors.SettingDescription,
                    SettingValue = tblProjectSettingApplicationColors.SettingValue,
                    SettingType = tblProjectSettingApplicationColors.SettingType
                };

                project.Settings.Add(applicationColorsProjectSetting);
            }
          

            // Chart Colors - per Project
            var tblProjectSettingChartColors = _database.ProjectSettings.GetProjectSetting(projectId, "ChartColors");

            if (tblProjectSettingChartColors != null)
            {
                // Transfer tblProjectSetting to project.Settings
                var chartColorsProjectSetting = new SettingsConfiguration()
                {
                    ProjectId = tblProject.ProjectId,
                    SettingKey = tblProjectSettingChartColors.SettingKey,
                    SettingName = tblProjectSettingChartColors.SettingName,
                    Category = tblProjectSettingChartColors.Category,
                    SettingDescription = tblProjectSettingChartColors.SettingDescription,
                    SettingValue = tblProjectSettingChartColors.SettingValue,
                    SettingType = tblProjectSettingChartColors.SettingType
                };

                project.Settings.Add(chartColorsProjectSetting);
            }

            // All Datasets:
            ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, "tblTenant.AesEncryptionKey");
            // A missing key or IV ends the export with ArgumentNullException before any dataset is
            // read.
            ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv, "tblTenant.AesEncryptionIv");
            // Datasets that fail to decrypt are absent from this array, so they get neither a
            // manifest entry nor an .mzz file. The same array feeds both the manifest loop and the
            // file loop further down.
            var binaryDatasets = await LoadProjectDatasets(projectId, tenant.Name, tenant.AesEncryptionKey, tenant.AesEncryptionIv);

            project.Datasets = new List<DatasetConfiguration>();

            foreach (var binaryDataset in binaryDatasets)
            {
                var datasetConfiguration = new DatasetConfiguration()
                {
                    DatasetId = binaryDataset.DatasetId,
                    Name = binaryDataset.DatasetName,
                    Description = binaryDataset.DatasetDescription,
                    Source = binaryDataset.Source,

                    CaseIdColumnName = binaryDataset.CaseIdColumnName,
                    ActivityColumnName = binaryDataset.ActivityColumnName,
                    ActivityTimeColumnName = binaryDataset.ActivityTimeColumnName,
                    ResourceColumnName = binaryDataset.ResourceColumnName,
                    ActivityStartTimeColumnName = binaryDataset.ActivityStartTimeColumnName
                };

                // Each helper queries the database by the configuration's DatasetId, so that id
                // must be set before these calls.
                AddActivityInfo(datasetConfiguration);
                AddAttributeView(datasetConfiguration);
                AddEdgeInfo(datasetConfiguration);
                AddVariantInfo(datasetConfiguration);

                project.Datasets.Add(datasetConfiguration);
            }

            // Each enrichment row is converted by MclEnrichmentWriter into its configuration, in
            // the order the repository returns them.
            var enrichments = await _database.Enrichments.GetEnrichmentsForProjectAsync(projectId);

            project.Enrichments = new List<ValdetorEnrichmentConfiguration>();

            foreach (var enrichment in enrichments)
            {
                var enrichmentWriter = new MclEnrichmentWriter();

                ValdetorEnrichmentConfiguration enrichmentConfiguration = enrichmentWriter.TblEnrichmentToConfig(enrichment);

                project.Enrichments.Add(enrichmentConfiguration);
            }

            // Dashboards are loaded together with their panels so MclDashboardWriter can convert
            // each one in a single step.
            var dashboards = _database.Dashboards.GetDashboardsWithPanels(projectId);

            project.Dashboards = new List<DashboardConfiguration>();

            foreach (var dashboard in dashboards)
            {
                DashboardConfiguration dashboardConfiguration = MclDashboardWriter.TblDashboardToConfig(dashboard);

                project.Dashboards.Add(dashboardConfiguration);
            }

            // All Investigations
            var mclInvestigationWriter = new MclInvestigationWriter(_database);
            // One MclInvestigationWriter, sharing this writer's database, converts both
            // investigations and folders.
            var investigations = await _database.Investigations.GetInvestigationsForProjectAsync(projectId, false);

            project.Investigations = new List<InvestigationConfiguration>();
            foreach (var investigation in investigations)
            {
                var investigationConfiguration = mclInvestigationWriter.InvestigationToConfig(investigation);

                project.Investigations.Add(investigationConfiguration);
            }

            // Unlike the lists above, InvestigationFolders is used as the configuration object
            // provides it, and folders are appended to it.
            var investigationFolders = _database.InvestigationFolders.GetAllByProjectId(projectId);

            foreach (var tblInvestigationFolder in investigationFolders)
            {
                var folderConfiguration = mclInvestigationWriter.InvestigationFolderToConfig(tblInvestigationFolder);

                project.InvestigationFolders.Add(folderConfiguration);
            }

            // Report Packages — export manifest + their zip bundles.
            if (_reportPackageBridge != null)
            {
                // The reports directory is only created when the project has at least one package.
                var tblReportPackages = await _database.ReportPackages.GetByProjectIdAsync(projectId);

                if (tblReportPackages.Count > 0)
                {
                    string reportsDir = Path.Combine(tempDir, "reports");
                    Directory.CreateDirectory(reportsDir);

                    foreach (var tblReportPackage in tblReportPackages)
                    {
                        // A null from the bridge aborts the whole export, and the finally block
                        // still removes the temp directory.
                        byte[]? zipBytes = await _reportPackageBridge.CreateZipBytesAsync(
                            tblReportPackage.PackageId, tenant.Name);

                        if (zipBytes == null)
                        {
                            throw new Exception($"Failed to load report package zip for {tblReportPackage.PackageId} ({tblReportPackage.Name})");
                        }

                        // The file is named by PackageId. MclReportPackageReader rebuilds
                        // reports/{PackageId}.zip from the manifest on import, so both sides must
                        // keep this naming.
                        string zipPath = Path.Combine(reportsDir, $"{tblReportPackage.PackageId}.zip");
                        await File.WriteAllBytesAsync(zipPath, zipBytes);

                        // The manifest entry is added only after its zip is written, so every
                        // listed package has a file beside it.
                        project.ReportPackages.Add(MclReportPackageWriter.TblReportPackageToConfig(tblReportPackage));
                    }
                }
            }

            // save the project as project.mcl
            string output = MclHelper.MclToJson(document);

            // project.mcl sits at the top of the temp directory and therefore at the root of the
            // output zip.
            var projectFilename = System.IO.Path.Combine(tempDir, "project.mcl");

            System.IO.File.WriteAllText(projectFilename, output);
            Console.WriteLine("Saved project to " + projectFilename);
            Console.WriteLine(output);

            // use the tblProject.Thumbnail to generate jpg
            var thumbnail = tblProject.Thumbnail != null ? ConvertBase64ToJpgByteArray(tblProject.Thumbnail) : null;

            // ConvertBase64ToJpgByteArray needs a comma before the base64 payload. A stored
            // thumbnail without one throws and ends the export.
            if (thumbnail != null)
            {
                var thumbnailFilename = System.IO.Path.Combine(tempDir, "thumbnail.jpg");
                System.IO.File.WriteAllBytes(thumbnailFilename, thumbnail);
            }

            // save the datasets as .mzz files
            var datasetsDir = System.IO.Path.Combine(tempDir, "datasets");
            // Each file is named by DatasetId, the same id stored in its manifest entry, so
            // configuration and binary can be paired.
            Directory.CreateDirectory(datasetsDir);

            foreach (var binaryDataset in binaryDatasets)
            {

                var filename = System.IO.Path.Combine(datasetsDir, $"{binaryDataset.DatasetId}.mzz");
                System.IO.File.WriteAllBytes(filename, binaryDataset.BinaryData);
            }

            // put it all together in the output file
            if (File.Exists(outFilename))
            {
                // Deleted first because ZipFile.CreateFromDirectory throws if the destination file
                // already exists.
                File.Delete(outFilename);
            }

            // Only the directory's contents are archived, not the directory itself, so paths
            // inside the zip start at project.mcl, datasets/ and reports/.
            System.IO.Compression.ZipFile.CreateFromDirectory(tempDir, outFilename);

        }
        finally
        {
            // Runs on success and failure alike. SafelyDeleteDir discards its own errors, so
            // cleanup cannot replace an exception raised by the export.
            SafelyDeleteDir(tempDir);
        }
    }

    /// <summary>
    /// Replaces any existing list, then adds one converted configuration per edge-info row of the
    /// dataset.
    /// </summary>
    private void AddEdgeInfo(DatasetConfiguration datasetConfiguration)
    {
        datasetConfiguration.DatasetEdgeInfos = new();

        foreach (var edgeInfo in _database.DatasetEdgeInfos.GetInfos(datasetConfiguration.DatasetId))
        {
            var datasetEdgeInfoConfiguration = MclDatasetWriter.TblEdgeInfoToConfiguration(edgeInfo);
            datasetConfiguration.DatasetEdgeInfos.Add(datasetEdgeInfoConfiguration);
        }
    }

    /// <summary>
    /// Appends to the DatasetVariantInfos list already on the configuration instead of assigning a
    /// new one.
    /// </summary>
    private void AddVariantInfo(DatasetConfiguration datasetConfiguration)
    {
        // Variant Infos
        foreach (var variantInfo in _database.DatasetVariants.GetInfos(datasetConfiguration.DatasetId))
        {
            var datasetEdgeInfoConfiguration = MclDatasetWriter.TblVariantInfoToConfiguration(variantInfo);
            datasetConfiguration.DatasetVariantInfos.Add(datasetEdgeInfoConfiguration);
        }
    }

    private void AddAttributeView(DatasetConfiguration datasetConfiguration)
    {
        datasetConfiguration.DatasetAttributeViews = new();

        foreach (var tblAttributeView in _database.DatasetAttributeViews.GetByDatasetId(datasetConfiguration.DatasetId))
        {
            var datasetAttributeView = MclDatasetWriter.TblAttributeViewToConfiguration(tblAttributeView);
            datasetConfiguration.DatasetAttributeViews.Add(datasetAttributeView);
        }

    }

    /// <summary>
    /// Replaces any existing list, then adds one converted configuration per activity-info row of
    /// the dataset.
    /// </summary>
    private void AddActivityInfo(DatasetConfiguration datasetConfiguration)
    {
        datasetConfiguration.DatasetActivityInfos = new();

        // Activity Infos
        foreach (var tblActivityInfo in _database.DataseActivityInfos.GetInfos(datasetConfiguration.DatasetId))
        {
            var datasetActivityInfo = MclDatasetWriter.TblActivityInfoToConfiguration(tblActivityInfo);
            datasetConfiguration.DatasetActivityInfos.Add(datasetActivityInfo);
        }
    }

    /// <summary>
    /// Uses the same mapping as LoadProjectDatasets but iterates GetAllOriginalDatasetsForProject
    /// and has no catch, so a decryption failure here propagates to the caller. The row's
    /// TimeColumnName and BeginTimeColumnName become ActivityTimeColumnName and
    /// ActivityStartTimeColumnName.
    /// </summary>
    public async Task<BinaryDataset[]> LoadOriginalDatasets(Guid projectId, string tenantName, byte[] encryptionKey, byte[] encryptionIV)
    {
        var binaryDatasets = new List<BinaryDataset>();

        foreach (var tblDataset in _database.Datasets.GetAllOriginalDatasetsForProject(projectId))
        {
            var binaryDataset = new BinaryDataset
            (
                BinaryData: await LoadDatasetBinaryDataUnencrypted(tblDataset.ProjectId, tblDataset.DatasetId, tenantName, encryptionKey, encryptionIV),
                DatasetId: tblDataset.DatasetId,
                DatasetName: tblDataset.DatasetName,
                DatasetDescription: tblDataset.DatasetDescription,
                Source: tblDataset.Source,
                CaseIdColumnName: tblDataset.CaseIdColumnName,
                ActivityColumnName: tblDataset.ActivityColumnName,
                ActivityTimeColumnName: tblDataset.TimeColumnName,
                ResourceColumnName: tblDataset.ResourceColumnName,
                ActivityStartTimeColumnName: tblDataset.BeginTimeColumnName
            );

            binaryDatasets.Add(binaryDataset);
        }

        return binaryDatasets.ToArray();
    }

    /// <summary>
    /// Load all the datasets in the project, skipping any dataset that fails to decrypt
    /// </summary>
    public async Task<BinaryDataset[]> LoadProjectDatasets(Guid projectId, string tenantName, byte[] encryptionKey, byte[] encryptionIV)
    {
        var binaryDatasets = new List<BinaryDataset>();

        foreach (var tblDataset in _database.Datasets.GetAllDatasets(projectId))
        {
            byte[] datasetData;
            try
            {
                datasetData = await LoadDatasetBinaryDataUnencrypted(tblDataset.ProjectId, tblDataset.DatasetId, tenantName, encryptionKey, encryptionIV);
            }
            catch (System.Security.Cryptography.CryptographicException cryptoEx)
            {
                // Only CryptographicException is logged and skipped. Any other error from loading,
                // such as a missing dataset row, stops the whole load.
                Serilog.Log.Error(cryptoEx, "Failed to decrypt dataset {DatasetId} ({DatasetName}) during project export - skipping", tblDataset.DatasetId, tblDataset.DatasetName);
                continue;
            }

            var binaryDataset = new BinaryDataset
            (
                BinaryData: datasetData,
                DatasetId: tblDataset.DatasetId,
                DatasetName: tblDataset.DatasetName,
                DatasetDescription: tblDataset.DatasetDescription,
                Source: tblDataset.Source,
                CaseIdColumnName: tblDataset.CaseIdColumnName,
                ActivityColumnName: tblDataset.ActivityColumnName,
                ActivityTimeColumnName: tblDataset.TimeColumnName,
                ResourceColumnName: tblDataset.ResourceColumnName,
                ActivityStartTimeColumnName: tblDataset.BeginTimeColumnName
            );

            binaryDatasets.Add(binaryDataset);
        }

        // Order follows GetAllDatasets, minus any skipped entries.
        return binaryDatasets.ToArray();
    }

    /// <summary>
    /// Static, so it opens its own ValdetorDatabase instead of using an instance field. The dataset
    /// row's FormatVersion decides how storage is read, and either way the SuperLog is re-saved
    /// with BinaryHelper.SaveToCompressedArray, the byte form written as .mzz.
    /// </summary>
    public static async Task<byte[]> LoadDatasetBinaryDataUnencrypted(Guid projectId, Guid datasetId, string tenantName, byte[] key, byte[] iv)
    {
        var db = new ValdetorDatabase((string?)null);

        var dataset = db.Datasets.Get(datasetId);

        ArgumentNullException.ThrowIfNull(dataset, "dataset");

        valdetor.Engine.Model.Super.SuperLog superLog;

        // FormatVersion 2 and above load through the async encrypted path using only the AES key.
        // Lower versions, for example 1, read raw bytes and unpack them with both key and IV.
        if (dataset.FormatVersion >= 2)
        {
            superLog = await ValdetorStorageHelper.LoadDatasetBytesEncryptedAsync(
                tenantName: tenantName,
                projectId: projectId,
                datasetId: datasetId,
                aesKey: key);
        }
        else
        {
            byte[]? legacyBytes = await ValdetorStorageHelper.LoadDatasetBytesAsync(
                tenantName: tenantName,
                datasetId: datasetId);

            // A null from storage throws ArgumentNullException, which LoadProjectDatasets does not
            // catch.
            ArgumentNullException.ThrowIfNull(legacyBytes, "legacyBytes");

            superLog = BinaryHelper.LoadFromPackedArray(legacyBytes, key, iv);
        }

        return BinaryHelper.SaveToCompressedArray(superLog);
    }


    /// <summary>
    /// Each call returns a new GUID-named subfolder of the system temp path that already exists, so
    /// separate exports never share a directory.
    /// </summary>
    public static string GetTempDir()
    {
        var dir = System.IO.Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        Directory.CreateDirectory(dir);

        return dir;
    }

    /// <summary>
    /// Deletes recursively. Any exception is discarded, so a locked file silently leaves the
    /// directory behind.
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
        }
    }

    /// <summary>
    /// Serializes the colour dictionary to indented JSON and stores that text as the SettingValue
    /// of one Theme setting in a ColorSettings document. The colours therefore end up as a JSON
    /// string nested inside the outer JSON. The document is serialized with Newtonsoft directly,
    /// not MclHelper.MclToJson.
    /// </summary>
    public static string CreateColorsMclJson(Dictionary<string, string> applicationColors)
    {
        // Serialize the applicationColors dictionary to a JSON string
        string applicationColorsJson = Newtonsoft.Json.JsonConvert.SerializeObject(applicationColors, Newtonsoft.Json.Formatting.Indented);

        var document = new MclConfiguration(MclContentType.ColorSettings);

        var setting = new SettingsConfiguration()
        {
            ProjectId = Guid.Empty, // set to a empty guid as the id part is ignored for this settings thing
            Category = "Theme",
            SettingKey = "ApplicationColors",
            SettingName = "Application Colors",
            SettingDescription = "Application Colors",
            SettingValue = applicationColorsJson,
            SettingType = "string"
        };

        document.Settings.Add(setting);

        return Newtonsoft.Json.JsonConvert.SerializeObject(document, Newtonsoft.Json.Formatting.Indented);
    }

    /// <summary>
    /// Same shape as CreateColorsMclJson; only the key, name and description differ
    /// (ApplicationAppColors).
    /// </summary>
    public static string CreateAppColorsMclJson(Dictionary<string, string> appShellColors)
    {
        // Serialize the appShellColors dictionary to a JSON string
        string appShellColorsJson = Newtonsoft.Json.JsonConvert.SerializeObject(appShellColors, Newtonsoft.Json.Formatting.Indented);

        var document = new MclConfiguration(MclContentType.ColorSettings);

        var setting = new SettingsConfiguration()
        {
            ProjectId = Guid.Empty, // set to a empty guid as the id part is ignored for this settings thing
            Category = "Theme",
            SettingKey = "ApplicationAppColors",
            SettingName = "Application App Colors",
            SettingDescription = "Application App Colors",
            SettingValue = appShellColorsJson,
            SettingType = "string"
        };

        document.Settings.Add(setting);

        return Newtonsoft.Json.JsonConvert.SerializeObject(document, Newtonsoft.Json.Formatting.Indented);
    }

    /// <summary>
    /// Serializes the list as a JSON array string and uses the ChartColorSettings content type
    /// instead of ColorSettings.
    /// </summary>
    public static string CreateChartColorsMclJson(List<string> chartColors)
    {
        // Serialize the chartColors list to a JSON string
        string chartColorsJson = Newtonsoft.Json.JsonConvert.SerializeObject(chartColors, Newtonsoft.Json.Formatting.Indented);

        var document = new MclConfiguration(MclContentType.ChartColorSettings);

        var setting = new SettingsConfiguration()
        {
            ProjectId = Guid.Empty, // set to a empty guid as the id part is ignored for this settings thing
            Category = "Theme",
            SettingKey = "ChartColors",
            SettingName = "Chart Colors",
            SettingDescription = "Chart Colors",
            SettingValue = chartColorsJson,
            SettingType = "string"
        };

        document.Settings.Add(setting);

        return Newtonsoft.Json.JsonConvert.SerializeObject(document, Newtonsoft.Json.Formatting.Indented);
    }

    /// <summary>
    /// Decodes the second comma-separated segment, e.g. 'data:image/jpeg;base64,AAAA' yields the
    /// decoded bytes of 'AAAA'. With no comma, indexing [1] throws IndexOutOfRangeException;
    /// invalid base64 throws FormatException. The image type in the prefix is not checked.
    /// </summary>
    public static byte[] ConvertBase64ToJpgByteArray(string base64Image)
    {
        // Remove the "data:image/jpeg;base64," part from the base64 string
        var base64Data = base64Image.Split(',')[1];

        // Convert the base64 string to a byte array
        var imageBytes = Convert.FromBase64String(base64Data);

        return imageBytes;
    }

    /// <summary>
    /// Counterpart of ConvertBase64ToJpgByteArray; it always adds a JPEG data-URI prefix whatever
    /// the bytes contain.
    /// </summary>
    public static string ConvertJpgByteArrayToBase64(byte[] imageBytes)
    {
        // Convert the byte array to a base64 string
        var base64Image = Convert.ToBase64String(imageBytes);

        // Add the "data:image/jpeg;base64," prefix to the base64 string
        var base64ImageWithPrefix = $"data:image/jpeg;base64,{base64Image}";

        return base64ImageWithPrefix;
    }
}
