/*
 * Exposes HTTP endpoints under a notebook's filters route that create or replace typed filter
 * blocks, each turning its request DTO into an engine configuration string via FilterMappers and
 * passing it, with an interpolated title text, to shared create and replace routines. Private
 * helpers build ProblemDetails bodies for 400, 404, 409, 415 and 500 replies, all carrying the
 * request trace identifier so a client report can be matched to server log lines. Semantic
 * validation loads the dataset's log from ValdetorCache and asks the engine filter to validate and
 * suggest, falling back to the caller's configuration whenever a step fails. Route constraints
 * require every id segment to be a GUID, so a malformed id never reaches these actions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;

namespace valdetor.Studio.Website.Controllers.API.Filters;

/// <summary>
/// API surface for managing Filter blocks against a Notebook.
/// </summary>
[Route("api/{tenantId:guid}/{projectId:guid}/notebooks/{notebookId:guid}/filters")]
public partial class FiltersController : PublicApiControllerBase
{
    private readonly ValdetorDbService _dbService;
    private readonly NotebookService _notebookService;
    private readonly BlockService _blockService;
    /// <summary>
    /// _viewFactory supplies the list of view mappers that ShouldAutoTitle searches by operator
    /// name.
    /// </summary>
    private readonly ValdetorViewFactory _viewFactory;

    public FiltersController(
        ValdetorDbService dbService,
        NotebookService notebookService,
        BlockService blockService,
        ValdetorViewFactory viewFactory)
    {
        // The null checks run before any field is stored, so a missing service registration fails
        // when the controller is built instead of as a NullReferenceException in the middle of a
        // request.
        ArgumentNullException.ThrowIfNull(dbService);
        ArgumentNullException.ThrowIfNull(notebookService);
        ArgumentNullException.ThrowIfNull(blockService);
        ArgumentNullException.ThrowIfNull(viewFactory);

        _dbService = dbService;

        // Bypass per-user permission checks.
        _dbService.InitFullPermissions((string?)null);

        _notebookService = notebookService;
        _blockService = blockService;
        _viewFactory = viewFactory;
    }

    // -------------------------------------------------------------------
    // Error helpers — build the ProblemDetails envelope returned by the API.
    // -------------------------------------------------------------------

    private ProblemDetails LogAndBuild500(
        Exception ex,
        string operation,
        Guid? tenantId = null,
        Guid? projectId = null,
        Guid? notebookId = null,
        Guid? blockId = null,
        string? filterTypeSlug = null)
    {
        // A 500 needs an id that appears both in the log line and in the response body, so a fresh
        // GUID is generated when there is no HttpContext; the other builders fall back to an empty
        // string instead.
        var traceId = HttpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();
        Log.Error(
            ex,
            "Filter API 500. Operation={Operation} TraceId={TraceId} TenantId={TenantId} ProjectId={ProjectId} " +
            "NotebookId={NotebookId} BlockId={BlockId} FilterType={FilterType}",
            operation, traceId, tenantId, projectId, notebookId, blockId, filterTypeSlug);

        // Detail points to the logs rather than carrying ex.Message, so the exception text is
        // written only to the server log.
        var problem = new ProblemDetails
        {
            Status = 500,
            Title = "Internal server error",
            Detail = $"See server logs. traceId={traceId}",
            Instance = HttpContext?.Request.Path.ToString(),
        };
        problem.Extensions["traceId"] = traceId;
        problem.Extensions["operation"] = operation;
        return problem;
    }

    private ProblemDetails Build404(string entity, Guid id)
    {
        var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
        var problem = new ProblemDetails
        {
            Status = 404,
            Title = $"{entity} not found",
            Detail = $"{entity} with id {id} does not exist or is not accessible under this project.",
            Instance = HttpContext?.Request.Path.ToString(),
        };
        problem.Extensions["traceId"] = traceId;
        problem.Extensions["entity"] = entity;
        // The id is stored as the Guid value itself, matching the id that appears formatted inside
        // Detail.
        problem.Extensions["id"] = id;
        return problem;
    }

    /// <summary>
    /// expected and actual are operator names kept apart from the route slug; Detail shows only
    /// actual and the slug, while expected appears only in the extensions.
    /// </summary>
    private ProblemDetails Build409FilterTypeMismatch(Guid blockId, string expected, string actual, string filterTypeSlug)
    {
        var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
        var problem = new ProblemDetails
        {
            Status = 409,
            Title = "Filter type mismatch",
            Detail = $"Block {blockId} is a '{actual}' filter; it cannot be updated via the '{filterTypeSlug}' endpoint.",
            Instance = HttpContext?.Request.Path.ToString(),
        };
        problem.Extensions["traceId"] = traceId;
        problem.Extensions["code"] = "FILTER_TYPE_MISMATCH";
        problem.Extensions["expected"] = expected;
        problem.Extensions["actual"] = actual;
        problem.Extensions["blockId"] = blockId;
        return problem;
    }

    private ProblemDetails Build400(string title, string detail, string? code = null)
    {
        var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
        var problem = new ProblemDetails
        {
            Status = 400,
            Title = title,
            Detail = detail,
            Instance = HttpContext?.Request.Path.ToString(),
        };
        problem.Extensions["traceId"] = traceId;
        // The code extension is added only when one is given, so a 400 without a code carries just
        // traceId in its extensions.
        if (code != null)
        {
            problem.Extensions["code"] = code;
        }
        return problem;
    }

    private ProblemDetails Build415UnsupportedFilterType(Guid blockId, string operatorName)
    {
        var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
        // The doubled braces in Detail make the interpolated string emit literal {tenantId},
        // {projectId} and {blockId} placeholders; only the single-braced blockId at the start is
        // filled in.
        var problem = new ProblemDetails
        {
            Status = 415,
            Title = "Unsupported filter type",
            Detail = $"Block '{blockId}' is a '{operatorName}' filter, which does not yet have a typed endpoint. Use GET /api/{{tenantId}}/{{projectId}}/block/{{blockId}} for the untyped view.",
            Instance = HttpContext?.Request.Path.ToString(),
        };
        problem.Extensions["traceId"] = traceId;
        problem.Extensions["code"] = "UNSUPPORTED_FILTER_TYPE";
        problem.Extensions["blockId"] = blockId;
        problem.Extensions["operatorName"] = operatorName;
        return problem;
    }

    /// <summary>
    /// Returns true when the filter's <see cref="ValdetorViewMapper"/> has auto-title
    /// enabled AND the caller did not supply an explicit title.
    /// </summary>
    private bool ShouldAutoTitle(string operatorName, string? callerSuppliedTitle)
    {
        // Any non-blank caller title wins; a title of only spaces counts as not supplied and may
        // still be replaced by an automatic one.
        if (!string.IsNullOrWhiteSpace(callerSuppliedTitle))
        {
            return false;
        }

        // Matching is ordinal and case-sensitive; if several mappers share the operator name the
        // first one decides, and when none matches the null-conditional yields false.
        var mapper = _viewFactory.ViewMapperList
            .FirstOrDefault(m => string.Equals(m.OperatorName, operatorName, StringComparison.Ordinal));
        return mapper?.AutoTitleEnabled == true;
    }

    /// <summary>
    /// Runs <c>Filter.ValidateAndSuggest(caseView)</c> against the notebook's dataset
    /// when one can be loaded. Returns the outcome tuple:
    /// <list type="bullet">
    ///   <item><c>Valid = true</c>, <c>ProblemDetails = null</c>,
    ///   <c>EffectiveConfiguration = null if the caller's configuration is used
    ///   unchanged, else the configuration to save</c>, <c>CorrectionsApplied</c>
    ///   populated when the engine made changes.</item>
    ///   <item><c>Valid = false</c>, <c>ProblemDetails</c> populated → caller returns 422.</item>
    /// </list>
    ///
    /// Best-effort: if the dataset or cache is unavailable, falls back to the
    /// caller's configuration without running semantic validation. For
    /// FilterFollows without AttributeName the activity column is pre-filled
    /// before running validation.
    /// </summary>
    private async Task<(bool Valid, FilterValidationProblemDto? ProblemDetails, string? EffectiveConfiguration, string[] CorrectionsApplied)>
        ValidateFilterSemanticsAsync(string operatorName, string configuration, Guid datasetId, string filterTypeSlug)
    {
        // Every step that fails on missing or unreadable data returns Valid true with a null
        // configuration, so the caller saves its own configuration unchecked; only an error
        // reported by the engine produces Valid false.
        SuperLog? log;
        try
        {
            log = await ValdetorCache.GetOrLoadLogAsync(datasetId);
        }
        catch (Exception ex)
        {
            Log.Warning(ex,
                "Filter API: semantic validation skipped — dataset log load failed. " +
                "DatasetId={DatasetId} Operator={OperatorName}",
                datasetId, operatorName);
            return (Valid: true, null, null, Array.Empty<string>());
        }

        // A log that loaded but has no CaseView is treated the same as an unavailable dataset.
        var caseView = log?.CaseView;
        if (caseView == null)
        {
            return (Valid: true, null, null, Array.Empty<string>());
        }

        IFilter? filter;
        try
        {
            // An unknown operator name yields null, and validation is skipped rather than the
            // request being rejected.
            filter = FilterBlock.CreateFilterFromOperatorName(operatorName);
            if (filter == null)
            {
                return (Valid: true, null, null, Array.Empty<string>());
            }

            // LoadSettingsFromText sits in the same try, so a configuration the filter cannot
            // parse also passes through without semantic validation.
            filter.LoadSettingsFromText(configuration);
        }
        catch (Exception ex)
        {
            Log.Warning(ex,
                "Filter API: semantic validation skipped — filter config parse failed. " +
                "Operator={OperatorName}",
                operatorName);
            return (Valid: true, null, null, Array.Empty<string>());
        }

        // Pre-fill safe defaults so Save succeeds without a round-trip. Today only
        // FilterFollows needs this: when its AttributeName is empty, the process
        // activity column is used.
        var defaultsPrefilled = false;
        // Example: a FilterFollows configuration with an empty AttributeName, on a dataset whose
        // event table names its activity column "Activity", gets AttributeName set to "Activity",
        // and defaultsPrefilled records that the configuration to save must now be re-serialized
        // from the filter.
        if (filter is FilterFollows followsFilter && string.IsNullOrEmpty(followsFilter.AttributeName))
        {
            var activityColumn = caseView.Log?.EventTable?.ActivityColumnName;
            // When the dataset has no activity column name, the field stays empty and
            // defaultsPrefilled stays false.
            if (!string.IsNullOrEmpty(activityColumn))
            {
                followsFilter.AttributeName = activityColumn!;
                defaultsPrefilled = true;
            }
        }

        // Skip semantic validation for a FilterAttribute with CompareMethod=IsOneOf (values picked from a list).
        if (filter is FilterAttribute selectValueAttributeFilter
            && selectValueAttributeFilter.CompareMethod == CompareMethodEnum.IsOneOf)
        {
            // Returning here means ValidateAndSuggest never runs for IsOneOf; the configuration is
            // re-serialized only when a default was prefilled, otherwise null keeps the caller's
            // text.
            return (Valid: true, null, defaultsPrefilled ? filter.SaveSettingsToString() : null, Array.Empty<string>());
        }

        // Validation is best-effort — never let a filter exception surface as an
        // opaque 500.
        ValidationAndSuggestionReturn suggestion;
        try
        {
            suggestion = filter.ValidateAndSuggest(caseView);
        }
        catch (Exception ex)
        {
            Log.Warning(ex,
                "Filter API: semantic validation skipped — ValidateAndSuggest threw. " +
                "Operator={OperatorName}",
                operatorName);
            return (Valid: true, null, null, Array.Empty<string>());
        }

        // Neutral: the engine saw no problem. Use the effective configuration —
        // either the prefilled defaults or the caller's original config unchanged.
        if (suggestion.ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.Success)
        {
            return (Valid: true, null, defaultsPrefilled ? filter.SaveSettingsToString() : null, Array.Empty<string>());
        }

        if (suggestion.HasError)
        {
            // The engine's single error becomes one issue with an empty Field; Code is the enum
            // member name of the result, and a null ErrorMessage is replaced by a generic message.
            var dto = new FilterValidationProblemDto
            {
                FilterType = filterTypeSlug,
                Issues = new[]
                {
                    new FilterValidationIssue
                    {
                        Field = string.Empty,
                        Code = suggestion.ValidationAndSuggestionResult.ToString(),
                        Message = suggestion.ErrorMessage ?? "Semantic validation failed.",
                    },
                },
            };
            return (Valid: false, dto, null, Array.Empty<string>());
        }

        // The engine rewrote the configuration; save the rewritten config.
        var corrections = suggestion.ChangedList?.ToArray() ?? Array.Empty<string>();
        string? effectiveConfig = null;
        if (corrections.Length > 0 && !string.IsNullOrWhiteSpace(suggestion.SuggestedOperatorSettings))
        {
            effectiveConfig = suggestion.SuggestedOperatorSettings;
        }

        // Fall back to the prefilled safe defaults when the engine did not
        // re-write anything.
        if (effectiveConfig == null && defaultsPrefilled)
        {
            // A serialization failure is swallowed so the request still goes ahead with the
            // caller's configuration.
            try
            {
                effectiveConfig = filter.SaveSettingsToString();
            }
            catch
            {
                // fall through to return null, caller's config is used as-is
            }
        }

        // corrections is returned even when effectiveConfig is null, for example when ChangedList
        // has entries but the suggested settings are blank.
        return (Valid: true, null, effectiveConfig, corrections);
    }

    /// <summary>
    /// Resolves the English title sentence for a filter block: the block's
    /// <c>OperatorToEnglish()</c> when it yields text, otherwise the filter's
    /// <c>ToEnglish</c> against the notebook's dataset.
    /// </summary>
    private async Task<string> ComputeEnglishTitleAsync(BaseBlock block, ValdetorNotebook notebook)
    {
        // The block's own text is tried first and is also the value returned by every fallback
        // below, so the result can be blank when no other source yields text.
        var english = block.OperatorToEnglish();
        if (!string.IsNullOrWhiteSpace(english))
        {
            return english;
        }

        if (block is not FilterBlock filterBlock || filterBlock.Filter == null || notebook == null)
        {
            return english;
        }

        // A notebook without an Investigation or DatasetId has no dataset against which to
        // describe the filter.
        var datasetId = notebook.Investigation?.DatasetId;
        if (datasetId == null)
        {
            return english;
        }

        // This load is not wrapped in a try, so an exception from the cache propagates out of this
        // method, unlike the same load in ValidateFilterSemanticsAsync.
        SuperLog? log = await ValdetorCache.GetOrLoadLogAsync(datasetId.Value);

        var caseView = log?.CaseView;
        if (caseView == null)
        {
            return english;
        }

        try
        {
            return filterBlock.Filter.ToEnglish(caseView);
        }
        catch
        {
            // ToEnglish is best-effort; never fail on a translation error.
            return english;
        }
    }

    /// <summary>Create a new FilterActivityMoreThan block in the notebook.</summary>
    [HttpPost("activity-more-than")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityMoreThanDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<FilterBlockResponseDto<FilterActivityMoreThanDto>>> CreateActivityMoreThan(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterActivityMoreThanDto dto)
    {
        // Passes the route slug, the engine operator name, the configuration built by
        // FilterMappers, the DTO, the caller title, an interpolated title text, the description
        // and the insertion anchor to CreateTypedFilter. Example: ActivityValue Pay and
        // MoreThanCount 3 give the text Activity 'Pay' more than 3.
        return CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "activity-more-than",
            "FilterActivityMoreThan",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Activity '{dto.ActivityValue}' more than {dto.MoreThanCount}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>Replace the configuration of an existing FilterActivityMoreThan block.</summary>
    [HttpPut("activity-more-than/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityMoreThanDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<FilterBlockResponseDto<FilterActivityMoreThanDto>>> UpdateActivityMoreThan(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterActivityMoreThanDto dto)
    {
        // Takes the same arguments as the create action, except that blockId from the route
        // replaces InsertAfterBlockId; the title template is identical, so a change to one
        // template needs the same change in the other to keep created and replaced blocks titled
        // alike.
        return ReplaceFilterConfiguration(
            tenantId,
            projectId,
            notebookId,
            blockId,
            "activity-more-than",
            "FilterActivityMoreThan",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Activity '{dto.ActivityValue}' more than {dto.MoreThanCount}",
            dto.BlockDescription);
    }

    /// <summary>Create a new FilterFollows block in the notebook.</summary>
    [HttpPost("follows")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterFollowsDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<FilterBlockResponseDto<FilterFollowsDto>>> CreateFollows(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterFollowsDto dto)
    {
        // Example: ActivityFollows B, a FollowMethod value M and ActivityFirst A give the text 'B'
        // M 'A', with FollowMethod formatted by string interpolation.
        return CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "follows",
            "FilterFollows",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"'{dto.ActivityFollows}' {dto.FollowMethod} '{dto.ActivityFirst}'",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>Replace the configuration of an existing FilterFollows block.</summary>
    [HttpPut("follows/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterFollowsDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<FilterBlockResponseDto<FilterFollowsDto>>> UpdateFollows(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterFollowsDto dto)
    {
        // Repeats the slug, operator name and title template of CreateFollows; only the route
        // blockId and the absent insertion anchor differ.
        return ReplaceFilterConfiguration(
            tenantId,
            projectId,
            notebookId,
            blockId,
            "follows",
            "FilterFollows",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"'{dto.ActivityFollows}' {dto.FollowMethod} '{dto.ActivityFirst}'",
            dto.BlockDescription);
    }

    /// <summary>Create a new FilterTimeBetweenActivities block in the notebook.</summary>
    [HttpPost("time-between-activities")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterTimeBetweenActivitiesDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<FilterBlockResponseDto<FilterTimeBetweenActivitiesDto>>> CreateTimeBetweenActivities(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterTimeBetweenActivitiesDto dto)
    {
        // The duration value and unit are joined with no space between them, so DurationValue 5
        // and DurationUnit h end the text with 5h, and CompareMethod is inserted in its string
        // form before them.
        return CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "time-between-activities",
            "FilterTimeBetweenActivities",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Time between '{dto.ActivityName1}' and '{dto.ActivityName2}' {dto.CompareMethod} {dto.DurationValue}{dto.DurationUnit}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }
}
