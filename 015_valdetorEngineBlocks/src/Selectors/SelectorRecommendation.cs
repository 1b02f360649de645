/*
 * A selector that accepts only data whose type is exactly DateTime. SelectDate wraps a given date
 * as the output. The block-based Select returns an empty output with a null value and no flags.
 * MaxCount and SortAscending are only saved and restored as JSON.
 */
using System;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    public class SelectorRecommendation : SelectorBase
    {
        public int MaxCount { get; set; }

        public bool SortAscending { get; set; }

        public override bool IsDataTypeValid(Type dataType)
        {
            if (dataType == typeof(DateTime))
                return true;
            return false;
        }

        public override bool IsDataValid(object data)
        {
            // Data must be non-null, since its runtime type is read.
            return this.IsDataTypeValid(data.GetType());
        }

        public override void LoadSettingsFromText(string text)
        {
            // A null parse leaves all four settings unchanged.
            SelectorRecommendation obj = JsonConvert.DeserializeObject<SelectorRecommendation>(text);
            if (obj != null)
            {
                DefaultPanelSize = obj.DefaultPanelSize;
                DefaultPanelType = obj.DefaultPanelType;
                MaxCount = obj.MaxCount;
                SortAscending = obj.SortAscending;
            }
        }

        public override string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public SelectorOutput SelectDate(DateTime date)
        {
            return new SelectorOutput {OutputValue = date};
        }

        public override SelectorOutput Select(CalculatorBlock block)
        {
            return new SelectorOutput();
        }
    }
}
