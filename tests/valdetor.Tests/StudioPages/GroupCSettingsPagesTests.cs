using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.SecretsVault;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Pages.Settings;
using valdetor.Studio.Shared.Pages.Theme.Components;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The settings pages of group C over the services the start registers and a fresh SQLite database and vault.</summary>
[Collection("DatasetPipelineStatics")]
public class GroupCSettingsPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();
    private readonly string vaultName = $"test-{Guid.NewGuid():N}";
    private readonly string storage = Directory.CreateTempSubdirectory("valdetor-storage-").FullName;

    public GroupCSettingsPagesTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var secrets = new SqliteSecretsHelper(db.ConnectionString);
        secrets.LoadAll();
        secrets.AddOrUpdateSecret("StorageLocationType", "FileStorage");
        secrets.AddOrUpdateSecret("LocalStorageDirectory", storage);
        VaultSettingsHelper.Save(new VaultSettingsData { DatabaseProvider = "Sqlite", SqliteConnectionString = db.ConnectionString }, vaultName);
        ValdetorSecrets.Instance.Initialize(vaultName);
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
        Directory.Delete(storage, true);
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "valdetor", "vaults", vaultName + ".json"));
    }

    private ValdetorApplicationState State()
    {
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(db.AsSystem()), Services.GetRequiredService<ActionLogScopedService>());
        return state;
    }

    [Fact]
    public void The_add_setting_page_offers_each_setting_type_in_its_type_select()
    {
        var cut = Render<AddSetting>(p => p.AddCascadingValue(State()));

        var options = cut.FindAll("select option").Select(o => o.TextContent).ToList();
        Assert.Contains("String", options);
        Assert.Contains("Boolean", options);
    }

    [Fact]
    public void The_general_server_settings_open_on_a_fresh_vault_whose_settings_have_no_company_link()
    {
        var cut = Render<ApplicationGeneralSettingsComponent>(p => p.AddCascadingValue(State()));

        Assert.Contains("Company link", cut.Markup);
        Assert.Contains("https://www.vendor.example/privacy-policy/", cut.Markup);
    }
}
