/*
 * Editor for a save-package step that has no inputs; validation passes whenever a step object
 * exists, and GetActionStep returns that same object.
 */
using valdetor.Engine.Actions.Package;

namespace valdetor.ActionViews.Steps.SavePackage
{
    public class ActionStepSavePackageEditor : ActionStepsEditorBase
    {
        public ActionStepSavePackage ActionStep { get; set; }

        protected override void OnInitialized()
        {
            ActionStep = new ActionStepSavePackage();
        }

        public override void ValidateInputSettings()
        {
            if (ActionStep == null)
            {
                // MessageService may be null, in which case the failure is silent and the parent
                // is never notified.
                MessageService?.ShowError("A valid object is required.", null);
                return;
            }

            NotifyParent(true);
        }

        protected override valdetor.Engine.Actions.ActionStepBase GetActionStep()
        {
            return ActionStep;
        }
    }
}
