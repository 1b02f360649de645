using System;
using valdetor.Engine.Model;
using valdetor.SuperLogging;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// A delegate for the sucessful execution of a block
    /// </summary>
    /// <param name="executedBlock">The Block that was executed</param>
    public delegate void ExecutedDelegate(BaseBlock executedBlock);

    /// <summary>
    /// A delegate for a block that was cleared
    /// </summary>
    /// <param name="clearedBlock">The Block that was cleared</param>
    public delegate void ClearedDelegate(BaseBlock clearedBlock);

    /// <summary>
    /// A delegate for a successful execution of a notebook
    /// </summary>
    /// <param name="executedNotebook">The Notebook that was executed</param>
    /// <param name="durationMs">Duration of the block in Milliseconds</param>
    public delegate void NotebookExecutedDelegate(ValdetorNotebook executedNotebook, long durationMs);

    /// <summary>
    /// An Enum that represents the Status of the CoPilot Panel on page load.
    /// </summary>
    public enum CopilotInitialStatusEnum
    {
        /// <summary>
        /// The CoPilot panel will be expanded to full view on page load.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Copilot Expanded")]
        CopilotExpanded = 1,

        /// <summary>
        /// The CoPilot panel will be collapsed on page load.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Copilot Collapsed")]
        CopilotCollapsed = 2,

        /// <summary>
        /// The CoPilot panel will remain hidden.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "No Copilot")]
        NoCopilot = 3,
    }
}
