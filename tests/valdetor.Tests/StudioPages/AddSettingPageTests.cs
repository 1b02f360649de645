using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Pages.Settings;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The settings page that adds a tenant setting, over the database the helpers open.</summary>
[Collection("DatasetPipelineStatics")]
public class AddSettingPageTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public async Task A_new_text_setting_saves_reads_back_and_its_key_is_refused_twice()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<ActionLogScopedService>();
        Services.AddScoped<MessageService>();
        var errors = new List<string>();
        Services.GetRequiredService<MessageService>().OnShowError = e => errors.Add(e.text);
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), Services.GetRequiredService<ActionLogScopedService>()) { CurrentTenant = tenant };

        var cut = Render<AddSetting>(p => p.AddCascadingValue(state));
        cut.Find("input[placeholder='Setting Key']").Change("Support.Mailbox");
        cut.Find("input[placeholder='Setting Name']").Change("Support mailbox");
        cut.Find("input[placeholder='Setting Category']").Change("Support");
        cut.Instance.SelectedTenantSettingType = "String";
        cut.Render();
        cut.Find("input[placeholder='Enter value']").Change("help@example.test");
        await cut.InvokeAsync(cut.Instance.HandleNewSettingCreateAsync);

        var saved = await TenantSettingsHelper.GetTenantSettingAsync(tenant.TenantId, "Support.Mailbox");
        Assert.Equal("help@example.test", saved?.GetValueAsString());
        Assert.Empty(errors);

        await cut.InvokeAsync(cut.Instance.HandleNewSettingCreateAsync);
        Assert.Equal(["Unable to create tenant setting. Tenant Key already exists: Support.Mailbox"], errors);
    }

    [Fact]
    public async Task An_encrypted_setting_saved_twice_from_one_copy_reads_back_its_value()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var tenant = await db.AsSystem().Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        await TenantSettingsHelper.AddTenantSettingAsync(tenant.TenantId, new TenantSetting
        {
            SettingKey = "Support.Password", SettingName = "Support password", Category = "Support", SettingType = "String", IsEncrypted = true, SettingValue = "first"
        });

        var setting = (await TenantSettingsHelper.GetTenantSettingAsync(tenant.TenantId, "Support.Password"))!;
        setting.SetValueAsString("second");
        await TenantSettingsHelper.UpdateTenantSettingAsync(setting);
        await TenantSettingsHelper.UpdateTenantSettingAsync(setting);

        Assert.Equal("second", (await TenantSettingsHelper.GetTenantSettingAsync(tenant.TenantId, "Support.Password"))?.GetValueAsString());
    }

    [Fact]
    public void A_date_range_value_is_recorded_as_a_date_range()
    {
        var setting = new TenantSetting();
        setting.SetValueAsDateTimeRange(new DateTimeRange { StartDate = new DateTime(2024, 1, 1), EndDate = new DateTime(2024, 2, 1) });
        Assert.Equal(TenantSettingTypes.DateTimeRange, setting.SettingType);
    }
}
