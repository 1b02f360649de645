/*
 * Lists calculator executions in an admin tab with a filter bar, five summary cards and a sortable
 * table whose rows open the block that ran. LoadDataAsync queries the database by date range and
 * outcome into Executions. ApplySearch then narrows that list by free text into
 * FilteredExecutions, and ApplySorting reorders it. Date range, outcome and Refresh go back to the
 * database, while search and header clicks work only on rows already loaded. BuildRenderTree draws
 * the cards and table from FilteredExecutions but shows the cards only when Executions has rows,
 * and LoadCount tags each load so a late, older query cannot overwrite newer results.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Admin.Execution
{
    /// <summary>
    /// Builds all of its markup by hand in BuildRenderTree, which reads the fields below on every
    /// render; the methods only change those fields and rely on StateHasChanged or the re-render
    /// that follows an event callback to show the result.
    /// </summary>
    public class CalculatorExecutionsTab : ComponentBase
    {
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Used only by NavigateToBlock when a table row is clicked.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Every label, option text and the error prefix is looked up by a literal resource key; a
        /// key missing from the resources renders as the key name itself rather than failing.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Rows from the newest completed load, with display names already formatted. The list is
        /// replaced wholesale on each load and emptied on failure. It is never reordered, because
        /// sorting always builds a new list for FilteredExecutions.
        /// </summary>
        private List<CalculatorExecutionDto> Executions { get; set; } = new();
        /// <summary>
        /// What the table and all five summary cards show: Executions narrowed by SearchText and
        /// ordered by SortColumn and SortAscending. ApplySorting always assigns a fresh list here,
        /// so this list never shares its order with Executions.
        /// </summary>
        private List<CalculatorExecutionDto> FilteredExecutions { get; set; } = new();
        /// <summary>
        /// True from the start of a load until the newest load ends; while it is true the Refresh
        /// button is disabled and the spinner takes the place of the table.
        /// </summary>
        private bool Loading { get; set; } = false;
        /// <summary>
        /// Bumped by each LoadDataAsync call, and each load compares its own number with it after
        /// the query. Example: loads 3 and 4 are both in flight and load 3 returns last; it sees
        /// LoadCount 4, drops its rows and leaves the spinner alone.
        /// </summary>
        private int LoadCount { get; set; }
        /// <summary>
        /// Null or empty hides the red error panel; it is cleared at the start of every load and
        /// set only in the catch block of LoadDataAsync.
        /// </summary>
        private string ErrorMessage { get; set; }

        // Filter parameters
        private int SelectedDateRange { get; set; } = 1; // Default to "Today"
        /// <summary>
        /// An empty string means every outcome, and LoadDataAsync turns it into a null filter;
        /// other values come from the option values Success, Error and Cancelled.
        /// </summary>
        private string SelectedOutcome { get; set; } = string.Empty;
        /// <summary>
        /// Applied in memory by ApplySearch when the input fires its change event, which browsers
        /// raise on Enter or when focus leaves the box, not on each keystroke.
        /// </summary>
        private string SearchText { get; set; } = string.Empty;

        // Sorting
        private string SortColumn { get; set; } = "StartDateTime";
        /// <summary>
        /// False means largest or newest first, so with the default StartDateTime column the newest
        /// executions are at the top after the first load.
        /// </summary>
        private bool SortAscending { get; set; } = false;

        /// <summary>
        /// Text for the last summary card: the display name whose filtered executions have the
        /// highest mean DurationMilliseconds. Example: A with runs of 100 and 300 ms (mean 200)
        /// loses to B with a single 250 ms run. On a tie, the group met first in the current sort
        /// order wins, because OrderByDescending is stable. A group whose display name is null
        /// yields N/A through the ?? fallback.
        /// </summary>
        private string SlowestCalculator
        {
            get
            {
                // Without this guard, First would throw on an empty sequence.
                if (!FilteredExecutions.Any())
                    return "N/A";
                return FilteredExecutions
                    .GroupBy(x => x.CalculatorDisplayName)
                    .OrderByDescending(g => g.Average(x => x.DurationMilliseconds))
                    .First()
                    .Key ?? "N/A";
            }
        }

        /// <summary>
        /// The first load runs with the defaults: today, all outcomes and no search text.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// The date-range binder takes a void callback, so the load task is discarded rather than
        /// awaited; failures in the query still reach ErrorMessage because LoadDataAsync catches
        /// them itself.
        /// </summary>
        private void OnDateRangeChanged()
        {
            // Re-load data when date range changes to refetch from database
            _ = LoadDataAsync();
        }

        /// <summary>
        /// Fetches executions for the selected date range and outcome, formats their display names,
        /// and then hands off to ApplySearch for text filtering and sorting. It runs on first
        /// initialisation, on date-range and outcome changes, and from Refresh. Overlapping calls
        /// are allowed and are resolved through LoadCount.
        /// </summary>
        private async Task LoadDataAsync()
        {
            Loading = true;
            ErrorMessage = null;
            // The number is taken before any await, so it stays fixed for this call while every
            // later call moves LoadCount past it.
            var load = ++LoadCount;
            // Renders the spinner before the query's await gives up control.
            StateHasChanged();

            try
            {
                // Calculate date range for database query
                DateTime startDate;
                DateTime? endDate = null;

                // Maps the select value to a query window. 1 means the current calendar day, any
                // other positive N counts back N days from the present moment, and 0 or any
                // non-positive value reaches ten years back. Example: choosing 7 at 14:30 starts
                // the window at 14:30 seven days earlier, not at midnight.
                if (SelectedDateRange == 1)
                {
                    // Specific day - query only that day (00:00 to 23:59:59)
                    startDate = DateTime.Today;
                    endDate = DateTime.Today; // End date inclusive means same day
                }
                else if (SelectedDateRange > 0)
                {
                    // Range of days (7, 30, 90)
                    startDate = DateTime.Now.AddDays(-SelectedDateRange);
                    endDate = null; // From startDate to now
                }
                else
                {
                    // All time (0)
                    startDate = DateTime.Now.AddYears(-10);
                    endDate = null;
                }

                // This and the other console lines only write diagnostics; nothing here reaches
                // the page.
                System.Console.WriteLine($"Loading executions for date: {startDate:yyyy-MM-dd}" +
                    (endDate != null ? $" to {endDate:yyyy-MM-dd}" : " onwards"));

                // A new database object is created for each load and disposed when the block ends,
                // including on the early return taken by a stale load.
                using (var database = new ValdetorDatabase(null))
                {
                    // Only date and outcome go to the query. Text search runs locally afterwards,
                    // so changing SearchText never refetches.
                    var executions = await database.ActionLogs.GetCalculatorExecutionsAsync(
                        fromDate: startDate,
                        toDate: endDate,
                        outcome: string.IsNullOrEmpty(SelectedOutcome) ? null : SelectedOutcome
                    );
                    // A load started while this query ran has newer filters, so its rows win.
                    if (load != LoadCount) return;
                    // Replaces the list only for the newest load; FilteredExecutions still holds
                    // the old rows until ApplySearch runs below.
                    Executions = executions;

                    System.Console.WriteLine($"Retrieved {Executions.Count} executions from database");

                    // Apply user-friendly formatting to calculator names
                    foreach (var execution in Executions)
                    {
                        // Rows without a CalculatorName keep whatever CalculatorDisplayName the
                        // query returned.
                        if (!string.IsNullOrEmpty(execution.CalculatorName))
                        {
                            execution.CalculatorDisplayName = FormatCalculatorName(execution.CalculatorName);
                        }
                    }

                    // Rebuilds FilteredExecutions from the new rows using the current search text
                    // and sort, so a column sort chosen before a reload is kept.
                    ApplySearch();
                    System.Console.WriteLine($"After search filtering: {FilteredExecutions.Count} executions");
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("ERROR loading calculator executions: " + ex.Message);
                System.Console.WriteLine("Stack trace: " + ex.StackTrace);
                if (ex.InnerException != null)
                {
                    System.Console.WriteLine("Inner exception: " + ex.InnerException.Message);
                    System.Console.WriteLine("Inner stack trace: " + ex.InnerException.StackTrace);
                }

                // Shows the localized prefix followed by the raw exception message.
                ErrorMessage = $"{L["Admin.Execution.ErrorLoadingExecutions"]}: {ex.Message}";
                // Both lists are emptied, so after a failure the summary cards and the table
                // disappear and the error panel appears above the empty-result message instead of
                // the previous rows.
                Executions = new List<CalculatorExecutionDto>();
                FilteredExecutions = new List<CalculatorExecutionDto>();
            }
            finally
            {
                // Runs on success and on failure. Only the latest load takes the spinner down,
                // so it stays up while that load is still running.
                if (load == LoadCount) Loading = false;
                // Renders the final state on every path, including a stale load that returned
                // early and so skipped ApplySearch and its render.
                StateHasChanged();
            }
        }


        /// <summary>
        /// Rebuilds FilteredExecutions from the full loaded list and then sorts it. A row is kept
        /// if any of five fields contains the search text, ignoring case: calculator name, display
        /// name, block title, notebook name or investigation name. Null fields count as no match.
        /// Search text that is empty or only whitespace keeps every row.
        /// </summary>
        private void ApplySearch()
        {
            // Starts from Executions itself; the two names share one list only until ApplySorting
            // builds a new one, so Executions is never reordered.
            FilteredExecutions = Executions;

            // Apply search filter
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Example: the search text Risk becomes risk and matches a display name Risk Score
                // as well as a notebook named credit risk.
                var searchLower = SearchText.ToLower();
                FilteredExecutions = FilteredExecutions.Where(x =>
                    (x.CalculatorName?.ToLower().Contains(searchLower) ?? false) ||
                    (x.CalculatorDisplayName?.ToLower().Contains(searchLower) ?? false) ||
                    (x.BlockTitle?.ToLower().Contains(searchLower) ?? false) ||
                    (x.NotebookName?.ToLower().Contains(searchLower) ?? false) ||
                    (x.InvestigationName?.ToLower().Contains(searchLower) ?? false)
                ).ToList();
            }

            // Sorting always runs after filtering, so the chosen column order also holds for the
            // narrowed list.
            ApplySorting();
            StateHasChanged();
        }

        /// <summary>
        /// Handles a header click. Clicking the active column flips the direction, and clicking
        /// another column switches to it and starts descending. Example: from StartDateTime
        /// descending, clicking Date gives ascending, and then clicking Events gives descending by
        /// event count.
        /// </summary>
        private void SortBy(string column)
        {
            if (SortColumn == column)
            {
                SortAscending = !SortAscending;
            }
            else
            {
                SortColumn = column;
                SortAscending = false;
            }

            // No explicit render call is needed here, because the click arrives through an
            // EventCallback bound to this component, which re-renders it after the handler
            // returns.
            ApplySorting();
        }

        /// <summary>
        /// Reorders FilteredExecutions by SortColumn into a new list. Missing EventCount and
        /// MemoryGB values compare as 0, so they come first when ascending and last when descending
        /// if real values are positive. A missing velocity compares as double.MaxValue when
        /// ascending and as 0 when descending, which puts it at the bottom in both directions as
        /// long as real velocities are above zero.
        /// </summary>
        private void ApplySorting()
        {
            // OrderBy and OrderByDescending are stable, so rows with equal keys keep the order
            // left by the previous sort or by the query. On the text columns, null names come
            // before any text when ascending. An unknown column name falls to the last arm, which
            // sorts newest first and ignores SortAscending.
            FilteredExecutions = SortColumn switch
            {
                "ActionLogId" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.ActionLogId).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.ActionLogId).ToList(),
                "DurationMilliseconds" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.DurationMilliseconds).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.DurationMilliseconds).ToList(),
                "VelocityMsPerEvent" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.VelocityMsPerEvent ?? double.MaxValue).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.VelocityMsPerEvent ?? 0).ToList(),
                "CalculatorDisplayName" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.CalculatorDisplayName).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.CalculatorDisplayName).ToList(),
                "EventCount" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.EventCount ?? 0).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.EventCount ?? 0).ToList(),
                "TenantName" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.TenantName).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.TenantName).ToList(),
                "MemoryGB" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.MemoryGB ?? 0).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.MemoryGB ?? 0).ToList(),
                "StartDateTime" => SortAscending
                    ? FilteredExecutions.OrderBy(x => x.StartDateTime).ToList()
                    : FilteredExecutions.OrderByDescending(x => x.StartDateTime).ToList(),
                _ => FilteredExecutions.OrderByDescending(x => x.StartDateTime).ToList()
            };
        }

        /// <summary>
        /// Returns the arrow shown after a header label: ▲ for ascending, ▼ for descending, and
        /// nothing when the column is not the active sort. The Status and Block/Notebook headers
        /// never call it because they are not sortable.
        /// </summary>
        private string SortIcon(string column)
        {
            if (SortColumn != column) return "";
            return SortAscending ? "▲" : "▼";
        }

        /// <summary>
        /// Chooses the row background. An Error outcome is red whatever its speed. Otherwise the
        /// PerformanceLevel string maps fast, moderate, slow and very-slow to green, yellow, orange
        /// and red, and any other value, including null, leaves the row uncoloured.
        /// </summary>
        private string GetRowColorClass(CalculatorExecutionDto execution)
        {
            if (execution.Outcome == "Error")
                return "tw-bg-red-50";

            return execution.PerformanceLevel switch
            {
                "fast" => "tw-bg-green-50",
                "moderate" => "tw-bg-yellow-50",
                "slow" => "tw-bg-orange-50",
                "very-slow" => "tw-bg-red-50",
                _ => ""
            };
        }

        /// <summary>
        /// Handles a row click. It navigates only when the notebook id is set and the row has an
        /// EntityId, which becomes the blockId in the query string; otherwise the click does
        /// nothing.
        /// </summary>
        private void NavigateToBlock(CalculatorExecutionDto execution)
        {
            if (execution.NotebookId != Guid.Empty && execution.EntityId.HasValue)
            {
                NavigationManager.NavigateTo($"/notebook/{execution.NotebookId}?blockId={execution.EntityId}");
            }
        }

        /// <summary>
        /// Builds the label used in the Calculator column and by search, sorting and
        /// SlowestCalculator. A space is added only between a lowercase letter and the uppercase
        /// letter after it, then every occurrence of Rework is removed and the ends are trimmed.
        /// Example: RiskScoreRework becomes Risk Score Rework and then Risk Score. Runs of capitals
        /// stay joined: ABCTest has no lowercase-to-uppercase pair and comes back unchanged.
        /// </summary>
        private string FormatCalculatorName(string calculatorName)
        {
            // Null and empty names are returned as they are, so Regex.Replace never receives null.
            if (string.IsNullOrEmpty(calculatorName))
                return calculatorName;

            // Insert spaces before uppercase letters
            var formatted = System.Text.RegularExpressions.Regex.Replace(calculatorName, "([a-z])([A-Z])", "$1 $2");

            // Remove "Rework" suffix
            formatted = formatted.Replace("Rework", "").Trim();

            return formatted;
        }

        /// <summary>
        /// Builds the whole tab: filter bar, optional summary cards, optional error panel, and then
        /// exactly one of spinner, table or empty message. Each sequence number is a fixed literal
        /// tied to its call site so the renderer can match elements between renders. The row loop
        /// reuses the same numbers on every pass, which is how repeated content is expected to be
        /// numbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Shared class strings; the search text input reuses the select styling.
            const string selectClass = "tw-px-3 tw-py-2 tw-text-sm tw-border tw-rounded-md tw-bg-background tw-text-headertext";
            const string labelClass = "tw-text-xs tw-font-medium tw-text-headertext";
            const string sortableHeaderClass = "tw-px-4 tw-py-3 tw-cursor-pointer hover:tw-text-primary";
            const string statCardClass = "tw-p-3 tw-bg-containerwrapper-alternate tw-rounded-lg tw-text-center";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-4 tw-h-full tw-overflow-hidden");

            // Filter bar
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-wrap tw-gap-4 tw-items-end tw-p-4 tw-bg-containerwrapper-alternate tw-rounded-lg");

            // Date range
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-flex-col tw-space-y-1");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", labelClass);
            builder.AddContent(8, L["Admin.Execution.DateRange"].Value);
            builder.CloseElement();
            builder.OpenElement(10, "select");
            builder.AddAttribute(11, "class", selectClass);
            // The current value is formatted so that the matching option shows as selected after
            // each render.
            builder.AddAttribute(12, "value", BindConverter.FormatValue(SelectedDateRange));
            // CreateBinder parses the chosen option's string into an int before the lambda runs.
            // The lambda sets the field first because OnDateRangeChanged starts a load that reads
            // SelectedDateRange.
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (int value) =>
            {
                SelectedDateRange = value;
                OnDateRangeChanged();
            }, SelectedDateRange));
            // Marks value as the attribute this binder updates, so the browser's own change to it
            // is not overwritten when the next render is compared.
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(14, "option");
            // These option values must match the numbers LoadDataAsync branches on: 1 for today,
            // other positive values as day counts, and 0 for all time.
            builder.AddAttribute(15, "value", "1");
            builder.AddContent(16, L["Admin.Tenants.Today"].Value);
            builder.CloseElement();
            builder.OpenElement(18, "option");
            builder.AddAttribute(19, "value", "7");
            builder.AddContent(20, L["Admin.Execution.Last7Days"].Value);
            builder.CloseElement();
            builder.OpenElement(22, "option");
            builder.AddAttribute(23, "value", "30");
            builder.AddContent(24, L["Admin.Execution.Last30Days"].Value);
            builder.CloseElement();
            builder.OpenElement(26, "option");
            builder.AddAttribute(27, "value", "90");
            builder.AddContent(28, L["Admin.Execution.Last90Days"].Value);
            builder.CloseElement();
            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", "0");
            builder.AddContent(32, L["Admin.Execution.AllTime"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Outcome
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "tw-flex tw-flex-col tw-space-y-1");
            builder.OpenElement(36, "label");
            builder.AddAttribute(37, "class", labelClass);
            builder.AddContent(38, L["Admin.Execution.Outcome"].Value);
            builder.CloseElement();
            builder.OpenElement(40, "select");
            builder.AddAttribute(41, "class", selectClass);
            builder.AddAttribute(42, "value", BindConverter.FormatValue(SelectedOutcome));
            // Returns the load task, so the event callback awaits it and re-renders once more
            // after the load ends, on top of the renders LoadDataAsync triggers itself.
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                SelectedOutcome = value;
                return LoadDataAsync();
            }, SelectedOutcome));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(44, "option");
            // The All option carries no value text, so choosing it sets SelectedOutcome to an
            // empty string, which LoadDataAsync sends as no outcome filter.
            builder.AddAttribute(45, "value");
            builder.AddContent(46, L["Admin.Execution.All"].Value);
            builder.CloseElement();
            builder.OpenElement(48, "option");
            builder.AddAttribute(49, "value", "Success");
            builder.AddContent(50, L["Admin.Execution.SuccessOnly"].Value);
            builder.CloseElement();
            builder.OpenElement(52, "option");
            builder.AddAttribute(53, "value", "Error");
            builder.AddContent(54, L["Admin.Execution.ErrorsOnly"].Value);
            builder.CloseElement();
            builder.OpenElement(56, "option");
            builder.AddAttribute(57, "value", "Cancelled");
            builder.AddContent(58, L["Admin.Execution.Cancelled"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Search
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-flex tw-flex-col tw-space-y-1 tw-flex-1 tw-min-w-64");
            builder.OpenElement(62, "label");
            builder.AddAttribute(63, "class", labelClass);
            builder.AddContent(64, L["Admin.Execution.SearchCalculator"].Value);
            builder.CloseElement();
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "text");
            builder.AddAttribute(68, "placeholder", L["Admin.Execution.SearchPlaceholder"].Value);
            builder.AddAttribute(69, "class", selectClass);
            builder.AddAttribute(70, "value", BindConverter.FormatValue(SearchText));
            // Only re-filters the loaded rows through ApplySearch; the database is not queried.
            builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                SearchText = value;
                ApplySearch();
            }, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Refresh
            builder.OpenElement(73, "button");
            // Re-queries with the current filters. Disabling the button during a load stops it
            // from stacking loads, although date and outcome changes can still start overlapping
            // ones.
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadDataAsync));
            builder.AddAttribute(75, "disabled", Loading);
            builder.AddAttribute(76, "class", "tw-px-6 tw-py-2 tw-text-sm tw-font-medium tw-text-white tw-bg-primary tw-rounded-md hover:tw-bg-primary/80 disabled:tw-opacity-50");
            builder.AddContent(77, Loading ? L["Common.Loading"].Value : L["Action.Refresh"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Summary statistics
            if (Executions != null && Executions.Any())
            {
                // The cards appear whenever any rows were loaded, even if the search leaves none.
                // All their figures come from FilteredExecutions, so with zero matches they read
                // 0, 0s, 0, 0 and N/A.
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "tw-grid tw-grid-cols-5 tw-gap-4");

                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", statCardClass);
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "tw-text-2xl tw-font-bold tw-text-primary");
                builder.AddContent(84, FilteredExecutions.Count);
                builder.CloseElement();
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "tw-text-xs tw-text-headertext");
                builder.AddContent(88, L["Admin.Execution.TotalExecutions"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", statCardClass);
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "tw-text-2xl tw-font-bold tw-text-primary");
                // Shows the mean of ExecuteTimeInSeconds to one decimal place, for example 1.0 s
                // and 2.0 s give 1.5s. The Any check avoids Average throwing on an empty list.
                builder.AddContent(94, FilteredExecutions.Any()
                    ? $"{FilteredExecutions.Average(x => x.ExecuteTimeInSeconds):F1}s"
                    : "0s");
                builder.CloseElement();
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "tw-text-xs tw-text-headertext");
                builder.AddContent(98, L["Admin.Execution.AvgTime"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", statCardClass);
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "tw-text-2xl tw-font-bold tw-text-red-600");
                // Counts only the exact outcome string Error, the same test used for row colour
                // and the status badge.
                builder.AddContent(104, FilteredExecutions.Count(x => x.Outcome == "Error"));
                builder.CloseElement();
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "tw-text-xs tw-text-headertext");
                builder.AddContent(108, L["Admin.Execution.Errors"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", statCardClass);
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "tw-text-2xl tw-font-bold tw-text-primary");
                // Missing event counts add nothing, and N0 groups the digits, for example 12345
                // shows as 12,345 under an English culture.
                builder.AddContent(114, FilteredExecutions.Any()
                    ? $"{FilteredExecutions.Sum(x => x.EventCount ?? 0):N0}"
                    : "0");
                builder.CloseElement();
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "tw-text-xs tw-text-headertext");
                builder.AddContent(118, L["Admin.Execution.TotalEvents"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", statCardClass);
                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "tw-text-2xl tw-font-bold tw-text-orange-600");
                builder.AddContent(124, SlowestCalculator);
                builder.CloseElement();
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "tw-text-xs tw-text-headertext");
                builder.AddContent(128, L["Admin.Execution.SlowestType"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Error message
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                // After a failed load this panel appears above the empty-result message, because
                // both lists were cleared.
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "tw-p-4 tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-lg");
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "tw-text-red-800 tw-font-semibold");
                builder.AddContent(133, L["Common.Error"].Value);
                builder.CloseElement();
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "tw-text-red-600 tw-text-sm");
                builder.AddContent(137, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            // While the newest load is running, the spinner replaces the table entirely, so stale
            // rows are hidden rather than shown.
            if (Loading)
            {
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "tw-flex tw-flex-1 tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(140);
                builder.AddComponentParameter(141, "Text", L["Admin.Execution.LoadingExecutions"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (FilteredExecutions != null && FilteredExecutions.Any())
            {
                // The inner div scrolls, so the tab keeps its height with long result lists and
                // the sticky header below stays in view.
                builder.OpenElement(142, "div");
                builder.AddAttribute(143, "class", "tw-flex-1 tw-flex tw-flex-col tw-bg-containerwrapper-alternate tw-rounded-lg tw-overflow-hidden");
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "tw-overflow-auto tw-flex-1");
                builder.OpenElement(146, "table");
                builder.AddAttribute(147, "class", "tw-w-full tw-text-sm");

                // Header
                builder.OpenElement(148, "thead");
                builder.AddAttribute(149, "class", "tw-bg-background tw-sticky tw-top-0 tw-z-10");
                builder.OpenElement(150, "tr");
                builder.AddAttribute(151, "class", "tw-text-left tw-text-xs tw-font-semibold tw-text-headertext");

                builder.OpenElement(152, "th");
                // Each header captures a literal column name that must equal a case in
                // ApplySorting; any other name falls to the default newest-first arm.
                builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("ActionLogId")));
                builder.AddAttribute(154, "class", sortableHeaderClass);
                builder.AddContent(155, "ID ");
                builder.AddContent(156, SortIcon("ActionLogId"));
                builder.CloseElement();

                builder.OpenElement(158, "th");
                builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("StartDateTime")));
                builder.AddAttribute(160, "class", sortableHeaderClass);
                builder.AddContent(161, L["Admin.Execution.Date"].Value);
                builder.AddContent(162, " ");
                builder.AddContent(163, SortIcon("StartDateTime"));
                builder.CloseElement();

                builder.OpenElement(165, "th");
                builder.AddAttribute(166, "class", "tw-px-4 tw-py-3");
                builder.AddContent(167, L["Label.Status"].Value);
                builder.CloseElement();

                builder.OpenElement(169, "th");
                builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("DurationMilliseconds")));
                builder.AddAttribute(171, "class", sortableHeaderClass);
                builder.AddContent(172, L["Admin.Execution.ExecTime"].Value);
                builder.AddContent(173, " ");
                builder.AddContent(174, SortIcon("DurationMilliseconds"));
                builder.CloseElement();

                builder.OpenElement(176, "th");
                builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("CalculatorDisplayName")));
                builder.AddAttribute(178, "class", sortableHeaderClass);
                builder.AddContent(179, L["Admin.Execution.Calculator"].Value);
                builder.AddContent(180, " ");
                builder.AddContent(181, SortIcon("CalculatorDisplayName"));
                builder.CloseElement();

                builder.OpenElement(183, "th");
                builder.AddAttribute(184, "class", "tw-px-4 tw-py-3");
                builder.AddContent(185, L["Admin.Execution.BlockNotebook"].Value);
                builder.CloseElement();

                builder.OpenElement(187, "th");
                builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("TenantName")));
                builder.AddAttribute(189, "class", sortableHeaderClass);
                builder.AddContent(190, L["Admin.Execution.Tenant"].Value);
                builder.AddContent(191, " ");
                builder.AddContent(192, SortIcon("TenantName"));
                builder.CloseElement();

                builder.OpenElement(194, "th");
                builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("EventCount")));
                builder.AddAttribute(196, "class", sortableHeaderClass);
                builder.AddContent(197, L["Admin.Execution.Events"].Value);
                builder.AddContent(198, " ");
                builder.AddContent(199, SortIcon("EventCount"));
                builder.CloseElement();

                builder.OpenElement(201, "th");
                builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("VelocityMsPerEvent")));
                builder.AddAttribute(203, "class", sortableHeaderClass);
                builder.AddContent(204, L["Admin.Execution.Velocity"].Value);
                builder.AddContent(205, " ");
                builder.AddContent(206, SortIcon("VelocityMsPerEvent"));
                builder.CloseElement();

                builder.OpenElement(208, "th");
                builder.AddAttribute(209, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy("MemoryGB")));
                builder.AddAttribute(210, "class", sortableHeaderClass);
                builder.AddContent(211, L["Admin.Execution.Memory"].Value);
                builder.AddContent(212, " ");
                builder.AddContent(213, SortIcon("MemoryGB"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                // Rows
                builder.OpenElement(215, "tbody");
                // One row per filtered execution, in the current sort order.
                foreach (var execution in FilteredExecutions)
                {
                    builder.OpenElement(216, "tr");
                    // The colour class is appended after the shared row classes; an empty result
                    // from GetRowColorClass leaves only the base styling.
                    builder.AddAttribute(217, "class", "tw-border-t tw-border-gray-200 tw-cursor-pointer hover:tw-bg-background/50 " + GetRowColorClass(execution));
                    // The lambda captures this pass's execution, so each row navigates with its
                    // own data.
                    builder.AddAttribute(218, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToBlock(execution)));
                    // Keys each row by ActionLogId so a re-sort moves the existing row elements
                    // instead of rewriting them in place; ids must be unique within the list,
                    // because duplicate keys make the renderer throw.
                    builder.SetKey(execution.ActionLogId);

                    builder.OpenElement(219, "td");
                    builder.AddAttribute(220, "class", "tw-px-4 tw-py-3 tw-font-mono tw-text-sm");
                    builder.AddContent(221, execution.ActionLogId);
                    builder.CloseElement();

                    builder.OpenElement(223, "td");
                    builder.AddAttribute(224, "class", "tw-px-4 tw-py-3 tw-text-xs");
                    builder.AddContent(225, execution.StartDateTime.ToString("yyyy-MM-dd HH:mm"));
                    builder.CloseElement();

                    builder.OpenElement(227, "td");
                    builder.AddAttribute(228, "class", "tw-px-4 tw-py-3");
                    // Success and Error get localized badges. Any other outcome, such as
                    // Cancelled, is shown as its raw text in a grey badge.
                    if (execution.Outcome == "Success")
                    {
                        builder.OpenElement(229, "span");
                        builder.AddAttribute(230, "class", "tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full tw-bg-green-100 tw-text-green-800");
                        builder.AddContent(231, L["Admin.Execution.Success"].Value);
                        builder.CloseElement();
                    }
                    else if (execution.Outcome == "Error")
                    {
                        builder.OpenElement(232, "span");
                        builder.AddAttribute(233, "class", "tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full tw-bg-red-100 tw-text-red-800");
                        // The error text appears only as a hover tooltip on the badge.
                        builder.AddAttribute(234, "title", execution.ErrorMessage);
                        builder.AddContent(235, L["Common.Error"].Value);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(236, "span");
                        builder.AddAttribute(237, "class", "tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full tw-bg-gray-100 tw-text-gray-800");
                        builder.AddContent(238, execution.Outcome);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(240, "td");
                    builder.AddAttribute(241, "class", "tw-px-4 tw-py-3 tw-font-semibold");
                    builder.AddContent(242, execution.ExecutionTimeFormatted);
                    builder.CloseElement();

                    builder.OpenElement(244, "td");
                    builder.AddAttribute(245, "class", "tw-px-4 tw-py-3");
                    builder.OpenElement(246, "div");
                    builder.AddAttribute(247, "class", "tw-flex tw-flex-col");
                    builder.OpenElement(248, "div");
                    builder.AddAttribute(249, "class", "tw-font-medium");
                    builder.AddContent(250, execution.CalculatorDisplayName);
                    builder.CloseElement();
                    builder.OpenElement(252, "div");
                    builder.AddAttribute(253, "class", "tw-text-xs tw-text-gray-500");
                    // The raw name is shown under the formatted one, so both forms that the search
                    // matches are visible.
                    builder.AddContent(254, execution.CalculatorName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(256, "td");
                    builder.AddAttribute(257, "class", "tw-px-4 tw-py-3");
                    builder.OpenElement(258, "div");
                    builder.AddAttribute(259, "class", "tw-flex tw-flex-col tw-max-w-xs");
                    builder.OpenElement(260, "div");
                    builder.AddAttribute(261, "class", "tw-font-medium tw-truncate");
                    builder.AddAttribute(262, "title", execution.BlockTitle);
                    builder.AddContent(263, execution.BlockTitle);
                    builder.CloseElement();
                    builder.OpenElement(265, "div");
                    builder.AddAttribute(266, "class", "tw-text-xs tw-text-gray-500 tw-truncate");
                    // String concatenation treats a null name as empty, so the tooltip still reads
                    // " > notebook" when the investigation name is missing.
                    builder.AddAttribute(267, "title", execution.InvestigationName + " > " + execution.NotebookName);
                    builder.AddContent(268, execution.InvestigationName);
                    builder.AddContent(269, " > ");
                    builder.AddContent(270, execution.NotebookName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(272, "td");
                    builder.AddAttribute(273, "class", "tw-px-4 tw-py-3 tw-text-sm");
                    builder.AddContent(274, execution.TenantName);
                    builder.CloseElement();

                    builder.OpenElement(276, "td");
                    builder.AddAttribute(277, "class", "tw-px-4 tw-py-3");
                    // A missing count leaves the cell blank, unlike velocity, which shows N/A.
                    if (execution.EventCount.HasValue)
                    {
                        builder.OpenElement(278, "span");
                        builder.AddContent(279, execution.EventCount.Value.ToString("N0"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(281, "td");
                    builder.AddAttribute(282, "class", "tw-px-4 tw-py-3 tw-text-xs");
                    if (execution.VelocityMsPerEvent.HasValue)
                    {
                        builder.OpenElement(283, "span");
                        builder.AddContent(284, $"{execution.VelocityMsPerEvent.Value:F2} ms/event");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(285, "<span class=\"tw-text-gray-400\">N/A</span>");
                    }
                    builder.CloseElement();

                    builder.OpenElement(287, "td");
                    builder.AddAttribute(288, "class", "tw-px-4 tw-py-3 tw-text-xs");
                    if (execution.MemoryGB.HasValue)
                    {
                        builder.OpenElement(289, "span");
                        builder.AddContent(290, $"{execution.MemoryGB.Value:F2} GB");
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!Loading)
            {
                // Shown both when the query returned no rows and when the search filtered every
                // row out.
                builder.OpenElement(291, "div");
                builder.AddAttribute(292, "class", "tw-flex tw-flex-1 tw-items-center tw-justify-center tw-text-gray-500");
                builder.OpenElement(293, "div");
                builder.AddAttribute(294, "class", "tw-text-center");
                builder.OpenElement(295, "div");
                builder.AddAttribute(296, "class", "tw-text-lg tw-font-semibold");
                builder.AddContent(297, L["Admin.Execution.NoExecutionsFound"].Value);
                builder.CloseElement();
                builder.OpenElement(299, "div");
                builder.AddAttribute(300, "class", "tw-text-sm");
                builder.AddContent(301, L["Admin.Execution.TryAdjustingFilters"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the root div opened first. Every OpenElement above has a matching
            // CloseElement, and the pairs must stay balanced when editing.
            builder.CloseElement();
        }
    }
}
