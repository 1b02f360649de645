using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace valdetor.Engine.Chatbot.OpenAI
{
    /// <summary>
    /// A Factory Method which creates all the objects from all the possible Operators
    /// </summary>
    public class ValdetorOperatorFactory
    {
        /// <summary>
        /// Constant used to identify a Filter Block.
        /// </summary>
        public const string FilterBlock = "FilterBlock";
        /// <summary>
        /// Constant used to identify a Calculator Block.
        /// </summary>
        public const string CalculatorBlock = "CalculatorBlock";

        /// <summary>
        /// Create a Filter from a JSON string.
        /// </summary>
        /// <param name="blockLang">The valdetor Block Language object.</param>
        /// <returns>The populated FilterResults object.</returns>
        public static ValdetorFilterReturn CreateFilterFromJson([NotNull] ValdetorBlockLanguage blockLang)
        {
            // Null input is a caller bug and throws; every other failure below comes back as an
            // error result instead of an exception.
            ArgumentNullException.ThrowIfNull(blockLang, nameof(blockLang));

            var result = new ValdetorFilterReturn();

            var blockOperatorName = blockLang.OperatorName;

            // Only null is rejected here; an empty name passes on and fails later in the type
            // search as "Couldn't generate filter".
            if (blockOperatorName == null)
            {
                return result.Error($"Missing OperatorName: {blockLang}");
            }

            // Recorded before creation is tried, so error results still name the operator that
            // failed.
            result.BlockOperatorName = blockOperatorName;

            IFilter filter;

            try
            {
                // GenerateFilter throws when no type matches, so the catch below reports a missing
                // type, not the null check.
                filter = GenerateFilter(blockOperatorName);

                if (filter == null)
                {
                    return result.Error("Couldn't generate filter: " + blockOperatorName);
                }
            }
            catch (Exception exception)
            {
                return result.Error("Couldn't generate filter: " + blockOperatorName + " " + Environment.NewLine,
                    exception);
            }

            try
            {
                // Settings load only after the type is known; a settings failure returns an error
                // and never hands back a half-configured filter.
                filter.LoadSettingsFromText(blockLang.BlockSettings);
            }
            catch (Exception exception)
            {
                return result.Error("Couldn't load settings from text: " + blockLang.BlockSettings + " " + Environment.NewLine,
                    exception);
            }

            result.Success = true;
            result.Filter = filter;
            return result;
        }

        /// <summary>
        /// Create a Calculator from a JSON string.
        /// </summary>
        /// <param name="blockLang">The valdetor Block Language object.</param>
        /// <returns>The populated CalculatorResults object.</returns>
        public static ValdetorCalculatorReturn CreateCalculatorFromJson([NotNull] ValdetorBlockLanguage blockLang)
        {
            ArgumentNullException.ThrowIfNull(blockLang, nameof(blockLang));

            var result = new ValdetorCalculatorReturn();

            var blockOperatorName = blockLang.OperatorName;

            if (blockOperatorName == null)
            {
                return result.Error($"Missing OperatorName: {blockLang}");
            }

            result.BlockOperatorName = blockOperatorName;
            // Calculators share no common interface here, so the instance is dynamic and
            // LoadSettingsFromText is bound at run time.
            dynamic calculator;

            try
            {
                // Unlike filters, no interface check is made, so any creatable type with this name
                // and a LoadSettingsFromText method is accepted, filters included.
                calculator = GenerateCalculator(blockOperatorName);

                if (calculator == null)
                {
                    return result.Error("Couldn't generate calculator: " + blockOperatorName);
                }
            }
            catch (Exception exception)
            {
                return result.Error("Couldn't generate calculator: " + blockOperatorName, exception);
            }

            try
            {
                // Dynamic dispatch; a missing or mismatched method surfaces as a runtime binder
                // exception, caught below as a settings error.
                calculator.LoadSettingsFromText(blockLang.BlockSettings);
            }
            catch (Exception exception)
            {
                return result.Error("Couldn't load settings from text: " + blockLang.BlockSettings, exception);
            }

            result.Success = true;
            result.Calculator = calculator;
            return result;
        }
        /// <summary>
        /// Get the block type from the JSON string.
        /// </summary>
        /// <param name="jsonString">A JSON string holding a valid JSON structure.</param>
        /// <returns>A valid string type, otherwise null.</returns>
        public static string? GetBlockType(string? jsonString)
        {
            // Null input gives null, but malformed JSON makes JToken.Parse throw rather than
            // return null.
            if (jsonString is null)
                return null;

            // Parse the JSON string
            JToken? jsonObject = JToken.Parse(jsonString);
            // A missing BlockTypeName gives null; a non-string value comes back as its JSON text.
            return jsonObject["BlockTypeName"]?.ToString();
        }
        /// <summary>
        /// Generate a Filter from the Operator Name.
        /// </summary>
        /// <param name="blockOperatorName">The name of the filter block to search for and load.</param>
        /// <returns>The loaded FilterResults object.</returns>
        private static IFilter GenerateFilter(string blockOperatorName)
        {
            // Constructing a type from that assembly makes sure it is loaded, since GetAssemblies
            // only lists assemblies already loaded.
            var discovery = new valdetor.Engine.FilterAndCalculator.Calculators.CalculatorActivityFrequency();    // Used so the compile with load all the required assemblies for loading for Activity Analysis
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                // Matching is by simple type name, so the first match in assembly order wins when
                // two namespaces share a name.
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == blockOperatorName && IsCreatableOperatorType(type) && typeof(IFilter).IsAssignableFrom(type))
                    {
                        // CreateInstance needs a public parameterless constructor; without one it
                        // throws and the caller reports it as a generation failure.
                        var instance = Activator.CreateInstance(type);
                        if (instance != null)
                        {
                            return (IFilter)instance;
                        }
                    }
                }
            }
            throw new ArgumentException("Couldn't generate filter: " + blockOperatorName);
        }

        /// <summary>
        /// Generate a Calculator from the Operator Name.
        /// </summary>
        /// <param name="blockOperatorName">The name of the Calculator block to search for and load.</param>
        /// <returns>The loaded CalculatorResults object.</returns>
        public static dynamic GenerateCalculator(string blockOperatorName)
        {
            // Same assembly-loading reason as in GenerateFilter.
            var discovery = new valdetor.Engine.FilterAndCalculator.Calculators.CalculatorActivityFrequency();        // Used so the compile with load all the required assemblies for loading for Activity Analysis
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == blockOperatorName && IsCreatableOperatorType(type))
                    {
                        return Activator.CreateInstance(type);
                    }
                }
            }
            throw new ArgumentException("Couldn't generate calculator: " + blockOperatorName);
        }

        /// <summary>
        /// Checks that a type is a concrete class that can load its settings from text, as every operator block does.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>True if the type can be created as an operator block.</returns>
        private static bool IsCreatableOperatorType(Type type)
        {
            // Abstract and open generic types would make Activator.CreateInstance throw, so they
            // are excluded before any name match is used.
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && Array.Exists(type.GetMethods(BindingFlags.Public | BindingFlags.Instance), m => m.Name == "LoadSettingsFromText");
        }
    }
}
