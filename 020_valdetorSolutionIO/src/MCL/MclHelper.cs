using valdetor.Engine.ConfigurationLanguage.Configuration;
using Newtonsoft.Json;

namespace valdetor.SolutionIO.MCL
{
    class MclHelper
    {
        /// <summary>
        /// Converts an MCL object into the JSON output we use for the configuration files
        /// </summary>
        /// <param name="mcl">MclConfiguration object that we want to convert to JSON text</param>
        /// <returns>JSON text of the mcl configuration, using the default indent format.</returns>
        public static string MclToJson(MclConfiguration mcl)
        {
            // Uses Newtonsoft default settings apart from indentation, so property names follow
            // the configuration classes.
            return JsonConvert.SerializeObject(mcl, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns null when the JSON text is the literal null; malformed JSON throws from the
        /// serializer.
        /// </summary>
        public static MclConfiguration? JsonToMcl(string json)
        {
            return JsonConvert.DeserializeObject<MclConfiguration>(json);
        }
    }
}
