/*
 * Plain record pairing an ActionTriggerType with a details string for an action's trigger. It
 * holds no logic.
 */
namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    using valdetor.AutomatedActions.Models;
    using valdetor.DatabaseRepository.Models;
    
    public record ActionsTriggerData
    {
        #region Properties

        public ActionTriggerType TriggerType { get; set; }

        public string Details { get; set; }

        #endregion
    }
}
