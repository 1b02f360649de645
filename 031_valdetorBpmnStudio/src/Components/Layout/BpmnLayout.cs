using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BpmnStudio.Components.Layout
{
    /// <summary>Layout of the BPMN studio pages (repository, editor, approvals): the page body full size.</summary>
    public class BpmnLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bpmn-layout");
            builder.AddContent(2, Body);
            builder.CloseElement();
        }
    }
}
