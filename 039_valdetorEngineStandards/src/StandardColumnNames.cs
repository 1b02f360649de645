/*
 * Fixed column names of the standard view; ActivityName and ActivityTime equal the Names of the
 * service-ticket attributes of the same names.
 */
namespace valdetor.Engine.Standards
{
    /// <summary>
    /// Colulmn names for standard view
    /// </summary>
    public class StandardColumnNames
    {
        public const string ActivityName = "ActivityName";

        public const string ActivityTime = "ActivityTime";

        public const string ExpectedOrder = "ExpectedOrder";

        public const string valdetorVersion = "valdetorVersion";

        public const string valdetorSourceSolution = "valdetorSourceSolution";
    }
}
