/*
 * Exposes HTTP endpoints that create (POST) and replace (PUT) notebook filter blocks of several
 * kinds. All of them follow one pattern: optionally check the request, turn the DTO into a
 * configuration with FilterMappers.ToConfiguration, then pass the route ids, a kind key, a filter
 * type name, that configuration, the DTO itself, the title, a generated summary and the
 * description to one of two shared helpers. POST actions call CreateTypedFilter with
 * InsertAfterBlockId, and PUT actions call ReplaceFilterConfiguration with the blockId from the
 * route. The check always runs before mapping, so a rejected request never reaches the mapper or
 * either helper.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Filters
{
    public partial class FiltersController : PublicApiControllerBase
    {
        /// <summary>
        /// Replaces the configuration of an existing block of this kind; the guid route constraint
        /// means a non-GUID blockId does not match this route at all. Unlike the percentage
        /// endpoints, nothing in the body is checked here, so every field reaches the mapper and
        /// helper unchanged.
        /// </summary>
        [HttpPut("event-attrs-not-all-same/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributesNotAllTheSameDto>), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributesNotAllTheSameDto>>> UpdateEventAttrsNotAllSame(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterEventAttributesNotAllTheSameDto dto)
        {
            // The two string literals pair a kind key with a filter type name; the PUT and POST
            // actions for the same kind pass the same pair, so a new kind must keep them matched.
            // The interpolated summary quotes the column name, so EventColumnName "status" yields
            // "Events vary on 'status'".
            var result = await ReplaceFilterConfiguration<FilterEventAttributesNotAllTheSameDto>(
                tenantId, projectId, notebookId, blockId,
                "event-attrs-not-all-same",
                "FilterEventAttributesNotAllTheSame",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Events vary on '{dto.EventColumnName}'",
                dto.BlockDescription);
            // The helper's ActionResult is returned as is, so its status codes (200, 404, 409, 422
            // and so on) reach the client without being translated here.
            return result;
        }

        /// <summary>
        /// Creates a block that keeps a minimum and maximum percentage of activity frequency; on
        /// success the documented status is 201 rather than 200.
        /// </summary>
        [HttpPost("activity-frequency")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityFrequencyDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterActivityFrequencyDto>>> CreateActivityFrequency(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterActivityFrequencyDto dto)
        {
            // Only a strictly inverted range is rejected: minimum 20 with maximum 20 passes, while
            // minimum 30 with maximum 10 fails. The endpoint ends before
            // FilterMappers.ToConfiguration runs, so the mapper can assume the bounds are ordered.
            if (dto.MinimumPercent > dto.MaximumPercent)
            {
                // Build400 gives a ProblemDetails carrying a title, a detail message that echoes
                // both values and the machine-readable code INVERTED_RANGE, which clients can
                // match on instead of parsing the text.
                return BadRequest(Build400(
                    "Invalid percentage range",
                    $"minimumPercent ({dto.MinimumPercent}) must be <= maximumPercent ({dto.MaximumPercent}).",
                    "INVERTED_RANGE"));
            }

            // InsertAfterBlockId is passed only on create and tells the helper where to place the
            // new block; the update actions have no such argument and take the block id from the
            // route. The summary is interpolated, so minimum 10 and maximum 90 give "Activity
            // frequency 10%..90%". Interpolation formats with the current culture, so non-integer
            // values may use a comma as the decimal separator.
            return await CreateTypedFilter<FilterActivityFrequencyDto>(
                tenantId, projectId, notebookId,
                "activity-frequency",
                "FilterActivityFrequency",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Activity frequency {dto.MinimumPercent}%..{dto.MaximumPercent}%",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Update counterpart of CreateActivityFrequency; it must apply the same range rule so that
        /// a PUT cannot store a range the POST would refuse.
        /// </summary>
        [HttpPut("activity-frequency/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityFrequencyDto>), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterActivityFrequencyDto>>> UpdateActivityFrequency(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterActivityFrequencyDto dto)
        {
            // Same inverted-range check as on create, with the same error code, so clients handle
            // both operations in one way.
            if (dto.MinimumPercent > dto.MaximumPercent)
            {
                return BadRequest(Build400(
                    "Invalid percentage range",
                    $"minimumPercent ({dto.MinimumPercent}) must be <= maximumPercent ({dto.MaximumPercent}).",
                    "INVERTED_RANGE"));
            }

            // The kind key and type name here must equal the ones in CreateActivityFrequency, or
            // the replacement would be keyed differently from the block that was created.
            var result = await ReplaceFilterConfiguration<FilterActivityFrequencyDto>(
                tenantId, projectId, notebookId, blockId,
                "activity-frequency",
                "FilterActivityFrequency",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Activity frequency {dto.MinimumPercent}%..{dto.MaximumPercent}%",
                dto.BlockDescription);
            return result;
        }

        /// <summary>
        /// Creates a variant-frequency block; the percentage rule and error shape are the same as
        /// for activity frequency, with only the kind strings and summary text differing.
        /// </summary>
        [HttpPost("variant-frequency")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterVariantFrequencyDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterVariantFrequencyDto>>> CreateVariantFrequency(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterVariantFrequencyDto dto)
        {
            // Minimum equal to maximum is accepted and only minimum greater than maximum is
            // rejected, e.g. 50..40 returns 400 with INVERTED_RANGE.
            if (dto.MinimumPercent > dto.MaximumPercent)
            {
                return BadRequest(Build400(
                    "Invalid percentage range",
                    $"minimumPercent ({dto.MinimumPercent}) must be <= maximumPercent ({dto.MaximumPercent}).",
                    "INVERTED_RANGE"));
            }

            // Produces the summary "Variant frequency 5%..100%" for minimum 5 and maximum 100,
            // then hands off to the shared create helper with the new block's insertion point.
            return await CreateTypedFilter<FilterVariantFrequencyDto>(
                tenantId, projectId, notebookId,
                "variant-frequency",
                "FilterVariantFrequency",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Variant frequency {dto.MinimumPercent}%..{dto.MaximumPercent}%",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a variant-frequency block's settings, repeating the create-time range rule
        /// before anything is mapped.
        /// </summary>
        [HttpPut("variant-frequency/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterVariantFrequencyDto>), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterVariantFrequencyDto>>> UpdateVariantFrequency(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterVariantFrequencyDto dto)
        {
            // Without this check an update could store a range that the create endpoint rejects.
            if (dto.MinimumPercent > dto.MaximumPercent)
            {
                return BadRequest(Build400(
                    "Invalid percentage range",
                    $"minimumPercent ({dto.MinimumPercent}) must be <= maximumPercent ({dto.MaximumPercent}).",
                    "INVERTED_RANGE"));
            }

            // Uses the same "variant-frequency" and "FilterVariantFrequency" pair as the create
            // action, and the same summary format, so both operations describe a block the same
            // way.
            var result = await ReplaceFilterConfiguration<FilterVariantFrequencyDto>(
                tenantId, projectId, notebookId, blockId,
                "variant-frequency",
                "FilterVariantFrequency",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Variant frequency {dto.MinimumPercent}%..{dto.MaximumPercent}%",
                dto.BlockDescription);
            return result;
        }

        /// <summary>
        /// Creates a small-ends block from a start factor and an end factor; no relation between
        /// the two factors is checked here, so any values reach the mapper.
        /// </summary>
        [HttpPost("small-ends")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSmallEndsDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSmallEndsDto>>> CreateSmallEnds(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterSmallEndsDto dto)
        {
            // Both factors are written into the summary as they are, so start 2 and end 3 yield
            // "Trim small ends (start=2, end=3)".
            return await CreateTypedFilter<FilterSmallEndsDto>(
                tenantId, projectId, notebookId,
                "small-ends",
                "FilterSmallEnds",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Trim small ends (start={dto.StartFactor}, end={dto.EndFactor})",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a small-ends block, passing the factors to the mapper without any local check.
        /// </summary>
        [HttpPut("small-ends/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSmallEndsDto>), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSmallEndsDto>>> UpdateSmallEnds(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterSmallEndsDto dto)
        {
            // Same kind key, type name and summary format as CreateSmallEnds, so a replaced block
            // looks the same as a newly created one.
            var result = await ReplaceFilterConfiguration<FilterSmallEndsDto>(
                tenantId, projectId, notebookId, blockId,
                "small-ends",
                "FilterSmallEnds",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Trim small ends (start={dto.StartFactor}, end={dto.EndFactor})",
                dto.BlockDescription);
            return result;
        }

        /// <summary>
        /// Creates a same-day-activities block; the body is optional, and 422 is not among the
        /// documented responses.
        /// </summary>
        [HttpPost("same-day-activities")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSameDayActivitiesDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSameDayActivitiesDto>>> CreateSameDayActivities(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterSameDayActivitiesDto dto)
        {
            // Empty-body POST is allowed; fall through to defaults when null.
            if (dto == null)
            {
                // Swapping null for a fresh DTO keeps the dto.BlockTitle, dto.BlockDescription and
                // dto.InsertAfterBlockId reads below from throwing, and the mapper receives the
                // DTO's default values.
                dto = new FilterSameDayActivitiesDto();
            }

            // The summary is a fixed string because it depends on no field of the DTO.
            return await CreateTypedFilter<FilterSameDayActivitiesDto>(
                tenantId, projectId, notebookId,
                "same-day-activities",
                "FilterSameDayActivities",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Activities on same day",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a same-day-activities block; like the create action, it accepts a missing body.
        /// </summary>
        [HttpPut("same-day-activities/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSameDayActivitiesDto>), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSameDayActivitiesDto>>> UpdateSameDayActivities(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterSameDayActivitiesDto dto)
        {
            // Same null-to-default substitution as on create, so an empty PUT resets the block's
            // settings to the DTO's defaults.
            if (dto == null)
            {
                dto = new FilterSameDayActivitiesDto();
            }

            // Passes the fixed summary "Activities on same day" and the same kind strings as
            // CreateSameDayActivities.
            var result = await ReplaceFilterConfiguration<FilterSameDayActivitiesDto>(
                tenantId, projectId, notebookId, blockId,
                "same-day-activities",
                "FilterSameDayActivities",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Activities on same day",
                dto.BlockDescription);
            return result;
        }

        /// <summary>
        /// Creates a same-time-activities block and, like the same-day endpoint, accepts an empty
        /// body.
        /// </summary>
        [HttpPost("same-time-activities")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSameTimeActivitiesDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSameTimeActivitiesDto>>> CreateSameTimeActivities(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterSameTimeActivitiesDto dto)
        {
            // Empty-body POST is allowed; fall through to defaults when null.
            if (dto == null)
            {
                // Replacing a null body with a default DTO keeps the member reads below from
                // throwing NullReferenceException, and the defaults then flow into the mapper.
                dto = new FilterSameTimeActivitiesDto();
            }

            // The fixed summary "Activities at same time" and the "same-time-activities" /
            // "FilterSameTimeActivities" pair identify this kind to the shared create helper.
            return await CreateTypedFilter<FilterSameTimeActivitiesDto>(
                tenantId, projectId, notebookId,
                "same-time-activities",
                "FilterSameTimeActivities",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Activities at same time",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
        }
    }
}
