using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Calculators
{
    /// <summary>
    /// Read-and-execute endpoints for calculator blocks hosted inside a notebook, scoped under
    /// /api/{tenantId}/{projectId}/notebooks/{notebookId}/calculators. Access control happens
    /// in this order: tenant/project access scope, then notebook-in-project ownership.
    /// </summary>
    public partial class CalculatorsController : PublicApiControllerBase
    {
        /// <summary>
        /// Parse TopNVariants out of a stored settings JSON. Mirrors CalculatorMappers.FromProcessFollowsConfiguration
        /// but reads only the one field the status response needs. Falls back to the block default (5) when the
        /// stored JSON is missing, empty, or malformed — the status endpoint is read-only and shouldn't 500 just
        /// because one block has odd data.
        /// </summary>
        private static int ExtractProcessFollowsTopN(string? configuration)
        {
            try
            {
                // Null, empty and whitespace-only input all take the default without calling the
                // mapper.
                if (string.IsNullOrWhiteSpace(configuration)) return 5;
                return CalculatorMappers.FromProcessFollowsConfiguration(configuration).DefaultTopNVariants;
            }
            catch
            {
                // Any exception from parsing, including one from unexpected JSON shape, maps to
                // the same default 5 as missing input, so callers cannot tell stored 5 from a
                // fallback.
                return 5;
            }
        }

        /// <summary>See ExtractProcessFollowsTopN: same defensive pattern for the Process Map sort method enum.</summary>
        private static string ExtractProcessMapSort(string? configuration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return "Frequency_PlusLength";
                // The enum is returned as its name via ToString, so renaming an enum member
                // changes the response text.
                return CalculatorMappers.FromProcessMapConfiguration(configuration).VariantSortMethod.ToString();
            }
            catch
            {
                // Must match the string the empty branch returns so missing and malformed
                // configurations look the same to the caller.
                return "Frequency_PlusLength";
            }
        }

        /// <summary>See ExtractProcessFollowsTopN: same defensive pattern for the Activity Count By Period time-span type.</summary>
        private static string ExtractActivityCountByPeriodType(string? configuration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return "Days";
                return CalculatorMappers.FromActivityCountByPeriodConfiguration(configuration).TimeSpanDurationType.ToString();
            }
            catch
            {
                // Kept equal to the empty-input default so both fallback paths agree.
                return "Days";
            }
        }

        /// <summary>See ExtractProcessFollowsTopN: same defensive pattern for Time From Activity To Activity From/To.</summary>
        private static (string From, string To) ExtractTimeFromTo(string? configuration)
        {
            try
            {
                // Both parts fall back together; a partial result is never returned.
                if (string.IsNullOrWhiteSpace(configuration)) return (string.Empty, string.Empty);
                var dto = CalculatorMappers.FromTimeFromActivityToActivityConfiguration(configuration);
                return (dto.FromEventValue, dto.ToEventValue);
            }
            catch
            {
                return (string.Empty, string.Empty);
            }
        }

        /// <summary>See ExtractProcessFollowsTopN: same defensive pattern for Time To Activity EventValue.</summary>
        private static string ExtractTimeToActivityValue(string? configuration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                return CalculatorMappers.FromTimeToActivityConfiguration(configuration).EventValue;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Extract the event-column name a frequency-by-event block reads. Generalises across the four
        /// frequency calculators: case_frequency_by_first_event uses EventColumnName, case_frequency_by_last_event
        /// uses EventColumnName, ends_with_frequency and starts_with_frequency use ColumnName. Other slugs and
        /// malformed configurations return an empty string.</summary>
        private static string ExtractFreqColumnName(string? configuration, string slug)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                // Slug comparison is exact and case-sensitive; a slug differing only in case falls
                // to the default empty result.
                switch (slug)
                {
                    case "case-frequency-by-first-event":
                        return CalculatorMappers.FromCaseFrequencyByFirstEventConfiguration(configuration).EventColumnName;
                    case "case-frequency-by-last-event":
                        return CalculatorMappers.FromCaseFrequencyByLastEventConfiguration(configuration).EventColumnName;
                    case "ends-with-frequency":
                        return CalculatorMappers.FromEndsWithFrequencyConfiguration(configuration).ColumnName;
                    case "starts-with-frequency":
                        return CalculatorMappers.FromStartsWithFrequencyConfiguration(configuration).ColumnName;
                    default:
                        return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Extract the AttributeColumnName a single-attribute value-statistic block reads. Average / Max / Min / Median
        /// all share the pattern. Other slugs and malformed configurations return an empty string.</summary>
        private static string ExtractAttributeColumnName(string? configuration, string slug)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                // Slugs outside these four return empty without parsing the configuration.
                switch (slug)
                {
                    case "attribute-average":   return CalculatorMappers.FromAttributeAverageConfiguration(configuration).AttributeColumnName;
                    case "attribute-max":       return CalculatorMappers.FromAttributeMaxConfiguration(configuration).AttributeColumnName;
                    case "attribute-min":       return CalculatorMappers.FromAttributeMinConfiguration(configuration).AttributeColumnName;
                    case "attribute-median":    return CalculatorMappers.FromAttributeMedianConfiguration(configuration).AttributeColumnName;
                    default:                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Extract the ColumnName a frequency-by-attribute block reads. Missing or malformed configurations return an
        /// empty string.</summary>
        private static string ExtractBreakdownColumn(string? configuration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                var dto = CalculatorMappers.FromFrequencyByAttributeConfiguration(configuration);
                return dto.ColumnName;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Extract the ColumnName a histogram block reads. Empty string when configuration is missing or unreadable.</summary>
        private static string ExtractHistogramColumn(string? configuration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                var dto = CalculatorMappers.FromHistogramConfiguration(configuration);
                return dto.ColumnName;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Extract the Calculation Mode a histogram block uses.</summary>
        private static string ExtractHistogramMode(string? configuration)
        {
            try
            {
                // Unlike the Process Map and period helpers, this has no named default; an
                // unreadable mode reports empty rather than a mode value.
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                // Parses the same configuration again independently of ExtractHistogramColumn, so
                // each field falls back on its own.
                var dto = CalculatorMappers.FromHistogramConfiguration(configuration);
                return dto.CalculationMode.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Extract the OverTimePeriod a rate-over-time block uses. Empty string when configuration is missing or unreadable.</summary>
        private static string ExtractRateOverTimePeriod(string? configuration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                var dto = CalculatorMappers.FromRateOverTimeConfiguration(configuration);
                return dto.OverTimePeriod.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Extract the OverTimePeriod a Cases-By-Category-Over-Time block uses.</summary>
        private static string ExtractCasesByCategoryPeriod(string? configuration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(configuration)) return string.Empty;
                var dto = CalculatorMappers.FromCasesByCategoryOverTimeConfiguration(configuration);
                return dto.OverTimePeriod.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        #region Helpers

        /// <summary>
        /// Verify the notebook lives in the project. Returns null on success, or a 404 ProblemDetails on miss.
        /// </summary>
        private ActionResult? VerifyNotebookInProject(Guid notebookId, Guid projectId)
        {
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
                return NotFound(Build404("Notebook", notebookId));

            // Project is reached via the notebook's parent investigation.
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            // A notebook in another project gets the same 404 as a notebook that does not exist,
            // so callers cannot probe notebook ids across projects.
            if (investigation == null || investigation.ProjectId != projectId)
                return NotFound(Build404("Notebook", notebookId));

            return null;
        }

        /// <summary>Pull the current user's GUID from the 'user_id' claim, or null if unparseable.</summary>
        private Guid? GetCurrentUserGuid()
        {
            var rawValue = User.FindFirst("user_id")?.Value;
            // A missing claim and a claim that is not a valid GUID both return null; callers
            // cannot distinguish them.
            if (rawValue != null && Guid.TryParse(rawValue, out Guid userId))
                return userId;
            return null;
        }

        /// <summary>
        /// Find the requested notebook in the cached project: each investigation's main notebook first,
        /// then its additional notebooks. Null when the project is not loaded or has no such notebook.
        /// </summary>
        private static ValdetorNotebook? FindCachedNotebook(Engine.Project.ValdetorProject? project, Guid notebookId)
        {
            if (project == null) return null;
            foreach (var inv in project.Investigations)
            {
                // The main notebook is checked before the additional list of the same
                // investigation, and investigations are walked in order; the first match wins if
                // an id were ever repeated.
                if (inv.MainNotebook?.NotebookId == notebookId)
                    return inv.MainNotebook;
                var extra = inv.NotebookList.FirstOrDefault(n => n.NotebookId == notebookId);
                if (extra != null) return extra;
            }
            return null;
        }

        /// <summary>
        /// Synchronous re-check: peek at the cached project and return the typed engine block, or null when
        /// the cache does not have one. Used after ExecuteNotebookAndWaitAsync to reflect the engine's
        /// post-execution OutputData / TimeExecuted onto the response.
        /// </summary>
        private static CalculatorBlock? FindCachedCalculatorBlock(Engine.Project.ValdetorProject? project, Guid notebookId, Guid blockId)
        {
            var notebook = FindCachedNotebook(project, notebookId);
            if (notebook == null) return null;
            // Only CalculatorBlock instances are considered; a non-calculator block with the same
            // id is ignored and yields null.
            return notebook.Blocks.OfType<CalculatorBlock>().FirstOrDefault(b => b.BlockId == blockId);
        }

        /// <summary>
        /// Snapshot of block-level engine state. Surfaces error / warning so a caller polling the status
        /// endpoint can tell the difference between "no output yet", "computed cleanly", and "engine
        /// rejected my inputs" without re-running execute.
        /// </summary>
        private BlockStatus TryGetBlockStatus(Guid projectId, Guid notebookId, Guid blockId)
        {
            try
            {
                // Only a project already loaded in the cache is consulted; this never triggers a
                // load, so an unloaded project reads as "no status" rather than an error.
                var project = ValdetorCache.GetProjectIfLoaded(projectId);
                var calcBlock = FindCachedCalculatorBlock(project, notebookId, blockId);
                // A missing block and an unloaded project both yield the all-false status,
                // identical to a block that has never run.
                if (calcBlock == null)
                    return new BlockStatus(false, null, false, null, false, null);

                var isError = calcBlock.HasError;
                var isWarning = calcBlock.HasWarning;
                // Output counts as available only when all three hold: executed, not errored, and
                // OutputData present. An errored block never reports output even if stale
                // OutputData is still attached from an earlier run.
                var outputAvailable = calcBlock.HasExecuted && !isError && calcBlock.OutputData != null;

                // LastExecutedUtc only populates once the block has executed. ErrorMessage /
                // WarningMessage only populate when their respective flags are true.
                return new BlockStatus(
                    OutputAvailable: outputAvailable,
                    LastExecutedUtc: calcBlock.HasExecuted ? calcBlock.TimeExecuted : null,
                    HasError: isError,
                    ErrorMessage: isError ? calcBlock.ErrorMessage : null,
                    HasWarning: isWarning,
                    EngineWarningMessage: isWarning ? calcBlock.WarningMessage : null);
            }
            catch
            {
                // Any failure while reading engine state degrades to the all-false status so the
                // read-only status endpoint does not return a 500.
                return new BlockStatus(false, null, false, null, false, null);
            }
        }

        /// <summary>
        /// Execute a notebook through the engine ExecutionQueue and wait for it to finish (or for the
        /// timeout to expire), polling the notebook-level IsExecuted flag every 250 ms.
        /// </summary>
        private static async Task ExecuteNotebookAndWaitAsync(ValdetorNotebook notebook, TimeSpan timeout)
        {
            // Queuing happens before the stopwatch starts, so the timeout measures only the wait,
            // not the enqueue call.
            ExecutionQueue.Instance.AddToQueue(notebook);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // The loop exits on whichever comes first, IsExecuted or the timeout; a timeout does
            // not throw, so callers cannot tell the two apart from this method and must read block
            // state afterwards. Each check can overshoot the timeout by up to one 250 ms delay.
            while (!notebook.IsExecuted && sw.Elapsed < timeout)
            {
                // With a 30 s timeout this polls about 120 times; the delay frees the request
                // thread between checks.
                await Task.Delay(250);
            }
        }

        #endregion

        /// <summary>
        /// Positional order is OutputAvailable, LastExecutedUtc, HasError, ErrorMessage,
        /// HasWarning, EngineWarningMessage; the all-empty constructions elsewhere in this class
        /// rely on it, so reordering fields silently changes their meaning.
        /// </summary>
        private record BlockStatus(
            bool OutputAvailable,
            DateTime? LastExecutedUtc,
            bool HasError,
            string? ErrorMessage,
            bool HasWarning,
            string? EngineWarningMessage);
    }
}
