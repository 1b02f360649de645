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
    public void Confirmation_dialog_disables_both_buttons_while_confirming_and_drops_cancel_meanwhile()
    {
        var confirmed = 0;
        var cancelled = 0;
        var release = new TaskCompletionSource();
        var cut = Render<SuperConfirmationDialog>(p => p
            .Add(x => x.IsDialogShown, true)
            .Add(x => x.Title, "Delete?")
            .Add(x => x.OnConfirmClick, async () => { confirmed++; await release.Task; })
            .Add(x => x.OnCancelClick, () => cancelled++));

        var buttons = cut.FindAll("button");
        Assert.Equal(new[] { "Cancel", "Submit" }, buttons.Select(b => b.TextContent.Trim()));
        buttons[1].Click();
        // The handler is entered only after the disabled state has rendered.
        Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref confirmed) == 1, 5000));
        cut.WaitForAssertion(() => Assert.All(cut.FindAll("button"), b => Assert.True(b.HasAttribute("disabled"))));
        cut.FindAll("button")[0].Click();
        Assert.Equal(0, cancelled);

        release.SetResult();
        cut.WaitForAssertion(() => Assert.All(cut.FindAll("button"), b => Assert.False(b.HasAttribute("disabled"))));
        cut.FindAll("button")[0].Click();
        cut.WaitForAssertion(() => Assert.Equal(1, cancelled));
    }

    [Fact]
    public async Task Confirmation_dialog_runs_the_confirm_action_once_for_a_quick_double_click()
    {
        var confirmed = 0;
        var cut = Render<SuperConfirmationDialog>(p => p
            .Add(x => x.IsDialogShown, true)
            .Add(x => x.OnConfirmClick, () => confirmed++));

        // The second click arrives before the disabled state has rendered.
        var first = cut.InvokeAsync(cut.Instance.HandleOnConfirmClick);
        var second = cut.InvokeAsync(cut.Instance.HandleOnConfirmClick);
        await Task.WhenAll(first, second);

        Assert.Equal(1, confirmed);
    }
}
