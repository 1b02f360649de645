/*
 * Wraps a generic single-select dropdown so that it works on one SuperColumn chosen by column
 * name. The name is resolved to a column on initialization and on each Refresh. A name with no
 * matching column is represented by a synthetic column that is appended to the items. A choice
 * made in the inner dropdown is passed on as the column and then as its ColumnName.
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
		public class ValdetorDropdownAttributesSingle: ComponentBase
		{
				[Parameter]
				public List<SuperColumn> Items { get; set; }

				/// <summary>
				/// Set only by SetSelectedColumns. A choice made in the child is reported through
				/// the callbacks and does not change this value.
				/// </summary>
				private SuperColumn SelectedItem { get; set; }

				[Parameter]
				public string SelectedItemName { get; set; }

				[Parameter]
				public string LabelText { get; set; }
				
				[Parameter]
				public EventCallback<SuperColumn> SelectedItemChanged { get; set; }

				[Parameter]
				public EventCallback<SuperColumn> OnSelectedItemChanged { get; set; }

				[Parameter]
				public EventCallback<string> SelectedItemNameChanged { get; set; }

				[Parameter]
				public EventCallback<string> OnSelectedItemNameChanged { get; set; }

				[Parameter]
				public EventCallback<Exception> OnException { get; set; }

				[Parameter]
				public bool AllowNulls { get; set; } = false;

				public bool Refreshing { get; private set; } = false;

				protected override void OnInitialized()
				{
						SetSelectedColumns();
				}
				private void SetSelectedColumns()
				{
						// A null or empty name clears the selection and leaves Items untouched.
						if (!String.IsNullOrEmpty(SelectedItemName))
						{
								SelectedItem = Items?.FirstOrDefault(x => x.ColumnName == SelectedItemName);
								if (SelectedItem == null)
								{
										// If there is no selected item we have to add one to the list because otherwise the drop down will not display it.
										SelectedItem = new SuperColumn
										{
												ColumnName = SelectedItemName,
												DisplayName = SelectedItemName
										};
										// This copies into a new list, so the parent's list
										// instance is not modified. For example, Items [A] with
										// name "B" becomes [A, B], where B has ColumnName and
										// DisplayName "B". Calling Refresh again finds B in the
										// copy and does not add a second one.
										Items = new List<SuperColumn>(Items ?? Enumerable.Empty<SuperColumn>()) { SelectedItem };
								}
						}
						else
						{
								SelectedItem = null;
						}
				}
				private async Task HandleOnSelectionChanged(SuperColumn value)
				{
						await SelectedItemChanged.InvokeAsync(value);
						await OnSelectedItemChanged.InvokeAsync(value);
						await HandleOnSelectionNameChanged(value);
				}
				/// <summary>
				/// A null selection sends null to both name callbacks.
				/// </summary>
				private async Task HandleOnSelectionNameChanged(SuperColumn value)
				{
						await SelectedItemNameChanged.InvokeAsync(value?.ColumnName);
						await OnSelectedItemNameChanged.InvokeAsync(value?.ColumnName);
				}

				/// <summary>
				/// Setting Refreshing makes the first render drop the child. The second render
				/// rebuilds it from the recomputed SelectedItem and Items. The short delays yield
				/// so that each render happens before the next state change.
				/// </summary>
				public async Task Refresh()
				{
						Refreshing = true;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
						SetSelectedColumns();
						Refreshing = false;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
				}

				protected override void BuildRenderTree(RenderTreeBuilder builder)
				{
						if (!Refreshing)
						{
								// Unlike the multi-select wrapper, this binds no ItemsChanged or
								// SelectedItemChanged back from the child.
								builder.OpenComponent<ValdetorDropdownObjectSingle<SuperColumn>>(0);
								builder.AddComponentParameter(1, "Items", Items);
								builder.AddComponentParameter(2, "LabelText", LabelText);
								builder.AddComponentParameter(3, "AllowNulls", AllowNulls);
								builder.AddComponentParameter(4, "SelectedItem", SelectedItem);
								builder.AddComponentParameter(5, "DisplayNameFieldSelector", new Func<SuperColumn, string>(x => x?.DisplayName));
								builder.AddComponentParameter(6, "OnSelectedItemChanged",
										EventCallback.Factory.Create<SuperColumn>(this, async selection => await HandleOnSelectionChanged(selection)));
								builder.AddComponentParameter(7, "OnException",
										EventCallback.Factory.Create<Exception>(this, async exception => await OnException.InvokeAsync(exception)));
								builder.CloseComponent();
						}
				}
		}
}
