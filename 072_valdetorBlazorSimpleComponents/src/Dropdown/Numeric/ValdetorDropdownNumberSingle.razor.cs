/*
 * A single-choice dropdown for numbers, built on the generic ValdetorDropdownMulti with IsMulti
 * set to false. It converts Items and SelectedItem into selector data items and converts the inner
 * component's changes back into TItem values. Each value is shown by its string form and gets a
 * new Guid. Setup runs at initialization; later parameter updates rebuild the lists only when they
 * differ from CachedItems or CachedSelectedItem. Changes made in the inner component are raised
 * through ItemsChanged, SelectedItemChanged and OnSelectedItemChanged.
 */
#pragma warning disable 1591

namespace valdetor.Blazor.SimpleComponents.Dropdown.Numeric
{
	#line hidden
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Microsoft.AspNetCore.Components;
	public partial class ValdetorDropdownNumberSingle<TItem> : Microsoft.AspNetCore.Components.ComponentBase
        where TItem : System.Numerics.INumberBase<TItem>

	{
		/// <summary>
		/// The inner component's change callbacks first store its lists in the private fields, then
		/// map them back to TItem values for the parent.
		/// </summary>
		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.OpenComponent<valdetor.Blazor.SimpleComponents.Dropdown.Generic.ValdetorDropdownMulti>(0);
			__builder.AddComponentParameter(1, "AllowNulls", AllowNulls);
			__builder.AddComponentParameter(2, "LabelText", LabelText);
			__builder.AddComponentParameter(3, "DisableAutoSort", DisableAutoSort);
			// Exceptions reported by the inner component are passed on unchanged to this
			// component's OnException.
			__builder.AddComponentParameter(4, "OnException", EventCallback.Factory.Create<Exception>(this, async (Exception exception) =>
			{
				await OnException.InvokeAsync(exception);
			}));
			__builder.AddComponentParameter(5, "IsMulti", false);
			__builder.AddComponentParameter(6, "Items", SelectorItems);
			__builder.AddComponentParameter(7, "ItemsChanged", EventCallback.Factory.Create<List<valdetor.Super.Components.Selector.SuperSelectorDataItem>>(this, async (List<valdetor.Super.Components.Selector.SuperSelectorDataItem> value) =>
			{
				SelectorItems = value;
				await SetSelectorItems();
			}));
			__builder.AddComponentParameter(8, "SelectedItems", SelectedSelectorItems);
			__builder.AddComponentParameter(9, "SelectedItemsChanged", EventCallback.Factory.Create<List<valdetor.Super.Components.Selector.SuperSelectorDataItem>>(this, async (List<valdetor.Super.Components.Selector.SuperSelectorDataItem> value) =>
			{
				SelectedSelectorItems = value;
				await SetSelectedSelectorItem();
			}));
			__builder.CloseComponent();
		}

		/// <summary>
		/// Copy of Items taken at the last rebuild, compared element by element in
		/// OnParametersSetAsync.
		/// </summary>
		private System.Collections.Generic.List<TItem> CachedItems { get; set; } = new List<TItem>();

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public System.Collections.Generic.List<TItem> Items { get; set; }

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public EventCallback<List<TItem>> ItemsChanged { get; set; }

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public TItem SelectedItem { get; set; }

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public string LabelText { get; set; }

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public EventCallback<TItem> SelectedItemChanged { get; set; }

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public EventCallback<TItem> OnSelectedItemChanged { get; set; }

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public bool DisableAutoSort { get; set; }

		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public EventCallback<Exception> OnException { get; set; }


		[global::Microsoft.AspNetCore.Components.ParameterAttribute()]
		public bool AllowNulls { get; set; }

		private List<valdetor.Super.Components.Selector.SuperSelectorDataItem> SelectorItems { get; set; }

		private List<valdetor.Super.Components.Selector.SuperSelectorDataItem> SelectedSelectorItems { get; set; }

		private TItem CachedSelectedItem { get; set; }

		protected override async Task OnInitializedAsync()
		{
			await SetItems();
			await SetSelectedItem();
		}

		private async Task SetItems()
		{
			if (Items == null)
			{
				Items = new List<TItem>();
			}
			// Each number becomes an item with a new Guid, its string form as text and the number
			// itself as payload, so every rebuild gives new Guids.
			SelectorItems = Items.Select(x => new valdetor.Super.Components.Selector.SuperSelectorDataItem(Guid.NewGuid(), $"{x}", x)).ToList();

			// The "(Blank)" entry with a null payload is placed first, unless an entry with that
			// text already exists.
			if (AllowNulls)
			{
				if (!SelectorItems.Any(x => x.DisplayText == "(Blank)"))
				{
					SelectorItems.Insert(0, new valdetor.Super.Components.Selector.SuperSelectorDataItem(Guid.NewGuid(), "(Blank)", (object)null));
				}
			}

			await Task.CompletedTask;
		}

		private async Task SetSelectedItem()
		{
			// The selection is always a list of one entry, which is created even when SelectedItem
			// is null.
			SelectedSelectorItems = new List<valdetor.Super.Components.Selector.SuperSelectorDataItem>()
			{
				new valdetor.Super.Components.Selector.SuperSelectorDataItem(Guid.NewGuid(), $"{SelectedItem}", SelectedItem)
			};

			await Task.CompletedTask;
		}

		private async Task SetSelectorItems()
		{
			// OfType drops payloads that are not TItem, including the null payload of "(Blank)",
			// so that entry never reaches the parent; a null SelectorItems gives null Items.
			Items = SelectorItems?.Select(x => x.Item).OfType<TItem>().ToList();
			await ItemsChanged.InvokeAsync(Items);
		}

		private async Task SetSelectedSelectorItem()
		{
			// Only the first selected entry counts; an empty or null selection, or the null
			// "(Blank)" payload, sets SelectedItem to default(TItem), which is 0 for int.
			object x = SelectedSelectorItems?.FirstOrDefault()?.Item;
			if (x == null)
			{
				SelectedItem = default(TItem);
			}
			else
			{
				SelectedItem = (TItem)x;
			}

			// Both callbacks receive the same value: first the binding callback, then the
			// notification callback.
			await SelectedItemChanged.InvokeAsync(SelectedItem);
			await OnSelectedItemChanged.InvokeAsync(SelectedItem);
		}

		protected override async Task OnParametersSetAsync()
		{
			bool identical = true;
			// A null Items is treated as unchanged, so clearing the parameter does not rebuild the
			// list.
			if (Items != null)
			{
				identical = Items.SequenceEqual(CachedItems);
			}
			if (!identical)
			{
				await SetItems();
				if ( Items != null)
				{
					CachedItems = new List<TItem>( Items );
				}
				else
				{
					CachedItems = new List<TItem>();
				}
			}

			bool identicalSelection = true;
			// Selections are compared by their text: for a cached 5 and a new 7, "7" differs from
			// "5", so the selection is rebuilt. A null SelectedItem is treated as unchanged.
			if (SelectedItem is not null)
			{
				identicalSelection = string.Equals($"{SelectedItem}", $"{CachedSelectedItem}");
			}
			if (!identicalSelection)
			{
				await SetSelectedItem();
				if ( SelectedItem is not null  )
				{
					CachedSelectedItem = SelectedItem;
				}
				else
				{
					CachedSelectedItem = default(TItem);
				}
			}
		}


	}
}
#pragma warning restore 1591
