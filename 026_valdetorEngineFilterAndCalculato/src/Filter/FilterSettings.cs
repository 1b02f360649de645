/*
 * Pairs a filter's class name with its JSON settings so a filter can be saved and rebuilt later.
 * The IFilter constructor records the runtime type's simple name and the output of
 * SaveSettingsToString. CreateFilterFromSettings reverses this: it searches the loaded assemblies
 * for a type with that name, creates it with the parameterless constructor and passes the JSON to
 * LoadSettingsFromText.
 */
using Newtonsoft.Json;
using System;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
    public class FilterSettings
    {
        public FilterSettings()
        { }

        public FilterSettings(IFilter filter)
        {
            OperatorName = filter.GetType().Name;
            JsonText = filter.SaveSettingsToString();
        }

        public FilterSettings(string operatorName, string jsonText)
        {
            OperatorName = operatorName;
            JsonText = jsonText;
        }

        /// <value>Name of the Filter class for this filter.</value>
        public string OperatorName { get; set; }

        /// <value>JSON text that represents the settings current Filter object.</value>
        public string JsonText { get; set; }

        public static IFilter CreateFilterFromSettings(FilterSettings filterSettings)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types = assembly.GetTypes();
                foreach (var type in types)
                {
                    // Only the simple type name is compared, so the first type with that name in
                    // any loaded assembly is used; if that type is not an IFilter, the method
                    // throws instead of searching further.
                    if (type.Name == filterSettings.OperatorName)
                    {
                        IFilter filter = Activator.CreateInstance(type) as IFilter;

                        if (filter == null)
                        {
                            throw new ValdetorEngineException("Couldn't create: " + filterSettings.OperatorName + " filter");
                        }

                        // When JsonText is null, the new filter keeps its constructor defaults.
                        if (filterSettings.JsonText != null)
                        {
                            filter.LoadSettingsFromText(filterSettings.JsonText);
                        }

                        return filter;
                    }
                }
            }

            throw new ValdetorEngineException("Couldn't find: " + filterSettings.OperatorName + " filter type");
        }
    }
}
