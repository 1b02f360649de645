/*
 * Shows an export button only to users who meet the ExportDataPolicy authorization policy. On
 * click, it writes the case view to CSV bytes and passes them to OnExport. Errors from the export
 * go to OnException instead of propagating. The Downloading flag is set around the work, with a
 * re-render before and after.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.Studio.ShowDataGrid.SuperEvent;

public class SuperEventGridExportButton : ComponentBase
{
    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    /// <summary>
    ///     The byte array of the linked case view exported.
    /// </summary>
    [Parameter]
    public EventCallback<byte[]> OnExport { get; set; }

    [Parameter]
    public SuperCaseView CaseView { get; set; }
    
    private bool Downloading { get; set; } = false;

    /// <summary>
    /// Triggered by the inner button's OnExport, but its byte array argument is not used; the bytes
    /// come from CaseView. With no CaseView, nothing is exported and no callback fires.
    /// </summary>
    private async Task HandleExportGridData()
    {
        Downloading = true;

        // The one-millisecond delay yields, so the re-render showing Downloading can happen before
        // the CSV work starts.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        try
        {
            if (CaseView != null)
            {
                var csvFileData = await new CsvHelper().WriteToCsvMemoryArrayAsync(CaseView, CancellationToken.None);
                await OnExport.InvokeAsync(csvFileData);
            }
        }
        catch (Exception ex)
        {
            await OnException.InvokeAsync(ex);
        }

        // Reached after both a successful export and a handled error, so the flag is cleared in
        // either case.
        Downloading = false;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddComponentParameter(1, "Policy", "ExportDataPolicy");
        // No NotAuthorized fragment is given, so users outside the policy see nothing here.
        builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
        {
            authorizedBuilder.OpenComponent<GridExportButton>(3);
            authorizedBuilder.AddComponentParameter(4, "OnException", EventCallback.Factory.Create<Exception>(this, OnException));
            authorizedBuilder.AddComponentParameter(5, "OnExport", EventCallback.Factory.Create<byte[]>(this, HandleExportGridData));
            authorizedBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
