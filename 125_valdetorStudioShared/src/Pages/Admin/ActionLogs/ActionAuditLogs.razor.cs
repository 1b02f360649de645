/*
 * Shows a date-filtered list of action audit log rows for the current tenant in a data grid.
 * OnInitialized sets a default range covering the last seven days and an empty list, and nothing
 * is fetched until the Query button runs QueryActionLogs. That method loads rows from the database
 * service, sorts them newest first, and switches Loaded off and on so the render shows a loading
 * component while the query runs. The render tree is built by hand. The two date inputs bind
 * two-way to StartDate and EndDate, and most grid columns come from property expressions passed
 * through AddColumn. The start column is formatted in the tenant's culture.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Helpers;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Status;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Pages.Admin.ActionLogs;

[Authorize(Policy = "AuditLogViewPolicy")]
[Layout(typeof(ValdetorLayout))]
[Route("/auditlogs")]
public class ActionAuditLogs : ComponentBase
    {
    private const string InputClass = "tw-bg-background tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";
    private const string LabelClass = "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext";
    /// <summary>
    /// Used both to write each input's value and to parse it back on change, so the two directions
    /// agree. This is the format an HTML date input reports.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";

    /// <summary>
    /// Replaced on a successful query and cleared when the repository returns null. It is left
    /// holding the previous results when the query throws.
    /// </summary>
    public List<TblActionlog> Logs { get; private set; } = new();

    [Inject] public required ValdetorDbService DbService { get; set; }
    [Inject] public required IConfiguration Configurations { get; set; }
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
    /// <summary>
    /// False only while QueryActionLogs is running. During that time the Query button is disabled
    /// and the grid is replaced by the loading component.
    /// </summary>
    public bool Loaded { get; private set; }

    [Inject] public required ILogger<ActionAuditLogs> Log { get; set; }
    [Inject] public required MessageService MessageService { get; set; }
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Only the date part reaches the query, through DateOnly.FromDateTime, so any time of day is
    /// dropped.
    /// </summary>
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }

    protected override void OnInitialized()
        {
        // Starting as true makes the first render show an empty grid rather than the loading
        // component.
        Loaded = true;
        Tools = new List<string>() {
            "Search",
            "ExcelExport"
            };
        ContextMenu = new List<string>
            {
                "Copy"
            };
        // The defaults are UTC-based. For example, if UtcNow falls on day 10 of a month, StartDate
        // falls on day 3 at the same time of day.
        EndDate = DateTime.UtcNow;
        StartDate = EndDate.AddDays(-7);
        // Start with empty list - user must click Query to load data
        Logs = new List<TblActionlog>();
        }

    private async Task QueryActionLogs()
        {
        // Flipping Loaded and rendering before any await disables the button and shows the loading
        // component immediately.
        Loaded = false;
        StateHasChanged();
        // Yields so that render goes out even when the query completes without yielding (SQLite),
        // which otherwise keeps the old grid and its empty rows.
        await Task.Delay(1);
        Console.WriteLine("Loading");
        // Used only to report the elapsed time to the console in the finally block.
        var s = new System.Diagnostics.Stopwatch();
        s.Start();
        try
            {
            // Rows are limited to the current tenant name from the cascading application state as
            // well as to the two dates.
            var logs = await DbService.Database.ActionLogs
                .GetAllWithinDateRangeAsync(DateOnly.FromDateTime(StartDate), DateOnly.FromDateTime(EndDate), ApplicationState.GetCurrentTenantName());
            // Sorts by date and then by time, both descending. Because StartTime is nullable and
            // nulls compare lowest, rows with no time come last within their date.
            if (logs != null)
                Logs = logs.OrderByDescending(p => p.StartDate).ThenByDescending(p=>p.StartTime).ToList();
            else
                Logs.Clear();
            }
        catch (Exception ex)
            {
            // The error is logged and shown to the user. Logs is not touched here, so the grid
            // redisplays whatever the last successful query returned.
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex);
            }
        finally
            {
            // Runs on both success and failure, so Loaded is always restored and the Query button
            // becomes usable again.
            var elapsed = s.ElapsedMilliseconds;
            s.Reset();
            Loaded = true;
            StateHasChanged();
            Console.WriteLine($"Loaded - {Logs.Count()} Records in {elapsed} ms.");
            }
        }

    /// <summary>
    /// Reached from the grid's OnCellClicked callback, and only writes the clicked row's ids and
    /// value to the console.
    /// </summary>
    private void HandleCellSelection(CellSelectionResult<TblActionlog> args)
        {
        Console.WriteLine($"{args.RowData.SessionId} - {args.RowData.ActionlogId} Value: {args.Value}");
        }


    /// <summary>
    /// Reached from the grid's OnRowClicked callback, and only writes the session id to the
    /// console.
    /// </summary>
    private void HandleRowSelection(RowSelectionResult<TblActionlog> args)
        {
        Console.WriteLine($"{args.RowData.SessionId}");
        }

    public List<string> Tools { get; private set; } = new List<string>();

    public List<string> ContextMenu { get; private set; } = new List<string>();

    /// <summary>
    /// Reached from the grid's OnSortColumnClicked callback. It only logs the event.
    /// </summary>
    private void HandleSortColumn((string PropertyName, ESuperDataGridSortOrder SortOrder, Guid CorrelationId) args)
        {
        Console.WriteLine($"{args.CorrelationId} - {args.PropertyName} Order: {args.SortOrder}");
        }

    /// <summary>
    /// Reached from the grid's OnColumnClicked callback. It only logs the column name and its
    /// state.
    /// </summary>
    private void HandleColumnSelected((string ColumnName, bool State) args)
        {
        Console.WriteLine($"Column: {args.ColumnName} | State: {args.State}");
        }

    /// <summary>
    /// Builds a lambda of the form x =&gt; (object)x.PropertyName. The Convert step boxes
    /// value-type properties so that every property fits Func&lt;T, object&gt;. Expression.Property
    /// throws ArgumentException when T has no property with that name.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<T, object>> GetPropertySelector<T>(string propertyName)
        {
        // Parameter (e.g., x => ...)
        var parameter = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");

        // Access the property: x.PropertyName
        var property = System.Linq.Expressions.Expression.Property(parameter, propertyName);

        // Convert the property to object type
        var converted = System.Linq.Expressions.Expression.Convert(property, typeof(object));

        // Create the lambda expression: x => x.PropertyName
        return System.Linq.Expressions.Expression.Lambda<Func<T, object>>(converted, parameter);
        }

    /// <summary>
    /// Falls back to en-US when ApplicationState is null or it returns no tenant id.
    /// CultureInfo.GetCultureInfo throws if the tenant's format code is not a known culture name.
    /// </summary>
    private string FormatStartDateTime(DateOnly startDate, TimeOnly? startTime)
        {
        // Get tenant's date/time format preference
        var tenantId = ApplicationState?.GetCurrentTenantId();
        var culture = CultureInfo.GetCultureInfo(tenantId.HasValue
            ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
            : "en-US");

        // Format date and time according to tenant preference
        var datePart = startDate.ToString("d", culture); // Short date format (e.g., 07/27/2025 or 27-07-2025)
        var timePart = startTime?.ToString("t", culture) ?? ""; // Short time format (e.g., 9:30 AM or 09:30)
        var fullDateTime = $"{datePart} {timePart}";
        // When startTime is null the interpolated string ends in a space, and Trim removes it so
        // only the date is shown.
        return fullDateTime.Trim();
        }

    /// <summary>
    /// Sequence numbers are fixed literals that must stay unique and stable across renders so the
    /// diff can match frames. The column fragment continues the numbering, and each AddColumn call
    /// uses its number and the next one, which is why those calls step by 3. Any new element needs
    /// an unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col");

        // Header
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-pt-8 tw-max-w-screen-2xl tw-mx-auto tw-flex-shrink-0 tw-w-full");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-4");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext tw-truncate");
        builder.AddContent(10, L["Admin.AuditLogs.Title"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n    ");

        // Date range and query button
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-justify-between tw-max-w-screen-2xl tw-mx-auto tw-flex-shrink-0 tw-w-full tw-pt-8");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tw-flex tw-space-x-4");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "form-group tw-w-full");
        builder.OpenElement(18, "label");
        builder.AddAttribute(19, "class", LabelClass);
        builder.AddAttribute(20, "for", "startDate");
        builder.AddContent(21, L["Admin.AuditLogs.StartDate"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n                ");
        builder.OpenElement(23, "input");
        builder.AddAttribute(24, "id", "startDate");
        builder.AddAttribute(25, "class", InputClass);
        builder.AddAttribute(26, "type", "date");
        builder.AddAttribute(27, "placeholder", "Enter start date");
        // The value attribute is written in the invariant yyyy-MM-dd format, for example a
        // StartDate on day 3 renders as a date string with day 03.
        builder.AddAttribute(28, "value", BindConverter.FormatValue(StartDate, DateFormat, CultureInfo.InvariantCulture));
        // The binder parses the changed text with the same format and culture and assigns the
        // result back to StartDate.
        builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, value => StartDate = value, StartDate, DateFormat, CultureInfo.InvariantCulture));
        // Marks value as updated by the browser, so the renderer keeps its copy in step with what
        // the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n            ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "form-group tw-w-full");
        builder.OpenElement(33, "label");
        builder.AddAttribute(34, "class", LabelClass);
        builder.AddAttribute(35, "for", "endDate");
        builder.AddContent(36, L["Admin.AuditLogs.EndDate"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n                ");
        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "id", "endDate");
        builder.AddAttribute(40, "class", InputClass);
        builder.AddAttribute(41, "type", "date");
        builder.AddAttribute(42, "placeholder", "Enter end date");
        builder.AddAttribute(43, "value", BindConverter.FormatValue(EndDate, DateFormat, CultureInfo.InvariantCulture));
        // Mirrors the start-date binding, assigning the parsed text to EndDate.
        builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => EndDate = value, EndDate, DateFormat, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\r\n\r\n        ");

        builder.OpenElement(46, "div");
        builder.OpenComponent<SuperButton>(47);
        // An EventCallback targeting this component triggers a re-render after QueryActionLogs
        // completes, in addition to its own StateHasChanged calls.
        builder.AddComponentParameter(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QueryActionLogs));
        // Disabling the button while a query runs prevents a second overlapping query from
        // starting.
        builder.AddComponentParameter(49, "Disabled", !Loaded);
        builder.AddAttribute(50, "ChildContent", (RenderFragment)(content => content.AddContent(51, L["Admin.AuditLogs.Query"].Value)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\r\n\r\n    ");

        // Grid
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "tw-py-4 tw-w-full tw-max-w-screen-2xl tw-mx-auto tw-flex tw-h-full tw-items-center tw-justify-center tw-overflow-hidden");
        // While Loaded is false the loading component is rendered instead of the grid, which drops
        // the old grid and its rows.
        if (Loaded && Logs != null)
            {
            builder.OpenComponent<SuperDataGrid<TblActionlog>>(55);
            // The list instance itself is handed to the grid, cast to ICollection, and a new list
            // is assigned after each successful query.
            builder.AddComponentParameter(56, "Items", (ICollection<TblActionlog>)Logs);
            builder.AddComponentParameter(57, "GridSelectionMode", ESuperDataGridSelectionMode.Row);
            builder.AddComponentParameter(58, "GridDataType", ESuperDataGridType.Object);
            builder.AddComponentParameter(59, "OnRowClicked", EventCallback.Factory.Create<RowSelectionResult<TblActionlog>>(this, HandleRowSelection));
            builder.AddComponentParameter(60, "OnCellClicked", EventCallback.Factory.Create<CellSelectionResult<TblActionlog>>(this, HandleCellSelection));
            builder.AddComponentParameter(61, "OnSortColumnClicked", EventCallback.Factory.Create<(string, ESuperDataGridSortOrder, Guid)>(this, HandleSortColumn));
            builder.AddComponentParameter(62, "OnColumnClicked", EventCallback.Factory.Create<(string, bool)>(this, HandleColumnSelected));
            builder.AddComponentParameter(63, "AllowSorting", true);
            builder.AddComponentParameter(64, "AllowFiltering", true);
            builder.AddComponentParameter(65, "AllowColumnSelection", true);
            builder.AddComponentParameter(66, "AllowCellSelection", true);
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(columns =>
                {
                AddColumn(columns, 68, x => x.SessionId);
                AddColumn(columns, 71, x => x.ActivityName);
                AddColumn(columns, 74, x => x.ActivityDetails);

                // This column is built by hand rather than through AddColumn so it can render the
                // combined date and time. It names StartDate as its column for the grid.
                columns.OpenComponent<SuperDataGridColumn<TblActionlog>>(77);
                columns.AddComponentParameter(78, "Title", L["Admin.AuditLogs.StartTime"].Value);
                columns.AddComponentParameter(79, "ColumnName", "StartDate");
                // Each cell calls FormatStartDateTime with the row's date and optional time.
                columns.AddAttribute(80, "ChildContent", (RenderFragment<TblActionlog>)(actionLogItem => cell =>
                    cell.AddContent(81, FormatStartDateTime(actionLogItem.StartDate, actionLogItem.StartTime))));
                columns.CloseComponent();

                AddColumn(columns, 83, x => x.EntityType);
                AddColumn(columns, 86, x => x.EntityName);
                AddColumn(columns, 89, x => x.TenantName);
                AddColumn(columns, 92, x => x.UserEmail);
                AddColumn(columns, 95, x => x.ApplicationLayer);
                AddColumn(columns, 98, x => x.Source);
                AddColumn(columns, 101, x => x.CustomValues);
                AddColumn(columns, 104, x => x.Outcome);
                }));
            builder.CloseComponent();
            }
        else
            {
            builder.OpenComponent<SuperLoadingComponent>(106);
            builder.AddComponentParameter(107, "Text", L["Common.Loading"].Value);
            builder.CloseComponent();
            }
        builder.CloseElement();
        builder.CloseElement();
        }

    /// <summary>
    /// Opens one grid column whose only parameter is the property expression. It uses sequence and
    /// sequence + 1, so a caller must leave both numbers free.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, int sequence, Expression<Func<TblActionlog, object>> expression)
        {
        builder.OpenComponent<SuperDataGridColumn<TblActionlog>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Expression", expression);
        builder.CloseComponent();
        }
    }
