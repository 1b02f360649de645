using System;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Activity
{
	/// <summary>
	/// Reads the keep/remove setting of a filter whether it was saved as a boolean, as text
	/// ("true", "false") or as a number (non-zero keeps); writes it as a boolean.
	/// </summary>
	public class KeepSelectedSettingConvertor : JsonConverter<bool>
	{
		public override bool ReadJson(JsonReader reader, Type objectType, bool existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			switch (reader.TokenType)
			{
				case JsonToken.Boolean:
					return (bool)reader.Value;
				case JsonToken.Integer:
				case JsonToken.Float:
					return Convert.ToDouble(reader.Value) != 0;
				case JsonToken.String:
					var text = ((string)reader.Value)?.Trim();
					if (bool.TryParse(text, out var keep))
						return keep;
					if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number))
						return number != 0;
					throw new JsonSerializationException($"'{text}' is no keep/remove setting");
				case JsonToken.Null:
					return false;
				default:
					throw new JsonSerializationException($"Unexpected token {reader.TokenType} for a keep/remove setting");
			}
		}

		public override void WriteJson(JsonWriter writer, bool value, JsonSerializer serializer)
		{
			writer.WriteValue(value);
		}
	}
}
