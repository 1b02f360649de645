using Bunit;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Button;

namespace valdetor.Tests.Components;

public class SuperButtonTests : BunitContext
{
    [Fact]
    public void Renders_its_content_and_raises_OnClick()
    {
        var clicks = 0;
        var cut = Render<SuperButton>(p => p
            .Add(x => x.OnClick, (MouseEventArgs _) => clicks++)
            .Add(x => x.ButtonStyle, ButtonStyle.Outline)
            .Add(x => x.ButtonClassColor, "danger")
            .AddChildContent("Save"));

        var button = cut.Find("button");
        Assert.Equal("Save", button.TextContent);
        Assert.Contains("tw-border-danger", button.ClassName);
        button.Click();
        Assert.Equal(1, clicks);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void Disabled_or_loading_button_takes_no_click(bool disabled, bool loading)
    {
        var clicks = 0;
        var cut = Render<SuperButton>(p => p
            .Add(x => x.OnClick, (MouseEventArgs _) => clicks++)
            .Add(x => x.Disabled, disabled)
            .Add(x => x.Loading, loading));

        cut.Find("button").Click();
        Assert.Equal(0, clicks);
        Assert.True(cut.Find("button").HasAttribute("disabled"));
    }

    [Fact]
    public void Link_button_renders_an_anchor_with_its_href()
    {
        var cut = Render<SuperButton>(p => p
            .Add(x => x.IsLink, true)
            .AddUnmatched("href", "https://127.0.0.1/case")
            .AddUnmatched("target", "_blank"));

        var link = cut.Find("a");
        Assert.Equal("https://127.0.0.1/case", link.GetAttribute("href"));
        Assert.Equal("_blank", link.GetAttribute("target"));
    }
}
