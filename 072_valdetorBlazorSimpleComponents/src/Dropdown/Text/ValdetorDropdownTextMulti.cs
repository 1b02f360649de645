/*
 * Presents a list of strings as a multi-select dropdown by converting them to
 * SuperSelectorDataItem lists for ValdetorDropdownMulti, giving each entry a new Guid. The
 * conversion runs once at initialization, and after that only when Items or SelectedItems differ
 * from private copies of the last values. When the inner dropdown reports a change, the callbacks
 * store its item lists and convert them back to strings. The new values are then raised through
 * this component's own callbacks. A blank selection is a "(Blank)" entry whose item is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Super.Components.Selector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Blazor.SimpleComponents.Dropdown.Text
{
	/// <summary>
	/// Wraps ValdetorDropdownMulti for plain strings, mapping each string to a SuperSelectorDataItem
	/// whose display text and item are both the string.
	/// </summary>
	public class ValdetorDropdownTextMulti : ComponentBase
	{
		[Parameter]
		public List<string> Items { get; set; }

		[Parameter]
		public EventCallback<List<string>> ItemsChanged { get; set; }

		[Parameter]
		public string[] SelectedItems { get; set; }

		[Parameter]
		public string LabelText { get; set; }

		[Parameter]
		public EventCallback<string[]> SelectedItemsChanged { get; set; }

		[Parameter]
		public EventCallback<string[]> OnSelectedItemsChanged { get; set; }

		[Parameter]
		public bool EnablePasteSelection { get; set; }

		[Parameter]
		public bool DisableAutoSort { get; set; }

		[Parameter]
		public EventCallback<Exception> OnException { get; set; }

		[Parameter]
		public bool AllowNulls { get; set; }

		protected override async Task OnInitializedAsync()
		{
			await SetItems();
			await SetSelectedItems();
		}

		private List<string> CacheItems { get; set; } = new List<string>();

		private List<string> CachedSelectedItems { get; set; } = new List<string>();

		private async Task SetItems()
		{
			if (Items == null)
				Items = new List<string>();

			SelectorItems = Items.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), x, x)).ToList();

			if (AllowNulls)
			{
				// The check is on display text, so if Items already contains the string "(Blank)",
				// no null entry is inserted.
				if (!SelectorItems.Any(x => x.DisplayText == "(Blank)"))
				{
					SelectorItems.Insert(0, new SuperSelectorDataItem(Guid.NewGuid(), "(Blank)", null));
				}
			}

			await Task.CompletedTask;
		}

		private async Task SetSelectedItems()
		{
			if (SelectedItems == null)
				SelectedItems = Array.Empty<string>();

			// Null or whitespace strings become blank entries, so {"a", " "} maps to ("a", "a")
			// and ("(Blank)", null).
			SelectedSelectorItems = SelectedItems.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), String.IsNullOrWhiteSpace(x) ? "(Blank)" : x, String.IsNullOrWhiteSpace(x) ? null : x)).ToList();
			await Task.CompletedTask;
		}

		private async Task SetSelectorItems()
		{
			// The blank entry added for AllowNulls is left out of Items, since SetItems adds it again.
			Items = SelectorItems?.Where(x => !(AllowNulls && x.Item == null)).Select(x => x.Item).Cast<string>()?.ToList();
			await ItemsChanged.InvokeAsync(Items);
		}

		private async Task SetSelectedSelectorItems()
		{
			SelectedItems = SelectedSelectorItems?.Select(x => x.Item).Cast<string>()?.ToArray();
			await SelectedItemsChanged.InvokeAsync(SelectedItems);
			// Both callbacks get the same array, with SelectedItemsChanged raised first.
			await OnSelectedItemsChanged.InvokeAsync(SelectedItems);
		}

		protected override async Task OnParametersSetAsync()
		{
			// A null Items always triggers SetItems, which replaces it with an empty list. The
			// cache is a separate copy, so changes made in place to the parent's list instance are
			// still detected.
			if (Items == null || !Items.SequenceEqual(CacheItems))
			{
				await SetItems();
				CacheItems = Items != null ? new List<string>(Items) : (new List<string>());
			}

			// Skipping unchanged selections avoids creating new Guids for the selected entries on
			// every parameter update.
			if (SelectedItems == null || !SelectedItems.SequenceEqual(CachedSelectedItems))
			{
				await SetSelectedItems();
				CachedSelectedItems = SelectedItems != null ? new List<string>(SelectedItems) : (new List<string>());
			}
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The sequence numbers are fixed constants, so the renderer can match attributes
			// between renders.
			builder.OpenComponent<ValdetorDropdownMulti>(0);
			builder.AddAttribute(1, "AllowNulls", AllowNulls);
			builder.AddAttribute(2, "LabelText", LabelText);
			builder.AddAttribute(3, "EnablePasteSelection", EnablePasteSelection);
			builder.AddAttribute(4, "DisableAutoSort", DisableAutoSort);
			builder.AddAttribute(5, "OnException", EventCallback.Factory.Create<Exception>(this, async exception =>
			{
				await OnException.InvokeAsync(exception);
			}));
			// The inner dropdown gets this component's list instance, and its edits come back
			// through the ItemsChanged callback below.
			builder.AddAttribute(6, "Items", SelectorItems);
			builder.AddAttribute(7, "ItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
			{
				SelectorItems = value;
				await SetSelectorItems();
			}));
			builder.AddAttribute(8, "SelectedItems", SelectedSelectorItems);
			builder.AddAttribute(9, "SelectedItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
			{
				SelectedSelectorItems = value;
				await SetSelectedSelectorItems();
			}));
			builder.CloseComponent();
		}

		List<SuperSelectorDataItem> SelectorItems { get; set; }
		List<SuperSelectorDataItem> SelectedSelectorItems { get; set; }
    }
}
