/*
 * Fallback block editor shown when an editor cannot load. It renders a fixed heading, every
 * lifecycle and editor hook it overrides does nothing, and both GetParameters overloads return
 * null, so callers get no parameters from it.
 */
using System.Collections.Generic;
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using System.Threading.Tasks;

namespace valdetor.BlockViews.CommonViews.Errors
{
    public class ErrorEditor : ValdetorEditorBase
    {
        protected override void OnInitialized()
        {
        }
     
        public override Dictionary<string, object>? GetParameters(BaseBlock? block)
        {
            return null;
        }
        
        /// <summary>
        /// A separate overload, not an override, which the compiler picks when the argument's
        /// static type is EnrichmentBlock.
        /// </summary>
        public Dictionary<string, object>? GetParameters(EnrichmentBlock? block)
        {
            return null;
        }

        protected override void NotifyParent(bool success) { }
        protected override void SetDefaultValues(SuperCaseView? caseView) { }
        public override void ValidateInputSettings() { }
        public override Task AutoGenerateTitle() { return Task.CompletedTask; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Error Loading this Block Editor</h3>");
        }
    }
}
