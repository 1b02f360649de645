/*
 * Shows a two-row summary grid that compares the parent block's output case view ("before") with
 * this block's output case view ("after"), giving counts of cases and of events, how many were
 * removed and the percentage removed. On initialization the component subscribes to the block's
 * ExecutedEvent and builds the grid, and each later execution rebuilds it and re-renders. The
 * Before, After and Removed cells are styled as links. Clicking one publishes a
 * ShowDataDialogEvent on the session bus carrying the matching case view, with ShowActivities
 * chosen by the row clicked. Errors are routed to OnException, and Dispose removes the event
 * subscription.
 */
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Shared.Events;
using Microsoft.AspNetCore.Components;
using System.Data;

namespace valdetor.FilterViews;

public partial class CommonFilterDisplay : ComponentBase, IDisposable
{
    /// <summary>
    /// Labels for the Property column. GetCaseviewForColumn switches on these same constants to
    /// tell the case row from the activity row, so both places stay in step.
    /// </summary>
    private const string FilterCasesPropertyName  = "Cases";
    private const string FilterActivitiesPropertyName = "Activities";

    [Inject]
    public required ISessionBus SessionBus { get; set; }


    [Parameter]
    public valdetor.Engine.Blocks.BaseBlock Block { get; set; }

    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    [Parameter]
    public Guid InvestigationId { get; set; }

    /// <summary>
    /// The count fields hold preformatted strings written by UpdateCaseValues and UpdateEventValues
    /// and then copied into the grid rows.
    /// </summary>
    private string CasesBefore { get; set; }

    private string CasesAfter { get; set; }

    private string CasesRemoved { get; set; }

    private string PercentCasesRemoved { get; set; }

    private string EventsBefore { get; set; }

    private string EventsAfter { get; set; }

    private string EventsRemoved { get; set; }

    private string PercentEventsRemoved { get; set; }

    /// <summary>
    /// Replaced with a fresh table on every SetData, so rows do not pile up across executions.
    /// </summary>
    private DataTable GridData { get; set; }

    /// <summary>
    /// Assigned only when the grid has rows; otherwise it keeps its previous value.
    /// </summary>
    private List<SuperDataTableLinkColumnStyle> ValidLinkColumns { get; set; }

    protected override void OnInitialized()
    {
        try
        {
            if (this.Block != null)
            {
                if (this.Block != null)
                {
                    // Subscribing before the first SetData lets later executions refresh the grid;
                    // Dispose removes this handler.
                    this.Block.ExecutedEvent += HandleBlockExecuted;
                    SetData();
                }
            }
        }
        catch (Exception ex)
        {
            OnException.InvokeAsync(ex);
        }
    }

    private void HandleBlockExecuted(valdetor.Engine.Blocks.BaseBlock block)
    {
        // InvokeAsync runs the refresh on the component's synchronization context, which
        // StateHasChanged requires when the event is raised from another thread; the returned task
        // is discarded.
        _ = InvokeAsync(() =>
        {
            SetData();
            StateHasChanged();
        });
    }

    private void SetData()
    {
        try
        {
            if (this.Block != null)
            {
                // The order matters: the table must exist before UpdateValues adds rows, and
                // SetLinkColumns reads the table's row count and columns.
                InitializeGridData();
                UpdateValues();
                SetLinkColumns();
            }
        }
        catch (Exception ex)
        {
            OnException.InvokeAsync(ex);
        }
    }

    private void InitializeGridData()
    {
        GridData = new DataTable();
        GridData.Columns.Add(new DataColumn { ColumnName = "Property", Caption = "Filter Summary" });
        GridData.Columns.Add(new DataColumn("Before"));
        GridData.Columns.Add(new DataColumn("After"));
        GridData.Columns.Add(new DataColumn("Removed"));
        GridData.Columns.Add(new DataColumn { ColumnName = "PercentRemoved", Caption = "% Removed" });
    }

    private void SetLinkColumns()
    {
        // After UpdateValues the table holds its two rows, so this check passes on every normal
        // refresh.
        if (GridData.Rows.Count > 0)
        {
            this.ValidLinkColumns = new List<SuperDataTableLinkColumnStyle>
            {
                new SuperDataTableLinkColumnStyle
                {
                    // These column names are "Before", "After" and "Removed", the same strings
                    // GetCaseviewForColumn switches on to decide which view to publish.
                    ColumnName = GridData.Columns["Before"].ColumnName,
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                },
                new SuperDataTableLinkColumnStyle
                {
                    ColumnName = GridData.Columns["After"].ColumnName,
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                },
                new SuperDataTableLinkColumnStyle
                {
                    ColumnName = GridData.Columns["Removed"].ColumnName,
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                }
            };
        }
    }

    /// <summary>
    /// The removed set is derived from the parent's output and this block's output, so a block with
    /// no parent yields null.
    /// </summary>
    public SuperCaseView GetRemovedCases()
    {
        try
        {
            if (this.Block.ParentBlock != null)
            {
                var beforeCaseView = this.Block.ParentBlock.OutputCaseView;
                var afterCaseView = this.Block.OutputCaseView;
                return SuperCaseView.GetRemovedCases(beforeCaseView, afterCaseView);
            }
            return null;
        }
        catch (Exception ex)
        {
            OnException.InvokeAsync(ex);
            return null;
        }
    }

    /// <summary>
    /// Returns null when the block, its parent or the parent's output view is missing.
    /// </summary>
    public SuperCaseView GetBeforeCaseView()
    {
        if (this.Block?.ParentBlock?.OutputCaseView != null)
        {
            return this.Block.ParentBlock.OutputCaseView;
        }
        return null;
    }

    public SuperCaseView GetAfterCaseView()
    {
        if (this.Block?.OutputCaseView != null)
        {
            return this.Block.OutputCaseView;
        }
        return null;
    }

    /// <summary>
    /// When the block has no parent, the update methods leave the fields unchanged, so the rows
    /// carry whatever those fields last held.
    /// </summary>
    private void UpdateValues()
    {
        UpdateCaseValues();
        UpdateEventValues();


        var row = GridData.NewRow();
        row["Property"] = FilterCasesPropertyName;
        row["Before"] = CasesBefore;
        row["After"] = CasesAfter;
        row["Removed"] = CasesRemoved;
        row["PercentRemoved"] = PercentCasesRemoved;
        GridData.Rows.Add(row);


        var row2 = GridData.NewRow();
        row2["Property"] = FilterActivitiesPropertyName;
        row2["Before"] = EventsBefore;
        row2["After"] = EventsAfter;
        row2["Removed"] = EventsRemoved;
        row2["PercentRemoved"] = PercentEventsRemoved;
        GridData.Rows.Add(row2);


    }

    /// <summary>
    /// A missing view counts as 0. Example: parent 120 rows, this block 90 gives "120", "90", "30"
    /// and 30/120*100 = 25, formatted with n2 as "25.00%" using the current culture's separators.
    /// </summary>
    private void UpdateCaseValues()
    {
        if (this.Block.ParentBlock != null)
        {
            try
            {
                var before = 0;
                if (this.Block.ParentBlock.OutputCaseView != null)
                {
                    before = this.Block.ParentBlock.OutputCaseView.Rows.Count;
                }

                this.CasesBefore = before.ToString();

                var after = 0;
                if (this.Block.OutputCaseView != null)
                {
                    after = this.Block.OutputCaseView.Rows.Count;
                }

                this.CasesAfter = after.ToString();

                var removed = before - after;
                this.CasesRemoved = removed.ToString();

                // Casting to double avoids integer division; for example, 1 removed of 3 gives
                // 33.33 rather than 0.
                var percent = ((double)removed / (double)before) * 100;
                this.PercentCasesRemoved = String.Format("{0:n2}%", percent);
            }
            catch (Exception ex)
            {
                OnException.InvokeAsync(ex);
            }
        }
    }

    /// <summary>
    /// Same scheme as the case counts, but it counts events across every case via GetAllEvents.
    /// Example: 1000 before and 750 after gives "250" and "25.00%".
    /// </summary>
    private void UpdateEventValues()
    {
        if (this.Block.ParentBlock != null)
        {
            try
            {
                var before = 0;
                if (this.Block.ParentBlock.OutputCaseView != null)
                {
                    before = this.Block.ParentBlock.OutputCaseView.GetAllEvents().Count();
                }

                this.EventsBefore = before.ToString();

                var after = 0;
                if (this.Block.OutputCaseView != null)
                {
                    after = this.Block.OutputCaseView.GetAllEvents().Count();
                }

                this.EventsAfter = after.ToString();

                var removed = before - after;
                this.EventsRemoved = removed.ToString();

                var percent = ((double)removed / (double)before) * 100;
                this.PercentEventsRemoved = String.Format("{0:n2}%", percent);
            }
            catch (Exception ex)
            {
                OnException.InvokeAsync(ex);
            }
        }
    }

    private void HandleOnGridCellClick(GridSelectionResult result)
    {
        if (result != null)
        {
            // The Property cell identifies the row, which selects cases or activities, and the
            // clicked column's name selects the view.
            string filterSummary = (string)result.Row["Property"];
            GetCaseviewForColumn(filterSummary,result.Column.ColumnName);
        }
    }


    private void GetCaseviewForColumn(string filterSummary, string columnName)
    {
        try
        {
            var dataDialogEvent = new ShowDataDialogEvent()
            {
                InvestigationId = this.InvestigationId
            };

            // An unrecognised label leaves ShowActivities at its default.
            switch (filterSummary)
            {
                case FilterCasesPropertyName:
                    dataDialogEvent.ShowActivities = false;

                    break;
                case FilterActivitiesPropertyName:
                    dataDialogEvent.ShowActivities = true;
                    break;
            }

            // Only the three link columns publish an event; clicks on Property or PercentRemoved
            // do nothing. The published CaseView may be null.
            switch (columnName)
            {
                case "Removed":
                    dataDialogEvent.CaseView = GetRemovedCases();
                    SessionBus.Publish(dataDialogEvent);
                    break;
                case "Before":
                    dataDialogEvent.CaseView = GetBeforeCaseView();
                    SessionBus.Publish(dataDialogEvent);
                    break;
                case "After":
                    dataDialogEvent.CaseView = GetAfterCaseView();
                    SessionBus.Publish(dataDialogEvent);
                    break;
            }
        }
        catch (Exception ex)
        {
            OnException.InvokeAsync(ex);
        }
    }

    public void Dispose()
    {
        if (this.Block != null)
        {
            // Without this, the block's event keeps a reference to the disposed component and
            // would keep calling it.
            this.Block.ExecutedEvent -= HandleBlockExecuted;
        }
    }
}
