/*
 * Renders a BPMN diagram through JavaScript interop once the component's markup exists. After the
 * first render, BpmnXML goes to BPMNIOJsInterop along with this instance's ContainerId. Any
 * failure is stored in ErrorMessage and ExceptionDetails, logged, and followed by a request to
 * re-render.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Studio.Bpmn;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.Visualization.Bpmn
{
    public partial class BpmnIoViewer: Microsoft.AspNetCore.Components.ComponentBase
    {
        [Parameter]
        public string BpmnXML { get; set; }

        [Inject]
        public required ILogger<BpmnIoViewer> Logger { get; set; }

        [Inject]
        public required BPMNIOJsInterop BPMNInterop { get; set; }

        /// <summary>
        /// A new GUID per instance keeps the container id unique, so several viewers on one page
        /// each draw into their own element.
        /// </summary>
        public string ContainerId { get; private set; } = $"bpmnViewer_{Guid.NewGuid()}";

        private string ErrorMessage = string.Empty;
        private string ExceptionDetails { get; set; } = string.Empty;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The diagram loads only on the first render, because the container element must
            // already be in the DOM for the interop to draw into it. Later renders, including the
            // one HandleException requests, do not reload it.
            if (firstRender)
            {
                try
                {
                    await LoadBpmnDiagram(this.BpmnXML);
                }
                catch (Exception ex)
                {
                    await HandleException(ex, $"Error initializing BPMN Viewer: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Loads a BPMN diagram using the viewer from string content
        /// </summary>
        /// <param name="xmlContent">BPMN XML content as a string</param>
        /// <param name="autoLayout">Whether to apply auto-layout when loading</param>
        private async Task LoadBpmnDiagram(string xmlContent, bool autoLayout = false)
        {
            try
            {
                if (BPMNInterop != null)
                {
                    // A null XML throws here and is caught below, so it shows up as the generic
                    // load error instead of reaching the interop. If BPMNInterop is null, nothing
                    // loads and no error is shown.
                    ArgumentNullException.ThrowIfNull(xmlContent);
                    await BPMNInterop.LoadViewerDiagram(xmlContent, ContainerId, autoLayout);
                }
            }
            catch (Exception ex)
            {
                await HandleException(ex, $"Error loading BPMN viewer diagram");
            }
        }

        private async Task HandleException(Exception ex, string message)
        {
            this.ErrorMessage = message;
            this.ExceptionDetails = ex.ToString();

            Logger.LogError(ex, message);

            // Yields briefly before the UI update. InvokeAsync runs StateHasChanged on the
            // component's dispatcher so that the new error fields are rendered.
            await Task.Delay(1);

            // Update UI if needed
            await InvokeAsync(StateHasChanged);
        }
    }
}
