/*
 * A Blazor component that draws one process-map edge as a clickable coloured pill showing either a
 * case count or a formatted duration, depending on the map's layout mode. OnInitialized resolves
 * the edge and its real source and target nodes, then hooks three notifications: a session-bus
 * edge-update event, the map's layout-change action and the label wrapper's colour-change event.
 * Dispose removes those same hooks. Width and group colour go to the cascading label wrapper,
 * while label text and background colour stay local and are drawn by BuildRenderTree. A click
 * measures the element through JavaScript and publishes a popup whose filter, root-cause, edit and
 * data actions are routed back through this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using valdetor.Shared;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Shared.Models;
using valdetor.Super.Components.Popup;
using valdetor.Super.ProcessMap;
using System.Collections.Concurrent;
using System.Drawing;

namespace valdetor.BlockViews.CommonViews.Process
{
    public partial class ProcessEdgeComponent : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public ProcessEdgeLabelWrapper LabelWrapper { get; set; }

        [Parameter]
        public ValdetorProcessMap ProcessMap { get; set; }

        [Parameter]
        public MergedEdge MergedEdge { get; set; }

        /// <summary>
        /// Not a parameter; it is assigned from MergedEdge.Edge in OnInitialized and read by the
        /// click, colour and edit paths.
        /// </summary>
        public EdgeSegment Edge { get; set; }

        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public string ProcessMapId { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnAddFilter { get; set; }


        [Parameter]
        public EventCallback<FilterBlock> OnRemoveFilter { get; set; }

        [Parameter]
        public EventCallback<Dictionary<string, object>> OnAddRootCause { get; set; }


        [Inject]
        public valdetor.ComponentBus.ISessionBus SessionBus { get; set; }


        [Inject]
        public IJSRuntime JSRuntime { get; set; }


        [Parameter]
        public string DefaultHoverColor { get; set; }

        /// <summary>
        /// Holds the session-bus subscription ids so Dispose can unsubscribe them; it stays null
        /// when no SessionBus was injected.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }


        /// <summary>
        /// Looked up by the getElementRect JavaScript call, so it must match the id rendered in
        /// BuildRenderTree; the random Guid suffix keeps it unique even when the same edge id is
        /// rendered twice.
        /// </summary>
        public string ElementID { get; private set; }

        public ProcessMapEdge EdgeObject { get; set; }

        private string LabelText { get; set; }

        private string EdgeColor { get; set; }

        /// <summary>
        /// Resolved through the final layout's GetRealSourceNode and GetRealTagetNode; their
        /// DisplayName values identify this edge in bus events.
        /// </summary>
        public ProcessMapNode SourceNode { get; private set; }

        public ProcessMapNode TargetNode { get; private set; }
        protected override void OnInitialized()
        {
            Edge = MergedEdge?.Edge;
            // A missing Edge or EdgeId still yields a usable id, just with an empty middle part.
            ElementID = $"edgeLableElement_{Edge?.EdgeId}_{Guid.NewGuid()}";
            if (SessionBus != null)
            {
                Subscriptions = new List<Guid> { SessionBus.Subscribe<UpdateProcessMapEdgeEvent>(async x => { await HandleUpdateProcessMapEdgeEvent(x); }) };
            }

            // Only a ProcessMapEdge carries the case view, counts and durations used here; other
            // edge objects leave EdgeObject, CaseView and both nodes null.
            if (Edge?.EdgeObject != null && Edge.EdgeObject is ProcessMapEdge)
            {
                EdgeObject = Edge.EdgeObject as ProcessMapEdge;
                CaseView = EdgeObject?.CaseView;
                if (EdgeObject != null)
                {
                    SourceNode = ProcessMap?.MapLayoutWorker?.FinalLayout?.GetRealSourceNode(EdgeObject);
                    TargetNode = ProcessMap?.MapLayoutWorker?.FinalLayout?.GetRealTagetNode(EdgeObject);
                }
            }

            EdgeColor = Edge?.Color;


            if (ProcessMap != null)
            {
                // Dispose must remove this handler, or the map keeps a reference to this component
                // after it is gone.
                ProcessMap.OnMapLayoutChangedAction += HandleMapLayoutChanged;
                // Both the label and the width are computed once from the current mode; later
                // changes arrive through HandleMapLayoutChanged.
                SetLabelText(ProcessMap.MapLayoutWorker.LayoutMode);

                SetEdgeWidth(ProcessMap.MapLayoutWorker.LayoutMode);
            }

            if (LabelWrapper != null)
            {
                // The wrapper raises this event to override or restore the background colour; the
                // handler is removed again in Dispose.
                LabelWrapper.OnUpdateEdgeColor += HandleUpdateEdgeColor;
            }
        }
        /// <summary>
        /// Recomputes label and width for the new layout mode, then requests a re-render through
        /// InvokeAsync so it runs on the component's dispatcher whatever thread raised the action.
        /// </summary>
        private async Task HandleMapLayoutChanged(valdetor.Engine.ProcessMap.ProcessMapLayoutWorker layout)
        {
            SetLabelText(layout.LayoutMode);
            SetEdgeWidth(layout.LayoutMode);
            await Task.Delay(1);
            await this.InvokeAsync(() => StateHasChanged());
        }


        /// <summary>
        /// Every edge component receives this broadcast, so an edge reacts only when the event's
        /// map id and first and last activity names match its own map and its real source and
        /// target display names. The new colour is read back from the map, stored on the shared
        /// segment, applied to the wrapper's edge component and then spread to the whole group.
        /// </summary>
        private async Task HandleUpdateProcessMapEdgeEvent(UpdateProcessMapEdgeEvent x)
        {
            if (x != null)
            {
                if (ProcessMap != null && x.ProcessMapId == ProcessMap.ProcessMapContainerId && SourceNode != null && TargetNode != null && x.FirstActivityName == SourceNode.DisplayName && x.LastActivityName == TargetNode.DisplayName)
                {
                    if (EdgeObject != null)
                    {
                        var color = ProcessMap.GetEdgeColor(EdgeObject);
                        // The local EdgeColor changes only when both the wrapper and the segment
                        // exist, unlike RefreshEdgeColor.
                        if (LabelWrapper != null && Edge != null)
                        {
                            Edge.Color = color;
                            EdgeColor = color;
                            await this.InvokeAsync(() => LabelWrapper.EdgeComponent?.SetColor(EdgeColor));
                            await this.InvokeAsync(async () =>
                            {
                                await LabelWrapper.UpdateGroupEdgeColor(color, null);
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The map is told about this component only once, after the first render, when the element
        /// carrying ElementID exists in the DOM.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                ProcessMap?.AddRenderedValdetorEdges(this);
            }
        }

        /// <summary>
        /// The layoutMode argument does not affect the result; the width comes from
        /// EdgeObject.EdgeWidth alone.
        /// </summary>
        public void SetEdgeWidth(valdetor.Engine.ProcessMap.ProcessMapLayoutMode layoutMode)
        {
            if (EdgeObject != null)
            {
                // Maps EdgeWidth from 0..1 onto EDGE_MIN_WIDTH..15 linearly; 0.5 gives
                // EDGE_MIN_WIDTH + 0.5 × (15 − EDGE_MIN_WIDTH), and values outside 0..1 land
                // outside that range because nothing clamps them.
                var width = MapValue(EdgeObject.EdgeWidth, 0.0, 1.0, ProcessMap.EDGE_MIN_WIDTH, 15.0);
                LabelWrapper?.SetGroupEdgeWidth(width);
            }
            else
            {
                LabelWrapper?.SetGroupEdgeWidth(ProcessMap.EDGE_MIN_WIDTH);
            }

        }

        /// <summary>
        /// Does the same colour refresh as the bus handler, but sets EdgeColor even without a
        /// wrapper and always forces a re-render.
        /// </summary>
        public async Task RefreshEdgeColor()
        {
            if (ProcessMap != null && EdgeObject != null)
            {
                var color = ProcessMap.GetEdgeColor(EdgeObject);
                EdgeColor = color;
                if (LabelWrapper != null && Edge != null)
                {
                    Edge.Color = color;
                    await this.InvokeAsync(() => LabelWrapper.EdgeComponent?.SetColor(EdgeColor));
                    await this.InvokeAsync(async () =>
                    {
                        await LabelWrapper.UpdateGroupEdgeColor(color, null);
                    });
                }
                await this.InvokeAsync(() => StateHasChanged());
            }
        }
        /// <summary>
        /// Linear rescaling between two ranges; for example MapValue(0.25, 0, 1, 2, 10) = 0.25 / 1
        /// × 8 + 2 = 4. Equal source bounds divide by zero, which for doubles yields infinity or
        /// NaN rather than an exception.
        /// </summary>
        public double MapValue(double value, double fromSource, double toSource, double fromTarget, double toTarget)
        {
            return (value - fromSource) / (toSource - fromSource) * (toTarget - fromTarget) + fromTarget;
        }

        /// <summary>
        /// A null or empty colour restores the segment's stored colour; any other value overrides
        /// only the local background and leaves Edge.Color untouched.
        /// </summary>
        private void HandleUpdateEdgeColor(string color)
        {
            if (string.IsNullOrEmpty(color))
            {
                EdgeColor = Edge?.Color;
            }
            else
            {
                EdgeColor = color;
            }
            // The re-render request is started without being awaited.
            this.InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Modes other than Frequency and Duration leave LabelText as it was; in Frequency mode a
        /// missing EdgeObject produces an empty label.
        /// </summary>
        private void SetLabelText(valdetor.Engine.ProcessMap.ProcessMapLayoutMode mode)
        {
            switch (mode)
            {
                case ProcessMapLayoutMode.Frequency:
                    LabelText = $"{EdgeObject?.CaseCount}";
                    break;
                case ProcessMapLayoutMode.Duration:
                    LabelText = FormatTimeSpanValue();
                    break;
            }

            this.InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Returns "N/A" when there is no edge object or no duration aggregate; otherwise the
        /// shared helper formats the TimeSpan.
        /// </summary>
        private string FormatTimeSpanValue()
        {
            if (EdgeObject == null || !EdgeObject.DurationAggregate.HasValue)
            {
                return "N/A";
            }
            return valdetor.Shared.Helpers.TimeSpanFormatHelper.FormatTimeSpanValue(EdgeObject.DurationAggregate.Value);
        }


        /// <summary>
        /// Needs the element on screen: its rectangle and the viewport come from the JavaScript
        /// functions getElementRect and getViewport, and a null rectangle means no popup.
        /// </summary>
        public async Task HandleEdgeClicked(MouseEventArgs args)
        {
            var objectRect = await this.JSRuntime.InvokeAsync<ElementRect>("getElementRect", ElementID);
            if (objectRect != null)
            {
                var viewport = await JSRuntime.InvokeAsync<SuperDocumentViewport>("getViewport");

                ShowEdgeInfo(Edge, objectRect, viewport);
            }
        }
        /// <summary>
        /// Builds the popup by hand as a RenderFragment sized 350 by 400 and publishes it on the
        /// session bus, where whatever handles ShowProcessMapPopUpEvent shows it. Its callbacks are
        /// created with this as receiver, so Blazor re-renders this component after each one runs.
        /// </summary>
        public void ShowEdgeInfo(EdgeSegment edge, ElementRect elementRect, SuperDocumentViewport elementViewport)
        {
            var position = CalculatePopupPosition(elementRect, 350, 400, elementViewport);
            RenderFragment component = new RenderFragment(builder =>
            {
                builder.OpenComponent(0, typeof(ProcessEdgePopupComponent));
                builder.AddAttribute(1, "Edge", edge);
                builder.AddAttribute(2, "ProcessMap", ProcessMap);
                builder.AddAttribute(3, "IsFilterHidden", ProcessMap?.HideFilters);
                builder.AddAttribute(4, "Notebook", ProcessMap?.CurrentNotebook);
                builder.AddAttribute(5, "OnEditEdge", EventCallback.Factory.Create(this, (EdgeSegment x) => { HandleShowEdgeEditor(x); }));
                builder.AddAttribute(6, "OnAddFilter", EventCallback.Factory.Create(this, (FilterBlock x) => { return HandleAddNewFilter(x); }));
                builder.AddAttribute(7, "OnRemoveFilter", EventCallback.Factory.Create(this, (FilterBlock x) => { return HandleRemoveNewFilter(x); }));
                builder.AddAttribute(8, "OnShowData", EventCallback.Factory.Create(this, (SuperCaseView x) => { ShowData(x); }));
                // Root-cause requests go straight to the parent's callback, while filter actions
                // pass through the private wrapper methods.
                builder.AddAttribute(9, "OnAddRootCause", EventCallback.Factory.Create(this, (Dictionary<string, object> x) => OnAddRootCause.InvokeAsync(x)));
                builder.CloseComponent();
            });
            SessionBus?.Publish(new ShowProcessMapPopUpEvent()
            {
                Component = component,
                Position = position
            });
        }

        /// <summary>
        /// Publishes the edit request with the same map id and source and target display names that
        /// HandleUpdateProcessMapEdgeEvent matches on; the dataset id falls back to its default
        /// when the case view has no log.
        /// </summary>
        private void HandleShowEdgeEditor(EdgeSegment edge)
        {
            if (edge == null)
            {
                return;
            }
            SessionBus?.Publish(new EditEdgeInfoEvent()
            {
                Log = CaseView?.Log,
                FirstActivityName = this.SourceNode?.DisplayName,
                LastActivityName = this.TargetNode?.DisplayName,
                DatasetId = CaseView?.Log?.DatasetId ?? default,
                ProcessMapId = ProcessMap?.ProcessMapContainerId
            });
        }


        /// <summary>
        /// Carries the case view chosen in the popup, which may differ from this component's own
        /// CaseView.
        /// </summary>
        public void ShowData(SuperCaseView currentCaseView)
        {
            this.SessionBus?.Publish<ShowDataDialogEvent>(new ShowDataDialogEvent()
            {
                CaseView = currentCaseView,
                InvestigationId = ProcessMap?.CurrentNotebook?.Investigation?.InvestigationId
            });
        }


        private async Task HandleRemoveNewFilter(FilterBlock filter)
        {
            await OnRemoveFilter.InvokeAsync(filter);
        }

        private async Task HandleAddNewFilter(FilterBlock filter)
        {
            await OnAddFilter.InvokeAsync(filter);
        }


        /// <summary>
        /// The default anchor is the element's right edge at its vertical middle. Example: Left
        /// 100, Width 50, Top 200, Height 20 in a 1000×800 viewport gives Left 150, Top 210, which
        /// fits because 610 ≤ 800 and 500 ≤ 1000. With Top 500 the bottom check fails (910 &gt;
        /// 800), so Bottom = 800 − 500 − 10 = 290 and Left stays 150.
        /// </summary>
        private PopupPosition CalculatePopupPosition(ElementRect elementRect, int elementWidth, int elementHeight, SuperDocumentViewport elementViewport)
        {
            double? top = null, right = null, bottom = null, left = null;
            double relativeLeft = elementRect.Left + elementRect.Width;
            double relativeTop = elementRect.Top + elementRect.Height / 2;
            bool isOutOfVisibleAreaTop = relativeTop < 0;
            bool isOutOfVisibleAreaBottom = relativeTop + elementHeight > elementViewport.ClientHeight;
            bool isOutOfVisibleAreaLeft = relativeLeft < 0;
            bool isOutOfVisibleAreaRight = relativeLeft + elementWidth > elementViewport.ClientWidth;

            if (!isOutOfVisibleAreaBottom && !isOutOfVisibleAreaTop && !isOutOfVisibleAreaLeft && !isOutOfVisibleAreaRight)
            {
                return new PopupPosition() { Left = relativeLeft, Top = relativeTop };
            }
            // Each overflowing side is handled on its own, so top and bottom, or left and right,
            // can both be set in the same result.
            if (isOutOfVisibleAreaTop)
            {
                top = elementViewport.ClientHeight - elementRect.Bottom + elementRect.Height / 2;
            }
            if (isOutOfVisibleAreaBottom)
            {
                bottom = elementViewport.ClientHeight - elementRect.Top - elementRect.Height / 2;
            }
            if (isOutOfVisibleAreaLeft)
            {
                left = elementViewport.ClientWidth - elementRect.Left + elementRect.Width; ;
            }
            if (isOutOfVisibleAreaRight)
            {
                right = elementViewport.ClientWidth - elementRect.Left;
            }
            // An axis with no overflow keeps the default anchor value from the element.
            if (top == null && bottom == null)
            {
                top = relativeTop;
            }
            if (left == null && right == null)
            {
                left = relativeLeft;
            }

            return new PopupPosition() { Left = left, Top = top, Bottom = bottom, Right = right };
        }

        /// <summary>
        /// Undoes every hook added in OnInitialized, including the bus subscriptions, which are
        /// removed only when Subscriptions was created.
        /// </summary>
        public void Dispose()
        {
            if (ProcessMap != null)
            {
                ProcessMap.OnMapLayoutChangedAction -= HandleMapLayoutChanged;
            }
            if (LabelWrapper != null)
            {
                LabelWrapper.OnUpdateEdgeColor -= HandleUpdateEdgeColor;
            }
            Subscriptions?.ForEach(x => SessionBus.Unsubscribe(x));
        }

        /// <summary>
        /// The outer div carries ElementID for the JavaScript lookup and EdgeColor as its
        /// background, and it wires a click to HandleEdgeClicked; the inner div holds the label
        /// text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", ElementID);
            builder.AddAttribute(2, "class", "tw-py-1 tw-px-8 tw-truncate tw-font-semibold tw-tracking-wide tw-rounded-full tw-text-base tw-text-white tw-cursor-pointer tw-flex tw-space-x-4 tw-items-center");
            builder.AddAttribute(3, "style", "background-color:" + EdgeColor);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleEdgeClicked));
            builder.OpenElement(5, "div");
            builder.AddContent(6, LabelText);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
