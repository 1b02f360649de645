using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace valdetor.Studio.Api.Swagger;

/// <summary>
/// Swagger/OpenAPI operation filter for valdetor Studio API
/// Automatically configures operation properties including deprecation, descriptions, and default values
/// </summary>
public class SwaggerDefaultValuesFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var apiDescription = context.ApiDescription;

        // Check for obsolete attributes and mark as deprecated
        var controllerActionDescriptor = apiDescription.ActionDescriptor;
        if (controllerActionDescriptor != null)
        {
            // EndpointMetadata includes attributes from both the action and its controller, so an
            // obsolete controller deprecates all its actions.
            var memberInfo = controllerActionDescriptor.EndpointMetadata;
            var obsoleteAttributes = memberInfo.OfType<System.ObsoleteAttribute>().ToList();
            if (obsoleteAttributes.Any())
            {
                operation.Deprecated = true;
            }
        }

        // Add return type information for all content types
        foreach (var responseType in context.ApiDescription.SupportedResponseTypes)
        {
            var key = responseType.IsDefaultResponse ? "default" : responseType.StatusCode.ToString();
            // The indexer throws if Swashbuckle has not generated a response for this status key.
            var response = operation.Responses[key];

            // Clean up response content types that aren't explicitly defined in the endpoint
            var contentTypesToRemove = response.Content.Keys
                .Where(contentType => !responseType.ApiResponseFormats
                    .Any(x => x.MediaType == contentType))
                .ToList();

            foreach (var contentType in contentTypesToRemove)
            {
                response.Content.Remove(contentType);
            }
        }

        // Add parameter descriptions and default values from API description
        if (operation.Parameters == null)
        {
            // Operations with no parameters have nothing further to fill in.
            return;
        }

        foreach (var parameter in operation.Parameters)
        {
            // First throws if an operation parameter has no matching ApiDescription parameter by
            // name, failing document generation.
            var description = apiDescription.ParameterDescriptions.First(p => p.Name == parameter.Name);

            // Set parameter description from model metadata if not already set
            parameter.Description ??= description.ModelMetadata?.Description;

            // Set default value from API description if not already set
            if (parameter.Schema.Default == null && description.DefaultValue != null)
            {
                // Computed for every default, but used only in the final fallback branch.
                var json = JsonSerializer.Serialize(description.DefaultValue);

                // Convert to appropriate OpenAPI type based on the default value
                if (description.DefaultValue is string stringValue)
                {
                    parameter.Schema.Default = new OpenApiString(stringValue);
                }
                else if (description.DefaultValue is bool boolValue)
                {
                    parameter.Schema.Default = new OpenApiBoolean(boolValue);
                }
                else if (description.DefaultValue is int intValue)
                {
                    parameter.Schema.Default = new OpenApiInteger(intValue);
                }
                else if (description.DefaultValue is long longValue)
                {
                    parameter.Schema.Default = new OpenApiLong(longValue);
                }
                else if (description.DefaultValue is float floatValue)
                {
                    parameter.Schema.Default = new OpenApiFloat(floatValue);
                }
                else if (description.DefaultValue is double doubleValue)
                {
                    parameter.Schema.Default = new OpenApiDouble(doubleValue);
                }
                else
                {
                    // Fallback to string serialization for complex objects
                    parameter.Schema.Default = new OpenApiString(json);
                }
            }

            // Mark parameter as required
            parameter.Required |= description.IsRequired;
        }
    }
}
