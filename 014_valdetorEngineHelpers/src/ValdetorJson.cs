using Newtonsoft;
using Newtonsoft.Json;

namespace valdetor.Engine.Helpers
{
    /// <summary>
    /// Provides JSON serialization and deserialization functionality for CyraNex objects.
    /// This class uses Newtonsoft.Json internally for consistent JSON handling across the application.
    /// </summary>
    public class ValdetorJson
    {
        /// <summary>
        /// Serializes an object to a JSON string.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>A JSON string representing the serialized object.</returns>
        public static string SerializeObject(object obj)
        {
            // Newtonsoft default settings apply, so output can differ from JsonSuperConverter,
            // which uses System.Text.Json.
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }

        /// <summary>
        /// Serializes an object to a JSON string without formatting.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>A compact JSON string representing the serialized object.</returns>
        public static string SerializeObjectNoFormatting(object obj)
        {
            // Same settings as SerializeObject, only without indentation or line breaks.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Deserializes a JSON string to an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to deserialize to.</typeparam>
        /// <param name="text">The JSON string to deserialize.</param>
        /// <returns>An object of type T populated with data from the JSON string.</returns>
        public static T DeserializeObject<T>(string text)
        {
            // Under Newtonsoft defaults, property names match case-insensitively and JSON members
            // with no matching property are ignored.
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
