/*
 * Blazor component that renders a node's child content inside a CSS grid cell placed from the
 * node's X and Y, and registers itself with the cascading ProcessMiningMapV303 after its first
 * render. SetNodeVisiblity later hides or shows it by re-rendering with a transparent class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Super.ProcessMap
{
    public class ProcessNodeWrapper : ComponentBase
    {
        [Parameter]
        public ProcessNode? Node { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [CascadingParameter]
        public ProcessMiningMapV303? ProcessMap { get; set; }

        public string? ElementID { get; private set; }

        public bool IsHidden { get; private set; }
        protected override void OnInitialized()
        {
            // Computed once, so a later change to Node or ProcessMap does not update the id; a
            // null Node or map leaves its segment empty.
            this.ElementID = $"nodeElementWrapper_{this.Node?.Name}_{this.ProcessMap?.ProcessMapId}";
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && this.ProcessMap != null)
            {
                await this.ProcessMap.AddRenderedNode(this);
            }
        }

        public void SetNodeVisiblity(bool isHidden = false)
        {
            this.IsHidden = isHidden;
            this.StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var virtualClass = this.Node?.Virtual == true ? "" : "panzoom-exclude tw-cursor-auto tw-z-40";
            // Opacity hides the node while it still holds its grid cell.
            var hiddenClass = this.IsHidden ? "tw-opacity-0" : "";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", this.ElementID);
            builder.AddAttribute(2, "class", " " + virtualClass + "  tw-flex tw-justify-center tw-items-center  " + hiddenClass);
            // A node at X 0, Y 0 lands in column 2, row 1.
            builder.AddAttribute(3, "style", $"grid-column:{this.Node?.X + 2};grid-row:{this.Node?.Y + 1}");
            builder.AddContent(4, this.ChildContent);
            builder.CloseElement();
        }

    }
}
