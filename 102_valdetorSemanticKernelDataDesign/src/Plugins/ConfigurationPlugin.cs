/*
 * Exposes kernel functions that set up and inspect a project's database connection and move a
 * built event log to a remote studio service over HTTP. The datasource functions read and write
 * the project's TransformProject through the shared context's ProjectHelper; the remote functions
 * build a short-lived bearer-token HttpClient per call and exchange JSON or multipart data with
 * tenant- and project-scoped API routes. The usual order is: configure the datasource, test it,
 * build the event log elsewhere, list remote projects, push the log, then check the dataset's
 * status. Most failures come back as readable "Error..." text rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using valdetor.Engine.TranformData;
using valdetor.SemanticKernel.DataDesigner.Context;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    /// <summary>
    /// Plugin for configuring project datasource and pushing to cyraNex.
    /// </summary>
    public class ConfigurationPlugin
    {
        /// <summary>
        /// Shared context holding the open project's helper and name; every datasource and push
        /// function reads it on each call, so it reflects whatever project is open at that moment.
        /// </summary>
        private readonly IDataDesignerContext _context;

        public ConfigurationPlugin(IDataDesignerContext context)
        {
            // The only exception this class throws on purpose; every later problem is turned into
            // a returned message.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        #region Datasource Configuration

        [KernelFunction("configure_project_datasource")]
        [Description("Configure the project's database connection. This creates or updates the MainProject.mprj file with the datasource settings. Call this before build_event_log if no datasource is configured.")]
        public string ConfigureProjectDatasource(
            [Description("Database type: SQLSERVER, SQLITE, POSTGRESQL, MYSQL, ORACLE, etc.")]
            string databaseType,
            [Description("Connection string for the database. For SQL Server with Windows Auth: 'Server=localhost;Database=valdetor;Trusted_Connection=True;' For SQL Server with login: 'Server=server;Database=db;User Id=user;Password=pass;'")]
            string connectionString,
            [Description("Optional: A friendly name for this datasource")]
            string datasourceName = null)
        {
            // A null ProjectHelper means no project is open, so nothing can be loaded or saved.
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            // The type is not checked against a known list; any non-blank value is accepted and
            // later uppercased.
            if (string.IsNullOrWhiteSpace(databaseType))
            {
                return "Error: databaseType cannot be empty. Use SQLSERVER, SQLITE, POSTGRESQL, MYSQL, ORACLE, etc.";
            }

            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return "Error: connectionString cannot be empty.";
            }

            try
            {
                // Load or create the project
                var transformProject = _context.ProjectHelper.GetTransformProject();

                // With no saved project yet, a fresh TransformProject is filled in, so the save
                // below creates the project file instead of updating it.
                if (transformProject == null)
                {
                    transformProject = new TransformProject();
                }

                // Set the datasource - normalize to uppercase for consistency
                transformProject.DataSourceType = databaseType.ToUpper();
                // The connection string is stored exactly as given; it is neither parsed nor
                // tested here, which is what test_connection is for.
                transformProject.ConnectionString = connectionString;
                // The default name uses the caller's original casing while the type is uppercased,
                // so "sqlite" with no name gives type "SQLITE" and name "sqlite_Connection". An
                // earlier name is replaced even when none is passed.
                transformProject.DataSourceName = datasourceName ?? $"{databaseType}_Connection";

                // Save the project
                _context.ProjectHelper.SaveProject(transformProject);

                // Notify file change
                var projectFile = Path.Combine(_context.ProjectHelper.CurrentProjectDirectoryPath, "MainProject.mprj");
                // Raised only after SaveProject returns, so listeners see the new settings; the
                // path is built by joining the current project directory with the fixed file name.
                _context.NotifyFileChanged(projectFile);

                // The reply echoes type and name but never the connection string, so credentials
                // do not reach the chat output.
                var sb = new StringBuilder();
                sb.AppendLine("Project datasource configured successfully.");
                sb.AppendLine();
                sb.AppendLine($"Database Type: {transformProject.DataSourceType}");
                sb.AppendLine($"Datasource Name: {transformProject.DataSourceName}");
                sb.AppendLine($"Project File: {projectFile}");
                sb.AppendLine();
                sb.AppendLine("You can now use build_event_log to build the event log.");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Failures from loading, saving or notifying all land here and are reported as
                // text, so the kernel call itself does not fail.
                return $"Error configuring project datasource: {ex.Message}";
            }
        }

        [KernelFunction("get_datasource_help")]
        [Description("Get help on how to configure database connections for different database types. Use this when the user needs guidance on connection strings.")]
        public string GetDatasourceHelp(
            [Description("Optional: Specific database type to get help for (SQLSERVER, SQLITE, POSTGRESQL, MYSQL, ORACLE, SNOWFLAKE, etc.)")]
            string databaseType = null)
        {
            var sb = new StringBuilder();
            sb.AppendLine("## Database Connection Help");
            sb.AppendLine();

            // Uppercasing and trimming make " sqlite " match "SQLITE". A type with no section,
            // such as "DB2", returns only the top heading, because DB2 appears solely in the full
            // list shown when no type is given.
            var type = databaseType?.ToUpper()?.Trim();

            // An empty or null type selects every section below plus the supported-types list; a
            // known type selects only its own block.
            if (string.IsNullOrEmpty(type) || type == "SQLSERVER")
            {
                sb.AppendLine("### SQL Server");
                sb.AppendLine();
                sb.AppendLine("**Windows Authentication (Trusted Connection):**");
                sb.AppendLine("```");
                sb.AppendLine("Server=localhost;Database=YourDatabase;Trusted_Connection=True;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**SQL Server Authentication:**");
                sb.AppendLine("```");
                sb.AppendLine("Server=your-server.database.windows.net;Database=YourDatabase;User Id=username;Password=password;");
                sb.AppendLine("```");
                sb.AppendLine();
                sb.AppendLine("**With specific port:**");
                sb.AppendLine("```");
                sb.AppendLine("Server=localhost,1433;Database=YourDatabase;Trusted_Connection=True;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(type) || type == "SQLITE")
            {
                sb.AppendLine("### SQLite");
                sb.AppendLine();
                sb.AppendLine("**Local file:**");
                sb.AppendLine("```");
                sb.AppendLine("Data Source=C:\\path\\to\\database.sqlite;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(type) || type == "POSTGRESQL")
            {
                sb.AppendLine("### PostgreSQL");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Host=localhost;Database=YourDatabase;Username=user;Password=password;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(type) || type == "MYSQL")
            {
                sb.AppendLine("### MySQL");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Server=localhost;Database=YourDatabase;Uid=user;Pwd=password;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(type) || type == "ORACLE")
            {
                sb.AppendLine("### Oracle");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=localhost)(PORT=1521))(CONNECT_DATA=(SID=ORCL)));User Id=user;Password=password;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            if (string.IsNullOrEmpty(type) || type == "SNOWFLAKE")
            {
                sb.AppendLine("### Snowflake");
                sb.AppendLine();
                sb.AppendLine("```");
                sb.AppendLine("account=your_account;user=username;password=password;db=database;schema=public;warehouse=compute_wh;");
                sb.AppendLine("```");
                sb.AppendLine();
            }

            // The type list and the pointer to configure_project_datasource are added only when no
            // specific type was asked for.
            if (string.IsNullOrEmpty(type))
            {
                sb.AppendLine("### Supported Database Types");
                sb.AppendLine();
                sb.AppendLine("- SQLSERVER - Microsoft SQL Server");
                sb.AppendLine("- SQLITE - SQLite");
                sb.AppendLine("- POSTGRESQL - PostgreSQL");
                sb.AppendLine("- MYSQL - MySQL/MariaDB");
                sb.AppendLine("- ORACLE - Oracle Database");
                sb.AppendLine("- SNOWFLAKE - Snowflake Data Warehouse");
                sb.AppendLine("- DB2 - IBM DB2");
                sb.AppendLine("- TERADATA - Teradata");
                sb.AppendLine("- SAPHANA - SAP HANA");
                sb.AppendLine("- NETSUITE - NetSuite");
                sb.AppendLine();
                sb.AppendLine("Use `configure_project_datasource` to set up the connection.");
            }

            return sb.ToString();
        }

        [KernelFunction("test_connection")]
        [Description("Test the database connection. Returns success if connection works, or detailed error message if it fails. Use this to verify your connection string before building.")]
        public string TestConnection()
        {
            // Three preconditions are checked in turn before any connector is built: an open
            // project, a saved project, and both a type and a connection string.
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            var transformProject = _context.ProjectHelper.GetTransformProject();

            if (transformProject == null)
            {
                return "Error: No project configuration found. Use configure_project_datasource first.";
            }

            if (string.IsNullOrEmpty(transformProject.ConnectionString) || string.IsNullOrEmpty(transformProject.DataSourceType))
            {
                return "Error: No database connection configured. Use configure_project_datasource to set up the connection.";
            }

            try
            {
                // Create a connector and test it
                var connector = ValdetorTransformConnectorFactory.GetTransformConnector(
                    transformProject.DataSourceType,
                    transformProject.ConnectionString,
                    30);

                // A null connector means the factory did not recognise the stored type code, which
                // is reported apart from a failed connection.
                if (connector == null)
                {
                    return $"Error: Could not create connector for database type '{transformProject.DataSourceType}'.";
                }

                // Try to open the connection and list tables
                using (connector)
                {
                    // Success means the table list could actually be read, not just that a
                    // connection opened; an empty database still passes with "Tables found: 0".
                    var tables = connector.ListTableNames();
                    var tableCount = tables.Count;

                    var sb = new StringBuilder();
                    sb.AppendLine("Connection test SUCCESSFUL");
                    sb.AppendLine();
                    sb.AppendLine($"Database Type: {transformProject.DataSourceType}");
                    sb.AppendLine($"Tables found: {tableCount}");
                    sb.AppendLine();
                    sb.AppendLine("The database connection is working correctly.");

                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from both the factory and the table listing, adding the
                // exception message to a fixed checklist of likely causes.
                var sb = new StringBuilder();
                sb.AppendLine("Connection test FAILED");
                sb.AppendLine();
                sb.AppendLine($"Database Type: {transformProject.DataSourceType}");
                sb.AppendLine($"Error: {ex.Message}");
                sb.AppendLine();
                sb.AppendLine("Please check your connection string and ensure the database is accessible.");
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

        [KernelFunction("get_current_datasource")]
        [Description("Get information about the currently configured datasource. Shows database type, connection status, and datasource name.")]
        public string GetCurrentDatasource()
        {
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            var transformProject = _context.ProjectHelper.GetTransformProject();

            if (transformProject == null)
            {
                // Unlike the other functions, a missing project configuration gives a plain
                // message with no "Error:" prefix.
                return "No project configuration found.";
            }

            var sb = new StringBuilder();
            sb.AppendLine("## Current Datasource Configuration");
            sb.AppendLine();

            if (!string.IsNullOrEmpty(transformProject.DataSourceType))
            {
                sb.AppendLine($"**Database Type:** {transformProject.DataSourceType}");
            }
            else
            {
                sb.AppendLine("**Database Type:** Not configured");
            }

            if (!string.IsNullOrEmpty(transformProject.DataSourceName))
            {
                sb.AppendLine($"**Datasource Name:** {transformProject.DataSourceName}");
            }

            if (!string.IsNullOrEmpty(transformProject.ConnectionString))
            {
                // Mask the connection string for security
                var maskedConnectionString = MaskConnectionString(transformProject.ConnectionString);
                sb.AppendLine($"**Connection String:** {maskedConnectionString}");
            }
            else
            {
                sb.AppendLine("**Connection String:** Not configured");
            }

            sb.AppendLine();

            // Suggestions
            if (string.IsNullOrEmpty(transformProject.ConnectionString) || string.IsNullOrEmpty(transformProject.DataSourceType))
            {
                sb.AppendLine("Use `configure_project_datasource` to set up the database connection.");
            }
            else
            {
                sb.AppendLine("Use `test_connection` to verify the connection works.");
            }

            return sb.ToString();
        }

        #endregion

        #region cyraNex Integration

        [KernelFunction("list_studio_projects")]
        [Description("List available projects in a cyraNex tenant. Use this to find the project ID where you want to push the event log.")]
        public async Task<string> ListStudioProjects(
            [Description("cyraNex API base URL (e.g., 'https://localhost:7330' or 'https://your-instance.cyranex.com')")]
            string studioUrl,
            [Description("API key for authentication. Get this from cyraNex Settings > API Keys.")]
            string apiKey,
            [Description("Tenant ID (GUID). Get this from cyraNex Settings > Tenant.")]
            string tenantId)
        {
            // The parameters are checked in order and the first blank one is reported, so a call
            // missing all three names only studioUrl.
            if (string.IsNullOrWhiteSpace(studioUrl))
            {
                return "Error: studioUrl cannot be empty.";
            }

            if (string.IsNullOrWhiteSpace(apiKey))
            {
                return "Error: apiKey cannot be empty.";
            }

            if (string.IsNullOrWhiteSpace(tenantId))
            {
                return "Error: tenantId cannot be empty.";
            }

            try
            {
                // A new client and handler are built and disposed on every call, so no connection
                // or header state carries over between calls.
                using (var httpClient = CreateHttpClient(studioUrl, apiKey))
                {
                    // The leading slash makes this path resolve from the host root of BaseAddress,
                    // so any path segment inside studioUrl is not kept.
                    var response = await httpClient.GetAsync($"/api/{tenantId}/projects");

                    // A non-success status returns both the status code and the raw response body,
                    // so server-side messages reach the user.
                    if (!response.IsSuccessStatusCode)
                    {
                        var errorContent = await response.Content.ReadAsStringAsync();
                        return $"Error listing projects: {response.StatusCode}\n{errorContent}";
                    }

                    var json = await response.Content.ReadAsStringAsync();
                    // Deserialize returns null for a JSON null body, which the next check treats
                    // the same as an empty list.
                    var projects = JsonSerializer.Deserialize<List<ProjectDto>>(json, GetJsonOptions());

                    if (projects == null || projects.Count == 0)
                    {
                        return "No projects found in this tenant.";
                    }

                    var sb = new StringBuilder();
                    sb.AppendLine($"Found {projects.Count} project(s) in tenant {tenantId}:");
                    sb.AppendLine();
                    // Both columns are left-aligned and padded to 40 characters; longer names are
                    // not cut, so they push the ID column to the right.
                    sb.AppendLine($"{"Name",-40} {"Project ID",-40}");
                    sb.AppendLine(new string('-', 80));

                    // Sorting by Name with the default comparer puts projects with a null name
                    // first, and they are shown as "Unnamed".
                    foreach (var proj in projects.OrderBy(p => p.Name))
                    {
                        sb.AppendLine($"{proj.Name ?? "Unnamed",-40} {proj.ProjectId,-40}");
                    }

                    sb.AppendLine();
                    sb.AppendLine("Use the Project ID with push_to_studio to deploy your event log.");

                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                return $"Error listing projects: {ex.Message}";
            }
        }

        [KernelFunction("push_to_studio")]
        [Description("Push the built event log to a cyraNex project. The event log must be built first using build_event_log. This uploads the EventLog.csv file to the specified project.")]
        public async Task<string> PushToStudio(
            [Description("cyraNex API base URL (e.g., 'https://localhost:7330')")]
            string studioUrl,
            [Description("API key for authentication")]
            string apiKey,
            [Description("Tenant ID (GUID)")]
            string tenantId,
            [Description("Project ID (GUID) - use list_studio_projects to find this")]
            string projectId,
            [Description("Optional: Name for the dataset in cyraNex. Defaults to project name.")]
            string datasetName = null)
        {
            // An open project is needed because the Build directory comes from ProjectHelper, even
            // though the remote parameters are checked afterwards.
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            if (string.IsNullOrWhiteSpace(studioUrl))
            {
                return "Error: studioUrl cannot be empty.";
            }

            if (string.IsNullOrWhiteSpace(apiKey))
            {
                return "Error: apiKey cannot be empty.";
            }

            if (string.IsNullOrWhiteSpace(tenantId))
            {
                return "Error: tenantId cannot be empty.";
            }

            if (string.IsNullOrWhiteSpace(projectId))
            {
                return "Error: projectId cannot be empty.";
            }

            try
            {
                // Find the event log file
                var buildDir = _context.ProjectHelper.BuildDirectory;

                // Checking the directory first gives a clearer message than the file check when no
                // build has run at all.
                if (!buildDir.Exists)
                {
                    return "Error: Build directory not found. Run build_event_log first to create the event log.";
                }

                var eventLogFile = Path.Combine(buildDir.FullName, "EventLog.csv");

                if (!File.Exists(eventLogFile))
                {
                    return "Error: EventLog.csv not found in Build directory. Run build_event_log first.";
                }

                var fileInfo = new FileInfo(eventLogFile);
                // For display only: a file of 5,242,880 bytes gives 5.0, printed as "5.00 MB" by
                // the F2 format below.
                var fileSizeMb = fileInfo.Length / (1024.0 * 1024.0);

                // Read the file
                var fileContent = await File.ReadAllBytesAsync(eventLogFile);

                using (var httpClient = CreateHttpClient(studioUrl, apiKey))
                {
                    // Create multipart form content
                    using (var formContent = new MultipartFormDataContent())
                    {
                        // The multipart body has a "file" part labelled text/csv and named
                        // EventLog.csv, plus a "name" text field for the dataset name.
                        var fileContentPart = new ByteArrayContent(fileContent);
                        fileContentPart.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
                        formContent.Add(fileContentPart, "file", Path.GetFileName(eventLogFile));

                        // The dataset name falls back from the caller's value to the open
                        // project's name and then to "EventLog".
                        var uploadName = datasetName ?? _context.ProjectName ?? "EventLog";
                        formContent.Add(new StringContent(uploadName), "name");

                        // POST /api/{tenantId}/{projectId}/dataset/csv
                        var response = await httpClient.PostAsync($"/api/{tenantId}/{projectId}/dataset/csv", formContent);

                        if (!response.IsSuccessStatusCode)
                        {
                            var errorContent = await response.Content.ReadAsStringAsync();
                            return $"Error uploading event log: {response.StatusCode}\n{errorContent}";
                        }

                        // A success body that is not valid JSON throws in Deserialize and is
                        // reported through the catch below as a push error.
                        var resultJson = await response.Content.ReadAsStringAsync();
                        var result = JsonSerializer.Deserialize<DatasetUploadResult>(resultJson, GetJsonOptions());

                        var sb = new StringBuilder();
                        sb.AppendLine("Event log uploaded successfully!");
                        sb.AppendLine();
                        sb.AppendLine($"Dataset Name: {uploadName}");
                        sb.AppendLine($"File Size: {fileSizeMb:F2} MB");

                        // The dataset ID is printed only when the response parsed and carried one;
                        // it is the value get_push_status needs.
                        if (result?.DatasetId != null)
                        {
                            sb.AppendLine($"Dataset ID: {result.DatasetId}");
                        }

                        sb.AppendLine();
                        sb.AppendLine("The event log is now available in cyraNex.");
                        sb.AppendLine("Open your project to start analyzing the process.");

                        return sb.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                return $"Error pushing to studio: {ex.Message}";
            }
        }

        [KernelFunction("get_push_status")]
        [Description("Check the status of a dataset in cyraNex. Use this to verify the upload completed successfully.")]
        public async Task<string> GetPushStatus(
            [Description("cyraNex API base URL")]
            string studioUrl,
            [Description("API key for authentication")]
            string apiKey,
            [Description("Tenant ID (GUID)")]
            string tenantId,
            [Description("Project ID (GUID)")]
            string projectId,
            [Description("Dataset ID (GUID) - returned from push_to_studio")]
            string datasetId)
        {
            // All five inputs are checked together, so one message covers whichever of them are
            // blank.
            if (string.IsNullOrWhiteSpace(studioUrl) || string.IsNullOrWhiteSpace(apiKey) ||
                string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(projectId) ||
                string.IsNullOrWhiteSpace(datasetId))
            {
                return "Error: All parameters (studioUrl, apiKey, tenantId, projectId, datasetId) are required.";
            }

            try
            {
                using (var httpClient = CreateHttpClient(studioUrl, apiKey))
                {
                    var response = await httpClient.GetAsync($"/api/{tenantId}/{projectId}/dataset/{datasetId}");

                    if (!response.IsSuccessStatusCode)
                    {
                        var errorContent = await response.Content.ReadAsStringAsync();
                        return $"Error getting dataset status: {response.StatusCode}\n{errorContent}";
                    }

                    var json = await response.Content.ReadAsStringAsync();
                    // Case-insensitive binding lets fields such as "datasetId" or "DatasetId" fill
                    // the DTO alike.
                    var dataset = JsonSerializer.Deserialize<DatasetDto>(json, GetJsonOptions());

                    if (dataset == null)
                    {
                        return "Error: Could not parse dataset response.";
                    }

                    var sb = new StringBuilder();
                    sb.AppendLine($"## Dataset Status");
                    sb.AppendLine();
                    sb.AppendLine($"**Name:** {dataset.Name}");
                    sb.AppendLine($"**Dataset ID:** {dataset.DatasetId}");
                    sb.AppendLine($"**Status:** {dataset.Status ?? "Unknown"}");

                    if (dataset.RowCount.HasValue)
                    {
                        // N0 adds group separators from the current culture, so 12345 prints as
                        // "12,345" under an English culture.
                        sb.AppendLine($"**Row Count:** {dataset.RowCount.Value:N0}");
                    }

                    if (dataset.DateCreated.HasValue)
                    {
                        sb.AppendLine($"**Created:** {dataset.DateCreated.Value:yyyy-MM-dd HH:mm:ss}");
                    }

                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                return $"Error getting push status: {ex.Message}";
            }
        }

        #endregion

        #region Helper Methods

        private static HttpClient CreateHttpClient(string baseUrl, string apiKey)
        {
            // If the URL cannot be parsed, isLocalhost is false and the Uri constructor below
            // throws, and the caller's catch reports it as text.
            var isLocalhost = Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri) &&
                string.Equals(baseUri.Host, "localhost", StringComparison.OrdinalIgnoreCase);

            // The callback accepts any certificate when the host is localhost; for every other
            // host it accepts only when the policy check found no errors.
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                    // Allow localhost connections to skip certificate validation
                    isLocalhost || errors == System.Net.Security.SslPolicyErrors.None
            };

            // Trailing slashes are trimmed from the base URL; the request paths supply their own
            // leading slash.
            var client = new HttpClient(handler)
            {
                BaseAddress = new Uri(baseUrl.TrimEnd('/')),
                Timeout = TimeSpan.FromMinutes(10) // Long timeout for large uploads
            };

            // The API key is sent as a Bearer token on every request this client makes.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return client;
        }

        /// <summary>
        /// A new options object is built on each call; reading is case-insensitive, so server
        /// property casing does not matter.
        /// </summary>
        private static JsonSerializerOptions GetJsonOptions()
        {
            return new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
        }

        /// <summary>
        /// Masks password values in a connection string.
        /// </summary>
        private static string MaskConnectionString(string connectionString)
        {
            // Null or empty input is returned unchanged, so callers get back exactly what they
            // passed.
            if (string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }

            // Mask password parts
            var masked = connectionString;
            // Because every pattern is applied with IgnoreCase, the lowercase entries match the
            // same keys again and replace "****" with "****", which leaves the text unchanged.
            var patterns = new[] { "Password", "Pwd", "password", "pwd" };

            foreach (var pattern in patterns)
            {
                // Pattern: password=value; or Password=value;
                var regex = $@"({pattern}\s*=\s*)([^;]+)";
                masked = Regex.Replace(masked, regex, "$1****", RegexOptions.IgnoreCase);
            }

            return masked;
        }

        #endregion

        #region DTOs

        /// <summary>
        /// Private shapes used only to deserialize JSON from the remote service; their property
        /// names are matched case-insensitively.
        /// </summary>
        private class ProjectDto
        {
            public string ProjectId { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
        }

        private class DatasetUploadResult
        {
            public string DatasetId { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// RowCount and DateCreated are nullable so that a response without them leaves them unset,
        /// and the status output then skips those lines.
        /// </summary>
        private class DatasetDto
        {
            public string DatasetId { get; set; }
            public string Name { get; set; }
            public string Status { get; set; }
            public int? RowCount { get; set; }
            public DateTime? DateCreated { get; set; }
        }

        #endregion
    }
}
