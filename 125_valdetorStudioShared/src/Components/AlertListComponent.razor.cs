/*
 * Shows a dialog listing every alert block found across all notebooks of all investigations in the
 * current project, as a sortable grid with importance bars and triggered markers. After the first
 * render, or whenever a filter toggle sets RefreshGrid, OnAfterRenderAsync reloads the blocks off
 * the render thread and SetData rebuilds the DataTable the grid binds to from the list
 * FilterAlerts produced. FilterAlerts narrows that list to the triggered or untriggered sets the
 * buttons select. Clicking a row's link publishes an event to open the block's notebook read-only.
 * The share button creates a short link and shows it in a second dialog with a copy action.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using valdetor.Shared.Models;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.Super.Components.Toast;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Blazor.Grid.DataTable;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Resources;
using System.Data;
using System.Reflection;
using valdetor.Engine.Project;
using valdetor.SuperLogging;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Components;

/// <summary>
/// Builds its markup in BuildRenderTree rather than from a template, so every render reads the
/// state properties below afresh; the handlers only change that state and ask for a re-render.
/// </summary>
public class AlertListComponent: ComponentBase
{
    [Inject]
    public required ILogger<AlertListComponent> Log { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required NavigationManager Navigator { get; set; }

    [Inject]
    public required ClipboardService Clipboard { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required ActionLogScopedService ActionLogScoped { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Supplies the current project for loading and notebook lookup, and the user and tenant ids
    /// used when building a share link.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Passed straight through to the outer SuperDialog, so the parent decides whether the alert
    /// list is visible.
    /// </summary>
    [Parameter]
    public bool IsDialogShown { get; set; }

    /// <summary>
    /// Wrapped in a new callback bound to this component and handed to the outer dialog as its
    /// close handler.
    /// </summary>
    [Parameter]
    public EventCallback OnCloseDialog { get; set; }

    [Parameter]
    public List<TblEntityGroup>? EntityGroups { get; set; }
    /// <summary>
    /// Unfiltered alert list from the last load, newest triggered date first; FilterAlerts copies
    /// from it and HandleOnLinkClick looks up clicked rows in it.
    /// </summary>
    public List<AlertBlockView>? BlockList { get; set; }
    /// <summary>
    /// Starts true so the first render shows the spinner until the first load finishes; the filter
    /// toggles set it back to true until the reload completes.
    /// </summary>
    public bool IsLoading { get; private set; } = true;
    public bool ShowMoreDetails { get; private set; } = false;
    /// <summary>
    /// Both counters are computed over all alert blocks before filtering, so the numbers on the
    /// buttons do not change when a filter is toggled.
    /// </summary>
    private int TriggeredCount { get; set; }
    private int UntriggeredCount { get; set; }

    #region DataTableGrid

    public ValdetorDataTableGrid? DataTableGridRef { get; set; }

    /// <summary>
    /// Rebuilt from FilteredList by SetData and replaced by the grid's sorted table in
    /// HandleOnSorted, so its row order matches the order shown on screen.
    /// </summary>
    public DataTable? GridData { get; set; }

    /// <summary>
    /// Names the columns the grid renders as clickable links; clicks on them reach
    /// HandleOnLinkClick.
    /// </summary>
    public List<string>? LinkColumn { get; private set; }

    #endregion DataTableGrid

    #region BtnFilter

    /// <summary>
    /// When false, FilterAlerts removes every triggered alert from the grid.
    /// </summary>
    private bool ShowTriggered { get; set; }
    /// <summary>
    /// Spliced into tw-text- and tw-border- class names on the Triggered button, so the value must
    /// form valid class suffixes.
    /// </summary>
    public string? TriggeredCss { get; private set; }
    /// <summary>
    /// Nullable, but every read goes through GetValueOrDefault, so null behaves as false and hides
    /// untriggered alerts.
    /// </summary>
    private bool? ShowUntriggered { get; set; }
    public string? UntriggeredCss { get; private set; }

    #endregion BtnFilter

    #region ShareDialog

    /// <summary>
    /// Controls whether BuildRenderTree adds the share dialog to the tree at all.
    /// </summary>
    public bool ShareAlertsVisible { get; private set; }
    /// <summary>
    /// The alerts actually shown in the grid, a filtered copy of BlockList;
    /// SetAlertRelatedNotebooks also matches grid rows against it.
    /// </summary>
    public List<AlertBlockView>? FilteredList { get; private set; }
    /// <summary>
    /// Set by FilterAlerts after a toggle and read by OnAfterRenderAsync to decide whether to
    /// reload and rebuild the grid on the next render.
    /// </summary>
    public bool RefreshGrid { get; private set; }
    /// <summary>
    /// Short link produced by HandleOnShareClick, shown in the share dialog and copied by
    /// CopyLinkToClipboard.
    /// </summary>
    public string? AlertsLink { get; private set; }

    #endregion ShareDialog

    #region Sorting

    /// <summary>
    /// Sort state reported by the grid and passed back to it on each render, so the chosen sort
    /// survives re-renders.
    /// </summary>
    private string? SortedColumn { get; set; }
    private bool IsAsc { get; set; }

    #endregion Sorting

    #region Notebook

    /// <summary>
    /// Lazily built cache of the notebook that holds each alert in grid row order; null means it
    /// must be rebuilt before use.
    /// </summary>
    private List<BlockRelatedNotebook>? AlertRelatedNotebooks { get; set; }

    #endregion Notebook

    /// <summary>
    /// Defaults show only triggered alerts, sorted by importance descending, with the triggered
    /// button in its active style and the untriggered one outlined.
    /// </summary>
    protected override void OnInitialized()
    {
        IsLoading = true;
        ShowMoreDetails = false;
        ShowTriggered = true;
        ShowUntriggered = false;
        TriggeredCss = "snow tw-bg-danger";
        UntriggeredCss = "green-500";
        SortedColumn = "ImportanceScore";
        IsAsc = false;
        ShareAlertsVisible = false;
    }

    /// <summary>
    /// Loads only on the first render or when a filter toggle requested a refresh; other renders,
    /// such as opening the share dialog, leave the grid data alone.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender || RefreshGrid)
            {
                // Cleared before loading because the StateHasChanged at the end causes another
                // render; if it stayed true, that render would start the load again and loop.
                RefreshGrid = false;
                await Task.Run(() =>
                {
                    try
                    {
                        //Get all blocks from the entire project
                        BlockList = GetAllAlertBlocks();
                        // Filtering runs here only on the first render; after a toggle,
                        // FilterAlerts has already built FilteredList and SetData reuses it.
                        if(firstRender)
                        {
                            FilterAlerts(firstRender);
                        }

                        SetData();
                    }
                    catch (Exception ex)
                    {
                        MessageService.ShowError(ex);
                    }
                });
                // Reached even when the work inside Task.Run failed, because that exception is
                // caught and shown there, so the spinner never stays up.
                IsLoading = false;
                await Task.Delay(1);
                // OnAfterRenderAsync does not re-render by itself, so the new IsLoading and
                // GridData only appear after this explicit request made through the renderer's
                // dispatcher.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    // Set or reset datatable
    private void SetDataTable()
    {
        // A new table on every call discards the previous rows and any sort order the grid
        // applied.
        GridData = new DataTable();
        GridData.Columns.Add(new DataColumn { DataType = typeof(string), ColumnName = "AlertTitle", Caption = "Alert Title" });
        GridData.Columns.Add(new DataColumn { DataType = typeof(string), ColumnName = "AlertMessage", Caption = "Alert Message" });
        GridData.Columns.Add(new DataColumn { DataType = typeof(string), ColumnName = "ProcessName", Caption = "Process Name" });
        GridData.Columns.Add(new DataColumn { DataType = typeof(string), ColumnName = "GoToBlock", Caption = "Analysis" });
        DataColumn importanceColumn = new DataColumn { DataType = typeof(int), ColumnName = "ImportanceScore", Caption = "Importance" };
        // Flags this column for custom cell rendering; RenderColumnTemplate matches it by the name
        // "ImportanceScore".
        importanceColumn.ExtendedProperties.Add("ColumnTemplate", true);
        GridData.Columns.Add(importanceColumn);
        DataColumn triggerColumn = new DataColumn { DataType = typeof(string), ColumnName = "Triggered", Caption = "Triggered" };
        // Flags the Triggered column for custom rendering; the template turns "True" and "False"
        // into icon cells.
        triggerColumn.ExtendedProperties.Add("ColumnTemplate", true);
        GridData.Columns.Add(triggerColumn);
        GridData.Columns.Add(new DataColumn { DataType = typeof(DateTime), ColumnName = "TriggeredDate", Caption = "Triggered Date" });
        // Carries the block id needed by link clicks, by SetAlertRelatedNotebooks and by the SVG
        // gradient ids, while being flagged as hidden.
        DataColumn hidden = new DataColumn { DataType = typeof(string), ColumnName = "BlockId" };
        hidden.ExtendedProperties.Add("Hidden", true);
        GridData.Columns.Add(hidden);

    }

    // Set the values to be displayed in the DataTable
    private void SetData()
    {
        try
        {
            // Create and set the datatable
            SetDataTable();

            // With no filtered list the grid still gets a table with all columns and no rows.
            if (FilteredList != null)
            {
                // Add row for each alert block found in the project
                foreach (AlertBlockView block in FilteredList)
                {
                    // Create new row
                    DataRow dataRow = GridData!.NewRow();
                    dataRow["AlertTitle"] = block.AlertTitle;
                    dataRow["AlertMessage"] = block.AlertSystemText;
                    dataRow["ProcessName"] = block.ProcessNameText;
                    dataRow["BlockId"] = block.BlockId;
                    // The boolean lands in a string column as "True" or "False", which is the
                    // exact text RenderColumnTemplate compares against.
                    dataRow["Triggered"] = block.Triggered;
                    dataRow["TriggeredDate"] = block.TriggeredDate;
                    dataRow["GoToBlock"] = "Show Me";

                    if (block.ImportanceScore.HasValue)
                    {
                        dataRow["ImportanceScore"] = block.ImportanceScore.Value;
                    }
                    else
                    {
                        // DataRow needs DBNull for a missing value; the template then shows an
                        // empty score, which parses as nothing and gives empty bars.
                        dataRow["ImportanceScore"] = DBNull.Value;
                    }

                    GridData.Rows.Add(dataRow);
                }
            }

            // Only the Analysis column, showing "Show Me" in every row, acts as a link.
            LinkColumn = new List<string> { "GoToBlock" };
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Walks every notebook of every investigation, wraps each distinct alert block in a view with
    /// its investigation name and deep link, and returns them newest triggered date first; on any
    /// failure it shows the error and returns an empty list.
    /// </summary>
    public List<AlertBlockView> GetAllAlertBlocks()
    {
        try
        {
            // Initialize counters
            TriggeredCount = 0;
            UntriggeredCount = 0;

            // Initialize alert block lists to hold alert blocks
            List<AlertBlock>? investigationAlertBlocks = new List<AlertBlock>();
            HashSet<AlertBlockView> filteredAlertBlocks = new HashSet<AlertBlockView>();
            // Only blocks whose runtime type name is exactly AlertBlock and that are AlertBlock
            // instances are kept, so subclasses under another name are left out.
            List<AlertBlock> allAlertBlocks = new List<AlertBlock>();

            // Parse through the entire project to search for alert blocks
            foreach (ValdetorInvestigation investigation in ApplicationState.GetCurrentProject().Investigations)
            {
                // Parse through every notebook in the current investigation
                foreach (ValdetorNotebook notebook in investigation.NotebookList)
                {
                    // Check if there are any blocks in the notebook
                    if (notebook.Blocks.Any())
                    {
                        // Filter the alert blocks found in the current notebook
                        IEnumerable<AlertBlock> allInvestigationNotebookAlertBlocks = notebook.Blocks
                            .Where(b => b.GetType().Name == typeof(AlertBlock).Name)
                            .OfType<AlertBlock>();

                        // Add the blocks to the temp block list
                        allAlertBlocks.AddRange(allInvestigationNotebookAlertBlocks);
                    }
                }
            }

            // Handle all distinct blocks found
            investigationAlertBlocks = allAlertBlocks.ToHashSet().ToList();
            // The collected blocks have just been de-duplicated using the block type's equality,
            // so a block reached from two notebooks counts once; a project with no alerts returns
            // an empty list.
            if (investigationAlertBlocks.Any())
            {
                // Track triggered and untriggered
                TriggeredCount += investigationAlertBlocks.Where(b => b.Output != null).Count(b => b.Output?.AlertTriggered ?? false);
                // Blocks whose Output is null are counted in neither total, so triggered plus
                // untriggered can be less than the number of alerts listed.
                UntriggeredCount += investigationAlertBlocks.Where(b => b.Output != null).Count(b => b.Output?.AlertTriggered == false);

                // Parse through the alert blocks that have been found
                foreach (AlertBlock block in investigationAlertBlocks)
                {
                    // These throws are caught below, so one block without an investigation fails
                    // the whole load and leaves an empty list.
                    ArgumentNullException.ThrowIfNull(block, nameof(block));
                    ArgumentNullException.ThrowIfNull(block.Investigation, "block.Investigation");

                    // The view holds the investigation name and a deep link built by
                    // GenerateSourceLink, which throws if the block has no notebook.
                    AlertBlockView alertBlock = new AlertBlockView(block)
                    {
                        InvestigationName = block.Investigation.Name,
                        BlockLink = GenerateSourceLink(block)
                    };

                    // Add the block to the hashset
                    filteredAlertBlocks.Add(alertBlock);
                }
            }
            // Newest triggered alerts come first; FilterAlerts applies the same order again after
            // removing entries.
            return filteredAlertBlocks.OrderByDescending(b => b.TriggeredDate).ToList();
        }
        catch (Exception ex)
        {
            // The counters keep whatever values were set before the failure, while the returned
            // list is empty.
            MessageService.ShowError(ex);
            return new List<AlertBlockView>();
        }
    }

    private string GetBlockType(BaseBlock block)
    {
        return block.GetType().Name;
    }

    /// <summary>
    /// Builds an absolute link to a block inside its notebook's analysis page, relative to the
    /// app's base address.
    /// </summary>
    private string GenerateSourceLink(BaseBlock block)
    {
        ArgumentNullException.ThrowIfNull(block, nameof(block));
        ArgumentNullException.ThrowIfNull(block.Notebook, "block.Notebook");

        // NavigationManager.BaseUri ends with a slash, so a notebook id N and block id B give
        // BaseUri followed by analysis/N/block/B.
        return @$"{Navigator.BaseUri}analysis/{block.Notebook.NotebookId}/block/{block.BlockId}";
    }

    /// <summary>
    /// Handles clicks on link cells: finds the clicked alert by the row's hidden BlockId and, for
    /// the Analysis column, publishes an event to open that alert's notebook in a read-only dialog.
    /// </summary>
    private void HandleOnLinkClick((DataColumn, DataRow) args)
    {
        if (BlockList == null)
        {
            MessageService.ShowError("No blocks found", null);
            return;
        }

        // Check if column name is not null or has a value
        if (args.Item2 != null && args.Item1 != null)
        {
            // Throws ArgumentNullException when the row's BlockId matches no alert in BlockList;
            // the exception is not caught here.
            AlertBlockView? block = BlockList.FirstOrDefault(b => b.BlockId.Equals(args.Item2.Field<string?>("BlockId")));
            ArgumentNullException.ThrowIfNull(block, nameof(block));

            // Build the related notebooks if they are not already set
            SetAlertRelatedNotebooks();

            // Check if the notebook link is clicked
            if (args.Item1.ColumnName.Equals("GoToBlock") && AlertRelatedNotebooks != null)
            {
                // Guid.Parse throws FormatException unless the alert's BlockId is valid GUID text.
                BlockRelatedNotebook? notebook = AlertRelatedNotebooks.FirstOrDefault((n) => n.BlockId == Guid.Parse(block.BlockId));

                if (notebook != null)
                {
                    ArgumentNullException.ThrowIfNull(GridData, nameof(GridData));
                    // Sends the whole related notebook list and, as Page, the clicked row's index
                    // in the current grid table, which may have been re-sorted; the list is built
                    // in that same row order, skipping rows whose notebook cannot be found.
                    SessionBus.Publish(
                        new OpenReadOnlyNotebookDialogEvent
                        {
                            NavigateFromTitle = block.AlertTitle,
                            Notebook = notebook.RelatedNotebook,
                            EntityLinks = new List<(Engine.Blocks.EntityTypeEnum, Guid)> { new(Engine.Blocks.EntityTypeEnum.Notebook, notebook.RelatedNotebook?.NotebookId ?? Guid.Empty) },
                            Notebooks = AlertRelatedNotebooks,
                            Page = GridData.Rows.IndexOf(args.Item2)
                        });
                }
            }

            if (args.Item1.ColumnName.Equals("MoreDetails"))
            {
                ShowMoreDetails = true;
            }
        }
    }

    /// <summary>
    /// Fills the AlertRelatedNotebooks cache in grid row order, pairing each shown alert with the
    /// notebook that contains its block.
    /// </summary>
    private void SetAlertRelatedNotebooks()
    {
        ValdetorProject? project = ApplicationState.GetCurrentProject();
        // Skips the work while a cache exists; FilterAlerts and HandleOnSorted set it to null so
        // it is rebuilt in the new row order.
        if (AlertRelatedNotebooks == null)
        {
            AlertRelatedNotebooks = new List<BlockRelatedNotebook>();
            // Returning here leaves an empty cached list, which stays in use until something sets
            // the cache back to null.
            if (GridData == null)
            {
                return;
            }

            if (FilteredList == null)
            {
                return;
            }

            // Iterates GridData rather than FilteredList so the notebook order follows the grid's
            // current sort.
            foreach (DataRow row in GridData.Rows)
            {
                AlertBlockView? alert = FilteredList?.FirstOrDefault(b => b.BlockId.Equals(row.Field<string>("BlockId")));

                if (alert != null)
                {

                    Guid id = Guid.Parse(alert!.BlockId);

                    // Rows whose block has no parent notebook in the project add no entry.
                    ValdetorNotebook? notebook = project!.FindParentNotebook(id);
                    {
                        if (notebook != null)
                        {
                            AlertRelatedNotebooks.Add(new BlockRelatedNotebook
                            {
                                BlockId = Guid.Parse(alert!.BlockId),
                                BlockTitle = alert!.AlertTitle,
                                RelatedNotebook = notebook,
                                NavigationLinks = new List<(Engine.Blocks.EntityTypeEnum, Guid)> { new(EntityTypeEnum.Notebook, notebook.NotebookId) }
                            });
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flips the triggered filter, rebuilds FilteredList, shows the spinner and re-renders; the
    /// resulting OnAfterRenderAsync sees RefreshGrid, reloads and clears the spinner.
    /// </summary>
    private void HandleTriggeredToggle()
    {
        ShowTriggered = !ShowTriggered;
        // Active style "snow tw-bg-danger" produces "tw-text-snow tw-bg-danger" and
        // "tw-border-snow tw-bg-danger", white text on a danger fill; inactive "danger" gives a
        // danger-coloured outline.
        TriggeredCss = ShowTriggered ? "snow tw-bg-danger" : "danger";
        FilterAlerts();
        IsLoading = true;
        StateHasChanged();  // Trigger re-render
    }

    private void HandleUntriggeredToggle()
    {
        ShowUntriggered = !ShowUntriggered;
        // Same scheme as the triggered button, with green-500 as the outline colour when inactive.
        UntriggeredCss = ShowUntriggered.GetValueOrDefault() ? "snow tw-bg-green-500" : "green-500";
        FilterAlerts();
        IsLoading = true;
        StateHasChanged();  // Trigger re-render
    }

    /// <summary>
    /// Rebuilds FilteredList from BlockList according to both toggles and, except on the first
    /// render, requests a grid refresh.
    /// </summary>
    private void FilterAlerts(bool firstRender = false)
    {
        // Rows are about to change, so the cached notebook order would no longer match the grid.
        AlertRelatedNotebooks = null;
        FilteredList = new List<AlertBlockView>();

        if (BlockList != null)
        {
            FilteredList.AddRange(BlockList);
        }

        // Each flag removes its own set, so with both off the list ends up empty while BlockList
        // is unchanged.
        if (!ShowTriggered)
        {
            FilteredList.RemoveAll(a => a.Triggered);
        }

        if (!ShowUntriggered.GetValueOrDefault())
        {
            FilteredList.RemoveAll(a => !a.Triggered);
        }

        // Keeps newest triggered first regardless of the order BlockList held.
        FilteredList = FilteredList.OrderByDescending(a => a.TriggeredDate).ToList();
        // On the first render OnAfterRenderAsync is already rebuilding, and setting this there
        // would trigger a second load.
        RefreshGrid = !firstRender;
    }

    // This method calculates the recommendation level from the importance score
    private double CalculateRecommendationLevelFromScore(string score, double iteration)
    {
        if (double.TryParse(score, out double convertedScore))
        {
            // Each of the four bars covers 27.5 points of a 110-point scale; result is the score
            // minus the top edge of the bar for this iteration.
            double result = (convertedScore - 27.5 * (iteration + 1));
            // For score 60: bars 0 and 1 give 100; bar 2 gives 60 - 82.5 = -22.5, so (-22.5 / 27.5
            // + 1) * 100 is about 18.2; bar 3 gives -50, past a full bar, so 0.
            return result >= 0 ? 100 : Math.Abs(result) >= 27.5 ? 0 : ((result / 27.5) + 1) * 100;
        }
        // Unparseable text, including the empty text of a missing score, leaves every bar empty.
        return 0;
    }

    // This method sets the color of the importance score svg
    private string SetScoreColor(string score)
    {
        if (double.TryParse(score, out double convertedScore))
        {
            // Cases are tried in order, so exactly 0 gets the primary colour before the <= 30
            // range; negative scores fall into the first range and scores above 110 fall back to
            // primary.
            return convertedScore switch
            {
                0 => ApplicationTheme.GetHexColorFromName("primary"),
                <= 30 => "#14A4FF",
                <= 70 => "#FFD43B",
                <= 100 => "#FFA72E",
                <= 110 => ApplicationTheme.GetHexColorFromName("danger"),
                _ => ApplicationTheme.GetHexColorFromName("primary"),
            };
        }
        return ApplicationTheme.GetHexColorFromName("primary");
    }

    // This method sets the label of the importance score svg
    private string SetScoreLabel(string score)
    {
        if (double.TryParse(score, out double convertedScore))
        {
            // Same bands as SetScoreColor: 0 is Disabled, up to 30 Low, 70 Normal, 100 High, 110
            // Critical, and anything higher gets no label.
            return convertedScore switch
            {
                0 => "Disabled",
                <= 30 => "Low",
                <= 70 => "Normal",
                <= 100 => "High",
                <= 110 => "Critical",
                _ => string.Empty,
            };
        }
        return string.Empty;
    }

    // When the share icon is clicked, call handler to generate a tiny URL to share (source page will be used as a parameter for the alert list page)
    private async Task HandleOnShareClick()
    {
        // Opens an action log entry; only the error path below records an outcome for it.
        ActionLogItems? actionItems = ActionLogScoped.StartLogAction("Share", $"{MethodBase.GetCurrentMethod()}", "AlertBlock");
        try
        {
            // Create a URL and the parameters to pass into the alert list page
            TinyUrlGenerator tinyUrlGenerator = new TinyUrlGenerator(ApplicationState.GetCurrentUserId(), DbService.Database);
            // The only parameter carried by the short link is the current tenant id; the link
            // targets the alerts page.
            var parameters = new Dictionary<string, string> { { "tenantId", $"{ApplicationState.GetCurrentTenantId()}" } };
            string url = await tinyUrlGenerator.GenerateTinyLinkAsync(Navigator.BaseUri, "alerts", ETinyUrlSourceType.Alerts, parameters);
            AlertsLink = url;
            // Setting this adds the share dialog on the next render, which Blazor performs after
            // this event handler completes.
            ShareAlertsVisible = true;
        }
        catch (Exception ex)
        {
            // On failure the link is logged with the component and method name, recorded on the
            // action log entry and reported to the user, and the share dialog stays closed.
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            ActionLogScoped.OutcomeError(actionItems, ex);
            MessageService.ShowError("Error generating share link.");
        }
    }

    private void CloseShareDialog()
    {
        ShareAlertsVisible = false;
    }

    // Copy the URL to the clipboard
    private async Task CopyLinkToClipboard()
    {
        try
        {
            // A missing link throws into the catch below, so the user sees the same clipboard
            // error as for a write failure.
            ArgumentNullException.ThrowIfNull(AlertsLink, nameof(AlertsLink));
            await Clipboard.WriteTextAsync(AlertsLink);
            CloseShareDialog();
            // The dialog is closed before the confirmation toast so the toast is what remains on
            // screen.
            MessageService.ShowToast(new ToastMessage { Content = "Link Copied!", Type = EToastType.Success, Timeout = 3000 });
        }
        catch
        {
            MessageService.ShowError("Cannot write text to clipboard");
        }
    }

    /// <summary>
    /// Receives the grid's own sorted table and sort state; adopting the table makes GridData row
    /// order match the screen.
    /// </summary>
    private void HandleOnSorted((string, bool, DataTable) args)
    {
        try
        {
            GridData = args.Item3;
            SortedColumn = args.Item1;
            IsAsc = args.Item2;
            // Row order changed, so the cached notebook list must be rebuilt before the next link
            // click computes its Page.
            AlertRelatedNotebooks = null;
        }
        catch (Exception)
        {
            MessageService.ShowError("Error encountered while sorting data");
        }
    }

    /// <summary>
    /// Always renders the alert list dialog, visibility controlled by the parent, and adds the
    /// share dialog only while ShareAlertsVisible is true.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Alert list dialog
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "80%");
        builder.AddComponentParameter(2, "Height", "85%");
        builder.AddComponentParameter(3, "IsDialogShown", IsDialogShown);
        // Re-wraps the parent's callback so the dialog invokes it in this component's context.
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, OnCloseDialog));
        builder.AddAttribute(5, "Body", (RenderFragment)RenderAlertListBody);
        builder.CloseComponent();

        // Share dialog
        if (ShareAlertsVisible)
        {
            // Its IsDialogShown is always true here, because the dialog is only in the tree when
            // visible; closing removes it.
            builder.OpenComponent<SuperDialog>(6);
            builder.AddComponentParameter(7, "IsDialogShown", ShareAlertsVisible);
            builder.AddComponentParameter(8, "Width", "450px");
            builder.AddAttribute(9, "Header", (RenderFragment)RenderShareHeader);
            builder.AddAttribute(10, "Body", (RenderFragment)RenderShareBody);
            builder.AddAttribute(11, "Footer", (RenderFragment)RenderShareFooter);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Shows one of three states: a spinner while loading, the title, filter and share buttons and
    /// the grid once any alert exists, or a no-alerts message.
    /// </summary>
    private void RenderAlertListBody(RenderTreeBuilder builder)
    {
        if (IsLoading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-justify-center tw-items-center tw-h-full");
            builder.OpenComponent<SuperLoadingComponent>(4);
            builder.AddComponentParameter(5, "Text", L["Status.Loading"].Value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Tests BlockList rather than FilteredList, so when filters hide every alert the buttons
        // and an empty grid still show and the user can switch a filter back on.
        if (BlockList!.Any() && GridData != null)
        {
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "tw-text-xl tw-font-semibold tw-text-primary");
            builder.AddContent(12, L["Alert.AlertList"].Value);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex tw-justify-between tw-my-2");

            // Filter buttons
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-justify-start tw-space-x-2");

            builder.OpenElement(17, "button");
            // TriggeredCss is inserted after both tw-text- and tw-border-; see
            // HandleTriggeredToggle for the resulting classes.
            builder.AddAttribute(18, "class", "tw-rounded-lg tw-border tw-px-4 tw-py-2 tw-text-" + TriggeredCss + " tw-border-" + TriggeredCss + " focus:tw-outline-none");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTriggeredToggle));
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-text-sm tw-flex tw-justify-center tw-space-x-2 tw-items-center");
            builder.AddAttribute(23, "type", "button");
            builder.AddMarkupContent(24, "<i class=\"fas fa-exclamation-triangle\"></i>\n");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "tw-font-Roboto tw-text-xs");
            // Shows the total over all alerts, not the number left after filtering.
            builder.AddContent(27, TriggeredCount);
            builder.AddContent(28, " ");
            builder.AddContent(29, L["Alert.Triggered"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "tw-rounded-lg tw-border tw-px-4 tw-py-2 tw-text-" + UntriggeredCss + " tw-border-" + UntriggeredCss + " focus:tw-outline-none");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUntriggeredToggle));
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "tw-text-sm tw-flex tw-justify-center tw-space-x-2 tw-items-center");
            builder.AddAttribute(36, "type", "button");
            builder.AddMarkupContent(37, "<i class=\"fas fa-check-circle\"></i>\n");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "tw-font-Roboto tw-text-xs");
            builder.AddContent(40, UntriggeredCount);
            builder.AddContent(41, " ");
            builder.AddContent(42, L["Alert.NotTriggered"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Share button
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "class", "tw-rounded-lg tw-border tw-px-4 tw-py-2 tw-text-primary tw-border-primary focus:tw-outline-none");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnShareClick));
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-text-secondary tw-text-sm tw-flex tw-justify-center tw-space-x-2 tw-items-center");
            builder.AddAttribute(51, "type", "button");
            builder.AddMarkupContent(52, "<i class=\"fas fa-share tw-text-primary\"></i>\n");
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "tw-font-Roboto tw-text-sm tw-text-primary");
            builder.AddContent(55, L["Action.Share"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Alert grid
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
            builder.AddAttribute(58, "style", "height: calc(100% - 82px)");
            builder.OpenComponent<ValdetorDataTableGrid>(59);
            builder.AddComponentParameter(60, "GridData", GridData);
            builder.AddComponentParameter(61, "SortedColumn", SortedColumn);
            builder.AddComponentParameter(62, "IsAsc", IsAsc);
            builder.AddComponentParameter(63, "LinkColumn", LinkColumn);
            // Delivers the clicked column and row; only the Analysis column is listed as a link
            // column.
            builder.AddComponentParameter(64, "OnLinkClicked", EventCallback.Factory.Create<(DataColumn, DataRow)>(this, HandleOnLinkClick));
            builder.AddComponentParameter(65, "DisableFilter", true);
            // Lets the grid hand back its sorted table so notebook order and the Page index follow
            // the on-screen order.
            builder.AddComponentParameter(66, "Sorted", EventCallback.Factory.Create<(string, bool, DataTable)>(this, HandleOnSorted));
            // Custom cells for the columns flagged with ColumnTemplate, Triggered and
            // ImportanceScore.
            builder.AddAttribute(67, "ColumnTemplate", (RenderFragment<(DataRow, DataColumn)>)RenderColumnTemplate);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Reached when loading produced no alert blocks, including after a load error that
        // returned an empty list.
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "tw-h-full tw-w-full tw-flex tw-justify-center tw-items-center");
        builder.OpenElement(72, "p");
        builder.AddAttribute(73, "class", "tw-text-xl tw-text-primary tw-font-semibold");
        builder.AddContent(74, L["Alert.NoAlertBlocks"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    // Template for the Triggered and ImportanceScore columns
    private RenderFragment RenderColumnTemplate((DataRow, DataColumn) context)
    {
        // Returns a fragment that draws one cell, choosing the markup by column name; values are
        // compared as text.
        return cellBuilder =>
        {
            // A DBNull value becomes empty text, which matches neither "True" nor "False" and
            // fails every number parse below.
            object value = context.Item1[context.Item2];
            string cellText = value.ToString() ?? string.Empty;

            switch (context.Item2.ColumnName)
            {
                case "Triggered":
                    // Exact, case-sensitive match with the text a boolean produces in the string
                    // column.
                    if (cellText.Equals("True"))
                    {
                        cellBuilder.OpenElement(0, "span");
                        cellBuilder.AddAttribute(1, "class", "tw-font-Roboto tw-text-xs tw-text-secondary");
                        cellBuilder.AddMarkupContent(2, "<i class=\"fas fa-exclamation-triangle tw-text-lg tw-mr-2 tw-text-danger\"></i>\n");
                        cellBuilder.AddContent(3, cellText);
                        cellBuilder.CloseElement();
                    }
                    else if (cellText.Equals("False"))
                    {
                        cellBuilder.OpenElement(4, "span");
                        cellBuilder.AddAttribute(5, "class", "tw-font-Roboto tw-text-xs tw-text-secondary");
                        cellBuilder.AddMarkupContent(6, "<i class=\"fas fa-check-circle tw-text-lg tw-mr-2 tw-text-green-500\"></i>\n");
                        cellBuilder.AddContent(7, cellText);
                        cellBuilder.CloseElement();
                    }
                    else
                    {
                        cellBuilder.OpenElement(8, "span");
                        cellBuilder.AddAttribute(9, "class", "tw-font-Roboto tw-text-xs tw-text-secondary");
                        cellBuilder.AddContent(10, cellText);
                        cellBuilder.CloseElement();
                    }
                    break;

                case "ImportanceScore":
                    // The block id makes gradient ids unique per row, since SVG ids share one
                    // namespace across the whole page.
                    object blockId = context.Item1["BlockId"];

                    cellBuilder.OpenElement(20, "div");
                    cellBuilder.AddAttribute(21, "class", "tw-flex tw-space-x-2 tw-items-center");
                    cellBuilder.OpenElement(22, "span");
                    cellBuilder.AddAttribute(23, "class", "tw-font-Roboto tw-text-xs tw-text-secondary tw-w-5");
                    cellBuilder.AddContent(24, value);
                    cellBuilder.CloseElement();

                    cellBuilder.OpenElement(25, "svg");
                    cellBuilder.AddAttribute(26, "width", "62");
                    cellBuilder.AddAttribute(27, "height", "12");
                    cellBuilder.AddAttribute(28, "viewBox", "0 0 62 12");
                    cellBuilder.AddAttribute(29, "fill", "none");
                    cellBuilder.AddAttribute(30, "xmlns", "http://www.w3.org/2000/svg");

                    // One gradient per importance bar
                    for (int level = 0; level < 4; level++)
                    {
                        // One gradient per bar level 0 to 3, each starting at the fill percentage
                        // from CalculateRecommendationLevelFromScore.
                        cellBuilder.OpenElement(31, "defs");
                        cellBuilder.OpenElement(32, "linearGradient");
                        cellBuilder.AddAttribute(33, "id", $"{blockId}-rect-fill-{level}");
                        cellBuilder.OpenElement(34, "stop");
                        // Both stops sit at the same offset, giving a hard edge: solid colour up
                        // to the fill percentage, then the same colour at 10% opacity.
                        cellBuilder.AddAttribute(35, "offset", CalculateRecommendationLevelFromScore(cellText, level).ToString() + "%");
                        cellBuilder.AddAttribute(36, "stop-color", SetScoreColor(cellText));
                        cellBuilder.CloseElement();
                        cellBuilder.OpenElement(37, "stop");
                        cellBuilder.AddAttribute(38, "offset", CalculateRecommendationLevelFromScore(cellText, level).ToString() + "%");
                        cellBuilder.AddAttribute(39, "stop-color", SetScoreColor(cellText));
                        cellBuilder.AddAttribute(40, "stop-opacity", "0.1");
                        cellBuilder.CloseElement();
                        cellBuilder.CloseElement();
                        cellBuilder.CloseElement();
                    }

                    // Four 12-pixel bars at x 0, 15, 30 and 45, each filled by the gradient with
                    // its own level number.
                    cellBuilder.OpenElement(41, "rect");
                    cellBuilder.AddAttribute(42, "width", "12");
                    cellBuilder.AddAttribute(43, "height", "12");
                    cellBuilder.AddAttribute(44, "rx", "2");
                    cellBuilder.AddAttribute(45, "fill", $"url(#{blockId}-rect-fill-0");
                    cellBuilder.CloseElement();

                    cellBuilder.OpenElement(46, "rect");
                    cellBuilder.AddAttribute(47, "x", "15");
                    cellBuilder.AddAttribute(48, "width", "12");
                    cellBuilder.AddAttribute(49, "height", "12");
                    cellBuilder.AddAttribute(50, "rx", "2");
                    cellBuilder.AddAttribute(51, "fill", $"url(#{blockId}-rect-fill-1");
                    cellBuilder.CloseElement();

                    cellBuilder.OpenElement(52, "rect");
                    cellBuilder.AddAttribute(53, "x", "30");
                    cellBuilder.AddAttribute(54, "width", "12");
                    cellBuilder.AddAttribute(55, "height", "12");
                    cellBuilder.AddAttribute(56, "rx", "2");
                    cellBuilder.AddAttribute(57, "fill", $"url(#{blockId}-rect-fill-2");
                    cellBuilder.CloseElement();

                    cellBuilder.OpenElement(58, "rect");
                    cellBuilder.AddAttribute(59, "x", "45");
                    cellBuilder.AddAttribute(60, "width", "12");
                    cellBuilder.AddAttribute(61, "height", "12");
                    cellBuilder.AddAttribute(62, "rx", "2");
                    cellBuilder.AddAttribute(63, "fill", $"url(#{blockId}-rect-fill-3");
                    cellBuilder.CloseElement();

                    cellBuilder.CloseElement();

                    cellBuilder.OpenElement(64, "span");
                    cellBuilder.AddAttribute(65, "class", "tw-font-Roboto tw-text-xs tw-text-secondary tw-w-5");
                    // Text label for the same score bands used for the bar colour.
                    cellBuilder.AddContent(66, SetScoreLabel(cellText));
                    cellBuilder.CloseElement();
                    cellBuilder.CloseElement();
                    break;

                default:
                    cellBuilder.OpenElement(70, "span");
                    cellBuilder.AddAttribute(71, "class", "tw-font-Roboto tw-text-xs tw-text-secondary");
                    cellBuilder.AddContent(72, value);
                    cellBuilder.CloseElement();
                    break;
            }
        };
    }

    /// <summary>
    /// Header, body and footer fragments are only used by the share dialog in BuildRenderTree.
    /// </summary>
    private void RenderShareHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "tw-text-xl tw-font-semibold");
        builder.AddContent(2, L["Alert.ShareCase"].Value);
        builder.CloseElement();
    }

    private void RenderShareBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-items-center tw-space-x-2 tw-p-1");
        builder.AddMarkupContent(2, "<div><i class=\"fas fa-link\"></i></div>\n");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "text");
        // Read-only input so the link can be selected and copied by hand but not edited.
        builder.AddAttribute(5, "readonly");
        builder.AddAttribute(6, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
        builder.AddAttribute(7, "value", AlertsLink);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n<input type=\"hidden\" autofocus>");
        builder.CloseElement();
    }

    private void RenderShareFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
        builder.OpenComponent<SuperButton>(2);
        // Copying writes AlertsLink to the clipboard and, on success, closes the dialog.
        builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyLinkToClipboard));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, L["Action.Copy"].Value)));
        builder.CloseComponent();
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
        // Cancel only hides the share dialog; AlertsLink stays set until the next share click
        // replaces it.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseShareDialog));
        builder.AddContent(8, L["Action.Cancel"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
}
