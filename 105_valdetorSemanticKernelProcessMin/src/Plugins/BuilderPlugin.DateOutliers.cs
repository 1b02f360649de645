/*
 * Exposes a kernel function that adds a date-outlier filter block to the loaded log's analysis
 * pipeline and returns a text summary for the caller. It checks that a log is loaded, builds the
 * block, counts events before and after adding it, and formats the result; failures come back as
 * error strings rather than exceptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.SemanticKernel.ProcessMining.Context;
using Newtonsoft.Json;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for building analysis pipelines (filters, calculators, etc.)
/// </summary>
public partial class BuilderPlugin
{
    [KernelFunction("remove_date_outliers")]
[Description("Remove or filter cases/events with unusual dates (e.g., 0001-01-01, 1900-01-01, dates before 2000 or after 2100)")]
    public async Task<string> RemoveDateOutliersAsync(
        [Description("If true, filter individual events with outlier dates. If false, filter entire cases containing outlier dates.")] bool filterEvents = false)
    {
        if (!_context.IsLogLoaded)
            return "Error: No data loaded. Load a CSV file first.";

        try
        {
            // Only the event-versus-case choice comes from the caller; the range method is fixed
            // to Threshold.
            var block = new Engine.FilterAndCalculator.Filter.Date.RemoveDateOutliers.FilterRemoveDateOutliers
            {
                FilterEvents = filterEvents,
                Method = ActiveRangeMethodEnum.Threshold
            };

            var casesBefore = _context.ActiveCaseView.Rows.Count;
            // Counted before adding the block so the event-level summary can compare it with the
            // count afterwards.
            var eventsBefore = _context.ActiveCaseView.GetAllEvents().Count();

            var name = filterEvents ? "Remove date outlier events" : "Remove date outlier cases";
            var json = JsonConvert.SerializeObject(new { filterEvents });

            var result = await _context.AddFilterBlockAsync(block, name, json);

            // If no active view exists after adding, the after-count falls back to 0.
            var eventsAfter = _context.ActiveCaseView?.GetAllEvents().Count() ?? 0;

            // Only event-level filtering reports event counts; case-level filtering uses the
            // general formatter labelled "Filter".
            if (filterEvents)
                return FormatBlockAddResultWithEvents(result, name, eventsBefore, eventsAfter);
            else
                return FormatBlockAddResult(result, name, "Filter");
        }
        catch (Exception ex)
        {
            return $"Error adding date outliers filter: {ex.Message}";
        }
    }
}
