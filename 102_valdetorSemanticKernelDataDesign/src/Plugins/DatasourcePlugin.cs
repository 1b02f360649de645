/*
 * Exposes tenant data-source management to a Semantic Kernel agent as kernel functions that each
 * return a ready-to-show text or Markdown message, never throwing to the caller. Registry
 * functions build a fresh EtlDatasourceRepository from the injected database factory on every
 * call, while project functions read and write the open project through the context's
 * ProjectHelper. Create, edit, test and connect all follow one pattern: resolve the type against
 * the connector factory's names, open a connector, count tables as a live check, and only then
 * persist or switch. Connection strings are AES-encrypted with the tenant key and IV before they
 * reach the repository, and masked before display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SemanticKernel;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.Compress;
using valdetor.DataDesigner.Common.Models;
using valdetor.Engine.Transform.Connectors;
using valdetor.Engine.TranformData;
using valdetor.SemanticKernel.DataDesigner.Context;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    /// <summary>
    /// Plugin providing data source management and connection capabilities for the Semantic Kernel.
    /// Enables listing, creating, editing, testing, and connecting to tenant data sources.
    /// </summary>
    public class DatasourcePlugin
    {
        /// <summary>
        /// Shared project and connection state; it is required, and the constructor throws if it is
        /// null.
        /// </summary>
        private readonly IDataDesignerContext _context;
        /// <summary>
        /// Tenant database factory; it may be null, so every registry function checks it first and
        /// returns an error message instead of throwing.
        /// </summary>
        private readonly Func<ValdetorDataDesignerDatabase> _getDatabaseFunc;

        /// <summary>
        /// No work happens here; each kernel function opens its own repository lazily through the
        /// factory, so the plugin keeps no database connection between calls.
        /// </summary>
        public DatasourcePlugin(IDataDesignerContext context, Func<ValdetorDataDesignerDatabase> getDatabaseFunc)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _getDatabaseFunc = getDatabaseFunc;
        }

        [KernelFunction("list_datasources")]
        [Description("List all data sources registered in this tenant. Shows name, type, and description for each data source.")]
        public string ListDatasources()
        {
            // A missing factory is reported as plain text because kernel functions hand their
            // string result back to the model rather than surfacing exceptions.
            if (_getDatabaseFunc == null)
            {
                return "Error: No tenant database available. Cannot list data sources.";
            }

            try
            {
                // The factory is invoked per call, so each listing reads whatever database
                // instance the factory currently returns.
                var repository = new EtlDatasourceRepository(_getDatabaseFunc());
                var datasources = repository.GetAllDataSources();

                // An empty tenant gets guidance toward create_datasource and get_connection_help
                // instead of an empty table.
                if (datasources.Count == 0)
                {
                    return "No data sources found in this tenant.\n\nUse create_datasource to add a new data source, or use get_connection_help for connection string examples.";
                }

                var sb = new StringBuilder();
                sb.AppendLine($"Found {datasources.Count} data source(s):");
                sb.AppendLine();
                // Fixed-width columns of 30, 15 and 40 characters; names or types longer than
                // their width are not cut, so they push later columns to the right on that row.
                sb.AppendLine($"{"Name",-30} {"Type",-15} {"Description",-40}");
                sb.AppendLine(new string('-', 85));

                // Rows are sorted by name with the default string comparer, regardless of the
                // order the repository returns them.
                foreach (var ds in datasources.OrderBy(d => d.DatasourceName))
                {
                    var desc = ds.Description ?? "";
                    // Long descriptions are cut to fit the 40-character column: a 50-character
                    // description keeps its first 37 characters plus "...", giving exactly 40; one
                    // of 40 or fewer is left whole.
                    if (desc.Length > 40) desc = desc[..37] + "...";
                    sb.AppendLine($"{ds.DatasourceName,-30} {ds.DatasourceType,-15} {desc,-40}");
                }

                sb.AppendLine();
                sb.AppendLine("Use connect_project to switch this project to a specific data source.");
                sb.AppendLine("Use test_datasource to test a data source connection.");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any repository or database failure becomes an error string, so the agent sees
                // the message instead of an unhandled exception.
                return $"Error listing data sources: {ex.Message}";
            }
        }

        [KernelFunction("get_current_datasource")]
        [Description("Show which data source this project is currently using and its connection status.")]
        public string GetCurrentDatasource()
        {
            // Without an open project there is no project file to read, so nothing else can be
            // reported.
            if (_context.ProjectHelper == null)
            {
                return "No project is currently open.";
            }

            // Name, type and connection string come from the saved project file, while the status
            // line below comes from the context's live flag, so the two can disagree until
            // connect_project has run.
            var project = _context.ProjectHelper.GetTransformProject();
            if (project == null)
            {
                return "No project configuration found.";
            }

            var sb = new StringBuilder();
            sb.AppendLine("## Current Project Data Source");
            sb.AppendLine();

            // Empty or null fields are shown as "Not configured" rather than left blank, so the
            // report always has the same lines.
            if (!string.IsNullOrEmpty(project.DataSourceName))
            {
                sb.AppendLine($"**Data Source Name:** {project.DataSourceName}");
            }
            else
            {
                sb.AppendLine("**Data Source Name:** Not configured");
            }

            if (!string.IsNullOrEmpty(project.DataSourceType))
            {
                sb.AppendLine($"**Database Type:** {project.DataSourceType}");
            }
            else
            {
                sb.AppendLine("**Database Type:** Not configured");
            }

            // Status reflects only whether the context currently holds a database connection; no
            // connection attempt is made here.
            sb.AppendLine($"**Connection Status:** {(_context.HasDatabaseConnection ? "Connected" : "Not connected")}");

            if (!string.IsNullOrEmpty(project.ConnectionString))
            {
                // Mask the connection string for security
                var maskedConnection = MaskConnectionString(project.ConnectionString);
                // Only the masked form is displayed; the project's stored string is left
                // unchanged.
                sb.AppendLine($"**Connection String:** {maskedConnection}");
            }

            sb.AppendLine();

            // The hint appears only when disconnected, steering the agent toward listing or
            // connecting.
            if (!_context.HasDatabaseConnection)
            {
                sb.AppendLine("Use list_datasources to see available data sources, or connect_project to connect to one.");
            }

            return sb.ToString();
        }

        [KernelFunction("create_datasource")]
        [Description("Create a new data source in the tenant. Encrypts the connection string and saves to the tenant database. Use get_connection_help first if you need connection string examples.")]
        public string CreateDatasource(
            [Description("A unique name for this data source (e.g., 'Production SQL Server', 'NetSuite Dev')")] string name,
            [Description("Database type: SQLSERVER, SQLITE, POSTGRESQL, MYSQL, ORACLE, SNOWFLAKE, DB2, TERADATA, SAPHANA, NETSUITE, ODBC, FIREBIRD, H2, MSACCESS")] string databaseType,
            [Description("Connection string with REAL values from the user. If the user has not provided the database name, server, or credentials -- ASK them first. Never use placeholder values from get_connection_help examples.")] string connectionString,
            [Description("Optional description for this data source")] string description = null)
        {
            // Checks run from cheapest to most expensive: factory presence, empty arguments, type
            // lookup, duplicate lookup, then a live connection test.
            if (_getDatabaseFunc == null)
            {
                return "Error: No tenant database available. Cannot create data source.";
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return "Error: name cannot be empty.";
            }

            if (string.IsNullOrWhiteSpace(databaseType))
            {
                return "Error: databaseType cannot be empty. Use list_supported_databases to see valid types.";
            }

            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return "Error: connectionString cannot be empty. Use get_connection_help for examples.";
            }

            // Valid types are whatever the connector factory reports, so the list in the parameter
            // description is only guidance for the model.
            var connectorNames = ValdetorTransformConnectorFactory.GetAllConnectorNames();
            // Matching ignores case, and the factory's own spelling is kept: "sqlite" is stored
            // under the name exactly as GetAllConnectorNames lists it.
            var matchedType = connectorNames.FirstOrDefault(t =>
                string.Equals(t, databaseType, StringComparison.OrdinalIgnoreCase));

            if (matchedType == null)
            {
                // The error lists every valid type, so the model can correct itself on its next
                // call.
                return $"Error: Unknown database type '{databaseType}'. Valid types: {string.Join(", ", connectorNames)}";
            }

            try
            {
                var repository = new EtlDatasourceRepository(_getDatabaseFunc());

                // A duplicate name is refused rather than overwritten; reusing an existing source
                // goes through connect_project or edit_datasource.
                var existing = repository.Find(name);
                if (existing != null)
                {
                    return $"Error: A data source named '{name}' already exists. Choose a different name or use connect_project to use the existing one.";
                }

                // Only the encrypted form goes into the record; the plaintext connectionString
                // stays in scope solely for the connection test below.
                var encryptedCs = EncryptionAesHelper.EncryptStringToString(connectionString, TenantStorageHelper.AesEncryptionKey, TenantStorageHelper.AesEncryptionIv);

                // The record is built before the test but saved only after it succeeds, so a
                // failed test leaves nothing in the database.
                var record = new TblEtlDatasource
                {
                    DatasourceName = name,
                    DatasourceType = matchedType,
                    ConnectionString = encryptedCs,
                    Description = description,
                    CreatedBy = "AI Assistant"
                };

                // Assigned only inside the inner try; every path that leaves it unassigned returns
                // early, which keeps the later use definitely assigned.
                int tableCount;
                try
                {
                    // The test uses the plaintext string and the canonical type name, with the
                    // same third argument 30 used by every connector call in this plugin.
                    var connector = ValdetorTransformConnectorFactory.GetTransformConnector(matchedType, connectionString, 30);
                    if (connector == null)
                    {
                        // A null connector is treated as a failed test, and the message states
                        // plainly that nothing was saved.
                        return $"Error: Could not create connector for database type '{matchedType}'. Data source was NOT saved. Fix the connection string and try again.";
                    }

                    // The connector is used only for the table count and disposed straight away;
                    // creating a source does not connect the project.
                    using (connector)
                    {
                        tableCount = connector.ListTableNames().Count;
                    }
                }
                catch (Exception connEx)
                {
                    // Connection errors get their own message, separate from the outer catch, so
                    // the model learns the save was skipped because of the connection rather than
                    // the database.
                    return $"Error: Connection test FAILED - {connEx.Message}\n\nData source was NOT saved. Fix the connection string and try again.\nUse get_connection_help for connection string examples.";
                }

                // Persisting happens only after a successful test; a failure inside Add itself is
                // caught by the outer handler.
                repository.Add(record);

                var sb = new StringBuilder();
                sb.AppendLine($"Data source created successfully (connection tested).");
                sb.AppendLine();
                sb.AppendLine($"**Name:** {name}");
                sb.AppendLine($"**Type:** {matchedType}");
                sb.AppendLine($"**Tables Found:** {tableCount}");
                // The description line is omitted when it is null or empty.
                if (!string.IsNullOrEmpty(description))
                {
                    sb.AppendLine($"**Description:** {description}");
                }
                sb.AppendLine();
                sb.AppendLine("Use connect_project to start using this data source.");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return $"Error creating data source: {ex.Message}";
            }
        }

        [KernelFunction("edit_datasource")]
        [Description("Edit an existing data source. You can change its connection string, database type, or description. The new connection is tested before saving. Use list_datasources to see available data sources.")]
        public string EditDatasource(
            [Description("The name of the data source to edit")] string datasourceName,
            [Description("New connection string (or null to keep current)")] string connectionString = null,
            [Description("New database type: SQLSERVER, SQLITE, POSTGRESQL, etc. (or null to keep current)")] string databaseType = null,
            [Description("New description (or null to keep current)")] string description = null)
        {
            // Null means keep the current value; the same factory and name checks as create come
            // first.
            if (_getDatabaseFunc == null)
            {
                return "Error: No tenant database available. Cannot edit data source.";
            }

            if (string.IsNullOrWhiteSpace(datasourceName))
            {
                return "Error: datasourceName cannot be empty.";
            }

            // Only an all-null call is refused; an empty string counts as a supplied value, so
            // description "" clears the stored description.
            if (connectionString == null && databaseType == null && description == null)
            {
                return "Error: Provide at least one field to update (connectionString, databaseType, or description).";
            }

            try
            {
                var repository = new EtlDatasourceRepository(_getDatabaseFunc());
                // Unlike create, a missing record is the error here; the name is the key and
                // cannot be changed through this function.
                var existing = repository.Find(datasourceName);

                if (existing == null)
                {
                    return $"Error: No data source named '{datasourceName}' found. Use list_datasources to see available data sources.";
                }

                // The type defaults to the stored one and is replaced only by a case-insensitive
                // match against the factory names.
                var newType = existing.DatasourceType;
                if (databaseType != null)
                {
                    var connectorNames = ValdetorTransformConnectorFactory.GetAllConnectorNames();
                    var matchedType = connectorNames.FirstOrDefault(t =>
                        string.Equals(t, databaseType, StringComparison.OrdinalIgnoreCase));

                    if (matchedType == null)
                    {
                        return $"Error: Unknown database type '{databaseType}'. Valid types: {string.Join(", ", connectorNames)}";
                    }
                    newType = matchedType;
                }

                var newConnectionString = connectionString;
                // When no new string is given, the stored ciphertext is decrypted with the tenant
                // key and IV so that a change of type alone is still tested against real
                // connection details.
                if (connectionString == null)
                {
                    newConnectionString = EncryptionAesHelper.DecryptStringToString(existing.ConnectionString, TenantStorageHelper.AesEncryptionKey, TenantStorageHelper.AesEncryptionIv);
                }

                int tableCount;
                try
                {
                    // The test always runs, even for a description-only edit, so every saved
                    // change is backed by a working connection with the resulting type and string.
                    var connector = ValdetorTransformConnectorFactory.GetTransformConnector(newType, newConnectionString, 30);
                    if (connector == null)
                    {
                        return $"Error: Could not create connector for database type '{newType}'. Changes were NOT saved.";
                    }

                    using (connector)
                    {
                        tableCount = connector.ListTableNames().Count;
                    }
                }
                catch (Exception connEx)
                {
                    // Returning here leaves the repository untouched, because Update is reached
                    // only after the test succeeds.
                    return $"Error: Connection test FAILED - {connEx.Message}\n\nChanges were NOT saved. Fix the connection string and try again.";
                }

                // Only a newly supplied string is encrypted; otherwise the existing ciphertext is
                // written back unchanged, without re-encrypting the decrypted copy.
                var encryptedConnectionString = connectionString != null
                    ? EncryptionAesHelper.EncryptStringToString(connectionString, TenantStorageHelper.AesEncryptionKey, TenantStorageHelper.AesEncryptionIv)
                    : existing.ConnectionString;

                // Every field is written on update, with the existing description filled in when
                // none was given, so omitted fields keep their old values.
                repository.Update(datasourceName, newType, encryptedConnectionString, description ?? existing.Description);

                var sb = new StringBuilder();
                sb.AppendLine("Data source updated successfully (connection tested).");
                sb.AppendLine();
                sb.AppendLine($"**Name:** {datasourceName}");
                sb.AppendLine($"**Type:** {newType}");
                sb.AppendLine($"**Tables Found:** {tableCount}");
                // The description is echoed only when it was part of this edit.
                if (description != null)
                {
                    sb.AppendLine($"**Description:** {description}");
                }
                sb.AppendLine();

                // The editor is warned if the edited source is the one the open project uses,
                // compared ignoring case; the live connector is not reloaded here.
                if (_context.ProjectHelper != null)
                {
                    var currentProject = _context.ProjectHelper.GetTransformProject();
                    if (currentProject != null && string.Equals(currentProject.DataSourceName, datasourceName, StringComparison.OrdinalIgnoreCase))
                    {
                        sb.AppendLine("This is the currently connected data source. Use connect_project to reload the connection with the updated settings.");
                    }
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return $"Error editing data source: {ex.Message}";
            }
        }

        [KernelFunction("test_datasource")]
        [Description("Test a data source connection by name. Decrypts the connection string, connects to the database, and counts tables.")]
        public string TestDatasource([Description("The name of the data source to test")] string datasourceName)
        {
            if (_getDatabaseFunc == null)
            {
                return "Error: No tenant database available.";
            }

            if (string.IsNullOrWhiteSpace(datasourceName))
            {
                return "Error: datasourceName cannot be empty.";
            }

            try
            {
                var repository = new EtlDatasourceRepository(_getDatabaseFunc());
                // Connection details come from the repository by name; the returned string goes
                // straight to the connector factory with no decryption step in this method.
                var (connectionString, databaseType) = repository.GetConnectionInfo(datasourceName);

                var connector = ValdetorTransformConnectorFactory.GetTransformConnector(databaseType, connectionString, 30);
                if (connector == null)
                {
                    return $"Error: Could not create connector for database type '{databaseType}'.";
                }

                // The connector is disposed once the table list is read, so a test never changes
                // the project's live connection.
                using (connector)
                {
                    var tables = connector.ListTableNames();

                    var sb = new StringBuilder();
                    sb.AppendLine("Connection test SUCCESSFUL");
                    sb.AppendLine();
                    sb.AppendLine($"**Data Source:** {datasourceName}");
                    sb.AppendLine($"**Database Type:** {databaseType}");
                    sb.AppendLine($"**Tables Found:** {tables.Count}");
                    sb.AppendLine();
                    sb.AppendLine("The connection is working correctly.");
                    sb.AppendLine("Use connect_project to start using this data source.");

                    return sb.ToString();
                }
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException is caught before the general handler, so its message
                // is returned bare without the failure checklist below.
                return $"Error: {ex.Message}";
            }
            catch (Exception ex)
            {
                // Any other exception, including connection failures from the connector, gets a
                // report naming the source plus a generic troubleshooting list.
                var sb = new StringBuilder();
                sb.AppendLine("Connection test FAILED");
                sb.AppendLine();
                sb.AppendLine($"**Data Source:** {datasourceName}");
                sb.AppendLine($"**Error:** {ex.Message}");
                sb.AppendLine();
                sb.AppendLine("Common issues:");
                sb.AppendLine("- Incorrect server name or IP address");
                sb.AppendLine("- Database name is wrong");
                sb.AppendLine("- Invalid credentials");
                sb.AppendLine("- Firewall blocking the connection");
                sb.AppendLine("- Database server not running");

                return sb.ToString();
            }
        }

        [KernelFunction("connect_project")]
        [Description("Set this project to use a specific data source (by name). Updates the project file AND reloads the connector live so you can start querying immediately.")]
        public string ConnectProject([Description("The name of the data source to connect to")] string datasourceName)
        {
            // Connecting requires both an open project, to write the file, and the tenant
            // database, to look up the source.
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            if (_getDatabaseFunc == null)
            {
                return "Error: No tenant database available.";
            }

            if (string.IsNullOrWhiteSpace(datasourceName))
            {
                return "Error: datasourceName cannot be empty.";
            }

            try
            {
                // Look up the data source
                var repository = new EtlDatasourceRepository(_getDatabaseFunc());
                // An InvalidOperationException raised here or below is reported by the first catch
                // with its message only.
                var (connectionString, databaseType) = repository.GetConnectionInfo(datasourceName);

                // Create connector and test connection before making changes
                var connector = ValdetorTransformConnectorFactory.GetTransformConnector(databaseType, connectionString, 30);
                // A null connector ends the call before any project change, so the project keeps
                // its previous source.
                if (connector == null)
                {
                    return $"Error: Could not create connector for database type '{databaseType}'.";
                }

                int tableCount;
                try
                {
                    // Counting tables is the live check; the connector is not wrapped in using
                    // because on success it is handed to the context instead of being disposed.
                    tableCount = connector.ListTableNames().Count;
                }
                catch (Exception ex)
                {
                    // On a failed check the connector is disposed here, because no one else will
                    // take ownership of it.
                    connector.Dispose();
                    return $"Error: Connection to '{datasourceName}' failed: {ex.Message}\n\nUse test_datasource to diagnose the issue.";
                }

                // Update the project file
                var project = _context.ProjectHelper.GetTransformProject() ?? new TransformProject();

                // All three project fields are overwritten together so the file never mixes the
                // name of one source with the type or string of another.
                project.DataSourceName = datasourceName;
                project.DataSourceType = databaseType;
                project.ConnectionString = connectionString;

                // The project is saved only after the connection check passed, so a failed connect
                // leaves the file as it was.
                _context.ProjectHelper.SaveProject(project);

                // Tell file watcher about changes
                var projectFilePath = System.IO.Path.Combine(
                    _context.ProjectHelper.CurrentProjectDirectoryPath,
                    "MainProject.mprj");

                // The notified path is the project directory combined with the fixed file name
                // MainProject.mprj.
                _context.NotifyFileChanged(projectFilePath);

                // Set the connector on the context for live use
                if (_context is DataDesignerContext liveContext)
                {
                    // Only the concrete DataDesignerContext receives the live connector; with any
                    // other context implementation the file is updated but no live connector is
                    // set.
                    liveContext.SetConnector(connector, datasourceName);
                }

                var sb = new StringBuilder();
                sb.AppendLine("Project connected successfully.");
                sb.AppendLine();
                sb.AppendLine($"**Data Source:** {datasourceName}");
                sb.AppendLine($"**Database Type:** {databaseType}");
                sb.AppendLine($"**Tables Available:** {tableCount}");
                sb.AppendLine();
                sb.AppendLine("The database is now ready. You can explore the schema, run queries, and work with the data.");

                return sb.ToString();
            }
            catch (InvalidOperationException ex)
            {
                return $"Error: {ex.Message}";
            }
            catch (Exception ex)
            {
                return $"Error connecting project: {ex.Message}";
            }
        }

        [KernelFunction("get_connection_help")]
        [Description("Get connection string examples for a specific database type. Covers ALL 14 supported types: SQLSERVER, SQLITE, POSTGRESQL, MYSQL, ORACLE, SNOWFLAKE, DB2, TERADATA, SAPHANA, NETSUITE, ODBC, FIREBIRD, H2, MSACCESS. Use this when creating a new data source.")]
        public string GetConnectionHelp([Description("Optional: Database type to get help for. If omitted, shows ALL types.")] string databaseType = null)
        {
            // Pure text builder with no database access, so it works even without a tenant
            // database or an open project.
            var sb = new StringBuilder();
            sb.AppendLine("## Connection String Examples");
            sb.AppendLine();
            // Placed first so that every filtered or unfiltered result carries the warning against
            // reusing example values.
            sb.AppendLine("IMPORTANT: Replace ALL placeholder values with REAL server names, database names, and credentials. Ask the user for their actual connection details. Do NOT use placeholder values when creating a data source.");
            sb.AppendLine();

            // Input is upper-cased and trimmed, so " sqlite " matches the SQLITE block; null or
            // whitespace-only input becomes empty and selects every block.
            var normalizedType = databaseType?.ToUpper()?.Trim();

            // Each block is an independent check: an empty filter prints all of them in order, a
            // known type prints one, and an unrecognised type such as "FOO" prints only the header
            // and warning.
            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "SQLSERVER")
            {
                sb.AppendLine("### SQL Server (SQLSERVER)");
                sb.AppendLine();
                sb.AppendLine("**Windows Authentication (local):**");
                sb.AppendLine("```");
                sb.AppendLine("Server=localhost;Database=MyDatabase;Trusted_Connection=True;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**SQL Server Authentication (remote):**");
                sb.AppendLine("```");
                sb.AppendLine("Server=myserver.database.windows.net;Database=MyDatabase;User Id=myuser;Password=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "SQLITE")
            {
                sb.AppendLine("### SQLite (SQLITE)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Data Source=C:\\path\\to\\database.sqlite;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "POSTGRESQL")
            {
                sb.AppendLine("### PostgreSQL (POSTGRESQL)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Host=myserver;Port=5432;Database=mydb;Username=myuser;Password=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "MYSQL")
            {
                sb.AppendLine("### MySQL (MYSQL)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Server=myserver;Port=3306;Database=mydb;Uid=myuser;Pwd=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "ORACLE")
            {
                sb.AppendLine("### Oracle (ORACLE)");
                sb.AppendLine();
                sb.AppendLine("**Using TNS descriptor:**");
                sb.AppendLine("```");
                sb.AppendLine("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=myserver)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=myservice)));User Id=myuser;Password=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**Using Easy Connect:**");
                sb.AppendLine("```");
                sb.AppendLine("Data Source=myserver:1521/myservice;User Id=myuser;Password=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "SNOWFLAKE")
            {
                sb.AppendLine("### Snowflake (SNOWFLAKE)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("account=myaccount;user=myuser;password=mypassword;db=mydb;schema=public;warehouse=my_warehouse;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "DB2")
            {
                sb.AppendLine("### IBM DB2 (DB2)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Server=myserver:50000;Database=mydb;UID=myuser;PWD=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "TERADATA")
            {
                sb.AppendLine("### Teradata (TERADATA)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Data Source=myserver;User ID=myuser;Password=mypassword;Database=mydb;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "SAPHANA")
            {
                sb.AppendLine("### SAP HANA (SAPHANA)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Server=myserver:30015;UserID=myuser;Password=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("Note: Default port is 3NN15 where NN is the instance number (e.g., 30015 for instance 00).");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "NETSUITE")
            {
                sb.AppendLine("### NetSuite (NETSUITE)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Host=myaccount.connect.api.netsuite.com;Port=1708;Account Id=MYACCOUNT;Role Id=3;Service Data Source=NetSuite2.com;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("Note: Requires NetSuite SuiteAnalytics Connect license. Account Id is your NetSuite account ID. Role Id determines access permissions.");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "ODBC")
            {
                sb.AppendLine("### ODBC (ODBC)");
                sb.AppendLine();
                sb.AppendLine("**Using a pre-configured DSN:**");
                sb.AppendLine("```");
                sb.AppendLine("DSN=MyDataSourceName;UID=myuser;PWD=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**Using a driver directly:**");
                sb.AppendLine("```");
                sb.AppendLine("Driver={ODBC Driver 18 for SQL Server};Server=myserver;Database=mydb;UID=myuser;PWD=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("Note: ODBC requires a driver installed on the machine. Use this for databases not directly supported by other connector types.");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "FIREBIRD")
            {
                sb.AppendLine("### Firebird (FIREBIRD)");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("User=myuser;Password=mypassword;Database=C:\\path\\to\\database.fdb;DataSource=myserver;Port=3050;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**Embedded (local file):**");
                sb.AppendLine("```");
                sb.AppendLine("User=SYSDBA;Password=masterkey;Database=C:\\path\\to\\database.fdb;ServerType=1;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "H2")
            {
                sb.AppendLine("### H2 Database (H2)");
                sb.AppendLine();
                sb.AppendLine("**TCP connection (remote):**");
                sb.AppendLine("```");
                sb.AppendLine("jdbc:h2:tcp://myserver:9092/mydb;USER=myuser;PASSWORD=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**File-based (local):**");
                sb.AppendLine("```");
                sb.AppendLine("jdbc:h2:file:C:/path/to/database;USER=sa;PASSWORD=;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("Note: H2 is a Java-based embedded database. Connection uses JDBC-style connection strings.");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(normalizedType) || normalizedType == "MSACCESS")
            {
                sb.AppendLine("### Microsoft Access (MSACCESS)");
                sb.AppendLine();
                sb.AppendLine("**Access 2007+ (.accdb):**");
                sb.AppendLine("```");
                sb.AppendLine("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=C:\\path\\to\\database.accdb;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**With password:**");
                sb.AppendLine("```");
                sb.AppendLine("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=C:\\path\\to\\database.accdb;Jet OLEDB:Database Password=mypassword;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("Note: Requires Microsoft Access Database Engine installed on the machine.");
                sb.AppendLine();
            }

            // The footer pointing to list_supported_databases appears only in the unfiltered
            // listing.
            if (string.IsNullOrEmpty(normalizedType))
            {
                sb.AppendLine("Use list_supported_databases to see all supported database types.");
            }

            return sb.ToString();
        }

        [KernelFunction("list_supported_databases")]
        [Description("List all supported database types that can be used as data sources.")]
        public string ListSupportedDatabases()
        {
            // The names come from the same factory call that create and edit validate against, so
            // this list always agrees with what those functions accept.
            var connectorNames = ValdetorTransformConnectorFactory.GetAllConnectorNames();

            var sb = new StringBuilder();
            sb.AppendLine("## Supported Database Types");
            sb.AppendLine();

            // The output is sorted alphabetically for display; the count below uses the array's
            // full length.
            foreach (var name in connectorNames.OrderBy(t => t))
            {
                sb.AppendLine($"- {name}");
            }

            sb.AppendLine();
            sb.AppendLine($"Total: {connectorNames.Length} database types supported.");
            sb.AppendLine();
            sb.AppendLine("Use get_connection_help with a specific type to see connection string examples.");

            return sb.ToString();
        }

        /// <summary>
        /// Masks sensitive parts of a connection string for display
        /// </summary>
        private static string MaskConnectionString(string connectionString)
        {
            // Null or empty input is returned as is, so the caller never gets a masked string out
            // of nothing.
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;

            // Mask password values while keeping structure
            var result = connectionString;

            // Common password patterns
            var passwordPatterns = new[] { "Password", "Pwd", "password", "pwd" };

            // Each pattern is applied case-insensitively, so the later entries match the same keys
            // as the earlier ones and simply leave already masked values as "****".
            foreach (var pattern in passwordPatterns)
            {
                // The first group keeps the key, the equals sign and any spaces around it; the
                // second takes everything up to the next semicolon, or to the end of the string
                // when none follows.
                var regex = new System.Text.RegularExpressions.Regex(
                    $@"({pattern}\s*=\s*)([^;]+)",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Example: "Server=x; Pwd = s3cr;Port=1" becomes "Server=x; Pwd = ****;Port=1",
                // and "Password=abc" with no trailing semicolon becomes "Password=****".
                result = regex.Replace(result, "$1****");
            }

            // Only keys containing Password or Pwd are masked; user names, hosts and any other
            // keys are returned as written.
            return result;
        }
    }
}
