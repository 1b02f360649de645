using System.Runtime.CompilerServices;
using System.Security.Claims;
using AntDesign;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.BpmnStudio.Pages;
using valdetor.BpmnStudio.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The BPMN studio's repository page (where /bpmn/approvals lands) over the site's services on a SQLite database:
/// a diagram submitted for review with the signed-in user as Responsible is approved there.
/// </summary>
public class BpmnApprovalTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public async Task A_diagram_submitted_for_review_is_approved_on_the_repository_page()
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        var userId = database.Users.AddUser(Guid.NewGuid(), 1, "Ann", "ann@example.test").UserId;
        var diagram = await database.BpmnDiagrams.CreateWithInitialRevisionAsync(new TblBpmnDiagram
        {
            TenantId = tenant.TenantId, ProjectId = project.ProjectId, Name = "Procure to pay", LifecycleState = "InReview"
        }, "<bpmn:definitions xmlns:bpmn=\"http://www.omg.org/spec/BPMN/20100524/MODEL\" id=\"d\"/>", userId);
        var approval = await database.BpmnApprovals.SubmitWithRolesAsync(diagram.BpmnDiagramId, 1, userId, userId,
            new List<Guid>(), new List<Guid>(), "please review", null);

        Services.AddLocalization();
        Services.AddAntDesign();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddScoped<BpmnSessionService>();
        AddAuthorization().SetAuthorized("ann").SetClaims(new Claim("ValdetorUserId", userId.ToString()));
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService())
        {
            CurrentTenant = tenant
        };

        var cut = Render<Repository>(p => p.AddCascadingValue(state));
        cut.WaitForAssertion(() => Assert.Contains("Pending", cut.Markup));
        await cut.InvokeAsync(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Approve")).Click());

        cut.WaitForAssertion(() => Assert.Contains("Approved", cut.Find(".ant-tag-success").TextContent));
        Assert.Empty(cut.FindAll("button").Where(b => b.TextContent.Contains("Approve")));
        Assert.Equal(BpmnApprovalRepository.StatusApproved, (await database.BpmnApprovals.GetByIdAsync(approval.BpmnApprovalId)).Status);
    }
}
