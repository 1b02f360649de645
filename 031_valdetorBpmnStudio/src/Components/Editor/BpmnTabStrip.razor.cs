/*
 * Renders a strip of editor tabs from the shared tab service, marking the active tab and any tab
 * with unsaved changes, and shows a confirmation modal before a dirty tab is closed. Clicking a
 * tab makes it active in the service and navigates to its diagram page. Closing a tab asks the
 * service to remove it, then navigates to whichever tab the service picked next, or to the bare
 * editor route when none remain. The service's Changed event triggers a re-render; the
 * subscription is added in OnInitialized and removed in Dispose, so those two must stay paired.
 */
using System;
using AntDesign;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BpmnStudio.Resources;
using valdetor.BpmnStudio.Services;

namespace valdetor.BpmnStudio.Components.Editor
{
    public class BpmnTabStrip : ComponentBase, IDisposable
    {
        [Inject]
        private IStringLocalizer<BpmnStudioResources> L { get; set; }
        [Inject]
        private NavigationManager Nav { get; set; }

        [Inject]
        private BpmnTabService TabService { get; set; }

        /// <summary>Set when the user asks to close a dirty tab; shows the confirmation dialog.</summary>
        private BpmnTab _pendingClose;

        /// <summary>
        /// The modal is rendered only while a close is pending. Its Visible is fixed to true, so
        /// hiding it means clearing _pendingClose, which drops the modal on the next render.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (_pendingClose != null)
            {
                __builder.OpenComponent<AntDesign.Modal>(0);
                // The pending tab's name is passed as argument 0 to string.Format over the
                // localized title text.
                __builder.AddComponentParameter(1, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(string.Format(((Microsoft.Extensions.Localization.IStringLocalizer)L)["Editor.Tab.CloseConfirmTitle"].Value, (object)_pendingClose.Name)));
                __builder.AddComponentParameter(2, "Visible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder.AddComponentParameter(3, "OnOk", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(this.ConfirmClose))));
                __builder.AddComponentParameter(4, "OnCancel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(this.CancelClose))));
                __builder.AddComponentParameter(5, "OkText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<OneOf.OneOf<string, Microsoft.AspNetCore.Components.RenderFragment>>>((OneOf.OneOf<string, Microsoft.AspNetCore.Components.RenderFragment>)((Microsoft.Extensions.Localization.IStringLocalizer)L)["Editor.Tab.DiscardChanges"].Value));
                __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenElement(7, "p");
                    __builder2.AddContent(8, ((Microsoft.Extensions.Localization.IStringLocalizer)L)["Editor.Tab.CloseConfirmBody"].Value);
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }

            // With no tabs, nothing of the strip is emitted, not even the container.
            if (TabService.Tabs.Count > 0)
            {
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "bpmn-tab-strip");
                __builder.AddAttribute(11, "role", "tablist");

                foreach (var tab in TabService.Tabs)
                {
                    var isActive = tab.TabId == TabService.ActiveTabId;
                    var cssClass = isActive ? "bpmn-tab is-active" : "bpmn-tab";

                    __builder.OpenElement(12, "div");
                    __builder.AddAttribute(13, "class", cssClass);
                    __builder.AddAttribute(14, "role", "tab");
                    __builder.AddAttribute(15, "aria-selected", isActive ? "true" : "false");
                    // The lambda captures this iteration's tab, so each tab element activates its
                    // own tab.
                    __builder.AddAttribute<MouseEventArgs>(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(() => Activate(tab))));
                    // Keying by TabId lets the renderer match elements to tabs across renders when
                    // one is closed, instead of reusing elements by position.
                    __builder.SetKey((object)tab.TabId);

                    __builder.OpenElement(17, "span");
                    __builder.AddAttribute(18, "class", "bpmn-tab-name");
                    __builder.AddContent(19, tab.Name);
                    __builder.CloseElement();

                    if (tab.IsDirty)
                    {
                        __builder.OpenElement(20, "span");
                        __builder.AddAttribute(21, "class", "bpmn-tab-dirty");
                        __builder.AddAttribute(22, "title", ((Microsoft.Extensions.Localization.IStringLocalizer)L)["Editor.Tab.Dirty"].Value);
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(23, "button");
                    __builder.AddAttribute(24, "class", "bpmn-tab-close");
                    __builder.AddAttribute(25, "title", ((Microsoft.Extensions.Localization.IStringLocalizer)L)["Editor.Tab.Close"].Value);
                    __builder.AddAttribute<MouseEventArgs>(26, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((e) => this.Close(e, tab))));
                    // Stops the click from bubbling to the tab's own onclick, which would
                    // otherwise also call Activate and navigate to the tab being closed.
                    __builder.AddEventStopPropagationAttribute(27, "onclick", true);

                    __builder.OpenComponent<AntDesign.Icon>(28);
                    __builder.AddComponentParameter(29, "Type", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(AntDesign.IconType.Outline.Close));
                    __builder.AddComponentParameter(30, "Style", "font-size:11px;");
                    __builder.CloseComponent();

                    __builder.CloseElement();

                    __builder.CloseElement();
                }

                __builder.AddMarkupContent(31, "<div class=\"bpmn-tab-spacer\"></div>");
                __builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            TabService.Changed += OnTabsChanged;
        }

        /// <summary>
        /// Switches the open diagram by navigating to the tab's own page, replacing the
        /// current history entry.
        /// </summary>
        private void Activate(BpmnTab tab)
        {
            TabService.SetActive(tab.TabId);
            // With forceLoad false, the switch stays a client-side navigation without a full page
            // reload.
            Nav.NavigateTo($"/bpmn/editor/{tab.DiagramId}", false, true);
        }

        private void Close(MouseEventArgs e, BpmnTab tab)
        {
            // A dirty tab is not closed here. Storing it makes the next render show the modal, and
            // ConfirmClose or CancelClose then settles it.
            if (tab.IsDirty)
            {
                _pendingClose = tab;
                return;
            }

            DoClose(tab);
        }

        private void ConfirmClose()
        {
            // Ignores a confirm that arrives after the pending close was already settled, so
            // DoClose never gets a null tab.
            if (_pendingClose == null)
            {
                return;
            }

            var tab = _pendingClose;
            // The field is cleared before DoClose so the modal is gone on the next render,
            // wherever navigation leads.
            _pendingClose = null;
            DoClose(tab);
        }

        private void CancelClose()
        {
            _pendingClose = null;
        }

        private void DoClose(BpmnTab tab)
        {
            // CloseTab returns the id of the tab to show next, or null when no tab remains. In the
            // null case the editor's base route is opened instead.
            var nextTabId = TabService.CloseTab(tab.TabId);
            if (nextTabId == null)
            {
                Nav.NavigateTo("/bpmn/editor", false, true);
                return;
            }

            // If the returned id is not among the remaining tabs, no navigation happens and the
            // current page stays.
            var nextTab = System.Linq.Enumerable.FirstOrDefault(TabService.Tabs, t => t.TabId == nextTabId.Value);
            if (nextTab != null)
            {
                Nav.NavigateTo($"/bpmn/editor/{nextTab.DiagramId}", false, true);
            }
        }

        private void OnTabsChanged()
        {
            // InvokeAsync runs the re-render on the component's dispatcher, because Changed may be
            // raised from outside this component's render context.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Unsubscribing keeps the service, which can outlive this component, from holding a
            // reference to it and calling StateHasChanged after disposal.
            TabService.Changed -= OnTabsChanged;
        }
    }
}
