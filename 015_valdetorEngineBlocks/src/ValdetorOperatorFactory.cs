/*
 * Turns JSON operator descriptions into filter instances, calculator instances or block-language
 * records. Both Create methods follow the same path: they parse the text, read OperatorName, ask
 * BlockFactory for an instance by that name, then pass the whole original string to that
 * instance's LoadSettingsFromText. A missing name, a null or throwing factory result, or a
 * throwing settings load is reported through the returned object's Error rather than thrown, while
 * malformed JSON still throws from JToken.Parse. ConvertJsonStringToValdetorBlockLanguage instead
 * logs unreadable JSON and returns null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Blocks.Factory;
using valdetor.SuperLogging;

namespace valdetor.Engine.Blocks
{
    public class ValdetorOperatorFactory
    {
        public const string FilterBlock = "FilterBlock";
        public const string CalculatorBlock = "CalculatorBlock";

        /// <summary>
        /// Create a filter based on a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static ValdetorFilterReturn CreateFilterFromJson(string jsonString)
        {
            var json = JToken.Parse(jsonString);
            var result = new ValdetorFilterReturn();
            if (json == null)
            {
                return result.Error("Invaslid json string: " + jsonString);
            }
            // The null-conditional turns a missing OperatorName key into null, which is reported
            // as a missing name instead of throwing.
            var name = json["OperatorName"]?.ToString();
            if (name == null)
            {
                return result.Error("Missing OperatorName: " + jsonString);
            }
            result.BlockOperatorName = name;

            IFilter filter;
            try
            {
                filter = BlockFactory.GenerateFilter(name);
                if (filter == null)
                {
                    return result.Error("Couldn't generate filter: " + name);
                }
            } 
            catch (Exception exc)
            {
                return result.Error("Couldn't generate filter: " + name + " " + Environment.NewLine, exc);
            }

            try
            {
                // Settings come from the full original string, so OperatorName and every other key
                // reach the filter, not just its own settings.
                filter.LoadSettingsFromText(jsonString);
            } 
            catch (Exception exc)
            {
                return result.Error("Couldn't load settings from text: " + jsonString + " " + Environment.NewLine, exc);
            }

            result.Success = true;
            result.Filter = filter;
            return result;
        }

        /// <summary>
        /// Create a block information based on a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static ValdetorCalculatorReturn CreateCalculatorFromJson(string jsonString)
        {
            var result = new ValdetorCalculatorReturn();
            if (jsonString == null)
            {
                return result.Error("json string is null: " + jsonString);
            }
            var json = JToken.Parse(jsonString);
            if (json == null)
            {
                return result.Error("Invaslid json string: " + jsonString);
            }
            var name = json["OperatorName"]?.ToString();
            if (name == null)
            {
                return result.Error("Missing OperatorName: " + jsonString);
            }
            result.BlockOperatorName = name;


            // Because calc is dynamic, LoadSettingsFromText is bound at run time, and a calculator
            // without that method fails inside the catch below as a binder exception.
            dynamic calc;
            try
            {
                calc = BlockFactory.GenerateCalculator(name);
                if (calc == null)
                {
                    return result.Error("Couldn't generate calculator: " + name);
                }
            }
            catch (Exception exc)
            {
                return result.Error("Couldn't generate calculator: " + name, exc);
            }


            try
            {
                calc.LoadSettingsFromText(jsonString);
            }
            catch (Exception exc)
            {
                return result.Error("Couldn't load settings from text: " + jsonString, exc);
            }

            result.Success = true;
            result.Calculator = calc;
            return result;
        }

        public static ValdetorBlockLanguage ConvertJsonStringToValdetorBlockLanguage(string jsonString)
        {
            // A null or empty string throws here, but whitespace-only text gets through and fails
            // in parsing instead.
            ArgumentException.ThrowIfNullOrEmpty(jsonString, nameof(jsonString));

            JObject json = null;
            try
            {
                // Text that JObject.Parse cannot read as an object is logged and turned into a
                // null return rather than an exception.
                json = JObject.Parse(jsonString);
            }
            catch (JsonReaderException e)
            {
                Log.Error(e, $"Couldn't read '{jsonString}' as JSON string");
            }

            if (json == null)
            {
                return null;
            }

            var valdetorLanguage = new ValdetorBlockLanguage()
            {
                BlockTypeName = json["BlockTypeName"]?.Value<string>(),
                OperatorName = json["OperatorName"]?.Value<string>()
            };
            // Removing these keys keeps them out of the serialized settings, so
            // {"BlockTypeName":"X","OperatorName":"Y","A":1} leaves only A for BlockSettings.
            json.Remove("BlockTypeName");
            json.Remove("OperatorName");

            // When a JsonStrings value is present, that string is used as the settings verbatim
            // and the rest of the object is ignored.
            var blockSettings = json["JsonStrings"]?.Value<string>();

            if (blockSettings == null)
            {
                valdetorLanguage.BlockSettings = ValdetorJson.SerializeObject(json);
            }
            else
            {
                valdetorLanguage.BlockSettings = blockSettings;
            }

            return valdetorLanguage;
        }
    }
}
