/*
 * Wraps Newtonsoft.Json for indented serialization and lenient deserialization, and strips
 * Markdown code fences from model replies before they are parsed.
 */
using Newtonsoft.Json;

namespace valdetor.Llm.Base;

public static class JsonHelper
{
    public static string SerializeObject(object obj)
    {
        return JsonConvert.SerializeObject(obj, Formatting.Indented);
    }

    public static T DeserializeObject<T>(string json)
    {
        // JSON properties with no matching member are skipped instead of throwing, and explicit
        // nulls and default values are still assigned.
        var settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            DefaultValueHandling = DefaultValueHandling.Include
        };
        return JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static string CleanResponse(string response)
    {
        return response
            .Replace("```json", "")
            .Replace("```", "")
            .Trim();
    }
}
