using System.Text.Json;
using System.Text.Json.Serialization;

namespace valdetor.Engine.Helpers
{
    /// <summary>
    /// System.Text.Json helper. Its serialize and deserialize options differ, so enums do not
    /// round-trip the same way as in ValdetorJson.
    /// </summary>
    public class JsonSuperConverter
    {
        private readonly static JsonSerializerOptions DeserializeOptions = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() }
        };

        public static string SerializeObject(object value)
        {
            // Enums are written as numbers, because these options carry no enum converter.
            return JsonSerializer.Serialize(value, new JsonSerializerOptions() { WriteIndented = true });
        }

        public static T DeserializeObject<T>(string value)
        {
            // Enum values are read from either names or numbers.
            return JsonSerializer.Deserialize<T>(value, DeserializeOptions);
        }
    }
}
