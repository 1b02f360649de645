using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Stubs.AiInvestigationAgent;
using Stubs.OpenAiCompatible;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Dto.AiInvestigation;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.AiInvestigation;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioServices;

/// <summary>
/// The AI investigation service as the web site's start registers it (HostMode "http": the orchestrator host), on
/// SQLite, with the orchestrator and agent stand-ins on 127.0.0.1 and the agent's turns answered by the local
/// OpenAI-compatible stand-in.
/// </summary>
public sealed class AiInvestigationTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();
    private readonly OpenAiCompatibleServer llm = new();
    private readonly AgentOrchestratorServer orchestrator;

    public AiInvestigationTests() => orchestrator = new AgentOrchestratorServer(llm.BaseUrl);

    public void Dispose()
    {
        orchestrator.Dispose();
        llm.Dispose();
        db.Dispose();
    }

    private async Task<(IAiInvestigationService, Guid, Guid)> StartAsync(int ports = 1)
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Orders", "");
        var agentPort = AgentOrchestratorServer.FreePort();
        // A range of more ports starts at a free port whose next ports are free too.
        while (ports > 1 && !Enumerable.Range(agentPort + 1, ports - 1).All(IsFree)) agentPort = AgentOrchestratorServer.FreePort();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["AiInvestigation:OrchestratorUrl"] = orchestrator.BaseUrl, ["AiInvestigation:AgentHostname"] = "127.0.0.1",
            ["AiInvestigation:OpenAiKey"] = "local-key", ["AiInvestigation:PortRangeStart"] = agentPort.ToString(), ["AiInvestigation:PortRangeEnd"] = (agentPort + ports - 1).ToString()
        }).Build();
        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration)
            .AddDbContext<ValdetorContext>(o => o.UseSqlite(db.ConnectionString))
            .AddSingleton(new ValdetorDbService(database)).AddScoped<DatasetService>();
        // As Program registers them (AiInvestigation:HostMode unset: "http").
        services.AddHttpClient();
        services.AddScoped<AiInvestigationRepository>();
        services.AddScoped<AiInvestigationInputRepository>();
        services.AddScoped<AiReportRepository>();
        services.AddScoped<IAiInvestigationContainerHost, HttpOrchestratorHost>();
        services.AddScoped<AgentApiClient>();
        services.AddScoped<DatasetCsvLoader>();
        services.AddScoped<SandboxUploader>();
        services.AddScoped<IAiInvestigationService, AiInvestigationService>();
        var service = services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IAiInvestigationService>();
        return (service, tenant.TenantId, project.ProjectId);
    }

    private static bool IsFree(int port)
    {
        try { var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port); listener.Start(); listener.Stop(); return true; }
        catch (System.Net.Sockets.SocketException) { return false; }
    }

    [Fact]
    public async Task A_started_investigation_answers_a_message_with_the_models_reply_in_its_history()
    {
        var (service, tenantId, projectId) = await StartAsync();
        var created = await service.CreateAsync(tenantId, projectId, Guid.NewGuid(),
            new CreateAiInvestigationRequest { Name = "Late orders", Inputs = new() });

        var status = await service.StartAsync(tenantId, projectId, created!.AiInvestigationId);
        var sent = await service.SendMessageAsync(tenantId, projectId, created.AiInvestigationId,
            new ChatMessageRequest { Content = "Which cases were rejected?" });
        var history = await service.GetHistoryAsync(tenantId, projectId, created.AiInvestigationId);

        Assert.Equal("active", status!.State);
        Assert.Equal("running", (await service.GetAsync(tenantId, projectId, created.AiInvestigationId))!.LastRunStatus);
        Assert.True(sent);
        Assert.Equal(new[] { "user", "agent" }, history!.Messages.Select(m => m.Role));
        // The stand-in model echoes the question; the agent sent it with the event log the start uploaded.
        Assert.Equal("Which cases were rejected?", history.Messages[1].Content);
        var request = Assert.Single(llm.Requests);
        Assert.Contains("case_id,activity,timestamp", (string?)request["messages"]![0]!["content"]);
        Assert.Null(history.PendingAsk);
    }

    [Fact]
    public async Task A_message_to_an_investigation_never_started_is_refused_and_reaches_no_model()
    {
        var (service, tenantId, projectId) = await StartAsync();
        var created = await service.CreateAsync(tenantId, projectId, Guid.NewGuid(),
            new CreateAiInvestigationRequest { Name = "Late orders", Inputs = new() });

        var sent = await service.SendMessageAsync(tenantId, projectId, created!.AiInvestigationId,
            new ChatMessageRequest { Content = "Which cases were rejected?" });

        Assert.False(sent);
        Assert.Equal("inactive", (await service.GetStatusAsync(tenantId, projectId, created.AiInvestigationId))!.State);
        Assert.Empty((await service.GetHistoryAsync(tenantId, projectId, created.AiInvestigationId))!.Messages);
        Assert.Empty(llm.Requests);
    }

    [Fact]
    public async Task Two_running_investigations_whose_ids_fold_onto_one_port_each_answer_their_own_messages()
    {
        var (service, tenantId, projectId) = await StartAsync(ports: 2);
        var ids = new List<Guid>();
        for (var i = 0; i < 3; i++)
            ids.Add((await service.CreateAsync(tenantId, projectId, Guid.NewGuid(), new CreateAiInvestigationRequest { Name = "Late orders", Inputs = new() }))!.AiInvestigationId);
        // Of three ids, two fold onto the same of the two ports.
        var pair = ids.GroupBy(id => Math.Abs(id.GetHashCode()) % 2).First(g => g.Count() > 1).Take(2).ToArray();

        foreach (var id in pair)
        {
            await service.StartAsync(tenantId, projectId, id);
            await service.SendMessageAsync(tenantId, projectId, id, new ChatMessageRequest { Content = $"About {id}" });
        }

        foreach (var id in pair)
            Assert.Equal(new[] { $"About {id}" }, (await service.GetHistoryAsync(tenantId, projectId, id))!.Messages.Where(m => m.Role == "user").Select(m => m.Content));
    }
}
