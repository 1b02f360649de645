namespace valdetor.Engine.Model
{
    /// <summary>
    /// Defines how the column was created in the SuperField model.
    /// </summary>
    public enum SuperColumnType
    {
        /// <summary>
        /// The default value 0 means a plain data column, so an unset value reads as Data.
        /// </summary>
        Data = 0,

        /// <summary>
        /// Calculated as a part of loading the data.
        /// </summary>
        Calculated = 1,

        /// <summary>
        /// derived from a super column
        /// </summary>
        Derived = 2,

        /// <summary>
        /// Defines that the column represents the pass/fail condition of if the case has passed a conformance checker
        /// </summary>
        ConformanceIssue = 3,

        /// <summary>
        /// Defines that the column represents the performance check condition of if the case has passed a warning or violation for the performance check
        /// </summary>
        Performance = 4,

        /// <summary>
        /// The numeric values of a case reference dynamically by finding other cases
        /// </summary>
        Dynamic = 5,

        /// <summary>
        /// A column the program adds itself rather than one read from the data
        /// </summary>
        System = 6,

        /// <summary>
        /// The kinds of attribute the log overview sorts its tabs by and draws an icon for
        /// </summary>
        Case = 7, Text = 8, Time = 9, ValueList = 10, Integer = 11, WholeNumber = 12
    }
}
