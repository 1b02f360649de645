/*
 * Base for selectors, which turn a calculator block into a SelectorOutput, judge whether a data
 * type or value suits them, and save or load their settings as text.
 */
using System;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    public abstract class SelectorBase
    {
        [JsonProperty]
        public DashboardSizeEnum DefaultPanelSize { get; set; }

        [JsonProperty]
        public string DefaultPanelType { get; set; }

        public abstract SelectorOutput Select(CalculatorBlock block);

        public abstract string SaveSettingsToString();

        public abstract void LoadSettingsFromText(string text);

        public abstract bool IsDataTypeValid(Type dataType);

        public abstract bool IsDataValid(object data);
    }
}
