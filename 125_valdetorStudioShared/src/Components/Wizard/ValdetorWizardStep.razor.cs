/*
 * Shows its ChildContent only while it is the wizard's current step and renders nothing otherwise.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Components.Wizard
{
    public class ValdetorWizardStep : ComponentBase
    {
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public int StepNumber { get; set; }

        [Parameter]
        public int CurrentStep { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Zero on either side means no active step, so a CurrentStep of 0 hides every step,
            // including one numbered 0.
            bool isActive = CurrentStep != 0 && StepNumber != 0 && CurrentStep == StepNumber;
            if (isActive)
            {
                builder.AddContent(0, ChildContent);
            }
        }
    }
}
