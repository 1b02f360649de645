using Bunit;
using valdetor.Super.Components.Dialog;

namespace valdetor.Tests.Components;

public class SuperDialogTests : BunitContext
{
    public SuperDialogTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Shown_dialog_renders_header_and_body_and_close_raises_OnCloseDialog()
    {
        var closed = false;
        var cut = Render<SuperDialog>(p => p
            .Add(x => x.IsDialogShown, true)
            .Add(x => x.Header, "<h1>Title</h1>")
            .Add(x => x.Body, "<p class=\"body\">Hello</p>")
            .Add(x => x.OnCloseDialog, () => closed = true));

        Assert.Equal("Title", cut.Find("h1").TextContent);
        Assert.Equal("Hello", cut.Find("p.body").TextContent);
        cut.Find("svg").Click();
        Assert.True(closed);
    }

    [Fact]
    public void Hidden_dialog_renders_no_body()
    {
        var cut = Render<SuperDialog>(p => p
            .Add(x => x.IsDialogShown, false)
            .Add(x => x.Body, "<p class=\"body\">Hello</p>"));

        Assert.Empty(cut.FindAll("p.body"));
    }

    [Fact]
    public void Confirmation_dialog_yes_raises_OnConfirmClick_and_no_raises_OnCancelClick()
    {
        var confirmed = 0;
        var cancelled = 0;
        var cut = Render<SuperConfirmationDialog>(p => p
            .Add(x => x.IsDialogShown, true)
            .Add(x => x.Title, "Delete?")
            .Add(x => x.OnConfirmClick, () => confirmed++)
            .Add(x => x.OnCancelClick, () => cancelled++));

        var buttons = cut.FindAll("button");
        Assert.Equal(new[] { "Cancel", "Submit" }, buttons.Select(b => b.TextContent.Trim()));
        buttons[1].Click();
        cut.WaitForAssertion(() => Assert.Equal(1, confirmed));
        // Both buttons are disabled while the confirm handler runs and enabled again after it.
        cut.WaitForAssertion(() => Assert.False(cut.FindAll("button")[0].HasAttribute("disabled")));
        cut.FindAll("button")[0].Click();
        Assert.Equal(1, cancelled);
    }
}
