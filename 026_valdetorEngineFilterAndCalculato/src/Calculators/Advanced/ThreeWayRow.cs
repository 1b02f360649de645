using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    /// <summary>
    /// The 3 values that should match in a three way match
    /// </summary>
    public class ThreeWayRow
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ThreeWayRow()
        {
        }

        /// <summary>
        /// Constructor that builds Row that holds the three results that should match in a three way matchs.
        /// </summary>
        /// <param name="caseRow">The case row that this Row goes with</param>
        /// <param name="value1">The first value in the row.</param>
        /// <param name="value2">The second value in the row.</param>
        /// <param name="value3">Sthe third value in the row.</param>
        public ThreeWayRow(SuperCaseRow caseRow, double value1, double value2, double value3)
        {
            // CaseRow has a private setter, so this constructor is the only way to set it. The
            // parameterless constructor leaves it null.
            CaseRow = caseRow;
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
        }
        /// <summary>
        /// The Case Row that this three way Row is for
        /// </summary>
        public SuperCaseRow CaseRow { get; private set; }

        /// <summary>
        /// The first compare value for the first object
        /// </summary>
        public double Value1 { get; set; }

        /// <summary>
        /// The second compare value for the second object.
        /// </summary>
        public double Value2 { get; set; }

        /// <summary>
        /// The thrid compare value for the third object,
        /// </summary>
        public double Value3 { get; set; }

        /// <summary>
        /// What index of the calulation was wrong to get this value wrong.
        /// </summary>
        public ThreeWayCompareEnum WrongIndex { get; set; }

        /// <summary>
        /// The index text name that indicates things should have been affected to correct it.
        /// </summary>
        public string WrongTextName { get; set; }

        /// <summary>
        /// The value that is wrong.
        /// </summary>
        public double WrongValue { get; set; }
    }
}
