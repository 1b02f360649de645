using System;
using Microsoft.Data.SqlClient;
using Serilog;

namespace valdetor.DatabaseRepository.DatabaseUpgrade
{
    /// <summary>
    /// Helper methods for checking and preparing SQL Server databases.
    /// </summary>
    public class SqlServerScriptHelper
    {
        /// <summary>
        /// Confirm the two tables every central-db requires exist.
        /// </summary>
        private static Boolean DoTablesExist(string? checkConnectionString)
        {
            // Any failure to connect or query is logged and reported as false, so an unreachable
            // server looks the same as a missing schema.
            try
            {
                var connectionStringBuilder = new SqlConnectionStringBuilder(checkConnectionString);
                // A one-second connect timeout keeps this probe quick when the server is down, at
                // the cost of false negatives on slow networks.
                connectionStringBuilder.ConnectTimeout = 1;    // Wait 1 seconds

                using (var connection = new SqlConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();
                    // Both tables must exist; the second check runs only if the first table is
                    // found.
                    if (CheckForTable(connection, "tbl_version") && CheckForTable(connection, "tbl_secret_vault"))
                        return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error checking for table existence");
            }
            return false;
        }

        /// <summary>
        /// Check to see if a table exists, this checks to make sure the database is created
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static bool CheckForTable(SqlConnection connection, string tableName)
        {
            // TABLE_NAME is matched with no schema filter, so a table of that name in any schema
            // of the current database counts.
            var query = "SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TableName";

            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.Parameters.AddWithValue("@TableName", (object?)tableName ?? DBNull.Value);
                // ExecuteScalar returns null when no row matches, so a non-null result means at
                // least one matching table.
                return cmd.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Get the Version number from the tbl_version
        /// </summary>
        /// <returns></returns>
        public static int? GetVersion(string sqlConnectionString)
        {
            // The query names no database, so this reads from the Initial Catalog the connection
            // string names.
            string versionQuery = "SELECT TOP 1 [version] FROM [dbo].[tbl_version] order by [version] desc";
            // A failed query, an empty table or a non-int column all come back as null.
            return ExecuteScalarInt(sqlConnectionString, versionQuery);
        }

        /// <summary>
        /// Determine if there is a mixed authentication model
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static bool HasMixedMode(string connectionString)
        {

            // The declared variable is never used; only the SELECT result is returned.
            string versionQuery = @"
        DECLARE @IsWindowsAuthOnly INT;
        select CONVERT(INT, SERVERPROPERTY('IsIntegratedSecurityOnly'));
        ";
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(versionQuery, connection))
                {
                    // SERVERPROPERTY gives 1 for Windows-only authentication and 0 for mixed mode;
                    // a null result would make this cast throw.
                    var result = (int)cmd.ExecuteScalar();
                    return (result == 0);
                }
            }
        }

        /// <summary>
        /// Execute an scalar integer query
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static int? ExecuteScalarInt(string sqlConnectionString, string query)
        {
            // The QueryResult built here is never returned; every path returns the scalar or null.
            var result = new QueryResult();
            try
            {
                using (SqlConnection connection = new SqlConnection(sqlConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        // The "as" cast yields null when the column is not a 32-bit int, for
                        // example a bigint or decimal, as well as when no row comes back.
                        return cmd.ExecuteScalar() as int?;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Execute a scalar string query
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static string? ExecuteScalarString(string sqlConnectionString, string query)
        {
            var result = new QueryResult();
            try
            {
                using (SqlConnection connection = new SqlConnection(sqlConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        // A non-string column, such as a number, comes back as null instead of
                        // being converted.
                        return cmd.ExecuteScalar() as string;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Execute a SQL command that returns no rows
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static QueryResult ExecuteNonQuery(string sqlConnectionString, string query)
        {
            var result = new QueryResult();
            try
            {
                using (SqlConnection connection = new SqlConnection(sqlConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        // ExecuteNonQuery returns -1 for statements that report no row count, such
                        // as DDL.
                        result.RowsAffected = cmd.ExecuteNonQuery();
                        result.Success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the stack trace is lost.
                result.ErrorMessage = ex.Message;
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the server version information
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <returns></returns>
        public static string GetServerVersion(string sqlConnectionString)
        {
            try
            {
                var connectionString = GetServerOnlyConnectionString(sqlConnectionString);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    return connection.ServerVersion;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Wasn't able to get SQL Server Version");
                // Failure returns readable text, not null, so callers cannot test for null to
                // detect an error.
                return "Couldn't get SQL Server Version";
            }
        }

        /// <summary>
        /// Returns the full server version text reported by @@VERSION
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <returns></returns>
        public static string? GetServerVersionVerbose(string sqlConnectionString)
        {
            try
            {
                var connectionString = GetServerOnlyConnectionString(sqlConnectionString);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var cmd = new SqlCommand("select @@VERSION", connection))
                    {
                        // Failure returns the same fallback text as GetServerVersion, even though
                        // the return type allows null.
                        return cmd.ExecuteScalar() as string;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Wasn't able to get SQL Server Version");
                return "Couldn't get SQL Server Version";
            }
        }

        /// <summary>
        /// Remove the database information from the connection string to talk just to the server
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <returns></returns>
        private static string GetServerOnlyConnectionString(string sqlConnectionString)
        {
            // Use SQL Server connection string builder, remove the database information
            // Lower the timeout to 5 seconds
            var builder = new SqlConnectionStringBuilder(sqlConnectionString);
            builder.CommandTimeout = 5;
            builder.ConnectTimeout = 5;
            // An empty catalog connects to the login's default database, so the call does not
            // depend on the target database existing.
            builder.InitialCatalog = "";
            return builder.ConnectionString;
        }

        /// <summary>
        /// Get the connection for the Master database
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <returns></returns>
        private static string GetMasterConnectionString(string sqlConnectionString)
        {
            // Use SQL Server connection string builder, remove the database information
            // Lower the timeout to 5 seconds
            var builder = new SqlConnectionStringBuilder(sqlConnectionString);
            builder.CommandTimeout = 5;
            builder.ConnectTimeout = 5;
            // Pointing at master lets server-level work run before the application database
            // exists.
            builder.InitialCatalog = "master";
            return builder.ConnectionString;
        }

        /// <summary>
        /// get the SQL server name
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <returns></returns>
        public static string GetSqlServerName(string sqlConnectionString)
        {
            var builder = new SqlConnectionStringBuilder(sqlConnectionString);
            return builder.DataSource;
        }

        /// <summary>
        /// Determine if we are using integrated or SQL Authentication
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <returns></returns>
        public static string GetAuthenticationType(string sqlConnectionString)
        {
            var builder = new SqlConnectionStringBuilder(sqlConnectionString);
            // Integrated Security is true only when it is set to true or SSPI in the connection
            // string; every other value is reported as SQL authentication.
            if (builder.IntegratedSecurity)
                return "Integrated";
            return "Sql";
        }

        /// <summary>
        /// Designed to tell you if a login exists on the server
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="loginName"></param>
        /// <returns></returns>
        public static bool DoesLoginExist(string connectionString, string loginName)
        {
            var query = "SELECT 1 FROM sys.server_principals WHERE name = @LoginName";

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    // The name is matched exactly against sys.server_principals; case handling
                    // follows the server collation.
                    cmd.Parameters.AddWithValue("@LoginName", loginName);
                    return cmd.ExecuteScalar() != null;
                }
            }
        }

        /// <summary>
        /// Determine if a user exists in the database
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool HasUser(string sqlConnectionString, string userName)
        {
            // sys.database_principals is scoped to the database in the connection string, so the
            // check applies to that database only.
            var query = "SELECT 1 FROM sys.database_principals WHERE name = @UserName";
            using (SqlConnection connection = new SqlConnection(sqlConnectionString))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@UserName", userName);
                    return cmd.ExecuteScalar() != null;
                }
            }
        }

        /// <summary>
        /// Detect the first tenant ID
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <returns></returns>
        public static Guid? GetFirstTenantId(string sqlConnectionString)
        {
            // TOP 1 with no ORDER BY gives no stable choice when several tenants exist.
            var query = "SELECT Top 1 tenant_id FROM tbl_tenant";
            using (SqlConnection connection = new SqlConnection(sqlConnectionString))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    // An empty table or a non-uniqueidentifier column both give null.
                    var result = cmd.ExecuteScalar() as Guid?;
                    if (result != null)
                        return result;

                    return null;
                }
            }
        }

        /// <summary>
        /// Give all of the required roles to a user for a database
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static void AssignDatabaseRoles(string sqlConnectionString, string userName)
        {
            // The roles are granted one at a time, each on a new connection, with no transaction;
            // a failure partway through leaves the earlier roles in place.
            string[] frequentRoles = new string[] { "db_ddladmin", "db_datareader", "db_datawriter", "db_owner" };

            foreach (var role in frequentRoles)
            {
                AssignRole(sqlConnectionString, role, userName);
            }
        }

        /// <summary>
        /// Assign a specific role to a user
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <param name="userName"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        public static void AssignRole(string sqlConnectionString, string role, string userName)
        {
            // The role and user are passed as parameters, never concatenated, so names with quotes
            // do not change the statement.
            var query = "EXEC sp_addrolemember @RoleName, @UserName";
            using (SqlConnection connection = new SqlConnection(sqlConnectionString))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@RoleName", role);
                    cmd.Parameters.AddWithValue("@UserName", userName);
                    cmd.ExecuteNonQuery();
                }
            }
        }

    }

    /// <summary>
    /// A class to hold client SQL Server Version information
    /// </summary>
    public class SqlVersion
    {
        public string EngineVersion { get; set; }
    }
}
