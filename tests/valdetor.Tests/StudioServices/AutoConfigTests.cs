using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Stubs.OpenAiCompatible;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Services.AutoConfig;
using valdetor.Tests.Actions;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioServices;

/// <summary>
/// The dataset auto-configuration, registered as the start registers it, run on a small log with the tenant's model
/// (the local OpenAI-compatible stand-in) asked for each step's recommendation.
/// </summary>
[Collection("DatasetPipelineStatics")]
public sealed class AutoConfigTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();
    private readonly OpenAiCompatibleServer server = new();
    private readonly string? connectionString = ValdetorDatabase.StaticConnectionString;

    public void Dispose()
    {
        ValdetorDatabase.StaticConnectionString = connectionString;
        server.Dispose();
        db.Dispose();
    }

    private async Task<(AutoConfigOrchestrator, Guid, ValdetorApplicationState)> StartAsync()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var provider = database.LlmProviders.Add(new TblLlmProvider
        {
            LlmProviderId = Guid.NewGuid(), TenantId = tenant.TenantId, ProviderName = "Local", ProviderType = "OpenAI",
            ApiKey = "local-key", BaseUrl = server.BaseUrl, IsActive = true, IsDefault = true, DateCreated = DateTime.UtcNow
        });
        database.LlmModels.Add(new TblLlmModel
        {
            LlmModelId = Guid.NewGuid(), LlmProviderId = provider.LlmProviderId, ModelId = "gpt-4o", DisplayName = "GPT-4o",
            ProviderModelName = "gpt-4o", IsActive = true, IsDefault = true, SupportsSystemMessages = true, DateCreated = DateTime.UtcNow
        });
        var services = new ServiceCollection().AddLogging().AddSingleton(new ValdetorDbService(database)).AddAutoConfigServices();
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        return (services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<AutoConfigOrchestrator>(), tenant.TenantId, state);
    }

    [Fact]
    public async Task Each_step_runs_in_its_order_and_the_colour_step_colours_every_activity_of_the_log()
    {
        var (orchestrator, tenantId, state) = await StartAsync();
        var log = SmallLogs.ThreeCases();

        var summary = await orchestrator.ConfigureAsync(log, new ValdetorEnrichment("Enrichment"), tenantId, state);

        Assert.Equal(7, summary.StepResults.Count);
        Assert.Equal("Case Closure", summary.StepResults[0].StepName);
        var colours = summary.StepResults.Single(r => r.StepName == "Activity Colors");
        Assert.True(colours.Success && colours.IsEnabled, colours.ErrorMessage);
        // The model was asked about the log's activities; its answer (the stand-in's echo) holds no colours, so each
        // activity gets one of the step's own palette.
        Assert.Contains(server.Requests, r => r["messages"]!.AsArray().Any(m => ((string?)m!["content"] ?? "").Contains("Approve")));
        foreach (var activity in new[] { "Approve", "Create", "Pay", "Reject" })
        {
            Assert.False(string.IsNullOrEmpty(log.ActivityInfoList.FindInfo(activity)?.Color), activity);
        }
    }

    [Fact]
    public async Task A_log_without_activities_is_skipped_by_the_colour_step_with_its_reason()
    {
        var (orchestrator, tenantId, state) = await StartAsync();

        var summary = await orchestrator.ConfigureAsync(new valdetor.Engine.Model.Super.SuperLog(), new ValdetorEnrichment("Enrichment"), tenantId, state);

        var colours = summary.StepResults.Single(r => r.StepName == "Activity Colors");
        Assert.True(colours.Success);
        Assert.False(colours.IsEnabled);
        Assert.Equal("No activities found in the event log.", colours.Reasoning);
    }
}
