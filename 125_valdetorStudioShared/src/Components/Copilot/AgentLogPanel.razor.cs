/*
 * Shows a collapsible, scrollable log of agent activity entries, each with its time, category and
 * message, plus a count badge and a clear button. It keeps the view scrolled to the newest entry.
 * Entries come from the LogEntries parameter or from AddEntry, which mutates that same list on the
 * renderer's dispatcher and then scrolls; ClearLog empties the list. Scrolling goes through
 * scrollAgentLogToBottom, a JavaScript function defined by this component's own markup, which
 * targets the content div by a per-instance id. OnAfterRenderAsync also scrolls when an expanded
 * render shows more entries than last recorded. Toggling updates Collapsed locally and reports it
 * through CollapsedChanged so a parent can bind it two-way.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Copilot;

public class AgentLogPanel : ComponentBase
{
    /// <summary>
    /// List of log entries to display.
    /// </summary>
    [Parameter]
    public List<AgentLogEntry> LogEntries { get; set; } = new();

    /// <summary>
    /// Whether the panel is collapsed.
    /// </summary>
    [Parameter]
    public bool Collapsed { get; set; } = true;

    /// <summary>
    /// Event callback when collapsed state changes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> CollapsedChanged { get; set; }

    [Inject]
    public required IJSRuntime JSRuntime { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens. Each instance gets its own element id,
    /// so the scroll script finds only this panel's container.
    /// </summary>
    private readonly string _containerId = $"agent-log-{Guid.NewGuid():N}";
    /// <summary>
    /// Entry count last scrolled to by OnAfterRenderAsync. ClearLog does not reset it, so after a
    /// clear OnAfterRenderAsync scrolls again only once the count passes the old value; AddEntry
    /// still scrolls on its own.
    /// </summary>
    private int _previousEntryCount = 0;

    /// <summary>
    /// Adds a new log entry and refreshes the display.
    /// </summary>
    public void AddEntry( AgentLogEntry entry )
    {
        // AddEntry may be called off the renderer's thread, so the add, render and scroll are
        // sent through InvokeAsync, where no render can be reading the list. That task is not
        // awaited: off that thread, AddEntry returns before the entry is in the list and the
        // display updates.
        InvokeAsync( async () =>
        {
            LogEntries.Add( entry );
            StateHasChanged();
            await ScrollToBottomAsync();
        } );
    }

    /// <summary>
    /// Clears all log entries.
    /// </summary>
    public void ClearLog()
    {
        // Unlike AddEntry, the list is cleared at once on the caller's thread; only the re-render
        // is queued, and it is not awaited.
        LogEntries.Clear();
        InvokeAsync( StateHasChanged );
    }

    private async Task ToggleCollapsed()
    {
        // This assigns a parameter property, which the parent's next render can overwrite. Raising
        // CollapsedChanged lets a bound parent store the new value so it sticks.
        Collapsed = !Collapsed;
        // With no parent handler the toggle stays local to this component.
        if ( CollapsedChanged.HasDelegate )
        {
            await CollapsedChanged.InvokeAsync( Collapsed );
        }
        await InvokeAsync( StateHasChanged );
    }

    protected override async Task OnAfterRenderAsync( bool firstRender )
    {
        // Only expanded renders scroll, and only on growth. For example, a recorded 3 and a
        // current 5 store 5 and scroll. Entries added while collapsed trigger a scroll on the
        // first expanded render.
        if ( !Collapsed && LogEntries.Count > _previousEntryCount )
        {
            _previousEntryCount = LogEntries.Count;
            await ScrollToBottomAsync();
        }
    }

    private async Task ScrollToBottomAsync()
    {
        try
        {
            await Task.Delay( 50 );
            // If the container is not in the page, for example while collapsed, the script finds
            // no element and does nothing.
            await JSRuntime.InvokeVoidAsync( "scrollAgentLogToBottom", _containerId );
        }
        catch ( JSDisconnectedException )
        {
            // Circuit disconnected
        }
    }

    private static string GetCategoryClass( string? category )
    {
        // Case-insensitive mapping to a CSS modifier: "Tool Call" becomes "tool call" and then
        // "tool-call". Null or unknown categories give "", which leaves the entry with no category
        // colour rule.
        return category?.ToLowerInvariant() switch
        {
            "triage" => "triage",
            "tool call" => "tool-call",
            "tool result" => "tool-result",
            "agent" => "agent",
            "error" => "error",
            _ => ""
        };
    }

    protected override void BuildRenderTree( RenderTreeBuilder __builder )
    {
        __builder.OpenElement( 0, "div" );
        __builder.AddAttribute( 1, "class", "agent-log-panel " + ( Collapsed ? "collapsed" : "" ) );

        // Header
        __builder.OpenElement( 2, "div" );
        __builder.AddAttribute( 3, "class", "agent-log-header" );
        // The whole header is the click target. The chevron button below has no handler of its
        // own, so clicks on it bubble up to this one.
        __builder.AddAttribute( 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, ToggleCollapsed ) );
        __builder.OpenElement( 5, "span" );
        __builder.AddAttribute( 6, "class", "agent-log-title" );
        __builder.AddMarkupContent( 7, "<i class=\"bi bi-terminal\"></i>\r\n            " );
        __builder.AddContent( 8, (string)L[ "Copilot.AgentLog.Title" ] );
        // The badge is in the header, so the count stays visible even while the panel is
        // collapsed.
        if ( LogEntries.Count > 0 )
        {
            __builder.OpenElement( 9, "span" );
            __builder.AddAttribute( 10, "class", "badge" );
            __builder.AddContent( 11, LogEntries.Count );
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent( 12, "\r\n        " );
        __builder.OpenElement( 13, "button" );
        __builder.AddAttribute( 14, "class", "btn btn-sm btn-link" );
        __builder.OpenElement( 15, "i" );
        __builder.AddAttribute( 16, "class", "bi " + ( Collapsed ? "bi-chevron-down" : "bi-chevron-up" ) );
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // Content
        if ( !Collapsed )
        {
            __builder.OpenElement( 17, "div" );
            // This id must match _containerId, because ScrollToBottomAsync passes it to the script
            // to find the element to scroll.
            __builder.AddAttribute( 18, "id", _containerId );
            __builder.AddAttribute( 19, "class", "agent-log-content" );
            if ( LogEntries.Count == 0 )
            {
                __builder.OpenElement( 20, "div" );
                __builder.AddAttribute( 21, "class", "agent-log-empty" );
                __builder.OpenElement( 22, "span" );
                __builder.AddContent( 23, (string)L[ "Copilot.AgentLog.NoActivityYet" ] );
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement( 24, "div" );
                __builder.AddAttribute( 25, "class", "agent-log-entries" );
                // Sequence numbers 26–42 repeat on each pass and there is no key, so the diff
                // matches entries by position in the list.
                foreach ( var LogEntry in LogEntries )
                {
                    __builder.OpenElement( 26, "div" );
                    __builder.AddAttribute( 27, "class", "agent-log-entry " + GetCategoryClass( LogEntry.Category ) );

                    __builder.OpenElement( 28, "span" );
                    __builder.AddAttribute( 29, "class", "entry-time" );
                    __builder.AddContent( 30, "[" );
                    // Formatted with the 24-hour HH:mm:ss pattern, e.g. 14:05:09, with no date
                    // part.
                    __builder.AddContent( 31, LogEntry.Timestamp.ToString( "HH:mm:ss" ) );
                    __builder.AddContent( 32, "]" );
                    __builder.CloseElement();
                    __builder.AddMarkupContent( 33, "\r\n                            " );

                    __builder.OpenElement( 34, "span" );
                    __builder.AddAttribute( 35, "class", "entry-category" );
                    __builder.AddContent( 36, "[" );
                    // The raw category text is shown as given; only the CSS class uses the
                    // lowercased mapping.
                    __builder.AddContent( 37, LogEntry.Category );
                    __builder.AddContent( 38, "]" );
                    __builder.CloseElement();
                    __builder.AddMarkupContent( 39, "\r\n                            " );

                    __builder.OpenElement( 40, "span" );
                    __builder.AddAttribute( 41, "class", "entry-message" );
                    __builder.AddContent( 42, LogEntry.Message );
                    __builder.CloseElement();

                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Footer
            if ( LogEntries.Count > 0 )
            {
                __builder.OpenElement( 43, "div" );
                __builder.AddAttribute( 44, "class", "agent-log-footer" );
                __builder.OpenElement( 45, "button" );
                __builder.AddAttribute( 46, "class", "btn btn-sm btn-outline-secondary" );
                // ClearLog is wired directly as the click handler. Besides its own queued render,
                // the EventCallback also re-renders this component after the click.
                __builder.AddAttribute( 47, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, ClearLog ) );
                __builder.AddMarkupContent( 48, "<i class=\"bi bi-trash\"></i> " );
                __builder.AddContent( 49, (string)L[ "Common.Clear" ] );
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();

        __builder.AddMarkupContent( 50, "\r\n\r\n" );
        // Styles are emitted inline with every render of every instance. The category colour rules
        // key off the classes produced by GetCategoryClass.
        __builder.AddMarkupContent( 51, "<style>\r\n    .agent-log-panel {\r\n        border: 1px solid var(--bs-border-color, #dee2e6);\r\n        border-radius: 4px;\r\n        margin-bottom: 8px;\r\n        background: var(--bs-body-bg, #fff);\r\n        font-family: 'Consolas', 'Monaco', monospace;\r\n        font-size: 12px;\r\n    }\r\n\r\n    .agent-log-panel.collapsed {\r\n        border-radius: 4px;\r\n    }\r\n\r\n    .agent-log-header {\r\n        display: flex;\r\n        justify-content: space-between;\r\n        align-items: center;\r\n        padding: 6px 10px;\r\n        background: var(--bs-secondary-bg, #f8f9fa);\r\n        cursor: pointer;\r\n        user-select: none;\r\n    }\r\n\r\n    .agent-log-title {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 6px;\r\n        font-weight: 500;\r\n    }\r\n\r\n    .agent-log-title .badge {\r\n        background: var(--bs-primary, #0d6efd);\r\n        color: white;\r\n        font-size: 10px;\r\n        padding: 2px 6px;\r\n        border-radius: 10px;\r\n    }\r\n\r\n    .agent-log-content {\r\n        max-height: 200px;\r\n        overflow-y: auto;\r\n        padding: 8px;\r\n        border-top: 1px solid var(--bs-border-color, #dee2e6);\r\n    }\r\n\r\n    .agent-log-empty {\r\n        color: var(--bs-secondary, #6c757d);\r\n        font-style: italic;\r\n        text-align: center;\r\n        padding: 10px;\r\n    }\r\n\r\n    .agent-log-entries {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 2px;\r\n    }\r\n\r\n    .agent-log-entry {\r\n        display: flex;\r\n        gap: 8px;\r\n        padding: 2px 4px;\r\n        border-radius: 2px;\r\n        line-height: 1.4;\r\n    }\r\n\r\n    .entry-time {\r\n        color: var(--bs-secondary, #6c757d);\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    .entry-category {\r\n        font-weight: 500;\r\n        flex-shrink: 0;\r\n        min-width: 80px;\r\n    }\r\n\r\n    .entry-message {\r\n        word-break: break-word;\r\n    }\r\n\r\n    /* Category colors */\r\n    .agent-log-entry.triage .entry-category { color: #0d6efd; }\r\n    .agent-log-entry.tool-call .entry-category { color: #198754; }\r\n    .agent-log-entry.tool-result .entry-category { color: #6f42c1; }\r\n    .agent-log-entry.agent .entry-category { color: #fd7e14; }\r\n    .agent-log-entry.error .entry-category { color: #dc3545; }\r\n\r\n    .agent-log-footer {\r\n        padding: 6px 10px;\r\n        border-top: 1px solid var(--bs-border-color, #dee2e6);\r\n        display: flex;\r\n        justify-content: flex-end;\r\n    }\r\n</style>\r\n\r\n" );
        // Defines the global scrollAgentLogToBottom called by ScrollToBottomAsync. It sets the
        // element's scrollTop to its scrollHeight, and does nothing when no element has the given
        // id.
        __builder.AddMarkupContent( 52, "<script>\r\n    window.scrollAgentLogToBottom = function(containerId) {\r\n        const container = document.getElementById(containerId);\r\n        if (container) {\r\n            container.scrollTop = container.scrollHeight;\r\n        }\r\n    };\r\n</script>" );
    }
}
