using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.Blazor.Configuration;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages;
using valdetor.Studio.Types;

namespace valdetor.Tests.StudioPages;

/// <summary>The software upgrade page (download of the installer) and the updater page that starts it.</summary>
[Collection("DatasetPipelineStatics")]
public class SoftwareUpgradePageTests : BunitContext
{
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-upgrade-").FullName;
    private readonly List<string> errors = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        CyraNexStaticInfo.IsOfflineMode = false;
        CyraNexStaticInfo.UpdateInstallerPath = null;
        Directory.Delete(dir, true);
    }

    /// <summary>The services the pages inject (the server's session list as a singleton), and the signed-in admin.</summary>
    private ValdetorApplicationState Start()
    {
        Services.AddLogging(b => b.AddProvider(new ErrorLog(errors)));
        Services.AddLocalization();
        Services.AddScoped<ActionLogScopedService>();
        Services.AddScoped<MessageService>();
        Services.AddSingleton(new ServerConnectionService());
        JSInterop.Mode = JSRuntimeMode.Loose;
        var container = new SuperApplicationStateContainer(null!, Services.GetRequiredService<ActionLogScopedService>());
        container.SetCurrentUser(new TblUser { UserId = Guid.NewGuid(), DisplayName = "Ann Admin", Emails = "ann@example.test" });
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = container;
        return state;
    }

    [Fact]
    public void Offline_the_page_offers_no_upgrade_and_the_installer_download_is_refused()
    {
        var state = Start();
        var sessions = Services.GetRequiredService<ServerConnectionService>();
        foreach (var (email, tenant) in new[] { ("ann@example.test", "Acme"), ("bob@example.test", "Acme"), ("bob@example.test", "Beta") })
        {
            var session = new ServerSession();
            session.SetUserInformation(Guid.NewGuid(), email, email, "Admin", DateTime.UtcNow);
            session.SetTenantInformation(Guid.NewGuid(), tenant, tenant);
            sessions.AddSession(session);
        }
        var navigation = Services.GetRequiredService<NavigationManager>();
        CyraNexStaticInfo.IsOfflineMode = true;

        navigation.NavigateTo("update/application?CurrentVersion=24.1.0&NewVersion=24.2.0");
        var opened = navigation.Uri;
        var cut = Render<SoftwareUpgrade>(p => p.AddCascadingValue(state));
        Assert.Contains("Updates are disabled in offline mode.", cut.Markup);
        Assert.Contains("24.1.0", cut.Markup);
        Assert.Contains("1 User(s) Online", cut.Markup);
        Assert.DoesNotContain("Start upgrade", cut.Markup);

        // Offline mode is switched off, the admin starts the upgrade, and it is switched on before the confirmation.
        CyraNexStaticInfo.IsOfflineMode = false;
        cut.Render();
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Start upgrade").Click();
        CyraNexStaticInfo.IsOfflineMode = true;
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();

        cut.WaitForAssertion(() => Assert.Contains(errors, e => e.Contains("Error updating Valdetor Studio")
            && e.Contains("Offline mode blocks file download from reaching https://installer-downloads.example/")));
        Assert.Null(CyraNexStaticInfo.UpdateInstallerPath);
        Assert.Equal(opened, navigation.Uri);
    }

    [Fact]
    public void The_updater_starts_the_downloaded_installer_in_update_mode_for_the_chosen_version_or_shows_an_error_without_it()
    {
        var state = Start();
        var installer = Path.Combine(dir, "dorroNix.exe");
        File.WriteAllText(installer, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
        File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        CyraNexStaticInfo.UpdateInstallerPath = installer;

        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("updater?NewVersion=24.2.0&CurrentVersion=24.1.0&TargetVersion=cyraNex_24_1_5");
        var cut = Render<SoftwareStaticUpdatePage>(p => p.AddCascadingValue(state));
        Assert.Contains("New version: cyraNex_24_1_5", cut.Markup);
        Assert.True(state.HideDisconnect);
        var args = Path.Combine(dir, "args.txt");
        // The installer runs on its own, so the file is polled: the page renders nothing more that a render wait could follow.
        SpinWait.SpinUntil(() => File.Exists(args) && File.ReadAllLines(args).Length == 4, TimeSpan.FromSeconds(10));
        Assert.Equal(["--update", "--force", "--version", "cyraNex_24_1_5"], File.ReadAllLines(args));

        CyraNexStaticInfo.UpdateInstallerPath = Path.Combine(dir, "gone.exe");
        var failed = Render<SoftwareStaticUpdatePage>(p => p.AddCascadingValue(state));
        Assert.Contains("Something went wrong", failed.Markup);
        Assert.Equal("/", failed.Find("a").GetAttribute("href"));
    }

    /// <summary>Collects the error log lines with their exception's message.</summary>
    private sealed class ErrorLog(List<string> lines) : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel)) lock (lines) lines.Add(formatter(state, exception) + " | " + exception?.Message);
        }
        public void Dispose() { }
    }
}
