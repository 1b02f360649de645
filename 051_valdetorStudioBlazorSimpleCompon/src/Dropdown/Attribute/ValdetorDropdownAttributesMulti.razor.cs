/*
 * Wraps a generic multi-select dropdown so that it works on SuperColumn items identified by column
 * name. The incoming name array is resolved to column objects on initialization and on each
 * Refresh. The inner dropdown receives those objects and shows each column's DisplayName. Each
 * change it reports is passed on twice: once as column objects and once as column names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute
{
		public class ValdetorDropdownAttributesMulti: ComponentBase
		{
				[Parameter]
				public List<SuperColumn> Items { get; set; }

				[Parameter]
				public string[] SelectedItemNames { get; set; }

				[Parameter]
				public string LabelText { get; set; }
				
				[Parameter]
				public EventCallback<SuperColumn[]> SelectedItemsChanged { get; set; }

				[Parameter]
				public EventCallback<SuperColumn[]> OnSelectedItemsChanged { get; set; }

				[Parameter]
				public EventCallback<string[]> SelectedItemNamesChanged { get; set; }

				[Parameter]
				public EventCallback<string[]> OnSelectedItemNamesChanged { get; set; }

				[Parameter]
				public EventCallback<Exception> OnException { get; set; }

				[Parameter]
				public bool AllowNulls { get; set; } = false;

				public bool Refreshing { get; private set; } = false;

				/// <summary>
				/// Built from SelectedItemNames by SetSelectedItems. Names with no matching column
				/// are dropped, so this can be shorter than the name array.
				/// </summary>
				private SuperColumn[] SelectedItems { get; set; }

				protected override void OnInitialized()
				{
						SetSelectedItems();
				}
				private void SetSelectedItems()
				{
						// When the names are null the previous selection is kept rather than
						// cleared, which also holds during Refresh.
						if (SelectedItemNames != null)
						{
								List<SuperColumn> list = new List<SuperColumn>();
								foreach (var name in SelectedItemNames)
								{
										// The first column with an equal ColumnName wins. For
										// example, names ["Id","X"] against Items [Id] give [Id],
										// and a null Items list gives an empty selection.
										var selectedColumn = Items?.FirstOrDefault(x => x.ColumnName == name);
										if (selectedColumn != null)
												list.Add(selectedColumn);
								}
								SelectedItems = list.ToArray();
						}
				}
				/// <summary>
				/// Both column callbacks run before the name callbacks, each awaited in turn, so a
				/// parent handler sees the objects before the names.
				/// </summary>
				private async Task HandleOnSelectionChanged(IEnumerable<SuperColumn> value)
				{
						await SelectedItemsChanged.InvokeAsync(value?.ToArray());
						await OnSelectedItemsChanged.InvokeAsync(value?.ToArray());
						await HandleOnSelectionNamesChanged(value);
				}
				private async Task HandleOnSelectionNamesChanged(IEnumerable<SuperColumn> value)
				{
						// A null ColumnName becomes an empty string, so the name array keeps one
						// entry per column. A null value yields a null array.
						var selected = value?.Select(x => x.ColumnName ?? "")?.ToArray();
						await SelectedItemNamesChanged.InvokeAsync(selected);
						await OnSelectedItemNamesChanged.InvokeAsync(selected);
				}

				/// <summary>
				/// While Refreshing is true, BuildRenderTree emits nothing, so the first render
				/// removes the inner dropdown. The second render then creates it again with the
				/// recomputed selection. Each Task.Delay(1) yields so that each render can run
				/// before the next state change.
				/// </summary>
				public async Task Refresh()
				{
						Refreshing = true;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
						SetSelectedItems();
						Refreshing = false;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
				}

				protected override void BuildRenderTree(RenderTreeBuilder builder)
				{
						if (!Refreshing)
						{
								builder.OpenComponent<ValdetorDropdownObjectMulti<SuperColumn>>(0);
								builder.AddComponentParameter(1, "LabelText", LabelText);
								builder.AddComponentParameter(2, "AllowNulls", AllowNulls);
								builder.AddComponentParameter(3, "DisplayNameFieldSelector", new Func<SuperColumn, string>(x => x?.DisplayName));
								builder.AddComponentParameter(4, "OnSelectedItemsChanged",
										EventCallback.Factory.Create<SuperColumn[]>(this, async x => await HandleOnSelectionChanged(x)));
								builder.AddComponentParameter(5, "OnException",
										EventCallback.Factory.Create<Exception>(this, async exception => await OnException.InvokeAsync(exception)));
								builder.AddComponentParameter(6, "Items", Items);
								// Values bound back from the child are stored only in this
								// component. They are not reported to the parent and are
								// overwritten by the next parameter set or Refresh.
								builder.AddComponentParameter(7, "ItemsChanged",
										EventCallback.Factory.Create<List<SuperColumn>>(this, (List<SuperColumn> value) => { Items = value; }));
								builder.AddComponentParameter(8, "SelectedItems", SelectedItems);
								builder.AddComponentParameter(9, "SelectedItemsChanged",
										EventCallback.Factory.Create<SuperColumn[]>(this, (SuperColumn[] value) => { SelectedItems = value; }));
								builder.CloseComponent();
						}
				}
		}
}
