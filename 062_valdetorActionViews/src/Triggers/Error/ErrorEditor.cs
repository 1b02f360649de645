using Microsoft.AspNetCore.Components.Rendering;
using valdetor.AutomatedActions.Models;

namespace valdetor.ActionViews.Triggers.Error
{
    /// <summary>
    /// Shown when no editor is registered for a trigger type; it has nothing to validate or save.
    /// </summary>
    public class ErrorEditor : ActionTriggersEditorBase
    {
        public override void ValidateInputSettings() => MessageService?.ShowError("Editor not found.", null);

        protected override ActionTriggerDto GetActionTriggerDTO() => null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<p class=\"tw-font-Poppins tw-font-semibold tw-text-lg tw-w-full tw-text-center\">Editor not found.</p>");
        }
    }
}
