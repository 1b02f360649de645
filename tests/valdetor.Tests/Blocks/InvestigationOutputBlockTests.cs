using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.SolutionIO;
using valdetor.Tests.Actions;
using valdetor.Tests.Database;
using valdetor.Tests.EventLogIO;

namespace valdetor.Tests.Blocks;

/// <summary>
/// The "Output" block that InvestigationIO writes into a base knowledge investigation's main
/// notebook, read back by BlockIO when the investigation loads and written again when it saves.
/// </summary>
// The dataset helper sets the static connection string.
[Collection("DatasetPipelineStatics")]
public class InvestigationOutputBlockTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("w46out").FullName;
    private readonly SqliteTestDatabase db = new();

    public void Dispose()
    {
        db.Dispose();
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task ABaseKnowledgeInvestigationLoadsItsOutputBlockAndSavesItAgain()
    {
        var (_, dataset) = await DatasetPipelineTests.StoreCsvDatasetAsync(db, dir, storeLog: false);
        var investigations = new InvestigationIO(dataset.ProjectId, db.AsSystem());
        var id = investigations.CreateBaseKnowledgeInvestigation(dataset.ProjectId, dataset.DatasetId, dataset.DatasetName, DesktopSeedIdentity.UserId);

        var loaded = investigations.LoadInvestigation(dataset.ProjectId, id, SmallLogs.ThreeCases());
        Assert.Empty(loaded.LoadErrors);
        investigations.SaveInvestigation(dataset.ProjectId, loaded);

        var reloaded = new InvestigationIO(dataset.ProjectId, db.AsSystem()).LoadInvestigation(dataset.ProjectId, id, SmallLogs.ThreeCases());
        Assert.Empty(reloaded.LoadErrors);
        var output = Assert.IsType<FilterBlock>(Assert.Single(reloaded.MainNotebook.Blocks));
        Assert.Equal("Output", output.Title);
        Assert.IsType<PassThroughFilter>(output.Filter);
        // The filters' view list has a view for it, so the investigation's filters show it without an error.
        var views = new valdetor.BlockViews.ValdetorViewFactory(new valdetor.BlockViews.IValdetorViewMapperList[] { new valdetor.FilterViews.ValdetorViewMapperList() });
        Assert.Equal(typeof(valdetor.FilterViews.FilterGenericDisplay), views.GetMapper(output.GetOperatorTypeName()).ViewType);
    }
}
