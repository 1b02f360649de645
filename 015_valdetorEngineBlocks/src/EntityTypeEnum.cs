namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// An enumeration of the different Entity Types in Valdetor that can be encoded into a string
    /// to specify the object that is being destinated by the ID stored in the string.
    /// </summary>
    public enum EntityTypeEnum
    {
        /// <summary>
        /// No defined type. This represents an error condition
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// A valdetor Block.
        /// </summary>
        Block = 1,

        /// <summary>
        /// A valdetor Notebook.
        /// </summary>
        Notebook = 2,

        /// <summary>
        /// A valdetor Investigation.
        /// </summary>
        Investigation = 3,

        /// <summary>
        /// A valdetor Dataset.
        /// </summary>
        Dataset = 4,

        /// <summary>
        /// A valdetor dashboard
        /// </summary>
        Dashboard = 5,

        /// <summary>
        /// A panel in a valdetor dashboard.
        /// </summary>
        DashboardPanel = 6,

        /// <summary>
        /// A valdetor Filter Block.
        /// </summary>
        FilterBlock = 7,

        /// <summary>
        /// A valdetor Calculator Block.
        /// </summary>
        CalculatorBlock = 8,

        /// <summary>
        /// A valdetor Alert Block.
        /// </summary>
        AlertBlock = 9,

        /// <summary>
        /// A valdetor Dashboard Block.
        /// </summary>
        DashboardBlock = 10,

        /// <summary>
        /// A valdetor Processmap.
        /// </summary>
        Processmap = 11,

        /// <summary>
        /// A valdetor Operation Center.
        /// </summary>
        OperationCenter = 12,

        /// <summary>
        /// A valdetor Alert.
        /// </summary>
        Alert = 13,

        /// <summary>
        /// A valdetor Recommendation.
        /// </summary>
        Recommendation = 14,

        /// <summary>
        /// A finding a recommendation links to (entity links name it by this member name).
        /// </summary>
        Finding = 15,
    }
}
