/*
 * Applies SQL script files from a script directory to a SQL Server database by splitting each file
 * into batches on GO lines and running the batches one at a time. RunSchemaQueries asks
 * SqlServerScriptHelper for the current version, keeps the Schema scripts whose file-name number
 * is higher, and runs them in name order. RunDataQueries runs every script in the Data folder.
 * Both go through RunQueriesFromFile, which turns a file into batches with GetQueryLines and
 * passes them to RunQueries, the executor that also serves script text held in a string. Messages
 * go to an optional IProgress<string>, and per-batch counts come back in a RunFileQueriesResult.
 */
using Microsoft.Data.SqlClient;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace valdetor.DatabaseRepository.DatabaseUpgrade
{
    public class DatabaseUpgradeHelper
    {
        /// <summary>
        /// Root folder that must contain Schema and Data subfolders; Directory.GetFiles throws
        /// DirectoryNotFoundException when a method reads a missing one.
        /// </summary>
        string _scriptDir;
        string _sqlConnectionString;

        public DatabaseUpgradeHelper(string scriptDir, string sqlConnectionString)
        {
            this._scriptDir = scriptDir;
            this._sqlConnectionString = sqlConnectionString;
        }

        /// <summary>
        /// The version is read once before any file runs, so a script that changes the stored
        /// version during this loop does not change which files were selected. Per-file results are
        /// discarded here, so failures show only in progress messages and the log.
        /// </summary>
        public void RunSchemaQueries(IProgress<string> progress)
        {
            var currentVersion = SqlServerScriptHelper.GetVersion(_sqlConnectionString);
            var files = GetchemaQueryFilesGreaterThanResult(currentVersion);

            foreach (var item in files)
            {
                RunQueriesFromFile(item, progress);
            }
        }

        /// <summary>
        /// Runs every .sql file in Data on each call, whatever the version, in the order
        /// Directory.GetFiles returns them, since nothing here sorts them.
        /// </summary>
        public void RunDataQueries(IProgress<string> progress)
        {
            var dir = Path.Combine(_scriptDir, "Data");
            var files = Directory.GetFiles(dir, "*.sql");

            foreach (var item in files)
            {
                RunQueriesFromFile(item, progress);
            }
        }

        /// <summary>
        /// Gets schema query files greater than currentVersion.
        /// files are sorted by file name in ascending order.
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <returns></returns>
        public string[] GetchemaQueryFilesGreaterThanResult(int? currentVersion)
        {
            var dir = Path.Combine(_scriptDir, "Schema");
            var files = Directory.GetFiles(dir, "*.sql");

            // With no current version, every Schema file is returned, including files whose names
            // hold no number.
            if (currentVersion == null)
            {
                // Files are sorted as strings, so "valdetor_10" sorts before "valdetor_9" unless the
                // numbers are zero-padded.
                string[] resultNull = files.OrderBy(x => x).ToArray();
                return resultNull;
            }

            var List = new List<string>();

            foreach (var file in files)
            {
                // A name that does not parse gives null, and null > currentVersion is false, so
                // such files are skipped. Example: with currentVersion 5, valdetor_0004.sql and
                // init.sql are skipped and valdetor_0006.sql is kept.
                var fileVersion = GetVersionFromFilename(file);
                if (fileVersion > currentVersion)
                {
                    List.Add(file);
                }
            }

            var filteredFileArray = List.OrderBy(x => x).ToArray();
            return filteredFileArray;
        }

        /// <summary>
        /// Counts are per batch, not per line, so a report of "valdetor_0006.sql: 3 of 4" means one
        /// batch failed or was never reached.
        /// </summary>
        public RunFileQueriesResult RunQueriesFromFile(string filename, IProgress<string> progress)
        {
            var queryList = GetQueryLines(filename);
            var result = RunQueries(queryList, _sqlConnectionString, progress);
            if (progress != null)
            {
                progress.Report($"{Path.GetFileName(filename)}: {result.SuccessCounter} of {result.QueryCount}");
            }

            return result;
        }

        /// <summary>
        /// Run the scriptext query that is stored in a single string.
        /// Will filter out the PRINT statements and run the rest
        /// </summary>
        /// <param name="scripText"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public static RunFileQueriesResult RunQueriesFromScriptText(string scripText, string sqlConnectionString, IProgress<string> progress)
        {
            var queryList = GetQueryLinesFromText(scripText);
            return RunQueries(queryList, sqlConnectionString, progress);
        }

        /// <summary>
        /// A batch whose text begins with PRINT is not sent to the server; it is reported and
        /// counted as a success. A batch the helper marks unsuccessful is reported and skipped
        /// without touching ErrorCounter, and the loop goes on. An exception instead sets
        /// ErrorCounter and Exception and returns at once, so later batches never run.
        /// SuccessCounter equals QueryCount only when every batch succeeded.
        /// </summary>
        public static RunFileQueriesResult RunQueries(List<string> queryList, string sqlConnectionString, IProgress<string> progress)
        {
            var result = new RunFileQueriesResult();
            result.QueryCount = queryList.Count;
            result.SuccessCounter = 0;

            foreach (var line in queryList)
            {
                if (line.ToUpperInvariant().StartsWith("PRINT")) //When a line starts with PRINT
                {
                    // Example: "PRINT N'Step 1'" followed by CRLF is reported as 'Step 1' with its
                    // quotes kept. A lower-case print keeps its prefix because Replace is
                    // case-sensitive.
                    var message = line.Replace("PRINT N", "").Replace("\r\n", "");
                    if (progress != null)
                    {
                        progress.Report(message);
                    }
                    result.SuccessCounter++;
                }
                else //Process query
                {
                    try
                    {
                        var queryResult = SqlServerScriptHelper.ExecuteNonQuery(sqlConnectionString, line);
                        if (queryResult.Success)
                        {
                            result.SuccessCounter++;
                        }
                        else
                        {
                            if (progress != null)
                            {
                                progress.Report("Error: " + queryResult.ErrorMessage);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, $"Error running query: {line}");
                        if (progress != null)
                        {
                            progress.Report($"Error running query: {line}");
                        }
                        result.ErrorCounter++;
                        result.Exception = e;
                        return result;
                    }
                }
            }

            return result;
        }

        private static List<string> GetQueryLinesFromText(string scriptText)
        {
            var lineArray = scriptText.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            return GetQueryLines(lineArray);
        }

        private static List<string> GetQueryLines(string filename)
        {
            var lineArray = File.ReadAllLines(filename);
            return GetQueryLines(lineArray);
        }

        /// <summary>
        /// Process the data from the file and split it on the GO statement.
        /// </summary>
        private static List<string> GetQueryLines(string[] queryLines)
        {
            var frc = new List<string>();

            var line = new StringBuilder();
            foreach (var l in queryLines)
            {
                // Only zero-length lines are dropped. A whitespace-only line trims to an empty
                // string and stays in the batch as a blank line.
                if (l != null && l.Length > 0)
                {
                    var qLine = l.Trim();

                    // Any trimmed line whose upper-case form starts with GO ends the current
                    // batch. Two GO lines in a row add an empty batch, which still counts toward
                    // QueryCount.
                    if (qLine.ToUpperInvariant().StartsWith("GO"))
                    {
                        // Text after the last GO is added as a final batch after the loop.
                        frc.Add(line.ToString());
                        line.Clear();
                    }
                    else
                    {
                        if (!qLine.StartsWith("--"))
                        {
                            line.AppendLine(qLine);
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(line.ToString()))
            {
                frc.Add(line.ToString());
            }

            return frc;
        }

        /// <summary>
        /// Example: valdetor_0003.sql, valdetor_0012.sql and init.sql give 12. An empty folder, or
        /// one with no numbered names, gives null.
        /// </summary>
        public int? GetMaxSchemaQueryFileVersion()
        {
            var dir = Path.Combine(_scriptDir, "Schema");
            var files = Directory.GetFiles(dir, "*.sql");

            int? maxVersion = null;

            foreach (var file in files)
            {
                int? fileVersion = GetVersionFromFilename(file);
                if (fileVersion != null)
                {
                    if ((maxVersion == null) || (fileVersion > maxVersion))
                    {
                        maxVersion = fileVersion.Value;
                    }
                }
            }

            return maxVersion;
        }

        public static int? GetVersionFromFilename(string filename)
        {
            // For example, "valdetor_0042.sql" gives 42 and "init.sql" gives null.
            var fileSN = Path.GetFileNameWithoutExtension(filename).Replace("valdetor_", "");
            // Only the exact lower-case prefix is removed, so a name like "other_0042" does not
            // parse and yields null.
            if (int.TryParse(fileSN, out var version))
            {
                return version;
            }
            else
            {
                return null;
            }
        }
    }

    public class QueryResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public int? RowsAffected { get; set; }
    }

    /// <summary>
    /// ErrorCounter and Exception are set only when an exception stops the run, so at most one
    /// error is recorded per call.
    /// </summary>
    public class RunFileQueriesResult
    {
        public int SuccessCounter { get; set; }

        public int ErrorCounter { get; set; }

        public Exception Exception { get; set; }

        public int QueryCount { get; set; }
    }
}
