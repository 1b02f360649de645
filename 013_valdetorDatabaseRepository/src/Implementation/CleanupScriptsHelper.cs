/*
 * Runs one of three fixed SQL DELETE statements that prune orphaned or outdated rows, against
 * either SQLite or SQL Server. The provider is picked once in the constructor by testing the
 * connection string for a few substrings. RunNamedScript maps a name constant to one of the three
 * delete methods, logs the row count when it is above zero, and turns any exception into a logged
 * error and a return of 0. Each delete method opens its own connection, sets a 300-second timeout
 * and disposes both connection and command. The only shared state is the connection string and the
 * provider flag.
 */
using System;
using System.Data.Common;
using valdetor.SuperLogging;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;

namespace valdetor.DatabaseRepository.Implementation
{
    public class CleanupScriptsHelper
    {
        // Use command time out of 5 minutes for long running commands.
        // Some of these scripts ran even longer for some deployments.
        private const int MaintenanceCommandTimeoutSeconds = 300;

        /// <summary>
        /// These three constants are the only names RunNamedScript acts on; any other name reaches
        /// the default branch, runs nothing and returns 0 without logging.
        /// </summary>
        public const string RemoveDanglingDashboardPanelsScript = "RemoveDanglingDashboardPanels";
        public const string DeleteOldBlocksNoLongerSupportedScript = "DeleteOldBlocksNoLongerSupported";
        public const string DeleteBlocksWithoutParentScript = "DeleteBlocksWithoutParent";

        public CleanupScriptsHelper(string connectionString)
        {
            ConnectionString = connectionString;
            // The provider is fixed here, so every later connection from this instance uses the
            // same driver.
            IsSqlite = DetectSqlite(connectionString);
        }

        public string ConnectionString { get; }

        public bool IsSqlite { get; }

        private static bool DetectSqlite(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return false;
            }
            // The match is case-insensitive, and any one substring is enough, e.g. "Data
            // Source=app.db" gives true and "Server=host;Database=x" gives false; a null or empty
            // string gives false and so selects SqlConnection.
            return connectionString.Contains("Mode=", StringComparison.OrdinalIgnoreCase)
                || connectionString.Contains(".db", StringComparison.OrdinalIgnoreCase)
                || connectionString.Contains("Filename=", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The caller owns the returned connection and must dispose it, as each delete method does
        /// with a using block.
        /// </summary>
        private DbConnection CreateConnection()
        {
            if (IsSqlite)
            {
                return new SqliteConnection(ConnectionString);
            }
            return new SqlConnection(ConnectionString);
        }

        public int RunNamedScript(string scriptName)
        {
            try
            {
                var result = 0;
                switch (scriptName)
                {
                    case RemoveDanglingDashboardPanelsScript:
                        result = RemoveDanglingDashboardPanels();
                        break;
                    case DeleteOldBlocksNoLongerSupportedScript:
                        result = DeleteOldBlocksNoLongerSupported();
                        break;
                    case DeleteBlocksWithoutParentScript:
                        result = DeleteBlocksWithoutParent();
                        break;
                    default:
                        break;
                }

                if (result > 0)
                {
                    Log.Information($"Script {scriptName} ran successfully and removed {result} records.");
                }

                return result;
            }
            catch (Exception exc)
            {
                // On failure the caller gets the same 0 as when nothing matched; only the error
                // log tells the two apart.
                Log.Error(exc, "Error running: " + scriptName);
                return 0;
            }
        }

        /// <summary>
        /// Deletes dashboard panels that no longer have a block.
        /// </summary>
        public int RemoveDanglingDashboardPanels()
        {
            // The subquery collects block_ids of panels whose block row is missing (the LEFT JOIN
            // yields a NULL block_id), counting only panels whose dashboard, project and tenant
            // rows all exist through the inner joins. The outer DELETE then matches by block_id,
            // so every panel sharing that block_id is removed. Panels with the all-zero block_id
            // are excluded.
            var sqlStatement = @"
            DELETE FROM tbl_dashboard_panel
            WHERE block_id IN
            (
                SELECT tbl_dashboard_panel.block_id
                FROM tbl_dashboard_panel
                LEFT JOIN tbl_block ON tbl_dashboard_panel.block_id = tbl_block.block_id
                INNER JOIN tbl_dashboard ON tbl_dashboard.dashboard_id = tbl_dashboard_panel.dashboard_id
                INNER JOIN tbl_project ON tbl_dashboard.project_id = tbl_project.project_id
                INNER JOIN tbl_tenant ON tbl_tenant.tenant_id = tbl_project.tenant_id
                WHERE tbl_block.block_id IS NULL
                AND tbl_dashboard_panel.block_id <> '00000000-0000-0000-0000-000000000000'
            )";

            using (var connection = CreateConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sqlStatement;
                // Set before execution so the 300-second limit covers this statement; the provider
                // default timeout would apply otherwise.
                command.CommandTimeout = MaintenanceCommandTimeoutSeconds;
                connection.Open();
                // Returns the number of rows the DELETE affected, which RunNamedScript logs and
                // passes on.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes block rows whose operator is no longer supported.
        /// </summary>
        public int DeleteOldBlocksNoLongerSupported()
        {
            // Every block whose operator name is in the IN list is removed, whatever notebook or
            // parent it belongs to; the list holds one name.
            var sqlStatement = @"
            DELETE FROM tbl_block
            WHERE block_operator_name in ('CalculatorComparePeriods')";

            using (var connection = CreateConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sqlStatement;
                command.CommandTimeout = MaintenanceCommandTimeoutSeconds;
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes blocks that no longer have a valid parent.
        /// </summary>
        public int DeleteBlocksWithoutParent()
        {
            // Only blocks in an existing notebook are considered. Blocks whose own id or parent_id
            // equals the notebook's investigation_id are kept, as are blocks in notebooks of an
            // investigation with is_base_knowledge = 1. In a notebook not named '~~MAIN~~', a
            // block is deleted when parent_id matches neither a block nor a notebook. In
            // '~~MAIN~~', it is deleted when parent_id matches neither a block nor an
            // investigation. A NULL parent_id makes the <> test unknown, so such blocks are kept.
            var sqlStatement = @"
DELETE FROM tbl_block
WHERE block_id IN
(
    SELECT tbl_block.block_id
    FROM tbl_block
      INNER JOIN tbl_notebook ON tbl_notebook.notebook_id = tbl_block.notebook_id
      LEFT JOIN tbl_block AS parent_block ON parent_block.block_id = tbl_block.parent_id
      LEFT JOIN tbl_notebook AS parent_notebook ON parent_notebook.notebook_id = tbl_block.parent_id
      LEFT JOIN tbl_investigation AS parent_investigation ON parent_investigation.investigation_id = tbl_block.parent_id
      WHERE
      tbl_block.block_id <> tbl_notebook.investigation_id
      AND tbl_block.parent_id <> tbl_notebook.investigation_id
      AND NOT EXISTS
      (
          SELECT 1
          FROM tbl_investigation AS owning_investigation
          WHERE owning_investigation.investigation_id = tbl_notebook.investigation_id
          AND owning_investigation.is_base_knowledge = 1
      )
      AND
      (
      (parent_block.block_id IS NULL AND
       parent_notebook.notebook_id IS NULL AND
       tbl_notebook.name <> '~~MAIN~~')
      OR
      (parent_block.block_id IS NULL AND
       parent_investigation.investigation_id IS NULL AND
       tbl_notebook.name = '~~MAIN~~')
      )
)
";

            using (var connection = CreateConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sqlStatement;
                command.CommandTimeout = MaintenanceCommandTimeoutSeconds;
                connection.Open();
                // One run deletes only blocks whose parent is already missing; children of blocks
                // removed here still hold those ids, so a later run can remove them in turn.
                return command.ExecuteNonQuery();
            }
        }
    }
}
