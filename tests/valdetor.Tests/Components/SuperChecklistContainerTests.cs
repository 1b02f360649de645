using Bunit;
using valdetor.Super.Components.Checklist;

namespace valdetor.Tests.Components;

public class SuperChecklistContainerTests : BunitContext
{
    [Fact]
    public void Checking_an_item_and_then_the_title_box_raise_the_new_selection()
    {
        IEnumerable<string>? changed = null;
        var cut = Render<SuperChecklistContainer<string>>(p => p
            .Add(x => x.Title, "Activities")
            .Add(x => x.Items, new List<string> { "Start", "Review", "End" })
            .Add(x => x.SelectedItems, new HashSet<string> { "End" })
            .Add(x => x.SelectedItemsChanged, (IEnumerable<string> s) => changed = s)
            .Add(x => x.ChildTemplate, item => $"<b>{item}</b>"));

        Assert.Equal(new[] { "Start", "Review", "End" }, cut.FindAll("b").Select(b => b.TextContent));
        cut.FindAll("input")[1].Change(true);
        Assert.Equal(new[] { "Start", "End" }, changed);

        cut.FindAll("input")[0].Change(true);
        Assert.Equal(new[] { "Start", "Review", "End" }, changed);
        cut.FindAll("input")[0].Change(false);
        Assert.Empty(changed!);
    }
}
