/*
 * Exposes three routes under api/run-copilot-notebook that always answer with a fixed result. The
 * two POST routes return Success true with empty OutputText and no error, and the GET route
 * returns an empty list. None of them reads the bound request values.
 */
using Microsoft.AspNetCore.Mvc;

namespace valdetor.Studio.Website.Controllers.API;

/// <summary>
/// The route is fixed and carries no tenant or project segment, unlike RenderController.
/// </summary>
[Route("api/run-copilot-notebook")]
[ApiController]
public class RunCopilotNotebookController : ControllerBase
{
    [HttpPost("run-notebook-template")]
    public async Task<ActionResult<RunCopilotNotebookResultDto>> RunNotebookTemplate(
        [FromBody] RunCopilotNotebookTemplateRequestDto request)
    {
        return Ok(new RunCopilotNotebookResultDto
        {
            OutputText = string.Empty,
            Success = true,
            ErrorMessage = null
        });
    }

    [HttpPost("run-notebook")]
    public async Task<ActionResult<RunCopilotNotebookResultDto>> RunNotebook(
        [FromBody] RunCopilotNotebookRequestDto request)
    {
        return Ok(new RunCopilotNotebookResultDto
        {
            OutputText = string.Empty,
            Success = true,
            ErrorMessage = null
        });
    }

    [HttpGet("available-outputs")]
    public async Task<ActionResult<List<AvailableCopilotOutputDto>>> GetAvailableCopilotOutputs(
        [FromQuery] Guid datasetId,
        [FromQuery] Guid? investigationId)
    {
        return Ok(new List<AvailableCopilotOutputDto>());
    }
}

/// <summary>
/// Identifies the dataset and, optionally, the investigation and notebook template for a template
/// run.
/// </summary>
public class RunCopilotNotebookTemplateRequestDto
{
    public Guid ProjectId { get; set; }
    public Guid DatasetId { get; set; }
    public Guid? InvestigationId { get; set; }
    public Guid? NotebookTemplateId { get; set; }
}

public class RunCopilotNotebookRequestDto
{
    public Guid ProjectId { get; set; }
    public Guid DatasetId { get; set; }
    public Guid? InvestigationId { get; set; }
    public Guid NotebookId { get; set; }
}

/// <summary>
/// OutputText defaults to an empty string, so it is never null when left unset.
/// </summary>
public class RunCopilotNotebookResultDto
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string OutputText { get; set; } = string.Empty;
}

/// <summary>
/// Describes one stored output, including an optional NotebookId or NotebookTemplateId and its
/// creation time.
/// </summary>
public class AvailableCopilotOutputDto
{
    public Guid CopilotNotebookRunId { get; set; }
    public Guid? NotebookId { get; set; }
    public Guid? NotebookTemplateId { get; set; }
    public Guid? InvestigationId { get; set; }
    public DateTime DateCreated { get; set; }
    public string? Notes { get; set; }
    public string OutputText { get; set; } = string.Empty;
}
