/*
 * Placeholder dataset operator editor for when a block editor cannot load: it renders a fixed
 * heading, and its validation and default-value hooks do nothing.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.BlockViews.CommonViews.Errors
{
    public class EnrichmentErrorEditor : ValdetorDatasetOperatorEditorBase
    {

        public override void ValidateInputSettings() { }
        protected override void SetDefaultValuesOnInitialized(Engine.Model.Super.SuperCaseView caseView) { }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Error Loading this Block Editor</h3>");
        }
    }
}
