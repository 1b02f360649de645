/*
 * Passes a calculator block's output case view straight through as the selected value. Only data
 * whose runtime type is exactly SuperCaseView is accepted. Panel defaults and the parameter
 * dictionary are saved and restored as JSON.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    public class SelectorCaseView : SelectorBase
    {
        public Dictionary<string, object> Parameters { get; set; } = null;

        public override bool IsDataTypeValid(Type dataType)
        {
            // The comparison is on the exact type, so a subclass of SuperCaseView is rejected.
            if (dataType == typeof(SuperCaseView))
                return true;
            return false;
        }

        public override bool IsDataValid(object data)
        {
            return this.IsDataTypeValid(data.GetType());
        }

        public override void LoadSettingsFromText(string text)
        {
            SelectorCaseView obj = JsonConvert.DeserializeObject<SelectorCaseView>(text);
            // A null parse, as from the JSON text null, leaves the current settings unchanged.
            if (obj != null)
            {
                DefaultPanelSize = obj.DefaultPanelSize;
                DefaultPanelType = obj.DefaultPanelType;
                Parameters = obj.Parameters;
            }
        }

        public override string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public override SelectorOutput Select(CalculatorBlock block)
        {
            return new SelectorOutput { OutputValue = block.OutputCaseView };
        }
    }
}
