using System;
using System.Threading.Tasks;
using valdetor.Super.Components.Grid;
using Microsoft.AspNetCore.Components;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
	public partial class GridExportButton : ComponentBase
	{
		/// <summary>
		/// Fires when an Error occures while exporting grid
		/// </summary>
		[Parameter]
		public EventCallback<Exception> OnException { get; set; }

		/// <summary>
		/// Fires when a user clicks on export button which requires binary of the grid
		/// </summary>
		[Parameter]
		public EventCallback<byte[]> OnExport { get; set; }

		[Parameter]
		public string ButtonText { get; set; }

		private bool Downloading { get; set; } = false;

		private async Task HandleExportGridData()
		{
			// The spinner is rendered before the export is awaited, so it shows while the export
			// runs.
			Downloading = true;
			await InvokeAsync(StateHasChanged);
			try
			{
				await OnExport.InvokeAsync();
			}
			catch (Exception ex)
			{
				// Exceptions from OnExport are passed to OnException instead of propagating, so
				// Downloading is reset either way.
				await OnException.InvokeAsync(ex);
			}
			Downloading = false;
			await InvokeAsync(StateHasChanged);
		}
	}
}
