using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.SolutionIO;
using valdetor.Studio.Packages;
using valdetor.Studio.Packages.Types;
using valdetor.Tests.Actions;
using valdetor.Tests.Database;
using valdetor.Tests.EventLogIO;

namespace valdetor.Tests.StudioApi;

/// <summary>
/// PackageContainer (122, with 123's package types): a package's notebook copied into an
/// investigation of a project in the database, loaded there and reported as installed.
/// </summary>
// The notebook copy reads the database through the static connection string.
[Collection("DatasetPipelineStatics")]
public class PackageContainerTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("wGpkg").FullName;
    private readonly SqliteTestDatabase db = new();

    public void Dispose()
    {
        db.Dispose();
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task APackagesNotebookIsCopiedIntoTheInvestigationLoadedAndCounted()
    {
        var (_, dataset) = await DatasetPipelineTests.StoreCsvDatasetAsync(db, dir, storeLog: false);
        var database = db.AsSystem();
        var projectId = dataset.ProjectId;
        var investigations = new InvestigationIO(projectId, database);
        var library = new ValdetorInvestigation("Library", SmallLogs.ThreeCases()) { DatasetId = dataset.DatasetId, CreatedByUserId = DesktopSeedIdentity.UserId };
        var shared = library.AddNotebook("Long cases");
        shared.AddBlock(new FilterBlock("Three events", new FilterEventCountPerCase(3, 3)), false);
        investigations.SaveInvestigation(projectId, library);
        // A notebook has its dashboard under its own id, which the copy carries over.
        new DashboardIO(projectId, database).SaveDashboard(projectId, new ValdetorDashboard("Long cases") { DashboardId = shared.NotebookId, IsNotebookDashboard = true }, DesktopSeedIdentity.UserId);
        var audit = new ValdetorInvestigation("Audit", SmallLogs.ThreeCases()) { DatasetId = dataset.DatasetId, CreatedByUserId = DesktopSeedIdentity.UserId };
        investigations.SaveInvestigation(projectId, audit);
        var package = new ValdetorPackage { Name = "Quality" };
        package.PackageItems.Add(new ValdetorPackageItem { EntityType = PackageItemTypeEnum.Notebook, EntityId = shared.NotebookId, Title = "Long cases" });
        package.PackageItems.Add(new ValdetorPackageItem { EntityType = PackageItemTypeEnum.Dashboard, EntityId = Guid.NewGuid() });
        package.PackageItems.Add(new ValdetorPackageItem { EntityType = PackageItemTypeEnum.Notebook, EntityId = null });
        var container = new PackageContainer();
        var reported = new List<int>();
        container.ProgressEvent.ProgressChanged += (_, count) => reported.Add(count);

        container.InstallNotebooks([package], database, audit, projectId, DesktopSeedIdentity.UserId, "Desktop user");
        // An enrichment that does not exist gets nothing.
        await container.InstallEnrichmentNotebooks([package], database, Guid.NewGuid(), dataset.DatasetId, DesktopSeedIdentity.UserId);

        var installed = Assert.Single(container.Notebooks);
        Assert.Equal("Long cases", installed.Name);
        Assert.NotEqual(shared.NotebookId, installed.NotebookId);
        Assert.Contains(installed, audit.NotebookList);
        Assert.Equal(installed.NotebookId, Assert.Single(container.NotebookDashboards).DashboardId);
        var filter = Assert.IsType<FilterEventCountPerCase>(Assert.IsType<FilterBlock>(Assert.Single(installed.Blocks)).Filter);
        Assert.Equal((3, 3), (filter.MinCount, filter.MaxCount));
        Assert.Equal(audit.InvestigationId, db.AsSystem().Notebooks.Find(installed.NotebookId).InvestigationId);
        Assert.Empty(container.EnrichmentNotebooks);
        for (var i = 0; i < 100 && reported.Count == 0; i++)
        {
            await Task.Delay(20);
        }
        Assert.Equal([1], reported);
    }
}
