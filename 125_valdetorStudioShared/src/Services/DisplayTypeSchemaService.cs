using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using valdetor.BlockViews;
using valdetor.Studio.Api.Dto.Block;
using valdetor.Studio.Types;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Service for discovering supported display types and their schemas for calculator blocks.
    /// </summary>
    public class DisplayTypeSchemaService
    {
        // Cache discovered display types per operator name
        private static readonly Lazy<Dictionary<string, List<string>>> _cachedDisplayTypes =
            new Lazy<Dictionary<string, List<string>>>(() => new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase),
                LazyThreadSafetyMode.ExecutionAndPublication);

        private readonly ValdetorViewFactory _viewFactory;

        /// <summary>
        /// Creates a new DisplayTypeSchemaService.
        /// </summary>
        /// <param name="viewFactory">The view factory to discover block view mappers.</param>
        /// <exception cref="ArgumentNullException">Thrown if viewFactory is null.</exception>
        public DisplayTypeSchemaService(ValdetorViewFactory viewFactory)
        {
            ArgumentNullException.ThrowIfNull(viewFactory);
            _viewFactory = viewFactory;
        }

        /// <summary>
        /// Gets the list of supported display types for a block by its operator name.
        /// </summary>
        /// <param name="operatorName">The operator name (e.g., "ANOVA", "BoxChart").</param>
        /// <returns>List of supported display type names, or null if operator not found.</returns>
        public List<string> GetSupportedDisplayTypes(string operatorName)
        {
            if (string.IsNullOrEmpty(operatorName))
            {
                return null;
            }

            // Check cache first
            lock (_cachedDisplayTypes.Value)
            {
                if (_cachedDisplayTypes.Value.TryGetValue(operatorName, out var cached))
                {
                    return cached;
                }
            }

            // Find the view mapper for this operator
            var mapper = _viewFactory.ViewMapperList.FirstOrDefault(m =>
                string.Equals(m.OperatorName, operatorName, StringComparison.OrdinalIgnoreCase));

            // Null is cached for neither unknown nor non-calculator operators, so these lookups
            // rescan the mapper list on every call.
            if (mapper == null || mapper.BlockType != EBlockType.CalculatorBlockType)
            {
                return null;
            }

            // Discover display types from the view class
            var displayTypes = DiscoverDisplayTypesForMapper(mapper);

            // Cache the result
            lock (_cachedDisplayTypes.Value)
            {
                _cachedDisplayTypes.Value[operatorName] = displayTypes;
            }

            return displayTypes;
        }

        /// <summary>
        /// Gets display type schema information for all calculator blocks.
        /// </summary>
        /// <returns>Dictionary of operator name to list of supported display types.</returns>
        public Dictionary<string, List<string>> GetAllCalculatorDisplayTypes()
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            // Hidden calculators are skipped here, but GetSupportedDisplayTypes still answers for
            // them when asked by name.
            foreach (var mapper in _viewFactory.ViewMapperList.Where(m =>
                m.BlockType == EBlockType.CalculatorBlockType && !m.Hidden && m.OperatorName != null))
            {
                var displayTypes = GetSupportedDisplayTypes(mapper.OperatorName);
                // Operators with an empty list are left out of the result rather than mapped to an
                // empty list.
                if (displayTypes != null && displayTypes.Count > 0)
                {
                    result[mapper.OperatorName] = displayTypes;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets detailed display type schema information for a calculator block.
        /// </summary>
        /// <param name="operatorName">The operator name.</param>
        /// <returns>Dictionary of display type name to DisplayTypeSchema with detailed information.</returns>
        public Dictionary<string, DisplayTypeSchema> GetDisplayTypeSchemas(string operatorName)
        {
            var types = GetSupportedDisplayTypes(operatorName);
            if (types == null || types.Count == 0)
            {
                return null;
            }

            var schemas = new Dictionary<string, DisplayTypeSchema>();

            foreach (var type in types)
            {
                // A duplicate type name overwrites its earlier entry, so the dictionary can hold
                // fewer entries than the list.
                schemas[type] = new DisplayTypeSchema
                {
                    DisplayType = type,
                    Description = GetDisplayTypeDescription(type),
                    IsDefault = type == types.First()
                };
            }

            return schemas;
        }

        /// <summary>
        /// Discovers supported display types for a view mapper by examining the view class.
        /// </summary>
        private List<string> DiscoverDisplayTypesForMapper(ValdetorViewMapper mapper)
        {
            var displayTypes = new List<string>();

            try
            {
                // Create an instance of the view class
                var viewInstance = mapper.CreateInstance();

                if (viewInstance == null)
                {
                    // View can't be instantiated, return default Table
                    return GetDefaultDisplayTypes();
                }

                // Check if it implements ICalculatorDashboardPanel interface
                if (viewInstance is ICalculatorDashboardPanel dashboardPanelView)
                {
                    var displayTypeNames = dashboardPanelView.GetDashboardPanelDisplayTypes();
                    // A panel that returns null or no types yields an empty list, not the Table
                    // default. That list is still cached, and callers then treat the operator as
                    // having no types.
                    if (displayTypeNames != null && displayTypeNames.Count > 0)
                    {
                        displayTypes.AddRange(displayTypeNames);
                    }
                }
                else
                {
                    // View doesn't implement the interface, return default
                    displayTypes = GetDefaultDisplayTypes();
                }
            }
            catch (Exception ex)
            {
                // Log error and return default
                Log.Warning($"Failed to discover display types for {mapper.OperatorName}: {ex.Message}");
                // Any failure while creating or querying the view falls back to Table. That
                // fallback is cached like a real result, so it is never retried.
                displayTypes = GetDefaultDisplayTypes();
            }

            return displayTypes;
        }

        /// <summary>
        /// Gets the default display types (just Table).
        /// </summary>
        private static List<string> GetDefaultDisplayTypes()
        {
            // A new list is returned on each call, so one cached entry never aliases another.
            return new List<string> { "Table" };
        }

        /// <summary>
        /// Gets a human-readable description for a display type.
        /// </summary>
        private static string GetDisplayTypeDescription(string displayType)
        {
            return displayType switch
            {
                "Table" => "Tabular data display with sorting and filtering",
                "Chart" => "Visual chart representation (bar, line, pie, etc.)",
                "Trend" => "Year-over-year or period comparison trend analysis",
                "SingleValue" => "Single KPI or metric value display",
                "ProcessMap" => "Process flow visualization with metrics overlay",
                "Heatmap" => "Color-coded matrix visualization",
                "Gantt" => "Timeline/Gantt chart visualization",
                "Histogram" => "Distribution histogram chart",
                "Boxplot" => "Statistical box plot visualization",
                _ => $"{displayType} visualization"
            };
        }
    }
}
