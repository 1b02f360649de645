/*
 * Removes every path from the generated OpenAPI document unless an API description for it comes
 * from a controller deriving from PublicApiControllerBase. It first collects the qualifying
 * descriptions. It then checks each document path key, with its leading slash removed, against
 * their relative paths.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using valdetor.Studio.Api.Controllers;

namespace valdetor.Studio.Api.Swagger;

/// <summary>
/// Swashbuckle document filter that restricts the public Swagger document to endpoints
/// exposed from PublicApiControllerBase. This keeps internal UI surfaces
/// out of the generated OpenAPI contract.
/// </summary>
public class PublicApiDocumentFilter : IDocumentFilter
{
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        var includedDescriptions = context.ApiDescriptions
            .Where(description =>
            {
                // Actions that are not controller actions never qualify.
                if (description.ActionDescriptor is not ControllerActionDescriptor controllerActionDescriptor)
                {
                    return false;
                }

                // IsSubclassOf is false for PublicApiControllerBase itself, so only derived
                // controllers count.
                return controllerActionDescriptor.ControllerTypeInfo
                    .IsSubclassOf(typeof(PublicApiControllerBase));
            })
            .ToList();

        // Paths is copied with ToList because entries are removed from it during the loop.
        foreach (var pathEntry in swaggerDoc.Paths.ToList())
        {
            // Document keys look like "/api/items", while RelativePath is "api/items".
            var normalizedEntryKey = pathEntry.Key.TrimStart('/');

            // A path is kept whole if any one of its operations qualifies.
            var hasExposedOperation = includedDescriptions.Any(x => x.RelativePath == normalizedEntryKey);

            if (!hasExposedOperation)
            {
                swaggerDoc.Paths.Remove(pathEntry.Key);
            }
        }
    }
}
