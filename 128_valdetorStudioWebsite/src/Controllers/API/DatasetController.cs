using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Compress;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.Dataset;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.SuperLogging;
using CsvHelper = valdetor.Engine.IO.Csv.CsvHelper;

namespace valdetor.Studio.Website.Controllers.API
{
	[Route("api/{tenantId}/{projectId}/[controller]")]
	[RequestSizeLimit(1024L * 1024 * 1024)] // 1 GB max
	public class DatasetController : PublicApiControllerBase
	{
		#region Constructors and Destructors
		public DatasetController(ValdetorDbService dbService, DatasetUploadService datasetUploadService, DatasetService datasetService, InvestigationService investigationService, ILogger<DatasetController> logger)
		{
			System.ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
			System.ArgumentNullException.ThrowIfNull(datasetUploadService, nameof(datasetUploadService));

			_dbService = dbService;
			// Access in this controller rests on the IsAuthorizedToAccessTheArea call at the top
			// of each action. Any new action must make that call before it touches _dbService or
			// the services.
			_dbService.InitFullPermissions(null);
			_datasetService = datasetService;
			_datasetUploadService = datasetUploadService;
			_investigationService = investigationService;
			_logger = logger;
		}
		#endregion

		#region Dataset Management Methods

		[HttpGet("unauthorized-ping")]
		[AllowAnonymous]
		public ActionResult<string> UnauthorizedPing()
		{
			// This ping allows anonymous access and touches no data, so it only shows that the API
			// is reachable.
			return Ok("Ping Successful");
		}

		[HttpGet("ping")]
		public ActionResult<string> Ping([FromRoute] Guid tenantId, [FromRoute] Guid projectId)
		{
			// This ping checks authorization for the tenant and project, so it also shows whether
			// the caller's credentials work for that area.
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			return Ok($"Ping Successful (tenant id: {tenantId})");
		}

		/// <summary>
		/// Get dataset ids and names for the specified tenant id and project id.
		/// </summary>
		/// <param name="tenantId"></param>
		/// <param name="projectId"></param>
		/// <returns></returns>
		[HttpGet]
		public ActionResult<GetDatasetsReturn> GetDatasets([FromRoute] Guid tenantId, [FromRoute] Guid projectId)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			// ToArray runs the query once, before the loop builds the response items.
			var datasets = _datasetService.GetAllDatasetsByProjectId(projectId).ToArray();

			var datasetList = new List<GetDatasetsItemReturn>();
			foreach (var dataset in datasets)
			{
				var returnItem = new GetDatasetsItemReturn()
				{
					DatasetId = dataset.DatasetId,
					DatasetName = dataset.DatasetName,
					DatasetDescription = dataset.DatasetDescription,
					ProjectId = projectId,

					DateCreated = dataset.DateCreated,
					DateModified = dataset.DateModified,
					CreatedBy = dataset.CreatedBy,
					ModifiedBy = dataset.ModifiedBy,

					UseDateOnlySorting = dataset.UseDateOnlySorting,
					UseOnlyEventColumns = dataset.UseOnlyEventColumns,

					CaseIdColumnName = dataset.CaseIdColumnName,
					ActivityColumnName = dataset.ActivityColumnName,
					TimeColumnName = dataset.TimeColumnName,
					ResourceColumnName = dataset.ResourceColumnName,
					BeginTimeColumnName = dataset.BeginTimeColumnName,
					ExpectedOrderColumnName = dataset.ExpectedOrderColumnName,

					Source = dataset.Source
				};
				datasetList.Add(returnItem);
			}

			var result = new GetDatasetsReturn(datasetList);

			return Ok(result);
		}

		/// <summary>
		/// Creates a new dataset from a CSV file with mapping and column-type definitions.
		/// </summary>
		/// <remarks>
		/// Accepts a CSV file together with mapping parameters and returns the created dataset
		/// identifier, processed case/event counts, and any conversion errors.
		///
		/// Example request (multipart/form-data):
		/// - datasetName: AssetManagementDemo
		/// - caseIdColumn: Case_ID
		/// - activityNameColumn: Activity
		/// - activityTimeColumn: Complete_Timestamp
		/// - resourceColumn: Resource
		/// - startTimeColumn: Complete_Timestamp
		/// - file: WorkOrder_1.csv
		/// - cultureInfo: en-GB
		/// </remarks>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier where the dataset will be created.</param>
		/// <param name="datasetName">Dataset name (must be unique in the project).</param>
		/// <param name="caseIdColumn">CSV column name that contains the case identifier.</param>
		/// <param name="activityNameColumn">CSV column name that contains activity names.</param>
		/// <param name="activityTimeColumn">CSV column name that contains activity timestamps.</param>
		/// <param name="resourceColumn">CSV column name that contains resource values.</param>
		/// <param name="startTimeColumn">CSV column name that contains start timestamps.</param>
		/// <param name="file">CSV file to upload (`.csv` only).</param>
		/// <param name="cultureInfo">Culture name used for parsing dates/numbers (for example: `en-US`, `en-GB`, `de-DE`).</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>Dataset creation summary with load metadata and issues; returns `422` when load has errors.</returns>
		/// <response code="200">Dataset created successfully.</response>
		/// <response code="400">Supplied request parameters were invalid.</response>
		/// <response code="401">The caller was not authenticated or not authorized for the requested tenant/project.</response>
		/// <response code="422">Dataset creation failed with processing errors.</response>
		/// <response code="500">The request could not be completed due to an internal error.</response>
		[HttpPost("csv")]
		public async Task<ActionResult<CreateDatasetFromCsvReturn>> CreateFromCsv(
			[FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
			[FromForm] string datasetName,
			[FromForm] string caseIdColumn,
			[FromForm] string activityNameColumn,
			[FromForm] string activityTimeColumn,
			[FromForm] string resourceColumn,
			[FromForm] string startTimeColumn,
            IFormFile file,
			[FromForm] string cultureInfo = "en-US",
            CancellationToken cancellationToken = default
            )
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			if (file == null || file.Length == 0)
				return BadRequest("File is not selected");

			// Path.GetExtension returns only the last segment, and it is lowercased here.
			// "Data.CSV" gives ".csv" and passes. "data.csv.zip" gives ".zip", and "data" gives an
			// empty string, which is rejected.
			var fileExtension = Path.GetExtension(file.FileName).ToLowerInvariant();
			if (string.IsNullOrEmpty(fileExtension) || fileExtension != ".csv")
				return BadRequest("Only CSV files are accepted");

			// The name is validated before the body is read, so a duplicate or invalid name fails
			// fast without buffering the file.
			if (!_datasetService.TryValidateDatasetName(projectId, datasetName, out var validationError))
				return BadRequest(validationError);

			try
			{
				// The whole upload is buffered before the service call. The cancellation token is
				// checked only after the copy finishes, so an aborted client still costs the full
				// read.
				using var stream = new MemoryStream();
				await file.CopyToAsync(stream);
				if (cancellationToken.IsCancellationRequested)
					return StatusCode(499, "Client Closed Request");

				// FileDescritption carries the client file name, the lowercased extension and the
				// byte length.
				var result = await _datasetUploadService.CreateFromCsv(tenantId, projectId, datasetName, caseIdColumn, activityNameColumn, activityTimeColumn, resourceColumn, startTimeColumn, stream, new FileDescritption(file.FileName, fileExtension, file.Length), cultureInfo);
				if (!result.Success)
				{
					// The CSV path sends null row issues in the 422 body. The package path below
					// sends the mapped issues.
					var errorResult = new CreateDatasetFromCsvReturn(result.Errors, null)
					{
						StatusCode = HttpStatusCode.UnprocessableEntity
					};
					return UnprocessableEntity(errorResult);
				}

				var apiResult = MapDatasetLoadResultToApiReturn<CreateDatasetFromCsvReturn>(result, HttpStatusCode.OK);
				return Ok(apiResult);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Creates a new dataset from a .zip package file.
		/// </summary>
		/// <remarks>
		/// Accepts a .zip package file and returns the created dataset
		/// identifier, processed case/event counts, and any conversion errors.
		///
		/// Example request (multipart/form-data):
		/// - datasetName: AssetManagementDemo
		/// - file: WorkOrder_1.zip
		/// - cultureInfo: en-GB
		/// </remarks>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier where the dataset will be created.</param>
		/// <param name="datasetName">Dataset name (must be unique in the project).</param>
		/// <param name="file">Package file to upload (`.zip` only).</param>
		/// <param name="cultureInfo">Culture name used for parsing dates/numbers (for example: `en-US`, `en-GB`, `de-DE`).</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>Dataset creation summary with load metadata and issues; returns `422` when load has errors.</returns>
		/// <response code="200">Dataset created successfully.</response>
		/// <response code="400">Supplied request parameters were invalid.</response>
		/// <response code="401">The caller was not authenticated or not authorized for the requested tenant/project.</response>
		/// <response code="422">Dataset creation failed with processing errors.</response>
		/// <response code="500">The request could not be completed due to an internal error.</response>
		[HttpPost("package")]
		public async Task<ActionResult<CreateDatasetFromPackageReturn>> CreateFromPackage(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromForm] string datasetName,
			IFormFile file,
			[FromForm] string cultureInfo = "en-US",
			CancellationToken cancellationToken = default
			)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			if (file == null || file.Length == 0)
				return BadRequest("File is not selected");

			var fileExtension = Path.GetExtension(file.FileName).ToLowerInvariant();
			if (string.IsNullOrEmpty(fileExtension) || fileExtension != ".zip")
				return BadRequest("Only ZIP files are accepted");

			if (!_datasetService.TryValidateDatasetName(projectId, datasetName, out var validationError))
				return BadRequest(validationError);

			try
			{
				using var stream = new MemoryStream();
				await file.CopyToAsync(stream);
				if (cancellationToken.IsCancellationRequested)
					return StatusCode(499, "Client Closed Request");

				var result = await _datasetUploadService.CreateFromPackage(tenantId, projectId, datasetName, stream, new FileDescritption(file.FileName, fileExtension, file.Length), cultureInfo);
				// Row issues are mapped before the success check so that the 422 body can carry
				// them alongside the errors.
				var rowIssues = GetRowIssuesFromUploadResult(result);

				if (!result.Success)
				{
					var errorResult = new CreateDatasetFromPackageReturn(result.Errors, rowIssues)
					{
						StatusCode = HttpStatusCode.UnprocessableEntity
					};
					return UnprocessableEntity(errorResult);
				}

				var apiResult = MapDatasetLoadResultToApiReturn<CreateDatasetFromPackageReturn>(result, HttpStatusCode.OK);
				return Ok(apiResult);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Creates a dataset from a binary .mzz file.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier where the dataset will be created.</param>
		/// <param name="file">Binary .mzz file to upload.</param>
		/// <param name="datasetName">Dataset name (unique within the project).</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>Dataset creation summary.</returns>
		/// <response code="200">Dataset created successfully.</response>
		[HttpPost("binary")]
		public async Task<ActionResult<CreateDatasetFromBinaryReturn>> CreateFromBinary(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			IFormFile file,
			[FromForm] string datasetName,
			[FromForm] string caseIdColumn,
			[FromForm] string activityNameColumn,
			[FromForm] string activityTimeColumn,
			[FromForm] string resourceColumn,
			[FromForm] string startTimeColumn,
			CancellationToken cancellationToken = default
		)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			if (file == null || file.Length == 0)
				return BadRequest("File is not selected");

			// Here the name check runs before the extension check, unlike the CSV and package
			// actions. Either failure returns 400.
			if (!_datasetService.TryValidateDatasetName(projectId, datasetName, out var validationError))
				return BadRequest(validationError);

			var fileExtension = Path.GetExtension(file.FileName).ToLowerInvariant();
			if (string.IsNullOrEmpty(fileExtension) || fileExtension != ".mzz")
				return BadRequest($"Only .mzz files are accepted, not: {fileExtension}");

			try
			{
				using var stream = new MemoryStream();
				await file.CopyToAsync(stream);
				if (cancellationToken.IsCancellationRequested)
					return StatusCode(499, "Client Closed Request");

				var result = await _datasetUploadService.CreateFromBinary(
					tenantId, projectId, stream, datasetName,
					caseIdColumn, activityNameColumn, activityTimeColumn,
					resourceColumn, startTimeColumn,
					new FileDescritption(file.FileName, fileExtension, file.Length));

				if (!result.Success)
				{
					var errorResult = new CreateDatasetFromBinaryReturn(result.Errors, null)
					{
						StatusCode = HttpStatusCode.UnprocessableEntity
					};
					return UnprocessableEntity(errorResult);
				}

				var apiResult = MapDatasetLoadResultToApiReturn<CreateDatasetFromBinaryReturn>(result, HttpStatusCode.OK);
				return Ok(apiResult);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Updates an existing dataset by replacing its data with a new CSV file.
		/// Only original datasets can be updated.
		/// </summary>
		/// <remarks>
		/// Example request (multipart/form-data):
		/// - file: WorkOrder_1.csv
		/// - cultureInfo: en-US
		/// </remarks>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to update.</param>
		/// <param name="file">CSV file to upload (`.csv` only).</param>
		/// <param name="cultureInfo">Culture name used for parsing dates/numbers.</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>Dataset update summary with load metadata and issues.</returns>
		[HttpPut("{datasetId}/csv")]
		public async Task<ActionResult<UpdateDatasetFromCsvReturn>> UpdateFromCsv(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId,
			IFormFile file,
			[FromForm] string cultureInfo = "en-US",
			CancellationToken cancellationToken = default
		)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			if (file == null || file.Length == 0)
				return BadRequest("File is not selected");

			var fileExtension = Path.GetExtension(file.FileName).ToLowerInvariant();
			if (string.IsNullOrEmpty(fileExtension) || fileExtension != ".csv")
				return BadRequest("Only CSV files are accepted");

			// The dataset must belong to the project in the route. A dataset from another project
			// gets the same 400 as a missing one, which keeps callers from acting across projects
			// by id.
			var dataset = _dbService.Database.Datasets.FindById(datasetId);
			if (dataset == null || dataset.ProjectId != projectId)
				return BadRequest($"dataset with id '{datasetId}' not found");

			// Replacing data is allowed only for original datasets. The check runs before the
			// upload is buffered.
			if (!_datasetService.IsOriginalDataset(dataset))
				return BadRequest($"can't update '{dataset.DatasetName}' because it's not an original dataset");

			try
			{
				using var stream = new MemoryStream();
				await file.CopyToAsync(stream);
				if (cancellationToken.IsCancellationRequested)
					return StatusCode(499, "Client Closed Request");

				var result = await _datasetUploadService.UpdateFromCsv(tenantId, projectId, datasetId, stream, new FileDescritption(file.FileName, fileExtension, file.Length), cultureInfo);
				if (!result.Success)
					return UnprocessableEntity(MapDatasetLoadResultToApiReturn<UpdateDatasetFromCsvReturn>(result, HttpStatusCode.UnprocessableEntity));
				Log.Information($"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}. Successfully updated dataset '{dataset.DatasetName}'");
				var apiResult = MapDatasetLoadResultToApiReturn<UpdateDatasetFromCsvReturn>(result, HttpStatusCode.OK);
				return Ok(apiResult);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Updates an existing dataset by replacing its data with a new .zip package file.
		/// Only original datasets can be updated.
		/// </summary>
		/// <remarks>
		/// Example request (multipart/form-data):
		/// - file: WorkOrder_1.zip
		/// - cultureInfo: en-US
		/// </remarks>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to update.</param>
		/// <param name="file">Package file to upload (`.zip` only).</param>
		/// <param name="cultureInfo">Culture name used for parsing dates/numbers.</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>Dataset update summary with load metadata and issues; returns `422` when load has errors.</returns>
		[HttpPut("{datasetId}/package")]
		public async Task<ActionResult<UpdateDatasetFromPackageReturn>> UpdateFromPackage(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId,
			IFormFile file,
			[FromForm] string cultureInfo = "en-US",
			CancellationToken cancellationToken = default
		)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			if (file == null || file.Length == 0)
				return BadRequest("File is not selected");

			var fileExtension = Path.GetExtension(file.FileName).ToLowerInvariant();
			if (string.IsNullOrEmpty(fileExtension) || fileExtension != ".zip")
				return BadRequest("Only ZIP files are accepted");

			var dataset = _dbService.Database.Datasets.FindById(datasetId);
			if (dataset == null || dataset.ProjectId != projectId)
				return BadRequest($"dataset with id '{datasetId}' not found");

			if (!_datasetService.IsOriginalDataset(dataset))
				return BadRequest($"can't update '{dataset.DatasetName}' because it's not an original dataset");

			try
			{
				using var stream = new MemoryStream();
				await file.CopyToAsync(stream);
				if (cancellationToken.IsCancellationRequested)
					return StatusCode(499, "Client Closed Request");

				var result = await _datasetUploadService.UpdateFromPackage(tenantId, projectId, datasetId, stream, new FileDescritption(file.FileName, fileExtension, file.Length), cultureInfo);
				var rowIssues = GetRowIssuesFromUploadResult(result);

				if (!result.Success)
				{
					var errorResult = new UpdateDatasetFromPackageReturn(result.Errors, rowIssues)
					{
						StatusCode = HttpStatusCode.UnprocessableEntity
					};
					return UnprocessableEntity(errorResult);
				}

				Log.Information($"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}. Successfully updated dataset '{dataset.DatasetName}'");
				var apiResult = MapDatasetLoadResultToApiReturn<UpdateDatasetFromPackageReturn>(result, HttpStatusCode.OK);
				return Ok(apiResult);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Updates a dataset by replacing its data with a binary .mzz file.
		/// </summary>
		[HttpPut("{datasetId}/binary")]
		public async Task<ActionResult<UpdateDatasetFromBinaryReturn>> UpdateFromBinary(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId,
			IFormFile file,
			CancellationToken cancellationToken = default
		)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			if (file == null || file.Length == 0)
				return BadRequest("File is not selected");

			var fileExtension = Path.GetExtension(file.FileName).ToLowerInvariant();
			if (string.IsNullOrEmpty(fileExtension) || fileExtension != ".mzz")
				return BadRequest($"Only .mzz files are accepted, not: {fileExtension}");

			var dataset = _dbService.Database.Datasets.FindById(datasetId);
			if (dataset == null || dataset.ProjectId != projectId)
				return BadRequest($"dataset with id '{datasetId}' not found");

			if (!_datasetService.IsOriginalDataset(dataset))
				return BadRequest($"can't update '{dataset.DatasetName}' because it's not an original dataset");

			try
			{
				using var stream = new MemoryStream();
				await file.CopyToAsync(stream);
				if (cancellationToken.IsCancellationRequested)
					return StatusCode(499, "Client Closed Request");

				var result = await _datasetUploadService.UpdateFromBinary(
					tenantId, projectId, datasetId, stream,
					new FileDescritption(file.FileName, fileExtension, file.Length));

				if (result.Success)
				{
					Log.Information($"Successfully called UpdateFromBinary: tenantId: {tenantId}, ProjectId: {projectId},  '{dataset.DatasetName}'");
				}
				else
				{
					Log.Error($"Error calling UpdateFromBinary: tenantId: {tenantId}, ProjectId: {projectId},  '{dataset.DatasetName}', Error: {result.GetFullErrorMessage()}");
					return UnprocessableEntity(MapDatasetLoadResultToApiReturn<UpdateDatasetFromBinaryReturn>(result, HttpStatusCode.UnprocessableEntity));
				}

				var apiResult = MapDatasetLoadResultToApiReturn<UpdateDatasetFromBinaryReturn>(result, HttpStatusCode.OK);
				Log.Information($"Successfully called UpdateFromBinary: tenantId: {tenantId}, ProjectId: {projectId},  '{dataset.DatasetName}'");
				return Ok(apiResult);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// T must have a parameterless constructor so a single mapper can fill every
		/// LoadDatasetReturnBase subtype. The status code is copied into the body as well as being
		/// used for the HTTP response.
		/// </summary>
		private T MapDatasetLoadResultToApiReturn<T>(LoadDatasetResult result, HttpStatusCode statusCode) where T : LoadDatasetReturnBase, new()
		{
			var apiResult = new T
			{
				DatasetId = result.DatasetId,
				CaseCount = result.CaseCount,
				EventCount = result.EventCount,
				Errors = result.Errors,
				RowIssues = GetRowIssuesFromUploadResult(result),
				InvalidValueCount = result.InvalidValueCount,
				SkippedRowsCount = result.SkippedRowsCount,
				StatusCode = statusCode
			};

			return apiResult;
		}

		private List<RowIssue> GetRowIssuesFromUploadResult(LoadDatasetResult result)
		{
			// Each engine row issue becomes an API RowIssue. The order is kept and only the five
			// listed fields are copied.
			return result.RowIssues.Select(p => new RowIssue()
			{
				ColumnName = p.ColumnName,
				ErrorType = p.ErrorType,
				Outcome = p.Outcome,
				RowIndex = p.RowIndex,
				Message = p.Message
			}).ToList();
		}

		/// <summary>
		/// Retrieves a single dataset by its ID.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to retrieve.</param>
		/// <returns>Dataset details or error if not found.</returns>
		[HttpGet("{datasetId}")]
		public ActionResult<GetDatasetsItemReturn> GetDataset(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			try
			{
				var dataset = _datasetService.GetDataset(datasetId);
				// A dataset outside the route's project is reported as not found, so its existence
				// is not revealed.
				if (dataset == null || dataset.ProjectId != projectId)
					return NotFound(new { message = "Dataset not found", datasetId });

				var returnItem = new GetDatasetsItemReturn()
				{
					DatasetId = dataset.DatasetId,
					DatasetName = dataset.DatasetName,
					DatasetDescription = dataset.DatasetDescription,
					ProjectId = projectId,
					DateCreated = dataset.DateCreated,
					DateModified = dataset.DateModified,
					CreatedBy = dataset.CreatedBy,
					ModifiedBy = dataset.ModifiedBy,
					UseDateOnlySorting = dataset.UseDateOnlySorting,
					UseOnlyEventColumns = dataset.UseOnlyEventColumns,
					CaseIdColumnName = dataset.CaseIdColumnName,
					ActivityColumnName = dataset.ActivityColumnName,
					TimeColumnName = dataset.TimeColumnName,
					ResourceColumnName = dataset.ResourceColumnName,
					BeginTimeColumnName = dataset.BeginTimeColumnName,
					ExpectedOrderColumnName = dataset.ExpectedOrderColumnName,
					Source = dataset.Source
				};

				return Ok(returnItem);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Downloads the dataset data as a CSV file.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to download.</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>CSV file with original data or error if not found.</returns>
		[HttpGet("{datasetId}/download")]
		public async Task<ActionResult> DownloadDataset(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId,
			CancellationToken cancellationToken = default)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			try
			{
				var dataset = _datasetService.GetDataset(datasetId);
				if (dataset == null || dataset.ProjectId != projectId)
					return NotFound(new { message = "Dataset not found", datasetId });

				var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
				if (tenant == null)
					return NotFound(new { message = "Tenant not found", tenantId });

				// Prefer the stored original file; fall back to a CSV export when none exists.
				byte[] fileBytes;
				var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
				string encryptedOriginalPath = DatasetStoragePathHelper.GetEncryptedDatasetOriginalPath(dataset.ProjectId, dataset.DatasetId);
				// If an encrypted copy of the originally uploaded file exists, it is unpacked with
				// the tenant's AES key and IV and returned as is. Otherwise the stored log is
				// exported to CSV.
				if (tenantStorage.FileExists(tenant.Name, encryptedOriginalPath))
				{
					var encryptedBytes = await tenantStorage.ReadAllBytesAsync(tenant.Name, encryptedOriginalPath);
					fileBytes = CompressAndEncryptHelper.UnpackArray(encryptedBytes, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
				}
				else
				{
					var superLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
					var csvHelper = new CsvHelper();
					// The export writes the case view only.
					fileBytes = await csvHelper.WriteToCsvMemoryArrayAsync(superLog.CaseView, cancellationToken, true, false);
				}

				// Get the filename from OriginalFileName, or default to DatasetName with .csv extension
				var fileName = !string.IsNullOrEmpty(dataset.OriginalFileName)
					? dataset.OriginalFileName
					: $"{dataset.DatasetName}.csv";

				// Ensure .csv extension
				if (!fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
					fileName += ".csv";

				// Return file for download
				Log.Information($"API: Downloaded dataset '{dataset.DatasetName}' (ID: {datasetId}) as CSV ({fileBytes.Length} bytes)");
				return File(fileBytes, "text/csv", fileName);
			}
			catch (OperationCanceledException)
			{
				return StatusCode(499, "Client Closed Request");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Downloads the dataset as a binary .mz6 file containing the compressed SuperLog.
		/// The file is decrypted before being returned to the client.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to download.</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>Binary .mz6 file (decrypted) or error if not found.</returns>
		[HttpGet("{datasetId}/download/binary")]
		public async Task<ActionResult> DownloadDatasetBinary(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId,
			CancellationToken cancellationToken = default)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			try
			{
				var dataset = _datasetService.GetDataset(datasetId);
				if (dataset == null || dataset.ProjectId != projectId)
					return NotFound(new { message = "Dataset not found", datasetId });

				var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
				if (tenant == null)
					return NotFound(new { message = "Tenant not found", tenantId });

				// Check tenant has encryption keys
				if (tenant.AesEncryptionKey == null || tenant.AesEncryptionIv == null)
				{
					Log.Error($"Tenant '{tenant.Name}' (ID: {tenantId}) is missing encryption keys");
					return StatusCode(500, "Tenant encryption configuration is invalid.");
				}

				// Cancellation is checked between the costly steps. The OperationCanceledException
				// is caught below and turned into 499.
				cancellationToken.ThrowIfCancellationRequested();

				// Load SuperLog using central DatasetReadHelper
				var superLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
				cancellationToken.ThrowIfCancellationRequested();

				// Serialize to compressed binary format (not encrypted)
				var fileBytes = valdetor.IO.Binary.BinaryHelper.SaveToCompressedArray(superLog);

				// Sanitize dataset name for filename: invalid filesystem chars -> "_"
				var safeName = !string.IsNullOrEmpty(dataset.DatasetName)
					? string.Join("_", dataset.DatasetName.Split(Path.GetInvalidFileNameChars()))
					: datasetId.ToString();

				var fileName = $"{safeName}.mz6";

				Log.Information($"API: Downloaded dataset '{dataset.DatasetName}' (ID: {datasetId}) as binary ({fileBytes.Length} bytes, decrypted)");
				return File(fileBytes, "application/octet-stream", fileName);
			}
			catch (OperationCanceledException)
			{
				return StatusCode(499, "Client Closed Request");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Downloads the dataset as a Parquet (.parquet) file.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to download.</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		/// <returns>.parquet attachment (200), 404 when dataset/tenant not found, or 500 on error.</returns>
		[HttpGet("{datasetId}/download/parquet")]
		[Produces("application/octet-stream")]
		[ProducesResponseType(StatusCodes.Status200OK)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult> DownloadDatasetParquet(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId,
			CancellationToken cancellationToken = default)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			// The path is declared outside the try so the finally block can delete the file
			// whatever the outcome. Early returns before the path is assigned leave it null, and
			// nothing is deleted.
			string tempParquetPath = null;

			try
			{
				var dataset = _datasetService.GetDataset(datasetId);
				if (dataset == null || dataset.ProjectId != projectId)
					return NotFound(BuildDatasetProblem404("Dataset", datasetId));

				var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
				if (tenant == null)
					return NotFound(BuildDatasetProblem404("Tenant", tenantId));

				// The exception is caught below and returned as a 500 ProblemDetails carrying a
				// trace id.
				if (tenant.AesEncryptionKey == null || tenant.AesEncryptionIv == null)
					throw new InvalidOperationException($"Tenant encryption configuration is invalid (TenantId={tenantId}).");

				cancellationToken.ThrowIfCancellationRequested();

				// Load the dataset using the existing helper.
				var superLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
				cancellationToken.ThrowIfCancellationRequested();

				// Write the Parquet file to a temp path on disk, then read it back.
				tempParquetPath = Path.Combine(
					Path.GetTempPath(),
					$"valdetor-parquet-{Guid.NewGuid():N}.parquet");

				// The writer works on a file path, so the Parquet output goes to disk first and is
				// then read fully into memory for the response.
				await valdetor.Engine.Parquet.ValdetorParquetWriter.WriteAsync(superLog, tempParquetPath, null);
				cancellationToken.ThrowIfCancellationRequested();

				var bytes = await System.IO.File.ReadAllBytesAsync(tempParquetPath, cancellationToken);

				// Sanitize dataset name for filename: invalid filesystem chars -> "_"
				var safeName = !string.IsNullOrEmpty(dataset.DatasetName)
					? string.Join("_", dataset.DatasetName.Split(Path.GetInvalidFileNameChars()))
					: datasetId.ToString();
				var fileName = safeName + ".parquet";

				Serilog.Log.Information(
					"Downloaded dataset as Parquet. DatasetId={DatasetId} DatasetName={DatasetName} Bytes={Bytes}",
					datasetId, dataset.DatasetName, bytes.Length);

				return File(bytes, "application/octet-stream", fileName);
			}
			catch (OperationCanceledException)
			{
				return StatusCode(StatusCodes.Status499ClientClosedRequest, "Client Closed Request");
			}
			catch (Exception ex)
			{
				return StatusCode(StatusCodes.Status500InternalServerError,
					LogAndBuildDataset500(ex, nameof(DownloadDatasetParquet), tenantId, projectId, datasetId));
			}
			finally
			{
				// Best-effort cleanup of the temp file.
				if (tempParquetPath != null && System.IO.File.Exists(tempParquetPath))
				{
					try { System.IO.File.Delete(tempParquetPath); }
					catch (Exception deleteEx)
					{
						Serilog.Log.Warning(deleteEx, "Failed to delete temp Parquet file. Path={Path}", tempParquetPath);
					}
				}
			}
		}

		/// <summary>
		/// Updates dataset metadata including name, description, column mappings and data layout settings.
		/// </summary>
		/// <remarks>
		/// Example request:
		/// {
		///   "datasetName": "Updated Name",
		///   "caseIdColumnName": "NewCaseIdColumn",
		///   "activityColumnName": "NewActivityColumn"
		/// }
		/// </remarks>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to update.</param>
		/// <param name="request">Metadata update request with optional fields.</param>
		/// <returns>Updated dataset information or error if validation fails.</returns>
		[HttpPut("{datasetId}/metadata")]
		public async Task<ActionResult<GetDatasetsItemReturn>> UpdateDatasetMetadata(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId,
			[FromBody] UpdateDatasetMetadataRequest request)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			// Model binding errors, including an unreadable body, return 400 before any lookup.
			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			try
			{
				var dataset = _datasetService.GetDataset(datasetId);
				if (dataset == null || dataset.ProjectId != projectId)
					return NotFound(new { message = "Dataset not found", datasetId });

				// Validate dataset name if provided
				if (!string.IsNullOrEmpty(request.DatasetName) && request.DatasetName != dataset.DatasetName)
				{
					if (!_datasetService.TryValidateDatasetName(projectId, request.DatasetName, out var nameError))
						return BadRequest(new { message = nameError });

					dataset.DatasetName = request.DatasetName;
				}

				// Update other metadata fields
				if (request.DatasetDescription != null)
					dataset.DatasetDescription = request.DatasetDescription;

				// Update column mappings
				if (request.CaseIdColumnName != null)
					dataset.CaseIdColumnName = request.CaseIdColumnName;

				if (request.ActivityColumnName != null)
					dataset.ActivityColumnName = request.ActivityColumnName;

				if (request.TimeColumnName != null)
					dataset.TimeColumnName = request.TimeColumnName;

				if (request.ResourceColumnName != null)
					dataset.ResourceColumnName = request.ResourceColumnName;

				if (request.BeginTimeColumnName != null)
					dataset.BeginTimeColumnName = request.BeginTimeColumnName;

				if (request.ExpectedOrderColumnName != null)
					dataset.ExpectedOrderColumnName = request.ExpectedOrderColumnName;

				// Update data layout settings
				if (request.UseDateOnlySorting.HasValue)
					dataset.UseDateOnlySorting = request.UseDateOnlySorting.Value;

				if (request.UseOnlyEventColumns.HasValue)
					dataset.UseOnlyEventColumns = request.UseOnlyEventColumns.Value;

				// Update modification timestamp
				dataset.DateModified = DateTime.UtcNow;

				// Save changes
				await _datasetService.UpdateDataset(dataset);

				Log.Information($"API: Updated dataset metadata '{dataset.DatasetName}' (ID: {datasetId})");

				// Return updated dataset information
				var returnItem = new GetDatasetsItemReturn()
				{
					DatasetId = dataset.DatasetId,
					DatasetName = dataset.DatasetName,
					DatasetDescription = dataset.DatasetDescription,
					ProjectId = projectId,
					DateCreated = dataset.DateCreated,
					DateModified = dataset.DateModified,
					CreatedBy = dataset.CreatedBy,
					ModifiedBy = dataset.ModifiedBy,
					UseDateOnlySorting = dataset.UseDateOnlySorting,
					UseOnlyEventColumns = dataset.UseOnlyEventColumns,
					CaseIdColumnName = dataset.CaseIdColumnName,
					ActivityColumnName = dataset.ActivityColumnName,
					TimeColumnName = dataset.TimeColumnName,
					ResourceColumnName = dataset.ResourceColumnName,
					BeginTimeColumnName = dataset.BeginTimeColumnName,
					ExpectedOrderColumnName = dataset.ExpectedOrderColumnName,
					Source = dataset.Source
				};

				return Ok(returnItem);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		/// <summary>
		/// Deletes a dataset by its ID, including cascade deletion of dependent pipelines,
		/// enriched datasets and investigations.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="projectId">Project identifier containing the dataset.</param>
		/// <param name="datasetId">Dataset identifier to delete.</param>
		/// <returns>No content on success, or error if not found.</returns>
		[HttpDelete("{datasetId}")]
		public async Task<ActionResult> DeleteDataset(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid datasetId)
		{
			var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!authResult.IsAuthorized)
				return Unauthorized(authResult.ErrorMessage);

			try
			{
				var dataset = _datasetService.GetDataset(datasetId);
				if (dataset == null || dataset.ProjectId != projectId)
					return NotFound(new { message = "Dataset not found", datasetId });

				var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
				if (tenant == null)
					return NotFound(new { message = "Tenant not found", tenantId });

				// The name is captured before deletion so the log lines below can still use it.
				var datasetName = dataset.DatasetName;

				// Pipelines, enriched datasets and investigations that depend on the dataset are
				// deleted along with it. The counts come back in the result.
				var result = await DatasetCascadeDeleteHelper.DeleteDatasetWithCascadeAsync(
					_dbService, _datasetService, _investigationService,
					_logger, tenant, projectId, datasetId);

				if (!result.IsSuccess)
				{
					Log.Warning($"API: Failed to delete dataset '{datasetName}' (ID: {datasetId}): {result.ErrorMessage}");
					// A refused cascade returns 400 with the helper's error code, so clients can
					// tell the reasons apart.
					return BadRequest(new { message = result.ErrorMessage, errorCode = result.ErrorCode });
				}

				Log.Information($"API: Deleted dataset '{datasetName}' (ID: {datasetId}) from project {projectId}. " +
					$"Cascade deleted: {result.PipelinesDeleted} pipelines, {result.EnrichedDatasetsDeleted} enriched datasets, {result.InvestigationsDeleted} investigations");

				return NoContent();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
				return StatusCode(500, "An internal server error occurred.");
			}
		}

		#endregion Dataset Management Methods

		#region Helper Methods

		private ProblemDetails BuildDatasetProblem404(string entity, Guid id)
		{
			// Without an HttpContext the trace id is empty here. The 500 builder below makes a new
			// Guid instead, so a 500 always carries an id that can be found in the logs.
			var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
			var problem = new ProblemDetails
			{
				Status = StatusCodes.Status404NotFound,
				Title = $"{entity} not found",
				Detail = $"{entity} with id {id} does not exist or is not accessible under this project.",
				Instance = HttpContext?.Request.Path
			};
			problem.Extensions["traceId"] = traceId;
			problem.Extensions["entity"] = entity;
			problem.Extensions["id"] = id;
			return problem;
		}

		/// <summary>
		/// The error is logged with the same trace id that goes into the response, so a client
		/// report can be matched to the log entry. Only the trace id and the operation name reach
		/// the client.
		/// </summary>
		private ProblemDetails LogAndBuildDataset500(Exception ex, string operation, Guid? tenantId = null, Guid? projectId = null, Guid? datasetId = null)
		{
			var traceId = HttpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();
			Serilog.Log.Error(ex, "Dataset API 500. Operation={Operation} TraceId={TraceId} TenantId={TenantId} ProjectId={ProjectId} DatasetId={DatasetId}",
				operation, traceId, tenantId, projectId, datasetId);

			var problem = new ProblemDetails
			{
				Status = StatusCodes.Status500InternalServerError,
				Title = "Internal server error",
				Detail = "See server logs. traceId=" + traceId,
				Instance = HttpContext?.Request.Path
			};
			problem.Extensions["traceId"] = traceId;
			problem.Extensions["operation"] = operation;
			return problem;
		}

		#endregion

		#region Fields

		ValdetorDbService _dbService;
		DatasetService _datasetService;
		DatasetUploadService _datasetUploadService;
		InvestigationService _investigationService;
		private ILogger<DatasetController> _logger;

		#endregion Fields
	}
}
