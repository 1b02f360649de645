/*
 * Blazor component that drives a JavaScript gridstack grid through a GridStackInterop helper,
 * always addressing it by the container element. On first render it creates a .NET object
 * reference, has the interop initialize the grid with the options and that reference, then marks
 * itself Ready and raises OnGridLoaded. The item methods turn a GridItem into a "grid-item-{Id}"
 * element id and pass it to the interop. JavaScript reports changes back through the two
 * JSInvokable methods, which forward them to the parent's callbacks. Disposal releases the object
 * reference and the interop.
 */
using valdetor.Blazor.Gridstack.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace valdetor.Blazor.Gridstack.Grid
{
	public partial class GridStackGrid : ComponentBase, IAsyncDisposable
	{
		private DotNetObjectReference<GridStackGrid>? ObjectReference;

		[Inject] public required IJSRuntime JSRuntime { get; set; }

		[Inject] public required NavigationManager Navigator { get; set; }

		[Parameter] public List<GridItem>? GridItems { get; set; }
		[Parameter] public string? ProductVersion { get; set; }
		[Parameter] public string? AdditionalPanelClass { get; set; }
		
		[Parameter] public EventCallback<List<GridItemOptions>> OnItemsChanged { get; set; }
		
		[Parameter] public EventCallback<GridItemOptions> OnItemSizeChanged { get; set; }

		[Parameter] public EventCallback OnGridLoaded { get; set; }

        [Parameter] public GridOptions? Options { get; set; }

        public bool Ready { get; set; } = false;

		public bool ForceRender { get; set; } = true;

		public bool ShowUI { get; private set; } = false;

		public GridStackInterop? GridStackInteroper { get; private set; } = null;

		public Guid GridId { get; set; }

		public ElementReference GridContainer { get; set; }

		protected override void OnInitialized()
		{
			// GridContainer is not yet assigned here, because element references are filled in
			// only after rendering, so every later interop call passes it again.
			GridStackInteroper = new GridStackInterop(JSRuntime, Navigator, ProductVersion, GridContainer);
			GridId = Guid.NewGuid();
			if (GridItems == null)
				GridItems = new List<GridItem>();
		}

    
    protected override async Task OnAfterRenderAsync( bool firstRender )
		{
			if ( firstRender )
			{
				// Created before RenderGrid because initialization hands this reference to
				// JavaScript, which uses it to call OnGridItemsChanged and OnGridItemResized.
				ObjectReference = DotNetObjectReference.Create ( this );
				await RenderGrid();
        // Items that first render after this point call MakeWidget themselves, because
        // GridStackGridItem checks Ready. Items rendered earlier skip that call.
        Ready = true;
        ShowUI = true;
				await OnGridLoaded.InvokeAsync(EventCallback.Empty);
			}
		}

		public async Task MakeWidget ( GridItem gridItem )
		{
			await GridStackInteroper.MakeWidget($"grid-item-{gridItem.Options.Id}", GridContainer );
		}

		public async Task RenderGrid()
		{
			ForceRender = false;
      // A null Options falls back to the GridOptions defaults. The new instance is stored, so
      // Options holds it afterwards.
      if ( Options == null )
        Options = new GridOptions ();
      await GridStackInteroper.RenderGrid("initGrid", GridContainer, Options, ObjectReference);
    }

		public async Task SetStaticMode ( bool editMode )
		{
			await GridStackInteroper.SetStaticMode ( editMode, GridContainer );
		}

		internal async Task UpdateItem ( GridItem gridItem )
		{
			await GridStackInteroper.UpdateItem($"grid-item-{gridItem.Options.Id}", GridContainer);
		}

		internal async Task UpdateGrid ( IEnumerable<GridItem> items )
		{
			// Turns the items into the same "grid-item-{Id}" element ids that MakeWidget and
			// RemoveItem use. For example, an item with Id 1b2c… becomes "grid-item-1b2c…".
			var gridItems = items.Select ( x => $"grid-item-{x.Options.Id}" ).ToList ();
			await GridStackInteroper.UpdateGrid (gridItems, GridContainer );
		}

		public async Task RemoveItem ( GridItem gridItem )
		{
			await GridStackInteroper.RemoveWidget($"grid-item-{gridItem.Options.Id}", GridContainer );
		}

		[JSInvokable]
		public async Task OnGridItemsChanged ( List<GridItemOptions> items )
		{
			await OnItemsChanged.InvokeAsync ( items );
		}

		[JSInvokable]
		public async Task OnGridItemResized ( GridItemOptions item )
		{
			await OnItemSizeChanged.InvokeAsync ( item );
		}


    async ValueTask IAsyncDisposable.DisposeAsync()
    {
      // JSDisconnectedException is matched by type name and ignored, because the JavaScript side
      // may already be gone during teardown. Other exceptions still propagate.
      try
      {
        ObjectReference?.Dispose();
        if (GridStackInteroper != null)
          await GridStackInteroper.DisposeAsync();
      }
			catch ( Exception ex ) when ( ex.GetType().Name == "JSDisconnectedException" )
			{
        // Swallow this one ...
        // https://github.com/dotnet/aspnetcore/issues/43101
			}
    }
  }
}
