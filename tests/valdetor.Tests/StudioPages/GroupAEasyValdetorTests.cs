using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using jalleTia;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Pages.EasyValdetor;

namespace valdetor.Tests.StudioPages;

public partial class DatasetPagesTests
{
    [Fact]
    public async Task Easy_valdetors_advanced_mode_opens_the_log_enricher_on_the_datasets_enrichment_notebook()
    {
        var (state, projectId) = await StartOnProjectAsync();
        var database = state.DbService.Database;
        var source = database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = projectId, DatasetName = "Orders", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = 3, Source = "Csv", ProcessName = "Orders"
        });
        var pipelineIO = new DatasetPipelineIO(database);
        var pipeline = pipelineIO.CreatePipelineStructure(source.DatasetId, null);
        pipelineIO.CreateTargetDatasetFromSourceIfMissing(pipeline.TargetDatasetId, source.DatasetId);
        var notebook = pipeline.Pipeline!.Enrichment!.NotebookList.First();

        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo($"easy-valdetor?datasetId={pipeline.TargetDatasetId}");
        var cut = Render<EasyValdetorWizard>(p => p.AddCascadingValue(state));
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Switch to advanced mode")).Click(), TimeSpan.FromSeconds(20));

        Assert.EndsWith($"/enrichment/{notebook.EnrichmentNotebookId}", navigation.Uri);
    }

    [Fact]
    public async Task Easy_valdetors_dataset_step_opens_the_data_designer_for_a_new_dataset()
    {
        var (state, _) = await StartOnProjectAsync();

        var cut = Render<valdetor.Studio.Shared.Pages.EasyValdetor.Components.DatasetStep>(p => p.AddCascadingValue(state));
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Open data designer")).Click(), TimeSpan.FromSeconds(20));

        Assert.EndsWith("/mdd", Services.GetRequiredService<NavigationManager>().Uri);
    }
}
