using valdetor.Super.Components.Dropdown;
using valdetor.Super.Components.Selector;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Blazor.SimpleComponents.Dropdown.Generic;

#nullable enable
public partial class ValdetorDropdownObjectSingle<TItem> where TItem : notnull
{
    [Parameter] public List<TItem>? Items { get; set; }

    [Parameter] public EventCallback<List<TItem>> ItemsChanged { get; set; }

    [Parameter] public TItem? SelectedItem { get; set; }

    [Parameter]
    public string LabelText { get; set; }

    [Parameter] public EventCallback<TItem?> SelectedItemChanged { get; set; }

    [Parameter] public EventCallback<TItem?> OnSelectedItemChanged { get; set; }


    [Parameter] public bool DisableAutoSort { get; set; } = false;

    private List<SuperSelectorDataItem> SelectorItems { get; set; }

    private List<SuperSelectorDataItem>? SelectedSelectorItems { get; set; }

    [Parameter]
    public required Func<TItem, string> DisplayNameFieldSelector { get; set; }

    [Parameter] public EventCallback<Exception> OnException { get; set; }

    /// <summary>
    /// Set Allow Nulls to true and you will get a (Blank) item in the drop down that you can select
    /// </summary>
    [Parameter] public bool AllowNulls { get; set; } = false;

    private TItem? CachedSelectedItem { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Items are built before the selection so the selector has its list when the selection is
        // applied.
        await SetItems();
        await SetSelectedItem();
    }

    private List<TItem> CachedItems { get; set; } = new List<TItem>();

    /// <summary>
    /// Builds the Selector Items from the Items
    /// </summary>
    private async Task SetItems()
    {
        try
        {
            if (Items == null)
            {
                Items = new List<TItem>();
            }
            // Every rebuild gives each entry a new Guid, so ids are not stable between rebuilds.
            SelectorItems = Items.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), DisplayNameFieldSelector(x), x)).ToList();
            if (AllowNulls)
            {
                // The (Blank) entry is added only if no item already displays as "(Blank)". Such
                // an item suppresses it.
                if (!SelectorItems.Any(x => x.DisplayText == "(Blank)"))
                {
                    SelectorItems.Insert(0, new SuperSelectorDataItem(Guid.NewGuid(), "(Blank)", null));
                }
            }
            await Task.CompletedTask;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Takes the Property SelectedItem and puts it into the Selected Items
    /// </summary>
    private async Task SetSelectedItem()
    {
        try
        {
            // With AllowNulls, a null selection is still passed on as a single entry labelled
            // (Blank), matching the inserted blank choice.
            if (AllowNulls)
            {
                //case where null is allowed
                string displayText = SelectedItem != null ? DisplayNameFieldSelector(SelectedItem) : "(Blank)";
                SelectedSelectorItems = new List<SuperSelectorDataItem>()
                {
                    new SuperSelectorDataItem(Guid.NewGuid(),displayText ,SelectedItem )
                };
            }
            else if (SelectedItem != null)
            {
                //case where null is not allowed
                SelectedSelectorItems = new List<SuperSelectorDataItem>()
                {
                    new SuperSelectorDataItem(Guid.NewGuid(), DisplayNameFieldSelector(SelectedItem),SelectedItem)
                };
            }
            else
            {
                SelectedSelectorItems = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
        await Task.CompletedTask;
    }

    private async Task SetSelectorItems()
    {
        try
        {
            // The selector's current list, without the (Blank) entry, is mapped back to the
            // original objects and reported to the host.
            Items = SelectorItems?.Where(x => x.Item != null).Select(x => x.Item).Cast<TItem>().ToList();
            await ItemsChanged.InvokeAsync(Items);
        }
        catch (Exception)
        {
            throw;
        }
    }

    private async Task SetSelectedSelectorItem()
    {
        try
        {
            object? value = SelectedSelectorItems?.FirstOrDefault()?.Item;
            // The (Blank) entry carries a null item, which becomes default(TItem) here.
            if (value == null)
            {
                SelectedItem = default(TItem);
            }
            else
            {
                SelectedItem = (TItem)value;
            }
            // The two-way binding callback runs before the plain notification, so the host's bound
            // value is already updated when OnSelectedItemChanged fires.
            await SelectedItemChanged.InvokeAsync(SelectedItem);
            await OnSelectedItemChanged.InvokeAsync(SelectedItem);
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        try
        {
            //This piece of code updates the Items Items
            bool render = true;
            if (Items != null)
            {
                // The selector list is rebuilt only when Items differs element by element from the
                // cached copy. A null Items leaves the current list as it is.
                render = Items.SequenceEqual(CachedItems);
            }
            if (!render)
            {
                await SetItems();
                if (Items != null)
                {
                    // A copy is cached rather than the parent's list, so later in-place edits to
                    // that list still show up as a difference.
                    CachedItems = new List<TItem>(Items);
                }
                else
                {
                    CachedItems = new List<TItem>();
                }
            }
            //This piece of code updates the Selected Item
            bool selectedItemRender = true;
            if (SelectedItem != null || CachedSelectedItem != null)
            {
                // Changes to the selected item are detected with the default equality of the item
                // type. Clearing it from the parent also counts as a change.
                selectedItemRender = EqualityComparer<TItem?>.Default.Equals(SelectedItem, CachedSelectedItem);
            }
            if (!selectedItemRender)
            {
                await SetSelectedItem();
                if (SelectedItem != null)
                {
                    CachedSelectedItem = SelectedItem;
                }
                else
                {
                    CachedSelectedItem = default(TItem);
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}
#nullable disable
