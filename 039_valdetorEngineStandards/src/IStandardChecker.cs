using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Standards
{
    /// <summary>
    /// Contract for recognising whether a log matches a known process standard, either from data or
    /// from column names alone.
    /// </summary>
    public interface IStandardChecker
    {
        /// <summary>
        /// Method to check the super case view to see if any data is a standard data
        /// </summary>
        /// <param name="caseView">The super case view to check</param>
        /// <returns></returns>
        StandardInfo CheckForStandard(SuperCaseView caseView);

        /// <summary>
        /// Checks to see if the log can possibly be a standard by checking the column names
        /// </summary>
        /// <param name="log">The super log view to check</param>
        /// <returns></returns>
        StandardInfo CheckColumnNames(SuperLog log);
    }
}
