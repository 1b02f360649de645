/*
 * Renders the body of a block panel: an outer relatively positioned div and, unless the panel is
 * collapsed, an inner scrollable div that holds the child content. At initialization it looks up
 * the view mapper for the block's operator type name and stores the mapper's BlockType. If that
 * lookup fails, the error is logged and BlockType keeps its default enum value.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace valdetor.Studio.Shared.Components.ValdetorBlockNotebook
{
    public class ValdetorBlockPanelContentComponent : ComponentBase
    {
        [CascadingParameter] public ValdetorBlockNotebookDashboardComponent NotebookDashboardComponent { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public bool IsCollapsed { get; set; }
        [Inject] public required ValdetorViewFactory ValdetorViewFactory { get; set; }
        [Inject] public required ILogger<ValdetorBlockPanelContentComponent> Log { get; set; }

        [Parameter] public BaseBlock Block { get; set; }

        public EBlockType BlockType { get; private set; }

        /// <summary>
        /// A null Block or a failing mapper lookup throws inside the try, so initialization never
        /// fails and BlockType stays at the enum default.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                var viewMapper = ValdetorViewFactory.GetMapper(Block.GetOperatorTypeName(), false);
                BlockType = viewMapper.BlockType;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-relative");
            if (!IsCollapsed)
            {
                // Mini mode keeps only the horizontal padding (tw-px-4), while normal mode pads
                // all sides (tw-p-4); the cascaded dashboard component must be present whenever
                // the panel is expanded.
                var padding = NotebookDashboardComponent.MiniMode ? "tw-px-4" : "tw-p-4";
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-overflow-y-auto tw-overflow-x-hidden " + padding);
                builder.AddContent(4, ChildContent);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
