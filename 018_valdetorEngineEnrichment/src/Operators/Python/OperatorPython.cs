/*
 * Runs user-written Python code in a Docker image against an export of the process log and merges
 * the script's output back into that log. ExecuteAsync calls CreatePackage, which adds the
 * configured new columns, applies the optional filter, writes CaseTable.csv and EventTable.csv
 * into an in folder and wraps the user code in a generated script.py; PythonRunner then runs that
 * script. On success the CSVs in the out folder are read back: values of changed and new columns
 * are copied into the filtered view, the PythonPackageHelper comparisons yield events and cases to
 * remove, and event rows without an internal index are added as new events. Apart from the
 * DockerImage check, failures end up in _ErrorText instead of being thrown, and settings
 * round-trip through JSON with the filter list kept as a separate string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using valdetor.Types;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Types;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using valdetor.Engine.Standards;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Python;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment.Operators.Python
{
    public class OperatorPython : IEnrichmentOperator
    {
        private const string caseTableCsvFile = "CaseTable.csv";
        private const string caseTableSchemaFile = "CaseTable.schema";
        private const string eventTableCsvFile = "EventTable.csv";
        private const string eventTableSchemaFile = "EventTable.schema";
        /// <summary>
        /// Output event rows carry this column; an int value links a row back to an existing event,
        /// and any other value marks a row the script added.
        /// </summary>
        private const string InternalEventIndexColumnName = "InternalEventIndex";

        /// <summary>
        /// Result of the last runner call; stays null until a run reaches the runner, so
        /// GetOutputText returns null before that.
        /// </summary>
        private PythonRunScriptResult _scriptResult;
        /// <summary>
        /// Reset at the start of every ExecuteAsync; a non-null value afterwards means the script,
        /// the loading of its output or some other step of the run failed.
        /// </summary>
        private string _ErrorText;

        /// <summary>
        /// Log handed back by Execute; starts as the incoming log and is replaced when cases are
        /// removed.
        /// </summary>
        private SuperLog _log;

        /// <summary>
        /// Existing column names exported to the script; CreatePackage joins them with the
        /// NewColumnList names using Union, so a name in both is exported once.
        /// </summary>
        public List<string> SelectedColumnList { get; set; } = new List<string>();
        /// <summary>
        /// Columns created in the log before the script runs; their values in the output are copied
        /// back.
        /// </summary>
        public List<EnricmentColumnInfo> NewColumnList { get; set; } = new();
        /// <summary>
        /// Existing columns whose values may be changed by the script; only these and the new
        /// columns are copied back from the output.
        /// </summary>
        public List<string> ChangedColumnList { get; set; } = new();


        /// <summary>
        /// Assigned only when the script wrote out/CaseTable.csv, so otherwise it keeps the value
        /// from an earlier run.
        /// </summary>
        public DataTable OutCaseTable { get; set; }

        /// <summary>
        /// Assigned only when out/EventTable.csv exists; a null read sets an error and ends the
        /// merge.
        /// </summary>
        public DataTable OutEventTable { get; set; }

        public string PythonCode { get; set; }

        /// <summary>
        /// Not serialized directly; SaveSettingsToString stores it in FilterListSettings and
        /// LoadSettingsFromText rebuilds it from there.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Image the runner uses; ExecuteAsync throws before doing any work while it is null.
        /// </summary>
        public string DockerImage { get; set; }

        public string GetOutputText()
        {
            if (_scriptResult != null)
                return _scriptResult.Stdout;
            return null;
        }

        /// <summary>
        /// Returns null, not an empty string, when no error was recorded.
        /// </summary>
        public string GetErrorText()
        {
            var sb = new StringBuilder();

            if (_ErrorText != null)
                sb.AppendLine(_ErrorText);

            if (sb.Length > 0)
                return sb.ToString();
            return null;
        }


        /// <summary>
        /// Blocks until ExecuteAsync ends; the DockerImage check throws outside its try block, so
        /// that error surfaces from Wait wrapped in an AggregateException, while other failures
        /// only set _ErrorText.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            Task.Run(async () => await ExecuteAsync(log, enrichmentBlockId, executionSettings)).Wait();
            // ExecuteAsync copies the incoming log into _log first, so this throws when a null log
            // was passed in.
            ArgumentNullException.ThrowIfNull(_log, nameof(_log));
            return _log;
        }

        public async Task ExecuteAsync(SuperLog log, Guid enrichmentBlockId,
            EnrichmentExecutionSettings executionSettings)
        {
            _log = log;
            _ErrorText = null;
            if (DockerImage == null)
                throw new ValdetorEngineException("DockerImage is not set");

            try
            {
                // Input files and script are written to disk before anything runs; a failure here
                // is caught below.
                var package = CreatePackage(log, enrichmentBlockId, executionSettings);

                var runner = new PythonRunner(DockerImage);
                Console.WriteLine("OperatorPython - Running python");
                ArgumentNullException.ThrowIfNull(package.ScriptFullPath, nameof(package.ScriptFullPath));
                ArgumentNullException.ThrowIfNull(package.WorkDir, nameof(package.WorkDir));

                var res = await runner.RunScriptAsync(package.ScriptFullPath, package.WorkDir);
                _scriptResult = res;
                _scriptResult.ConsolePrintResult();

                // On failure the out folder is never read and the log is left unchanged.
                if (_scriptResult.Success)
                {
                    string[] removeCaseIds = null;
                    int[] removeEventIndexes = null;
                    // Starts empty so the check before AddNewEventRows is false when no event
                    // table came back.
                    var addedRows = new List<DataRow>();

                    ArgumentNullException.ThrowIfNull(package.OutDir, nameof(package.OutDir));
                    // Handle event table
                    string outEventTablePath = Path.Combine(package.OutDir, eventTableCsvFile);
                    // The generated script writes no file for a table that was never loaded or is
                    // empty, so a missing file skips that table instead of treating all its rows
                    // as removed.
                    if (File.Exists(outEventTablePath))
                    {
                        OutEventTable = PythonPackageHelper.ReadEventTable(outEventTablePath);
                        // Unlike the case table, a failed load here returns without an exception
                        // and before any change to the log.
                        if (OutEventTable == null)
                        {
                            _ErrorText = "Couldn't load output event_table";
                            return;
                        }

                        Log.Information($"OutEventTable.Rows.Count: {OutEventTable.Rows.Count}");

                        ArgumentNullException.ThrowIfNull(package.FilteredCaseView, nameof(package.FilteredCaseView));
                        // Only event-sourced columns from ChangedColumnList and NewColumnList are
                        // copied; with none of them, the view's values stay as they were.
                        var changedColumns =
                            GetChangedAndNewColumns(package.FilteredCaseView, SourceEnum.Event);
                        if (changedColumns.Length > 0)
                            PythonPackageHelper.UpdateNewValues(package.FilteredCaseView, OutEventTable,
                                changedColumns);

                        // Indexes are collected now but applied to the log only after the case
                        // table has been handled.
                        removeEventIndexes =
                            PythonPackageHelper.GetRemovedEventIndexes(package.FilteredCaseView, OutEventTable);

                        addedRows = new List<DataRow>();
                        foreach (DataRow r in OutEventTable.Rows)
                        {
                            // Only rows from the input keep an int index; the null or DBNull cell
                            // of a row appended by the script fails this pattern, so the row
                            // counts as new. Example: events 0 to 9 go in, the script drops 3 and
                            // appends one row, giving one added row.
                            if (r[InternalEventIndexColumnName] is not int)
                                addedRows.Add(r);
                        }

                        Log.Information(
                            $"removeEventIndexes: {removeEventIndexes.Length}, addedRows: {addedRows.Count}");
                    }

                    // Handle case table
                    string outCaseTablePath = Path.Combine(package.OutDir, caseTableCsvFile);
                    if (File.Exists(outCaseTablePath))
                    {
                        OutCaseTable = PythonPackageHelper.ReadCaseTable(outCaseTablePath);
                        // This throws; the catch below turns it into _ErrorText, and event values
                        // already copied into the view stay.
                        if (OutCaseTable == null)
                            throw new ValdetorEngineException("Couldn't load output case_table");

                        ArgumentNullException.ThrowIfNull(package.FilteredCaseView, nameof(package.FilteredCaseView));
                        // Same merge as for the event table, limited to case-sourced columns.
                        var changedColumns =
                            GetChangedAndNewColumns(package.FilteredCaseView, SourceEnum.Case);
                        if (changedColumns.Length > 0)
                            PythonPackageHelper.UpdateCaseValues(package.FilteredCaseView, OutCaseTable,
                                changedColumns);

                        removeCaseIds =
                            PythonPackageHelper.GetRemovedCaseIds(package.FilteredCaseView, OutCaseTable);
                    }

                    // Apply changes to log
                    if (removeEventIndexes != null)
                        log.RemoveEvents(removeEventIndexes);

                    // Events are removed from the incoming log first; only afterwards can a case
                    // removal create a new log, which becomes the result.
                    if (removeCaseIds != null && removeCaseIds.Length > 0)
                    {
                        Log.Information($"RemoveCasesAndCreateNewLog - removeCaseIds count: {removeCaseIds.Length}");
                        _log = log.RemoveCasesAndCreateNewLog(removeCaseIds);
                    }

                    // New events go into _log, which is the log created by the case removal when
                    // that happened and the incoming log otherwise.
                    if (addedRows.Count > 0)
                    {
                        ArgumentNullException.ThrowIfNull(OutEventTable, nameof(OutEventTable));
                        PythonPackageHelper.AddNewEventRows(_log, OutEventTable, addedRows);
                    }
                }
                else
                {
                    // The fixed text has no line break after it, so the runner's combined error
                    // text follows it directly, e.g. "Python script failed" then the error output
                    // on the same line.
                    var sbError = new StringBuilder("Python script failed");
                    if (_scriptResult != null)
                    {
                        var combinedParamError = _scriptResult.GetCombinedErrorText();
                        if (!string.IsNullOrEmpty(combinedParamError))
                        {
                            sbError.AppendLine(combinedParamError);
                        }
                    }
                    _ErrorText = sbError.ToString();
                    return;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "OperatorPython Error");
                // The full exception text, stack trace included, is kept for GetErrorText.
                _ErrorText = e.ToString();
            }
        }

        /// <summary>
        /// Lays out the block's execution folder as in/CaseTable.csv, in/EventTable.csv, script.py
        /// and an out folder, and returns those paths with the filtered view.
        /// </summary>
        private PythonEnrichmentPackage CreatePackage(SuperLog log, Guid enrichmentBlockId,
            EnrichmentExecutionSettings executionSettings)
        {
            // create workdir
            string executionId = executionSettings.ExecutionId.ToString();
            string workdir = executionSettings.GetEnrichmentBlockExecutionDir(enrichmentBlockId);
            // CreateDirectory also succeeds when the folder already exists.
            Directory.CreateDirectory(workdir);
            // New columns are added to the log before the export so they can be part of the
            // exported columns.
            CreateNewColumns(log);

            // Without filters this is the log's own case view; the filtered view is only kept in
            // the package for merging the output.
            SuperCaseView filteredCaseView = log.CaseView;
            if (FilterList.List.Count > 0)
            {
                filteredCaseView = FilterList.Execute(log.CaseView);
            }

            // A view without a case id column name stops the run here; the exception ends up in
            // _ErrorText.
            ArgumentNullException.ThrowIfNull(filteredCaseView.CaseTable.CaseIdColumnName, "caseIdColumnName");

            // create inDir 
            string inDir = Path.Combine(workdir, "in");
            Console.WriteLine("inDir: " + inDir);
            string outDir = Path.Combine(workdir, "out");
            Directory.CreateDirectory(inDir);
            Directory.CreateDirectory(outDir);


            string scriptFullPath = Path.Combine(workdir, "script.py");
            // Union keeps first-seen order and drops duplicates: selected ["A","B"] and new
            // ["B","C"] give ["A","B","C"].
            string[] allColumnNames = SelectedColumnList.Union(NewColumnList.Select(p => p.ColumnName)).ToArray();

            // create input CaseTable.csv and EventTable.csv
            string caseDataFullPath = Path.Combine(inDir, caseTableCsvFile);
            string eventTableCsvPath = Path.Combine(inDir, eventTableCsvFile);
            // The export uses log.CaseView and the combined column names.
            PythonPackageHelper.WriteDataFiles(log.CaseView, allColumnNames, caseDataFullPath, eventTableCsvPath);

            // create script.py
            CreatePythonScriptFile(scriptFullPath, PythonCode);

            var create = new PythonEnrichmentPackage()
            {
                WorkDir = workdir,
                InDir = inDir,
                OutDir = outDir,
                FilteredCaseView = filteredCaseView,
                ScriptFullPath = scriptFullPath
            };

            return create;
        }


        /// <summary>
        /// Changed columns come first, then new ones; names not found in the log or with another
        /// source are skipped, and a name in both lists appears twice.
        /// </summary>
        private SuperColumn[] GetChangedAndNewColumns(SuperCaseView filteredCaseView, SourceEnum source)
        {
            var log = filteredCaseView.Log;
            var list = new List<SuperColumn>();

            foreach (var columnName in ChangedColumnList)
            {
                var column = log.GetColumn(columnName);
                if (column != null && column.Source == source)
                    list.Add(column);
            }

            foreach (var newColumnInfo in NewColumnList)
            {
                var column = log.GetColumn(newColumnInfo.ColumnName);
                if (column != null && column.Source == source)
                    list.Add(column);
            }

            return list.ToArray();
        }


        /// <summary>
        /// Create the python script file with the given {scriptFullPath} and {pythonCode}.
        /// </summary>
        public void CreatePythonScriptFile(string scriptFullPath, string pythonCode)
        {
            // Imports used by the generated helpers and available to the user code; numpy and
            // pandas must exist in the image.
            string headerText = @"import sys 
import datetime 
import os
import numpy as np
import pandas as pd
import json
import shutil
from pandas.api.types import is_datetime64_any_dtype as is_datetime
";
            // read_csv_as_dataframe reads the matching .schema JSON and maps each .NET type name
            // to a pandas dtype, parsing DateTime columns as dates; any other type raises
            // ValueError and the script fails. save_dataframe_as_csv_with_schema copies the input
            // schema unchanged into out next to the CSV.
            string commonUtilFunctions = @"
def read_csv_as_dataframe(filename):
    schema_filename = filename.replace('.csv', '.schema')
    with open(schema_filename, 'r', encoding='utf-8') as schema_file:
        schema = json.load(schema_file)

    type_mapping = {
        ""System.String"": ""object"",
        ""System.DateTime"": ""datetime64[ns]"",
        ""System.Int32"": ""Int32"",
        ""System.Int64"": ""Int64"",
        ""System.Double"": ""float64"",
        ""System.Single"": ""float32"",
        ""System.Boolean"": ""boolean""
    }

    dtype_mapping = {}
    parse_dates = []
    for column_info in schema[""Columns""]:
        column_name = column_info[""ColumnName""]
        system_type = column_info[""DataType""]
        if system_type == ""System.DateTime"":
            parse_dates.append(column_name)
        elif system_type in type_mapping:
            dtype_mapping[column_name] = type_mapping[system_type]
        else:
            raise ValueError(f""Unsupported data type in schema: {system_type}"")

    df = pd.read_csv(filename, dtype=dtype_mapping, parse_dates=parse_dates, low_memory=False)
    return df

def save_dataframe_as_csv_with_schema(df, filename, schemaFile):
    # Ensure the out directory exists
    os.makedirs('out', exist_ok=True)
    
    shutil.copy(f'in/{schemaFile}', f'out/{schemaFile}')

    # Save DataFrame to CSV
    df.to_csv(filename, index=False)
";
            // case_table and event_table are defined only when their input files exist; the paths
            // are relative to the working directory, matching the in folder under WorkDir.
            string readJsonFile = @"
# Read the case table from the specified Json file
case_table_file_path = f'in/CaseTable.csv'
if os.path.exists(case_table_file_path):
    case_table = read_csv_as_dataframe(case_table_file_path)

# Specify the path to the event table file
event_table_file_path = f'in/EventTable.csv'
if os.path.exists(event_table_file_path):
    event_table = read_csv_as_dataframe(event_table_file_path)

# Now you can work with case_table and event_table as DataFrame objects in Pandas

### User Script Start ------------------------------------------------
";

            // A table that was deleted or left empty produces no output file, which ExecuteAsync
            // reads as no change for that table; index=False keeps the pandas row index out of the
            // CSV.
            string writeCsvFile = @"
### User Script END ------------------------------------------------

# New code to save the tables back to the same Json files in out dir

# Check if event_table has been loaded
if 'case_table' in locals() and not case_table.empty:
    save_dataframe_as_csv_with_schema(case_table, f'out/CaseTable.csv', f'CaseTable.schema')

# Check if event_table has been loaded
if 'event_table' in locals() and not event_table.empty:
    # Save event_table to a Parquet file
    save_dataframe_as_csv_with_schema(event_table, f'out/EventTable.csv', f'EventTable.schema')";

            // The user code is inserted as-is at module level between reader and writer, so its
            // top-level lines need no indentation and can use case_table and event_table directly.
            var scriptTxt = headerText + commonUtilFunctions + readJsonFile + pythonCode + writeCsvFile;

            // Write the string to a file
            File.WriteAllText(scriptFullPath, scriptTxt);
        }

        /// <summary>
        /// Registers each NewColumnList entry as a calculated column; format defaults to Text and
        /// the display name to the column name, and any source other than Case goes to the event
        /// table.
        /// </summary>
        private void CreateNewColumns(SuperLog log)
        {
            foreach (var newColumnInfo in NewColumnList)
            {
                var format = DisplayFormatEnum.Text;
                if (newColumnInfo.Format.HasValue)
                    format = newColumnInfo.Format.Value;

                string displayName;
                if (newColumnInfo.ColumnDisplayName != null)
                    displayName = newColumnInfo.ColumnDisplayName;
                else
                    displayName = newColumnInfo.ColumnName;

                if (newColumnInfo.Source == SourceEnum.Case)
                    log.CaseTable.AddColumnLater(newColumnInfo.ColumnName, newColumnInfo.DataType, false,
                        SuperColumnType.Calculated,
                        null, null, displayName, format);
                else
                    log.EventTable.AddColumnLater(newColumnInfo.ColumnName, newColumnInfo.DataType, false,
                        SuperColumnType.Calculated,
                        null, null, displayName, format);
            }
        }

        /// <summary>
        /// Columns the user may pick: every non-hidden column except the case id, sorted by display
        /// name.
        /// </summary>
        public static SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column => column.Hidden == false &&
                                                                column.ColumnName !=
                                                                caseView.CaseTable.CaseIdColumnName)
                .OrderBy(p => p.DisplayName).ToArray();
        }

        /// <summary>
        /// Same filter limited to selectedColumnNames; names missing from the log are dropped
        /// without error.
        /// </summary>
        public static SuperColumn[] GetValidChangedColumns(SuperCaseView caseView, string[] selectedColumnNames)
        {
            ArgumentNullException.ThrowIfNull(selectedColumnNames, nameof(selectedColumnNames));

            return caseView.Log.GetAllColumns().Where(column => selectedColumnNames.Contains(column.ColumnName) &&
                                                                column.ColumnName !=
                                                                caseView.CaseTable.CaseIdColumnName && column.Hidden == false)
                .OrderBy(p => p.DisplayName).ToArray();
        }

        /// <summary>
        /// The data types a new column of the script can have: those GetPythonDataType names.
        /// </summary>
        public static TypeEnum[] GetValidDataTypes()
        {
            return new[] { TypeEnum.String, TypeEnum.Int32, TypeEnum.Int64, TypeEnum.DateTime, TypeEnum.Boolean, TypeEnum.Single, TypeEnum.Double };
        }

        /// <summary>
        /// Names shown in GetDataInfo for each column type; types outside GetValidDataTypes print
        /// "any".
        /// </summary>
        private static string GetPythonDataType(TypeEnum dataType)
        {
            switch (dataType)
            {
                case TypeEnum.String:
                    return "object";

                case TypeEnum.Int32:
                    return "int32";

                case TypeEnum.Int64:
                    return "int64";

                case TypeEnum.DateTime:
                    return "datetime64[ns]";

                case TypeEnum.Boolean:
                    return "bool";

                case TypeEnum.Single:
                    return "float32";

                case TypeEnum.Double:
                    return "float64";

                default:
                    return "any";
            }
        }

        /// <summary>
        /// Builds the help text listing the dataframes and columns the script will see. Example:
        /// selected Amount (case, Double) and new Flag (event, Boolean) give a case_table section
        /// with CaseId[object] and Amount[float64], and an event_table section with the four fixed
        /// columns and Flag[bool].
        /// </summary>
        public static string GetDataInfo(SuperCaseView caseView, string[] selectedColumnNames,
            List<EnricmentColumnInfo> NewColumnList)
        {
            var selectedColumns = caseView.Log.GetAllColumns()
                .Where(p => selectedColumnNames.Contains(p.ColumnName))
                .ToArray();
            var caseColumns = selectedColumns.Where(p => p.Source == SourceEnum.Case).ToList();
            foreach (var newColumn in NewColumnList.Where(p => p.Source == SourceEnum.Case))
            {
                caseColumns.Add(new SuperColumn(newColumn.ColumnName, newColumn.DataType, null));
            }

            // Activity and time columns are left out because the fixed lines below already list
            // them as ActivityName and ActivityTime.
            var selectedEventColumns =
                selectedColumns.Where(p => p.Source == SourceEnum.Event
                                           && p.ColumnName !=
                                           caseView.Log.EventTable.ActivityColumnName
                                           && p.ColumnName != caseView.Log.EventTable.TimeColumnName).ToList();
            foreach (var newColumn in NewColumnList.Where(p => p.Source == SourceEnum.Event))
            {
                selectedEventColumns.Add(new SuperColumn(newColumn.ColumnName, newColumn.DataType, null));
            }


            var parameterInfo = new StringBuilder();

            // A section appears only when that source has a selected or new column; with neither,
            // the result is an empty string.
            if (selectedColumns.Any(p => p.Source == SourceEnum.Case) || NewColumnList.Any(p => p.Source == SourceEnum.Case))
            {
                parameterInfo.AppendLine("\r\nAvailable dataframe in the Python script:\r\n\r\ncase_table");
                parameterInfo.AppendLine("- CaseId[object]");
                for (int i = 0; i < caseColumns.Count; i++)
                {
                    var column = caseColumns[i];
                    parameterInfo.AppendLine($"- {column.ColumnName}[{GetPythonDataType(column.DataType)}]");
                }

                parameterInfo.AppendLine();
            }

            if (selectedColumns.Any(p => p.Source == SourceEnum.Event) || NewColumnList.Any(p => p.Source == SourceEnum.Event))
            {
                parameterInfo.AppendLine(
                    "\r\nAvailable dataframe in the Python script:\r\n                        \r\nevent_table");
                parameterInfo.AppendLine("- InternalEventIndex[int32]");
                parameterInfo.AppendLine("- CaseId[object]");
                parameterInfo.AppendLine("- ActivityName[object]");
                parameterInfo.AppendLine("- ActivityTime[datetime64[ns]]");

                for (int i = 0; i < selectedEventColumns.Count; i++)
                {
                    var column = selectedEventColumns[i];
                    parameterInfo.AppendLine($"- {column.ColumnName}[{GetPythonDataType(column.DataType)}]");
                }

                parameterInfo.AppendLine();
            }

            return parameterInfo.ToString();
        }

        /// <summary>
        /// Reports false for every log, so the operator is never treated as already calculated.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Deserializes into a temporary instance and copies its values; a null result changes
        /// nothing, lists are replaced rather than merged, and the current filters are kept when no
        /// FilterListSettings was saved.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorPython>(text);
            if (settings != null)
            {
                SelectedColumnList = settings.SelectedColumnList;
                NewColumnList = settings.NewColumnList;
                ChangedColumnList = settings.ChangedColumnList;
                PythonCode = settings.PythonCode;
                DockerImage = settings.DockerImage;
                if (settings.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);
                }
            }
        }

        public string SaveSettingsToString()
        {
            // FilterList itself is ignored by JSON, so its settings string must be refreshed
            // before serializing.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
