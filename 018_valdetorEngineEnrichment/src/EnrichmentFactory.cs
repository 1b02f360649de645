/*
 * Creates enrichment operators from a type name by reflection over every assembly loaded in the
 * current AppDomain. Matching uses the simple type Name without namespace, so the first match in
 * assembly enumeration order wins. Assemblies whose types can't be listed are logged and skipped.
 * Null is returned when nothing matches or the match is not an IEnrichmentOperator.
 */
using valdetor.Engine.EnrichmentAPI;
using System;

namespace valdetor.Engine.Enrichment
{
    public static class EnrichmentFactory
    {
        public static IEnrichmentOperator GenerateOperator(string operatorName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // If GetTypes throws, the catch below skips the whole assembly, including any
                    // types that did load.
                    foreach (Type type in assembly.GetTypes())
                    {
                        // A name match that does not implement IEnrichmentOperator returns null at
                        // once without searching further. Activator.CreateInstance needs a public
                        // parameterless constructor.
                        if (type.Name == operatorName)
                            return Activator.CreateInstance(type) as IEnrichmentOperator;
                    }
                }
                catch (Exception ex)
                {
                    valdetor.SuperLogging.Log.Error(ex, "Error while trying to get types for DLL: " + assembly.FullName);
                }
            }
            return null;
        }

        public static IEnrichmentOperator GenerateOperatorAndLoadSettings(string operatorName, string operatorSettings)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (type.Name == operatorName)
                        {
                            var enrichmentOperator = Activator.CreateInstance(type) as IEnrichmentOperator;
                            // Settings are applied only to a real operator, and only when text is
                            // given; null settings return the operator with its defaults.
                            if (enrichmentOperator != null && operatorSettings != null)
                                enrichmentOperator.LoadSettingsFromText(operatorSettings);
                            return enrichmentOperator;
                        }

                    }
                }
                catch (Exception ex)
                {
                    valdetor.SuperLogging.Log.Error(ex, "Error while trying to get types for DLL: " + assembly.FullName);
                }
            }
            return null;
        }
    }
}
