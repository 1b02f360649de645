using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;

#nullable enable

namespace valdetor.CalculatorViews.Compare.Trend
{
    public class CalculatorTrendDisplaySettings : PanelSettings
    {
        public TrendDisplayType DisplayType { get; set; }

        /// <summary>
        /// "G" is the general .NET numeric format string.
        /// </summary>
        public string DisplayFormat { get; set; } = "G";

        /// <summary>
        /// True means a rise in the measure shows as good.
        /// </summary>
        public bool IsIncreaseGood { get; set; } = true;

        public CalculatorTrendDisplaySettings()
        {
        }

        /// <summary>
        /// Only SingleValue and MultipleValues set a panel size; any other trend type keeps the
        /// PanelSizeX and PanelSizeY defaults from PanelSettings.
        /// </summary>
        public CalculatorTrendDisplaySettings(TrendTypeEnum trendType)
        {
            switch (trendType)
            {
                case TrendTypeEnum.SingleValue:
                    PanelSizeX = 2;
                    PanelSizeY = 1;
                    break;

                case TrendTypeEnum.MultipleValues:
                    PanelSizeX = 3;
                    PanelSizeY = 4;
                    break;
            }
        }
    }
}
