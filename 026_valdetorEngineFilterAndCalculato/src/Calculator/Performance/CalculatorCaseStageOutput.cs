/*
 * Holds the result of the stage calculation: four case views that split the cases into normal,
 * medium, high and unknown (no duration value) bands, plus the alarm level and the largest
 * duration in the worst non-empty band. The count properties read each view's rows on demand
 * rather than storing numbers.
 */
using System;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class CalculatorCaseStageOutput : CalculatorOutputBase
    {
        public SuperCaseView NormalCaseView { get; set; }

        public SuperCaseView MediumCaseView { get; set; }

        public SuperCaseView HighCaseView { get; set; }

        public SuperCaseView UnknownView { get; set; }

        public TimeSpan? AlarmTime { get; set; }

        public StageAlarmLevel AlarmLevel { get; set; }


        public CalculatorCaseStageOutput(SuperCaseView normalCaseView, SuperCaseView mediumCaseView, SuperCaseView highCaseView, SuperCaseView unknownCaseView)
        {
            NormalCaseView = normalCaseView;
            MediumCaseView = mediumCaseView;
            HighCaseView = highCaseView;
            UnknownView = unknownCaseView;
        }

        /// <summary>
        /// Counts are read live from each view's Rows, so every view given to the constructor must
        /// be non-null or these getters throw.
        /// </summary>
        public int NormalCount => NormalCaseView.Rows.Count;

        public int MediumCount => MediumCaseView.Rows.Count;

        public int HighCount => HighCaseView.Rows.Count;

        public int UnknownCount => UnknownView.Rows.Count;
    }
}
