using System.Runtime.CompilerServices;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.Desktop;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The Desktop first-start page over the seeded Desktop user in the SQLite database the start makes.</summary>
[Collection("DatasetPipelineStatics")]
public class DesktopPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    /// <summary>The desktop pages' services, and an application state whose user is the seeded desktop user.</summary>
    private ValdetorApplicationState SeededDesktopUser(ValdetorDatabase database)
    {
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<MessageService>();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddScoped<DesktopUserService>();
        Services.AddScoped<ActionLogScopedService>();
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), Services.GetRequiredService<ActionLogScopedService>());
        state.ApplicationStateContainer.SetCurrentUser(database.Users.GetUserById(DesktopSeedIdentity.UserId));
        return state;
    }

    [Fact]
    public void The_seeded_desktop_user_stays_on_setup_a_malformed_email_shows_its_message_and_a_good_one_saves_and_goes_home()
    {
        var database = db.AsSystem();
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = SeededDesktopUser(database);
        var navigator = Services.GetRequiredService<NavigationManager>();

        var cut = Render<DesktopEmailSetup>(p => p.AddCascadingValue(state));
        Assert.Equal("http://localhost/", navigator.Uri);

        cut.Find("input").Input("a.b@c");
        cut.FindAll("button").Last().Click();
        Assert.Contains("Invalid email domain", cut.Markup);

        cut.Find("input").Input("ada@example.org");
        cut.FindAll("button").Last().Click();
        Assert.Equal("ada@example.org", database.Users.GetUserById(DesktopSeedIdentity.UserId).Emails);
        Assert.Equal("http://localhost/", navigator.Uri);
        Assert.Contains(((BunitNavigationManager)navigator).History, h => h.Uri == "/" && h.Options.ForceLoad);
    }

    [Fact]
    public void On_the_desktop_profile_fixing_a_rejected_address_by_typing_enables_save_again()
    {
        var database = db.AsSystem();
        var state = SeededDesktopUser(database);
        var cut = Render<DesktopProfile>(p => p.AddCascadingValue(state));

        cut.Find("input").Input("ada @example.org");
        cut.FindAll("button").Last().Click();
        Assert.Contains("Email cannot contain spaces", cut.Markup);

        cut.Find("input").Input("ada@example.org");
        Assert.False(cut.FindAll("button").Last().HasAttribute("disabled"));
    }
}
