using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace valdetor.Shared.Services.Copy
{
    public class CopyEntitySettings
    {
        /// <summary>
        /// Constructor to create the copy entity
        /// </summary>
        public CopyEntitySettings()
        {
            // Every new instance starts at Version 1; text without a Version field keeps this
            // value after loading.
            Version = 1;
        }

        /// <summary>
        /// The JSON key is "Entity", not "Type", so saved text and LoadFromString must both keep
        /// this name.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Entity")]
        public CopyEntity Type { get; set; }

        /// <summary>
        /// The Id of the Entity that is to be copied.
        /// </summary>
        public Guid Id { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// Method to store the class as a string value.
        /// </summary>
        public string SaveAsString()
        {
            // Enums are written as names, not numbers, so renaming a CopyEntity member breaks text
            // saved earlier.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters = { new JsonStringEnumConverter() }
            };

            return System.Text.Json.JsonSerializer.Serialize(this, options);
        }

        /// <summary>
        /// Method to load the settings from a string.
        /// </summary>
        public static CopyEntitySettings LoadFromString(string settings)
        {
            // Reads enum names through the same converter as SaveAsString; the literal "null"
            // yields null, and malformed JSON or an unknown enum name throws.
            var options = new JsonSerializerOptions
            {
                Converters = { new JsonStringEnumConverter() }
            };

            return System.Text.Json.JsonSerializer.Deserialize<CopyEntitySettings>(settings, options);
        }
    }
}
