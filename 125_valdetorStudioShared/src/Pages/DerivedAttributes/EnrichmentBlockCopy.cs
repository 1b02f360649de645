using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    /// <summary>
    /// Class to hold copy of Block properties for copy paste
    /// </summary>
    public class EnrichmentBlockCopy
    {
        /// <summary>
        /// Block Title
        /// </summary>
        public string? BlockTitle { get; set; }

        /// <summary>
        /// Block Description
        /// </summary>
        public string? BlockDescription { get; set; }

        /// <summary>
        /// Block Type
        /// </summary>
        public EBlockType BlockType { get; set; }

        /// <summary>
        /// Block Operator Name
        /// </summary>
        public string? OperatorName { get; set; }

        /// <summary>
        /// Block Operator configuration JSON
        /// </summary>
        public string? OperatorSettings { get; set; }
    }
}
