/*
 * Shows the BPMN diagram produced by a BPMN calculator block in a read-only viewer, with buttons
 * to open it in the editor or download it as a .bpmn file. SetData reads the block's calculator
 * and output, records whether the block has run and any error, and passes the XML to SetBpmnXML.
 * SetBpmnXML stores the XML in CurrentXML and calls RefreshBpmnMap so the viewer is rebuilt.
 * SetData runs after the first render and whenever the block raises ExecutedEvent, while each
 * UpdateBlockEvent on the session bus only triggers a refresh. BuildRenderTree picks one of five
 * states from RefreshingMap, CurrentXML, ErrorMessage and HasExecuted, and Dispose removes both
 * subscriptions made in OnInitialized.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Studio.Bpmn.Components;
using valdetor.Shared.Events;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Studio.ExportData;
using System.Text;

namespace valdetor.CalculatorViews.Bpmn;

public partial class CalculatorBpmnDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
{
    [Inject]
    public required IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Receives the UTF-8 bytes and the file name in DownloadXML.
    /// </summary>
    [Inject]
    public required ExportDataService ExportData { get; set; }

    /// <summary>
    /// Captured from the rendered viewer; because each refresh builds a new viewer, this refers to
    /// the most recent instance.
    /// </summary>
    public ValdetorBpmnEditorV2? BpmnViewer { get; set; }
    /// <summary>
    /// Tokens returned by SessionBus.Subscribe, kept so Dispose can unsubscribe each one.
    /// </summary>
    public List<Guid> Subscriptions { get; private set; }

    /// <summary>
    /// Null until SetData finds a CalculatorBpmn on the block; while it is null, BuildRenderTree
    /// renders only the description, so error messages stay hidden too.
    /// </summary>
    public CalculatorBpmn? Calculator { get; private set; }
    public string? CurrentXML { get; private set; }
    /// <summary>
    /// True only during the first half of RefreshBpmnMap, when the render tree shows a spinner in
    /// place of the viewer.
    /// </summary>
    public bool RefreshingMap { get; private set; }
    /// <summary>
    /// Set on first render; before that, SetBpmnXML skips its loading overlay and SendToEditor does
    /// nothing.
    /// </summary>
    public bool Loaded { get; private set; }
    /// <summary>
    /// Drives the overlay drawn on top of the viewer while a non-empty diagram is being shown.
    /// </summary>
    public bool Loading { get; private set; }
    public string? ErrorMessage { get; private set; }
    /// <summary>
    /// True once the block has produced a BpmnOutput, which separates the prompt to execute from
    /// the message that no data was generated.
    /// </summary>
    public bool HasExecuted { get; private set; }

    protected override void OnInitialized()
    {
        // Any UpdateBlockEvent on the bus, whichever block it concerns, rebuilds the viewer from
        // the current XML without reloading the block data.
        Subscriptions = new List<Guid> { SessionBus.Subscribe<UpdateBlockEvent>(async x => await RefreshBpmnMap()) };
        try
        {
            // Re-running the block reloads the calculator, output and diagram through SetData.
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
        }
        catch (Exception exception)
        {
            RaiseException(exception);
        }
    }

    /// <summary>
    /// Declared async void to match the event handler signature; SetData catches its own exceptions
    /// and reports them.
    /// </summary>
    private async void OnBlockExecuted(BaseBlock block)
    {
        await SetData();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Set before SetData so that the overlay toggle in SetBpmnXML also runs on this first
            // load.
            Loaded = true;
            await SetData();
        }
    }
    public async Task SetData()
    {
        // Cleared first so an earlier failure does not linger after a successful run.
        ErrorMessage = null;

        try
        {
            var block = ExistingBlock as CalculatorBlock;
            if (block == null)
            {
                // Calculator keeps any earlier value at this point, so the message is only visible
                // if a calculator was set before.
                ErrorMessage = "Block configuration error";
                return;
            }

            Calculator = block.Calculator as CalculatorBpmn;
            var output = block.OutputData as BpmnOutput;
            if (Calculator is null)
            {
                ErrorMessage = "Calculator not configured";
                return;
            }
            // A missing output means the block has not run; an output that is present but has no
            // XML later shows the no-data message.
            HasExecuted = output != null;

            // Check for execution errors
            if (output is not null && output.Result?.ResultType == Engine.FilterAndCalculator.BlockResultTypeEnum.Error)
            {
                // The diagram is cleared with null below because BuildRenderTree checks CurrentXML
                // before ErrorMessage, and leftover XML would hide the error.
                ErrorMessage = output.Result.GetFullMessage();
                if (string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    ErrorMessage = "Calculator execution failed";
                }
                await SetBpmnXML(null);
                return;
            }
            // output?.BpmnXml is null when the block has not run, which leads to the prompt to
            // execute it.
            await SetBpmnXML(output?.BpmnXml);
        }
        catch (Exception exception)
        {
            // Shown in the error state of the render tree as well as reported through
            // RaiseException.
            ErrorMessage = $"Error loading data: {exception.Message}";
            RaiseException(exception);
        }
    }

    /// <summary>
    /// Both branches store the XML and rebuild the viewer; only a non-empty diagram on a loaded
    /// component also shows the Loading overlay across two renders.
    /// </summary>
    async Task SetBpmnXML(string? xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
        {
            CurrentXML = xml;
            await RefreshBpmnMap();
        }
        else
        {
            CurrentXML = xml;
            await RefreshBpmnMap();

            if (Loaded)
            {
                Loading = true;
                // Yields so the overlay gets its own render, separate from the one that removes
                // it.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                
                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Setting RefreshingMap drops the viewer from the render tree and clearing it adds the viewer
    /// back, so a new diagram arrives as a freshly built ValdetorBpmnEditorV2 instead of a parameter
    /// update on the old one. Task.Delay(1) yields so each state gets its own render; without it
    /// both changes would collapse into one render and the viewer would never be torn down.
    /// </summary>
    private async Task RefreshBpmnMap()
    {
        RefreshingMap = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        RefreshingMap = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task DownloadXML()
    {
        // Empty or whitespace XML, as after an error or before execution, shows an error message
        // instead of producing a file.
        if (!string.IsNullOrWhiteSpace(CurrentXML))
        {
            var fileContent = Encoding.UTF8.GetBytes(CurrentXML);
            // For example, a block titled Risk Flow downloads as Risk Flow.bpmn; the buttons only
            // render after a calculator was read from ExistingBlock, so it is non-null here.
            var fileName = ExistingBlock!.Title + ".bpmn";

            await ExportData.Download(fileContent, fileName);
        }
        else
        {
            MessageService.ShowError("BPMN Data not available");
        }
    }

    private string GetHeight()
    {
        // Dashboard panels fill their container; otherwise horizontal diagrams get a fixed 24rem
        // height and vertical ones the full viewport height.
        if (IsDisplayingOnDashboard)
        {
            return "tw-h-full";
        }

        if (Calculator?.IsDiagramHorizontal == true)
        {
            return "tw-h-96 tw-pt-2";
        }

        return "tw-h-screen tw-pt-2";
    }

    #region Dashboard Panel Interface Implementation

    /// <summary>
    /// No alternative display types are offered, so the dashboard receives an empty list and empty
    /// strings for the current type and settings.
    /// </summary>
    public List<string> GetDashboardPanelDisplayTypes()
    {
        return new List<string>();
    }

    public string GetCurrentDisplayType()
    {
        return string.Empty;
    }

    public string GetCurrentDisplaySettings()
    {
        return string.Empty;
    }

    #endregion

    private void SendToEditor()
    {
        // Ignored before the first render.
        if (Loaded)
        {
            try
            {
                // Sends the current XML, which may be null, to whichever listener handles
                // OpenBPMNEditorEvent.
                this.SessionBus.Publish(new OpenBPMNEditorEvent
                {
                    BPMNXML = this.CurrentXML
                });
            }
            catch (Exception exception) when (exception is not JSDisconnectedException)
            {
                // JSDisconnectedException is excluded by the filter and so propagates instead of
                // being reported here.
                this.RaiseException(exception);
            }
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals at each call site so Blazor's diff can match elements
    /// between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsDisplayingOnDashboard)
        {
            builder.OpenComponent<BlockDescription>(0);
            builder.AddComponentParameter(1, nameof(BlockDescription.Description), ExistingBlock?.Description);
            builder.CloseComponent();
        }

        if (Calculator != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", $"tw-w-full tw-p-4 {GetHeight()}");

            // States are checked in order: refresh spinner, diagram, error, not executed, no data.
            if (!RefreshingMap)
            {
                if (!string.IsNullOrWhiteSpace(CurrentXML))
                {
                    builder.OpenElement(4, "div");
                    // A new Guid is created on each render, so this wrapper gets a different id
                    // every time it is rendered.
                    builder.AddAttribute(5, "id", $"block-display-{Guid.NewGuid()}");
                    builder.AddAttribute(6, "class", "tw-flex tw-w-full tw-h-full tw-space-x-2 tw-relative");

                    if (Loading)
                    {
                        builder.OpenElement(7, "div");
                        builder.AddAttribute(8, "class", "tw-absolute tw-w-full tw-h-full tw-bg-background tw-z-50 tw-flex tw-items-center tw-justify-center");
                        builder.OpenComponent<valdetor.Super.Components.Status.SuperLoadingComponent>(9);
                        builder.AddComponentParameter(10, "Text", "Loading...");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    // Show BPMN view without palette or editing capabilities
                    builder.OpenComponent<ValdetorBpmnEditorV2>(11);
                    builder.AddComponentParameter(12, "Readonly", true);
                    builder.AddComponentParameter(13, "Palette", false);
                    builder.AddComponentParameter(14, "Controls", true);
                    builder.AddComponentParameter(15, "MaxAutoFitZoom", 1.0);
                    // InitialXml is the only way the diagram reaches the viewer, so showing a new
                    // diagram depends on RefreshBpmnMap creating a new viewer instance.
                    builder.AddComponentParameter(16, "InitialXml", CurrentXML);
                    builder.AddComponentReferenceCapture(17, __value => BpmnViewer = (ValdetorBpmnEditorV2)__value);
                    builder.CloseComponent();

                    // In export mode the editor and download buttons are left out.
                    if (!IsExportMode)
                    {
                        builder.OpenElement(18, "div");
                        builder.AddAttribute(19, "class", "tw-flex tw-flex-col tw-h-full tw-space-y-4");

                        builder.OpenElement(20, "div");
                        builder.AddAttribute(21, "class", "tw-flex tw-items-center tw-justify-center tw-cursor-pointer tw-text-primary tw-text-sm tw-font-medium hover:tw-text-secondary");
                        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendToEditor()));
                        builder.AddMarkupContent(23, "<svg class=\"tw-h-5 tw-cursor-pointer\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" fill=\"currentColor\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><title>Open in Editor</title>\r\n                                <path d=\"m11.25 6c.398 0 .75.352.75.75 0 .414-.336.75-.75.75-1.505 0-7.75 0-7.75 0v12h17v-8.75c0-.414.336-.75.75-.75s.75.336.75.75v9.25c0 .621-.522 1-1 1h-18c-.48 0-1-.379-1-1v-13c0-.481.38-1 1-1zm-2.011 6.526c-1.045 3.003-1.238 3.45-1.238 3.840 0 .441.385.626.627.626.272 0 1.108-.301 3.829-1.249zm.888-.889 3.22 3.22 8.408-8.4c.163-.163.245-.377.245-.592 0-.213-.082-.427-.245-.591-.58-.578-1.458-1.457-2.039-2.036-.163-.163-.377-.245-.591-.245-.213 0-.428.082-.592.245z\" fill-rule=\"nonzero\"></path></svg>".Replace("3.840", "3.84"));
                        builder.CloseElement();

                        builder.AddMarkupContent(24, "\r\n\r\n                        ");
                        builder.OpenElement(25, "div");
                        builder.AddAttribute(26, "class", "tw-flex tw-items-center tw-justify-center tw-cursor-pointer tw-text-primary tw-text-sm tw-font-medium hover:tw-text-secondary");
                        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await DownloadXML()));
                        builder.AddMarkupContent(28, "<svg class=\"tw-h-5 tw-cursor-pointer\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><title>Download XML</title>\r\n                                <path d=\"M12 21l-8-9h6v-12h4v12h6l-8 9zm9-1v2h-18v-2h-2v4h22v-4h-2z\"></path></svg>");
                        builder.CloseElement();

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
                else if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-flex-col tw-gap-2");
                    builder.AddMarkupContent(31, "<i class=\"fas fa-exclamation-triangle tw-text-red-500 tw-text-2xl\"></i>\r\n                        ");
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "tw-text-red-600 tw-font-medium");
                    builder.AddContent(34, ErrorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (!HasExecuted)
                {
                    builder.AddMarkupContent(35, "<div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-flex-col tw-gap-2 tw-text-gray-500\"><i class=\"fas fa-play-circle tw-text-3xl\"></i>\r\n                        <div>Execute the block to generate BPMN diagram</div></div>");
                }
                else
                {
                    builder.AddMarkupContent(36, "<div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-text-gray-500\"><i class=\"fas fa-info-circle tw-mr-2\"></i>\r\n                        No BPMN data was generated\r\n                    </div>");
                }
            }
            else
            {
                // Shown during the brief window in RefreshBpmnMap when the viewer is removed.
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<valdetor.Super.Components.Status.SuperLoadingComponent>(39);
                builder.AddComponentParameter(40, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }

    public void Dispose()
    {
        // Removes the bus subscription and the ExecutedEvent handler added in OnInitialized, so
        // neither calls into this component after disposal.
        if (SessionBus != null)
            Subscriptions?.ForEach(x => SessionBus.Unsubscribe(x));
        if (ExistingBlock != null)
            ExistingBlock.ExecutedEvent -= OnBlockExecuted;
    }
}
