using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.Api.Dto.Block;
using valdetor.Studio.Api.Dto.EnrichmentBlock;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Service for discovering and retrieving enrichment operators with their schemas.
/// Enrichment operators are found in the loaded assemblies by the IEnrichmentOperator interface.
/// </summary>
public class EnrichmentOperatorService
{
    /// <summary>
    /// Gets all available enrichment operators organized by block type
    /// </summary>
    /// <returns>List of all operators with their block type information</returns>
    public EnrichmentOperatorListReturn GetAllOperators()
    {
        // The list is built once per process on first use, so operators in assemblies loaded after
        // that first call never appear until restart.
        var operators = _cachedOperators.Value;
        var result = new EnrichmentOperatorListReturn
        {
            TotalCount = operators.Count,
            Operators = operators.Select(MapToDto).ToList()
        };

        // Group by block type
        foreach (var group in result.Operators.GroupBy(o => o.BlockType))
        {
            // Keys come from DetermineBlockType, so only the block type names it returns can
            // appear here; a type with no operators gets no key at all.
            result.ByBlockType[group.Key] = group.ToList();
        }

        return result;
    }

    /// <summary>
    /// Gets operators filtered by block type
    /// </summary>
    /// <param name="blockType">Block type to filter by (e.g., EnrichmentAttributes, EnrichmentCleanUp)</param>
    /// <returns>List of operators for the specified block type</returns>
    public List<EnrichmentOperatorReturn> GetOperatorsByType(string blockType)
    {
        // An unknown or null block type gives an empty list rather than an error; matching ignores
        // case.
        return _cachedOperators.Value
            .Where(o => o.BlockType.Equals(blockType, StringComparison.OrdinalIgnoreCase))
            .Select(MapToDto)
            .ToList();
    }

    /// <summary>
    /// Gets the schema for a specific enrichment operator by name
    /// </summary>
    /// <param name="operatorName">Name of the operator (class name)</param>
    /// <returns>Operator schema or null if not found</returns>
    public OperatorSchemaReturn GetOperatorSchema(string operatorName)
    {
        // Any failure while reflecting over the operator is logged and turned into null, so
        // callers see a broken operator the same as a missing one.
        try
        {
            // Matching ignores case and takes the first hit, so two operator classes with the same
            // name in different namespaces hide each other in list order.
            var operatorInfo = _cachedOperators.Value.FirstOrDefault(o =>
                o.OperatorName.Equals(operatorName, StringComparison.OrdinalIgnoreCase));

            if (operatorInfo == null)
            {
                Log.Warning($"Enrichment operator not found: {operatorName}");
                return null;
            }

            // The schema is rebuilt by reflection on every call; only the operator list is cached.
            return GenerateSchemaFromType(operatorInfo);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to generate schema for enrichment operator: {operatorName}");
            return null;
        }
    }

    /// <summary>
    /// Gets schemas for multiple operators in a single request
    /// </summary>
    /// <param name="operatorNames">List of operator names to retrieve</param>
    /// <returns>Response containing found and not-found operators</returns>
    public BatchSchemaReturn GetBatchSchemas(List<string> operatorNames) => GetBatchSchemas(operatorNames, GetOperatorSchema);

    /// <summary>
    /// The batch of schemas that the lookup gives for each name (block operators use it too).
    /// </summary>
    internal static BatchSchemaReturn GetBatchSchemas(List<string> operatorNames, Func<string, OperatorSchemaReturn> lookup)
    {
        // A null list throws here; an empty list gives zero requested and zero found.
        var result = new BatchSchemaReturn
        {
            RequestedCount = operatorNames.Count
        };

        // Duplicate names are looked up again and appear twice in Schemas or NotFound, so
        // FoundCount plus the NotFound count always equals RequestedCount.
        foreach (var name in operatorNames)
        {
            var schema = lookup(name);
            if (schema != null)
            {
                result.Schemas.Add(schema);
            }
            else
            {
                result.NotFound.Add(name);
            }
        }

        result.FoundCount = result.Schemas.Count;
        return result;
    }

    /// <summary>
    /// Discovers all enrichment operators in the loaded assemblies
    /// </summary>
    private static List<EnrichmentOperatorInfo> DiscoverOperators()
    {
        var operators = new List<EnrichmentOperatorInfo>();

        // Discovery never throws: any failure leaves whatever was collected so far, and that
        // partial list is what the cache keeps for the life of the process.
        try
        {
            // Get the assemblies loaded in the current domain
            var domainAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in domainAssemblies)
            {
                try
                {
                    // Skip system assemblies
                    if (assembly.FullName?.StartsWith("System") == true ||
                        assembly.FullName?.StartsWith("Microsoft") == true)
                        continue;

                    // GetTypes can throw for an assembly whose dependencies fail to load; the
                    // catch below then drops every operator in that assembly, not just the bad
                    // type.
                    var types = assembly.GetTypes()
                        .Where(t => !t.IsAbstract && !t.IsInterface &&
                                    typeof(IEnrichmentOperator).IsAssignableFrom(t));

                    foreach (var type in types)
                    {
                        try
                        {
                            // The returned info is never null as written, so the null check only
                            // guards later changes to ExtractOperatorInfo.
                            var operatorInfo = ExtractOperatorInfo(type);
                            if (operatorInfo != null)
                            {
                                operators.Add(operatorInfo);
                            }
                        }
                        catch
                        {
                            // Skip types that can't be processed
                        }
                    }
                }
                catch
                {
                    // Skip assemblies that can't be loaded
                }
            }

            Log.Information($"Discovered {operators.Count} enrichment operators");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to discover enrichment operators");
        }

        // Sorting by block type then display name fixes the order used by the list calls and by
        // the first match in GetOperatorSchema.
        return operators.OrderBy(o => o.BlockType).ThenBy(o => o.DisplayName).ToList();
    }

    /// <summary>
    /// Extracts operator information from a type and its attributes
    /// </summary>
    private static EnrichmentOperatorInfo ExtractOperatorInfo(Type type)
    {
        // Get the class name
        var operatorName = type.Name;

        string displayName = null;
        string description = null;
        string category = null;

        // DisplayName attribute
        var descAttr = type.GetCustomAttribute<DisplayNameAttribute>();
        if (descAttr != null)
            displayName = descAttr.DisplayName;

        var descriptionAttr = type.GetCustomAttribute<DescriptionAttribute>();
        if (descriptionAttr != null)
            description = descriptionAttr.Description;

        // Get the Category attribute
        var categoryAttr = type.GetCustomAttribute<CategoryAttribute>();
        if (categoryAttr != null)
            category = categoryAttr.Category;

        // Fallback to generated names if not found
        if (string.IsNullOrEmpty(displayName))
        {
            // An empty DisplayName attribute also falls back, e.g. "OperatorRenameColumn" becomes
            // "Rename Column".
            displayName = GenerateDisplayName(operatorName);
        }

        // Determine block type based on namespace or name
        var blockType = DetermineBlockType(type);

        return new EnrichmentOperatorInfo
        {
            OperatorName = operatorName,
            DisplayName = displayName,
            Description = description,
            Category = category,
            BlockType = blockType,
            OperatorType = type
        };
    }

    /// <summary>
    /// Determines the block type based on namespace or other characteristics
    /// </summary>
    private static string DetermineBlockType(Type type)
    {
        // Order matters: a namespace is tested against each hint in turn and the first match wins,
        // so one containing both "CleanUp" and "Attribute" maps to EnrichmentCleanUp.
        var ns = type.Namespace ?? "";

        // Check namespace for hints about category
        if (ns.Contains("CleanUp", StringComparison.OrdinalIgnoreCase))
            return "EnrichmentCleanUp";
        if (ns.Contains("Attribute", StringComparison.OrdinalIgnoreCase))
            return "EnrichmentAttributes";
        if (ns.Contains("Activity", StringComparison.OrdinalIgnoreCase))
            return "EnrichmentActivities";
        // This test is case-sensitive, so only capital "AI" matches, not the lowercase letters
        // inside words such as "Details" or "Chain".
        if (ns.Contains("AI", StringComparison.Ordinal))
            return "EnrichmentAI";
        if (ns.Contains("Python", StringComparison.OrdinalIgnoreCase))
            return "EnrichmentPython";
        if (ns.Contains("Case", StringComparison.OrdinalIgnoreCase))
            return "EnrichmentAttributes";
        if (ns.Contains("Event", StringComparison.OrdinalIgnoreCase))
            return "EnrichmentActivities";

        // Check operator name for hints
        if (type.Name.StartsWith("Operator"))
        {
            // Substring(8) is the length of "Operator"; a class named exactly "Operator" leaves an
            // empty name and falls to the default.
            var name = type.Name.Substring(8); // Remove "Operator" prefix
            if (name.Contains("Clean") || name.Contains("Rename") || name.Contains("Replace"))
                return "EnrichmentCleanUp";
            if (name.Contains("Activity") || name.Contains("Event"))
                return "EnrichmentActivities";
        }

        // Default to EnrichmentAttributes
        return "EnrichmentAttributes";
    }

    /// <summary>
    /// Generates a display name from the operator name
    /// </summary>
    private static string GenerateDisplayName(string operatorName)
    {
        // Remove "Operator" or "Enrichment" prefix
        var name = operatorName;
        // Both prefixes are stripped in this order, so "OperatorEnrichmentFoo" becomes "Foo" while
        // "EnrichmentOperatorFoo" becomes "OperatorFoo".
        if (name.StartsWith("Operator"))
            name = name.Substring(8);
        if (name.StartsWith("Enrichment"))
            name = name.Substring(10);

        // Insert spaces before capital letters
        var sb = new StringBuilder();
        foreach (var c in name)
        {
            // Every capital gets its own space, so runs of capitals split apart: "CSVImport"
            // becomes "C S V Import".
            if (char.IsUpper(c) && sb.Length > 0)
                sb.Append(' ');
            sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Generates an OperatorSchemaReturn from an EnrichmentOperatorInfo
    /// </summary>
    private OperatorSchemaReturn GenerateSchemaFromType(EnrichmentOperatorInfo operatorInfo)
    {
        // Only read-write instance properties count as parameters; get-only or init-free setters
        // without a getter are left out.
        var type = operatorInfo.OperatorType;

        var result = new OperatorSchemaReturn
        {
            OperatorName = operatorInfo.OperatorName,
            DisplayName = operatorInfo.DisplayName,
            BlockType = operatorInfo.BlockType,
            Category = operatorInfo.Category
        };

        // Get all public properties that are settable (these are the operator's parameters)
        // Filter out properties that are defined by the IEnrichmentOperator interface
        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite)
            .Where(p => !IsInheritedFromInterface(p, type)) // Exclude interface properties
            .ToList();

        foreach (var prop in properties)
        {
            // The key is the CLR property name as declared, and a property hidden with new in a
            // derived class can appear once per declaration through GetProperties, in which case
            // the last one wins.
            result.Properties[prop.Name] = BuildPropertySchema(prop);
        }

        return result;
    }

    /// <summary>
    /// The schema of one operator parameter: its JSON type, nullability, [Description] and enum names.
    /// Also used by OperatorSchemaService for the block operators.
    /// </summary>
    internal static PropertySchemaItem BuildPropertySchema(PropertyInfo prop)
    {
        var schema = new PropertySchemaItem
        {
            Type = MapClrTypeToJsonType(prop.PropertyType),
            Nullable = IsNullableType(prop.PropertyType)
        };

        // Extract description from [Description] attribute
        var descAttr = prop.GetCustomAttribute<DescriptionAttribute>();
        if (descAttr != null)
        {
            schema.Description = descAttr.Description;
        }

        // Extract enum values if it's an enum
        var underlyingType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
        if (underlyingType.IsEnum)
        {
            schema.EnumValues = Enum.GetNames(underlyingType).ToList();
        }

        return schema;
    }

    /// <summary>
    /// Checks if a property has the same name as a property of the IEnrichmentOperator interface
    /// </summary>
    private static bool IsInheritedFromInterface(PropertyInfo prop, Type type)
    {
        // Matching is by name only, so an operator's own property that happens to share a name
        // with an interface property is dropped from its schema too; the type argument is not
        // used.
        return typeof(IEnrichmentOperator).GetProperties().Any(ip => ip.Name == prop.Name);
    }

    /// <summary>
    /// Maps a CLR type to a JSON-schema-style type string
    /// </summary>
    private static string MapClrTypeToJsonType(Type type)
    {
        // Nullable value types map like their underlying type; nullability is reported separately
        // by IsNullableType.
        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;

        if (underlyingType == typeof(string))
            return "string";

        if (underlyingType == typeof(bool))
            return "boolean";

        if (underlyingType == typeof(int) || underlyingType == typeof(long) ||
            underlyingType == typeof(short) || underlyingType == typeof(byte))
            return "integer";

        if (underlyingType == typeof(float) || underlyingType == typeof(double) ||
            underlyingType == typeof(decimal))
            return "number";

        if (underlyingType.IsEnum)
            return "string"; // Enums are handled as strings with enum values

        if (underlyingType == typeof(DateTime) || underlyingType == typeof(DateTimeOffset))
            return "string"; // Dates as ISO strings

        if (underlyingType == typeof(Guid))
            return "string";

        // Only arrays and List<T> count as arrays; other collections such as IEnumerable<T> or
        // HashSet<T> fall through to "object".
        if (underlyingType.IsArray || (underlyingType.IsGenericType &&
            underlyingType.GetGenericTypeDefinition() == typeof(List<>)))
            return "array";

        // Default for complex types
        return "object";
    }

    /// <summary>
    /// Checks if a type is nullable
    /// </summary>
    private static bool IsNullableType(Type type)
    {
        // Every reference type, string included, is reported as nullable regardless of nullable
        // reference annotations.
        if (!type.IsValueType)
            return true; // Reference types are nullable

        return Nullable.GetUnderlyingType(type) != null;
    }

    /// <summary>
    /// Maps internal operator info to DTO
    /// </summary>
    private static EnrichmentOperatorReturn MapToDto(EnrichmentOperatorInfo info)
    {
        return new EnrichmentOperatorReturn
        {
            OperatorName = info.OperatorName,
            DisplayName = info.DisplayName,
            BlockType = info.BlockType,
            Category = info.Category,
            Description = info.Description
        };
    }

    // Cache all discovered operators
    private static readonly Lazy<List<EnrichmentOperatorInfo>> _cachedOperators = new(() => DiscoverOperators(), LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// Internal class to store operator information
    /// </summary>
    private class EnrichmentOperatorInfo
    {
        public required string OperatorName { get; init; }
        public required string DisplayName { get; init; }
        public string Description { get; init; }
        public string Category { get; init; }
        public required string BlockType { get; init; }
        public required Type OperatorType { get; init; }
    }
}
