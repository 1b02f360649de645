using System.Text.Json;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Helpers;
using valdetor.Engine.Actions.Models;
using valdetor.Studio.ActionSteps.Insights;
using valdetor.Tests.Database;

namespace valdetor.Tests.Actions;

/// <summary>
/// The insights report step (005) as the runner builds it from its stored name and settings, run on
/// a project whose enriched dataset is in the database. No notebook template is stored, so every
/// section that runs ends as a missing template; what is checked is which sections the run takes.
/// </summary>
public sealed class InsightsReportStepTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();

    public void Dispose() => db.Dispose();

    private async Task<(ActionStepExecuteResult Result, List<InsightsSectionResult> Sections)> RunAsync(string? resourceColumn, string? otherDataset = null)
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        if (otherDataset != null)
            database.Datasets.Add(new TblDataset
            {
                DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = otherDataset, DateCreated = DateTime.UtcNow.AddMinutes(1),
                CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", Source = "Pipeline"
            });
        var dataset = database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = "Orders - Enriched", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", ResourceColumnName = resourceColumn, Source = "Pipeline"
        });
        var actionId = database.Actions.Add(new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "Insights", DateCreated = DateTime.UtcNow });
        var step = ActionStepFactory.Generate("ActionStepInsightsReport", JsonSerializer.Serialize(new { DatasetId = dataset.DatasetId }));
        var parameters = JsonSerializer.Serialize(new ExecutionParameters { DbConnectionString = db.ConnectionString, TenantInfo = new TenantInfo { Id = tenant.TenantId, Name = tenant.Name } });

        var result = await step.Execute(new ValdetorActionData { ActionId = actionId, ExecutionId = Guid.NewGuid() }, parameters);

        var investigation = db.AsSystem().Investigations.FindByName(project.ProjectId, "Orders - Enriched - AI Insights");
        return (result, Newtonsoft.Json.JsonConvert.DeserializeObject<List<InsightsSectionResult>>(investigation.InsightsSectionJson)!);
    }

    [Fact]
    public async Task ALogWithoutResource_SkipsTheResourceSection_AndSaysSo()
    {
        var (result, sections) = await RunAsync(null);

        Assert.False(result.HasError, result.ErrorMessage);
        Assert.Equal(Enum.GetValues<InsightsSectionType>(), sections.Select(s => s.SectionType).Order());
        var skipped = Assert.Single(sections, s => s.Status == InsightsSectionStatus.Skipped);
        Assert.Equal((InsightsSectionType.ResourcePerformance, "Resource column not configured"), (skipped.SectionType, skipped.ErrorMessage));
        Assert.Contains("Resource column not configured - skipping 1 section(s):\n  - Resource Performance\n", result.Notes);
        Assert.Contains("Total sections: 12\n", result.Notes);
        Assert.Contains("Skipped (no Resource): 1\n", result.Notes);
        // The one section with a template name asks for it; the others have none to name.
        Assert.Contains("[MISSING] Process Overview - Templates: Process Overview\n", result.Notes);
        Assert.Contains("create global templates with these names:\n  - Process Overview\n", result.Notes);
    }

    [Fact]
    public async Task ALogWithResource_RunsEverySection()
    {
        var (result, sections) = await RunAsync("Resource");

        Assert.DoesNotContain(sections, s => s.Status == InsightsSectionStatus.Skipped);
        Assert.Equal(InsightsSectionStatus.MissingTemplate, sections.Single(s => s.SectionType == InsightsSectionType.ResourcePerformance).Status);
        Assert.Contains("Skipped (no Resource): 0\n", result.Notes);
    }

    [Fact]
    public async Task TheReportIsOnTheRequestedDataset_NotAnotherEnrichedOne()
    {
        var (result, _) = await RunAsync("Resource", otherDataset: "Returns - Enriched");

        Assert.Contains("Created investigation: Orders - Enriched - AI Insights (", result.Notes);
    }
}
