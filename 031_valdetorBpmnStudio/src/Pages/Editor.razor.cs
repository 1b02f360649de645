/*
 * Maps an optional diagram id in the route to an open tab and renders one pane per tab from the
 * shared tab service. OnParametersSetAsync either focuses an already open tab, or resolves the
 * tenant, loads the diagram and asks the service to open it. A stale id redirects to the bare
 * route. The Changed subscription made in OnInitialized re-renders the page on any tab change, and
 * Dispose removes it.
 */
using AntDesign;
using valdetor.BpmnStudio.Components.Editor;
using valdetor.BpmnStudio.Components.Layout;
using valdetor.BpmnStudio.Resources;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.BpmnStudio.Pages;

/// <summary>
/// /bpmn/editor page. Hosts the tab strip and the open editor tabs.
/// </summary>
[Authorize]
[Route("/bpmn/editor")]
[Route("/bpmn/editor/{ProcessId:guid}")]
[Layout(typeof(BpmnLayout))]
public class Editor : ComponentBase, IDisposable
{
    /// <summary>
    /// A minimal BPMN 2.0 document with one non-executable process holding a single start event,
    /// plus a diagram plane that draws that event as a 36 by 36 shape at 150,150.
    /// </summary>
    public const string MinimalBpmnXml =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
        "<bpmn:definitions xmlns:bpmn=\"http://www.omg.org/spec/BPMN/20100524/MODEL\"\r\n" +
        "                  xmlns:bpmndi=\"http://www.omg.org/spec/BPMN/20100524/DI\"\r\n" +
        "                  xmlns:dc=\"http://www.omg.org/spec/DD/20100524/DC\"\r\n" +
        "                  xmlns:di=\"http://www.omg.org/spec/DD/20100524/DI\"\r\n" +
        "                  id=\"Definitions_1\"\r\n" +
        "                  targetNamespace=\"http://bpmn.io/schema/bpmn\">\r\n" +
        "  <bpmn:process id=\"Process_1\" isExecutable=\"false\">\r\n" +
        "    <bpmn:startEvent id=\"StartEvent_1\" />\r\n" +
        "  </bpmn:process>\r\n" +
        "  <bpmndi:BPMNDiagram id=\"BPMNDiagram_1\">\r\n" +
        "    <bpmndi:BPMNPlane id=\"BPMNPlane_1\" bpmnElement=\"Process_1\">\r\n" +
        "      <bpmndi:BPMNShape id=\"StartEvent_1_di\" bpmnElement=\"StartEvent_1\">\r\n" +
        "        <dc:Bounds x=\"150\" y=\"150\" width=\"36\" height=\"36\" />\r\n" +
        "      </bpmndi:BPMNShape>\r\n" +
        "    </bpmndi:BPMNPlane>\r\n" +
        "  </bpmndi:BPMNDiagram>\r\n" +
        "</bpmn:definitions>";

    [Parameter] public Guid? ProcessId { get; set; }

    [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; } = default!;

    [Inject] private IStringLocalizer<BpmnStudioResources> L { get; set; } = default!;
    [Inject] private valdetor.BpmnStudio.Services.BpmnTabService TabService { get; set; } = default!;
    [Inject] private ValdetorDbService DbService { get; set; } = default!;
    [Inject] private valdetor.BpmnStudio.Services.BpmnSessionService BpmnSession { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ILogger<Editor> Log { get; set; } = default!;

    /// <summary>
    /// Set when the tab service refuses to open another tab. It keeps the limit alert rendered
    /// until the user closes it.
    /// </summary>
    private bool _overCap;
    /// <summary>
    /// Last route id processed, including null. OnParametersSetAsync compares it with ProcessId to
    /// skip repeated parameter sets.
    /// </summary>
    private Guid? _lastHandledProcessId;

    protected override void OnInitialized()
    {
        TabService.Changed += OnTabsChanged;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Only react when the ProcessId route parameter actually changes. Without this guard,
        // every StateHasChanged from any tab/component triggers OnParametersSetAsync again,
        // which can loop-open a file or spam logs.
        if (ProcessId == _lastHandledProcessId) return;
        _lastHandledProcessId = ProcessId;

        // A missing or empty id means the bare editor route, so nothing is opened and the current
        // tabs or the welcome pane show.
        if (ProcessId is null || ProcessId.Value == Guid.Empty) return;

        // An already open diagram is only focused, so revisiting its URL never reloads it or adds
        // a duplicate tab.
        var existing = TabService.Tabs.FirstOrDefault(t => t.DiagramId == ProcessId.Value);
        if (existing is not null)
        {
            TabService.SetActive(existing.TabId);
            return;
        }

        // Without the cascaded state the tenant can't be resolved. Because the id is already
        // recorded, it is not retried until the route id changes.
        if (ApplicationState is null) return;

        Guid tenantId;
        try
        {
            tenantId = await BpmnSession.EnsureTenantLoadedAsync(ApplicationState);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to ensure tenant loaded for /bpmn/editor/{Id}", ProcessId);
            return;
        }

        if (tenantId == Guid.Empty) return;

        try
        {
            // The lookup takes both ids, and a null result is handled as a stale or unknown id.
            var diagram = await DbService.Database.BpmnDiagrams.GetAsync(ProcessId.Value, tenantId);
            if (diagram is null)
            {
                // Stale id; bounce to the no-arg route.
                _lastHandledProcessId = null;
                Nav.NavigateTo("/bpmn/editor", forceLoad: false, replace: true);
                return;
            }
            var tab = TabService.OpenOrFocus(diagram.BpmnDiagramId,
                                              diagram.Name,
                                              diagram.CurrentRevisionNumber,
                                              diagram.LifecycleState);
            // A null tab from OpenOrFocus is read as the open-tab limit being reached, so the page
            // shows an alert instead of a tab.
            if (tab is null)
            {
                _overCap = true;
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to open tab for diagram {Id}", ProcessId);
        }
    }

    /// <summary>
    /// The event can fire outside this component's render context, so the re-render is marshalled
    /// through InvokeAsync.
    /// </summary>
    private void OnTabsChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Removing the handler stops the tab service from calling back into a disposed component.
        TabService.Changed -= OnTabsChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            // Uses the active tab's name, or the localized editor title when no tab is active,
            // followed by the localized product name.
            title.AddContent(2, TabService.ActiveTab?.Name ?? L["Page.Editor.Title"].Value);
            title.AddContent(3, " - ");
            title.AddContent(4, (string)L["Brand.Product"]);
        }));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "bpmn-editor-root");
        builder.OpenComponent<BpmnTabStrip>(8);
        builder.CloseComponent();
        // With no tabs, the welcome component fills a pane that is always marked active.
        if (TabService.Tabs.Count == 0)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "bpmn-tab-pane is-active");
            builder.OpenComponent<WelcomeLanding>(11);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Every tab gets a rendered pane and only the is-active class differs, so inactive
            // editors stay in the render tree.
            foreach (var tab in TabService.Tabs)
            {
                var isActive = TabService.ActiveTabId == tab.TabId;
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", isActive ? "bpmn-tab-pane is-active" : "bpmn-tab-pane");
                // Keying by TabId lets the diff match panes to tabs when tabs are added, closed or
                // reordered, so each editor keeps its own component instance.
                builder.SetKey(tab.TabId);
                builder.OpenComponent<BpmnEditorTabContent>(14);
                builder.AddComponentParameter(15, "Tab", tab);
                builder.AddComponentParameter(16, "IsActive", isActive);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        if (_overCap)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "style", "padding: 12px 32px;");
            builder.OpenComponent<Alert>(19);
            builder.AddComponentParameter(20, "Type", (AlertType?)AlertType.Error);
            builder.AddComponentParameter(21, "ShowIcon", (bool?)true);
            builder.AddComponentParameter(22, "Message", "You already have 12 tabs open.");
            builder.AddComponentParameter(23, "Description", "Close some tabs before opening another diagram.");
            builder.AddComponentParameter(24, "Closable", true);
            // Closing clears _overCap. The callback targets this component, so it re-renders and
            // the alert disappears.
            builder.AddComponentParameter(25, "OnClose",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _overCap = false; }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
