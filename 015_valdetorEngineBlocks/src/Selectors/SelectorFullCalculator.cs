/*
 * A selector that accepts any data and keeps a calculator block id, a display type and JSON text
 * as saved settings. Selecting only reports whether the block has output data, and the output
 * value is null in both cases.
 */
using System;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    public class SelectorFullCalculator : SelectorBase
    {
        public Guid CalculatorBlockId { get; set; }

        public string DisplayType { get; set; }

        public string JsonText { get; set; }

        public override SelectorOutput Select(CalculatorBlock block)
        {
            // Without output data the result carries a warning; otherwise it is an empty output
            // with no warning or error.
            if (block.OutputData == null)
                return new SelectorOutput {OutputValue = null, HasWarning = true, WarningMessage = "No data available"};

            return new SelectorOutput {OutputValue = null};
        }

        public override string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public override void LoadSettingsFromText(string text)
        {
            SelectorFullCalculator obj = JsonConvert.DeserializeObject<SelectorFullCalculator>(text);
            if (obj != null)
            {
                // Copies every setting from the parsed object; a null parse changes nothing.
                CalculatorBlockId = obj.CalculatorBlockId;
                DisplayType = obj.DisplayType;
                JsonText = obj.JsonText;
                DefaultPanelSize = obj.DefaultPanelSize;
                DefaultPanelType = obj.DefaultPanelType;
            }
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            return true;
        }

        public override bool IsDataValid(object data)
        {
            return true;
        }
    }
}
