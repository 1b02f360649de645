/*
 * Renders the datasets section as one full-height div whose overflow is hidden, containing only
 * DatasetManagementComponent, so all dataset behaviour comes from that child.
 */
namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Data
{
    public class DatasetsSection : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-h-full tw-overflow-hidden");
            // The component is opened and closed with nothing between, so it gets no parameters or
            // child content.
            __builder.OpenComponent<global::valdetor.Studio.Shared.Pages.DataSets.DatasetManagement.DatasetManagementComponent>(2);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
