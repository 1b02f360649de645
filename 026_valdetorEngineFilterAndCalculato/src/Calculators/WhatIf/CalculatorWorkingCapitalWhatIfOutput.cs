using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators.WhatIf
{
    /// <summary>
    /// Represents a single month's average working capital in the time series.
    /// </summary>
    public class WorkingCapitalMonth
    {
        /// <summary>
        /// The first day of the month (e.g., 2024-01-01).
        /// </summary>
        public DateTime YearMonth { get; set; }

        /// <summary>
        /// The average working capital for this month.
        /// </summary>
        public double AverageWorkingCapital { get; set; }
    }

    /// <summary>
    /// Represents a single day's working capital state.
    /// </summary>
    public class WorkingCapitalDay
    {
        /// <summary>
        /// The date (set to midnight - start of day).
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The working capital level on this day.
        /// </summary>
        public double WorkingCapital { get; set; }
    }

    /// <summary>
    /// Output from the Working Capital What-If calculator.
    /// </summary>
    public class CalculatorWorkingCapitalWhatIfOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Creates a new instance of the CalculatorWorkingCapitalWhatIfOutput class.
        /// </summary>
        public CalculatorWorkingCapitalWhatIfOutput()
        {
            // Both stats objects are created here and the properties have no setters, so callers
            // fill them in place and never see null.
            BeforeStats = new WorkingCapitalStats();
            AfterStats = new WorkingCapitalStats();
        }

        /// <summary>
        /// Statistics for the baseline scenario without changes.
        /// </summary>
        public WorkingCapitalStats BeforeStats { get; }

        /// <summary>
        /// Statistics for the scenario with changes applied.
        /// </summary>
        public WorkingCapitalStats AfterStats { get; }

        /// <summary>
        /// The change in working capital (after - before).
        /// </summary>
        public double WorkingCapitalChange
        {
            // Recomputed on each read from both stats objects, so it always reflects their current
            // averages; a positive value means the scenario raises working capital.
            get { return AfterStats.AverageWorkingCapital - BeforeStats.AverageWorkingCapital; }
        }

        /// <summary>
        /// The relative change in working capital as a fraction of the baseline.
        /// </summary>
        public double WorkingCapitalChangeInPercent
        {
            get
            {
                if (BeforeStats.AverageWorkingCapital > 0)
                {
                    // The result is a fraction, not a percentage: a baseline of 200 and a scenario
                    // of 250 give 50 / 200 = 0.25.
                    return WorkingCapitalChange / BeforeStats.AverageWorkingCapital;
                }
                // A baseline average of zero or below yields 0 rather than dividing, so a negative
                // baseline never flips the sign and a zero baseline never gives infinity or NaN.
                return 0;
            }
        }
    }
}
