/*
 * Holds one date choice either as a fixed Time or as a count of periods of a TimeVariableEnum unit
 * with a direction, and PeriodsToAdd turns the count and direction into one signed number.
 */
using System;

namespace valdetor.Engine.FilterAndCalculator.Filter.Date
{
    public class DateSelection
    {
        public DateSelection()
        {
        }

        public DateSelection(DateTime? time)
        {
            Time = time;
            Variable = TimeVariableEnum.NotUsed;
            NumberOfPeriods = 0;
        }

        /// <summary>
        /// The count must be zero or more because the sign comes only from TimeDirection; a
        /// negative count throws ArgumentException.
        /// </summary>
        public DateSelection(TimeVariableEnum variable, int numberOfPeriods, TimeDirectionEnum timeDirection = TimeDirectionEnum.Past)
        {
            if (numberOfPeriods < 0)
            {
                throw new ArgumentException("numberOfPeriods cannot be negative");
            }

            Variable = variable;
            NumberOfPeriods = numberOfPeriods;
            TimeDirection = timeDirection;
        }

        public DateTime? Time { get; set; }
        public TimeVariableEnum Variable { get; set; }
        public int NumberOfPeriods { get; set; }
        public TimeDirectionEnum TimeDirection { get; set; }

        public int PeriodsToAdd
        {
            get
            {
                // Future keeps the count and any other direction negates it, so 3 periods in the
                // Past give -3.
                if (TimeDirection == TimeDirectionEnum.Future)
                    return NumberOfPeriods;
                else
                    return -NumberOfPeriods;
            }
        }
    }
}
