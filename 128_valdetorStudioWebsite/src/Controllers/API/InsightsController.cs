/*
 * Serves Insights report data for one tenant and project, read from investigations in the
 * project's folder named Insights. Each data endpoint runs the same area authorization check,
 * finds that folder, keeps the investigations whose folder id matches, can narrow them by dataset,
 * and parses each investigation's stored section JSON. The JSON endpoints map the parsed sections
 * to return objects, either all of them with a status summary or the first match for one type. The
 * HTML endpoint passes them to a report generator and turns every failure into an error page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StudioApiHelpers = valdetor.Studio.Api.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.Insights;
using valdetor.Studio.ActionSteps.Insights;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// API controller for accessing Insights report data from investigation folders.
    /// </summary>
    [Route("api/{tenantId}/{projectId}/[controller]")]
    public class InsightsController : PublicApiControllerBase
    {
        /// <summary>
        /// Injected per controller instance and set up in the constructor before any action runs;
        /// every endpoint except the ping passes it to the authorization helper, and the data
        /// endpoints query the database through it.
        /// </summary>
        private readonly ValdetorDbService _dbService;
        /// <summary>
        /// Folder name looked up per project; every data endpoint stops with a not-found result
        /// when no folder with this name exists.
        /// </summary>
        private const string InsightsFolderName = "Insights";

        /// <summary>
        /// Constructor to initialize the database service.
        /// </summary>
        public InsightsController(ValdetorDbService dbService)
        {
            // Fails at construction on a missing service, so a null reference cannot surface later
            // inside an action.
            ArgumentNullException.ThrowIfNull(dbService);
            _dbService = dbService;
            // Runs once per construction, so the service is already set up when any action queries
            // the database.
            _dbService.InitFullPermissions(null);
        }

        /// <summary>
        /// Simple endpoint to verify the API is responding.
        /// </summary>
        [HttpGet("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            // Does no authorization or database work, so it answers even when those would fail.
            return Ok("Insights API Ping Successful");
        }

        /// <summary>
        /// Get all Insights sections for a project.
        /// </summary>
        /// <param name="tenantId">The tenant containing the project.</param>
        /// <param name="projectId">The project to get Insights data for.</param>
        /// <param name="datasetId">Optional dataset ID to filter results.</param>
        /// <returns>Insights report with all sections data.</returns>
        [HttpGet]
        public ActionResult<InsightsReportReturn> GetInsightsReport([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromQuery] Guid? datasetId = null)
        {
            // The helper returns a pair: Item1 says whether the caller may access this tenant and
            // project, and Item2 is the message sent as the 401 body when it is false.
            var authorized = StudioApiHelpers.AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized.Item1)
            {
                return Unauthorized(authorized.Item2);
            }

            // Everything after authorization runs inside this block, so any exception is logged
            // and answered with a generic 500 that carries no details.
            try
            {
                // Find the Insights folder
                var insightsFolder = _dbService.Database.InvestigationFolders.GetByName(projectId, InsightsFolderName);
                if (insightsFolder == null)
                {
                    return NotFound(new { message = "No Insights folder found. Generate an Insights Report first." });
                }

                // Get all investigations in the Insights folder
                var investigations = _dbService.Database.Investigations.GetAllInvestigations(projectId);
                // Loads every investigation of the project and filters in memory by folder id;
                // investigations in other folders of the project are ignored.
                var insightsInvestigations = investigations
                    .Where(i => i.InvestigationFolderId == insightsFolder.InvestigationFolderId)
                    .ToList();

                // Checked before the dataset filter, so a project with no Insights investigations
                // at all gets the general message rather than the dataset-specific one.
                if (insightsInvestigations.Count == 0)
                {
                    return NotFound(new { message = "No Insights data found. Generate an Insights Report first." });
                }

                // Filter by dataset if specified
                if (datasetId.HasValue)
                {
                    insightsInvestigations = insightsInvestigations
                        .Where(i => i.DatasetId == datasetId.Value)
                        .ToList();

                    // A dataset filter that removes every investigation gets its own message
                    // naming the requested dataset id.
                    if (insightsInvestigations.Count == 0)
                    {
                        return NotFound(new { message = $"No Insights data found for dataset {datasetId.Value}" });
                    }
                }

                // Get project info
                var project = _dbService.Database.Projects.GetById(projectId);
                // Dataset details come from the first remaining investigation; without a datasetId
                // filter, investigations from several datasets can remain and only the first one's
                // dataset is reported.
                var firstInvestigation = insightsInvestigations.First();
                // Uses the loaded navigation property when present and otherwise fetches the
                // dataset by id; if both are null the dataset fields in the result fall back
                // below.
                var dataset = firstInvestigation.Dataset
                    ?? _dbService.Database.Datasets.Get(firstInvestigation.DatasetId);

                // Parse sections from investigations
                var sections = new List<InsightsSectionReturn>();
                DateTime? lastGenerated = null;

                foreach (var investigation in insightsInvestigations)
                {
                    // Investigations without section JSON, or whose JSON yields no result, are
                    // skipped and add nothing to the sections list or the completed count.
                    if (string.IsNullOrEmpty(investigation.InsightsSectionJson))
                        continue;

                    var sectionResult = InsightsSectionResult.FromJson(investigation.InsightsSectionJson);
                    if (sectionResult == null)
                        continue;

                    sections.Add(new InsightsSectionReturn
                    {
                        SectionType = sectionResult.SectionType.ToString(),
                        SectionName = sectionResult.SectionName,
                        Status = sectionResult.Status.ToString(),
                        GeneratedDate = sectionResult.GeneratedDate,
                        ErrorMessage = sectionResult.ErrorMessage,
                        InvestigationId = investigation.InvestigationId,
                        Data = sectionResult.NotebookResults
                    });

                    // A default DateTime means the section has no generation time, so it is left
                    // out of the latest-date search; lastGenerated stays null when no section has
                    // one. For example, sections generated at 10:00 and 12:00 give 12:00.
                    if (sectionResult.GeneratedDate != default)
                    {
                        if (lastGenerated == null || sectionResult.GeneratedDate > lastGenerated)
                        {
                            lastGenerated = sectionResult.GeneratedDate;
                        }
                    }
                }

                // Calculate status summary
                var completedSections = sections.Count(s => s.Status == "Complete" || s.Status == "Partial");
                // Sections with status Complete or Partial both count as completed, matched
                // against the enum names as strings. The total is the number of defined sections,
                // not of investigations found: 3 completed of 5 defined gives Partial, 5 of 5
                // gives Complete, and 0 gives NotStarted.
                var totalSections = InsightsSectionDefinition.GetAllSections().Length;

                var overallStatus = completedSections == totalSections
                    ? "Complete"
                    : completedSections > 0
                        ? "Partial"
                        : "NotStarted";

                // DatasetId falls back to Guid.Empty and the names to null when the dataset or
                // project could not be found.
                var result = new InsightsReportReturn
                {
                    ProjectId = projectId,
                    DatasetId = dataset?.DatasetId ?? Guid.Empty,
                    DatasetName = dataset?.DatasetName,
                    ProjectName = project?.Name,
                    LastGeneratedDate = lastGenerated,
                    Status = overallStatus,
                    CompletedSections = completedSections,
                    TotalSections = totalSections,
                    Sections = sections
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                // Logs the exception with the current method's name, read via reflection; the
                // client only receives the generic message.
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get a specific Insights section by type.
        /// </summary>
        /// <param name="tenantId">The tenant containing the project.</param>
        /// <param name="projectId">The project to get Insights data for.</param>
        /// <param name="sectionType">The section type to retrieve.</param>
        /// <param name="datasetId">Optional dataset ID to filter results.</param>
        /// <returns>Individual section data.</returns>
        [HttpGet("{sectionType}")]
        public ActionResult<InsightsSectionReturn> GetInsightsSection(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] string sectionType,
            [FromQuery] Guid? datasetId = null)
        {
            var authorized = StudioApiHelpers.AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized.Item1)
            {
                return Unauthorized(authorized.Item2);
            }

            try
            {
                // Parse section type
                if (!Enum.TryParse<InsightsSectionType>(sectionType, true, out var parsedSectionType))
                {
                    // The parse above ignores case, so any casing of a valid name is accepted; on
                    // failure the response lists every name the enum defines.
                    var validTypes = string.Join(", ", Enum.GetNames<InsightsSectionType>());
                    return BadRequest(new { message = $"Invalid section type: {sectionType}. Valid types: {validTypes}" });
                }

                // Find the Insights folder
                var insightsFolder = _dbService.Database.InvestigationFolders.GetByName(projectId, InsightsFolderName);
                if (insightsFolder == null)
                {
                    return NotFound(new { message = "No Insights folder found. Generate an Insights Report first." });
                }

                // Get all investigations in the Insights folder
                var investigations = _dbService.Database.Investigations.GetAllInvestigations(projectId);
                // Unlike the full report, an empty folder or a dataset filter that removes
                // everything is not answered here; both fall through to the final not-found
                // response.
                var insightsInvestigations = investigations
                    .Where(i => i.InvestigationFolderId == insightsFolder.InvestigationFolderId)
                    .ToList();

                // Filter by dataset if specified
                if (datasetId.HasValue)
                {
                    insightsInvestigations = insightsInvestigations
                        .Where(i => i.DatasetId == datasetId.Value)
                        .ToList();
                }

                // Find the matching section
                foreach (var investigation in insightsInvestigations)
                {
                    if (string.IsNullOrEmpty(investigation.InsightsSectionJson))
                        continue;

                    var sectionResult = InsightsSectionResult.FromJson(investigation.InsightsSectionJson);
                    // The first investigation whose parsed section type matches is returned; later
                    // investigations with the same type are never examined.
                    if (sectionResult == null || sectionResult.SectionType != parsedSectionType)
                        continue;

                    // Found the section
                    var result = new InsightsSectionReturn
                    {
                        SectionType = sectionResult.SectionType.ToString(),
                        SectionName = sectionResult.SectionName,
                        Status = sectionResult.Status.ToString(),
                        GeneratedDate = sectionResult.GeneratedDate,
                        ErrorMessage = sectionResult.ErrorMessage,
                        InvestigationId = investigation.InvestigationId,
                        Data = sectionResult.NotebookResults
                    };

                    return Ok(result);
                }

                // Reached when no remaining investigation has parseable JSON of the requested
                // type, including when the list was empty.
                return NotFound(new { message = $"Section '{sectionType}' not found. Generate an Insights Report first." });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get the list of available Insights section types.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <returns>List of section types with their display names and templates.</returns>
        [HttpGet("section-types")]
        public ActionResult<List<object>> GetSectionTypes([FromRoute] Guid tenantId, [FromRoute] Guid projectId)
        {
            // Only the authorization check uses the database here; the list comes from the section
            // definitions, and tenantId and projectId serve just the access check.
            var authorized = StudioApiHelpers.AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized.Item1)
            {
                return Unauthorized(authorized.Item2);
            }

            // Each definition becomes an anonymous object with camelCase property names, carrying
            // its type name, display name, description and template names.
            var sections = InsightsSectionDefinition.GetAllSections()
                .Select(s => new
                {
                    sectionType = s.SectionType.ToString(),
                    displayName = s.DisplayName,
                    description = s.Description,
                    templateNames = s.TemplateNames
                })
                .ToList();

            return Ok(sections);
        }

        /// <summary>
        /// Get the complete HTML report.
        /// </summary>
        /// <param name="tenantId">The tenant containing the project.</param>
        /// <param name="projectId">The project to get Insights data for.</param>
        /// <param name="datasetId">Optional dataset ID to filter results.</param>
        /// <returns>Complete HTML report.</returns>
        [HttpGet("html")]
        [Produces("text/html")]
        public ActionResult GetInsightsHtml([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromQuery] Guid? datasetId = null)
        {
            // Every outcome of this endpoint, errors included, is returned through Content, which
            // sends status 200, so a browser shows the message as a page; a null helper message
            // becomes 'Access denied'.
            var authorized = StudioApiHelpers.AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized.Item1)
            {
                return Content(GenerateErrorHtml("Unauthorized", authorized.Item2 ?? "Access denied"), "text/html");
            }

            try
            {
                // Find the Insights folder
                var insightsFolder = _dbService.Database.InvestigationFolders.GetByName(projectId, InsightsFolderName);
                if (insightsFolder == null)
                {
                    return Content(GenerateErrorHtml("Not Found", "No Insights folder found. Generate an Insights Report first."), "text/html");
                }

                // Get all investigations in the Insights folder
                var investigations = _dbService.Database.Investigations.GetAllInvestigations(projectId);
                var insightsInvestigations = investigations
                    .Where(i => i.InvestigationFolderId == insightsFolder.InvestigationFolderId)
                    .ToList();

                if (insightsInvestigations.Count == 0)
                {
                    return Content(GenerateErrorHtml("Not Found", "No Insights data found. Generate an Insights Report first."), "text/html");
                }

                // Filter by dataset if specified
                if (datasetId.HasValue)
                {
                    insightsInvestigations = insightsInvestigations
                        .Where(i => i.DatasetId == datasetId.Value)
                        .ToList();

                    if (insightsInvestigations.Count == 0)
                    {
                        return Content(GenerateErrorHtml("Not Found", $"No Insights data found for dataset {datasetId.Value}"), "text/html");
                    }
                }

                // Get project and dataset info
                var project = _dbService.Database.Projects.GetById(projectId);
                var firstInvestigation = insightsInvestigations.First();
                var dataset = firstInvestigation.Dataset
                    ?? _dbService.Database.Datasets.Get(firstInvestigation.DatasetId);

                // Parse sections
                var sections = new List<InsightsSectionResult>();
                // Unlike the JSON report, parsed sections are kept whole and passed to the
                // generator as they are.
                foreach (var investigation in insightsInvestigations)
                {
                    if (string.IsNullOrEmpty(investigation.InsightsSectionJson))
                        continue;

                    var sectionResult = InsightsSectionResult.FromJson(investigation.InsightsSectionJson);
                    if (sectionResult != null)
                    {
                        sections.Add(sectionResult);
                    }
                }

                // Investigations can exist while none holds parseable section JSON; that case gets
                // a not-found page here, while the JSON report returns an empty section list.
                if (sections.Count == 0)
                {
                    return Content(GenerateErrorHtml("Not Found", "No completed Insights sections found."), "text/html");
                }

                // Generate HTML report
                var webBaseUrl = $"{Request.Scheme}://{Request.Host}";

                // The base URL is rebuilt from the current request's scheme and host. Missing
                // names fall back to placeholder text, the report date is the current UTC time
                // rather than the sections' own dates, and the report type is always User.
                var generator = new InsightsHtmlReportGenerator(
                    datasetName: dataset?.DatasetName ?? "Unknown Dataset",
                    projectName: project?.Name ?? "Unknown Project",
                    baseUrl: webBaseUrl,
                    generatedDate: DateTime.UtcNow,
                    reportType: InsightsReportType.User,
                    tenantId: tenantId  // Static HTML - the generator embeds charts as images, no JavaScript
                );

                // The generator receives every parsed section, whatever its status, in
                // investigation order.
                var html = generator.GenerateHtmlReport(sections);

                return Content(html, "text/html");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
                // Exceptions are logged and still returned as an HTML page rather than a 500
                // status.
                return Content(GenerateErrorHtml("Error", "An internal server error occurred."), "text/html");
            }
        }

        /// <summary>
        /// Builds a standalone error page with inline styles; the doubled braces in this verbatim
        /// interpolated string produce literal CSS braces, while single braces insert the title,
        /// used both in the tab title and the heading, and the message.
        /// </summary>
        private static string GenerateErrorHtml(string title, string message)
        {
            return $@"<!DOCTYPE html>
<html>
<head>
    <title>{title} - Insights Report</title>
    <style>
        body {{ font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; margin: 40px; background: #f5f5f5; }}
        .error-box {{ background: white; border-radius: 8px; padding: 40px; max-width: 600px; margin: 0 auto; box-shadow: 0 2px 4px rgba(0,0,0,0.1); }}
        h1 {{ color: #d32f2f; margin-top: 0; }}
        p {{ color: #666; line-height: 1.6; }}
    </style>
</head>
<body>
    <div class=""error-box"">
        <h1>{title}</h1>
        <p>{message}</p>
    </div>
</body>
</html>";
        }
    }
}
