using Bunit;
using valdetor.Studio.Shared.Pages.Settings;
using valdetor.Studio.Shared.Pages.Theme.Components;

namespace valdetor.Tests.StudioPages;

/// <summary>The settings pages of group C, over the same start's services, database and vault.</summary>
public partial class SettingsPagesTests
{
    [Fact]
    public void The_add_setting_page_offers_each_setting_type_in_its_type_select()
    {
        var cut = Render<AddSetting>(p => p.AddCascadingValue(State(null)));

        var options = cut.FindAll("select option").Select(o => o.TextContent).ToList();
        Assert.Contains("String", options);
        Assert.Contains("Boolean", options);
    }

    [Fact]
    public void The_general_server_settings_open_on_a_fresh_vault_whose_settings_have_no_company_link()
    {
        var cut = Render<ApplicationGeneralSettingsComponent>(p => p.AddCascadingValue(State(null)));

        Assert.Contains("Company link", cut.Markup);
        Assert.Contains("https://www.vendor.example/privacy-policy/", cut.Markup);
    }
}
