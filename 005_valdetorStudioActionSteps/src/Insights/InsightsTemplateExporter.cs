/*
 * Runs every global notebook template against one dataset's event log and collects what each
 * calculator block produced, so the numbers can be compared outside the studio. ExportAllTemplates
 * drives the run: it lists the templates, finds or creates one hosting investigation for the
 * project, loads the event log once, then passes each template with that shared log and
 * investigation to ProcessTemplate. ProcessTemplate turns the template's MCL into a notebook (or
 * reuses one of the same name), reloads the investigation, executes the notebook and hands each
 * calculator block to ExtractBlockOutput. ExtractBlockOutput flattens single values, key-value
 * tables and sample rows through ConvertValue. The result classes at the end hold this tree, and
 * ExportToJson and GenerateMetricSummary render it as JSON or text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.SolutionIO;
using valdetor.SolutionIO.MCL;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Export helper for template calculator outputs.
    /// Loads all global notebook templates, executes them against event data,
    /// and exports the calculator block outputs for comparison with original metric values.
    ///
    /// Unlike knowledge generation (which filters results), this export captures
    /// ALL calculator outputs without filtering to enable metric extraction.
    /// </summary>
    public class InsightsTemplateExporter
    {
        /// <summary>
        /// Used for every lookup and insert here, and passed on to MclNotebookReader,
        /// InvestigationIO and DatasetVariantInfoIO.
        /// </summary>
        private readonly ValdetorDatabase _database;
        /// <summary>
        /// Only read in ProcessTemplate, where it is set on each notebook before execution; the
        /// exporter's own database calls do not use it.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Resolved to a tenant record in LoadEventLogAsync; an unknown name throws there and ends
        /// the whole export with Error set.
        /// </summary>
        private readonly string _tenantName;
        /// <summary>
        /// Scopes the investigation name lookup, the new investigation and each investigation load.
        /// </summary>
        private readonly Guid _projectId;
        /// <summary>
        /// Selects the dataset whose event log is loaded, and is stored on a newly created export
        /// investigation.
        /// </summary>
        private readonly Guid _datasetId;

        /// <summary>
        /// Stores the arguments as given without checking them, so a null database or unknown
        /// tenant only shows up as Error in the result of ExportAllTemplates.
        /// </summary>
        public InsightsTemplateExporter(
            ValdetorDatabase database,
            string connectionString,
            string tenantName,
            Guid projectId,
            Guid datasetId)
        {
            _database = database;
            _connectionString = connectionString;
            _tenantName = tenantName;
            _projectId = projectId;
            _datasetId = datasetId;
        }

        /// <summary>
        /// Export all global notebook templates for a project/dataset.
        /// Finds or creates an export investigation, instantiates each template as a notebook,
        /// executes it and extracts calculator outputs.
        /// </summary>
        public async Task<TemplateExportResult> ExportAllTemplates(Guid? createdByUserId = null)
        {
            // Identity fields and the start time are filled first so that even a failed run
            // returns a result naming its dataset and project.
            var result = new TemplateExportResult
            {
                DatasetId = _datasetId,
                ProjectId = _projectId,
                ExportDate = DateTime.UtcNow
            };

            // Timed across the whole run, including failures, because TotalExecutionMs is written
            // after the outer catch.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            // Failures before the loop (template query, investigation setup, event log load) land
            // in the outer catch and set Error; a failure inside one template is caught per
            // template so the rest still run.
            try
            {
                // Get all global notebook templates
                var templates = _database.NotebookTemplates.GetTemplatesForTenant(null)
                    .Where(t => t.IsGlobal)
                    .ToList();

                // Counts templates found, not processed: if the event log fails this keeps the
                // full count while TemplateResults stays empty, e.g. 12 found, 0 successes, 0
                // errors.
                result.TotalTemplateCount = templates.Count;
                Log.Information($"[TemplateExporter] Found {templates.Count} global templates");

                // Find or create an investigation for execution
                var investigation = FindOrCreateExportInvestigation();
                // Recorded before loading the event log so the result names the hosting
                // investigation even if the load fails.
                result.InvestigationId = investigation.InvestigationId;

                Log.Information($"[TemplateExporter] Using investigation: {investigation.InvestigationId}");

                // Load event log
                var eventLog = await LoadEventLogAsync();
                // An exception from the load skips this check and reaches the outer catch instead.
                if (eventLog == null)
                {
                    result.Error = "Could not load event log";
                    return result;
                }

                // Process each template
                foreach (var template in templates)
                {
                    // Each template gets its own try so one throwing template adds a failed entry
                    // and the loop moves on.
                    try
                    {
                        Log.Information($"[TemplateExporter] Processing template: {template.Name}");

                        // ProcessTemplate does its work synchronously and returns a completed
                        // Task, so templates run one after another against the same event log
                        // instance.
                        var templateResult = await ProcessTemplate(template, investigation, eventLog, createdByUserId);
                        result.TemplateResults.Add(templateResult);

                        // Each pass adds one entry and bumps one counter, so SuccessCount plus
                        // ErrorCount equals the entries added in this loop.
                        if (templateResult.Success)
                        {
                            result.SuccessCount++;
                        }
                        else
                        {
                            result.ErrorCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"[TemplateExporter] Error processing template {template.Name}");
                        // This entry carries only name, id and message; NotebookId stays empty and
                        // ExecutionMs stays 0.
                        result.TemplateResults.Add(new TemplateExecutionResult
                        {
                            TemplateName = template.Name,
                            TemplateId = template.NotebookTemplateId,
                            Success = false,
                            Error = ex.Message
                        });
                        result.ErrorCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[TemplateExporter] Fatal error during export");
                result.Error = ex.Message;
            }

            stopwatch.Stop();
            result.TotalExecutionMs = stopwatch.ElapsedMilliseconds;

            return result;
        }

        /// <summary>
        /// Find or create an investigation for template execution.
        /// This investigation is used to host template notebooks during export.
        /// </summary>
        private TblInvestigation FindOrCreateExportInvestigation()
        {
            // The fixed name is the lookup key, so every export for the same project reuses the
            // investigation first created under it.
            var investigationName = "Insights - Template Export";

            // Check if investigation already exists
            var existing = _database.Investigations.FindByName(_projectId, investigationName);
            // An existing investigation is returned as is; its dataset is not compared with
            // _datasetId and no main notebook is added.
            if (existing != null)
            {
                Log.Information("[TemplateExporter] Found existing export investigation");
                return existing;
            }

            // Create new investigation
            var investigation = new TblInvestigation
            {
                InvestigationId = Guid.NewGuid(),
                ProjectId = _projectId,
                DatasetId = _datasetId,
                InvestigationName = investigationName,
                InvestigationDescription = "Diagnostic investigation for exporting all template calculator outputs",
                InvestigationFolderId = null,
                InvestigationOrder = 9999,
                DateCreated = DateTime.UtcNow,
                IsUsedForOperationCenter = false,
                IsBaseKnowledge = false
            };

            // The investigation row is added before the notebook that points at it.
            _database.Investigations.Add(investigation);

            // Create main notebook
            var mainNotebook = new TblNotebook
            {
                NotebookId = investigation.InvestigationId,
                InvestigationId = investigation.InvestigationId,
                Name = "~~MAIN~~",
                Description = "Main notebook",
                NotebookOrder = 0,
                NotebookType = 1,
                DateCreated = DateTime.UtcNow
            };

            // The main notebook shares its id with the investigation; ProcessTemplate relies on
            // this by passing the investigation id as the main notebook id to the MCL reader.
            _database.Notebooks.Add(mainNotebook);

            Log.Information($"[TemplateExporter] Created new export investigation: {investigation.InvestigationId}");
            return investigation;
        }

        /// <summary>
        /// Process a single template - find or create notebook, execute, extract results.
        /// </summary>
        private Task<TemplateExecutionResult> ProcessTemplate(
            TblNotebookTemplate template,
            TblInvestigation investigation,
            SuperLog eventLog,
            Guid? createdByUserId)
        {
            // Success defaults to false, so every early return below yields a failed entry
            // carrying only Error.
            var result = new TemplateExecutionResult
            {
                TemplateName = template.Name,
                TemplateId = template.NotebookTemplateId
            };

            // Early returns skip the stop below, so results that fail validation or lookup report
            // ExecutionMs as 0.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // A template without MCL cannot become a notebook; it is reported as failed
                // without touching the database.
                if (string.IsNullOrEmpty(template.MclText))
                {
                    result.Error = "Template has no MCL definition";
                    return Task.FromResult(result);
                }

                // FIRST: Check if notebook already exists (auto-generated or MCL-created templates)
                var existingNotebook = _database.Notebooks.Find(investigation.InvestigationId, template.Name);
                TblNotebook tblNotebook;

                if (existingNotebook != null)
                {
                    // Use existing notebook - don't create new one
                    tblNotebook = existingNotebook;
                    Log.Information($"[TemplateExporter] Reusing existing notebook: {template.Name}");
                }
                else
                {
                    // Create notebook from MCL
                    var reader = new MclNotebookReader(
                        new valdetor.Engine.Blocks.Factory.ReplaceGuidsList(),
                        _database,
                        createdByUserId);

                    var mainNotebookId = investigation.InvestigationId;  // Use investigation ID as temp main notebook
                    // Order 10 places template notebooks after the main notebook, which was
                    // created with order 0.
                    tblNotebook = reader.CreateNotebookFromMcl(
                        template.MclText,
                        investigation.InvestigationId,
                        mainNotebookId,
                        newNotebookOrder: 10);

                    Log.Information($"[TemplateExporter] Created notebook from template: {template.Name}");
                }

                // Taken from the stored notebook row, so the result identifies the notebook even
                // when the later load or lookup fails.
                result.NotebookId = tblNotebook.NotebookId;
                result.NotebookName = tblNotebook.Name;

                // Load the investigation without dashboard panels
                var investigationIO = new InvestigationIO(_projectId, _database)
                {
                    LoadDashboardPanels = false
                };

                // Reloaded once per template, after the notebook has been created or found; with
                // 12 templates this happens 12 times against the same event log.
                var valdetorInvestigation = investigationIO.LoadInvestigation(
                    _projectId,
                    investigation.InvestigationId,
                    eventLog);

                if (valdetorInvestigation == null)
                {
                    result.Error = "Could not load investigation";
                    return Task.FromResult(result);
                }

                // Find the notebook we just created/updated
                ValdetorNotebook targetNotebook = null;
                // Matched by id rather than name; the id comes from the row created or reused
                // above.
                foreach (var notebook in valdetorInvestigation.NotebookList)
                {
                    if (notebook.NotebookId == tblNotebook.NotebookId)
                    {
                        targetNotebook = notebook;
                        break;
                    }
                }

                // Reported as a failure rather than thrown, so the notebook id and name already
                // set stay in the result.
                if (targetNotebook == null)
                {
                    result.Error = "Could not find notebook in investigation";
                    return Task.FromResult(result);
                }

                // Set database connection for filter/summarize blocks that need event data
                targetNotebook.DatabaseConnectionString = _connectionString;

                // Execute the notebook
                targetNotebook.ExecuteAll();

                // Extract calculator block outputs
                foreach (var block in targetNotebook.Blocks)
                {
                    // Only CalculatorBlock instances are exported; other block types are skipped,
                    // so BlockCount counts calculator outputs, not all blocks.
                    if (block is CalculatorBlock calculatorBlock)
                    {
                        var blockOutput = ExtractBlockOutput(calculatorBlock);
                        result.BlockOutputs.Add(blockOutput);
                    }
                }

                // Success means the notebook ran without throwing; individual calculator blocks
                // can still carry their own Success false and Error.
                result.Success = true;
                result.BlockCount = result.BlockOutputs.Count;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"[TemplateExporter] Error processing template {template.Name}");
                result.Error = ex.Message;
            }

            stopwatch.Stop();
            result.ExecutionMs = stopwatch.ElapsedMilliseconds;

            return Task.FromResult(result);
        }

        /// <summary>
        /// Extract output data from a calculator block.
        /// </summary>
        private BlockOutputResult ExtractBlockOutput(CalculatorBlock block)
        {
            // Success needs the block to have run with no error; a block that never executed is
            // false here but still goes through the extraction below.
            var blockOutput = new BlockOutputResult
            {
                BlockId = block.BlockId,
                BlockTitle = block.Title,
                OperatorName = ((BaseBlock)block).GetOperatorTypeName(),
                Success = block.HasExecuted && !block.HasError
            };

            // On error only the message is copied; no single value or table fields are filled.
            if (block.HasError)
            {
                blockOutput.Error = block.ErrorMessage;
                return blockOutput;
            }

            // Extraction failures are logged as warnings and the partly filled result is returned
            // with Success unchanged, so a block can read as successful yet lack table data.
            try
            {
                // Extract single value if present
                if (block.OutputData != null)
                {
                    // HasSingleValue is set only when the output reports one, so a null
                    // SingleValue with HasSingleValue true means the value itself was null or
                    // DBNull.
                    if (block.OutputData.HasSingleValue())
                    {
                        blockOutput.SingleValue = ConvertValue(block.OutputData.SingleValue);
                        blockOutput.HasSingleValue = true;
                    }

                    // Extract table data
                    if (block.OutputData.Tables != null && block.OutputData.Tables.Length > 0)
                    {
                        // Only the first table is described in detail; TableCount shows how many
                        // were produced, e.g. 3 means the second and third are not read.
                        blockOutput.TableCount = block.OutputData.Tables.Length;

                        // Process first table (most calculators have one output table)
                        var table = block.OutputData.Tables[0];
                        blockOutput.FirstTableRowCount = table.Rows.Count;
                        blockOutput.FirstTableColumnCount = table.Columns.Count;

                        // Extract column names
                        blockOutput.ColumnNames = new List<string>();
                        foreach (DataColumn col in table.Columns)
                        {
                            blockOutput.ColumnNames.Add(col.ColumnName);
                        }

                        // Check if this is a key-value table (CaseCount, ActivityCount, etc.)
                        if (IsKeyValueTable(table))
                        {
                            // Key-value data is added on top of the column names and sample rows,
                            // not instead of them.
                            blockOutput.KeyValueData = ExtractKeyValueData(table);
                        }

                        // Extract sample data (first 10 rows for inspection)
                        blockOutput.SampleRows = ExtractSampleRows(table, 10);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[TemplateExporter] Error extracting output from block {block.BlockId}: {ex.Message}");
            }

            return blockOutput;
        }

        /// <summary>
        /// Check if a table is a key-value table (has Name/Value structure).
        /// </summary>
        private bool IsKeyValueTable(DataTable table)
        {
            // Fewer than two columns cannot hold a key and a value.
            if (table.Columns.Count < 2) return false;

            // Check for common key-value column patterns
            var firstColName = table.Columns[0].ColumnName?.ToLowerInvariant() ?? "";
            // Names are compared lowercased; a null name becomes empty and never matches.
            var secondColName = table.Columns[1].ColumnName?.ToLowerInvariant() ?? "";

            // Example: columns Metric and Count match; Name and Total do not, nor does Value in
            // first position. Any further columns are ignored.
            return (firstColName == "name" || firstColName == "label" || firstColName == "metric") &&
                   (secondColName == "value" || secondColName == "count" || secondColName == "result");
        }

        /// <summary>
        /// Extract key-value data from a key-value table.
        /// </summary>
        private Dictionary<string, object> ExtractKeyValueData(DataTable table)
        {
            var data = new Dictionary<string, object>();

            foreach (DataRow row in table.Rows)
            {
                // The first column is the key and the second the value, the layout IsKeyValueTable
                // checked; a DBNull key becomes an empty string and the row is skipped.
                var key = row[0]?.ToString();
                if (!string.IsNullOrEmpty(key))
                {
                    // A repeated key overwrites the earlier row, so rows Cases 5 then Cases 7
                    // leave Cases mapped to 7.
                    data[key] = ConvertValue(row[1]);
                }
            }

            return data;
        }

        /// <summary>
        /// Extract sample rows from a table.
        /// </summary>
        private List<Dictionary<string, object>> ExtractSampleRows(DataTable table, int maxRows)
        {
            var rows = new List<Dictionary<string, object>>();

            int rowCount = 0;
            foreach (DataRow row in table.Rows)
            {
                // Stops after maxRows; with 25 rows and maxRows 10 the list holds rows 0 to 9, and
                // a table with 3 rows yields 3.
                if (rowCount >= maxRows) break;

                var rowData = new Dictionary<string, object>();
                foreach (DataColumn col in table.Columns)
                {
                    // Keyed by column name, so each sample row has one entry per column.
                    rowData[col.ColumnName] = ConvertValue(row[col]);
                }
                rows.Add(rowData);
                rowCount++;
            }

            return rows;
        }

        /// <summary>
        /// Convert a value to a JSON-serializable type.
        /// </summary>
        private object ConvertValue(object value)
        {
            // Null and DBNull both become null so they serialize the same way.
            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            // Handle special types
            if (value is int || value is long || value is double || value is decimal || value is float)
            {
                // Common numeric types pass through; others such as short, byte or Guid fall to
                // the string fallback below.
                return value;
            }

            if (value is string)
            {
                return value;
            }

            if (value is bool)
            {
                return value;
            }

            if (value is DateTime dt)
            {
                // The Z is written as a literal character; the DateTime's Kind is not checked and
                // no conversion to UTC is done.
                return dt.ToString("yyyy-MM-ddTHH:mm:ssZ");
            }

            if (value is TimeSpan ts)
            {
                // Durations become total seconds as a double, e.g. 1 minute 30 seconds becomes 90.
                return ts.TotalSeconds;
            }

            // Fallback: convert to string
            try
            {
                // Any remaining type is reduced to its string form.
                return value.ToString();
            }
            catch
            {
                // A ToString that throws yields null instead of failing the block.
                return null;
            }
        }

        /// <summary>
        /// Load event log from database.
        /// </summary>
        private async Task<SuperLog> LoadEventLogAsync()
        {
            // Both lookups throw rather than return null, so a missing tenant or dataset ends
            // ExportAllTemplates in its outer catch.
            var tenant = _database.Tenants.GetTenantByName(_tenantName);
            if (tenant == null)
            {
                throw new Exception($"Tenant not found: {_tenantName}");
            }

            var dataset = _database.Datasets.Get(_datasetId);
            if (dataset == null)
            {
                throw new Exception($"Dataset not found: {_datasetId}");
            }

            // Loaded once per export and shared by every template's notebook.
            var superLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);

            // Enrich activity info
            superLog.TopUpActivityInfoList();

            // Fill variant info list
            var variantIO = new DatasetVariantInfoIO(_database);
            // Variant info is filled in place on the log's own list for this dataset id.
            variantIO.FillVariantInfoList(superLog.VariantInfoList, dataset.DatasetId);

            return superLog;
        }

        /// <summary>
        /// Export results to JSON file.
        /// </summary>
        public static string ExportToJson(TemplateExportResult result, string filePath = null)
        {
            // Indented output with nulls kept, so absent values such as SingleValue or Error
            // appear as explicit null fields; DateFormatString applies to DateTime properties like
            // ExportDate.
            var json = JsonConvert.SerializeObject(result, new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Include,
                DateFormatString = "yyyy-MM-ddTHH:mm:ssZ"
            });

            // Without a path only the string is returned; with one, WriteAllText overwrites the
            // file and the same string is still returned.
            if (!string.IsNullOrEmpty(filePath))
            {
                System.IO.File.WriteAllText(filePath, json);
                Log.Information($"[TemplateExporter] Exported results to: {filePath}");
            }

            return json;
        }
    }

    #region Result Classes

    /// <summary>
    /// Result of exporting all template calculator outputs.
    /// </summary>
    public class TemplateExportResult
    {
        /// <summary>
        /// Copied from the exporter's constructor arguments at the start of ExportAllTemplates.
        /// </summary>
        public Guid DatasetId { get; set; }
        public Guid ProjectId { get; set; }
        /// <summary>
        /// Empty Guid when the run failed before the hosting investigation was found or created.
        /// </summary>
        public Guid InvestigationId { get; set; }
        /// <summary>
        /// Start time in UTC, set before any work runs.
        /// </summary>
        public DateTime ExportDate { get; set; }

        /// <summary>
        /// Initialized so entries can be added without a null check; holds one entry per template
        /// reached by the loop.
        /// </summary>
        public List<TemplateExecutionResult> TemplateResults { get; set; } = new List<TemplateExecutionResult>();

        /// <summary>
        /// Templates found, which exceeds SuccessCount plus ErrorCount when the run stopped before
        /// the loop.
        /// </summary>
        public int TotalTemplateCount { get; set; }
        public int SuccessCount { get; set; }
        public int ErrorCount { get; set; }
        /// <summary>
        /// Wall time of the whole ExportAllTemplates call in milliseconds.
        /// </summary>
        public long TotalExecutionMs { get; set; }

        /// <summary>
        /// Set only by run-level failures; per-template failures go to the entries in
        /// TemplateResults.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Generate a summary of all metrics found.
        /// </summary>
        public string GenerateMetricSummary()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("=== TEMPLATE CALCULATOR OUTPUT SUMMARY ===");
            sb.AppendLine($"Export Date: {ExportDate:yyyy-MM-dd HH:mm:ss}");
            // Example: 9 successes out of 12 found prints Templates: 9/12 successful.
            sb.AppendLine($"Templates: {SuccessCount}/{TotalTemplateCount} successful");
            sb.AppendLine();

            // Failed templates and, below, failed blocks are left out entirely, so the summary
            // lists only working outputs.
            foreach (var templateResult in TemplateResults.Where(t => t.Success))
            {
                sb.AppendLine($"## Template: {templateResult.TemplateName}");
                sb.AppendLine();

                foreach (var block in templateResult.BlockOutputs.Where(b => b.Success))
                {
                    sb.AppendLine($"  ### {block.OperatorName} ({block.BlockTitle})");

                    if (block.HasSingleValue)
                    {
                        sb.AppendLine($"      SingleValue: {block.SingleValue}");
                    }

                    // Key-value data, when present, replaces the table metadata lines; sample rows
                    // are never printed.
                    if (block.KeyValueData != null && block.KeyValueData.Count > 0)
                    {
                        sb.AppendLine($"      KeyValue Data ({block.KeyValueData.Count} items):");
                        foreach (var kv in block.KeyValueData)
                        {
                            // Values print in their default string form; a null value prints as
                            // nothing after the colon.
                            sb.AppendLine($"        - \"{kv.Key}\": {kv.Value}");
                        }
                    }
                    else if (block.TableCount > 0)
                    {
                        sb.AppendLine($"      Tables: {block.TableCount}");
                        sb.AppendLine($"      First Table: {block.FirstTableRowCount} rows x {block.FirstTableColumnCount} cols");
                        if (block.ColumnNames != null)
                        {
                            sb.AppendLine($"      Columns: [{string.Join(", ", block.ColumnNames)}]");
                        }
                    }

                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Result of executing a single template.
    /// </summary>
    public class TemplateExecutionResult
    {
        public Guid TemplateId { get; set; }
        public string TemplateName { get; set; } = string.Empty;
        public Guid NotebookId { get; set; }
        /// <summary>
        /// Null when the template failed before a notebook was created or found.
        /// </summary>
        public string NotebookName { get; set; }

        /// <summary>
        /// True only when ProcessTemplate reached the end of its try block.
        /// </summary>
        public bool Success { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Number of calculator outputs collected, equal to BlockOutputs.Count on success and 0
        /// otherwise.
        /// </summary>
        public int BlockCount { get; set; }
        /// <summary>
        /// 0 for the early returns, which skip the stopwatch read.
        /// </summary>
        public long ExecutionMs { get; set; }

        public List<BlockOutputResult> BlockOutputs { get; set; } = new List<BlockOutputResult>();
    }

    /// <summary>
    /// Result of a single calculator block's output.
    /// </summary>
    public class BlockOutputResult
    {
        public Guid BlockId { get; set; }
        public string BlockTitle { get; set; }
        public string OperatorName { get; set; }

        /// <summary>
        /// HasExecuted and not HasError at extraction time; not cleared if extraction later throws.
        /// </summary>
        public bool Success { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Single value output (count, sum, mean, min, max, etc.)
        /// </summary>
        public bool HasSingleValue { get; set; }
        /// <summary>
        /// Already passed through ConvertValue, so it holds a number, string, bool, seconds count,
        /// formatted date string or null.
        /// </summary>
        public object SingleValue { get; set; }

        /// <summary>
        /// Table output metadata
        /// </summary>
        public int TableCount { get; set; }
        /// <summary>
        /// Describe only the first table; they stay 0 when the block produced no tables.
        /// </summary>
        public int FirstTableRowCount { get; set; }
        public int FirstTableColumnCount { get; set; }
        /// <summary>
        /// Null, not empty, when there was no table.
        /// </summary>
        public List<string> ColumnNames { get; set; }

        /// <summary>
        /// Key-value data for metrics tables (CaseCount, ActivityCount, etc.)
        /// </summary>
        public Dictionary<string, object> KeyValueData { get; set; }

        /// <summary>
        /// Sample rows for inspection (first 10 rows)
        /// </summary>
        public List<Dictionary<string, object>> SampleRows { get; set; }
    }

    #endregion
}
