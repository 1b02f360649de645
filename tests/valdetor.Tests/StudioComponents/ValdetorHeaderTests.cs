using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components;
using valdetor.Actions;

namespace valdetor.Tests.StudioComponents;

/// <summary>
/// The studio layout's top bar renders the menu of the signed-in user: the main pages once a
/// project is loaded, the user's name, and the dialog items that reach the layout over the bus.
/// </summary>
public sealed class ValdetorHeaderTests : BunitContext
{
    private readonly ComponentBus.ComponentBus bus = new();

    public ValdetorHeaderTests()
    {
        Services.AddLocalization();
        Services.AddSingleton<ISessionBus>(bus);
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private static ValdetorApplicationState SignedIn(string roleName, bool withProject)
    {
        var container = new SuperApplicationStateContainer(new ValdetorDbService(), new ActionLogScopedService());
        container.SetCurrentUser(new TblUser { DisplayName = "Ann Analyst" });
        container.SetCurrentUserRole(new TblRole { RoleId = 3, Name = roleName, NormalizedName = roleName.ToUpperInvariant() });
        if (withProject)
        {
            container.SetProject(new ValdetorProject("acme"));
        }
        // The state is a component the site renders; here it only carries the session's container.
        var state = (ValdetorApplicationState)Activator.CreateInstance(typeof(ValdetorApplicationState))!;
        state.ApplicationStateContainer = container;
        return state;
    }

    [Fact]
    public void A_signed_in_user_with_a_project_gets_the_main_pages_and_a_menu_whose_items_reach_the_layout()
    {
        var toggled = 0;
        bus.Subscribe<ToggleBlockErrorDialogEvent>(_ => toggled++);

        var cut = Render<ValdetorHeader>(p => p.AddCascadingValue(SignedIn("Analyst", true)));

        foreach (var href in new[] { "investigations", "dashboards", "manage-datasets", "actions", "applications" })
        {
            Assert.NotNull(cut.Find($"nav a[href='{href}']"));
        }
        Assert.Contains("Ann Analyst", cut.Markup);
        // Only a user whose own role is administrator may impersonate.
        cut.Find("[role=button]").Click();
        Assert.DoesNotContain("Impersonate role", cut.Markup);

        cut.FindAll("div").Last(d => d.TextContent == "Block errors").Click();
        Assert.Equal(1, toggled);
    }

    [Fact]
    public void Without_a_project_or_on_the_unauthorized_page_the_pages_are_left_out()
    {
        var admin = SignedIn("Administrator", false);
        var cut = Render<ValdetorHeader>(p => p.AddCascadingValue(admin));
        Assert.Empty(cut.FindAll("nav"));
        cut.Find("[role=button]").Click();
        Assert.Contains("Impersonate role", cut.Markup);

        admin.ApplicationStateContainer.SetProject(new ValdetorProject("acme"));
        var unauthorized = Render<ValdetorHeader>(p => p.AddCascadingValue(admin).Add(x => x.UnAuthorized, true));
        Assert.Empty(unauthorized.FindAll("nav"));
        unauthorized.Find("[role=button]").Click();
        Assert.DoesNotContain("Block errors", unauthorized.Markup);
    }
}
