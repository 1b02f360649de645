using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace valdetor.Engine.Blocks.AlertOperators
{
	/// <summary>
	/// Writes an alert operator as its class name and its own settings text, and reads it back by
	/// creating that class and loading the settings into it, so the concrete operator survives a round
	/// trip through the abstract AlertOperatorBase property.
	/// </summary>
	public class AlertOperatorConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(AlertOperatorBase).IsAssignableFrom(objectType);
		}

		public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
		{
			if (value is not AlertOperatorBase alertOperator)
			{
				writer.WriteNull();
				return;
			}

			writer.WriteStartObject();
			writer.WritePropertyName("OperatorTypeName");
			writer.WriteValue(alertOperator.GetType().Name);
			writer.WritePropertyName("Settings");
			writer.WriteValue(alertOperator.SaveSettingsToString());
			writer.WriteEndObject();
		}

		public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			var json = JObject.Load(reader);
			var alertOperator = AlertBlock.GenerateAlertOperator(json.Value<string>("OperatorTypeName"));
			var settings = json.Value<string>("Settings");
			if (alertOperator != null && settings != null)
				alertOperator.LoadSettingsFromText(settings);
			return alertOperator;
		}
	}
}
