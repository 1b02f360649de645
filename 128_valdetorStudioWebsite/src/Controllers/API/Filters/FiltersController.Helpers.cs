using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;

namespace valdetor.Studio.Website.Controllers.API.Filters;

public partial class FiltersController : PublicApiControllerBase
{
    /// <summary>
    /// The typed PUT endpoints' replace path, in the argument order of CreateTypedFilter: the shared update
    /// path (<see cref="UpdateTypedFilterAsync{TDto}"/>) for the block of that filter type.
    /// </summary>
    private Task<ActionResult<FilterBlockResponseDto<TDto>>> ReplaceFilterConfiguration<TDto>(
        Guid tenantId,
        Guid projectId,
        Guid notebookId,
        Guid blockId,
        string filterTypeSlug,
        string operatorName,
        string configuration,
        TDto dto,
        string? callerTitle,
        string fallbackTitle,
        string? description) where TDto : class
        => UpdateTypedFilterAsync(tenantId, projectId, notebookId, blockId, operatorName, filterTypeSlug,
            dto, configuration, callerTitle, fallbackTitle, description);
}
