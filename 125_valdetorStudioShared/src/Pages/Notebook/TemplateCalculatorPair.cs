using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Pages.Notebook
{
    /// <summary>
    /// Represents a pair of a BlockTemplate and its associated CalculatorBlock
    /// </summary>
    public class TemplateCalculatorPair
    {
        /// <summary>
        /// Unique identifier for this pair
        /// </summary>
        public Guid PairId { get; set; }

        /// <summary>
        /// The database template
        /// </summary>
        public TblBlockTemplate Template { get; set; } = null!;

        /// <summary>
        /// The calculator block in the notebook (null if not loaded)
        /// </summary>
        public CalculatorBlock? Calculator { get; set; }

        /// <summary>
        /// Panel type identifier (Column, Event, etc.)
        /// </summary>
        public string PanelType { get; set; } = string.Empty;
    }
}
