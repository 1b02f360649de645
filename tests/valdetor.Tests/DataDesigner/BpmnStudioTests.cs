using System.Security.Claims;
using System.Text.Json;
using AntDesign;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using valdetor.BpmnStudio.Components.Editor;
using valdetor.BpmnStudio.Components.Shared;
using valdetor.BpmnStudio.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Tests.Database;

namespace valdetor.Tests.DataDesigner;

/// <summary>
/// The BPMN studio's tab strip and approval table over BpmnTabService and BpmnSessionService,
/// registered scoped as the web site's start registers them, on a SQLite database; and the
/// editor's properties panel over its host.
/// </summary>
public class BpmnStudioTests : BunitContext
{
    private const string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><bpmn:definitions xmlns:bpmn=\"http://www.omg.org/spec/BPMN/20100524/MODEL\" id=\"d\"><bpmn:process id=\"p\"><bpmn:startEvent id=\"s\"/></bpmn:process></bpmn:definitions>";

    private readonly SqliteTestDatabase db = new();
    private readonly Guid userId;
    private readonly TblTenant tenant;
    private readonly TblProject project;

    public BpmnStudioTests()
    {
        var database = db.AsSystem();
        tenant = database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false).GetAwaiter().GetResult();
        project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        userId = database.Users.AddUser(Guid.NewGuid(), 1, "Ann", "ann@example.test").UserId;

        Services.AddLocalization();
        Services.AddAntDesign();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddScoped<BpmnSessionService>();
        Services.AddScoped<BpmnTabService>();
        AddAuthorization().SetAuthorized("ann").SetClaims(new Claim("ValdetorUserId", userId.ToString()));
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    private ValdetorDatabase Database => Services.GetRequiredService<ValdetorDbService>().Database;

    private BpmnTabService Tabs => Services.GetRequiredService<BpmnTabService>();

    private Task<TblBpmnDiagram> CreateDiagramAsync(string name) => Database.BpmnDiagrams.CreateWithInitialRevisionAsync(
        new TblBpmnDiagram { TenantId = tenant.TenantId, ProjectId = project.ProjectId, Name = name, LifecycleState = "Draft" }, Xml, userId);

    [Fact]
    public async Task Diagram_opened_in_a_tab_edited_saved_to_the_repository_and_listed()
    {
        var diagram = await CreateDiagramAsync("Order to cash");
        var tab = Tabs.OpenOrFocus(diagram.BpmnDiagramId, diagram.Name, diagram.CurrentRevisionNumber, diagram.LifecycleState)!;
        var strip = Render<BpmnTabStrip>();
        Assert.Contains("Order to cash", strip.Markup);

        Tabs.MarkDirty(tab.TabId, true);
        strip.WaitForAssertion(() => Assert.Contains("title=\"Unsaved changes\"", strip.Markup));

        // What the editor's Save does: a new revision by the signed-in user, then the tab's details.
        var session = Services.GetRequiredService<BpmnSessionService>();
        Assert.Equal(userId, await session.GetCurrentUserIdAsync());
        var edited = Xml.Replace("<bpmn:startEvent id=\"s\"/>", "<bpmn:startEvent id=\"s\"/><bpmn:endEvent id=\"e\"/>");
        var revision = await Database.BpmnDiagramRevisions.AppendNewRevisionAsync(tab.DiagramId, tenant.TenantId, edited, null, await session.GetCurrentUserIdAsync());
        Tabs.UpdateTabMetadata(tab.TabId, revisionNumber: revision);
        Tabs.MarkDirty(tab.TabId, false);

        strip.WaitForAssertion(() => Assert.DoesNotContain("Unsaved changes\"", strip.Markup));
        var listed = Assert.Single(await Database.BpmnDiagrams.ListByTenantAsync(tenant.TenantId));
        Assert.Equal(("Order to cash", 2), (listed.Name, listed.CurrentRevisionNumber));
        Assert.Equal(2, tab.RevisionNumber);
        Assert.Equal(edited, await Database.BpmnDiagramRevisions.GetHeadXmlAsync(diagram.BpmnDiagramId));
    }

    [Fact]
    public void Tabs_are_reused_per_diagram_capped_at_twelve_and_closing_moves_to_the_neighbour()
    {
        var tabs = Enumerable.Range(0, BpmnTabService.MaxTabs)
            .Select(i => Tabs.OpenOrFocus(Guid.NewGuid(), $"D{i}", 1, "Draft")!).ToList();
        Assert.Null(Tabs.OpenOrFocus(Guid.NewGuid(), "one too many", 1, "Draft"));
        Assert.Same(tabs[3], Tabs.OpenOrFocus(tabs[3].DiagramId, "D3", 1, "Draft"));
        Assert.Equal(tabs[3].TabId, Tabs.ActiveTabId);

        Assert.Equal(tabs[4].TabId, Tabs.CloseTab(tabs[3].TabId));
        Assert.Equal(tabs[4].TabId, Tabs.CloseTab(tabs[0].TabId));
        Tabs.SetActive(tabs[11].TabId);
        Assert.Equal(tabs[10].TabId, Tabs.CloseTab(tabs[11].TabId));
    }

    [Fact]
    public async Task Diagram_submitted_for_review_shows_in_approvals_and_is_approved()
    {
        var diagram = await CreateDiagramAsync("Procure to pay");
        var responsible = Database.Users.AddUser(Guid.NewGuid(), 1, "Rob", "rob@example.test").UserId;
        await Database.BpmnApprovals.SubmitWithRolesAsync(diagram.BpmnDiagramId, 1, userId, responsible,
            new List<Guid>(), new List<Guid>(), "please review", null);

        var rows = await Database.BpmnApprovals.ListAwaitingMyActionAsync(tenant.TenantId, responsible);
        (BpmnInboxRow row, string verdict)? clicked = null;
        var table = Render<BpmnApprovalTable>(p => p.Add(x => x.Rows, rows).Add(x => x.CanDecide, true)
            .Add(x => x.OnDecideClick, ((BpmnInboxRow row, string verdict) click) => clicked = click));
        Assert.Contains("Procure to pay", table.Markup);

        table.FindAll("button").Single(b => b.TextContent.Contains("Approve")).Click();
        table.WaitForAssertion(() => Assert.NotNull(clicked));
        Assert.Equal("Approved", clicked!.Value.verdict);
        Assert.Equal(RecordDecisionResult.Ok, await Database.BpmnApprovals.RecordDecisionAsync(clicked.Value.row.BpmnApprovalId,
            responsible, BpmnApprovalRepository.RoleResponsible, clicked.Value.verdict, "fine"));

        Assert.Equal(BpmnApprovalRepository.StatusApproved, (await Database.BpmnApprovals.GetByIdAsync(clicked.Value.row.BpmnApprovalId)).Status);
        Assert.Empty(await Database.BpmnApprovals.ListAwaitingMyActionAsync(tenant.TenantId, responsible));
    }

    /// <summary>
    /// The editor bundle as the host sees it: create succeeds at once, and each element lookup
    /// waits until the test answers it with the element's JSON.
    /// </summary>
    private sealed class HeldBpmnBundle : IJSRuntime
    {
        private readonly Dictionary<string, TaskCompletionSource<string>> lookups = new();

        public TaskCompletionSource<string> Lookup(string elementId)
        {
            if (!lookups.TryGetValue(elementId, out var lookup))
            {
                lookups[elementId] = lookup = new TaskCompletionSource<string>();
            }
            return lookup;
        }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public async ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            var json = identifier switch
            {
                "valdetorBpmnHost.create" => "{\"ok\":true}",
                "valdetorBpmnHost.getElement" => await Lookup((string)args![1]!).Task,
                _ => null
            };
            return json is null ? default! : JsonSerializer.Deserialize<TValue>(json, JsonSerializerOptions.Web)!;
        }
    }

    private static string Element(string id, string name) =>
        $"{{\"ok\":true,\"value\":{{\"id\":\"{id}\",\"type\":\"bpmn:task\",\"name\":\"{name}\",\"supported\":true}}}}";

    [Fact]
    public async Task Properties_panel_keeps_the_element_selected_last_when_an_earlier_lookup_answers_late()
    {
        var bundle = new HeldBpmnBundle();
        Services.AddSingleton<IJSRuntime>(bundle);
        var host = Render<BpmnEditorHost>();
        var panel = Render<BpmnPropertiesPanel>(p => p.Add(x => x.Host, host.Instance).Add(x => x.SelectedIds, new[] { "Task_A" }));

        panel.Render(p => p.Add(x => x.SelectedIds, new[] { "Task_B" }));
        await panel.InvokeAsync(() => bundle.Lookup("Task_B").SetResult(Element("Task_B", "Ship order")));
        panel.WaitForAssertion(() => Assert.Equal("Task_B", panel.Find(".bpmn-properties-id").TextContent));
        await panel.InvokeAsync(() => bundle.Lookup("Task_A").SetResult(Element("Task_A", "Check order")));

        Assert.Equal("Task_B", panel.Find(".bpmn-properties-id").TextContent);
        Assert.Equal("Ship order", panel.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void Approval_due_in_the_future_shows_its_due_time()
    {
        var due = DateTime.UtcNow.AddDays(3);
        var row = new BpmnInboxRow { DiagramName = "Procure to pay", Status = "Pending", SubmittedAt = DateTime.UtcNow.AddDays(-10), DueAt = due };

        var table = Render<BpmnApprovalTable>(p => p.Add(x => x.Rows, new List<BpmnInboxRow> { row }));

        Assert.Contains(due.ToLocalTime().ToString("yyyy-MM-dd HH:mm"), table.Markup);
    }
}
