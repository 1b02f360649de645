/*
 * Reads a block's single scalar output value and passes it on with the configured format text
 * under the "FormatText" key of ExtraOptions. Settings round-trip as JSON through
 * SaveSettingsToString and LoadSettingsFromText, and the validity checks accept only the listed
 * scalar types.
 */
using System;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    /// <summary>
    /// With OptIn, Json.NET reads and writes only members marked JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SelectorSingleValue : SelectorBase
    {
        [JsonProperty]
        public string FormatText;


        public override SelectorOutput Select(CalculatorBlock block)
        {
            // A null OutputData gives a warning output instead of an exception.
            if (block.OutputData is not object)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = "No data available" };

            var output = new SelectorOutput

            {
                OutputValue = block.OutputData.SingleValue
            };
            output.ExtraOptions.Clear();
            // FormatText is required here, so a selector loaded without it throws rather than
            // returning a warning.
            ArgumentNullException.ThrowIfNull(FormatText, nameof(FormatText));
            output.ExtraOptions.Add("FormatText", FormatText);
            return output;
        }

        public override string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public override void LoadSettingsFromText(string text)
        {
            var newSelector = JsonConvert.DeserializeObject<SelectorSingleValue>(text);
            // Deserializing the text "null" yields null and leaves the current settings unchanged.
            if (newSelector != null)
            {
                FormatText = newSelector.FormatText;

                DefaultPanelSize = newSelector.DefaultPanelSize;
                DefaultPanelType = newSelector.DefaultPanelType;
            }
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            // The match is exact, so decimal, DateTime or other types are rejected.
            if (dataType == typeof(string) || dataType == typeof(byte) || dataType == typeof(short) || dataType == typeof(int) || dataType == typeof(long) || dataType == typeof(float) || dataType == typeof(double) || dataType == typeof(bool))
            {
                return true;
            }

            return false;
        }

        public override bool IsDataValid(object data)
        {
            if (!IsDataTypeValid(data.GetType()))
                return false;
            return true;
        }
    }
}
