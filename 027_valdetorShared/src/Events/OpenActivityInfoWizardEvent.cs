using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens the activity info wizard for a case view.
/// </summary>
public class OpenActivityInfoWizardEvent
{
    public SuperCaseView CaseView { get; set; }
}
