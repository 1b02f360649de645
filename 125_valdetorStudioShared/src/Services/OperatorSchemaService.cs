using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using valdetor.BlockViews;
using valdetor.Studio.Api.Dto.Block;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Builds the configuration schema of a notebook block operator (filter, calculator ...) from the view
/// factory's mapper of that name: the operator type's settable, serialized properties, each described as
/// EnrichmentOperatorService describes an enrichment operator's parameters.
/// </summary>
public class OperatorSchemaService
{
    private readonly ValdetorViewFactory _viewFactory;

    public OperatorSchemaService(ValdetorViewFactory viewFactory)
    {
        ArgumentNullException.ThrowIfNull(viewFactory);
        _viewFactory = viewFactory;
    }

    /// <summary>
    /// The schema of the operator whose mapper has this name (case ignored), or null when no mapper has
    /// it or its operator type cannot be found.
    /// </summary>
    public OperatorSchemaReturn GenerateSchema(string operatorName)
    {
        var mapper = _viewFactory.ViewMapperList.FirstOrDefault(m =>
            string.Equals(m.OperatorName, operatorName, StringComparison.OrdinalIgnoreCase));
        var type = mapper?.OperatorType ?? _viewFactory.GetOperatorType(mapper?.OperatorName);
        if (type == null)
        {
            return null;
        }

        var result = new OperatorSchemaReturn
        {
            OperatorName = mapper.OperatorName,
            DisplayName = mapper.DisplayName ?? mapper.OperatorName,
            BlockType = mapper.BlockType.ToString().Replace("BlockType", ""),
            Category = mapper.Category,
            Description = mapper.Description,
            DocumentationUrl = mapper.Documentation
        };

        // Properties left out of the saved configuration ([JsonIgnore], either serializer) are no parameters.
        foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                     .Where(p => !p.GetCustomAttributes(true).Any(a => a.GetType().Name == "JsonIgnoreAttribute")))
        {
            result.Properties[prop.Name] = EnrichmentOperatorService.BuildPropertySchema(prop);
        }

        return result;
    }

    /// <summary>
    /// The schemas of several operators; names that match no operator are listed in NotFound.
    /// </summary>
    public BatchSchemaReturn GenerateBatchSchemas(List<string> operatorNames) =>
        EnrichmentOperatorService.GetBatchSchemas(operatorNames, GenerateSchema);
}
