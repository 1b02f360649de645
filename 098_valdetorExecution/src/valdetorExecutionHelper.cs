/*
 * Runs the stored investigations of named tenants and collects the outcome into the ExecuteResult
 * tree. Control descends from ExecuteTenants through ExecuteTenant, which walks each tenant's
 * projects and their investigations, into ExecuteInvestigation. That method loads the dataset log
 * with LoadLog, builds the investigation, runs its main notebook and then hands each other
 * notebook to ExecuteNotebook. ExecuteInvestigation and ExecuteNotebook catch every exception into
 * error fields on their result, so a failing investigation or notebook does not stop its siblings.
 * An optional flag restricts work to notebooks containing alert blocks, checked in the database
 * before any log is loaded.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.SolutionIO;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Execution
{
    public class ValdetorExecutionHelper
    {
        /// <summary>
        /// Copied onto each regular notebook just before it runs.
        /// </summary>
        private readonly string _databaseConnectionString;
        /// <summary>
        /// Single database wrapper shared by every lookup in this helper.
        /// </summary>
        private readonly ValdetorDatabase _database;
        /// <summary>
        /// HasAlertBlocks treats block rows whose BlocktypeId equals this constant as alert blocks.
        /// </summary>
        private const int AlertBlockTypeId = 7;
        public ValdetorExecutionHelper(string databaseConnectionString)
        {
            _database = new ValdetorDatabase(databaseConnectionString);
            _databaseConnectionString = databaseConnectionString;
        }

        /// <summary>
        /// Runs tenants one after another, awaiting each before starting the next. A tenant whose
        /// run throws is printed and left out, so the returned list can be shorter than the input.
        /// </summary>
        public async Task<List<ExecuteResultTenant>> ExecuteTenants(string[] tenants,
            bool onlyExecuteIfHasAlertBlocks = false)
        {
            var tenantResults = new List<ExecuteResultTenant>();
            foreach (var tenant in tenants)
            {
                try
                {
                    Console.WriteLine("--- Execute Tenant: " + tenant + " --------------------------------------------------------------");
                    var bk = await ExecuteTenant(tenant, onlyExecuteIfHasAlertBlocks);
                    if (bk != null)
                        tenantResults.Add(bk);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("--- Error Tenant: " + tenant + " --------------------------------------------------------------");
                    Console.WriteLine(ex.Message);
                    Console.WriteLine("--- Stack Tenant: " + tenant + " --------------------------------------------------------------");
                    Console.WriteLine(ex.StackTrace);
                }
            }

            return tenantResults;
        }

        /// <summary>
        /// Returns a result even on failure. An unknown tenant or a tenant without projects is
        /// recorded as an error. Exceptions from the project or investigation loops are only
        /// printed, leaving results already added in place.
        /// </summary>
        public async Task<ExecuteResultTenant> ExecuteTenant(string tenantName, bool onlyExecuteIfHasAlertBlocks)
        {
            var tenantExecuteResult = new ExecuteResultTenant { TenantName = tenantName };
            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var tblTenant = _database.Tenants.GetTenantByName(tenantName);
                if (tblTenant == null)
                {
                    tenantExecuteResult.ErrorMessage = "Couldn't find tenant: " + tenantName;
                    tenantExecuteResult.HasError = true;
                    Console.WriteLine(tenantExecuteResult.ErrorMessage);
                    return tenantExecuteResult;
                }

                var tblProjects = _database.Projects.GetTenantProjects(tblTenant.TenantId);
                if (!tblProjects.Any())
                {
                    tenantExecuteResult.ErrorMessage = $"Couldn't find project: {tblTenant.TenantId} for tenant: {tenantName}";
                    tenantExecuteResult.HasError = true;
                    Console.WriteLine(tenantExecuteResult.ErrorMessage);
                    return tenantExecuteResult;
                }

                foreach (var tblProject in tblProjects)
                {
                    var tblInvestigations = _database.Investigations.GetAllInvestigations(tblProject.ProjectId);
                    // A null investigation list is skipped, so that project adds nothing.
                    if (tblInvestigations != null)
                    {
                        foreach (var tblInvestigation in tblInvestigations)
                        {
                            // Each investigation is awaited in turn and its result appended
                            // whether or not it succeeded.
                            var investigationExecutionResult = await ExecuteInvestigation(tenantExecuteResult, tblProject, tblInvestigation, _databaseConnectionString, onlyExecuteIfHasAlertBlocks);
                            tenantExecuteResult.InvestigationExecutionResults.Add(investigationExecutionResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("--- Error Tenant: " + tenantName + " --------------------------------------------------------------");
                Console.WriteLine(ex.Message);
                Console.WriteLine("--- Stack Tenant: " + tenantName + " --------------------------------------------------------------");
                Console.WriteLine(ex.StackTrace);
            }

            // Wall time for the whole tenant, including every investigation run above.
            tenantExecuteResult.ExecutionTime = stopWatch.Elapsed;
            return tenantExecuteResult;
        }

        /// <summary>
        /// Returns true as soon as the group is linked to the investigation id itself or to the id
        /// of any of its notebooks, checking the investigation first.
        /// </summary>
        private bool ShouldInvestigationBeRun(TblInvestigation tblInvestigation, Guid groupId)
        {
            if (_database.EntityGroups.GetGroup(groupId, tblInvestigation.InvestigationId) != null)
                return true;
            var notebooks = _database.Notebooks.GetAll(tblInvestigation.InvestigationId);
            foreach (var tblNotebook in notebooks)
            {
                if (_database.EntityGroups.GetGroup(groupId, tblNotebook.NotebookId) != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Variant of ExecuteInvestigation for a log the caller has already loaded. It skips
        /// dataset loading and the alert-block filter, and runs only the main notebook, so
        /// NotebookExecutionResults stays empty. Exceptions are caught and stored on the result.
        /// </summary>
        public ExecuteResultInvestigation ExecuteInvestigationOnly(
            SuperLog eventLog,
            ExecuteResultTenant tenantExecuteResult,
            TblProject tblProject,
            TblInvestigation tblInvestigation,
            string databaseConnectionString)
        {
            var investigationResult = new ExecuteResultInvestigation
            { TenantResult = tenantExecuteResult, InvestigationName = tblInvestigation.InvestigationName };

            try
            {
                // Dashboard panels are not loaded for this run.
                var valdetorInvestigationIO = new InvestigationIO(tblProject.ProjectId, _database) { LoadDashboardPanels = false };

                // Thrown inside the try, so a missing tenant name becomes an execution error on
                // the result rather than escaping.
                if (tenantExecuteResult.TenantName == null)
                    throw new ArgumentNullException("tenantExecuteResult.TenantName");
                var loadStopWatch = System.Diagnostics.Stopwatch.StartNew();
                if (eventLog.ProcessName == null)
                    throw new ArgumentNullException("eventLog.ProcessName");
                investigationResult.LoadDataDuration = loadStopWatch.Elapsed;

                investigationResult.ProcessName = eventLog.ProcessName;
                var mInvestigation =
                    valdetorInvestigationIO.LoadInvestigation(
                     tblProject.ProjectId,
                      tblInvestigation.InvestigationId, eventLog);
                if (mInvestigation == null)
                {
                    investigationResult.HasError = true;
                    investigationResult.ErrorMessage = $"Couldn't load investigation: {tblInvestigation.InvestigationId}. Project: {tblProject.ProjectId}";
                    Console.WriteLine(investigationResult.ErrorMessage);
                    // A null load returns early with HasError set; Investigation and TblProject
                    // stay null on this path.
                    return investigationResult;
                }
                investigationResult.Investigation = mInvestigation;
                investigationResult.LoadErrors = mInvestigation.LoadErrors;
                investigationResult.TblProject = tblProject;
                investigationResult.TblInvestigation = tblInvestigation;
                Console.WriteLine($"Loaded investigation: {tblInvestigation.InvestigationName}, {tblInvestigation.InvestigationId}");
                investigationResult.InvestigationName = mInvestigation.Name;

                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                if (mInvestigation.MainNotebook == null)
                    throw new ArgumentNullException("mInvestigation.MainNotebook");
                // Runs every block of the main notebook; no per-notebook results are produced
                // here.
                mInvestigation.MainNotebook.ExecuteAll();
                investigationResult.ExecutionDuration = stopWatch.Elapsed;
            }
            catch (Exception ex)
            {
                investigationResult.HasError = true;
                // The stack trace is folded into the message, and the exception is also kept in
                // Ex.
                investigationResult.ErrorMessage = "Execution error: " + ex.Message + ", Stack: " + ex.StackTrace;
                investigationResult.Ex = ex;
            }
            return investigationResult;
        }

        /// <summary>
        /// Flow: optional alert pre-check, then log load, then investigation build, then the main
        /// notebook, then each regular notebook. The main notebook runs before the others. An
        /// exception anywhere in the try marks the whole investigation as failed, keeping any
        /// notebook results already added.
        /// </summary>
        public async Task<ExecuteResultInvestigation> ExecuteInvestigation(
            ExecuteResultTenant tenantExecuteResult,
            TblProject tblProject,
            TblInvestigation tblInvestigation,
            string databaseConnectionString,
            bool onlyExecuteIfHasAlertBlocks)
        {
            var investigationResult = new ExecuteResultInvestigation { TenantResult = tenantExecuteResult, InvestigationName = tblInvestigation.InvestigationName };

            try
            {
                // Built without setting LoadDashboardPanels, unlike ExecuteInvestigationOnly.
                var alertTestInvestigationIO = new InvestigationIO(tblProject.ProjectId, _database);
                var tblNotebooks = _database.Notebooks.GetAll(tblInvestigation.InvestigationId);
                var hasAlertBlocks = false;
                if (tblNotebooks != null)
                {
                    if (onlyExecuteIfHasAlertBlocks)
                    {
                        // Sets the flag when any non-main notebook holds an alert block; the loop
                        // keeps querying after the first hit.
                        foreach (var tblNotebook in tblNotebooks)
                        {
                            // The notebook named "~~MAIN~~" is excluded here and below because it
                            // runs through MainNotebook.ExecuteAll.
                            if (tblNotebook.Name != "~~MAIN~~")
                            {
                                if (HasAlertBlocks(tblNotebook))
                                {
                                    hasAlertBlocks = true;
                                }
                            }
                        }
                    }
                }

                // Returns before any log is loaded, giving an empty result without error.
                if (onlyExecuteIfHasAlertBlocks && !hasAlertBlocks)
                    return investigationResult;

                if (tenantExecuteResult.TenantName == null)
                    throw new ArgumentNullException("tenantExecuteResult.TenantName");

                var loadStopWatch = System.Diagnostics.Stopwatch.StartNew();

                Console.WriteLine("Load Log for investigation " + tblInvestigation.InvestigationName);
                // LoadLog returns null when the investigation's dataset is missing; the next check
                // turns that into an exception caught below.
                var eventLog =
                    await LoadLog(_database, tblInvestigation, tenantExecuteResult.TenantName);
                if (eventLog == null)
                    throw new ArgumentNullException("eventLog");
                Console.WriteLine($"Log loaded:  {eventLog.CaseView.Rows.Count}");

                if (eventLog.ProcessName == null)
                    throw new ArgumentNullException("eventLog.ProcessName");
                // Covers the log load from the stopwatch start above; building the investigation
                // is not included.
                investigationResult.LoadDataDuration = loadStopWatch.Elapsed;

                investigationResult.ProcessName = eventLog.ProcessName;
                var mInvestigation =
                    alertTestInvestigationIO.LoadInvestigation(
                     tblProject.ProjectId,
                      tblInvestigation.InvestigationId, eventLog);
                if (mInvestigation == null)
                {
                    investigationResult.HasError = true;
                    investigationResult.ErrorMessage = $"Couldn't load investigation: {tblInvestigation.InvestigationId}. Project: {tblProject.ProjectId}";
                    Console.WriteLine(investigationResult.ErrorMessage);
                    return investigationResult;
                }
                investigationResult.Investigation = mInvestigation;
                investigationResult.LoadErrors = mInvestigation.LoadErrors;
                investigationResult.TblProject = tblProject;
                investigationResult.TblInvestigation = tblInvestigation;
                Console.WriteLine($"Loaded investigation: {tblInvestigation.InvestigationName}, {tblInvestigation.InvestigationId}");
                investigationResult.InvestigationName = mInvestigation.Name;

                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                if (mInvestigation.MainNotebook == null)
                    throw new ArgumentNullException("mInvestigation.MainNotebook");
                mInvestigation.MainNotebook.ExecuteAll();
                // Notebooks run in the order the database returned them, each into its own result.
                if (tblNotebooks != null)
                {
                    foreach (var tblNotebook in tblNotebooks)
                    {
                        if (tblNotebook.Name != "~~MAIN~~")
                        {
                            if (onlyExecuteIfHasAlertBlocks)
                            {
                                // With the flag set, HasAlertBlocks is queried a second time per
                                // notebook, and notebooks without alert blocks get no result
                                // entry.
                                if (HasAlertBlocks(tblNotebook))
                                {
                                    var notebookResult = ExecuteNotebook(investigationResult, mInvestigation, tblNotebook);
                                    investigationResult.NotebookExecutionResults.Add(notebookResult);
                                }
                            }
                            else
                            {
                                var notebookResult = ExecuteNotebook(investigationResult, mInvestigation, tblNotebook);
                                investigationResult.NotebookExecutionResults.Add(notebookResult);
                            }
                        }
                    }
                }
                // Covers the main notebook and all regular notebooks.
                investigationResult.ExecutionDuration = stopWatch.Elapsed;
            }
            catch (Exception ex)
            {
                investigationResult.HasError = true;
                investigationResult.ErrorMessage = "Execution error: " + ex.Message + ", Stack: " + ex.StackTrace;
                investigationResult.Ex = ex;
            }
            return investigationResult;
        }

        private bool HasAlertBlocks(TblNotebook tblNotebook)
        {
            // Loads all block rows of the notebook and tests their type id; true if at least one
            // matches.
            return _database.Blocks.GetNotebookBlocks(tblNotebook.NotebookId).Where(p => p.BlocktypeId == AlertBlockTypeId).Any();
        }

        /// <summary>
        /// Throws ArgumentNullException when the tenant name is not found, and returns null when
        /// the dataset id does not resolve. Otherwise it loads the log asynchronously, then tops up
        /// its activity list and fills variant info from the dataset.
        /// </summary>
        public async Task<SuperLog> LoadLog(ValdetorDatabase db, TblInvestigation tblInvestigation, string tenantName)
        {
            var tblDataset = db.Datasets.Get(tblInvestigation.DatasetId);
            var tblTenant = db.Tenants.GetTenantByName(tenantName);
            if (tblTenant == null)
                throw new ArgumentNullException("tblTenant");
            if (tblDataset != null)
            {
                var eventLog = await DatasetReadHelper.LoadSuperLogAsync(tblTenant, tblDataset);
                eventLog.TopUpActivityInfoList();
                var varianIO = new DatasetVariantInfoIO(db);
                // Fills the log's own VariantInfoList in place, keyed by the dataset id.
                varianIO.FillVariantInfoList(eventLog.VariantInfoList, tblDataset.DatasetId);
                return eventLog;
            }
            return null;
        }

        private static void SetBaseCurrencyOnLog(ValdetorDatabase db, SuperLog log, Guid tenantId)
        {
            var baseCurrency = db.TenantSettings.GetSettingWithInheritance(tenantId, "BaseCurrency");
            // Falls back to "USD" when no setting is found through inheritance.
            log.BaseCurrency = baseCurrency ?? "USD";
        }

        private static void SetMainTimeZone(ValdetorDatabase db, SuperLog log, Guid tenantId)
        {
            var timeZoneName = db.TenantSettings.GetSettingWithInheritance(tenantId, "MainTimeZone");
            // Leaves the log's existing time zone untouched when the setting is absent.
            if (timeZoneName != null)
                log.TimeZoneName = timeZoneName;
        }

        /// <summary>
        /// Always returns a result. A notebook id missing from the loaded investigation is recorded
        /// as an error, and exceptions are caught with only their message kept.
        /// </summary>
        public ExecuteResultNotebook ExecuteNotebook(
            ExecuteResultInvestigation investigationResult,
            ValdetorInvestigation mInvestigation,
            TblNotebook tblNotebook)
        {
            var notebookExecute = new ExecuteResultNotebook
            {
                InvestigationResult = investigationResult,
                NotebookName = tblNotebook.Name,
                NotebookId = tblNotebook.NotebookId
            };

            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // Matches by id against the notebooks of the built investigation, not by name.
                var notebook = FindRegularNotebook(tblNotebook.NotebookId, mInvestigation);
                if (notebook != null)
                {
                    // Set before execution so the notebook's blocks run with this helper's
                    // connection string.
                    notebook.DatabaseConnectionString = _databaseConnectionString;
                    Console.WriteLine("Executing notebook: " + notebook.Name);

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    ExecuteNotebookBlocks(notebook, notebookExecute);
                    notebookExecute.ExecutionDuration = sw.Elapsed;
                    Console.WriteLine($"Executed notebook: {notebook.Name}, {sw.ElapsedMilliseconds} ms");
                }
                else
                {
                    notebookExecute.HasError = true;
                    notebookExecute.ErrorMessage = $"Couldn't find notebook: {tblNotebook.Name}[{tblNotebook.NotebookId}]";
                    Console.WriteLine(notebookExecute.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                notebookExecute.HasError = true;
                notebookExecute.ErrorMessage = ex.Message;
                notebookExecute.Ex = ex;
            }
            // Overwrites the inner timing with the total that also covers lookup and error
            // handling.
            notebookExecute.ExecutionDuration = stopWatch.Elapsed;

            return notebookExecute;
        }

        /// <summary>
        /// Linear scan that returns the first notebook with the id, or null when none matches.
        /// </summary>
        private static ValdetorNotebook FindRegularNotebook(Guid notebookId, ValdetorInvestigation investigation)
        {
            foreach (var notebook in investigation.NotebookList)
            {
                if (notebook.NotebookId == notebookId)
                    return notebook;
            }
            return null;
        }

        /// <summary>
        /// Exceptions from ExecuteAll are logged as warnings and swallowed. The blocks are still
        /// collected afterwards, and the notebook result is not marked as failed in that case.
        /// </summary>
        private static void ExecuteNotebookBlocks(ValdetorNotebook notebook, ExecuteResultNotebook notebookExecute)
        {
            try
            {
                notebook.ExecuteAll();
            }
            catch (Exception ex)
            {

                var msg = $"ExecuteNotebookBlocks error: {ex}";

                Log.Warning(msg);
                Console.WriteLine(msg);

            }
            // Every block is recorded whether or not it ran; the alert properties of
            // ExecuteResultNotebook read from this list.
            foreach (var block in notebook.Blocks)
            {
                notebookExecute.ExecutedBlocks.Add(block);
            }

            foreach (var block in notebook.DashboardBlocks)
            {
                notebookExecute.ExecutedDashboardBlocks.Add(block);
            }
            notebookExecute.Notebook = notebook;
        }

        /// <summary>
        /// Picks the largest unit whose total strictly exceeds 1, with one decimal. For example, 90
        /// seconds gives "1.5 minutes", while exactly one hour gives "60.0 minutes" because
        /// TotalHours is not greater than 1.
        /// </summary>
        public static string DurationToString(TimeSpan duration)
        {
            if (duration.TotalDays > 1)
                return $"{duration.TotalDays:0.0} days";
            if (duration.TotalHours > 1)
                return $"{duration.TotalHours:0.0} hours";
            if (duration.TotalMinutes > 1)
                return $"{duration.TotalMinutes:0.0} minutes";
            if (duration.TotalSeconds > 1)
                return $"{duration.TotalSeconds:0.0} seconds";
            return $"{duration.TotalMilliseconds:0.0} ms";
        }
    }
}
