using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.DataDesigner;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Types;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Controllers.API
{
	/// <summary>
	/// API controller for Data Designer query file operations.
	/// Route: api/{tenantId}/datadesigner/projects/{projectName}/queries
	/// </summary>
	[Route("api/{tenantId}/datadesigner/projects/{projectName}/queries")]
	[RequestSizeLimit(104857600)] // 100 MB request size limit
	public class DataDesignerQueryController : PublicApiControllerBase
	{
		private readonly ValdetorDbService _dbService;

		/// <summary>
		/// Constructor with dependency injection.
		/// </summary>
		public DataDesignerQueryController(ValdetorDbService dbService)
		{
			ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
			_dbService = dbService;
			// Grants the service full permissions with no user context. Tenant access is enforced
			// per call through AuthenticationHelper instead.
			_dbService.InitFullPermissions(null);
		}

		/// <summary>
		/// Ping endpoint (no auth required).
		/// </summary>
		[HttpGet("unauthorized-ping")]
		[AllowAnonymous]
		public ActionResult<string> UnauthorizedPing()
		{
			return Ok("Data Designer Query API - Ping Successful");
		}

		/// <summary>
		/// List all queries in a project.
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="projectName">The project name</param>
		/// <returns>List of queries by type</returns>
		[HttpGet]
		public ActionResult<QueryListResponse> ListQueries(
			[FromRoute] Guid tenantId,
			[FromRoute] string projectName)
		{
			var authCheck = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
			if (!authCheck.IsAuthorized)
				return Unauthorized(authCheck.ErrorMessage);

			try
			{
				var projectHelper = GetProjectHelper(tenantId, projectName);
				if (projectHelper == null)
					return NotFound(new { error = "Project not found", projectName = projectName });

				// Only names are returned. The null argument is passed through to the helper as
				// given.
				var activities = projectHelper.GetActivityFiles(null)
					.Select(f => f.Name)
					.ToList();

				var caseAttributes = projectHelper.GetCaseAttributeFiles(null)
					.Select(f => f.Name)
					.ToList();

				return Ok(new QueryListResponse
				{
					ProjectName = projectName,
					Activities = activities,
					CaseAttributes = caseAttributes
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "API: Error in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
				return StatusCode(500, new { error = "Internal server error occurred" });
			}
		}

		/// <summary>
		/// Get the content of a specific query file.
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="projectName">The project name</param>
		/// <param name="type">Query type: 'activities' or 'caseattributes'</param>
		/// <param name="fileName">The query file name</param>
		/// <returns>The query file content</returns>
		[HttpGet("{type}/{fileName}")]
		public async Task<ActionResult<QueryFileDto>> GetQuery(
			[FromRoute] Guid tenantId,
			[FromRoute] string projectName,
			[FromRoute] string type,
			[FromRoute] string fileName)
		{
			var authCheck = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
			if (!authCheck.IsAuthorized)
				return Unauthorized(authCheck.ErrorMessage);

			try
			{
				var projectHelper = GetProjectHelper(tenantId, projectName);
				if (projectHelper == null)
					return NotFound(new { error = "Project not found", projectName = projectName });

				var filePath = GetQueryFilePath(projectHelper, type, fileName);
				if (filePath == null)
					return BadRequest(new { error = "Invalid query type. Use 'activities' or 'caseattributes'" });

				if (!System.IO.File.Exists(filePath))
					return NotFound(new { error = "Query file not found", fileName = fileName, type = type });

				var content = await System.IO.File.ReadAllTextAsync(filePath);
				var fileInfo = new FileInfo(filePath);

				return Ok(new QueryFileDto
				{
					FileName = fileName,
					Type = type,
					Content = content,
					LastModified = fileInfo.LastWriteTimeUtc
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "API: Error in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
				return StatusCode(500, new { error = "Internal server error occurred" });
			}
		}

		/// <summary>
		/// Create a new query file.
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="projectName">The project name</param>
		/// <param name="type">Query type: 'activities' or 'caseattributes'</param>
		/// <param name="request">Create request with filename and content</param>
		/// <returns>The created query file info</returns>
		[HttpPost("{type}")]
		public async Task<ActionResult<QueryFileDto>> CreateQuery(
			[FromRoute] Guid tenantId,
			[FromRoute] string projectName,
			[FromRoute] string type,
			[FromBody] CreateQueryRequest request)
		{
			var authCheck = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
			if (!authCheck.IsAuthorized)
				return Unauthorized(authCheck.ErrorMessage);

			try
			{
				// Checked before the project lookup, so a missing file name gets a 400 even for an
				// unknown project. A null request body would throw here and end in a 500.
				if (string.IsNullOrWhiteSpace(request.FileName))
					return BadRequest(new { error = "FileName is required" });

				var projectHelper = GetProjectHelper(tenantId, projectName);
				if (projectHelper == null)
					return NotFound(new { error = "Project not found", projectName = projectName });

				// Ensure .sql extension
				var fileName = request.FileName;
				// The suffix is appended before the path check and the existence check, so "q" and
				// "q.sql" refer to the same file. Update, read and delete do not add it, so they
				// need the full name.
				if (!fileName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
					fileName += ".sql";

				var filePath = GetQueryFilePath(projectHelper, type, fileName);
				if (filePath == null)
					return BadRequest(new { error = "Invalid query type. Use 'activities' or 'caseattributes'" });

				// Existence is checked before writing, not atomically, so two concurrent creates
				// of the same name can both pass this check.
				if (System.IO.File.Exists(filePath))
					return Conflict(new { error = "Query file already exists", fileName = fileName });

				var directory = Path.GetDirectoryName(filePath);
				// Creates the type folder on first use, so a project with no queries of this type
				// can still accept one.
				if (directory != null && !System.IO.Directory.Exists(directory))
					System.IO.Directory.CreateDirectory(directory);

				// A missing Content is written as an empty file, but the response echoes
				// request.Content unchanged, which may be null.
				await System.IO.File.WriteAllTextAsync(filePath, request.Content ?? string.Empty);

				var fileInfo = new FileInfo(filePath);

				Log.Information($"API: Created Data Designer query file '{fileName}' in project '{projectName}'");

				return Created($"/api/{tenantId}/datadesigner/projects/{projectName}/queries/{type}/{fileName}",
					new QueryFileDto
					{
						FileName = fileName,
						Type = type,
						Content = request.Content,
						LastModified = fileInfo.LastWriteTimeUtc
					});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "API: Error in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
				return StatusCode(500, new { error = "Internal server error occurred" });
			}
		}

		/// <summary>
		/// Update an existing query file.
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="projectName">The project name</param>
		/// <param name="type">Query type: 'activities' or 'caseattributes'</param>
		/// <param name="fileName">The query file name</param>
		/// <param name="request">Update request with new content</param>
		/// <returns>The updated query file info</returns>
		[HttpPut("{type}/{fileName}")]
		public async Task<ActionResult<QueryFileDto>> UpdateQuery(
			[FromRoute] Guid tenantId,
			[FromRoute] string projectName,
			[FromRoute] string type,
			[FromRoute] string fileName,
			[FromBody] UpdateQueryRequest request)
		{
			var authCheck = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
			if (!authCheck.IsAuthorized)
				return Unauthorized(authCheck.ErrorMessage);

			try
			{
				var projectHelper = GetProjectHelper(tenantId, projectName);
				if (projectHelper == null)
					return NotFound(new { error = "Project not found", projectName = projectName });

				var filePath = GetQueryFilePath(projectHelper, type, fileName);
				if (filePath == null)
					return BadRequest(new { error = "Invalid query type. Use 'activities' or 'caseattributes'" });

				if (!System.IO.File.Exists(filePath))
					return NotFound(new { error = "Query file not found", fileName = fileName, type = type });

				// Overwrites the entire file. A null Content here is passed straight to
				// WriteAllTextAsync.
				await System.IO.File.WriteAllTextAsync(filePath, request.Content);

				var fileInfo = new FileInfo(filePath);

				Log.Information($"API: Updated Data Designer query file '{fileName}' in project '{projectName}'");

				return Ok(new QueryFileDto
				{
					FileName = fileName,
					Type = type,
					Content = request.Content,
					LastModified = fileInfo.LastWriteTimeUtc
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "API: Error in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
				return StatusCode(500, new { error = "Internal server error occurred" });
			}
		}

		/// <summary>
		/// Delete a query file.
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="projectName">The project name</param>
		/// <param name="type">Query type: 'activities' or 'caseattributes'</param>
		/// <param name="fileName">The query file name</param>
		/// <returns>No content on success</returns>
		[HttpDelete("{type}/{fileName}")]
		public ActionResult DeleteQuery(
			[FromRoute] Guid tenantId,
			[FromRoute] string projectName,
			[FromRoute] string type,
			[FromRoute] string fileName)
		{
			var authCheck = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
			if (!authCheck.IsAuthorized)
				return Unauthorized(authCheck.ErrorMessage);

			try
			{
				var projectHelper = GetProjectHelper(tenantId, projectName);
				if (projectHelper == null)
					return NotFound(new { error = "Project not found", projectName = projectName });

				var filePath = GetQueryFilePath(projectHelper, type, fileName);
				if (filePath == null)
					return BadRequest(new { error = "Invalid query type. Use 'activities' or 'caseattributes'" });

				if (!System.IO.File.Exists(filePath))
					return NotFound(new { error = "Query file not found", fileName = fileName, type = type });

				System.IO.File.Delete(filePath);

				Log.Information($"API: Deleted Data Designer query file '{fileName}' from project '{projectName}'");

				return NoContent();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "API: Error in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
				return StatusCode(500, new { error = "Internal server error occurred" });
			}
		}

		/// <summary>
		/// Execute a query and return preview results.
		/// Reads the .sql file directly from disk and executes against the data source.
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="projectName">The project name</param>
		/// <param name="type">Query type: 'activities' or 'caseattributes'</param>
		/// <param name="fileName">The query file name</param>
		/// <param name="request">Optional execution parameters</param>
		/// <returns>Query results as rows and columns</returns>
		[HttpPost("{type}/{fileName}/execute")]
		public async Task<ActionResult<ExecuteQueryResponse>> ExecuteQuery(
			[FromRoute] Guid tenantId,
			[FromRoute] string projectName,
			[FromRoute] string type,
			[FromRoute] string fileName,
			[FromBody] ExecuteQueryRequest request = null)
		{
			var authCheck = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
			if (!authCheck.IsAuthorized)
				return Unauthorized(authCheck.ErrorMessage);

			var stopwatch = Stopwatch.StartNew();
			// Declared outside the try block so the finally clause can close it.
			valdetor.Engine.Transform.Connectors.ValdetorTransformConnectorBase connector = null;

			try
			{
				// 1. Get project helper
				var projectHelper = GetProjectHelper(tenantId, projectName);
				if (projectHelper == null)
					return NotFound(new { error = "Project not found", projectName = projectName });

				// 2. Get query file path
				var filePath = GetQueryFilePath(projectHelper, type, fileName);
				if (filePath == null)
					return BadRequest(new { error = "Invalid query type. Use 'activities' or 'caseattributes'" });

				if (!System.IO.File.Exists(filePath))
					return NotFound(new { error = "Query file not found", fileName = fileName, type = type });

				// 3. Read SQL from file (or use override)
				var query = request?.QueryOverride ?? await System.IO.File.ReadAllTextAsync(filePath);

				if (string.IsNullOrWhiteSpace(query))
					return BadRequest(new { error = "Query is empty" });

				// 4. Get transform project and data source name
				var transformProject = projectHelper.GetTransformProject();
				if (transformProject == null)
					return BadRequest(new { error = "Project configuration not found" });

				// Use the query file to look up a data source override, else the project's data source
				var dataSourceName = transformProject.GetFileDataSourceName(filePath) ?? transformProject.DataSourceName;
				if (string.IsNullOrWhiteSpace(dataSourceName))
					return BadRequest(new { error = "No data source configured for this project" });

				// 5. Get tenant database and load connector
				var database = projectHelper.GetTenantDatabase();
				connector = LoadConnector(database, dataSourceName);

				if (connector == null)
					return BadRequest(new { error = "Failed to create connector for data source '" + dataSourceName + "'" });

				// 6. Execute query with row limit
				var maxRows = Math.Min(request?.MaxRows ?? 100, 10000);
				var result = await ExecuteQueryInternal(connector, query, maxRows, dataSourceName);
				result.ExecutionTimeMs = stopwatch.ElapsedMilliseconds;

				Log.Information($"API: Executed query '{fileName}' in project '{projectName}' - {result.RowCount} rows in {result.ExecutionTimeMs}ms");

				return Ok(result);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"API: Error executing query '{fileName}' in project '{projectName}'");
				// Execution failures return 200 with Success = false and the exception message,
				// unlike the CRUD endpoints, which return 500 with a generic message.
				return Ok(new ExecuteQueryResponse
				{
					Success = false,
					ErrorMessage = ex.Message,
					ExecutionTimeMs = stopwatch.ElapsedMilliseconds
				});
			}
			finally
			{
				// Runs on every exit path, including early returns and exceptions, so a connection
				// opened by LoadConnector is always closed once it was assigned.
				connector?.CloseConnection();
			}
		}

		/// <summary>
		/// Build the Data Designer project to generate the .pmo file.
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="projectName">The project name</param>
		/// <param name="request">Optional build parameters (target name for incremental builds)</param>
		/// <returns>Build result with success status and any error messages</returns>
		[HttpPost("~/api/{tenantId}/datadesigner/projects/{projectName}/build")]
		public async Task<ActionResult<BuildProjectResponse>> BuildProject(
			[FromRoute] Guid tenantId,
			[FromRoute] string projectName,
			[FromBody] BuildProjectRequest request = null)
		{
			var authCheck = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
			if (!authCheck.IsAuthorized)
				return Unauthorized(authCheck.ErrorMessage);

			var stopwatch = Stopwatch.StartNew();

			try
			{
				var projectHelper = GetProjectHelper(tenantId, projectName);
				if (projectHelper == null)
					return NotFound(new { error = "Project not found", projectName = projectName });

				Log.Information($"API: Starting build for project '{projectName}' in tenant '{tenantId}'");

				// Run the build using command line mode
				var buildResult = await projectHelper.BuildCommandLine(true, request?.TargetName);

				stopwatch.Stop();

				var response = new BuildProjectResponse
				{
					Success = buildResult.Success,
					ErrorMessage = buildResult.ErrorMessage,
					BuildOutput = buildResult.BuildText,
					ExecutionTimeMs = stopwatch.ElapsedMilliseconds,
					ProjectName = projectName,
					TargetName = request?.TargetName
				};

				if (buildResult.Success)
				{
					Log.Information($"API: Build completed successfully for project '{projectName}' in {stopwatch.ElapsedMilliseconds}ms");
				}
				else
				{
					Log.Warning($"API: Build failed for project '{projectName}': {buildResult.ErrorMessage}");
				}

				return Ok(response);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"API: Error building project '{projectName}'");
				// Like ExecuteQuery, an unexpected exception is reported as 200 with Success =
				// false rather than as a 500.
				return Ok(new BuildProjectResponse
				{
					Success = false,
					ErrorMessage = ex.Message,
					ExecutionTimeMs = stopwatch.ElapsedMilliseconds,
					ProjectName = projectName,
					TargetName = request?.TargetName
				});
			}
		}

		/// <summary>
		/// Gets a project helper for the specified tenant and project.
		/// </summary>
		private ProjectHelper GetProjectHelper(Guid tenantId, string projectName)
		{
			// Each null return below makes callers answer 404 "Project not found", whether storage
			// is unconfigured, the tenant is unknown, or the directory is missing.
			if (CyraNexStaticInfo.LocalStorageDirectory == null)
			{
				Log.Error("LocalStorageDirectory is not configured");
				return null;
			}

			var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
			if (tenant == null)
			{
				Log.Warning($"Tenant not found: {tenantId}");
				return null;
			}

			if (projectName == "." || projectName == ".." || projectName.IndexOfAny(new[] { '/', '\\' }) >= 0 || Path.IsPathRooted(projectName))
			{
				Log.Warning($"Invalid Data Designer project name: {projectName}");
				return null;
			}

			// Storage folders are located by tenant name, not by id, so the tenant row must be
			// loaded first.
			var storageHelper = new TenantStorageHelper(CyraNexStaticInfo.LocalStorageDirectory, tenant.Name);
			var tenantHelper = new TenantHelper(storageHelper.GetTenantDirectory());
			var projectPath = tenantHelper.GetProjectDirectory(projectName);

			if (!Directory.Exists(projectPath))
			{
				Log.Warning($"Data Designer project directory not found: {projectPath}");
				return null;
			}

			return new ProjectHelper(projectPath);
		}

		/// <summary>
		/// Gets the file path for a query file based on type.
		/// </summary>
		private static string GetQueryFilePath(ProjectHelper projectHelper, string type, string fileName)
		{
			// Only "activities" and "caseattributes" map to a directory, case-insensitively. Any
			// other value yields null and becomes a 400 in every caller.
			string baseDirectory = type.ToLowerInvariant() switch
			{
				"activities" => projectHelper.ActivitiesDirectory.FullName,
				"caseattributes" => projectHelper.CaseAttributesDirectory.FullName,
				_ => null
			};

			// A null file name is refused here as well, so callers get null rather than an
			// exception from Path.Combine.
			if (baseDirectory == null || fileName == null)
				return null;

			var basePath = Path.GetFullPath(baseDirectory);
			// GetFullPath collapses "." and ".." segments, so the containment check below compares
			// resolved paths rather than the raw input.
			var filePath = Path.GetFullPath(Path.Combine(basePath, fileName));
			// The base must end in a separator before the prefix test. Otherwise a sibling folder
			// such as "Activities2" would pass as being inside "Activities".
			var basePrefix = Path.EndsInDirectorySeparator(basePath)
				? basePath
				: basePath + Path.DirectorySeparatorChar;

			// Rejects any path that resolves outside the type's base directory, for example
			// "../x.sql" or an absolute name, because Path.Combine drops the base when fileName is
			// rooted. Callers treat null as an invalid type.
			if (!filePath.StartsWith(basePrefix, StringComparison.Ordinal))
				return null;

			return filePath;
		}

		/// <summary>
		/// Loads a connector from the database for the specified data source.
		/// </summary>
		private static valdetor.Engine.Transform.Connectors.ValdetorTransformConnectorBase LoadConnector(
			ValdetorDataDesignerDatabase database,
			string datasourceName)
		{
			var datasourceRepository = new EtlDatasourceRepository(database);
			var datasource = datasourceRepository.Find(datasourceName);

			// These throw instead of returning null. ExecuteQuery therefore reports them through
			// its catch block as Success = false, not as its "failed to create connector" 400.
			if (datasource == null)
				throw new Exception("Data source '" + datasourceName + "' not found");

			var datasourceType = datasource.DatasourceType;
			if (datasourceType == null)
				throw new Exception("No data source type configured");

			// Stored connection strings are AES-encrypted with the fixed key and IV from
			// TenantStorageHelper and are decrypted only at the point of use.
			var connectionString = valdetor.Compress.EncryptionAesHelper.DecryptStringToString(
				datasource.ConnectionString,
				TenantStorageHelper.AesEncryptionKey,
				TenantStorageHelper.AesEncryptionIv);

			// Use 10 minute timeout
			const int timeoutSeconds = 600;

			var connector = valdetor.Engine.TranformData.ValdetorTransformConnectorFactory.GetTransformConnector(
				datasourceType,
				connectionString,
				timeoutSeconds);

			if (connector == null)
				throw new Exception("Failed to create connector for data source type '" + datasourceType + "'");

			return connector;
		}

		/// <summary>
		/// Executes a query using the connector and returns the results.
		/// </summary>
		private static async Task<ExecuteQueryResponse> ExecuteQueryInternal(
			valdetor.Engine.Transform.Connectors.ValdetorTransformConnectorBase connector,
			string query,
			int maxRows,
			string dataSourceName)
		{
			var response = new ExecuteQueryResponse
			{
				Success = true,
				DataSourceName = dataSourceName
			};

			try
			{
				using var reader = await connector.ExecuteReaderAsync(query);

				// Get column info
				response.Columns = new List<ColumnInfo>();
				for (var i = 0; i < reader.FieldCount; i++)
				{
					response.Columns.Add(new ColumnInfo
					{
						Name = reader.GetName(i),
						Type = reader.GetFieldType(i).Name
					});
				}
				response.ColumnCount = reader.FieldCount;

				// Read rows up to limit
				var rows = new List<Dictionary<string, object>>();
				// Rows is attached before reading, so on a read error the response keeps the rows
				// collected so far along with Success = false.
				response.Rows = rows;
				while (reader.Read())
				{
					var row = new Dictionary<string, object>();
					for (var i = 0; i < reader.FieldCount; i++)
					{
						// IsDBNull is checked first, so the DBNull comparison below is a second
						// guard for providers that still hand back DBNull.Value.
						var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
						// Convert DBNull to null for JSON
						if (value == DBNull.Value)
							value = null;
						// Convert byte arrays to base64 string
						else if (value is byte[] bytes)
							value = Convert.ToBase64String(bytes);

						// Values are keyed by column name, so when a result has duplicate column
						// names, the later column overwrites the earlier one in each row.
						row[response.Columns[i].Name] = value;
					}
					rows.Add(row);

					// The limit is checked after a row is added, so exactly maxRows rows are
					// returned. Truncated is set once that count is reached, even when the reader
					// holds no further rows.
					if (rows.Count >= maxRows)
					{
						response.Truncated = true;
						break;
					}
				}

				response.RowCount = rows.Count;
			}
			catch (Exception ex)
			{
				response.Success = false;
				response.ErrorMessage = ex.Message;
			}

			return response;
		}
	}
}
