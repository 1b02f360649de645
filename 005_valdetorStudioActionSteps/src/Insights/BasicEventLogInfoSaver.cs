/*
 * Writes summary CSV files about an event log into a folder under the working directory. The
 * public entry makes sure the log has a case view, then runs one saver per file, each inside its
 * own try so a failing calculator only loses its own file, and records a saved count in the step's
 * Notes. Each saver runs a calculator over the case view, takes its first table and writes it with
 * TableIOHelper. Activities gain derived columns from the direct-follow matrix, the summary gains
 * a variant count, and attribute values are tallied per column into two long-form tables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Actions;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Python;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Saves basic event log information (activities, dataset summary, data quality, variants, attributes)
    /// to CSV files in the BasicEventLogInfo directory.
    /// </summary>
    public static class BasicEventLogInfoSaver
    {
        /// <summary>
        /// Subfolder created under workingDir; every CSV lands there.
        /// </summary>
        private const string DirectoryName = "BasicEventLogInfo";
        /// <summary>
        /// Upper bound on rows written per attribute; only the highest-count values are kept.
        /// </summary>
        private const int MaxAttributeValues = 1000;

        /// <summary>
        /// Saves all basic event log information to CSV files.
        /// </summary>
        public static async Task SaveBasicEventLogInformationAsync(
            string workingDir,
            SuperLog eventLog,
            ActionStepExecuteResult stepResult)
        {
            var stopwatch = Stopwatch.StartNew();
            Log.Information("[BasicEventLogInfo] Starting to save basic event log information");

            try
            {
                var outputDir = Path.Combine(workingDir, DirectoryName);
                // CreateDirectory does nothing when the folder already exists, so reruns write
                // into the same folder.
                Directory.CreateDirectory(outputDir);
                Log.Information($"[BasicEventLogInfo] Output directory: {outputDir}");

                var caseView = eventLog.CaseView;
                if (caseView == null)
                {
                    Log.Warning("[BasicEventLogInfo] CaseView is null, regenerating...");
                    // The view is rebuilt once on demand; if it is still null afterwards, the next
                    // check gives up without writing any file.
                    eventLog.GenerateCaseView(false);
                    caseView = eventLog.CaseView;
                }

                if (caseView == null)
                {
                    Log.Error("[BasicEventLogInfo] Failed to get CaseView, skipping basic event log info");
                    // The failure is recorded only as a note, not as a step error.
                    stepResult.Notes += "BasicEventLogInfo: Failed to get CaseView\n";
                    return;
                }

                // Counts savers that returned without throwing; a saver that found no data and
                // wrote nothing still counts.
                var savedCount = 0;

                // Save each file with error handling so failures don't block other files
                try { SaveActivitiesCsv(outputDir, caseView); savedCount++; } catch (Exception error) { Log.Error(error, "[BasicEventLogInfo] Error saving activities.csv"); }
                try { SaveDatasetSummaryCsv(outputDir, caseView); savedCount++; } catch (Exception error) { Log.Error(error, "[BasicEventLogInfo] Error saving dataset_summary.csv"); }
                try { SaveDataQualityCsv(outputDir, caseView); savedCount++; } catch (Exception error) { Log.Error(error, "[BasicEventLogInfo] Error saving data_quality.csv"); }
                try { SaveVariantsAllCsv(outputDir, caseView); savedCount++; } catch (Exception error) { Log.Error(error, "[BasicEventLogInfo] Error saving variants_all.csv"); }

                // Attribute distributions (async)
                try { await SaveAttributeDistributionsCsvAsync(outputDir, caseView); savedCount += 2; } catch (Exception error) { Log.Error(error, "[BasicEventLogInfo] Error saving attribute distribution CSVs"); }

                stopwatch.Stop();
                // The attribute step adds two whenever it returns normally, so with every step
                // succeeding the note reads 6 files saved, even if an attribute CSV was skipped
                // for having no rows.
                Log.Information($"[BasicEventLogInfo] Saved {savedCount} files in {stopwatch.ElapsedMilliseconds}ms");
                stepResult.Notes += $"BasicEventLogInfo: {savedCount} files saved\n";
            }
            catch (Exception error)
            {
                // Catches failures outside the per-file guards, such as creating the folder or
                // regenerating the case view, and records them in Notes without rethrowing, so the
                // calling step goes on.
                Log.Error(error, "[BasicEventLogInfo] Error saving basic event log information");
                stepResult.Notes += $"BasicEventLogInfo error: {error.Message}\n";
            }
        }

        /// <summary>
        /// Writes activities.csv from the activity calculator's first table after adding per-case
        /// and self-loop columns; a missing EventCount, CaseCount or Activity column makes the row
        /// indexers throw, which the caller logs.
        /// </summary>
        private static void SaveActivitiesCsv(string outputDir, SuperCaseView caseView)
        {
            Log.Information("[BasicEventLogInfo] Generating activities.csv");

            var calculator = new CalculatorActivityInfo();
            var output = calculator.Calculate(caseView);

            // Null output or an empty table array ends here without creating activities.csv.
            if (output?.Tables == null || output.Tables.Length == 0)
            {
                Log.Warning("[BasicEventLogInfo] CalculatorActivityInfo returned no data");
                return;
            }

            // Get the base table and enhance it with additional columns
            var table = output.GetFirstTable();
            var enhancedTable = CreateEnhancedActivitiesTable(table, caseView);

            var csvPath = Path.Combine(outputDir, "activities.csv");
            TableIOHelper.WriteToCsvWithSchema(enhancedTable, csvPath);

            Log.Information($"[BasicEventLogInfo] Saved activities.csv with {enhancedTable.Rows.Count} activities");
        }

        /// <summary>
        /// Builds a copy of the activity table with two extra numeric columns; Clone copies only
        /// the schema, so every source row is copied value by value into a new row.
        /// </summary>
        private static System.Data.DataTable CreateEnhancedActivitiesTable(System.Data.DataTable sourceTable, SuperCaseView caseView)
        {
            // Clone the structure
            var enhancedTable = sourceTable.Clone();

            // Add new columns
            enhancedTable.Columns.Add("AvgPerCase", typeof(double));
            // Both added columns are ratios: AvgPerCase is events per case, and SelfLoopPercent is
            // self-loop edges per event, kept as a fraction rather than multiplied by 100 as the
            // attribute Percent column is.
            enhancedTable.Columns.Add("SelfLoopPercent", typeof(double));

            // Calculate self-loop percentages from the follows matrix
            var selfLoopCounts = GetSelfLoopCounts(caseView);

            foreach (System.Data.DataRow sourceRow in sourceTable.Rows)
            {
                var newRow = enhancedTable.NewRow();

                // Copy existing values
                foreach (System.Data.DataColumn col in sourceTable.Columns)
                {
                    newRow[col.ColumnName] = sourceRow[col.ColumnName];
                }

                // Calculate AvgPerCase
                var eventCount = sourceRow["EventCount"] != DBNull.Value ? Convert.ToInt64(sourceRow["EventCount"]) : 0;
                // DBNull counts become zero because Convert.ToInt64 cannot convert DBNull.
                var caseCount = sourceRow["CaseCount"] != DBNull.Value ? Convert.ToInt64(sourceRow["CaseCount"]) : 0;
                // For example, 30 events over 12 cases gives 2.5; a case count of 0 writes 0
                // rather than an infinite ratio.
                newRow["AvgPerCase"] = caseCount > 0 ? (double)eventCount / caseCount : 0;

                // Calculate SelfLoopPercent
                var activityName = sourceRow["Activity"] as string;
                // Activities with no self-loop entry in the dictionary, or with a non-string name,
                // get 0.0.
                if (activityName != null && selfLoopCounts.TryGetValue(activityName, out var selfLoopCount))
                {
                    // For example, 6 self-loop edges among 30 events gives 0.2.
                    newRow["SelfLoopPercent"] = eventCount > 0 ? (double)selfLoopCount / eventCount : 0;
                }
                else
                {
                    newRow["SelfLoopPercent"] = 0.0;
                }

                enhancedTable.Rows.Add(newRow);
            }

            return enhancedTable;
        }

        /// <summary>
        /// Maps each activity to the edge count of its follow pair back to itself. It uses the case
        /// view's direct-follow matrix or, when that is null, a freshly computed one that is not
        /// stored back on the view. Any error is logged and whatever was collected so far is
        /// returned, so activities not in the dictionary fall back to 0.0.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, int> GetSelfLoopCounts(SuperCaseView caseView)
        {
            var selfLoops = new System.Collections.Generic.Dictionary<string, int>();

            try
            {
                // Get activity matrix to find self-loops
                var matrix = caseView.DirectFollowMatrix;
                if (matrix == null)
                {
                    Log.Debug("[BasicEventLogInfo] DirectFollowMatrix is null, computing...");
                    matrix = new SuperFollowsMatrix();
                    matrix.CalculateMatrix(caseView, false);
                }

                // Check for self-loops in the matrix
                var followPairs = matrix.GetFollowPairs(true, 1);
                if (followPairs != null)
                {
                    foreach (var pair in followPairs)
                    {
                        // Only pairs whose two activities match are kept; because of the indexer
                        // assignment, a repeated pair for the same activity keeps the last edge
                        // count.
                        if (pair.Activity1 == pair.Activity2)
                        {
                            // This is a self-loop
                            selfLoops[pair.Activity1] = pair.EdgeCount;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Log.Error(error, "[BasicEventLogInfo] Error getting self-loop counts");
            }

            return selfLoops;
        }

        /// <summary>
        /// Writes dataset_summary.csv from the data-information calculator's first table plus one
        /// Unique Variants row; the variant calculator runs here independently of its run in
        /// SaveVariantsAllCsv.
        /// </summary>
        private static void SaveDatasetSummaryCsv(string outputDir, SuperCaseView caseView)
        {
            Log.Information("[BasicEventLogInfo] Generating dataset_summary.csv");

            var calculator = new CalculatorDataInformation();
            var output = calculator.Calculate(caseView);

            if (output?.Tables == null || output.Tables.Length == 0)
            {
                Log.Warning("[BasicEventLogInfo] CalculatorDataInformation returned no data");
                return;
            }

            var table = output.GetFirstTable();

            // Add unique variants count
            try
            {
                var variantsCalculator = new CalculatorCaseFrequencyByVariant();
                var variantsOutput = variantsCalculator.Calculate(caseView);
                if (variantsOutput?.Variants != null)
                {
                    // The appended row assumes the table has Name and Value columns; if it does
                    // not, the indexer throws, the inner catch logs at Debug level, and the file
                    // is still written without the row.
                    var newRow = table.NewRow();
                    newRow["Name"] = "Unique Variants";
                    newRow["Value"] = variantsOutput.Variants.Length;
                    table.Rows.Add(newRow);
                }
            }
            catch (Exception error)
            {
                Log.Debug($"[BasicEventLogInfo] Could not add variant count: {error.Message}");
            }

            var csvPath = Path.Combine(outputDir, "dataset_summary.csv");
            TableIOHelper.WriteToCsvWithSchema(table, csvPath);

            Log.Information($"[BasicEventLogInfo] Saved dataset_summary.csv with {table.Rows.Count} metrics");
        }

        /// <summary>
        /// Writes data_quality.csv as the column-information calculator's first table, unchanged.
        /// </summary>
        private static void SaveDataQualityCsv(string outputDir, SuperCaseView caseView)
        {
            Log.Information("[BasicEventLogInfo] Generating data_quality.csv");

            var calculator = new CalculatorColumnInfo();
            var output = calculator.Calculate(caseView);

            if (output?.Tables == null || output.Tables.Length == 0)
            {
                Log.Warning("[BasicEventLogInfo] CalculatorColumnInfo returned no data");
                return;
            }

            var table = output.GetFirstTable();

            var csvPath = Path.Combine(outputDir, "data_quality.csv");
            TableIOHelper.WriteToCsvWithSchema(table, csvPath);

            Log.Information($"[BasicEventLogInfo] Saved data_quality.csv with {table.Rows.Count} columns");
        }

        /// <summary>
        /// Writes variants_all.csv with the full variant table; unlike attribute values, no row cap
        /// applies here.
        /// </summary>
        private static void SaveVariantsAllCsv(string outputDir, SuperCaseView caseView)
        {
            Log.Information("[BasicEventLogInfo] Generating variants_all.csv");

            var calculator = new CalculatorCaseFrequencyByVariant();
            var output = calculator.Calculate(caseView);

            if (output?.Tables == null || output.Tables.Length == 0)
            {
                Log.Warning("[BasicEventLogInfo] CalculatorCaseFrequencyByVariant returned no data");
                return;
            }

            var table = output.GetFirstTable();

            // Save complete list
            var csvPath = Path.Combine(outputDir, "variants_all.csv");
            TableIOHelper.WriteToCsvWithSchema(table, csvPath);

            Log.Information($"[BasicEventLogInfo] Saved variants_all.csv with {table.Rows.Count} variants");
        }

        /// <summary>
        /// Tallies value frequencies for every non-hidden case column and event column into two
        /// tables and writes each table only if it has rows. The method runs synchronously and
        /// returns a completed task, so an exception such as a null Log or table is thrown by the
        /// call itself; the caller's try around the await catches it either way.
        /// </summary>
        private static Task SaveAttributeDistributionsCsvAsync(string outputDir, SuperCaseView caseView)
        {
            Log.Information("[BasicEventLogInfo] Generating attribute distribution CSVs");

            var log = caseView.Log;
            var caseTable = log.CaseTable;
            var eventTable = log.EventTable;

            // Create combined case attributes table
            var caseAttributesTable = CreateAttributeDistributionTable();
            // A failure in one column is logged at Debug level and skipped, so the remaining
            // columns still appear.
            foreach (var column in caseTable.ColumnList.Where(c => !c.Hidden))
            {
                try
                {
                    AddAttributeDistribution(caseAttributesTable, column, caseView, isCaseLevel: true);
                }
                catch (Exception error)
                {
                    Log.Debug($"[BasicEventLogInfo] Error processing case attribute {column.ColumnName}: {error.Message}");
                }
            }

            // Create combined event attributes table
            var eventAttributesTable = CreateAttributeDistributionTable();
            foreach (var column in eventTable.ColumnList.Where(c => !c.Hidden))
            {
                try
                {
                    AddAttributeDistribution(eventAttributesTable, column, caseView, isCaseLevel: false);
                }
                catch (Exception error)
                {
                    Log.Debug($"[BasicEventLogInfo] Error processing event attribute {column.ColumnName}: {error.Message}");
                }
            }

            // Save case attributes CSV
            if (caseAttributesTable.Rows.Count > 0)
            {
                // Written only when at least one case attribute produced rows; an empty table
                // leaves no file.
                var csvPath = Path.Combine(outputDir, "attributes_case.csv");
                TableIOHelper.WriteToCsvWithSchema(caseAttributesTable, csvPath);
                Log.Information($"[BasicEventLogInfo] Saved attributes_case.csv with {caseAttributesTable.Rows.Count} rows");
            }

            // Save event attributes CSV
            if (eventAttributesTable.Rows.Count > 0)
            {
                var csvPath = Path.Combine(outputDir, "attributes_event.csv");
                TableIOHelper.WriteToCsvWithSchema(eventAttributesTable, csvPath);
                Log.Information($"[BasicEventLogInfo] Saved attributes_event.csv with {eventAttributesTable.Rows.Count} rows");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shared long-form layout for both attribute files: one row per attribute value, so a
        /// column with 3 distinct values contributes 3 rows.
        /// </summary>
        private static System.Data.DataTable CreateAttributeDistributionTable()
        {
            var table = new System.Data.DataTable("AttributeDistribution");
            table.Columns.Add("AttributeName", typeof(string));
            table.Columns.Add("AttributeType", typeof(string));
            table.Columns.Add("Value", typeof(string));
            table.Columns.Add("Count", typeof(long));
            table.Columns.Add("Percent", typeof(double));
            return table;
        }

        /// <summary>
        /// Appends up to MaxAttributeValues rows for one column, looking up the case view's
        /// frequency list by column name for both case and event columns.
        /// </summary>
        private static void AddAttributeDistribution(
            System.Data.DataTable table,
            SuperColumn column,
            SuperCaseView caseView,
            bool isCaseLevel)
        {
            var columnName = column.ColumnName;
            // Columns without a name are skipped, since the frequency lookup is by name.
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }

            // Get attribute type from column data type
            var attributeType = column.DataType.ToString();

            // Get frequency values
            var frequencyResult = caseView.GetFrequencies(columnName);

            // A null result, null list or empty list adds no rows.
            if (frequencyResult == null || frequencyResult.List == null || frequencyResult.List.Count == 0)
            {
                return;
            }

            // Calculate total for percentage
            long total = frequencyResult.List.Sum(f => f.Count);

            // Take top N values
            var topValues = frequencyResult.List
                .OrderByDescending(f => f.Count)
                .Take(MaxAttributeValues);

            // The total is taken over all values before the cut, so when more than
            // MaxAttributeValues values exist the written percentages sum to less than 100. LINQ
            // ordering is stable, so tied counts keep their order from the frequency list.
            foreach (var freq in topValues)
            {
                var row = table.NewRow();
                row["AttributeName"] = columnName;
                row["AttributeType"] = attributeType;
                // Null values are written as the text (null), so the Value column always holds a
                // string.
                row["Value"] = freq.Value?.ToString() ?? "(null)";
                row["Count"] = freq.Count;
                // For example, counts 50, 30 and 20 give a total of 100 and percentages 50, 30 and
                // 20.
                row["Percent"] = total > 0 ? (double)freq.Count / total * 100.0 : 0.0;
                table.Rows.Add(row);
            }
        }
    }
}
