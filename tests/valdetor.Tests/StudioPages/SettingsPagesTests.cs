using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.Blazor.Components.Settings;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Email;
using valdetor.SecretsVault;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components.Theme;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Pages.Settings.Components;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The settings panels over the services the start registers (StartupHelpers.ConfigureServices)
/// and the SQLite database and vault the Desktop start makes.
/// </summary>
[Collection("DatasetPipelineStatics")]
public partial class SettingsPagesTests : BunitContext, IAsyncLifetime
{
    private readonly SqliteTestDatabase db = new();
    private readonly string vaultName = $"test-{Guid.NewGuid():N}";
    private readonly List<string> errors = new();
    private readonly string storage = Directory.CreateTempSubdirectory("valdetor-storage-").FullName;

    public SettingsPagesTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        db.OpenAsDesktopVault(vaultName, storage);
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        Services.GetRequiredService<MessageService>().OnShowError = e => errors.Add(e.text);
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    public Task InitializeAsync() => Task.CompletedTask;

    // The start's ExportDataJsInterop is only IAsyncDisposable, so the services are disposed here.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await base.DisposeAsync();
        db.Dispose();
        Directory.Delete(storage, true);
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "valdetor", "vaults", vaultName + ".json"));
    }

    private ValdetorApplicationState State(TblTenant? tenant)
    {
        var state = (ValdetorApplicationState)Activator.CreateInstance(typeof(ValdetorApplicationState))!;
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(db.AsSystem()), Services.GetRequiredService<ActionLogScopedService>()) { CurrentTenant = tenant };
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.SessionBus = Services.GetRequiredService<ISessionBus>();
        state.Log = Services.GetRequiredService<ILogger<ValdetorApplicationState>>();
        state.ServerSettingsHelper = Services.GetRequiredService<ServerSettingsHelper>();
        return state;
    }

    [Fact]
    public async Task The_tenant_email_panel_saves_smtp_settings_that_read_back_and_refuses_a_test_without_recipient()
    {
        var tenant = await db.AsSystem().Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var state = State(tenant);
        var cut = Render<UnifiedEmailSettingsPanel>(p => p.AddCascadingValue(state).Add(x => x.DataSource, new TenantSettingsDataSource(tenant.TenantId, tenant.Name)));
        var email = cut.FindComponent<EmailSettingsComponent>();
        Assert.Equal(EmailServiceType.Valdetor, email.Instance.EmailType);

        email.Instance.EmailType = EmailServiceType.SMTP;
        email.Render();
        var texts = email.FindAll("input[type=text]");
        texts[0].Change("smtp.example.test");
        texts[1].Change("mailer");
        email.Find("input[type=password]").Change("secret");
        email.FindAll("button").First(b => b.TextContent.Contains("Save changes")).Click();
        await cut.InvokeAsync(() => Services.GetRequiredService<ISessionBus>().Publish(new ConfirmationDialogOnConfirmedEvent()));

        var reread = Render<UnifiedEmailSettingsPanel>(p => p.AddCascadingValue(state).Add(x => x.DataSource, new TenantSettingsDataSource(tenant.TenantId, tenant.Name)))
            .FindComponent<EmailSettingsComponent>();
        reread.WaitForAssertion(() => Assert.Equal(EmailServiceType.SMTP, reread.Instance.EmailType));
        Assert.Equal(("smtp.example.test", "mailer"), (reread.Instance.SMTPSettings.ServerAddress, reread.Instance.SMTPSettings.Username));
        Assert.Empty(errors);

        reread.FindAll("button").First(b => b.TextContent.Contains("Test connection")).Click();
        reread.FindAll("button").First(b => b.TextContent.Contains("Send test")).Click();
        Assert.Equal(["Please enter recipient email to test connection."], errors);
    }

    [Fact]
    public async Task A_server_currency_is_custom_after_saving_until_reset()
    {
        var state = State(null);
        var server = new ServerSettingsDataSource();
        var cut = Render<UnifiedCurrencySettingsPanel>(p => p.AddCascadingValue(state).Add(x => x.DataSource, server));
        cut.WaitForAssertion(() => cut.Find("select"));
        Assert.DoesNotContain("Reset to default", cut.Markup);

        cut.Find("select").Change("EUR");
        cut.FindAll("button").First(b => b.TextContent.Contains("Save changes")).Click();
        await cut.InvokeAsync(() => Services.GetRequiredService<ISessionBus>().Publish(new ConfirmationDialogOnConfirmedEvent()));
        var reread = Render<UnifiedCurrencySettingsPanel>(p => p.AddCascadingValue(state).Add(x => x.DataSource, server));
        reread.WaitForAssertion(() => Assert.Contains("Reset to default", reread.Markup));
        Assert.Equal("EUR", reread.Find("option[selected]").GetAttribute("value"));

        reread.FindAll("button").First(b => b.TextContent == "Reset to default").Click();
        Assert.DoesNotContain("Reset to default", reread.Markup);
        Assert.Equal(SettingSource.Default, ServerSettingsTableHelper.GetServerSettingInfo("BaseCurrency").Source);
    }

    [Fact]
    public async Task A_confirmation_the_currency_panel_did_not_ask_for_saves_nothing()
    {
        var state = State(null);
        var cut = Render<UnifiedCurrencySettingsPanel>(p => p.AddCascadingValue(state).Add(x => x.DataSource, new ServerSettingsDataSource()));
        cut.WaitForAssertion(() => cut.Find("select"));

        cut.Find("select").Change("EUR");
        await cut.InvokeAsync(() => Services.GetRequiredService<ISessionBus>().Publish(new ConfirmationDialogOnConfirmedEvent()));

        Assert.Equal(SettingSource.Default, ServerSettingsTableHelper.GetServerSettingInfo("BaseCurrency").Source);
    }

    [Fact]
    public async Task A_colour_saved_from_the_theme_editor_reads_back_on_the_server_theme_panel()
    {
        var original = ApplicationTheme.ApplicationColors.ToDictionary(c => c.Name, c => c.GetHexColor());
        try
        {
            var state = State(null);
            var editor = Render<ThemeEditorFlyout>(p => p.AddCascadingValue(state));
            var setting = ApplicationTheme.ApplicationColors.First();
            editor.Find("input[type=color]").Change("#123456");
            await editor.InvokeAsync(() => editor.Instance.Save(EThemeSettingsTarget.Server));

            Assert.Equal("#123456", ServerSettingsHelper.GetApplicationColorsSetting()![setting.Name]);
            var panel = Render<UnifiedThemeSettingsPanel>(p => p.AddCascadingValue(state).Add(x => x.DataSource, new ServerSettingsDataSource()));
            Assert.Contains("#123456", panel.Markup, StringComparison.OrdinalIgnoreCase);
        }
        finally
        {
            ApplicationTheme.UpdateApplicationColorList(original);
        }
    }
}
