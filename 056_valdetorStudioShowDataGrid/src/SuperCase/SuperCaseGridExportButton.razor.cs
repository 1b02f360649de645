/*
 * Wraps the shared grid export button in an authorization check. On click it writes the current
 * case view to CSV bytes and passes them to OnExport, and it reports failures through OnException.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Grid.SuperDataTable;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.ShowDataGrid.SuperCase
{
    public class SuperCaseGridExportButton : ComponentBase
    {
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]
        public EventCallback<byte[]> OnExport { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        private bool Downloading { get; set; }

        private async Task HandleExportGridData()
        {
            // Setting the flag, yielding for one millisecond and requesting a render lets the UI
            // update before the CSV write, which is not awaited, runs.
            Downloading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            try
            {
                // With no CaseView, nothing is written and OnExport is not raised.
                if (CaseView != null)
                {
                    var outputStream = CsvHelper.WriteCaseRowsToCsvMemoryArray(CaseView, false);
                    await OnExport.InvokeAsync(outputStream);
                }
            }
            catch (Exception ex)
            {
                await OnException.InvokeAsync(ex);
            }
            // This line is reached after a caught failure as well as after success, so the flag is
            // cleared in both cases.
            Downloading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "ExportDataPolicy");
            // Only users who satisfy ExportDataPolicy see the button; others get no content.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
            {
                authorizedBuilder.OpenComponent<GridExportButton>(3);
                authorizedBuilder.AddComponentParameter(4, "OnException", EventCallback.Factory.Create<Exception>(this, OnException));
                // HandleExportGridData takes no argument, so it ignores the byte array from the
                // inner button and builds its own.
                authorizedBuilder.AddComponentParameter(5, "OnExport", EventCallback.Factory.Create<byte[]>(this, HandleExportGridData));
                authorizedBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
