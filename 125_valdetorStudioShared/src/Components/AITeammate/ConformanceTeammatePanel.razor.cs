/*
 * Blazor component that always renders the same static "Conformance Assistant" placeholder panel,
 * whatever parameter values it receives. BuildRenderTree writes one constant markup string into
 * the render tree. That string is assembled from PanelMarkup and the shared RobotIconPath icon.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews.VariantClassification;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Shared.Components.AITeammate
{
    public class ConformanceTeammatePanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Holds a header bar with a small icon and title, then a centred body with a large icon, a
        /// heading and a message. Referencing RobotIconPath before its declaration compiles,
        /// because C# resolves constant initialisers by dependency, not by text order.
        /// </summary>
        private const string PanelMarkup =
            "<div class=\"conformance-chat-panel tw-flex tw-flex-col tw-h-full tw-w-full\">" +
            "<div class=\"tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-border-b tw-border-headertext/20 tw-bg-containerwrapper/50\">" +
            "<div class=\"tw-flex tw-items-center tw-space-x-2\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-h-5 tw-w-5 tw-text-primary\">" + RobotIconPath + "</svg>\r\n" +
            "            <span class=\"tw-text-sm tw-font-semibold tw-text-headertext\">Conformance Assistant</span></div></div>\r\n\r\n" +
            "    <div class=\"tw-flex-1 tw-flex tw-flex-col tw-items-center tw-justify-center tw-p-8\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-h-16 tw-w-16 tw-text-gray-300 tw-mb-4\">" + RobotIconPath + "</svg>\r\n" +
            "        <h2 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-2\">Conformance Assistant</h2>\r\n" +
            "        <p class=\"tw-text-sm tw-text-bodytext tw-text-center tw-max-w-md\">\r\n" +
            "            The Conformance Assistant is not yet available. This feature will be enabled in a future release.\r\n" +
            "        </p></div></div>";

        /// <summary>
        /// SVG path data drawn in a 24x24 viewBox, so both icon sizes scale the same shape.
        /// </summary>
        private const string RobotIconPath =
            "<path d=\"M12 2a2 2 0 012 2c0 .74-.4 1.39-1 1.73V7h1a7 7 0 017 7h1a1 1 0 011 1v3a1 1 0 01-1 1h-1v1a2 2 0 01-2 2H5a2 2 0 01-2-2v-1H2a1 1 0 01-1-1v-3a1 1 0 011-1h1a7 7 0 017-7h1V5.73c-.6-.34-1-.99-1-1.73a2 2 0 012-2zM7.5 13A1.5 1.5 0 006 14.5 1.5 1.5 0 007.5 16 1.5 1.5 0 009 14.5 1.5 1.5 0 007.5 13zm9 0a1.5 1.5 0 00-1.5 1.5 1.5 1.5 0 001.5 1.5 1.5 1.5 0 001.5-1.5 1.5 1.5 0 00-1.5-1.5z\"></path>";

        /// <summary>
        /// Holds Guid.Empty when the parent component does not set it.
        /// </summary>
        [Parameter]
        public Guid TenantId { get; set; } = Guid.Empty;

        [Parameter]
        public Guid DatasetId { get; set; } = Guid.Empty;

        /// <summary>
        /// The variant classification panel this chat is associated with
        /// </summary>
        [Parameter]
        public VariantClassificationPanel? Panel { get; set; }

        /// <summary>
        /// The CaseView being displayed in the main area
        /// </summary>
        [Parameter]
        public SuperCaseView CaseView { get; set; } = null!;

        /// <summary>
        /// The complete event log for conformance analysis
        /// </summary>
        [Parameter]
        public SuperLog? EventLog { get; set; }

        /// <summary>
        /// Whether to show the agent reasoning log
        /// </summary>
        [Parameter]
        public bool ShowAgentLog { get; set; } = false;

        [Inject]
        public required ILogger<ConformanceTeammatePanel> Logger { get; set; }

        /// <summary>
        /// Blazor calls this when the component is removed, and it has nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Builds the output by hand instead of with a Razor template, so the content comes only
        /// from the constant markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This single frame uses sequence number 0, so each rerender diffs the same markup
            // against itself.
            builder.AddMarkupContent(0, PanelMarkup);
        }
    }
}
