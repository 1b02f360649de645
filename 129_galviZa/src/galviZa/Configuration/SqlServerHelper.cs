/*
 * Reads the product's SQL Server connection string from a named secrets vault, checks whether the
 * server and database answer, reads the schema version, and provisions the database, login, user
 * and roles. Lookups start from the static ValdetorVaultName and pass through
 * VaultSettingsHelper.LoadSettings and then CheckConnection; GetVersion is reached only once the
 * database opens. Provisioning needs a set order: CreateValdetorDatabase, then CreateValdetorLogin
 * against master, then CreateValdetorUser, because the user is created FOR that login and then
 * granted roles. The Execute helpers catch exceptions and report null or a failed QueryResult,
 * while HasMixedMode, DoesLoginExist, HasUser, GetFirstTenantId and AssignRole let exceptions
 * propagate.
 */
using System;
using valdetor.DatabaseRepository;
using Microsoft.Data.SqlClient;
using valdetor.DatabaseRepository.DatabaseUpgrade;
using Microsoft.Win32;
using Serilog;
using valdetor.SecretsVault;
using valdetor.Installer;


namespace galviZa.Configuration
{
    /// <summary>
    /// Static helpers for probing and provisioning the product's SQL Server database; all state is
    /// static, so ValdetorVaultName must be set before any vault lookup.
    /// </summary>
    public class SqlServerHelper
    {
        public static string ValdetorVaultName = null;

        /// <summary>
        /// The user and login names are spliced unquoted into the CREATE USER and CREATE LOGIN
        /// text, so they must stay valid bare SQL identifiers.
        /// </summary>
        public static string ValdetorUserName = "valdetor";
        public static string ValdetorUserLogin = "valdetor";

        /// <summary>
        /// CreateValdetorDatabase writes this collation as a literal rather than reading the
        /// constant, so changing it here alters only the IsDatabaseCollationCorrect check.
        /// </summary>
        public const string ValdetorCollation = "SQL_Latin1_General_CP1_CI_AS";

        /// <summary>
        /// Returns null when no vault name is set, when the vault yields no settings or no
        /// connection string, or when the database cannot be opened; once it opens, the answer
        /// comes from GetVersion, which falls back to 0 rather than null.
        /// </summary>
        public static int? GetDatabaseVersion()
        {
            if (ValdetorVaultName == null)
                return null;

            var vaultSettings = VaultSettingsHelper.LoadSettings( ValdetorVaultName );
            if ((vaultSettings != null) && (vaultSettings.SqlServerConnectionString != null))
            {
                var result = CheckConnection( vaultSettings.SqlServerConnectionString );
                // Only database reachability matters here and DoTablesExist is ignored, so a
                // reachable database without tbl_version gives 0 through GetVersion's fallback.
                if (result.CheckDatabaseSuccess)
                    return GetVersion( vaultSettings.SqlServerConnectionString);
            }
            return null;
        }

        /// <summary>
        /// Throws when ValdetorVaultName is unset, unlike GetDatabaseVersion which returns null;
        /// returns null when the vault has no settings.
        /// </summary>
        public static string TryToGetDatabaseConnection()
        {
            if (ValdetorVaultName == null)
                throw new ArgumentNullException("TryToGetDatabaseConnection - ValdetorVaultName is null" );

            var vaultSettings = VaultSettingsHelper.LoadSettings(ValdetorVaultName);
            if (vaultSettings != null)
                return vaultSettings.SqlServerConnectionString;
            return null;
        }
        /// <summary>
        /// The test blanks the password unless Integrated Security is on and the password is
        /// already empty, so a string such as "User ID=sa;Password=x" comes back with its Password
        /// set to empty; an unset vault name still throws through TryToGetDatabaseConnection.
        /// </summary>
        public static string GetDatabaseConnectionNoPassword()
        {
            var connection = TryToGetDatabaseConnection();
            if ( connection != null)
            {
                var connectionString = new SqlConnectionStringBuilder( connection );
                if ( ( connectionString.IntegratedSecurity == false ) || ( string.IsNullOrEmpty( connectionString.Password) == false) )
                    connectionString.Password = "";
                return connectionString.ConnectionString;
            }
            return null;
        }



        /// <summary>
        /// The QueryResult is discarded, so a failure such as an existing valdetor database raises
        /// nothing here.
        /// </summary>
        public static void CreateValdetorDatabase( string sqlConnectionString)
        {
            string query = $"CREATE DATABASE valdetor COLLATE SQL_Latin1_General_CP1_CI_AS";
            ExecuteNonQuery( sqlConnectionString, query);
        }


        /// <summary>
        /// Two-stage check: it first opens the server with no catalog and 5-second timeouts, and
        /// only if that works opens the configured catalog with a 1-second connect timeout and
        /// checks the required tables; when the server step fails, the database fields keep their
        /// initial values.
        /// </summary>
        public static CheckConnectionResult CheckConnection( string checkConnectionString )
        {
            var result = new CheckConnectionResult();
            try
            {
                using ( var connection = new SqlConnection( GetServerOnlyConnectionString( checkConnectionString )))
                {
                    connection.Open();
                    result.CheckServerSuccess = true;
                }
            }
            catch
            {
                result.CheckServerSuccess = false;
            }

            if ( result.CheckServerSuccess )
            {
                try
                {
                    var connectionString = new SqlConnectionStringBuilder( checkConnectionString );
                    connectionString.ConnectTimeout = 1;

                    using ( var connection = new SqlConnection( connectionString.ConnectionString ) )
                    {
                        connection.Open();
                        result.CheckDatabaseSuccess = true;
                        // DoTablesExist opens its own connection and catches its own errors, so a
                        // failed table check gives false here without clearing
                        // CheckDatabaseSuccess.
                        result.DoTablesExist = DoTablesExist( checkConnectionString );
                    }
                }
                catch ( Exception e )
                {
                    result.CheckDatabaseSuccess = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches on TABLE_NAME alone in the connection's current database, so a table of that
        /// name in any schema counts; a null name is sent as DBNull and matches nothing.
        /// </summary>
        private static bool CheckForTable(SqlConnection connection, string tableName )
        {
            using ( var command = new SqlCommand("SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TableName", connection))
            {
                command.Parameters.AddWithValue( "@TableName", (object)tableName ?? DBNull.Value );
                var result = command.ExecuteScalar();
                return result != null;
            }
        }

        /// <summary>
        /// Both tbl_version and tbl_secret_vault must exist for true; any connection or query error
        /// is logged and yields false.
        /// </summary>
        private static bool DoTablesExist( string checkConnectionString )
        {
            try
            {
                var connectionString = new SqlConnectionStringBuilder( checkConnectionString );
                connectionString.ConnectTimeout = 1;

                using ( var connection = new SqlConnection( connectionString.ConnectionString ) )
                {
                    connection.Open();

                    if ( CheckForTable( connection, "tbl_version" ) == false )
                        return false;

                    if (CheckForTable( connection, "tbl_secret_vault" ) == false )
                        return false;

                    return true;
                }
            }
            catch ( Exception e)
            {
                Log.Error(e, "Error checking for table existence");
            }

            return false;
        }

        /// <summary>
        /// Reads through a three-part name, so this works from any catalog as long as the valdetor
        /// database exists. A failed query also yields 0, not null.
        /// </summary>
        public static int? GetVersion( string sqlConnectionString )
        {
            // The highest version wins; an empty tbl_version or a version value not boxed as int
            // also makes ExecuteScalarInt return null, and so 0.
            string query = $"SELECT TOP 1 [version] FROM [valdetor].[dbo].[tbl_version] order by [version] desc";
            var result = ExecuteScalarInt( sqlConnectionString, query );
            return result ?? 0;
        }

        /// <summary>
        /// Opens with the given string as-is, with no timeout override, and connection or cast
        /// errors reach the caller.
        /// </summary>
        public static bool HasMixedMode( string connectionString )
        {
            // Query to check if the instance allows SQL Server Authentication
            string query = @"
        DECLARE @IsWindowsAuthOnly INT;
        select CONVERT(INT, SERVERPROPERTY('IsIntegratedSecurityOnly'));
        ";

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    // SERVERPROPERTY('IsIntegratedSecurityOnly') yields 1 when only Windows
                    // authentication is allowed; a NULL result makes this unboxing cast throw.
                    var isWindowsAuthOnly = (int)command.ExecuteScalar();
                    // If the result is 0, SQL Server Authentication is enabled (mixed mode)
                    return isWindowsAuthOnly == 0;
                }
            }
        }

        /// <summary>
        /// An error, a NULL or missing row, or a value not boxed as int (bigint, decimal) all come
        /// back as null, so callers cannot tell failure from absence.
        /// </summary>
        public static int? ExecuteScalarInt(string sqlConnectionString, string query)
        {
            var result = new QueryResult();
            try
            {
                using (var connection = new SqlConnection( sqlConnectionString ) )
                {
                    connection.Open();
                    using (var command = new SqlCommand( query, connection ) )
                    {
                        return command.ExecuteScalar() as int?;
                    }
                }
            }
            catch ( Exception e )
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern for text: errors, no row and non-string values all give null.
        /// </summary>
        public static string ExecuteScalarString(string sqlConnectionString, string query)
        {
            var result = new QueryResult();
            try
            {
                using (var connection = new SqlConnection(sqlConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand(query, connection))
                    {
                        return command.ExecuteScalar() as string;
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Exceptions become Success false with the message kept; RowsAffected is what ADO.NET
        /// reports, which is -1 for DDL such as CREATE.
        /// </summary>
        public static QueryResult ExecuteNonQuery(string sqlConnectionString, string query)
        {
            var result = new QueryResult();
            try
            {
                using (var connection = new SqlConnection( sqlConnectionString ) )
                {
                    connection.Open();
                    using (var command = new SqlCommand( query, connection ) )
                    {
                        result.RowsAffected = command.ExecuteNonQuery();
                        result.Success = true;
                    }
                }
            }
            catch ( Exception e )
            {
                result.ErrorMessage = e.Message;
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Connects without a catalog and returns the version the client reports; on failure it
        /// logs and returns a readable message rather than null, so the result cannot be parsed
        /// blindly.
        /// </summary>
        public static string GetServerVersion( string sqlConnectionString )
        {
            try
            {
                using (var connection = new SqlConnection( GetServerOnlyConnectionString( sqlConnectionString ) ) )
                {
                    connection.Open();
                    return connection.ServerVersion;
                }
            }
            catch ( Exception e)
            {
                Log.Error(e, "Wasn't able to get SQL Server Version");
                return "Couldn't get SQL Server Version";
            }
        }

        public static string GetServerVersionVerbose( string sqlConnectionString )
        {
            try
            {
                using (var connection = new SqlConnection(GetServerOnlyConnectionString(sqlConnectionString)))
                {
                    connection.Open();
                    using ( var command = new Microsoft.Data.SqlClient.SqlCommand("select @@VERSION", connection ) )
                    {
                        return command.ExecuteScalar() as string;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Wasn't able to get SQL Server Version");
                return "Couldn't get SQL Server Version";
            }
        }


        /// <summary>
        /// An empty InitialCatalog lets the server use the login's default database, so this opens
        /// even before the configured catalog exists; timeouts are cut to 5 seconds.
        /// </summary>
        private static string GetServerOnlyConnectionString(string sqlConnectionString)
        {
            var connection = new SqlConnectionStringBuilder(sqlConnectionString);
            connection.InitialCatalog = "";
            connection.ConnectTimeout = 5;
            connection.CommandTimeout = 5;
            return connection.ConnectionString;
        }

        /// <summary>
        /// Targets master, where CreateValdetorLogin runs CREATE LOGIN, with the same 5-second
        /// timeouts.
        /// </summary>
        private static string GetMasterConnectionString( string sqlConnectionString )
        {
            var connection = new SqlConnectionStringBuilder(sqlConnectionString);
            connection.InitialCatalog = "master";
            connection.ConnectTimeout = 5;
            connection.CommandTimeout = 5;
            return connection.ConnectionString;
        }


        public static string GetSqlServerName( string sqlConnectionString )
        {
            var connection = new SqlConnectionStringBuilder( sqlConnectionString );
            return connection.DataSource;
        }

        /// <summary>
        /// Only the Integrated Security flag is examined; every other case reports "Sql".
        /// </summary>
        public static string GetAuthenticationType( string sqlConnectionString )
        {
            var connection = new SqlConnectionStringBuilder( sqlConnectionString );
            if ( connection.IntegratedSecurity )
                return "Integrated";
            else
                return "Sql";
        }

        /// <summary>
        /// Server principals are visible from any catalog; exceptions propagate.
        /// </summary>
        public static bool DoesLoginExist( string connectionString, string loginName)
        {
            string query = @"SELECT 1 FROM sys.server_principals WHERE name = @LoginName";

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using ( var command = new SqlCommand( query, connection) )
                {
                    command.Parameters.AddWithValue("@LoginName", loginName );
                    var result = command.ExecuteScalar();
                    return (result != null);
                }
            }
        }

        /// <summary>
        /// Looks in the database the connection opens, unlike DoesLoginExist; exceptions propagate.
        /// </summary>
        public static bool HasUser( string sqlConnectionString, string userName )
        {
            string query = @"SELECT 1 FROM sys.database_principals WHERE name = @UserName";

            using ( var connection = new SqlConnection( sqlConnectionString  ) )
            {
                connection.Open();
                using ( var command = new SqlCommand( query, connection ) )
                {
                    command.Parameters.AddWithValue( "@UserName", userName );
                    var result = command.ExecuteScalar();
                    return ( result != null );
                }
            }
        }

        public static Guid? GetFirstTenantId( string sqlConnectionString )
        {
            // TOP 1 without ORDER BY, so with several tenants the server decides which id comes
            // back; an empty table gives null.
            var query = "SELECT Top 1 tenant_id FROM tbl_tenant";

            using ( var connection = new SqlConnection( sqlConnectionString ) )
            {
                connection.Open();
                using ( var command = new SqlCommand( query, connection ) )
                {
                    var result = command.ExecuteScalar() as Guid?;
                    if ( result.HasValue )
                        return result.Value;
                    else
                        return null;
                }
            }
        }

        public static void CreateValdetorLogin( string sqlConnectionString, string password)
        {
            var masterConnectionString = GetMasterConnectionString( sqlConnectionString);
            // Single quotes in the password are doubled so the literal stays closed, e.g. ab'c
            // becomes N'ab''c'; a null password gives N''. Any failure is swallowed by
            // ExecuteNonQuery.
            string query = $"CREATE login {ValdetorUserLogin} WITH PASSWORD=N'{password?.Replace("'", "''")}'";
            ExecuteNonQuery( masterConnectionString, query);
        }

        /// <summary>
        /// Throws only for a null connection string; the CREATE USER result is ignored, but
        /// AssignRole then throws if the user does not exist, e.g. because the login was never
        /// created.
        /// </summary>
        public static void CreateValdetorUser ( string sqlConnectionString)
        {
            if ( sqlConnectionString == null )
                throw new ArgumentNullException("Cannot create valdetor User before database has been initialized");
            string query = $"CREATE USER " + ValdetorUserName + " FOR LOGIN " + ValdetorUserLogin;
            ExecuteNonQuery(sqlConnectionString, query);
            AssignDatabaseRoles( sqlConnectionString, ValdetorUserName);
        }


        public static void AssignDatabaseRoles(string sqlConnectionString, string userName )
        {
            // Each role is granted on its own connection in this order, db_owner included; a
            // failure stops the loop and leaves the remaining roles unassigned.
            var roles = new[] { "db_ddladmin", "db_datareader", "db_datawriter", "db_owner"  };
            foreach ( var role in roles )
                AssignRole( sqlConnectionString, role, userName );
        }

        public static void AssignRole( string sqlConnectionString, string role, string userName)
        {
            // sp_addrolemember takes the role, then the member; parameters keep both names out of
            // the SQL text, and errors propagate.
            string query = "EXEC sp_addrolemember @RoleName, @UserName";

            using ( var connection = new SqlConnection( sqlConnectionString ) )
            {
                connection.Open();
                using ( var command = new SqlCommand( query, connection ) )
                {
                    command.Parameters.AddWithValue( "@RoleName", role );
                    command.Parameters.AddWithValue( "@UserName", userName);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// DB_NAME() is the database the connection opens, so this reports the configured catalog's
        /// collation; null or empty input and query errors all give null.
        /// </summary>
        public static string GetDatabaseCollation(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return null;

            string query = "SELECT collation_name FROM sys.databases WHERE name = DB_NAME()";

            return ExecuteScalarString(connectionString, query);
        }

        public static bool IsDatabaseCollationCorrect(string connectionString)
        {
            string currentCollation = GetDatabaseCollation(connectionString);

            // A null collation never matches, and case is ignored.
            return string.Equals(currentCollation, ValdetorCollation, StringComparison.OrdinalIgnoreCase);
        }
    }
}
