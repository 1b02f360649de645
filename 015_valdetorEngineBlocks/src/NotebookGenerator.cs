using System;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// Generate default layouts to add onto a notebook on initial load in the App
    /// </summary>
    public class NotebookGenerator
    {
        /// <summary>
        /// Adds a frequency calculator block for each valid event and case column
        /// </summary>
        /// <param name="notebook">The notebook to add the default blocks to</param>
        /// <param name="execute">Execute the notebook as blocks were added</param>
        public static void AddAllAttributeFrequencyCalculators(ValdetorNotebook notebook, bool execute = true)
        {
            // Throws if the notebook's output block has no case view yet, so the notebook must
            // have run before defaults are added.
            var caseView = notebook.OutputBlock.OutputCaseView;
            // Each frequency calculator keeps at most this many top values per column.
            var topValuesCount = 100;

            // Checked before either column lookup, so no block is added when there is no case
            // view.
            ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));
            var eventLogColumns = CalculatorEventFrequencyByEventColumn.GetValidEventColumns(caseView);
            foreach (var column in eventLogColumns)
            {
                var block = new CalculatorBlock();
                block.Title = "Frequency: " + column;
                block.Calculator = new CalculatorEventFrequencyByEventColumn(column, topValuesCount);
                // With execute true the notebook runs after every single block, once per column.
                notebook.AddBlock(block, execute);
            }
            var caseColumns = CalculatorCaseFrequencyByCaseColumn.GetValidCaseColumns(caseView);
            foreach (var column in caseColumns)
            {
                var block = new CalculatorBlock();
                block.Title = "Frequency: " + column;
                block.Calculator = new CalculatorCaseFrequencyByCaseColumn(column, topValuesCount);
                notebook.AddBlock(block, execute);
            }
        }

        /// <summary>
        /// Generates the default layout for the log information calculator
        /// </summary>
        /// <param name="valdetorNotebook">The notebook to add the default blocks to</param>
        /// <param name="execute">Execute the notebook as blocks were added in</param>
        public static void AddLogInfo(ValdetorNotebook valdetorNotebook, bool execute = true)
        {
            var block = new CalculatorBlock();
            block.Title = "Log Information";
            block.Calculator = new CalculatorLogInfo();
            valdetorNotebook.AddBlock(block, execute);
        }

        /// <summary>
        /// Generates the default layout for the filter pipeline data quality filter
        /// </summary>
        /// <param name="valdetorNotebook">The notebook to add the default blocks to</param>
        /// <param name="execute">Execute the notebook as blocks were added in</param>
        public static void SmallEndsFilter(ValdetorNotebook valdetorNotebook, bool execute = true)
        {
            // Both small-end thresholds are fixed at 0.1; their meaning lies in FilterSmallEnds.
            var filter = new FilterSmallEnds(0.1, 0.1);
            var block = new FilterBlock("Small ends filter", filter);
            valdetorNotebook.AddBlock(block, execute);
        }

        /// <summary>
        /// Generates the default layout for the filter pipeline case duration filter
        /// </summary>
        /// <param name="valdetorNotebook">The notebook to add the default blocks to</param>
        /// <param name="execute">Execute the notebook as blocks were added in</param>
        public static void Add2XStdevMeanDuration(ValdetorNotebook valdetorNotebook, bool execute = true)
        {
            var averageCalculator = new CalculatorCaseDurationMean();
            // Both calculators below read this case view, so it is checked once up front.
            ArgumentNullException.ThrowIfNull(valdetorNotebook.OutputBlock.OutputCaseView, "valdetorNotebook.OutputBlock.OutputCaseView");
            // The cast assumes the mean calculator returns a TimeSpan as its single value; any
            // other type throws here.
            var averageDuration = (TimeSpan)averageCalculator.Calculate(valdetorNotebook.OutputBlock.OutputCaseView).SingleValue;

            var deviationCalculator = new CalculatorCaseDurationStdev();
            TimeSpan deviation = (TimeSpan)deviationCalculator.Calculate(valdetorNotebook.OutputBlock.OutputCaseView).SingleValue;
            // The filter keeps cases within the mean plus or minus two standard deviations.
            var deviationInTicks = deviation.Ticks * 2;

            TimeSpan minimumDuration = new TimeSpan(0);
            // The lower bound is clamped at zero so it never goes negative. For example, a mean of
            // 3 hours with a stdev of 2 hours gives 4 hours of deviation, so the minimum is 0 and
            // the maximum is 7 hours.
            if (averageDuration.Ticks > deviationInTicks)
            {
                minimumDuration = new TimeSpan(averageDuration.Ticks - deviationInTicks);
            }

            // The upper bound is not clamped and can overflow TimeSpan for extreme durations.
            TimeSpan maximumDuration = averageDuration.Add(new TimeSpan(deviationInTicks));
            var filter = new FilterCaseDuration(minimumDuration, maximumDuration);
            var block = new FilterBlock("Duration 2 x Stdev", filter);
            valdetorNotebook.AddBlock(block, execute);
        }
    }
}
