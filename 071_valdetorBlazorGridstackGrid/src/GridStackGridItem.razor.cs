/*
 * Blazor component for one grid cell. On initialization it requires both its Item and the
 * cascading Grid, copies the item's Id, fills in the item's GridId if it is empty, and stores
 * itself on the item. If the grid is already Ready at first render, it asks the grid to make its
 * element a widget. RefreshPanel replaces the content and re-renders twice around the Refresh
 * flag.
 */
using valdetor.Blazor.Gridstack.Grid;
using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.Gridstack.Grid
{
	public partial class GridStackGridItem : ComponentBase
	{
		[Parameter] public RenderFragment? ChildContent { get; set; }
		[Parameter] public GridItem? Item { get; set; }
		[CascadingParameter] public GridStackGrid? Grid { get; set; }
		[Parameter] public string? AdditionalClass { get; set; }

		public bool Hidden { get; set; }

		public ElementReference Element { get; set; }

		public Guid Id { get; set; }
		public bool Refresh { get; set; } = false;

		protected override void OnInitialized()
		{
			ArgumentNullException.ThrowIfNull ( Item, nameof ( Item ) );
			ArgumentNullException.ThrowIfNull ( Grid, nameof(Grid) );
			Id = Item.Options.Id;
			if ( Item.Options.GridId == Guid.Empty )
				Item.Options.GridId = Grid.GridId;
			Item.ComponentRef = this;
			Hidden = true;
		}

		protected override async Task OnAfterRenderAsync ( bool firstRender )
		{
			if (firstRender && Grid.Ready )
			{
				await Grid.MakeWidget ( Item );
			}
		}

		/// <summary>
		/// Refresh a panel within the grid by briefly removing its content and rendering it again.
		/// </summary>
		public async Task RefreshPanel ( RenderFragment content )
		{
			Item.Content = content;
			Refresh = true;
			// The short delays yield between steps, so one render can see Refresh as true and a
			// later one as false.
			await Task.Delay ( 1 );
			await InvokeAsync ( StateHasChanged );
			Refresh = false;
			await Task.Delay ( 1 );
			await InvokeAsync ( StateHasChanged );
		}

	}
}
