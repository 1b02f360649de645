/*
 * Plain record describing one action step: its position, its ActionStepType and a free-text
 * details string.
 */
namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    using valdetor.AutomatedActions.Models;
    using valdetor.DatabaseRepository.Models;
    using valdetor.Engine.Blocks;
    using System.Data.Common;
    
    public record ActionsStepsData
    {
        #region Properties

        /// <summary>
        /// Nothing here keeps Order unique or within a range.
        /// </summary>
        public int Order { get; set; }

        public ActionStepType StepType { get; set; }

        public string Details { get; set; }

        #endregion
    }
}
