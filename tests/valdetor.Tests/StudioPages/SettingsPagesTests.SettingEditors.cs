using Bunit;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Shared.Components.ColorPalette;
using valdetor.Studio.Shared.Pages.Settings;
using valdetor.Studio.Shared.Pages.Theme.Components;

namespace valdetor.Tests.StudioPages;

/// <summary>More settings pages, over the same start's services, database and vault.</summary>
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

    [Fact]
    public void A_colour_removed_in_the_palette_dialog_stays_in_the_palette_when_the_dialog_is_cancelled()
    {
        var palette = new SuperColorPalette { Name = "Warm" };
        palette.Colors.Add(new SuperColor(Guid.NewGuid(), "#ff0000"));
        palette.Colors.Add(new SuperColor(Guid.NewGuid(), "#00ff00"));
        var closed = false;
        var cut = Render<ColorPaletteDialog>(p => p.Add(x => x.ColorPalette, palette).Add(x => x.OnClose, () => closed = true));

        cut.FindAll("svg").First(s => s.ClassList.Contains("hover:tw-text-danger")).Click();
        cut.FindAll("button").First(b => b.TextContent.Contains("Cancel")).Click();

        Assert.True(closed);
        Assert.Equal(new[] { "#ff0000", "#00ff00" }, palette.Colors.Select(c => c.HexValue));
    }
}
