/*
 * Exposes a tenant-scoped search API: an anonymous ping, an authorized ping, and a search action
 * that forwards the query to SearchService. The constructor calls a permission initializer on both
 * injected services before any action runs. Search checks tenant access, rejects short queries,
 * parses the optional type filter and maps service exceptions to HTTP 400 or 500 responses.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.Search;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Website.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// The tenant GUID comes from the route; every action except unauthorized-ping checks the
    /// caller against it.
    /// </summary>
    [Route("api/{tenantId}/[controller]")]
    [RequestSizeLimit(1073741824)] // 1 GB request size limit for search operations
    public class SearchController : PublicApiControllerBase
    {
        private readonly ValdetorDbService _dbService;
        private readonly SearchService _searchService;

        public SearchController(
            ValdetorDbService dbService,
            SearchService searchService)
        {
            // A null service from dependency injection fails construction here, so the fields are
            // never null.
            ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
            ArgumentNullException.ThrowIfNull(searchService, nameof(searchService));

            _dbService = dbService;
            // Each service is initialized once per controller instance, right after it is stored.
            _dbService.InitFullPermissions();
            _searchService = searchService;
            _searchService.InitializeFullPermissions();
        }

        //GET /api/{tenantId}/search/unauthorized-ping
        [HttpGet("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            // Carries no tenant check, so it answers without authentication for any tenantId.
            return Ok("Search API Ping Successful");
        }

        //GET: /api/{tenantId}/search/ping
        [HttpGet("ping")]
        public ActionResult<string> Ping([FromRoute] Guid tenantId) 
        {
            var auth = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
            // The helper returns a pair: Item1 is whether access is allowed, and Item2 is the
            // message sent with the 401.
            if (!auth.Item1) return Unauthorized(auth.Item2);

            return Ok($"Ping Successful (tenant id: {tenantId})");
        }

        //GET /api/{tenantId}/search?q=query&entityTypes=user,project,dataset,block,dashboard&projectId=optional&page=1&pageSize=50
        [HttpGet]
        public async Task<ActionResult<SearchResponse>> Search(
            [FromRoute] Guid tenantId,
            [FromQuery] string q,
            [FromQuery] string entityTypes = null,
            [FromQuery] Guid? projectId = null,
            [FromQuery] int page = 1,
            [FromQuery] int pageSize = 50)
        {
            // Authentication check
            var auth = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
            if (!auth.Item1) return Unauthorized(auth.Item2);

            // Validate query length
            if (string.IsNullOrWhiteSpace(q) || q.Length < 2)
            {
                // For example, "a" or "   " is rejected here before the service is called.
                return BadRequest(new { error = "Search query must be at least 2 characters" });
            }

            // Splitting "user, ,project" keeps " " and then trims it, giving
            // ["user","","project"]; a null or empty filter passes null.
            try
            {
                // Parse entity types filter
                var types = string.IsNullOrEmpty(entityTypes)
                    ? null
                    : entityTypes.Split(',', System.StringSplitOptions.RemoveEmptyEntries)
                                 .Select(t => t.Trim())
                                 .ToArray();

                // Page and pageSize are passed on unchecked, so range rules belong to
                // SearchService.
                var result = await _searchService.SearchAsync(tenantId, q, types, projectId, page, pageSize);
                return Ok(result);
            }
            catch (ArgumentException ex)
            {
                // The service's ArgumentException message is returned to the client as a 400.
                return BadRequest(new { error = ex.Message });
            }
            catch (Exception ex)
            {
                SuperLogging.Log.Error(ex, $"An exception occurred in '{System.Reflection.MethodInfo.GetCurrentMethod()?.Name}'");
                // Any other failure is logged and answered with a generic 500, so no exception
                // details reach the client.
                return StatusCode(500, "An internal server error occurred.");
            }
        }
    }
}
