using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Stubs.OpenAiCompatible;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components.Copilot;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioComponents;

/// <summary>
/// The studio's chat copilot panel, over the copilot services the start registers: a prompt goes through
/// UnifiedCopilotPanel to the tenant's model (the local OpenAI-compatible stand-in) and the answer shows.
/// </summary>
public class CopilotPanelTests : BunitContext
{
    private static readonly Guid ChatAssistantId = Guid.Parse("D7D56798-4387-4DC2-8D88-367CD1C6F4C9");
    private readonly SqliteTestDatabase db = new();
    private readonly OpenAiCompatibleServer server = new();

    public CopilotPanelTests()
    {
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton(new ValdetorDbService(db.AsSystem()));
        Services.AddScoped<ICopilotModelService, CopilotModelService>();
        Services.AddScoped<ICopilotServiceFactory, CopilotServiceFactory>();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private async Task<ValdetorApplicationState> SignedInAsync(bool withModel)
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        if (withModel)
        {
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
        }
        var container = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        container.SetCurrentUser(new TblUser { DisplayName = "Ann Analyst" });
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = container;
        return state;
    }

    [Fact]
    public async Task A_prompt_reaches_the_tenants_model_with_the_assistants_instructions_and_the_answer_shows()
    {
        var state = await SignedInAsync(withModel: true);
        await db.AsSystem().CopilotAssistants.CreateAsync(ChatAssistantId, null, "Chat", "general assistant", "gpt-4o", 0.2,
            "You answer questions about process mining.", true, "test");

        var cut = Render<ChatCopilotPanel>(p => p.AddCascadingValue(state));
        cut.WaitForAssertion(() => Assert.False(cut.Find("textarea").HasAttribute("disabled")));
        cut.Find("textarea").Input("which cases took longest");
        cut.Find("textarea").KeyDown(new KeyboardEventArgs { Key = "Enter" });

        // The stand-in answers with the user's text.
        cut.WaitForAssertion(() => Assert.Contains("which cases took longest", cut.Find("[id^='copilotresponse-']").TextContent));
        var messages = Assert.Single(server.Requests)["messages"]!.AsArray();
        Assert.Equal("system", (string?)messages[0]!["role"]);
        Assert.Equal("You answer questions about process mining.", (string?)messages[0]!["content"]);
        Assert.Equal("which cases took longest", (string?)messages[^1]!["content"]);
    }

    [Fact]
    public async Task A_tenant_without_a_model_or_licence_gets_the_reason_and_a_closed_input()
    {
        var state = await SignedInAsync(withModel: false);

        var cut = Render<ChatCopilotPanel>(p => p.AddCascadingValue(state));

        cut.WaitForAssertion(() => Assert.Contains("license is required", cut.Find("[role=alert]").TextContent));
        Assert.True(cut.Find("textarea").HasAttribute("disabled"));
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task An_agent_log_entry_added_off_the_renderers_thread_waits_for_the_renderers_turn()
    {
        var entries = new List<valdetor.SemanticKernel.ProcessMining.Agents.AgentLogEntry>();
        var cut = Render<AgentLogPanel>(p => p.Add(x => x.LogEntries, entries).Add(x => x.Collapsed, false));

        // While the renderer is busy (as when it reads the list), the entry must not go in yet.
        await cut.InvokeAsync(() =>
        {
            var agent = new Thread(() => cut.Instance.AddEntry(new() { Category = "Agent", Message = "found 3 cases" }));
            agent.Start();
            agent.Join();
            Assert.Empty(entries);
        });

        cut.WaitForAssertion(() => Assert.Contains("found 3 cases", cut.Markup));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        server.Dispose();
        db.Dispose();
    }
}
