/*
 * Hosts a routable BPMN editor page with a title bar of diagram actions and an optional AI chat
 * panel, building its render tree by hand. The editor component's reference is captured during
 * rendering into _bpmnEditor. That field stays null until the first render completes, so every
 * action checks it first. Diagrams reach the editor in three ways: a LoadBPMNEditorEvent on the
 * session bus, a file picked through the hidden input, and XML returned by the AI panel through
 * delegate callbacks. After the first render, a projectId query value can switch the current
 * project by trying the cache, then the database, loading the tenant first when it differs. The
 * bus subscription made in OnInitialized is recorded in SubscriptionIds and removed again in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using valdetor.Studio.Api.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Services;
using valdetor.Studio.Bpmn.Components;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.BPMN
{
    /// <summary>
    /// The projectId query string value is bound to ProjectIdParam and read once, after the first
    /// render.
    /// </summary>
    [Route("/bpmn-editor-v2")]
    public class BpmnEditorV2 : ComponentBase, IDisposable
    {
        // ──────────────────────────── Parameters ────────────────────────────

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Used both to subscribe to editor load events and to publish the LoadingEvent that
        /// follows a bus-driven load.
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Unlike the other injected services this one is not required, and the code reaches it
        /// through null-conditional access.
        /// </summary>
        [Inject]
        public valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// A null value or Guid.Empty means the page keeps whatever project is already current.
        /// </summary>
        [SupplyParameterFromQuery(Name = "projectId")]
        public Guid? ProjectIdParam { get; set; }

        /// <summary>
        /// Reference to the BPMN editor component rendered on this page.
        /// </summary>
        private ValdetorBpmnEditorV2 _bpmnEditor;

        // ──────────────────────────── In-Blazor AI panel ────────────────────────────

        /// <summary>
        /// Whether the AI assistant panel is currently shown. Default hidden so the
        /// editor keeps full width until the user explicitly expands the panel.
        /// </summary>
        private bool _showAiPanel = false;

        /// <summary>
        /// Flipping the flag only shows the panel when pre-release features are also enabled,
        /// because BuildRenderTree checks both conditions.
        /// </summary>
        private void ToggleAiPanel()
        {
            _showAiPanel = !_showAiPanel;
        }

        /// <summary>
        /// Called by <see cref="BpmnAiChatPanel"/> when the AI returns bare BPMN XML.
        /// Loads the XML into the editor and then auto-arranges it.
        /// </summary>
        private async Task<bool> LoadGeneratedXmlAsync(string xml)
        {
            // Returning false lets the AI panel treat a missing editor or blank XML as a failed
            // load, without touching the canvas.
            if (_bpmnEditor == null || string.IsNullOrWhiteSpace(xml))
            {
                return false;
            }

            // Passes the same false flag that the file and bus load paths use.
            await _bpmnEditor.LoadDiagramAsync(xml, false);

            // Reads the XML back from the editor as a check that the load produced a diagram, and
            // reports failure if the result is blank.
            var afterLoad = await _bpmnEditor.GetXmlAsync();
            if (string.IsNullOrWhiteSpace(afterLoad))
            {
                return false;
            }

            // Trigger an auto-layout right after loading so the diagram lands
            // in clean columns instead of whatever positions the AI chose. The
            // Auto Layout button still works as a manual re-layout afterwards. Wrapped
            // in try/catch so a layout failure never marks the load as failed.
            try
            {
                await _bpmnEditor.AutoLayoutAsync();
            }
            catch
            {
                // Leave the diagram as the loader produced it.
            }
            // The result is true whenever the load check passed, even if the auto-layout threw.
            return true;
        }

        /// <summary>
        /// Returns the editor's current bare BPMN XML for AI modification.
        /// </summary>
        private Task<string> GetCanvasXmlAsync()
        {
            // Yields a completed null result while the editor reference has not yet been captured.
            return _bpmnEditor == null ? Task.FromResult<string>(null) : _bpmnEditor.GetXmlAsync();
        }

        // ──────────────────────────── Lifecycle ────────────────────────────
        protected override void OnInitialized()
        {
            // Replaces the empty initial list with one holding the single subscription ID, so that
            // Dispose can unsubscribe it.
            SubscriptionIds = new List<Guid>
            {
                SessionBus.Subscribe<valdetor.Shared.Events.LoadBPMNEditorEvent>(async x =>
                {
                    // Errors from the handler are caught here so they surface as a localized error
                    // message instead of escaping the bus callback.
                    try
                    {
                        await HandleLoadBPMNEditorAsync(x);
                    }
                    catch (Exception ex)
                    {
                        MessageService.ShowError(L["BPMN.UnableToLoadEditor"], ex);
                    }
                }),
            };
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only once per page instance, after the first render has captured the editor
            // reference.
            if (firstRender)
            {
                try
                {
                    // This is null when the application state, its container or the current
                    // project is missing, so a valid query value then always triggers a load.
                    var projectId = ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId;

                    // If URL query parameter specifies a project and it's not currently loaded, load it
                    if (ProjectIdParam.HasValue && ProjectIdParam.Value != Guid.Empty && projectId != ProjectIdParam.Value)
                    {
                        // Example: the query holds project B while A is current; the cache is
                        // tried first, and only a false result falls through to the database
                        // lookup.
                        if (!await ApplicationState.TryLoadProjectFromCache(ProjectIdParam.Value))
                        {
                            // Not in cache, load directly from database
                            var project = DbService?.Database?.Projects?.GetById(ProjectIdParam.Value);
                            // If the project is not found in the database, nothing is loaded and
                            // no message is shown.
                            if (project != null)
                            {
                                // First load tenant if different
                                if (ApplicationState?.ApplicationStateContainer?.CurrentTenant?.TenantId != project.TenantId)
                                {
                                    // The tenant is switched before the project loads whenever the
                                    // project's TenantId differs from the current tenant.
                                    await ApplicationState.LoadTenant(project.TenantId);
                                }
                                await ApplicationState.LoadProjectWithProgress(project.ProjectId);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure anywhere in the cache, tenant or project loading shows one generic
                    // localized error.
                    MessageService.ShowError(L["BPMN.UnableToLoadEditor"], ex);
                }
            }
        }

        private async Task HandleLoadBPMNEditorAsync(valdetor.Shared.Events.LoadBPMNEditorEvent x)
        {
            // An event that arrives before the first render has captured the editor is rejected
            // with a retry message.
            if (_bpmnEditor == null)
            {
                MessageService.ShowError(L["BPMN.UnableToLoadEditorRetry"]);
                return;
            }

            // Rejects null or empty XML; whitespace-only XML passes this check, unlike the
            // IsNullOrWhiteSpace check in LoadGeneratedXmlAsync.
            if (string.IsNullOrEmpty(x.BPMNXML))
            {
                MessageService.ShowError(L["BPMN.UnableToLoadEmptyDiagram"]);
                return;
            }

            // Load BPMN XML into the web component
            await _bpmnEditor.LoadDiagramAsync(x.BPMNXML, false);
            // Publishes IsLoading false with an empty message only on the success path; both early
            // returns above skip it.
            SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent()
            {
                IsLoading = false,
                Message = "",
            });
        }

        // ──────────────────────────── Public API Methods ────────────────────────────

        /// <summary>
        /// Action for "New" button - Create a new empty diagram
        /// </summary>
        private async Task NewDiagramAsync()
        {
            // The New, Load and Save actions all do nothing silently while the editor reference is
            // null.
            if (_bpmnEditor != null)
            {
                await _bpmnEditor.CreateNewDiagramAsync();
            }
        }

        /// <summary>
        /// Action for "Load" button - File load button
        /// </summary>
        private async Task LoadDiagramAsync(InputFileChangeEventArgs e)
        {
            if (_bpmnEditor != null)
            {
                // Forwards the file event itself, so the editor reads the chosen file.
                await _bpmnEditor.LoadDiagramAsync(e, false);
            }
        }

        /// <summary>
        /// Action for "Save" button - Save/download the diagram
        /// </summary>
        private async Task SaveDiagramAsync()
        {
            if (_bpmnEditor != null)
            {
                await _bpmnEditor.SaveDiagramAsync();
            }
        }

        /// <summary>
        /// Auto-arranges shapes into clean columns using the BPMN editor's bundled
        /// automatic layout. The layout is added to the undo stack, so the user's prior
        /// arrangement is still recoverable.
        /// </summary>
        private async Task AutoLayoutAsync()
        {
            // Layout errors show the same localized message used for editor load failures.
            try
            {
                if (_bpmnEditor != null)
                {
                    await _bpmnEditor.AutoLayoutAsync();
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(L["BPMN.UnableToLoadEditor"], ex);
            }
        }

        // ──────────────────────────── Rendering ────────────────────────────

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per source position so Blazor can diff renders;
            // the title bar fragment numbers its own content separately.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

            builder.OpenComponent<BpmnTitleBar>(2);
            // The buttons are passed as a RenderFragment, so BuildTitleBarButtons runs inside the
            // title bar's render with its own builder.
            builder.AddAttribute(3, "ButtonsContent", (RenderFragment)BuildTitleBarButtons);
            builder.CloseComponent();

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "tw-flex tw-flex-1 tw-overflow-hidden tw-gap-3");

            // Both the toggle flag and pre-release status must be true; the panel sits before the
            // editor in the flex row.
            if (_showAiPanel && (ApplicationState?.IsPreReleaseEnabled() ?? false))
            {
                builder.OpenComponent<BpmnAiChatPanel>(60);
                // Falls back to Guid.Empty when no tenant is current.
                builder.AddComponentParameter(61, "TenantId", ApplicationState?.ApplicationStateContainer?.CurrentTenant?.TenantId ?? Guid.Empty);
                // Hands the panel delegates, so it reads and replaces the canvas only through this
                // page's null-guarded methods.
                builder.AddComponentParameter(62, "GetCanvasXmlAsync", new Func<Task<string>>(GetCanvasXmlAsync));
                builder.AddComponentParameter(63, "LoadGeneratedXmlAsync", new Func<string, Task<bool>>(LoadGeneratedXmlAsync));
                builder.CloseComponent();
            }

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "tw-flex tw-flex-1 tw-overflow-hidden");
            builder.OpenComponent<ValdetorBpmnEditorV2>(66);
            builder.AddComponentParameter(67, "Controls", true);
            // The nullable double cast matches the parameter type the editor component expects.
            builder.AddComponentParameter(68, "MaxAutoFitZoom", (double?)1d);
            // Stores the editor instance after render; every action and callback depends on this
            // assignment.
            builder.AddComponentReferenceCapture(69, value => _bpmnEditor = (ValdetorBpmnEditorV2)value);
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the flex row and then the outer page container opened at the top.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Buttons shown in the title bar: new, load, save, auto layout and the AI toggle.
        /// </summary>
        private void BuildTitleBarButtons(RenderTreeBuilder builder)
        {
            // New
            builder.OpenElement(4, "div");
            // Creating the callback with this as receiver makes the page re-render after the async
            // handler completes.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewDiagramAsync));
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
            builder.AddMarkupContent(7, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M12 2.25c-5.385 0-9.75 4.365-9.75 9.75s4.365 9.75 9.75 9.75 9.75-4.365 9.75-9.75S17.385 2.25 12 2.25zM12.75 9a.75.75 0 00-1.5 0v2.25H9a.75.75 0 000 1.5h2.25V15a.75.75 0 001.5 0v-2.25H15a.75.75 0 000-1.5h-2.25V9z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-text-xs tw-font-bold");
            builder.AddContent(10, L["BPMN.NewDiagram"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Load
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
            builder.AddMarkupContent(14, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>");
            // The label's for attribute must match the InputFile id, so clicking the label opens
            // the hidden file picker.
            builder.OpenElement(15, "label");
            builder.AddAttribute(16, "for", "fileInputV2");
            builder.AddAttribute(17, "class", "tw-text-xs tw-font-bold tw-cursor-pointer");
            builder.AddContent(18, L["BPMN.LoadDiagram"].Value);
            builder.OpenComponent<InputFile>(20);
            builder.AddComponentParameter(21, "id", "fileInputV2");
            builder.AddComponentParameter(22, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, LoadDiagramAsync));
            // Limits the file picker to .bpmn and .xml files.
            builder.AddComponentParameter(23, "Accept", ".bpmn,.xml");
            builder.AddComponentParameter(24, "class", "tw-hidden");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Save
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveDiagramAsync));
            builder.AddAttribute(28, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
            builder.AddMarkupContent(29, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M15 10h4l-7 8-7-8h4v-10h6v10zm6 9v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-text-xs tw-font-bold");
            builder.AddContent(32, L["BPMN.SaveDiagram"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Auto layout
            builder.OpenElement(34, "div");
            // Runs the same layout that LoadGeneratedXmlAsync applies automatically, and catches
            // its errors.
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AutoLayoutAsync));
            builder.AddAttribute(36, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
            builder.AddAttribute(37, "aria-label", "Auto Layout");
            builder.AddAttribute(38, "title", "Re-arrange shapes into clean columns. Use Undo to revert.");
            builder.AddMarkupContent(39, "<svg class=\"tw-w-4 tw-h-4\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><rect x=\"3\" y=\"6\" width=\"6\" height=\"4\" rx=\"1\"></rect><rect x=\"15\" y=\"6\" width=\"6\" height=\"4\" rx=\"1\"></rect><rect x=\"3\" y=\"14\" width=\"6\" height=\"4\" rx=\"1\"></rect><rect x=\"15\" y=\"14\" width=\"6\" height=\"4\" rx=\"1\"></rect><path d=\"M9 8h6\"></path><path d=\"M9 16h6\"></path></svg>");
            builder.AddMarkupContent(40, "<div class=\"tw-text-xs tw-font-bold\">Auto Layout</div>");
            builder.CloseElement();

            // AI assistant toggle (pre-release only)
            if (ApplicationState?.IsPreReleaseEnabled() ?? false)
            {
                // The toggle button is only rendered when pre-release features are enabled, which
                // matches the panel's own condition.
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAiPanel));
                builder.AddAttribute(43, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
                builder.AddAttribute(44, "aria-label", "Toggle AI Assistant");
                builder.AddAttribute(45, "title", "Show or hide the AI assistant panel.");
                builder.OpenElement(46, "svg");
                builder.AddAttribute(47, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(48, "viewBox", "0 0 24 24");
                builder.AddAttribute(49, "fill", "currentColor");
                // The icon turns amber while the panel is shown, giving the toggle a visible
                // state.
                builder.AddAttribute(50, "class", "tw-w-4 tw-h-4 " + (_showAiPanel ? "tw-text-amber-500" : ""));
                builder.AddMarkupContent(51, "<path d=\"M12 2l1.6 4.6L18 8l-4.4 1.4L12 14l-1.6-4.6L6 8l4.4-1.4L12 2zm6 10l1 2.4L21 15l-2 .6-1 2.4-1-2.4L15 15l2-.6L18 12zM5 14l.8 2L8 16.6l-2.2.6L5 19l-.8-1.8L2 16.6l2.2-.6L5 14z\"></path>");
                builder.CloseElement();
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "tw-text-xs tw-font-bold");
                // The label reads Hide while the panel is shown and Show while it is hidden.
                builder.AddContent(55, _showAiPanel ? "Hide" : "Show");
                builder.AddContent(56, " AI Assistant (*)");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // ──────────────────────────── Cleanup ────────────────────────────
       
        /// <summary>
        /// Cleanup event subscriptions on dispose
        /// </summary>
        public void Dispose()
        {
            // SubscriptionIds starts as an empty list, so Dispose does not fail even if
            // OnInitialized never ran.
            SubscriptionIds.ForEach(x => SessionBus.Unsubscribe(x));
        }
        /// <summary>
        /// List of event subscription IDs for cleanup
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; } = new List<Guid>();
    }
}
