using Bunit;
using valdetor.Super.Components.Dropdown;
using valdetor.Super.Components.Selector;

namespace valdetor.Tests.Components;

public class SuperDropdownSelectorTests : BunitContext
{
    private static readonly SuperSelectorDataItem Beta = new(Guid.NewGuid(), "Beta", 2);
    private static readonly SuperSelectorDataItem Alpha = new(Guid.NewGuid(), "Alpha", 1);
    private static readonly SuperSelectorDataItem Gamma = new(Guid.NewGuid(), "Gamma", 3);

    public SuperDropdownSelectorTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Open_list_is_sorted_and_a_pick_in_single_mode_replaces_the_selection_and_closes()
    {
        List<SuperSelectorDataItem>? changed = null;
        var cut = Render<SuperDropdownSelector>(p => p
            .Add(x => x.Items, new List<SuperSelectorDataItem> { Beta, Alpha, Gamma })
            .Add(x => x.SelectedItems, new List<SuperSelectorDataItem> { Beta })
            .Add(x => x.OnSelectedItemsChanged, (List<SuperSelectorDataItem> s) => changed = s));

        cut.Find($"#{cut.Instance.SelectorId}").Click();
        var options = cut.FindAll($"#{cut.Instance.ListId} .tw-select-none");
        Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, options.Select(o => o.TextContent.Trim()));

        options[2].Click();
        Assert.Equal(new[] { Gamma }, changed);
        Assert.False(cut.Instance.IsOpen);
    }

    [Fact]
    public async Task Multiple_mode_adds_pasted_names_and_keeps_the_earlier_picks_first()
    {
        List<SuperSelectorDataItem>? changed = null;
        var cut = Render<SuperDropdownSelector>(p => p
            .Add(x => x.Multiple, true)
            .Add(x => x.Items, new List<SuperSelectorDataItem> { Beta, Alpha, Gamma })
            .Add(x => x.SelectedItems, new List<SuperSelectorDataItem> { Beta })
            .Add(x => x.SelectedItemsChanged, (List<SuperSelectorDataItem> s) => changed = s));

        await cut.InvokeAsync(() => cut.Instance.PasteSelection("gamma\nUnknown\r\nbeta;Alpha"));

        Assert.Equal(new[] { Beta, Gamma, Alpha }, changed);
    }

    [Fact]
    public void Multiple_mode_picks_one_item_after_another_from_the_open_list()
    {
        var cut = Render<SuperDropdownSelector>(p => p
            .Add(x => x.Multiple, true)
            .Add(x => x.Items, new List<SuperSelectorDataItem> { Beta, Alpha, Gamma }));

        cut.Find($"#{cut.Instance.SelectorId}").Click();
        cut.FindAll($"#{cut.Instance.ListId} .tw-select-none").First(o => o.TextContent.Trim() == "Alpha").Click();
        cut.FindAll($"#{cut.Instance.ListId} .tw-select-none").Last(o => o.TextContent.Trim() == "Gamma").Click();

        Assert.Equal(new[] { Alpha, Gamma }, cut.Instance.SelectedItems);
    }

    [Fact]
    public void Click_dropdown_closes_its_menu_when_an_item_is_picked()
    {
        var toggled = new List<bool>();
        var cut = Render<SuperDropdownClick>(p => p
            .Add(x => x.MenuContainerId, "menu")
            .Add(x => x.OnMenuToggled, (bool open) => toggled.Add(open))
            .Add(x => x.DropdownToggleTemplate, "<span class=\"toggle\">Columns</span>")
            .AddChildContent<SuperDropdownItem>(item => item.AddChildContent("Region")));

        cut.Find("span.toggle").ParentElement!.Click();
        Assert.DoesNotContain("tw-hidden", cut.Find("#menu").ClassName);
        cut.Find("#menu .tw-cursor-pointer").Click();

        Assert.Contains("tw-hidden", cut.Find("#menu").ClassName);
        Assert.Equal(new[] { true, false }, toggled);
    }
}
