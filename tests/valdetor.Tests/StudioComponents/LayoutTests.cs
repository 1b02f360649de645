using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Theme;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Layout;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Components.ActivityInfo;
using valdetor.Studio.Shared.Components.EdgeInfo;
using Bunit.TestDoubles;

namespace valdetor.Tests.StudioComponents;

/// <summary>
/// The studio's layout (ValdetorLayout), over the services the web site's start registers, shows
/// the signed-in user's menu around the routed page.
/// </summary>
public sealed class LayoutTests : BunitContext
{
    public LayoutTests()
    {
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        JSInterop.Mode = JSRuntimeMode.Loose;
        // These read the server's settings from the secret vault, which a test has not set up.
        ComponentFactories.AddStub<ValdetorFooter>();
        ComponentFactories.AddStub<ThemeEditorFlyout>();
        ComponentFactories.AddStub<LoadingModal>();
    }

    private ValdetorApplicationState SignedIn()
    {
        var container = new SuperApplicationStateContainer(new ValdetorDbService(), new ActionLogScopedService());
        container.SetCurrentUser(new TblUser { DisplayName = "Ann Analyst" });
        container.SetCurrentUserRole(new TblRole { RoleId = 3, Name = "Analyst", NormalizedName = "ANALYST" });
        container.SetProject(new ValdetorProject("acme"));
        var state = (ValdetorApplicationState)Activator.CreateInstance(typeof(ValdetorApplicationState))!;
        state.ApplicationStateContainer = container;
        state.Navigator = Services.GetRequiredService<NavigationManager>();
        return state;
    }

    private IRenderedComponent<ValdetorLayout> RenderLayout() => Render<ValdetorLayout>(p => p.AddCascadingValue(SignedIn())
        .Add(x => x.Body, (RenderFragment)(b => b.AddMarkupContent(0, "<p id='page'>the page</p>"))));

    [Fact]
    public void The_layout_shows_the_signed_in_users_menu_around_the_page()
    {
        var cut = RenderLayout();

        Assert.Equal("the page", cut.Find("main #page").TextContent);
        foreach (var href in new[] { "investigations", "dashboards", "manage-datasets", "actions" })
        {
            Assert.NotNull(cut.Find($"nav a[href='{href}']"));
        }
        Assert.Contains("Ann Analyst", cut.Markup);
    }

    [Fact]
    public void On_a_mobile_device_the_page_shows_without_the_menu()
    {
        JSInterop.Setup<bool>("isMobileDevice").SetResult(true);

        var cut = RenderLayout();

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("nav")));
        Assert.Equal("the page", cut.Find("main #page").TextContent);
    }

    [Fact]
    public async Task Closing_the_edge_editor_leaves_the_open_activity_editor_showing()
    {
        ComponentFactories.AddStub<ActivityInfoEditor>(p => b => b.AddMarkupContent(0, $"<p id='activity'>{p.Get(x => x.ActivityName)}</p>"));
        ComponentFactories.AddStub<EdgeInfoEditor>();
        var cut = RenderLayout();
        var bus = Services.GetRequiredService<ISessionBus>();

        bus.Publish(new EditActivityInfoEvent { ActivityName = "Approve" });
        cut.WaitForAssertion(() => Assert.Equal("Approve", cut.Find("#activity").TextContent));
        bus.Publish(new EditEdgeInfoEvent { FirstActivityName = "Approve", LastActivityName = "Pay" });
        var edge = cut.WaitForComponent<Stub<EdgeInfoEditor>>();
        await cut.InvokeAsync(() => edge.Instance.Parameters.Get(x => x.OnClose).InvokeAsync(false));

        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponents<Stub<EdgeInfoEditor>>()));
        Assert.Equal("Approve", cut.Find("#activity").TextContent);
    }

    [Fact]
    public void Cancelling_the_edge_editor_on_a_new_edge_leaves_the_log_without_it()
    {
        var log = new valdetor.Engine.Model.Super.SuperLog();
        var cut = Render<EdgeInfoEditor>(p => p.AddCascadingValue(SignedIn()).Add(x => x.Log, log)
            .Add(x => x.FirstActivityName, "Approve").Add(x => x.LastActivityName, "Pay"));

        cut.Find("textarea").Change("late payment");
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Cancel").Click();

        Assert.Empty(log.EdgeInfoList.GetList());
    }
}
