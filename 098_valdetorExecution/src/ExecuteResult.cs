/*
 * Holds the outcome of an execution run as a tree. A tenant result lists investigation results,
 * each investigation result lists notebook results, and each child keeps a reference back to its
 * parent. ValdetorExecutionHelper creates and fills these objects as it runs. Notebook results
 * compute their alert data on each read from the blocks recorded as executed.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Execution
{
    /// <summary>
    /// When ExecuteInvestigation skips the run because no alert blocks exist, it returns this
    /// object with empty lists, no error and zero durations.
    /// </summary>
    public class ExecuteResultInvestigation
    {
        public ExecuteResultInvestigation()
        {
            NotebookExecutionResults = new List<ExecuteResultNotebook>();
            LoadErrors = new List<ValdetorInvestigationLoadError>();
        }
        public ExecuteResultTenant TenantResult { get; set; }
        public string InvestigationName { get; set; }
        public ValdetorInvestigation Investigation { get; set; }
        public List<ValdetorInvestigationLoadError> LoadErrors { get; set; }
        public List<ExecuteResultNotebook> NotebookExecutionResults { get; set; }
        public TimeSpan ExecutionDuration { get; set; } = new TimeSpan(0);
        public TimeSpan LoadDataDuration { get; set; } = new TimeSpan(0);
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public Exception Ex { get; set; }
        public string ProcessName { get; set; }

        /// <summary>
        /// Recounted from the list on every read; for example, three notebook results of which one
        /// has HasError gives 1.
        /// </summary>
        public int NotebookErrorCount { get { return NotebookExecutionResults.Where(p => p.HasError).Count(); } }

        public int NotebookCount { get { return NotebookExecutionResults.Count; } }

        public TblProject TblProject { get; set; }

        public TblInvestigation TblInvestigation { get; set; }
    }

    public class ExecuteResultNotebook
    {
        public ExecuteResultNotebook()
        {
            ExecutedBlocks = new List<BaseBlock>();
            ExecutedDashboardBlocks = new List<DashboardBlock>();
        }
        public Guid NotebookId { get; set; }
        public string NotebookName { get; set; }
        public ValdetorNotebook Notebook { get; set; }
        public List<BaseBlock> ExecutedBlocks { get; set; }
        public List<DashboardBlock> ExecutedDashboardBlocks { get; set; }
        public TimeSpan ExecutionDuration { get; internal set; } = new TimeSpan(0);
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public Exception Ex { get; set; }

        /// <summary>
        /// Built on AlertBlocks, so each read rescans ExecutedBlocks.
        /// </summary>
        public bool HasAlertBlock
        { get { return AlertBlocks.Any(); } }

        /// <summary>
        /// Type-tests every executed block and keeps only AlertBlock instances, in the order they
        /// were recorded.
        /// </summary>
        public AlertBlock[] AlertBlocks
        {
            get
            {
                return ExecutedBlocks.Select(block => new
                { block, alertBlock = block as AlertBlock }).
                                Where(p => p.alertBlock != null).Select(p => p.alertBlock).ToArray();
            }
        }

        /// <summary>
        /// Same filter as AlertBlocks, plus a non-null Output whose AlertTriggered flag is set; an
        /// alert block without output is left out rather than dereferenced.
        /// </summary>
        public AlertBlock[] AlertBlocksThatTriggered
        {
            get
            {
                return ExecutedBlocks.Select(block => new
                { block, alertBlock = block as AlertBlock }).
                                Where(p => p.alertBlock != null && p.alertBlock.Output != null && p.alertBlock.Output.AlertTriggered).Select(p => p.alertBlock).ToArray();
            }
        }

        /// <summary>
        /// Back reference that ExecuteNotebook sets when it creates this result.
        /// </summary>
        public ExecuteResultInvestigation InvestigationResult { get; internal set; }
    }

    /// <summary>
    /// The helper sets HasError here only when the tenant name is not found or the tenant has no
    /// projects; other exceptions are only printed.
    /// </summary>
    public class ExecuteResultTenant
    {
        public ExecuteResultTenant()
        {
            InvestigationExecutionResults = new List<ExecuteResultInvestigation>();
        }
        public string TenantName { get; set; }
        public List<ExecuteResultInvestigation> InvestigationExecutionResults { get; set; }
        public TimeSpan ExecutionTime { get; internal set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public Exception Ex { get; set; }
    }
}
