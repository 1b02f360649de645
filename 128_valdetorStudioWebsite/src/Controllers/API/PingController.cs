using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Helpers;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// PingController responding to the /api/ping routes.
    /// Authorization is based on tenant access for resource-specific endpoints.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class PingController : Studio.Api.Controllers.PublicApiControllerBase
    {
		readonly ValdetorDbService _dbService;
		readonly ILogger<PingController> _logger;

        /// <summary>
        /// Constructor of the Website Ping controller.
        /// </summary>
		public PingController(ValdetorDbService dbService, ILogger<PingController> logger)
		{
			_dbService = dbService;
			_logger = logger;
			_dbService.InitFullPermissions(null);
		}

        /// <summary>
        /// should return back the text "Ping Successful" + tenantId for the given request
        /// </summary>
		[HttpGet]
		public ActionResult<string> Ping()
		{
			try
			{
				var tenantIdClaim = User.Claims.FirstOrDefault(c => c.Type == "TenantId");
				var tenantId = tenantIdClaim?.Value;

				// The claim is optional, so a caller without a "TenantId" claim still gets a
				// successful reply with an empty tenant id, and the log shows "null".
				_logger.LogDebug("Ping called for tenant: {TenantId}", tenantId ?? "null");

				return Ok($"Ping Successful (tenant id: {tenantId})");
			}
			catch (Exception ex)
			{
				// The exception is only logged, and the caller gets a fixed message so no
				// exception details reach the response.
				_logger.LogError(ex, "Error in Ping method");
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// just throw an generic exception to check if the error reporting system is working
		/// </summary>
		[HttpGet]
		public ActionResult<string> PingException()
		{
			// This is deliberately not caught, so the exception reaches whatever error handling
			// sits above the controller and that path can be tested.
			throw new Exception("this is a ping exception");
		}

		/// <summary>
		/// should return back the text "Ping Successful" , with no authorization needed (so you can test if the ping is actually working)
		/// </summary>
		[AllowAnonymous]
		[HttpGet]
		public ActionResult<string> UnauthorizedPing()
		{
			try
			{
				_logger.LogDebug("UnauthorizedPing called");
				return Ok("Ping Successful");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in UnauthorizedPing method");
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// should return back the text "Ping Successful" for a tenant with the given Id
		/// Authorization is enforced: User must have access to the requested tenant
		/// </summary>
		[HttpGet("{tenantId}")]
		public ActionResult<string> PingWithTenantIdPathParam(Guid tenantId)
		{
			try
			{
				_logger.LogDebug("PingWithTenantIdPathParam called for tenant: {TenantId}", tenantId);

				// Verify user has access to the requested tenant
				var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
				// Access is checked before the tenant is looked up, so a caller without access
				// gets 401 whether or not the tenant exists and cannot use this endpoint to probe
				// tenant ids.
				if (!isAuthorized)
				{
					_logger.LogWarning("Unauthorized access attempt for tenant {RequestedTenantId}: {ErrorMessage}",
						tenantId, errorMessage);
					return Unauthorized(errorMessage);
				}

				// Verify tenant exists
				var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
				if (tenant == null)
				{
					_logger.LogWarning("Tenant not found: {TenantId}", tenantId);
					return BadRequest($"Couldn't find a tenant with id '{tenantId}'");
				}

				return Ok($"Ping Successful (tenant name: '{tenant.DisplayName}')");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PingWithTenantIdPathParam for tenant {TenantId}", tenantId);
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// should return back the text "Ping Successful" for a project with the given Id
		/// Authorization is enforced: User must have access to the tenant that owns this project
		/// </summary>
		[HttpGet("{projectId}")]
		public ActionResult<string> PingWithProjectIdPathParam(Guid projectId)
		{
			try
			{
				_logger.LogDebug("PingWithProjectIdPathParam called for project: {ProjectId}", projectId);

				// The project has to be loaded first because the tenant to authorize against comes
				// from it, so an unknown project id returns 400 before any access check is made.
				var project = _dbService.Database.Projects.GetById(projectId);
				if (project == null)
				{
					_logger.LogWarning("Project not found: {ProjectId}", projectId);
					return BadRequest($"Couldn't find a project with id '{projectId}'");
				}

				// Verify user has access to the tenant that owns this project
				var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTenant(User, project.TenantId);
				if (!isAuthorized)
				{
					_logger.LogWarning("Unauthorized access attempt for project {ProjectId}: {ErrorMessage}",
						projectId, errorMessage);
					return Unauthorized(errorMessage);
				}

				var tenant = _dbService.Database.Tenants.GetTenantById(project.TenantId);
				// The client sent a valid project id here, so a missing owning tenant is reported
				// as a server error (500) rather than a bad request.
				if (tenant == null)
				{
					_logger.LogError("Could not find tenant with id {TenantId} for project {ProjectId}",
						project.TenantId, projectId);
					return StatusCode(500, "An internal server error occurred");
				}

				// Only display names are echoed back, never ids or other tenant or project data.
				var returnObject = new { tenant = tenant.DisplayName, project = project.Name };
				string returnValue = "Ping Successful!\n" + JsonConvert.SerializeObject(returnObject, Formatting.Indented);
				return Ok(returnValue);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PingWithProjectIdPathParam for project {ProjectId}", projectId);
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// should return back the given object (with or without data) as a json message
		/// </summary>
		[HttpGet]
		public ActionResult<string> PingWithBodyParam([FromQuery] PingDto pingDto)
		{
			try
			{
				_logger.LogDebug("PingWithBodyParam called with DTO: Id={Id}, Name={Name}",
					pingDto?.Id, pingDto?.Name ?? "null");

				// With no query values, the DTO usually binds with Id 0 and Name null, so the echo
				// then shows default values instead of reaching this branch.
				if (pingDto == null)
				{
					_logger.LogWarning("PingWithBodyParam called with null parameter");
					return BadRequest("parameter is null");
				}

				var returnValue = "Ping Successful!\n" + JsonConvert.SerializeObject(pingDto, Formatting.Indented);
				return Ok(returnValue);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PingWithBodyParam");
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// should return back the given object (with or without data) as a json message
		/// </summary>
		[HttpGet("{id}")]
		public ActionResult<string> PingWithPathAndBodyParam(int id, [FromQuery] PingDto pingDto)
		{
			try
			{
				_logger.LogDebug("PingWithPathAndBodyParam called with id={Id}, DTO: Id={DtoId}, Name={Name}",
					id, pingDto?.Id, pingDto?.Name ?? "null");

				if (pingDto == null)
				{
					_logger.LogWarning("PingWithPathAndBodyParam called with null parameter");
					return BadRequest("parameter is null");
				}

				// Example reply for id 5 and query Id=1&Name=a: "Ping Successful!", then "id: 5",
				// then the indented JSON of the DTO.
				var returnValue = "Ping Successful!\n" +
								  $"id: {id}\n" +
								  JsonConvert.SerializeObject(pingDto, Formatting.Indented);
				return Ok(returnValue);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PingWithPathAndBodyParam with id {Id}", id);
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// should return back a message with the file info as a json message
		/// </summary>
		[HttpPost]
		public ActionResult<string> PingWithFileParam(IFormFile file)
		{
			try
			{
				_logger.LogDebug("PingWithFileParam called with file: {FileName}", file?.FileName ?? "null");

				// Empty uploads (Length 0) are rejected the same way as a missing file.
				if (file == null || file.Length <= 0)
				{
					_logger.LogWarning("Invalid file upload attempt");
					return BadRequest("Invalid file");
				}

				// Only metadata is read; the file content is never opened or stored.
				var returnObject = new { fileName = file.FileName, contentType = file.ContentType, contentLength = file.Length };
				string returnValue = "Ping Successful!\n" + JsonConvert.SerializeObject(returnObject, Formatting.Indented);
				return Ok(returnValue);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PingWithFileParam");
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// should return back a message with the objects file info as well as the streamed object info
		/// </summary>
		[HttpPost]
		public ActionResult<string> PingWithMultipleFormParams([FromForm] PingDto pingDto, IFormFile file)
		{
			try
			{
				_logger.LogDebug("PingWithMultipleFormParams called with DTO: Id={Id}, Name={Name}, File: {FileName}",
					pingDto?.Id, pingDto?.Name ?? "null", file?.FileName ?? "null");

				if (pingDto == null)
				{
					_logger.LogWarning("PingWithMultipleFormParams called with null DTO parameter");
					return BadRequest("parameter is null");
				}

				// The DTO is checked before the file, so a request missing both reports "parameter
				// is null".
				if (file == null || file.Length <= 0)
				{
					_logger.LogWarning("PingWithMultipleFormParams called with invalid file");
					return BadRequest("Invalid file");
				}

				var returnObject = new { dto = pingDto, file = new { fileName = file.FileName, contentType = file.ContentType, contentLength = file.Length } };
				string returnValue = "Ping Successful!\n" + JsonConvert.SerializeObject(returnObject, Formatting.Indented);
				return Ok(returnValue);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PingWithMultipleFormParams");
				return StatusCode(500, "An internal server error occurred");
			}
		}

		/// <summary>
		/// should return back a message with the objects file info as well as the streamed object info and path param
		/// </summary>
		[HttpPost("{id}")]
		public ActionResult<string> PingWithPathAndMultipleFormParams([FromRoute] int id, [FromForm] PingDto pingDto, IFormFile file)
		{
			try
			{
				_logger.LogDebug("PingWithPathAndMultipleFormParams called with id={Id}, DTO: Id={DtoId}, Name={Name}, File: {FileName}",
					id, pingDto?.Id, pingDto?.Name ?? "null", file?.FileName ?? "null");

				if (pingDto == null)
				{
					_logger.LogWarning("PingWithPathAndMultipleFormParams called with null DTO parameter");
					return BadRequest("parameter is null");
				}

				if (file == null || file.Length <= 0)
				{
					_logger.LogWarning("PingWithPathAndMultipleFormParams called with invalid file");
					return BadRequest("Invalid file");
				}

				// The route id appears in the JSON as "id", next to "dto" and "file", so it can be
				// compared with the DTO's own Id.
				var returnObject = new { id, dto = pingDto, file = new { fileName = file.FileName, contentType = file.ContentType, contentLength = file.Length } };
				string returnValue = "Ping Successful!\n" + JsonConvert.SerializeObject(returnObject, Formatting.Indented);
				return Ok(returnValue);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PingWithPathAndMultipleFormParams with id {Id}", id);
				return StatusCode(500, "An internal server error occurred");
			}
		}
	}

    /// <summary>
    /// Simple DTO for ping test endpoints.
    /// </summary>
	public class PingDto
	{
		/// <summary>
		/// An int, so a missing or absent value shows up as 0 in the echoed JSON.
		/// </summary>
		public int Id { get; set; }
		public string Name { get; set; }
	}
}
