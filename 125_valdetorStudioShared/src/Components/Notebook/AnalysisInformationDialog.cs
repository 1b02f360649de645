using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Engine.Blocks;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Notebook
{
    /// <summary>
    /// Dialog showing how an analysis (notebook) ran: its block counts by outcome, the total run
    /// time and one row per block. The caller works out the figures; the dialog only shows them.
    /// </summary>
    public class AnalysisInformationDialog : ComponentBase
    {
        private const string HeaderCellClass = "tw-px-4 tw-py-3 tw-text-left tw-font-semibold tw-text-gray-700";
        private const string CellClass = "tw-px-4 tw-py-3 tw-text-gray-700";

        /// <summary>
        /// One block of the analysis as shown in the dialog's table.
        /// </summary>
        public class BlockExecutionInfo
        {
            public string BlockType { get; set; }
            public string OperatorTypeName { get; set; }
            /// <summary>Formatted run time, or null when the block reports none.</summary>
            public string ExecutionTime { get; set; }
            public bool HasError { get; set; }
            /// <summary>Set together with HasError when the error is only a warning.</summary>
            public bool IsWarning { get; set; }
        }

        [Parameter] public ValdetorNotebook Notebook { get; set; }
        [Parameter] public ValdetorInvestigation Investigation { get; set; }
        [Parameter] public BaseBlock[] Blocks { get; set; }
        [Parameter] public List<BlockExecutionInfo> BlockInfoList { get; set; }
        [Parameter] public string TotalExecutionTime { get; set; }
        [Parameter] public int TotalBlocks { get; set; }
        [Parameter] public int SuccessCount { get; set; }
        [Parameter] public int ErrorCount { get; set; }
        [Parameter] public int WarningCount { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddAttribute(1, "IsDialogShown", true);
            builder.AddAttribute(2, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDialog));
            builder.AddAttribute(3, "Width", "60%");
            builder.AddAttribute(4, "Header", new RenderFragment(RenderHeader));
            builder.AddAttribute(5, "Body", new RenderFragment(RenderBody));
            builder.AddAttribute(6, "Footer", new RenderFragment(RenderFooter));
            builder.CloseComponent();
        }

        private Task CloseDialog()
        {
            return OnClose.InvokeAsync();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(2, Notebook?.Name);
            builder.CloseElement();
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-text-sm tw-text-gray-500");
            builder.AddContent(5, Investigation?.Name);
            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-4 tw-p-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-grid tw-grid-cols-5 tw-gap-4 tw-text-sm");
            RenderFigure(builder, 4, "Analysis.Info.TotalBlocks", TotalBlocks.ToString());
            RenderFigure(builder, 5, "Analysis.Info.Succeeded", SuccessCount.ToString());
            RenderFigure(builder, 6, "Analysis.Info.Warnings", WarningCount.ToString());
            RenderFigure(builder, 7, "Analysis.Info.Errors", ErrorCount.ToString());
            // With no block reporting a run time the caller passes null, shown as a dash.
            RenderFigure(builder, 8, "Analysis.Info.TotalExecutionTime", TotalExecutionTime ?? "-");
            builder.CloseElement();

            builder.OpenElement(9, "table");
            builder.AddAttribute(10, "class", "tw-w-full tw-text-sm");
            builder.OpenElement(11, "thead");
            builder.OpenElement(12, "tr");
            builder.AddMarkupContent(13, "<th class=\"" + HeaderCellClass + "\">#</th>");
            RenderHeaderCell(builder, 14, "Analysis.Info.BlockType");
            RenderHeaderCell(builder, 15, "Analysis.Info.Operator");
            RenderHeaderCell(builder, 16, "Analysis.Info.ExecutionTime");
            RenderHeaderCell(builder, 17, "Analysis.Info.Status");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(18, "tbody");
            var rowNumber = 0;
            foreach (var info in BlockInfoList ?? new List<BlockExecutionInfo>())
            {
                rowNumber++;
                builder.OpenElement(19, "tr");
                builder.AddAttribute(20, "class", "tw-border-b tw-border-gray-100");
                RenderCell(builder, 21, rowNumber.ToString());
                RenderCell(builder, 22, info.BlockType);
                RenderCell(builder, 23, info.OperatorTypeName);
                RenderCell(builder, 24, info.ExecutionTime ?? "-");
                // A warning is an error flagged as warning, so it is checked first.
                RenderCell(builder, 25, info.IsWarning ? L["Analysis.Info.Warning"].Value
                    : info.HasError ? L["Analysis.Info.Error"].Value
                    : L["Analysis.Info.Success"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderFigure(RenderTreeBuilder builder, int sequence, string labelKey, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-gray-50 tw-p-4 tw-rounded-lg");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-text-gray-500");
            builder.AddContent(4, L[labelKey].Value);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-font-semibold tw-text-lg");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string labelKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "class", HeaderCellClass);
            builder.AddContent(2, L[labelKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderCell(RenderTreeBuilder builder, int sequence, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", CellClass);
            builder.AddContent(2, value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperButton>(0);
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            builder.AddAttribute(2, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, L["Action.Close"].Value)));
            builder.CloseComponent();
        }
    }
}
