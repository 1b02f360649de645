/*
 * Blazor page, restricted by an authorization policy, that shows the latest gateway job actions
 * for the current tenant in a grid with search, Excel export and copy options. GetData fills Logs
 * from the database service, reports failures through MessageService and the logger, and always
 * ends with Loaded set to true. RefreshData clears Loaded and requests a render before reloading
 * through GetData. The grid event handlers only write their arguments to the console.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Layout;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Status;
using valdetor.Shared.Services;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using valdetor.Studio.Shared.Pages.Admin.ActionLogs;

namespace valdetor.Studio.Shared.Pages.DataExtraction;

[Authorize(Policy = "AuditLogViewPolicy")]
[Layout(typeof(ValdetorLayout))]
public partial class GatewayActionLog : ComponentBase
{
    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required IConfiguration Configurations { get; set; }

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required ILogger<ActionAuditLogs> Log { get; set; }

    public List<string> Tools { get; private set; } = new List<string>();
    public List<string> ContextMenu { get; private set; } = new List<string>();
    /// <summary>
    /// Null until GetData first runs; from then on it holds an array, empty when loading fails.
    /// </summary>
    public TblGatewayJobAction[] Logs { get; private set; }
    public bool Loaded { get; private set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    protected override void OnInitialized()
    {
        Loaded = true;
        Tools = new List<string> { "Search", "ExcelExport" };
        ContextMenu = new List<string> { "Copy" };
        // Runs synchronously, so the first render already sees either the fetched rows or an empty
        // array.
        GetData();
    }

    private void GetData()
    {
        try
        {
            // Reset before any check so the null-database return and the exception path both leave
            // an empty grid instead of earlier rows.
            Logs = Array.Empty<TblGatewayJobAction>();
            if (DbService.Database == null)
            {
                Log.LogError($"{this.GetType().Name}::{MethodBase.GetCurrentMethod()} - DbService.Database is null");
                MessageService.ShowError("Database has not been initialized");
                return;
            }
            
            // Passes the current tenant id and a count of 1000.
            Logs = DbService.Database.GatewayJobActions.GetLatest(
                ApplicationState.GetCurrentTenantId(), 1000);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex);
        }
        finally
        {
            // Runs on success, on the early return and after an exception, so no path leaves
            // Loaded false.
            Loaded = true;
        }
    }

    private void HandleCellSelection(CellSelectionResult<TblActionlog> args)
    {
        Console.WriteLine($"{args.RowData.SessionId} - {args.RowData.ActionlogId} Value: {args.Value}");
    }

    private void HandleRowSelection(RowSelectionResult<TblActionlog> args)
    {
        Console.WriteLine($"{args.RowData.SessionId}");
    }

    private void HandleSortColumn((string, ESuperDataGridSortOrder, Guid) args)
    {
        Console.WriteLine($"{args.Item3} - {args.Item1} Order: {args.Item2}");
    }

    private void HandleColumnSelected((string, bool) args)
    {
        Console.WriteLine($"Column: {args.Item1} | State: {args.Item2}");
    }

    private void RefreshData()
    {
        // Clearing Loaded and calling StateHasChanged lets the page show its loading state before
        // the synchronous reload; the second call renders the result.
        Loaded = false;
        StateHasChanged();
        Console.WriteLine("Loading");
        var stopWatch = new System.Diagnostics.Stopwatch();
        stopWatch.Start();
        GetData();
        StateHasChanged();
    }
}
