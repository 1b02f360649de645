/*
 * Checks that a SQL script runs against a SQLite file, returns at least one row and exposes the
 * required column names. The connection is built once in the constructor, then opened for each
 * check and closed in the finally block, so sequential checks can reuse one helper. Failures,
 * including exceptions, come back as a TestResult with a message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace valdetor.Engine.IO.SQLite.Scripts
{
    public class ScriptTestHelper
    {
        private readonly SQLiteConnection connection;

        public ScriptTestHelper(string dbPath)
        {
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = dbPath
            };
            connection = new SQLiteConnection(builder.ToString());
        }

        public TestResult TestCaseAttributes(string caseID)
        {
            // The argument is run as the SQL text itself; only a CaseID column is required.
            string testSQL = caseID;
            var requiredColumns = new List<string>() { "CaseID" };
            return ExecuteTestScript(testSQL, requiredColumns);
        }
        public TestResult TestEventAttributes(string script)
        {
            var requiredColumns = new List<string>() { "CaseID", "ActivityName", "ActivityTime" };
            return ExecuteTestScript(script, requiredColumns);
        }

        /// <summary>
        /// requiredColumns is consumed: each column found is removed, and whatever remains is
        /// reported. Matching is exact and case-sensitive. Example: columns CaseID and ActivityName
        /// checked against the event list leave ActivityTime, giving "Missing columns:
        /// ActivityTime".
        /// </summary>
        private TestResult ExecuteTestScript(string script, List<string> requiredColumns)
        {
            TestResult result = new TestResult();
            try
            {

                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(script, connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // A script with the right columns but no rows still fails.
                    if (reader.Read())
                    {

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string existingColumnName = reader.GetName(i);
                            if (requiredColumns.Contains(existingColumnName))
                                requiredColumns.Remove(existingColumnName);
                        }
                        if (requiredColumns.Count == 0)
                        {
                            result.Success = true;
                        }
                        else
                        {
                            result.Success = false;
                            result.ErrorMessage = "Missing columns: " + string.Join(", ", requiredColumns);
                        }

                    }
                    else
                    {
                        result.Success = false;
                        result.ErrorMessage = "No rows returned from script.";
                    }
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }
            finally
            {
                connection.Close();
            }
            return result;
        }
    }

    /// <summary>
    /// Pass or fail outcome of a script check; ErrorMessage is set only on failure.
    /// </summary>
    public class TestResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
