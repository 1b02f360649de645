using Bunit;
using valdetor.Shared.Services.Sortable;
using valdetor.Super.Components.Selector;

namespace valdetor.Tests.Components;

public class SuperDragInteropTests : BunitContext
{
    private static readonly SuperSelectorDataItem A = new(Guid.NewGuid(), "A", 1);
    private static readonly SuperSelectorDataItem B = new(Guid.NewGuid(), "B", 2);
    private static readonly SuperSelectorDataItem C = new(Guid.NewGuid(), "C", 3);

    [Fact]
    public async Task A_drag_reported_by_the_script_moves_the_selected_item_and_a_move_outside_the_selection_does_nothing()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        var changes = new List<List<SuperSelectorDataItem>>();
        var cut = Render<SuperDropdownSelector>(p => p
            .Add(x => x.Multiple, true)
            .Add(x => x.Items, new List<SuperSelectorDataItem> { A, B, C })
            .Add(x => x.SelectedItems, new List<SuperSelectorDataItem> { A, B, C })
            .Add(x => x.SelectedItemsChanged, (List<SuperSelectorDataItem> s) => changes.Add(s)));
        var interop = new SuperDragInterop(JSInterop.JSRuntime, cut.Instance);

        await cut.InvokeAsync(() => interop.OnSortableListUpdated(new SortableJSEvent { OldIndex = 0, NewIndex = 2 }));
        await cut.InvokeAsync(() => interop.OnSortableListUpdated(new SortableJSEvent { OldIndex = 1, NewIndex = 3 }));

        Assert.Equal(new[] { B, C, A }, Assert.Single(changes));
    }
}
