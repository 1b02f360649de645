/*
 * Shows a collapsible side rail with the type, id and editable name of the one selected diagram
 * element, which it loads from and saves through the BpmnEditorHost. On each parameter change,
 * OnParametersSetAsync turns the selection into a single id or none, cancels any pending debounced
 * save and fetches that element. Typing updates a name draft and schedules a save after 300 ms of
 * quiet, while blur and Enter commit at once. Every save and reload first captures the element id
 * and drops its result if the loaded id has changed in the meantime.
 */
namespace valdetor.BpmnStudio.Components.Editor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using AntDesign;
using OneOf;
using valdetor.BpmnStudio.Components.Shared;
using valdetor.BpmnStudio.Resources;

/// <summary>
/// Properties panel for the canvas-centric BPMN editor.
/// Slim right-hand rail that edits the currently selected element(s).
/// </summary>
public class BpmnPropertiesPanel : ComponentBase, IAsyncDisposable
{
    // ----- Services -----

    [Inject]
    private IStringLocalizer<BpmnStudioResources> L { get; set; } = default!;

    // ----- Inputs -----

    [Parameter, EditorRequired]
    public BpmnEditorHost? Host { get; set; }

    /// <summary>
    /// A fetch happens only when exactly one id is present. Zero or several ids leave the body
    /// showing the empty message. A null value from the parent is tolerated because every count
    /// uses a null-conditional access.
    /// </summary>
    [Parameter]
    public IReadOnlyList<string> SelectedIds { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Two-way bindable together with CollapsedChanged. ToggleCollapsed also flips it locally, so
    /// the rail still toggles when no parent binds it.
    /// </summary>
    [Parameter]
    public bool Collapsed { get; set; }

    [Parameter]
    public EventCallback<bool> CollapsedChanged { get; set; }

    // ----- State -----

    private BpmnEditorHost.BpmnElementInfo? _element;
    /// <summary>
    /// The id the panel currently tracks, or null when the selection is not exactly one. Every
    /// async continuation compares the id it captured against this field to decide whether its
    /// result still applies.
    /// </summary>
    private string? _loadedElementId;
    /// <summary>
    /// True while OnParametersSetAsync awaits the host. The body then shows a skeleton instead of
    /// the form.
    /// </summary>
    private bool _loading;

    // ----- Markup -----

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", Collapsed ? "bpmn-properties-panel is-collapsed" : "bpmn-properties-panel");

        // Collapsing renders only the toggle stub. The loaded element and draft stay in their
        // fields, so expanding shows them again without a fetch.
        if (Collapsed)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "bpmn-properties-toggle bpmn-properties-toggle-stub");
            builder.AddAttribute(4, "title", L["Editor.Properties.Title"].Value);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapsed));
            builder.OpenComponent<Icon>(6);
            builder.AddComponentParameter(7, "Type", IconType.Outline.MenuFold);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "bpmn-properties-head");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "bpmn-properties-title");
            builder.AddContent(12, L["Editor.Properties.Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n            ");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "bpmn-properties-toggle");
            builder.AddAttribute(16, "title", L["Editor.Properties.Collapse"].Value);
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapsed));
            builder.OpenComponent<Icon>(18);
            builder.AddComponentParameter(19, "Type", IconType.Outline.MenuUnfold);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // A single tab that is always marked active. It is plain markup with no click handler.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "bpmn-properties-tabstrip");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "bpmn-properties-tab is-active");
            builder.AddContent(24, L["Editor.Properties.Tab.General"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "bpmn-properties-body");
            // Loading is checked first. During a fetch, the previous element may still be set, but
            // the skeleton hides it.
            if (_loading)
            {
                builder.OpenComponent<Skeleton>(27);
                builder.AddComponentParameter(28, "Active", true);
                builder.CloseComponent();
            }
            else if (_element is null)
            {
                // Any count other than zero picks the multiple-selection text. That includes a
                // single selected id whose fetch returned null, and a single id when there is no
                // host.
                var description = SelectedCount == 0
                    ? L["Editor.Properties.NoSelection"].Value
                    : L["Editor.Properties.MultipleSelected"].Value;
                builder.OpenComponent<Empty>(29);
                // The cast selects the string branch of the OneOf type that the Description
                // parameter takes.
                builder.AddComponentParameter(30, "Description", (OneOf<string, bool?>)description);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "bpmn-properties-form");

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "bpmn-properties-field");
                builder.OpenElement(35, "label");
                builder.AddAttribute(36, "class", "bpmn-properties-label");
                builder.AddContent(37, L["Editor.Properties.Type"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n                        ");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "bpmn-properties-typebadge");
                builder.AddContent(41, FriendlyTypeName(_element.Type));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n\r\n                    ");

                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "bpmn-properties-field");
                builder.OpenElement(45, "label");
                builder.AddAttribute(46, "class", "bpmn-properties-label");
                builder.AddContent(47, L["Editor.Properties.Id"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(48, "\r\n                        ");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "bpmn-properties-id");
                // The full id is repeated as a tooltip on the displayed id.
                builder.AddAttribute(51, "title", _element.Id);
                builder.AddContent(52, _element.Id);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(53, "\r\n\r\n                    ");

                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "bpmn-properties-field");
                builder.OpenElement(56, "label");
                builder.AddAttribute(57, "class", "bpmn-properties-label");
                builder.AddContent(58, L["Editor.Properties.Name"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(59, "\r\n                        ");
                builder.OpenComponent<Input<string>>(60);
                // The field shows the draft, not the element's name, so text being typed survives
                // re-renders. Only a load or a commit resets the draft.
                builder.AddComponentParameter(61, "Value", _nameDraft);
                // Each input event stores the draft and restarts the debounce timer.
                builder.AddComponentParameter(62, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNameInput));
                // Blur and Enter commit at once. They do not cancel a pending timer. However, once
                // a commit has reloaded the element, a later timer finds the draft equal to the
                // saved name and returns without saving.
                builder.AddComponentParameter(63, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) => CommitNameAsync()));
                builder.AddComponentParameter(64, "OnPressEnter", EventCallback.Factory.Create<PressEnterEventArgs>(this, (PressEnterEventArgs _) => CommitNameAsync()));
                builder.AddComponentParameter(65, "Placeholder", L["Editor.Properties.NamePlaceholder"].Value);
                builder.AddComponentParameter(66, "MaxLength", 200);
                builder.CloseComponent();
                // The status line stays visible for the whole of CommitNameAsync, which covers
                // both the save and the reload.
                if (_saving)
                {
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "bpmn-properties-status");
                    builder.AddContent(69, L["Common.Saving"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The early return below keeps a parent re-render with the same single id from refetching the
    /// element or discarding the draft.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var selectedCount = SelectedIds?.Count ?? 0;
        // For example, ["a"] gives "a", while ["a","b"] and [] both give null.
        var newId = selectedCount == 1 ? SelectedIds![0] : null;
        if (newId == _loadedElementId)
        {
            return;
        }

        // Without this, a timer started for the previous element could fire later and commit the
        // old draft against whichever element is loaded by then.
        _debounceCts?.Cancel();
        _debounceCts = null;
        // The id is set before awaiting, so an overlapping call or continuation sees the newest
        // id.
        _loadedElementId = newId;

        // When the selection is cleared or there is no host, the element and draft are reset
        // without a fetch.
        if (newId is null || Host is null)
        {
            _element = null;
            _nameDraft = "";
            return;
        }

        // Blazor renders after the synchronous part of this method, which shows the skeleton, and
        // renders again when the task completes.
        _loading = true;
        try
        {
            var element = await Host.GetElementAsync(newId);
            // A selection that changed while the fetch ran has taken over the panel; this late
            // result is dropped so it cannot replace that element or its draft.
            if (newId == _loadedElementId)
            {
                _element = element;
                _nameDraft = element?.Name ?? "";
            }
        }
        finally
        {
            // The finally block clears the flag even if GetElementAsync throws. The exception then
            // propagates to the renderer.
            _loading = false;
        }
    }

    private int SelectedCount => SelectedIds?.Count ?? 0;

    // -----------------------------------------------------------------
    // Edit fields
    // -----------------------------------------------------------------

    private string _nameDraft = "";
    private bool _saving;
    /// <summary>
    /// The source for the most recent pending debounce. Each keystroke replaces it, and a selection
    /// change or disposal cancels it.
    /// </summary>
    private System.Threading.CancellationTokenSource? _debounceCts;

    /// <summary>
    /// Re-fetch the loaded element from the host so the visible element matches
    /// the host's current state.
    /// </summary>
    public async Task RefreshAsync()
    {
        // With nothing loaded or no host, there is nothing to reload.
        if (_loadedElementId is null || Host is null)
        {
            return;
        }

        // The loaded id stays the same, so a refresh reloads the same element and overwrites any
        // unsaved draft with the host's name. A selection that changed while the fetch ran keeps
        // the panel, and this late result is dropped.
        var elementId = _loadedElementId;
        var element = await Host.GetElementAsync(elementId);
        if (elementId != _loadedElementId) return;
        _element = element;
        _nameDraft = _element?.Name ?? "";
        // This call is needed because RefreshAsync can run outside the component's own event
        // handlers and lifecycle, which are the only places Blazor re-renders automatically.
        StateHasChanged();
    }

    private void OnNameInput(ChangeEventArgs e)
    {
        // A null value becomes an empty draft.
        _nameDraft = e.Value?.ToString() ?? "";
        DebouncedSave();
    }

    /// <summary>
    /// Cancel any pending debounced save and start a fresh one that fires after a short
    /// silence window. Keystrokes that arrive during the wait cancel and reset the timer.
    /// </summary>
    private void DebouncedSave()
    {
        _debounceCts?.Cancel();
        // Each call gets a fresh source, so canceling the old one never affects the new timer.
        var cts = new System.Threading.CancellationTokenSource();
        _debounceCts = cts;
        // The task is not awaited, so the input handler returns at once while the delay runs in
        // the background.
        _ = DebouncedSaveCoreAsync(cts.Token);
    }

    private async Task DebouncedSaveCoreAsync(System.Threading.CancellationToken token)
    {
        try
        {
            // A canceled token makes the delay throw TaskCanceledException, which is caught below.
            // For example, keystrokes at 0, 100 and 250 ms leave only the last timer running, so
            // the save starts at 550 ms.
            await Task.Delay(300, token);
            // This check covers a cancellation that arrives after the delay finished but before
            // this continuation ran.
            if (token.IsCancellationRequested) return;
            await CommitNameAsync();
        }
        catch (TaskCanceledException)
        {
            // Expected — a newer keystroke or a selection change canceled this one.
        }
    }

    /// <summary>
    /// Save the current name draft if it differs from the diagram. Calls host.SetElementNameAsync.
    /// Safe to call from blur or Enter key — debounced save calls it after a quiet window.
    /// </summary>
    private async Task CommitNameAsync()
    {
        if (Host is null || _element is null)
        {
            return;
        }

        // The draft is trimmed before comparing, and a null name counts as empty. So " Approve "
        // against a stored "Approve" saves nothing.
        var newName = _nameDraft.Trim();
        if (newName == (_element.Name ?? ""))
        {
            return;
        }

        _saving = true;
        // Rendering before the await makes the saving status visible while the host call runs.
        StateHasChanged();
        try
        {
            var elementId = _element.Id;
            // A name that is empty after trimming is sent as null.
            await Host.SetElementNameAsync(elementId, string.IsNullOrEmpty(newName) ? null : newName);
            // Re-fetch so the panel reflects whatever the diagram actually has, unless the
            // selection changed or was cleared during the save; the panel then keeps that one.
            var element = await Host.GetElementAsync(elementId);
            if (elementId == _loadedElementId)
            {
                _element = element;
                _nameDraft = _element?.Name ?? "";
            }
        }
        finally
        {
            _saving = false;
            // This render hides the status and shows the reloaded name. It runs even when the save
            // throws.
            StateHasChanged();
        }
    }

    // ----- Lifecycle -----

    private Task ToggleCollapsed()
    {
        // The local value flips first, and the parent is notified afterwards. Without a delegate,
        // only this component's state changes.
        Collapsed = !Collapsed;
        return CollapsedChanged.HasDelegate
            ? CollapsedChanged.InvokeAsync(Collapsed)
            : Task.CompletedTask;
    }

    /// <summary>
    /// Canceling the pending debounce stops a save from starting after the component is gone. No
    /// async work remains, so a completed ValueTask is returned.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
        _debounceCts = null;
        return ValueTask.CompletedTask;
    }

    // ----- Helpers -----

    private string FriendlyTypeName(string type)
    {
        // Strip the "bpmn:" prefix and map to localized friendly names.
        var raw = type.StartsWith("bpmn:", StringComparison.Ordinal) ? type.Substring(5) : type;
        // The lookup uses the name with the prefix removed. For example, "bpmn:userTask" becomes
        // "userTask", which maps to "Editor.Type.UserTask". "participant" is shown using the Pool
        // key.
        var key = raw switch
        {
            "startEvent" => "Editor.Type.StartEvent",
            "endEvent" => "Editor.Type.EndEvent",
            "intermediateCatchEvent" => "Editor.Type.IntermediateCatchEvent",
            "intermediateThrowEvent" => "Editor.Type.IntermediateThrowEvent",
            "boundaryEvent" => "Editor.Type.BoundaryEvent",
            "task" => "Editor.Type.Task",
            "userTask" => "Editor.Type.UserTask",
            "serviceTask" => "Editor.Type.ServiceTask",
            "scriptTask" => "Editor.Type.ScriptTask",
            "businessRuleTask" => "Editor.Type.BusinessRuleTask",
            "manualTask" => "Editor.Type.ManualTask",
            "sendTask" => "Editor.Type.SendTask",
            "receiveTask" => "Editor.Type.ReceiveTask",
            "callActivity" => "Editor.Type.CallActivity",
            "subProcess" => "Editor.Type.SubProcess",
            "exclusiveGateway" => "Editor.Type.ExclusiveGateway",
            "parallelGateway" => "Editor.Type.ParallelGateway",
            "inclusiveGateway" => "Editor.Type.InclusiveGateway",
            "complexGateway" => "Editor.Type.ComplexGateway",
            "eventBasedGateway" => "Editor.Type.EventBasedGateway",
            "sequenceFlow" => "Editor.Type.SequenceFlow",
            "messageFlow" => "Editor.Type.MessageFlow",
            "association" => "Editor.Type.Association",
            "dataObject" => "Editor.Type.DataObject",
            "dataObjectReference" => "Editor.Type.DataObjectReference",
            "dataStoreReference" => "Editor.Type.DataStoreReference",
            "participant" => "Editor.Type.Pool",
            "lane" => "Editor.Type.Lane",
            _ => null
        };

        // Unmapped types show the stripped name, so "bpmn:textAnnotation" is displayed as
        // "textAnnotation". A type without the prefix passes through unchanged.
        return key is not null ? L[key].Value : raw;
    }
}
