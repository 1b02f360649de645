using jalleTia;
using System.IO.Compression;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.Storage;
using valdetor.SolutionIO.Helpers;
using valdetor.SolutionIO.MCL;
using valdetor.Studio.DatasetPipelines;
using valdetor.Tests.Database;


namespace valdetor.Tests.EventLogIO;

/// <summary>
/// A project exported as a solution package (MclProjectWriter: project.mcl plus the datasets'
/// .mzz files in one zip) and imported again by MclProjectReader under new ids.
/// </summary>
// The writer reads datasets through the static connection string and storage folder.
[Collection("DatasetPipelineStatics")]
public class SolutionPackageTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("w10mcl").FullName;
    private readonly SqliteTestDatabase db = new();

    public void Dispose()
    {
        db.Dispose();
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task AnExportedProject_ImportsAgainAsANewProjectWithItsDatasetsSettingsAndPipeline()
    {
        var database = db.AsSystem();
        var (tenant, source) = await DatasetPipelineTests.StoreCsvDatasetAsync(db, dir);
        var created = new DatasetPipelineIO(database).CreatePipelineStructure(source.DatasetId, null);
        Assert.True((await DatasetPipelineHelper.RunPipeLine(database, created.DatasetPipelineId, Guid.NewGuid())).Success);
        await database.ProjectSettings.AddProjectSettingAsync(new TblProjectSetting
        {
            ProjectId = source.ProjectId, SettingKey = "ApplicationColors", SettingName = "Application Colors", Category = "Theme",
            SettingValue = "{\"Primary\":\"#123456\"}", SettingType = "string", DateCreated = DateTime.UtcNow,
        });
        database.InvestigationFolders.Add(new TblInvestigationFolder
        {
            InvestigationFolderId = Guid.NewGuid(), ProjectId = source.ProjectId, FolderName = "Audits", FolderDescription = "", FolderOrder = 1, DateCreated = DateTime.UtcNow,
        });
        var package = Path.Combine(dir, "process.zip");

        await new MclProjectWriter(database).SaveProject(source.ProjectId, package);
        var result = await new MclProjectReader(new ReplaceGuidsList(), db.AsSystem(), tenant.TenantId, DesktopSeedIdentity.UserId).CreateProjectFromMCL(package, 0);

        Assert.True(result.Success, result.ErrorMessage);
        var project = result.Project!;
        Assert.NotEqual(source.ProjectId, project.ProjectId);
        Assert.Equal("Process 2", project.Name);
        var datasets = database.Datasets.GetAllDatasets(project.ProjectId).ToList();
        Assert.Equal(new[] { "Orders", "Orders - Enriched" }, datasets.Select(d => d.DatasetName).OrderBy(n => n));
        var orders = datasets.Single(d => d.DatasetName == "Orders");
        Assert.NotEqual(source.DatasetId, orders.DatasetId);
        Assert.Equal(("Case", "Activity", "Time"), (orders.CaseIdColumnName, orders.ActivityColumnName, orders.TimeColumnName));
        // The log came through the package and is stored again, encrypted, under the new ids.
        var log = await ValdetorStorageHelper.LoadDatasetBytesEncryptedAsync(tenant.Name, project.ProjectId, orders.DatasetId, tenant.AesEncryptionKey);
        var a1 = log.CaseView.Rows.Single(c => c.CaseIdString == "A1");
        Assert.Equal(new[] { "Create", "Approve" }, a1.Events.Select(e => e.Activity));
        Assert.Equal(2, log.CaseView.Rows.Count);
        Assert.Equal("{\"Primary\":\"#123456\"}", database.ProjectSettings.GetProjectSetting(project.ProjectId, "ApplicationColors").SettingValue);
        Assert.Equal("Audits", database.InvestigationFolders.GetAllByProjectId(project.ProjectId).Single().FolderName);
        var enrichment = (await database.Enrichments.GetEnrichmentsForProjectAsync(project.ProjectId)).Single();
        var pipeline = database.DatasetPipelines.GetPipelineFromEnrichment(enrichment.EnrichmentId);
        Assert.Equal(orders.DatasetId, database.DatasetSelectors.GetSelector(pipeline.SelectorId).DatasetId);
    }

    [Fact]
    public async Task APackageWhoseMclHoldsNoProject_IsRefusedAndAddsNoProject()
    {
        var database = db.AsSystem();
        var (tenant, _) = await DatasetPipelineTests.StoreCsvDatasetAsync(db, dir, storeLog: false);
        var package = Path.Combine(dir, "colors.zip");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("project.mcl").Open()))
        {
            writer.Write(MclProjectWriter.CreateColorsMclJson(new Dictionary<string, string> { ["Primary"] = "#123456" }));
        }
        var projects = database.Projects.GetTenantProjects(tenant.TenantId).Length;

        var result = await new MclProjectReader(new ReplaceGuidsList(), database, tenant.TenantId, Guid.NewGuid()).CreateProjectFromMCL(package, 0);

        Assert.False(result.Success);
        Assert.Null(result.Project);
        Assert.Contains("No projects found in MCL configuration", result.ErrorMessage);
        Assert.Equal(projects, db.AsSystem().Projects.GetTenantProjects(tenant.TenantId).Length);
    }
    [Fact]
    public async Task AnImport_TrimsEachDatasetToTheLicencesCaseLimit()
    {
        var database = db.AsSystem();
        var (tenant, source) = await DatasetPipelineTests.StoreCsvDatasetAsync(db, dir);
        var package = Path.Combine(dir, "process.zip");
        await new MclProjectWriter(database).SaveProject(source.ProjectId, package);

        var result = await new MclProjectReader(new ReplaceGuidsList(), database, tenant.TenantId, DesktopSeedIdentity.UserId).CreateProjectFromMCL(package, 1);

        Assert.True(result.Success, result.ErrorMessage);
        var orders = database.Datasets.GetAllDatasets(result.Project!.ProjectId).Single();
        var log = await ValdetorStorageHelper.LoadDatasetBytesEncryptedAsync(tenant.Name, orders.ProjectId, orders.DatasetId, tenant.AesEncryptionKey);
        Assert.Single(log.CaseView.Rows);
    }

    [Fact]
    public void ThemeColors_ReadBackFromTheirMcl_AndAChartColorsMclIsRefusedAsColors()
    {
        var colors = MclProjectReader.LoadColorsMclJson(MclProjectWriter.CreateColorsMclJson(new Dictionary<string, string> { ["Primary"] = "#123456" }));
        var chart = MclProjectWriter.CreateChartColorsMclJson(["#ff0000", "#00ff00"]);

        Assert.Equal("#123456", colors["Primary"]);
        Assert.Equal(new[] { "#ff0000", "#00ff00" }, MclProjectReader.LoadChartColorsMclJson(chart));
        Assert.Equal("Invalid MCL content type", Assert.Throws<Exception>(() => MclProjectReader.LoadColorsMclJson(chart)).Message);
    }
}
