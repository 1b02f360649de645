/*
 * Turns SQL case-attribute and activity query results, or a Python script's output, into an event
 * log that is saved as binary, schema JSON and CSV files and can be pushed to a remote dataset
 * service. RunTransformAsync picks the stages. RunQueries loads the .sql files and calls
 * TransformData, which runs CheckProjectAndGetSchema to derive column types from each query's
 * first row and then CreateEventLog to build empty tables. Case queries run before activity
 * queries, because an event attaches only to a case row held in a CaseId dictionary. The stages
 * report through SendMessage and SendError, which write to the result, raise the events and log.
 */
namespace valdetor.Engine.TranformData;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Each instance serves one project through _settings. The three events are raised synchronously
/// inside SendMessage, SendFileProgress and SendError, so handlers run on the calling thread.
/// During RunQueries that is a thread-pool thread started by Task.Run. A handler that throws
/// propagates out of the send call that raised it.
/// </summary>
public class TransformProjectHelper
{
    /// <summary>
    /// The event notification delegate for when transform has a message to send
    /// </summary>
    public event ProgressMessageDelegate FileProgress;
    /// <summary>
    /// The event notification delegate for when transform has a message to send
    /// </summary>
    public event ProgressMessageDelegate Progress;
    /// <summary>
    /// The event notification delegate for when an error has occurred
    /// </summary>
    public event ProgressMessageDelegate ErrorOccurred;

    /// <summary>
    /// Initial row capacity given to FinishTableSetup for both the case table and the event table.
    /// TransformData grows a full table by 20% of its current capacity, so a table that starts at
    /// 1000 rows grows to 1200, then 1440, then 1728.
    /// </summary>
    private const int startRowCount = 1000;
    private readonly TransformProjectSettings _settings;
    /// <summary>
    /// Row interval for progress messages in TransformData, tested as rowCount % UpdateFrequency ==
    /// 0: with 1000, a query of 2500 rows reports at rows 1000 and 2000. A value of zero makes that
    /// modulo throw DivideByZeroException on the first row, and the per-query catch records it as
    /// an error for that query.
    /// </summary>
    public int UpdateFrequency { get; set; } = 1000;
    /// <summary>
    /// Passed to the connector factory by GetTransformConnector for every connector it creates,
    /// both for per-file data sources and for the main data source.
    /// </summary>
    public int CommandTimeOut { get; set; } = 600;
    public int ConnectionTimeout { get; set; } = 30;

    /// <summary>
    /// The constructor for the transform project helper
    /// </summary>
    /// <param name="projectDirectory"></param>
    /// <param name="connectorType"></param>
    /// <param name="connectionString"></param>
    public TransformProjectHelper(string projectDirectory, string connectorType, string connectionString)
    {
        // The paths used later (query folders, script, project file, build outputs) and the main
        // connector type and connection string are all read from this settings object.
        _settings = new TransformProjectSettings(projectDirectory, connectorType, connectionString);
    }

    /// <summary>
    /// Registers a per-file data source setting. GetTransformConnector resolves a query's file data
    /// source name against this list, so a query whose file maps to a data source needs its setting
    /// added before any check or transform runs.
    /// </summary>
    public void AddTransformFileConnectorSetting(TransformFileConnectorSetting dataSourceSetting)
    {
        _settings.TransformFileConnectorSettings.Add(dataSourceSetting);
    }

    public TransformFileConnectorSetting GetTransformFileConnectorSetting(string dataSourceName)
    {
        // List.Find returns the first setting whose DataSourceName matches exactly
        // (case-sensitive), or null when none does. With duplicate names, the setting added first
        // wins.
        return _settings.TransformFileConnectorSettings.Find(x => x.DataSourceName == dataSourceName);
    }


    /// <summary>
    /// Tests to see if the desired SQL in the project is valid and returns the schema of the data
    /// </summary>
    /// <returns></returns>
    public async Task<Results.TransformCheckResult> CheckProjectAndGetSchema(NamedQuery[] caseAttributeQueries, NamedQuery[] activityQueries, string desiredSchemaJson, string buildDirectory)
    {
        // Every early exit below goes through SetErrorAndNotify, which records the error on this
        // result before returning it. Callers such as TestTransform and TransformData then read
        // result.Success to decide whether to continue.
        var result = new Results.TransformCheckResult();

        if (caseAttributeQueries.Length == 0)
        {
            return SetErrorAndNotify(result, "caseAttributeQueries is empty");
        }

        if (activityQueries.Length == 0)
        {
            return SetErrorAndNotify(result, "activityQueries empty");
        }

        // The desired schema is optional and only supplies preferred column types to
        // GetDesiredSchemaColumns. A parse failure is recorded as an error, but the check still
        // continues, and column types then come from the data reader's schema table.
        if (desiredSchemaJson != null && desiredSchemaJson.Length > 0)
        {
            try
            {
                result.DesiredEventLogSchema = DesiredEventLogSchema.FromJson(desiredSchemaJson);

                if (result.DesiredEventLogSchema != null)
                {
                    var desiredSchemaText = new System.Text.StringBuilder();
                    desiredSchemaText.AppendLine($"DesiredEventLogSchema - Case Columns: {result.DesiredEventLogSchema.Columns.Count}");

                    foreach (var desiredColumn in result.DesiredEventLogSchema.Columns)
                    {
                        desiredSchemaText.AppendLine($"Desired column: {desiredColumn.ColumnName}, type: {desiredColumn.DataType}, DataTypeName: {desiredColumn.DataTypeName}, Source: {desiredColumn.Source}");
                    }
                    SendMessage(desiredSchemaText.ToString(), result);
                }
            }
            catch (Exception ex)
            {
                var message = "Error loading schema file: " + ex.Message;
                SendError(message, result);
            }
        }

        // The actual schema starts empty and is built up by merging the columns of every query
        // that returns at least one row, matching names case-insensitively.
        result.ActualEventLogSchema = new EventLogSchema();

        // queryCount is shared by both loops, so activity queries are numbered after the case
        // queries. With 2 case and 3 activity queries, the activity messages read 3 of 5, 4 of 5
        // and 5 of 5.
        var totalQueries = caseAttributeQueries.Length + activityQueries.Length;
        var todoList = new List<string>();

        var queryCount = 0;
        var hasAnyCaseRows = false;
        foreach (var namedQuery in caseAttributeQueries)
        {
            GetToDoItems(result, todoList, namedQuery);
            var queryWatch = System.Diagnostics.Stopwatch.StartNew();
            Transform.Connectors.ValdetorTransformConnectorBase transformConnector = null;
            try
            {
                // GetTransformConnector throws when a query's file data source has no registered
                // setting. That exception lands in the catch below as an error for this query, and
                // the loop moves on.
                transformConnector = GetTransformConnector(namedQuery, result);
                if (transformConnector == null)
                {
                    return SetErrorAndNotify(result, "Couldn't create connector as type: " + _settings.ConnectorType);
                }

                // Case queries get a separate open-and-close connectivity test first. A failure
                // here ends the whole check at once, whereas a failure while running the query
                // itself is only recorded and the next query is tried.
                try
                {
                    transformConnector.OpenConnection();
                    if (transformConnector.IsOpen())
                    {
                        transformConnector.CloseConnection();
                    }
                    else
                    {
                        return SetErrorAndNotify(result, "Error opening connecting to data source");
                    }
                }
                catch (Exception e)
                {
                    return SetErrorAndNotify(result, "Error connecting to data source: " + e.Message);
                }

                queryCount++;
                SendMessage("Checking CaseAttribute query: " + namedQuery.QueryName, result);
                var reader = await transformConnector.ExecuteReaderAsync(namedQuery.Query);

                // Only the first row is read: it proves the query returns data and exposes the
                // schema table. A query that returns no rows adds no columns and leaves
                // hasAnyCaseRows unchanged, without recording any error.
                if (reader.Read())
                {
                    List<string> columnNames = new();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        columnNames.Add(reader.GetName(i));
                    }

                    // detect duplicates
                    var duplicates = columnNames
                        .GroupBy(x => x)
                        .Where(group => group.Count() > 1)
                        .Select(group => group.Key);

                    if (duplicates.Count() > 0)
                    {
                        return SetErrorAndNotify(result, "The case query: " + namedQuery.QueryName + ", has duplicate column names: " + string.Join(", ", duplicates));
                    }

                    // Each schema-table row becomes a column definition. CaseId is renamed to that
                    // exact spelling and typed string, so the lookup below finds it whatever
                    // casing the query used.
                    List<EventLogColumnDefinition> columns = GetDesiredSchemaColumns(namedQuery.QueryName, reader, result, EventLogColumnSourceEnum.CaseColumn);
                    if (columns.Count > 0)
                    {
                        var caseIdColumn = columns.FirstOrDefault(c => string.Equals(c.ColumnName, "CaseId", StringComparison.OrdinalIgnoreCase));
                        if (caseIdColumn == null)
                        {
                            return SetErrorAndNotify(result, "The case query: " + namedQuery.QueryName + ", didn't return a column named: CaseId");
                        }

                        // The first query to introduce a column name fixes its definition. A later
                        // query with a different type for that name records an error but leaves
                        // the stored definition unchanged, and a matching type is simply ignored.
                        foreach (var desiredColumn in columns)
                        {
                            var existingColumn = result.ActualEventLogSchema.CaseColumns.FirstOrDefault(c => string.Equals(c.ColumnName, desiredColumn.ColumnName, StringComparison.OrdinalIgnoreCase));
                            if (existingColumn == null)
                            {
                                result.ActualEventLogSchema.CaseColumns.Add(desiredColumn);
                            }
                            else if (existingColumn.DataType != desiredColumn.DataType)
                            {
                                var message = $"The case column: {desiredColumn.ColumnName} has a different datatype in the query: {namedQuery.QueryName}. Expected: {desiredColumn.DataType}, Actual: {existingColumn.DataType}";
                                SendError(message, result);
                            }
                        }
                    }
                    else
                    {
                        return SetErrorAndNotify(result, "No columns returned from CaseAttribute query: " + namedQuery.QueryName);
                    }
                    // Set only after a returned row has passed every check above, so one
                    // productive case query is enough to satisfy the test after the loop.
                    hasAnyCaseRows = true;
                }

                SendMessage($"Checked CaseAttribute query: {namedQuery.QueryName}, {queryCount} of {totalQueries} - Time: {FormatDuration(queryWatch.Elapsed)}", result);
            }
            catch (Exception ex)
            {
                var message = "Error testing case query " + namedQuery.QueryName + ": " + ex.Message;
                SendError(message, result);
            }
            finally
            {
                SendMessage("Closing connection", result);
                transformConnector?.CloseIfNeeded();
                SendMessage("Connection closed", result);
            }

            transformConnector = null;
        }

        // At least one case query must have returned a row; otherwise there is no case schema to
        // build on.
        if (!hasAnyCaseRows)
        {
            return SetErrorAndNotify(result, "No rows returned from CaseAttribute Queries");
        }

        var hasAnyActivityRows = false;
        // Activity queries follow the same pattern as case queries, with three differences: there
        // is no separate connectivity test, there is no duplicate column-name check, and three
        // columns are required instead of one.
        foreach (var namedQuery in activityQueries)
        {
            GetToDoItems(result, todoList, namedQuery);
            var queryWatch = System.Diagnostics.Stopwatch.StartNew();
            Transform.Connectors.ValdetorTransformConnectorBase transformConnector = null;
            try
            {
                transformConnector = GetTransformConnector(namedQuery, result);
                if (transformConnector == null)
                {
                    return SetErrorAndNotify(result, "Couldn't create connector as type: " + _settings.ConnectorType);
                }

                queryCount++;
                SendMessage("Checking Activity query: " + namedQuery.QueryName, result);
                var reader = await transformConnector.ExecuteReaderAsync(namedQuery.Query);
                if (reader.Read())
                {
                    // With EventColumn as the source, ActivityName is forced to string and
                    // ActivityTime to DateTime, in addition to CaseId being forced to string.
                    List<EventLogColumnDefinition> columns = GetDesiredSchemaColumns(namedQuery.QueryName, reader, result, EventLogColumnSourceEnum.EventColumn);
                    if (columns.Count > 0)
                    {
                        // CaseId links each event to its case, and ActivityTime and ActivityName
                        // are needed for every event. A missing one ends the check.
                        var caseIdColumn = columns.FirstOrDefault(c => string.Equals(c.ColumnName, "CaseId", StringComparison.OrdinalIgnoreCase));
                        if (caseIdColumn == null)
                        {
                            return SetErrorAndNotify(result, "The activity query: " + namedQuery.QueryName + ", didn't return a column named: CaseId");
                        }
                        var activityTimeColumn = columns.FirstOrDefault(c => string.Equals(c.ColumnName, "ActivityTime", StringComparison.OrdinalIgnoreCase));
                        if (activityTimeColumn == null)
                        {
                            return SetErrorAndNotify(result, "The activity query: " + namedQuery.QueryName + ", didn't return a column named: ActivityTime");
                        }
                        var activityNameColumn = columns.FirstOrDefault(c => string.Equals(c.ColumnName, "ActivityName", StringComparison.OrdinalIgnoreCase));
                        if (activityNameColumn == null)
                        {
                            return SetErrorAndNotify(result, "The activity query: " + namedQuery.QueryName + ", didn't return a column named: ActivityName");
                        }

                        foreach (var desiredColumn in columns)
                        {
                            var existingColumn = result.ActualEventLogSchema.EventColumns.FirstOrDefault(c => string.Equals(c.ColumnName, desiredColumn.ColumnName, StringComparison.OrdinalIgnoreCase));
                            if (existingColumn == null)
                            {
                                result.ActualEventLogSchema.EventColumns.Add(desiredColumn);
                            }
                            else if (existingColumn.DataType != desiredColumn.DataType)
                            {
                                var message = $"The event column: {desiredColumn.ColumnName} has a different datatype in the query: {namedQuery.QueryName}. Expected: {desiredColumn.DataType}, Actual: {existingColumn.DataType}";
                                SendError(message, result);
                            }
                        }
                    }
                    else
                    {
                        return SetErrorAndNotify(result, "No columns returned from Activity query: " + namedQuery.QueryName);
                    }

                    hasAnyActivityRows = true;
                }

                SendMessage($"Checked Activities query: {namedQuery.QueryName}, {queryCount} of {totalQueries} - Time: {FormatDuration(queryWatch.Elapsed)}", result);
            }
            catch (Exception ex)
            {
                SendError("Error testing activity query " + namedQuery.QueryName + ": " + ex.Message, result);
            }
            finally
            {
                SendMessage("Closing connection", result);
                transformConnector?.CloseIfNeeded();
                SendMessage("Connection closed", result);
            }

            transformConnector = null;
        }

        if (!hasAnyActivityRows)
        {
            return SetErrorAndNotify(result, "No rows returned from Activity Queries");
        }

        // A case column other than CaseId may not also appear as an event column, compared
        // case-insensitively. For example, a case column Region and an event column region end the
        // check with an error.
        foreach (var column in result.ActualEventLogSchema.CaseColumns)
        {
            if (!string.Equals(column.ColumnName, "CaseId", StringComparison.OrdinalIgnoreCase))
            {
                var existingColumn = result.ActualEventLogSchema.EventColumns.FirstOrDefault(c => string.Equals(c.ColumnName, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (existingColumn != null)
                {
                    return SetErrorAndNotify(result, "The column: " + column.ColumnName + " is used in both case and event columns");
                }
            }
        }

        var caseColumnsNotInEventColumns = result.ActualEventLogSchema.CaseColumns
            .GroupBy(columnName => columnName.ColumnName)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key);

        if (caseColumnsNotInEventColumns.Count() > 0)
        {
            return SetErrorAndNotify(result, "The following columns are used in both case and event columns: " + string.Join(", ", caseColumnsNotInEventColumns));
        }

        var eventColumnsNotInCaseColumns = result.ActualEventLogSchema.EventColumns
            .GroupBy(columnName => columnName.ColumnName)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key);

        if (eventColumnsNotInCaseColumns.Count() > 0)
        {
            return SetErrorAndNotify(result, "The following columns are used in both case and event columns: " + string.Join(", ", eventColumnsNotInCaseColumns));
        }

        // This runs only after both column lists are complete. The FindColumnFast calls made later
        // in CreateEventLog and ConvertRowToDesiredDataTypes work against this finished schema.
        if (result.ActualEventLogSchema != null)
        {
            result.ActualEventLogSchema.CreateFastLookup();
        }

        // write the todo file
        var todoFilePath = Path.Combine(buildDirectory, "Todo.txt");
        var todoText = new StringBuilder();
        foreach (var todo in todoList)
        {
            todoText.AppendLine(todo);
        }
        File.WriteAllText(todoFilePath, todoText.ToString());

        result.TodoList = todoList;
        return result;
    }

    /// <summary>
    /// Each status message goes to three places: the result's output text, the Progress event and
    /// the log at information level.
    /// </summary>
    private void SendMessage(string message, Results.TransformResultBase result)
    {
        result.AddOutputMessage(message);

        // send to any listeners
        Progress?.Invoke(message);
        valdetor.SuperLogging.Log.Information(message);
    }

    /// <summary>
    /// Same as SendMessage but raises FileProgress instead. TransformData uses it for the single
    /// line reported when a query finishes.
    /// </summary>
    private void SendFileProgress(string message, Results.TransformResultBase result)
    {
        result.AddOutputMessage(message);

        // send to any listeners
        FileProgress?.Invoke(message);
        valdetor.SuperLogging.Log.Information(message);
    }


    /// <summary>
    /// Records the message as an error on the result and also in its output text with an "Error: "
    /// prefix, then raises ErrorOccurred and logs it as a warning.
    /// </summary>
    private void SendError(string message, Results.TransformResultBase result)
    {
        result.AddError(message);
        result.AddOutputMessage("Error: " + message);

        // send to any listeners
        ErrorOccurred?.Invoke(message);
        valdetor.SuperLogging.Log.Warning(message);
    }

    /// <summary>
    /// Walks the exception chain and returns a human-readable message describing the root connection failure.
    /// </summary>
    private static string GetPushConnectionErrorMessage(string baseUrl, Exception ex)
    {
        // A null URL is shown as "unknown" in whichever message is returned.
        baseUrl ??= "unknown";
        var exStr = ex.ToString();

        if (exStr.Contains("UntrustedRoot", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("RemoteCertificateNameMismatch", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("SSL connection could not be established", StringComparison.OrdinalIgnoreCase))
        {
            return $"SSL certificate error connecting to {baseUrl}. The server's SSL certificate is not trusted by this machine. " +
                   "If this is a localhost or development server, make sure the certificate is installed as a trusted root certificate.";
        }

        if (exStr.Contains("No connection could be made", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("actively refused", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("ConnectFailure", StringComparison.OrdinalIgnoreCase))
        {
            return $"Cannot connect to server at {baseUrl}. The server may not be running, or the URL may be incorrect. " +
                   "Check the Base URL in your target dataset settings.";
        }

        if (exStr.Contains("timed out", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("TaskCanceledException", StringComparison.OrdinalIgnoreCase))
        {
            return $"Connection to {baseUrl} timed out. The server may be overloaded or unreachable. " +
                   "Check your network connection and try again.";
        }

        if (exStr.Contains("NameResolutionFailure", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("No such host", StringComparison.OrdinalIgnoreCase))
        {
            return $"Cannot resolve server address {baseUrl}. Check that the Base URL is correct and that your network connection is working.";
        }

        if (exStr.Contains("401", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("Unauthorized", StringComparison.OrdinalIgnoreCase))
        {
            return $"Authentication failed for {baseUrl}. Check that the API Key in your target dataset settings is correct and has not expired.";
        }

        if (exStr.Contains("403", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("Forbidden", StringComparison.OrdinalIgnoreCase))
        {
            return $"Access denied for {baseUrl}. The API Key does not have permission to access this tenant or project. " +
                   "Check the Tenant ID and Project ID in your target dataset settings.";
        }

        if (exStr.Contains("404", StringComparison.OrdinalIgnoreCase) ||
            exStr.Contains("Not Found", StringComparison.OrdinalIgnoreCase))
        {
            return $"The API endpoint was not found at {baseUrl}. Check that the Base URL is correct and includes the full server address (e.g. https://localhost:7330).";
        }

        // When no pattern matches, only the outermost exception's message is shown.
        return $"Error connecting to {baseUrl}: {ex.Message}";
    }

    private void GetToDoItems(Results.TransformCheckResult transformCheckResult, List<string> todoList, NamedQuery namedQuery)
    {
        try
        {
            SendMessage("Getting TODO items for query: " + namedQuery.QueryName, transformCheckResult);
            var lines = namedQuery.ToString().Split(Environment.NewLine);
            var result = GetTodoItems(lines, namedQuery);
            if (result.Length > 0)
            {
                todoList.AddRange(result);
            }
        }
        catch (Exception ex)
        {
            string message = namedQuery.QueryName + ": Error getting the TODO items: " + ex.Message;
            transformCheckResult.AddWarning(message);
        }

    }

    private string[] GetTodoItems(string[] lines, NamedQuery namedQuery)
    {
        var todoList = new List<string>();
        var pattern = @"TODO\s*:\s*(.+)";
        foreach (var line in lines)
        {
            var matches = Regex.Match(line, pattern, RegexOptions.IgnoreCase);
            if (matches.Success)
            {
                var todoItem = matches.Groups[1].Value.Trim();
                todoList.Add(namedQuery.QueryName + ": " + todoItem);
            }
        }
        return todoList.ToArray();
    }


    /// <summary>
    /// The format duration creates a nice text output for display of how long a query took
    /// </summary>
    /// <param name="duration"></param>
    /// <returns></returns>
    public static string FormatDuration(TimeSpan duration)
    {
        // Minutes are TotalMinutes truncated to an int, so hours fold into minutes. Seconds are
        // the 0-59 component, and fractions are dropped. For example, 1 h 2 min 5.9 s gives
        // TotalMinutes 62.098 and Seconds 5, shown as "62 minute(s) and 5 second(s)".
        var totalMinutes = (int)duration.TotalMinutes;
        var seconds = duration.Seconds;
        return $"{totalMinutes} minute(s) and {seconds} second(s)";
    }

    /// <summary>
    /// Builds column definitions from the reader's schema table. Types are chosen in this order:
    /// the fixed key columns first (CaseId, plus ActivityName and ActivityTime for event queries),
    /// then a matching column in the desired schema, then the reader's own type narrowed by the
    /// switch below.
    /// </summary>
    private List<EventLogColumnDefinition> GetDesiredSchemaColumns(string queryName, System.Data.IDataReader reader, Results.TransformCheckResult transformCheckResult, EventLogColumnSourceEnum sourceEnum)
    {
        var result = new List<EventLogColumnDefinition>();

        if (transformCheckResult == null)
        {
            throw new ArgumentNullException(nameof(transformCheckResult));
        }

        // Some providers return no schema table. That case is recorded as an error and an empty
        // list comes back, which the caller then reports as no columns returned.
        var schemaTable = reader.GetSchemaTable();
        if (schemaTable == null)
        {
            SendError("The query: " + queryName + ", didn't return schema information", transformCheckResult);
            return result;
        }

        foreach (System.Data.DataRow row in schemaTable.Rows)
        {
            // A schema row with no ColumnName throws here, and the calling loop's catch records it
            // as an error for that query.
            var columnName = row["ColumnName"] as string;

            ArgumentNullException.ThrowIfNull(columnName, nameof(columnName));

            // handle the special case of the CaseId column
            if (string.Equals(columnName, "CaseId", StringComparison.OrdinalIgnoreCase))
            {
                result.Add(EventLogColumnDefinition.CreateColumnDefinition("CaseId", typeof(string), sourceEnum));
                continue;
            }

            // Handle the special case for activity queries
            if (sourceEnum == EventLogColumnSourceEnum.EventColumn)
            {
                if (string.Equals(columnName, "ActivityName", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(EventLogColumnDefinition.CreateColumnDefinition("ActivityName", typeof(string), sourceEnum));
                    continue;
                }
                if (string.Equals(columnName, "ActivityTime", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(EventLogColumnDefinition.CreateColumnDefinition("ActivityTime", typeof(DateTime), sourceEnum));
                    continue;
                }
            }


            if (columnName == null)
            {
                SendError("The query: " + queryName + ", has an empty column name", transformCheckResult);
                return result;
            }

            // The desired schema is searched by name and source. When a match is found, its type
            // overrides whatever the reader reports.
            EventLogColumnDefinition? desiredColumn = null;
            if (transformCheckResult.DesiredEventLogSchema != null && transformCheckResult.DesiredEventLogSchema.Columns != null)
            {
                // see if we can find this column in the desired schema, to get the data type
                desiredColumn = transformCheckResult.DesiredEventLogSchema.FindColumn(columnName, sourceEnum);

                if (desiredColumn != null)
                {
                    SendMessage($"Selected desired column: {desiredColumn.ColumnName} with type: {desiredColumn.DataType}, DataTypeName: {desiredColumn.DataTypeName}", transformCheckResult);
                }
            }

            Type dataType;

            if (desiredColumn?.DataType != null)
            {
                dataType = desiredColumn.DataType;
            }
            else
            {
                // convert the type name to a c# type
                var dataTypeObject = row["DataType"] as Type;
                if (dataTypeObject == null)
                {
                    desiredColumn = EventLogColumnDefinition.CreateColumnDefinition(columnName, typeof(string), sourceEnum);
                    result.Add(desiredColumn);
                    var message = $"The query: {queryName}, has a column: {columnName} with no datatype. Defaulting to string";
                    transformCheckResult.AddWarning(message);
                }

                // The reader's type is narrowed to float, string, DateTime, TimeSpan, int, long or
                // bool. double and decimal map to float, the small integer types to int, uint and
                // ulong to long, and char to string. Any other type, for example Guid or byte[],
                // falls back to string with a warning. A ulong value above long.MaxValue later
                // fails Convert.ToInt64 and becomes null with a warning.
                switch (dataTypeObject)
                {
                    case Type t when t == typeof(float):
                        dataType = typeof(float);
                        break;
                    case Type t when t == typeof(double):
                        dataType = typeof(float);
                        break;
                    case Type t when t == typeof(string):
                        dataType = typeof(string);
                        break;
                    case Type t when t == typeof(DateTime):
                        dataType = typeof(DateTime);
                        break;
                    case Type t when t == typeof(TimeSpan):
                        dataType = typeof(TimeSpan);
                        break;
                    case Type t when t == typeof(int):
                        dataType = typeof(int);
                        break;
                    case Type t when t == typeof(long):
                        dataType = typeof(long);
                        break;
                    case Type t when t == typeof(bool):
                        dataType = typeof(bool);
                        break;
                    case Type t when t == typeof(byte):
                        dataType = typeof(int);
                        break;
                    case Type t when t == typeof(sbyte):
                        dataType = typeof(int);
                        break;
                    case Type t when t == typeof(short):
                        dataType = typeof(int);
                        break;
                    case Type t when t == typeof(ushort):
                        dataType = typeof(int);
                        break;
                    case Type t when t == typeof(uint):
                        dataType = typeof(long);
                        break;
                    case Type t when t == typeof(ulong):
                        dataType = typeof(long);
                        break;
                    case Type t when t == typeof(decimal):
                        dataType = typeof(float);
                        break;
                    case Type t when t == typeof(char):
                        dataType = typeof(string);
                        break;
                    default:
                        dataType = typeof(string);
                        var message = $"The query: {queryName}, has a column: {columnName} with an unsupported datatype: {dataTypeObject}. Falling back to string";
                        transformCheckResult.AddWarning(message);
                        break;
                }
            }

            // Adds the definition with the chosen type, under the name exactly as the reader
            // reported it.
            result.Add(EventLogColumnDefinition.CreateColumnDefinition(columnName, dataType, sourceEnum));
        }

        return result;
    }



    /// <summary>
    /// Records the error and returns the same result, so failing paths can be written as a single
    /// return statement.
    /// </summary>
    private Results.TransformCheckResult SetErrorAndNotify(Results.TransformCheckResult result, string message)
    {
        SendError(message, result);
        return result;
    }

    private Results.TransformResult SetTransformErrorAndNotify(Results.TransformResult result, string message)
    {
        SendError(message, result);
        return result;
    }

    /// <summary>
    /// Checks the queries and reports the row count of each one
    /// </summary>
    /// <param name="caseAttributeQueries"></param>
    /// <param name="activityQueries"></param>
    /// <param name="schemaJson"></param>
    /// <param name="buildDirectory"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public async Task TestTransform(
        NamedQuery[] caseAttributeQueries,
        NamedQuery[] activityQueries,
        string schemaJson,
        string buildDirectory,
        Results.TransformResult result)
    {
        Directory.CreateDirectory(buildDirectory);

        // check if there are any queries
        var checkResult = await CheckProjectAndGetSchema(caseAttributeQueries, activityQueries, schemaJson, buildDirectory);
        if (!checkResult.Success)
        {
            result.CopyErrorMessages(checkResult);
            return;
        }

        var totalQueries = caseAttributeQueries.Length + activityQueries.Length;
        var queryCount = 0;

        foreach (var namedQuery in caseAttributeQueries)
        {
            try
            {
                // The data-source messages from GetTransformConnector go to checkResult rather
                // than result. A null connector throws and is recorded as an error for this query,
                // and the loop continues.
                var transformConnector = GetTransformConnector(namedQuery, checkResult);
                ArgumentNullException.ThrowIfNull(transformConnector, nameof(transformConnector));

                queryCount++;
                var rowCount = transformConnector.GetRowCount(namedQuery.Query);
                SendMessage($"CaseAttribute query: {namedQuery.QueryName} row count: {rowCount}", result);
            }
            catch (Exception ex)
            {
                var message = $"Error testing case query {namedQuery.QueryName}: {ex}";
                SendError(message, result);
            }
        }

        foreach (var namedQuery in activityQueries)
        {
            try
            {
                var transformConnector = GetTransformConnector(namedQuery, checkResult);
                ArgumentNullException.ThrowIfNull(transformConnector, nameof(transformConnector));

                queryCount++;
                var rowCount = transformConnector.GetRowCount(namedQuery.Query);
                SendMessage($"Activities query: {namedQuery.QueryName}, {queryCount} of {totalQueries} row count: {rowCount}", result);
            }
            catch (Exception ex)
            {
                var message = $"Error testing activity query {namedQuery.QueryName}: {ex}";
                SendError(message, result);
            }
        }

        // The schema summary is produced only while result.Success holds after the row counts.
        if (result.Success && checkResult.ActualEventLogSchema != null)
        {
            var schemaText = CreateTextShowingSchema(checkResult);
            result.SchemaAsText = schemaText.ToString();
            SendMessage(schemaText.ToString(), result);
        }
    }

    /// <summary>
    /// Lists the merged case and event columns of the checked schema. It throws if that schema is
    /// null.
    /// </summary>
    private static StringBuilder CreateTextShowingSchema(Results.TransformCheckResult checkResult)
    {
        ArgumentNullException.ThrowIfNull(checkResult.ActualEventLogSchema);
        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine("EventLog schema:");
        sb.AppendLine();

        sb.AppendLine("Case columns:");
        foreach (var column in checkResult.ActualEventLogSchema.CaseColumns)
        {
            {
                sb.AppendLine($"Case column: {column.ColumnName}, Type: {column.DataType}");
            }
        }
        sb.AppendLine();

        sb.AppendLine("Event columns:");
        foreach (var column in checkResult.ActualEventLogSchema.EventColumns)
        {
            sb.AppendLine($"Event column: {column.ColumnName}, Type: {column.DataType}");
        }

        return sb;
    }


    /// <summary>
    /// Runs the actual transform
    /// </summary>
    /// <param name="push"></param>
    /// <param name="username"></param>
    /// <returns></returns>
    public async Task<Results.TransformResult> RunTransformAsync(bool push, string username)
    {
        // Stages run in the order Python script, queries, push, and a stage that leaves the result
        // unsuccessful stops the later ones. Whatever happens, including an exception, the finally
        // block saves the output, sends the run line and writes the build report.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var transformResult = new Results.TransformResult();

        try
        {
            bool hasPython = false;

            // The Python stage counts only when the script file exists and has non-whitespace
            // content. Queries count when the case-attribute folder holds at least one .sql file;
            // the activities folder is not consulted here. A missing case-attribute folder makes
            // GetFiles throw, which leaves this method after the finally block runs.
            if (File.Exists(_settings.PythonScriptFilePath))
            {
                string scriptText = File.ReadAllText(_settings.PythonScriptFilePath);

                if (!string.IsNullOrWhiteSpace(scriptText))
                {
                    hasPython = true;
                }
            }

            bool hasQueries = false;
            if (Directory.GetFiles(_settings.CaseAttributesDirectoryPath, "*.sql").Length > 0)
            {
                hasQueries = true;
            }

            // With nothing to run, the result carries no error, and the finally block still saves
            // output, the run line and a build report.
            if (!hasPython && !hasQueries)
            {
                SendMessage("No queries or Python script found", transformResult);
                return transformResult;
            }

            var typeString = "Transform";
            if (push)
            {
                typeString = "Transform and Push";
            }

            string output;

            if (hasQueries && !hasPython)
            {
                output = typeString + " started using queries only mode - (" + username + ")" + Environment.NewLine;
            }
            else if (!hasQueries & hasPython)
            {
                output = typeString + " started using Python only mode - (" + username + ")" + Environment.NewLine;
            }
            else
            {
                output = typeString + " started using queries and Python mode - (" + username + ")" + Environment.NewLine;
            }

            SendMessage(output, transformResult);

            // RunPythonAsync calls SendError only when the script run itself fails. A missing
            // project file or an unconfigured Python image is reported as a plain message, and the
            // query stage still runs.
            if (hasPython)
            {
                await RunPythonAsync(transformResult);

                if (transformResult.Success == false)
                {
                    return transformResult;
                }
            }

            if (hasQueries)
            {
                await RunQueries(transformResult);
                if (transformResult.Success == false)
                {
                    return transformResult;
                }
            }

            // push the datasets
            if (push)
            {
                // PushDatasets pushes the binary event log when queries ran and the Python CSV
                // otherwise, to the project's target datasets in turn.
                PushDatasets(transformResult, hasQueries, hasPython);
                if (transformResult.Success == false)
                {
                    // A push failure adds a second, generic error after the specific ones recorded
                    // during the push.
                    transformResult.AddError("Push failed");
                    return transformResult;
                }
            }
        }
        finally
        {
            // save the output
            transformResult.SaveOutputToFile(_settings.TransformOutputFilePath);

            // write the run log line with time
            stopwatch.Stop();

            AddRunLine(stopwatch, transformResult, push, username);
            GenerateBuildReport(transformResult, stopwatch.Elapsed);
        }

        return transformResult;
    }

    /// <summary>
    /// Builds a line from the local time (yyyy-MM-dd HH:mm:ss), mode, outcome, run time and user,
    /// and sends it as an ordinary message. A null username shows as empty parentheses.
    /// </summary>
    public void AddRunLine(System.Diagnostics.Stopwatch stopwatch, Results.TransformResult transformResult, bool push, string? username = null)
    {
        var resultString = transformResult.Success ? "Success" : "Failed";
        var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        var typeString = "Transform";
        if (push)
        {
            typeString = "Transform and Push";
        }

        var line = $"{now} {typeString} : {resultString} - Run Time: {valdetor.Engine.TranformData.TransformProjectHelper.FormatDuration(stopwatch.Elapsed)} - ({username})" + Environment.NewLine;
        SendMessage(line, transformResult);
    }

    /// <summary>
    /// Report metadata comes from the project file when it loads; otherwise the project name is the
    /// project directory's name and the data source fields stay null. A success report is produced
    /// when an event log is attached to the result, and an error report otherwise. Any exception is
    /// only logged, so report generation cannot change the transform result.
    /// </summary>
    private void GenerateBuildReport(Results.TransformResult transformResult, System.TimeSpan elapsed)
    {
        try
        {
            string? projectName = null;
            string? dataSourceName = null;
            string? dataSourceType = null;

            if (File.Exists(_settings.MainProjectFilePath))
            {
                var project = TransformProject.LoadProject(_settings.MainProjectFilePath);
                if (project != null)
                {
                    projectName = project.ProjectName;
                    dataSourceName = project.DataSourceName;
                    dataSourceType = project.DataSourceType;
                }
            }

            if (projectName == null)
            {
                projectName = Path.GetFileName(_settings.ProjectDirectory);
            }

            string reportContent;
            if (transformResult.EventLog != null)
            {

                reportContent = BuildReportGenerator.GenerateSuccessReport(
                    eventLog: transformResult.EventLog,
                    transformResult: transformResult,
                    settings: _settings,
                    elapsed: elapsed,
                    projectName: projectName,
                    dataSourceName: dataSourceName,
                    dataSourceType: dataSourceType);

            }
            else
            {
                reportContent = BuildReportGenerator.GenerateErrorReport(
                    transformResult.ErrorMessageList,
                    elapsed,
                    projectName);
            }

            File.WriteAllText(_settings.BuildReportFilePath, reportContent);
            SendMessage("Saved: BuildReport.md", transformResult);
        }
        catch (Exception ex)
        {
            valdetor.SuperLogging.Log.Warning("Failed to generate build report: " + ex.Message);
        }
    }

    /// <summary>
    /// Loads the query files of the project and runs the transform
    /// </summary>
    /// <param name="transformResult"></param>
    /// <returns></returns>
    private async Task RunQueries(Results.TransformResult transformResult)
    {
        var caseQueries = new List<NamedQuery>();
        var caseQueryFiles = Directory.GetFiles(_settings.CaseAttributesDirectoryPath, "*.sql");
        if (caseQueryFiles.Length == 0)
        {
            SendMessage("No case attribute query found", transformResult);
            return;
        }

        // delete the input files
        if (File.Exists(_settings.EventLogCsvFilePath))
        {
            File.Delete(_settings.EventLogCsvFilePath);
        }
        if (File.Exists(_settings.EventLogBinaryFilePath))
        {
            File.Delete(_settings.EventLogBinaryFilePath);
        }

        foreach (var file in caseQueryFiles)
        {
            var query = File.ReadAllText(file);
            // A whitespace-only file is reported as an error and left out of the query list, while
            // the remaining files are still loaded. If every case file is empty, the check later
            // fails with an empty caseAttributeQueries error.
            if (string.IsNullOrWhiteSpace(query))
            {
                var fileName = Path.GetFileName(file);
                SendError($"Empty SQL file detected: {fileName}. Delete this file or add valid SQL content.", transformResult);
                continue;
            }
            // The query keeps its full path, which GetTransformConnector uses to find a per-file
            // data source. The file name without extension becomes its display name.
            caseQueries.Add(new NamedQuery(file, Path.GetFileNameWithoutExtension(file), query));
        }

        var activityQueries = new List<NamedQuery>();
        var activityQueryFiles = Directory.GetFiles(_settings.ActivitiesDirectoryPath, "*.sql");
        foreach (var file in activityQueryFiles)
        {
            var query = File.ReadAllText(file);
            if (string.IsNullOrWhiteSpace(query))
            {
                var fileName = Path.GetFileName(file);
                SendError($"Empty SQL file detected: {fileName}. Delete this file or add valid SQL content.", transformResult);
                continue;
            }
            activityQueries.Add(new NamedQuery(file, Path.GetFileNameWithoutExtension(file), query));
        }

        // do the transform
        System.IO.Directory.CreateDirectory(_settings.BuildDirectoryPath);
        string schemaJson = GetDesiredEventLogSchemaJson();
        string scriptVersion = GetScriptVersion();

        // Task.Run with an async lambda returns a task that completes when TransformData itself
        // finishes, so this await waits for the whole transform. Event handlers raised inside it
        // run on a thread-pool thread.
        await Task.Run(() => TransformData(caseQueries.ToArray(), activityQueries.ToArray(), schemaJson, _settings.BuildDirectoryPath, scriptVersion, transformResult));
    }

    /// <summary>
    /// The version comes from the newest file by last write time in UTC, among all files (not only
    /// .sql) in both query folders and their subfolders. A time of 10:15:30 UTC gives 10*3600 +
    /// 15*60 + 30 = 36930 seconds, so the version is V, that UTC date and .36930. With no files the
    /// version is V1; a missing folder makes the enumeration throw.
    /// </summary>
    public string GetScriptVersion()
    {
        var inputFolders = new[]
        {
            new DirectoryInfo(_settings.CaseAttributesDirectoryPath),
            new DirectoryInfo(_settings.ActivitiesDirectoryPath)
        };

        var latestFile = inputFolders
            .SelectMany(d => d.EnumerateFiles("*", SearchOption.AllDirectories))
            .OrderByDescending(f => f.LastWriteTimeUtc)
            .FirstOrDefault();

        if (latestFile == null)
            return "V1";

        var t = latestFile.LastWriteTimeUtc;
        var totalSeconds = (int)t.TimeOfDay.TotalSeconds;

        return $"V{t:yyyy-MM-dd}.{totalSeconds}";
    }

    /// <summary>
    /// Returns an empty string when no schema file is configured or the file does not exist.
    /// CheckProjectAndGetSchema treats that as having no desired schema.
    /// </summary>
    public string GetDesiredEventLogSchemaJson()
    {
        string? filePath = _settings.DesiredEventLogSchemaFilePath;

        if (filePath == null)
        {
            return string.Empty;
        }

        if (!File.Exists(filePath))
        {
            return string.Empty;
        }

        return File.ReadAllText(filePath);
    }

    /// <summary>
    /// Only a failed script run is recorded as an error. A missing or empty script, a project file
    /// that doesn't load or a missing Python image produce plain messages and leave the result as
    /// it was.
    /// </summary>
    private async Task RunPythonAsync(Results.TransformResult transformResult)
    {
        string scriptFilePath = this._settings.PythonScriptFilePath;

        if (!System.IO.File.Exists(scriptFilePath))
        {
            SendMessage("No Python script.py found", transformResult);
            return;
        }

        string pythonScript = File.ReadAllText(scriptFilePath);

        if (string.IsNullOrWhiteSpace(pythonScript))
        {
            SendMessage("script.py is empty, so it wont be run", transformResult);
            return;
        }

        // load the project
        var project = TransformProject.LoadProject(_settings.MainProjectFilePath);
        if (project == null)
        {
            SendMessage("No project file found", transformResult);
            return;
        }
        if (project.PythonImage == null)
        {
            SendMessage("Python has not been configured.", transformResult);
            return;
        }

        // delete the output file before running script.py
        string pythonOutputFile = Path.Combine(_settings.BuildDirectoryPath, "event_log.csv");
        if (File.Exists(pythonOutputFile))
        {
            File.Delete(pythonOutputFile);
        }

        SendMessage("Running Python script.py", transformResult);
        var projectPath = _settings.PythonDirectoryPath;

        // The script runs with the configured Python image and the Python directory as its project
        // path. Stdout and stderr are added to the output whether the run succeeds or fails.
        var runner = new Python.PythonRunner(project.PythonImage);
        var scriptResult = await runner.RunScriptAsync(scriptFilePath, projectPath);

        if (scriptResult.Success)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Python script.py ran successfully");
            sb.AppendLine(scriptResult.RunText());
            if (!string.IsNullOrWhiteSpace(scriptResult.Stdout))
            {
                sb.AppendLine("--- Stdout ----------------------------------");
                sb.AppendLine(scriptResult.Stdout);
                sb.AppendLine("---------------------------------------------");
            }
            if (!string.IsNullOrWhiteSpace(scriptResult.Stderr))
            {
                sb.AppendLine("--- Stderr ----------------------------------");
                sb.AppendLine(scriptResult.Stderr);
                sb.AppendLine("---------------------------------------------");
            }
            SendMessage(sb.ToString(), transformResult);
        }
        else
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Python script.py failed to run");
            if (!string.IsNullOrWhiteSpace(scriptResult.ErrorMessage))
            {
                sb.AppendLine("--- Error Message ---------------------------");
                sb.AppendLine(scriptResult.ErrorMessage);
                sb.AppendLine("---------------------------------------------");
            } 
            if (!string.IsNullOrWhiteSpace(scriptResult.Stdout))
            {
                sb.AppendLine("--- Stdout ----------------------------------");
                sb.AppendLine(scriptResult.Stdout);
                sb.AppendLine("---------------------------------------------");
            }
            if (!string.IsNullOrWhiteSpace(scriptResult.Stderr))
            {
                sb.AppendLine("--- Stderr ----------------------------------");
                sb.AppendLine(scriptResult.Stderr);
                sb.AppendLine("---------------------------------------------");
            }
            SendError(sb.ToString(), transformResult);
        }
    }



    /// <summary>
    /// Transforms the dataset based on the given case and activity queries
    /// </summary>
    /// <param name="caseAttributeQueries"></param>
    /// <param name="activityQueries"></param>
    /// <param name="schemaJson"></param>
    /// <param name="buildDirectory"></param>
    /// <param name="scriptVersion"></param>
    /// <param name="transformResult"></param>
    /// <returns></returns>
    public async Task TransformData(
        NamedQuery[] caseAttributeQueries,
        NamedQuery[] activityQueries,
        string schemaJson,
        string buildDirectory,
        string scriptVersion,
        Results.TransformResult transformResult)
    {
        var schemaResult = await CheckProjectAndGetSchema(caseAttributeQueries, activityQueries, schemaJson, buildDirectory);
        // The check's output is copied into this result whether or not the check passed. On
        // failure its errors are copied too.
        transformResult.OutputMessageAppendLine(schemaResult.GetOutputText());
        if (!schemaResult.Success)
        {
            transformResult.CopyErrorMessages(schemaResult);
            return;
        }

        // CreateEventLog records its own error and returns null on failure, so Success is tested
        // before the null check.
        valdetor.Engine.Model.Super.SuperLog eventLog = CreateEventLog(schemaResult, transformResult);
        if (!transformResult.Success)
        {
            return;
        }

        if (eventLog == null)
        {
            SetTransformErrorAndNotify(transformResult, "System Error: The eventlog was not created");
            return;
        }

        // Records which of the three checkpoints, if any, hid a visible InternalCaseId column. The
        // last one to hide it decides the note, and N/A means none did.
        string etlNotes = "N/A";
        if (eventLog.HasColumn("InternalCaseId"))
        {
            var internalCaseIdUnsortedCol = eventLog.GetColumn("InternalCaseId");
            if (!(internalCaseIdUnsortedCol is null) && !internalCaseIdUnsortedCol.Hidden)
            {
                internalCaseIdUnsortedCol.Hidden = true;
                etlNotes = "Hide InternalId column 1";
            }
        }

        // after schema has been created we add the ScriptSource column into the eventTable
        eventLog.EventTable.AddColumnLater("ScriptSource", Engine.Model.TypeEnum.String, false, Engine.Model.SuperColumnType.System, null, null, "ScriptSource", Engine.Types.DisplayFormatEnum.Text);

        // after schema has been created we add the ScriptVersion column into the caseTable
        eventLog.CaseTable.AddColumnLater("ScriptVersion", Engine.Model.TypeEnum.String, false, Engine.Model.SuperColumnType.System, null, null, "ScriptVersion", Engine.Types.DisplayFormatEnum.Text);

        var totalQueries = caseAttributeQueries.Length + activityQueries.Length;
        // Maps each CaseId to its case row across all case queries. A CaseId returned by several
        // case queries reuses the same row, so their columns merge onto one case, and a later
        // query's non-null value replaces an earlier one.
        var caseDictionary = new Dictionary<string, valdetor.Engine.Model.Super.SuperCaseRow>();
        var queryCount = 0;
        foreach (var namedQuery in caseAttributeQueries)
        {
            var queryWatch = System.Diagnostics.Stopwatch.StartNew();
            // Tracks CaseIds within the current query only. A repeat inside one query ends the
            // whole transform, while repeats across queries are allowed.
            var queryCaseSet = new HashSet<string>();
            Transform.Connectors.ValdetorTransformConnectorBase transformConnector = null;
            try
            {
                transformConnector = GetTransformConnector(namedQuery, transformResult);
                ArgumentNullException.ThrowIfNull(transformConnector, nameof(transformConnector));

                queryCount++;
                SendMessage("Running query: " + namedQuery.QueryName, transformResult);
                var reader = await transformConnector.ExecuteReaderAsync(namedQuery.Query);

                var rowCount = 0;
                while (reader.Read())
                {
                    rowCount++;
                    ConvertedRowData data = ConvertRowToDesiredDataTypes(reader, schemaResult, EventLogColumnSourceEnum.CaseColumn, transformResult, rowCount, namedQuery.QueryName);
                    // CaseId was typed string by the schema, so a null here means the value was
                    // DBNull or could not be converted. Such rows are skipped with a warning.
                    var caseId = data.FastFindValue("CaseId") as string;
                    if (caseId == null)
                    {
                        var error = $"The case query: {namedQuery.QueryName}, didn't return a value for the column: CaseId for row: {rowCount}. The row will be skipped.";
                        transformResult.AddWarning(error);
                    }
                    else
                    {
                        // Once the table is full, capacity grows before the row is added, by 20%
                        // of the current capacity truncated to an int: 1000 becomes 1200.
                        if (eventLog.CaseTable.RowCount >= eventLog.CaseTable.RowCapacity)
                        {
                            eventLog.CaseTable.ExpandRowCapacity(eventLog.CaseTable.RowCapacity + (int)(eventLog.CaseTable.RowCapacity * 0.2));
                        }

                        if (queryCaseSet.Contains(caseId))
                        {
                            var error = $"Error running case query {namedQuery.QueryName}. Each CaseId should only appear once in the query results. CaseId: {caseId} has been seen before.";
                            SendError(error, transformResult);
                            // This returns from the whole method, not just the loop. The finally
                            // below still closes the connector, and no event rows are loaded.
                            return;
                        }
                        queryCaseSet.Add(caseId);

                        Model.Super.SuperCaseRow caseRow;

                        if (queryCount > 0 && caseDictionary.TryGetValue(caseId, out var superCaseRow))
                        {
                            caseRow = superCaseRow;
                        }
                        else
                        {
                            caseRow = eventLog.GetNextCase();
                            caseDictionary.Add(caseId, caseRow);
                        }
                        // Null values are skipped, so a later query cannot blank a value set by an
                        // earlier one.
                        foreach (var item in data.NamedObjects)
                        {
                            if (item.Value != null)
                            {
                                caseRow.SetValue(item.ColumnName, item.Value);
                            }
                        }

                        caseRow.SetValue("ScriptVersion", scriptVersion);
                    }
                    if (rowCount % UpdateFrequency == 0)
                    {
                        SendMessage($"Case query: {namedQuery.QueryName}. Rowcount: {rowCount}", transformResult);
                    }
                }
                SendFileProgress($"Case query: {namedQuery.QueryName}, {queryCount} of {totalQueries}. Finished with rowcount: {rowCount} - Time: {FormatDuration(queryWatch.Elapsed)}", transformResult);
            }
            catch (Exception ex)
            {
                var message = $"Error running case query {namedQuery.QueryName}: {ex}";
                SendError(message, transformResult);
            }
            finally
            {
                SendMessage("Closing connection", transformResult);
                transformConnector?.CloseIfNeeded();
                SendMessage("Connection closed", transformResult);
            }

            transformConnector = null;
        }

        // Activity queries run after all case queries because each event must find its case in
        // caseDictionary. queryCount continues from the case loop.
        foreach (var namedQuery in activityQueries)
        {
            var queryWatch = System.Diagnostics.Stopwatch.StartNew();
            Transform.Connectors.ValdetorTransformConnectorBase transformConnector = null;
            try
            {
                transformConnector = GetTransformConnector(namedQuery, transformResult);
                ArgumentNullException.ThrowIfNull(transformConnector, nameof(transformConnector));

                queryCount++;
                var reader = await transformConnector.ExecuteReaderAsync(namedQuery.Query);
                var rowCount = 0;
                while (reader.Read())
                {
                    // rowCount counts every row read, skipped ones included, so warnings and
                    // progress messages use the reader's row position.
                    rowCount++;
                    ConvertedRowData data = ConvertRowToDesiredDataTypes(reader, schemaResult, EventLogColumnSourceEnum.EventColumn, transformResult, rowCount, namedQuery.QueryName);
                    var caseId = data.FastFindValue("CaseId") as string;
                    var activityName = data.FastFindValue("ActivityName") as string;
                    // ActivityTime is typed DateTime by the schema, so the as-cast gives null when
                    // the value was DBNull or failed to convert.
                    var activityTime = data.FastFindValue("ActivityTime") as DateTime?;

                    // The three keys are checked in the order CaseId, ActivityName, ActivityTime,
                    // and only the first missing one is reported for a skipped row.
                    if (caseId == null)
                    {
                        var error = $"The event query: {namedQuery.QueryName}, didn't return a value for the column: CaseId for row: {rowCount}. The row will be skipped.";
                        transformResult.AddWarning(error);
                    }
                    else
                    {
                        if (activityName == null)
                        {
                            var error = $"The event query: {namedQuery.QueryName}, didn't return a value for the column: ActivityName for row: {rowCount}. The row will be skipped.";
                            transformResult.AddWarning(error);
                        }
                        else
                        {
                            if (activityTime == null)
                            {
                                var error = $"The event query: {namedQuery.QueryName}, didn't return a value for the column: ActivityTime for row: {rowCount}. The row will be skipped.";
                                transformResult.AddWarning(error);
                            }
                            else
                            {
                                // Same 20% growth rule as the case table, applied before an event
                                // row is added to a full table.
                                if (eventLog.EventTable.RowCount >= eventLog.EventTable.RowCapacity)
                                {
                                    eventLog.EventTable.ExpandRowCapacity(eventLog.EventTable.RowCapacity + (int)(eventLog.EventTable.RowCapacity * 0.2));
                                }

                                // attempt to look up the case ID
                                if (caseDictionary.TryGetValue(caseId, out var caseRow))
                                {
                                    var eventRow = eventLog.GetNextEventRowForACase(caseRow);
                                    foreach (var item in data.NamedObjects)
                                    {
                                        // CaseId is not written to the event row; the link to the
                                        // case comes from GetNextEventRowForACase.
                                        if (item.Value != null && item.ColumnName != "CaseId")
                                        {
                                            eventRow.SetValue(item.ColumnName, item.Value);
                                        }
                                    }

                                    eventRow.SetValue("ScriptSource", namedQuery.QueryName);

                                }
                                else
                                {
                                    // skip the row
                                    transformResult.AddWarning($"The event query: {namedQuery.QueryName}, returned a value for the column CaseId: {caseId}, for row: {rowCount}, that was not found in the case queries. The row will be skipped.");
                                }
                            }
                        }
                    }

                    if (rowCount % UpdateFrequency == 0)
                    {
                        SendMessage($"Activity query: {namedQuery.QueryName}. Rowcount: {rowCount}", transformResult);
                    }
                }

                SendFileProgress($"Activity query: {namedQuery.QueryName}, {queryCount} of {totalQueries}. Finished with rowcount: {rowCount} - Time: {FormatDuration(queryWatch.Elapsed)}", transformResult);
            }
            catch (Exception ex)
            {
                var message = $"Error running activity query {namedQuery.QueryName}: {ex}";
                SendError(message, transformResult);
            }
            finally
            {
                SendMessage("Closing connection", transformResult);
                transformConnector?.CloseIfNeeded();
                SendMessage("Connection closed", transformResult);
            }
            transformConnector = null;
        }

        // Everything from here to the end of the method runs only when the result is still
        // successful after loading.
        if (transformResult.Success)
        {
            System.IO.Directory.CreateDirectory(buildDirectory);
            // Row capacity is shrunk after loading finishes and before FinishTables.
            eventLog.CaseTable.ShrinkRowCapacity();
            eventLog.EventTable.ShrinkRowCapacity();

            SendMessage($"Event log optimizing completed", transformResult);

            List<valdetor.Engine.Model.Super.SuperColumn> caseTableColumns = eventLog.CaseTable.ColumnList.Where(c => c.Hidden == false).ToList();
            List<valdetor.Engine.Model.Super.SuperColumn> eventTableColumns = eventLog.EventTable.ColumnList.Where(c => c.Hidden == false).ToList();

            string caseColumnList = string.Join(", ", caseTableColumns.Select(c => $"{c.ColumnName} ({c.DataType})").ToList());
            SendMessage($"Case Columns: {caseColumnList}", transformResult);

            string eventColumnList = string.Join(", ", eventTableColumns.Select(c => $"{c.ColumnName} ({c.DataType})").ToList());
            SendMessage($"Event Columns: {eventColumnList}", transformResult);


            // The InternalCaseId checks sit before and after FinishTables, so a visible column
            // present at either point gets hidden.
            if (eventLog.HasColumn("InternalCaseId"))
            {
                var internalCaseIdSortedCol = eventLog.GetColumn("InternalCaseId");
                if (!(internalCaseIdSortedCol is null) && !internalCaseIdSortedCol.Hidden)
                {
                    internalCaseIdSortedCol.Hidden = true;
                    etlNotes = "Hide InternalId column 2";
                }
            }

            // FinishTables(false) completes the tables, and the case and event counts below are
            // read from CaseView after this call.
            eventLog.FinishTables(false);

            SendMessage($"Event log finished with Case Count: {eventLog.CaseView.Rows.Count}, Event Count: {eventLog.CaseView.GetAllEvents().Length}", transformResult);

            if (eventLog.HasColumn("InternalCaseId"))
            {
                var internalCaseIdCol = eventLog.GetColumn("InternalCaseId");
                if (!(internalCaseIdCol is null) && !internalCaseIdCol.Hidden)
                {
                    internalCaseIdCol.Hidden = true;
                    etlNotes = "Hide InternalId column 3";
                }
            }

        string eventLogSchema = CreateTextShowingEventLogSchema(eventLog);
        SendMessage(eventLogSchema, transformResult);

        // A log with no cases or no events is an error, and nothing is saved.
        if (eventLog.CaseView.Rows.Count == 0)
        {
            SetTransformErrorAndNotify(transformResult, "There are no cases created in the eventLog");
            return;
        }
        if (eventLog.CaseView.GetAllEvents().Length == 0)
        {
            SetTransformErrorAndNotify(transformResult, "There are no events created in the eventLog");
            return;
        }

        // remove any cases with zero rows
        var emptyCases = eventLog.CaseView.Rows.Where(c => c.EventCount == 0);
            if (emptyCases.Count() == eventLog.CaseView.Rows.Count)
            {
                SetTransformErrorAndNotify(transformResult, "All cases in the eventLog are empty.");
                return;
            }

            if (emptyCases.Any())
        {
            SendMessage($"There are {emptyCases.Count()} empty cases", transformResult);
            // Up to five empty CaseIds are listed as examples.
            List<string> caseIds = emptyCases.Take(5).Select(p => p.CaseIdString).ToList();
            string sampleCaseIds = string.Join(",", caseIds);
            SendMessage($"There were {emptyCases.Count()} cases which had zero events. The cases were removed, example caseIds: {sampleCaseIds}.", transformResult);
            var normalCases = eventLog.CaseView.Rows.Where(c => c.EventCount > 0).ToList();
            SendMessage($"Removing empty cases - remaining cases: {normalCases.Count}", transformResult);

            // CreateNewLogFromCases replaces eventLog, so everything below, including EtlNotes and
            // the saved files, uses the rebuilt log.
            eventLog = eventLog.CreateNewLogFromCases(normalCases);

            SendMessage("Removed empty cases", transformResult);
        }
        else
        {
            SendMessage("There are no empty cases", transformResult);
        }

        eventLog.EtlNotes = etlNotes;

            // save the eventlog
            transformResult.EventLog = eventLog;

            SendMessage("Setting Transform Time on eventlog", transformResult);
            // The extraction time is stored in UTC.
            eventLog.DataExtractionLastSuccess = DateTime.UtcNow;

            var eventLogFilename = _settings.EventLogBinaryFilePath;
            try
            {
                SendMessage("Saving Event Log", transformResult);
                // PushDatasetToServer uploads this compressed binary file. Its path is stored on
                // the result only once the schema has also been saved.
                valdetor.IO.Binary.BinaryHelper.SaveToCompressedFile(eventLog, eventLogFilename);
            }
            catch (Exception ex)
            {
                SetTransformErrorAndNotify(transformResult, "Error saving eventlog: " + ex.Message);
                return;
            }
            SendMessage("Saved Event Log", transformResult);

            // save the schema
            var schemaFile = Path.Combine(buildDirectory, "EventLogSchema.json");
            try
            {
                // The merged schema from the check is attached to the result and saved as
                // EventLogSchema.json in the build directory.
                transformResult.ActualEventLogSchema = schemaResult.ActualEventLogSchema;
                if (transformResult.ActualEventLogSchema == null)
                {
                    SetTransformErrorAndNotify(transformResult, "System Error: The actual schema was not found");
                    return;
                }
                var schemaContent = transformResult.ActualEventLogSchema.ToJson();
                File.WriteAllText(schemaFile, schemaContent);
            }
            catch (Exception ex)
            {
                SetTransformErrorAndNotify(transformResult, "Error saving actual schema: " + ex.Message);
                return;
            }

            SendMessage("Saved EventLogSchema", transformResult);

            transformResult.EventLogFilename = eventLogFilename;

            // output the event log text
            var eventLogText = CreateTextToShowEventLog(eventLog);
            var message = new System.Text.StringBuilder();
            message.AppendLine();
            message.AppendLine(eventLogText.ToString());
            SendMessage(message.ToString(), transformResult);

            var eventLogCsvFilename = _settings.EventLogCsvFilePath;
            // As the last step, the CSV is written from CaseView to the configured event-log CSV
            // path.
            new IO.Csv.CsvHelper().WriteToCsvFile(eventLog.CaseView, eventLogCsvFilename);
            SendMessage("Saved: event_log.csv", transformResult);
        }
    }

    /// <summary>
    /// Lists the case and event columns that are neither calculated nor hidden, with their types.
    /// </summary>
    private string CreateTextShowingEventLogSchema(valdetor.Engine.Model.Super.SuperLog eventLog)
    {
        var result = new System.Text.StringBuilder();
        result.AppendLine();

        var caseColumns = eventLog.CaseTable.ColumnList.Where(p => p.IsCalculated == false && p.Hidden == false);
        result.AppendLine("Case columns");
        foreach (var column in caseColumns)
        {
            result.AppendLine($"{column.ColumnName}, Type: {column.DataType}");
        }

        var eventColumns = eventLog.EventTable.ColumnList.Where(p => p.IsCalculated == false && p.Hidden == false);
        result.AppendLine("Event columns");
        foreach (var column in eventColumns)
        {
            result.AppendLine($"{column.ColumnName}, Type: {column.DataType}");
        }
        result.AppendLine();

        return result.ToString();

    }


    /// <summary>
    /// Unlike CreateTextShowingEventLogSchema, this lists only visible columns of type Data. System
    /// columns added with AddColumnLater, such as ScriptSource and ScriptVersion, are therefore
    /// left out.
    /// </summary>
    private System.Text.StringBuilder CreateTextToShowEventLog(valdetor.Engine.Model.Super.SuperLog eventLog)
    {
        var result = new System.Text.StringBuilder();
        result.AppendLine();
        result.AppendLine($"Event Log Info: Case Count: {eventLog.CaseView.Rows.Count}, Event Count: {eventLog.CaseView.GetAllEvents().Length}");

        List<valdetor.Engine.Model.Super.SuperColumn> caseTableColumns = eventLog.CaseTable.ColumnList.Where(c => c.ColumnType == valdetor.Engine.Model.SuperColumnType.Data && c.Hidden == false).ToList();
        result.AppendLine();
        result.AppendLine($"Case columns ({caseTableColumns.Count}):");
        foreach (var column in caseTableColumns)
        {
            result.AppendLine($"Case column: {column.ColumnName}, Type: {column.DataType}");
        }

        List<valdetor.Engine.Model.Super.SuperColumn> eventTableColumns = eventLog.EventTable.ColumnList.Where(c => c.ColumnType == valdetor.Engine.Model.SuperColumnType.Data && c.Hidden == false).ToList();
        result.AppendLine();
        result.AppendLine($"Event columns ({eventTableColumns.Count}):");
        foreach (var column in eventTableColumns)
        {
            if (!column.Hidden)
            {
                result.AppendLine($"Event column: {column.ColumnName}, Type: {column.DataType}");
            }
        }

        return result;
    }

    /// <summary>
    /// Creates the empty event log with the columns of the actual schema
    /// </summary>
    /// <param name="schemaResult"></param>
    /// <param name="transformResult"></param>
    /// <returns></returns>
    private Model.Super.SuperLog CreateEventLog(Results.TransformCheckResult schemaResult, Results.TransformResult transformResult)
    {
        if (schemaResult.ActualEventLogSchema == null)
        {
            SetTransformErrorAndNotify(transformResult, "System Error: The actual schema was not found");
            return null;
        }

        var caseIdColumn = schemaResult.ActualEventLogSchema.FindColumnFast("CaseId", EventLogColumnSourceEnum.CaseColumn);
        if (caseIdColumn == null)
        {
            SetTransformErrorAndNotify(transformResult, "The CaseId column was not found in the actual schema");
            return null;
        }

        var eventNameColumn = schemaResult.ActualEventLogSchema.FindColumnFast("ActivityName", EventLogColumnSourceEnum.EventColumn);
        if (eventNameColumn == null)
        {
            SetTransformErrorAndNotify(transformResult, "The ActivityName column was not found in the actual schema");
            return null;
        }

        var eventTimeColumn = schemaResult.ActualEventLogSchema.FindColumnFast("ActivityTime", EventLogColumnSourceEnum.EventColumn);
        if (eventTimeColumn == null)
        {
            SetTransformErrorAndNotify(transformResult, "The ActivityTime column was not found in the actual schema");
            return null;
        }

        try
        {
            var eventLog = new Model.Super.SuperLog();

            // we add the CaseId column first, so it has column index of zero, to speed up the lookup of the case ID
            eventLog.CaseTable.AddColumn("CaseId", Engine.Model.TypeEnum.String, false);

            // The other case columns follow in merged-schema order. The exact-case comparison
            // works because GetDesiredSchemaColumns stores CaseId with that spelling. TypeHelper
            // maps each CLR type to the table's TypeEnum.
            foreach (var column in schemaResult.ActualEventLogSchema.CaseColumns)
            {
                if (column.ColumnName != "CaseId")
                {
                    ArgumentNullException.ThrowIfNull(column.DataType);
                    var columnType = Model.TypeHelper.GetTypeEnum(column.DataType);
                    ArgumentNullException.ThrowIfNull(column.ColumnName);
                    eventLog.CaseTable.AddColumn(column.ColumnName, columnType, false);
                }
            }
            // FinishTableSetup comes after all AddColumn calls for the table and sets the initial
            // capacity of 1000 rows. Columns added afterwards go through AddColumnLater.
            eventLog.CaseTable.FinishTableSetup(startRowCount);

            // we add the eventName and eventTime columns first, so it has column index of zero and one, to speed up the lookup of the time and event name
            eventLog.EventTable.AddColumn("ActivityName", Engine.Model.TypeEnum.String, false);
            eventLog.EventTable.AddColumn("ActivityTime", Engine.Model.TypeEnum.DateTime, false);

            // CaseId is left out of the event table because events link to their case row.
            // ActivityName and ActivityTime are left out because they were added first.
            foreach (var column in schemaResult.ActualEventLogSchema.EventColumns)
            {
                if (column.ColumnName != "CaseId" && column.ColumnName != "ActivityName" && column.ColumnName != "ActivityTime")
                {
                    ArgumentNullException.ThrowIfNull(column.DataType);
                    var columnType = Model.TypeHelper.GetTypeEnum(column.DataType);
                    ArgumentNullException.ThrowIfNull(column.ColumnName);
                    eventLog.EventTable.AddColumn(column.ColumnName, columnType, false);
                }
            }

            eventLog.EventTable.FinishTableSetup(startRowCount);

            // Resource, ExpectedOrder and ActivityStartTime are optional and recognised only with
            // this exact casing. Absent ones are passed as null.
            string? resourceColumnName = null;
            if (eventLog.EventTable.ColumnList.Any(p => p.ColumnName == "Resource"))
            {
                resourceColumnName = "Resource";
            }

            string? expectedOrderColumnName = null;
            if (eventLog.EventTable.ColumnList.Any(p => p.ColumnName == "ExpectedOrder"))
            {
                expectedOrderColumnName = "ExpectedOrder";
            }

            string? startTimeColumnName = null;
            if (eventLog.EventTable.ColumnList.Any(p => p.ColumnName == "ActivityStartTime"))
            {
                startTimeColumnName = "ActivityStartTime";
            }

            eventLog.SetSpecialColumnNames("CaseId", "ActivityTime", "ActivityName", resourceColumnName, startTimeColumnName, expectedOrderColumnName);

            return eventLog;
        }
        catch (Exception ex)
        {
            SetTransformErrorAndNotify(transformResult, "Error creating eventlog: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Converts each field in a row to the desired data type as specified by the schema
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="checkResult"></param>
    /// <param name="source"></param>
    /// <param name="transformResult"></param>
    /// <param name="rowCount"></param>
    /// <param name="queryName"></param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    private ConvertedRowData ConvertRowToDesiredDataTypes(System.Data.IDataReader reader, Results.TransformCheckResult checkResult, EventLogColumnSourceEnum source, Results.TransformResult transformResult, int rowCount, string queryName)
    {
        // Produces one NamedObject per reader field, in field order. Each name must exist in the
        // merged schema for this source; otherwise the exception ends the current query through
        // its catch.
        if (checkResult.ActualEventLogSchema == null)
        {
            throw new ArgumentNullException(nameof(checkResult.ActualEventLogSchema));
        }

        var data = new NamedObject[reader.FieldCount];
        for (var i = 0; i < reader.FieldCount; i++)
        {
            string columnName = reader.GetName(i) ?? "";
            var column = checkResult.ActualEventLogSchema.FindColumnFast(columnName, source);
            if (column == null)
            {
                throw new Exception("The column: " + columnName + " was not found in the actual schema");
            }
            var rawValue = reader[i];
            object? convertedValue = null;

            // DBNull becomes null without a warning. A value that fails conversion also becomes
            // null, but with a warning naming the row and the raw value.
            if (rawValue != DBNull.Value)
            {
                convertedValue = ConvertToDesiredType(rawValue, column.DataType);
                if (convertedValue == null)
                {
                    transformResult.AddWarning($"Query: {queryName} - Couldn't convert {columnName} in row #: {rowCount} from {rawValue} to {column.DataType}");
                }
            }

            ArgumentNullException.ThrowIfNull(column.ColumnName);
            // Later assignments replace earlier ones in the same slot, so each slot ends up named
            // as in the merged schema, except that a Resource column in any casing is stored as
            // Resource.
            if (string.Equals(column.ColumnName, "CaseId", StringComparison.OrdinalIgnoreCase))
            {
                data[i] = new NamedObject("CaseId", convertedValue);
            }

            if (string.Equals(column.ColumnName, "ActivityName", StringComparison.OrdinalIgnoreCase))
            {
                data[i] = new NamedObject("ActivityName", convertedValue);
            }

            if (string.Equals(column.ColumnName, "ActivityTime", StringComparison.OrdinalIgnoreCase))
            {
                data[i] = new NamedObject("ActivityTime", convertedValue);
            }

            if (string.Equals(column.ColumnName, "Resource", StringComparison.OrdinalIgnoreCase))
            {
                data[i] = new NamedObject("Resource", convertedValue);
            }
            else
            {
                data[i] = new NamedObject(column.ColumnName, convertedValue);
            }
        }

        return new ConvertedRowData(data);
    }

    /// <summary>
    /// Converts the raw value to the desired data type, returns null if it can't be converted
    /// </summary>
    /// <param name="rawValue"></param>
    /// <param name="desiredDataType"></param>
    /// <returns></returns>
    public static object? ConvertToDesiredType(object? rawValue, Type desiredDataType)
    {
        if (rawValue == null)
        {
            return null;
        }
        if (desiredDataType == null)
        {
            return null;
        }

        var sourceType = rawValue.GetType();
        if (desiredDataType.IsAssignableFrom(sourceType))
        {
            return rawValue;
        }

        try
        {
            switch (Type.GetTypeCode(desiredDataType))
            {
                case TypeCode.Boolean: return Convert.ToBoolean(rawValue);
                case TypeCode.Int32: return Convert.ToInt32(rawValue);
                case TypeCode.Int64: return Convert.ToInt64(rawValue);
                case TypeCode.Single: return Convert.ToSingle(rawValue);
                case TypeCode.Double: return Convert.ToDouble(rawValue);
                case TypeCode.String: return Convert.ToString(rawValue);
                case TypeCode.DateTime: return Convert.ToDateTime(rawValue);
                default: return null;
            }
        }
        catch
        {
            return null;
        }
    }



    /// <summary>
    /// Creates a transformConnector based on the project settings
    /// </summary>
    /// <param name="namedQuery"></param>
    /// <param name="transformResult"></param>
    /// <returns></returns>
    public Transform.Connectors.ValdetorTransformConnectorBase? GetTransformConnector(NamedQuery namedQuery, Results.TransformResultBase transformResult)
    {
        if (_settings.ConnectorType == null)
        {
            return null;
        }
        if (_settings.ConnectionString == null)
        {
            return null;
        }

        var project = TransformProject.LoadProject(_settings.MainProjectFilePath);
        if (project == null)
        {
            return null;
        }

        var filedataSource = project.GetFileDataSourceName(namedQuery.filepath);

        if (filedataSource != null)
        {
            var fileDataSourceSetting = GetTransformFileConnectorSetting(filedataSource);
            if (fileDataSourceSetting == null)
            {
                throw new Exception("The file datasource: " + filedataSource + " was not found in the project file");
            }

            SendMessage("Using file datasource: " + filedataSource, transformResult);
            return ValdetorTransformConnectorFactory.GetTransformConnector(fileDataSourceSetting.ConnectorType, fileDataSourceSetting.ConnectionString, CommandTimeOut);
        }
        else
        {
            SendMessage("Using Main Datasource. Connector type: " + _settings.ConnectorType, transformResult);
            return ValdetorTransformConnectorFactory.GetTransformConnector(_settings.ConnectorType, _settings.ConnectionString, CommandTimeOut);
        }
    }

    private Results.TransformResult SetPushErrorAndNotify(Results.TransformResult result, string message)
    {
        SendError(message, result);
        return result;
    }

    /// <summary>
    /// Pushes the dataset to the server
    /// </summary>
    /// <param name="transformResult"></param>
    /// <param name="hasQueries"></param>
    /// <param name="hasPython"></param>
    private void PushDatasets(Results.TransformResult transformResult, bool hasQueries, bool hasPython)
    {
        SendMessage("Pushing datasets to cyraNex", transformResult);

        var project = TransformProject.LoadProject(_settings.MainProjectFilePath);
        if (project == null)
        {
            SetTransformErrorAndNotify(transformResult, "Error loading transform project");
            return;
        }

        var totalCount = project.TargetDatasets.Count;
        if (totalCount == 0)
        {
            SetTransformErrorAndNotify(transformResult, "No target datasets found in the project file");
            return;
        }

        if (hasQueries)
        {
            if (totalCount == 1)
            {
                SendMessage("Pushing dataset created by query to cyraNex", transformResult);
            }
            else
            {
                SendMessage("Pushing datasets created by queries to cyraNex", transformResult);
            }
        }
        else if (hasPython)
        {
            if (totalCount == 1)
            {
                SendMessage("Pushing dataset created by python script to cyraNex", transformResult);
            }
            else
            {
                SendMessage("Pushing datasets created by python script to cyraNex", transformResult);
            }
        }
        else
        {
            SetTransformErrorAndNotify(transformResult, "No queries or python script found. Nothing to push");
            return;
        }

        foreach (var targetDataset in project.TargetDatasets)
        {
            Guid? resultDatasetId = null;

            if (hasQueries)
            {
                resultDatasetId = PushDatasetToServer(transformResult.EventLogFilename, targetDataset, transformResult);
                if (transformResult.Success == false)
                {
                    return;
                }
            }
            else
            {
                resultDatasetId = PushPythonDatasetToServer(targetDataset, transformResult);
                if (transformResult.Success == false)
                {
                    return;
                }
            }

            if (resultDatasetId != null)
            {
                targetDataset.DatasetId = resultDatasetId;
                project.SaveProject(_settings.MainProjectFilePath);
                SendMessage($"Updated project file with new datasetId: {resultDatasetId}", transformResult);
            }
        }
    }

    public Guid? PushPythonDatasetToServer(TargetDataset targetDataset, Results.TransformResult transformResult)
    {
        // figure out if we are creating a new dataset or updating an existing data set
        var create = (targetDataset.DatasetId == null || targetDataset.DatasetId.Value == Guid.Empty);
        var update = !create;
        var autoCreatedDataset = false;

        try
        {
            // lets upload the resulting dataset to the server
            var eventLogCsvefFilePath = Path.Combine(_settings.PythonDirectoryPath, "event_log.csv");

            if (targetDataset.BaseUrl == null)
            {
                SendError("Target BaseUrl has not been set so the event log can't be uploaded", transformResult);
                return null;
            }
            if (targetDataset.ApiKey == null)
            {
                SendError("Target ApiKey has not been set so the event log can't be uploaded", transformResult);
                return null;
            }
            if (targetDataset.TenantId == null)
            {
                SendError("Target TenantId has not been set so the event log can't be uploaded", transformResult);
                return null;
            }
            if (targetDataset.ProjectId == null)
            {
                SendError("Target ProjectId has not been set so the event log can't be uploaded", transformResult);
                return null;
            }

            if (!File.Exists(eventLogCsvefFilePath))
            {
                SendError("Python Event log file (DesiredEventLogSchema.json) doesn't exist.", transformResult);
                return null;
            }

            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            var client = new valdetor.Engine.StudioApi.DatasetClient(targetDataset.BaseUrl, targetDataset.ApiKey);
            // A ping checks the server, tenant and project before any upload. A failure becomes a
            // readable connection message from GetPushConnectionErrorMessage.
            try
            {
                var pingApi = client.Ping(targetDataset.TenantId.Value, targetDataset.ProjectId.Value);
                SendMessage("Success calling the server. response: " + pingApi, transformResult);
            }
            catch (Exception ex)
            {
                var message = GetPushConnectionErrorMessage(targetDataset.BaseUrl, ex);
                SendError(message, transformResult);
                return null;
            }

            // If targeting an existing dataset by name (no explicit DatasetId), look one up by name first.
            if (create && TryAdoptExistingDatasetIdByName(client, targetDataset, transformResult))
            {
                create = false;
                update = true;
                // autoCreatedDataset marks that the id came from the name lookup, so the id is
                // returned and PushDatasets saves it into the project file.
                autoCreatedDataset = true;
            }

            if (update)
            {
                if (targetDataset.DatasetId == null)
                {
                    SendError("Target DatasetName has not been set so the event log can't be uploaded", transformResult);
                    return null;
                }
                var returnObj = client.UpdateFromCsv(targetDataset.TenantId.Value,
                                                     targetDataset.ProjectId.Value,
                                                     targetDataset.DatasetId.Value,
                                                     eventLogCsvefFilePath, "en-US");
                if (returnObj.Success == false)
                {
                    SendError(string.Join("\n", returnObj.Errors), transformResult);
                    return null;
                }
                SendMessage($"Dataset with id: ({targetDataset.DatasetId}) was updated in {stopWatch.Elapsed.TotalSeconds:0.0} seconds", transformResult);

                // An explicitly configured id is already in the project file, so null is returned
                // and nothing is saved. An adopted id is returned so it can be saved.
                return autoCreatedDataset ? targetDataset.DatasetId : null;
            }
            else
            {
                if (targetDataset.DatasetName == null)
                {
                    SendError("Target DatasetId has not been set and DatasetName has not been set so the event log can't be uploaded", transformResult);
                    return null;
                }

                // Optional columns are detected from the CSV header with a case-sensitive match
                // and passed as empty strings when absent. The create call names the en-US
                // culture.
                string[] csvColumnNames = new valdetor.Engine.IO.Csv.CsvHelper().ReadColumnNames(eventLogCsvefFilePath);

                // Resource and StartTime are optional — only pass them if present in the CSV
                var hasResource = csvColumnNames.Contains("Resource");
                var hasStartTime = csvColumnNames.Contains("ActivityStartTime");

                var columnInfo = new System.Text.StringBuilder("Creating Dataset with these values - CaseId, ActivityName, ActivityTime");
                if (hasResource) columnInfo.Append(", Resource");
                if (hasStartTime) columnInfo.Append(", StartTime");
                SendMessage(columnInfo.ToString(), transformResult);

                var returnObj = client.CreateFromCsv(
                    tenantId: targetDataset.TenantId.Value,
                    projectId: targetDataset.ProjectId.Value,
                    filePath: eventLogCsvefFilePath,
                    datasetName: targetDataset.DatasetName,
                    caseIdColumn: "CaseId",
                    activityNameColumn: "ActivityName",
                    activityTimeColumn: "ActivityTime",
                    resourceColumn: hasResource ? "Resource" : "",
                    startTimeColumn: hasStartTime ? "ActivityStartTime" : "",
                    cultureInfo: "en-US"
                );

                if (returnObj.Success == false)
                {
                    SendError(string.Join("\n", returnObj.Errors), transformResult);
                    return null;
                }

                SendMessage($"Dataset {targetDataset.DatasetName} created and uploaded in {stopWatch.Elapsed.TotalSeconds:0.0} seconds", transformResult);
                // Returns the new dataset's id so PushDatasets stores it in the project file.
                return returnObj.DatasetId;
            }
        }
        catch (Exception ex)
        {
            var message = GetPushConnectionErrorMessage(targetDataset.BaseUrl, ex);
            SendError(message, transformResult);
            return null;
        }
    }

    /// <summary>
    /// Follows the same flow as PushPythonDatasetToServer, but uploads the compressed binary log
    /// written by TransformData. On create, it takes the key column names from that log.
    /// </summary>
    public Guid? PushDatasetToServer(string eventLogFilename, TargetDataset targetDataset, Results.TransformResult transformResult)
    {
        // figure out if we are creating a new dataset or updating an existing data set
        var create = (targetDataset.DatasetId == null || targetDataset.DatasetId.Value == Guid.Empty);
        var update = !create;
        var autoCreatedDataset = false;

        try
        {
            // lets upload the resulting dataset to the server
            if (targetDataset.BaseUrl == null)
            {
                SendError("Target BaseUrl has not been set so the event log can't be uploaded", transformResult);
                return null;
            }
            if (targetDataset.ApiKey == null)
            {
                SendError("Target ApiKey has not been set so the event log can't be uploaded", transformResult);
                return null;
            }
            if (targetDataset.TenantId == null)
            {
                SendError("Target TenantId has not been set so the event log can't be uploaded", transformResult);
                return null;
            }
            if (targetDataset.ProjectId == null)
            {
                SendError("Target ProjectId has not been set so the event log can't be uploaded", transformResult);
                return null;
            }
            if (eventLogFilename == null)
            {
                SendError("Event log filename is null so the event log can't be uploaded", transformResult);
                return null;
            }


            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            var client = new valdetor.Engine.StudioApi.DatasetClient(targetDataset.BaseUrl, targetDataset.ApiKey);
            try
            {
                var pingApi = client.Ping(targetDataset.TenantId.Value, targetDataset.ProjectId.Value);
                SendMessage("Success calling the server. response: " + pingApi, transformResult);
            }
            catch (Exception ex)
            {
                var message = GetPushConnectionErrorMessage(targetDataset.BaseUrl, ex);
                SendError(message, transformResult);
                return null;
            }

            // If targeting an existing dataset by name (no explicit DatasetId), look one up by name first.
            if (create && TryAdoptExistingDatasetIdByName(client, targetDataset, transformResult))
            {
                create = false;
                update = true;
                autoCreatedDataset = true;
            }

            if (update)
            {
                if (targetDataset.DatasetId == null)
                {
                    SendError("Target DatasetName has not been set so the event log can't be uploaded", transformResult);
                    return null;
                }
                var returnObj = client.UpdateFromBinary(targetDataset.TenantId.Value,
                                                        targetDataset.ProjectId.Value,
                                                        targetDataset.DatasetId.Value,
                                                        eventLogFilename);
                if (returnObj.Success == false)
                {
                    SendError(string.Join("\n", returnObj.Errors), transformResult);
                    return null;
                }
                SendMessage($"Dataset with id: ({targetDataset.DatasetId}) was updated in {stopWatch.Elapsed.TotalSeconds:0.0} seconds", transformResult);

                return autoCreatedDataset ? targetDataset.DatasetId : null;
            }
            else
            {
                if (targetDataset.DatasetName == null)
                {
                    SendError("Target DatasetId has not been set and DatasetName has not been set so the event log can't be uploaded", transformResult);
                    return null;
                }
                // The whole log is loaded just to read its CaseId, activity, time, resource and
                // start-time column names for the create call.
                var localLog = valdetor.IO.Binary.BinaryHelper.LoadFromCompressedFile(eventLogFilename);
                var returnObj = client.CreateFromBinary(targetDataset.TenantId.Value,
                                                        targetDataset.ProjectId.Value,
                                                        eventLogFilename,
                                                        targetDataset.DatasetName,
                                                        localLog.CaseTable.CaseIdColumnName,
                                                        localLog.EventTable.ActivityColumnName,
                                                        localLog.EventTable.TimeColumnName,
                                                        localLog.EventTable.ResourceColumnName,
                                                        localLog.EventTable.StartTimeColumnName);
                if (returnObj.Success == false)
                {
                    SendError(string.Join("\n", returnObj.Errors), transformResult);
                    return null;
                }

                SendMessage($"Dataset {targetDataset.DatasetName} created and uploaded in {stopWatch.Elapsed.TotalSeconds:0.0} seconds", transformResult);
                return returnObj.DatasetId;
            }
        }
        catch (Exception ex)
        {
            var message = GetPushConnectionErrorMessage(targetDataset.BaseUrl, ex);
            SendError(message, transformResult);
            return null;
        }
    }

    /// <summary>
    /// Needs a dataset name and both ids. The name match ignores case and takes the first match if
    /// several datasets share the name. On success it writes the found id into targetDataset.
    /// Exceptions from GetDatasets reach the caller's outer catch.
    /// </summary>
    private bool TryAdoptExistingDatasetIdByName(valdetor.Engine.StudioApi.DatasetClient client, TargetDataset targetDataset, Results.TransformResult transformResult)
    {
        if (string.IsNullOrWhiteSpace(targetDataset.DatasetName))
        {
            return false;
        }
        if (targetDataset.TenantId == null || targetDataset.ProjectId == null)
        {
            return false;
        }

        var datasets = client.GetDatasets(targetDataset.TenantId.Value, targetDataset.ProjectId.Value);
        var match = datasets.Items.FirstOrDefault(d => string.Equals(d.DatasetName, targetDataset.DatasetName, StringComparison.OrdinalIgnoreCase));
        if (match == null)
        {
            return false;
        }

        SendMessage($"Dataset named '{targetDataset.DatasetName}' already exists in project with id {match.DatasetId} - will update in place", transformResult);
        targetDataset.DatasetId = match.DatasetId;
        return true;

    }
}
