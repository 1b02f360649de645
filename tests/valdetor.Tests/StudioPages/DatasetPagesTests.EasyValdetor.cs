using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using jalleTia;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Pages.EasyValdetor;
using valdetor.Studio.Shared.Services;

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

    [Fact]
    public async Task The_embedded_easy_valdetor_wizard_reopens_at_the_step_its_configuration_saved()
    {
        var (state, projectId) = await StartOnProjectAsync();
        var dataset = state.DbService.Database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = projectId, DatasetName = "Orders", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = 3, Source = "Csv", ProcessName = "Orders"
        });
        var configuration = EasyValdetorService.CreateNewConfiguration(dataset.DatasetId);
        configuration.CurrentStep = 3;
        await Services.GetRequiredService<EasyValdetorService>().SaveConfigurationAsync(projectId, configuration);

        var cut = Render<EasyValdetorWizardEmbedded>(p => p.AddCascadingValue(state).Add(x => x.DatasetId, dataset.DatasetId));

        cut.WaitForAssertion(() => Assert.Single(cut.FindComponents<valdetor.Studio.Shared.Pages.EasyValdetor.Components.PerformanceStep>()), TimeSpan.FromSeconds(20));
    }
}
