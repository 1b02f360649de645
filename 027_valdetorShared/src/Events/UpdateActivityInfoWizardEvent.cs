/*
 * Event payload carrying one SuperCaseView instance to its subscribers.
 */
using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Events;

public class UpdateActivityInfoWizardEvent
{
    public SuperCaseView CaseView { get; set; }
}
