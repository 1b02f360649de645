/*
 * Renders one node of a process-mining map by building its render tree in code. The node is a
 * rounded pill showing a case percentage, a display name and a metric label that depends on the
 * layout mode, with an optional self-loop badge and anchor ports on each side. OnInitialized
 * derives this state from the node's ProcessMapNode, the CaseView activity info and the map's
 * layout worker. It then listens for layout changes on the map and for activity updates on the
 * session bus; Dispose removes both listeners. Clicks measure the element through JavaScript and
 * publish a popup event whose callbacks lead back to the parent's filter callbacks or to further
 * bus events.
 */
using valdetor.Engine.ProcessMap;
using valdetor.Engine.SuperMath;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.Standards.Procurement;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.Standards.ServiceTickets;
using valdetor.Engine.Types;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Shared.Models;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Super.Components.Popup;
using valdetor.Super.ProcessMap;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace valdetor.BlockViews.CommonViews.Process
{
    /// <summary>
    /// Implements IDisposable so that Blazor calls Dispose when the node leaves the tree. Dispose
    /// is the only place where the map event handler and the session bus subscriptions made in
    /// OnInitialized are removed.
    /// </summary>
    public class ProcessMapNodeComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Unlike the theme colours below, these two colours are literal strings, so they stay the
        /// same whatever theme is active. Both hold the same value, so medium severity and the
        /// "update"-style standard activities share one colour.
        /// </summary>
        private const string ORANGE = "#FF6700";
        private const string MEDIUM_COLOR = "#FF6700";

        [Parameter]
        public ValdetorProcessMap ProcessMap { get; set; }

        /// <summary>
        /// These theme lookups run once, in field initializers, when the instance is constructed.
        /// They are not evaluated again for that instance.
        /// </summary>
        public string DefaultNodeColor { get; private set; } = ApplicationTheme.GetHexColorFromName("primary");
        private string YELLOW = ApplicationTheme.GetHexColorFromName("warning");
        private string RED = ApplicationTheme.GetHexColorFromName("danger");
        /// <summary>
        /// LOW_COLOR and HIGH_COLOR feed the conformance-severity branch of GetNodeColour. RED and
        /// ORANGE feed the per-process activity rules. LOW_COLOR resolves the same theme name as
        /// YELLOW, and HIGH_COLOR the same name as RED.
        /// </summary>
        private string LOW_COLOR = ApplicationTheme.GetHexColorFromName("warning");
        private string HIGH_COLOR = ApplicationTheme.GetHexColorFromName("danger");

        /// <summary>
        /// The cascaded map is read only by GeneratePortID, to put its ProcessMapId into each
        /// port's DOM id.
        /// </summary>
        [CascadingParameter]
        public ProcessMiningMapV303 ProcessMapRef { get; set; }

        [Parameter]
        public ProcessNode Node { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnAddFilter { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnRemoveFilter { get; set; }

        [Parameter]
        public string Version { get; set; }

        [Parameter]
        public List<FilterBlock> ExistingFilters { get; set; }

        [Parameter]
        public ValdetorNotebook CurrentNotebook { get; set; }

        [Parameter]
        public EventCallback OnTakeAction { get; set; }

        [Parameter]
        public string ProcessMapId { get; set; }

        /// <summary>
        /// Holds the tokens returned by SessionBus.Subscribe so that Dispose can unsubscribe them.
        /// It stays null when no bus was injected, which is why Dispose uses a null-conditional
        /// call.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }

        [Parameter]
        public bool DebugMode { get; set; }

        /// <summary>
        /// Assigned once in OnInitialized and rendered as the pill's id. The click handlers pass it
        /// to the JavaScript rectangle lookup.
        /// </summary>
        public string ElementID { get; private set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        [Inject]
        public IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Null when Node is null. BuildRenderTree reads it with GetValueOrDefault, so null renders
        /// as a normal, non-virtual node.
        /// </summary>
        public bool? IsVirtual { get; private set; }

        public SuperActivityInfo NodeActivity { get; private set; }

        /// <summary>
        /// Used in rendering only as the border colour of the self-loop badge. The pill's own
        /// background comes from GetSeverityClass instead.
        /// </summary>
        public string NodeColor { get; set; } = null;

        public string NodeName { get; private set; } = null;

        public string ActivityPercentage { get; private set; } = null;

        /// <summary>
        /// Read by GetSeverityClass. Null, or a value outside Low/Medium/High, gives the primary
        /// background.
        /// </summary>
        public SeverityEnum? Severity { get; private set; } = null;

        public ProcessMapNode NodeObject { get; set; }

        /// <summary>
        /// The four label fields are filled by SetLabelText according to the layout mode. A null or
        /// empty SelfLoopLabelText hides the self-loop badge entirely.
        /// </summary>
        private string LabelText { get; set; }

        private string LabelDescription { get; set; }

        private string SelfLoopLabelText { get; set; }

        private string SelfLoopLabelDescription { get; set; }
        /// <summary>
        /// Copied from NodeObject. When true, clicks do nothing, and the node shows only its name,
        /// without the percentage circle or the metric label.
        /// </summary>
        public bool IsStartOrEndNode { get; set; } = false;

        public string ProcessName { get; set; } = null;

        /// <summary>
        /// Order matters here. NodeObject must be set before SetLabelText and GetNodeColour read
        /// it, and NodeActivity must be looked up before it can decide NodeName and Severity. The
        /// percentage string is built last, from NodeObject.
        /// </summary>
        protected override void OnInitialized()
        {
            // Paired with the removal in Dispose. Without that removal, the map would keep calling
            // into a component that no longer renders.
            if (ProcessMap != null)
                ProcessMap.OnMapLayoutChangedAction += HandleMapLayoutChanged;

            // The random Guid suffix keeps the id unique even when two nodes share a name or the
            // same node is rendered twice. A null Node still yields a usable id, "nodeElement__"
            // followed by the Guid.
            ElementID = $"nodeElement_{Node?.Name}_{Guid.NewGuid()}";
            IsVirtual = Node?.Virtual;
            // Only a ProcessMapNode payload supplies labels, counts and colour. Any other payload
            // leaves NodeObject, NodeColor and every label null.
            if (Node?.NodeObject != null && Node.NodeObject is ProcessMapNode)
            {
                NodeObject = Node.NodeObject as ProcessMapNode;
                IsStartOrEndNode = NodeObject.IsStartOrEndNode;
                // ProcessName is assigned further down and still holds its initial null at this
                // call. So only the severity branch or the default can decide the colour here, and
                // the per-process rules take effect when UpdateProcessMapNode recomputes the
                // colour.
                NodeColor = GetNodeColour(NodeObject);
                if (ProcessMap != null)
                {
                    // SetLabelText reads ProcessMap.MapLayoutWorker. Without a map the labels stay
                    // null until a layout-changed event arrives.
                    SetLabelText(ProcessMap.MapLayoutWorker.LayoutMode);
                }
            }

            if (SessionBus != null)
            {
                // Each bus event is handed to InvokeAsync so that the update and its render
                // request run on this component's dispatcher, whichever thread the bus publishes
                // from.
                Subscriptions = new List<Guid>()
                {
                    SessionBus.Subscribe<UpdateProcessMapActivityNodeEvent>(
                        async (UpdateProcessMapActivityNodeEvent x) =>
                        {
                            await InvokeAsync(() => { return UpdateProcessMapNode(x); });
                        }),
                };
            }

            // Node.Name is dereferenced here without a null check, so a CaseView must only be
            // supplied together with a Node.
            if (CaseView != null)
            {
                NodeActivity = GetNodeActivityInfo(Node.Name);
                ProcessName = CaseView?.Log?.ProcessName;
            }

            // The name is chosen in this order: the activity's DisplayName if it is non-empty,
            // otherwise the node object's DisplayName. For example, an activity with DisplayName
            // "" falls back to NodeObject.DisplayName.
            if(NodeActivity != null)
            {
                Severity = NodeActivity.ConformanceIssueSeverity;
                if (string.IsNullOrEmpty(NodeActivity?.DisplayName))
                {
                    NodeName = NodeObject?.DisplayName;
                }
                else
                {
                    NodeName = NodeActivity.DisplayName;
                }                
            }
            else
            {
                NodeName = NodeObject?.DisplayName;
            }

            // Null CasePercent, including when there is no NodeObject, shows "N/A".
            GenerateNodeActivityPercentageString(NodeObject?.CasePercent);
        }

        /// <summary>
        /// Runs when the map's layout worker changes mode or aggregate. Labels are recomputed only
        /// when there is a ProcessMapNode to read counts and durations from.
        /// </summary>
        private async Task HandleMapLayoutChanged(ProcessMapLayoutWorker layout)
        {
            if (NodeObject != null)
                await InvokeAsync(() => SetLabelText(layout.LayoutMode));
            // Yields once before the render request. The render is still requested even when
            // NodeObject is null.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only the two duration modes are handled. In any other mode every label keeps its
        /// previous value, and only a render is requested. Both branches dereference NodeObject, so
        /// callers must check it first, as OnInitialized and HandleMapLayoutChanged do.
        /// </summary>
        private void SetLabelText(ProcessMapLayoutMode mode)
        {
            switch (mode)
            {
                case ProcessMapLayoutMode.DURATION_FREQUENCY:
                    // In frequency mode the main label is the node's case count. LabelDescription
                    // is not assigned in this branch, so it keeps whatever an earlier
                    // duration-mode call left there.
                    LabelText = $"{NodeObject?.CaseCount}";
                    SelfLoopLabelText = $"{NodeObject.SelfLoopFollowCaseCount}";
                    // A self-loop count of 3 shows "3". A count of 0 nulls the text, which removes
                    // the badge from the render tree.
                    if (NodeObject.SelfLoopFollowCaseCount == 0)
                    {
                        SelfLoopLabelText = null;
                    }
                    break;

                case ProcessMapLayoutMode.DURATION_DURATION:
                    // With CountAll the duration mode still shows the case count, because there is
                    // no duration to aggregate.
                    if (ProcessMap.MapLayoutWorker.NodeAggregateFunction == EnumAggregateFunction.CountAll)
                    {
                        LabelText = $"{NodeObject?.CaseCount}";
                        LabelDescription = $"Case Count";
                    }
                    else
                    {

                        // Shows "N/A" when the node has no duration aggregate. Otherwise the
                        // aggregate is formatted by TimeSpanFormatHelper, and the description
                        // names the node aggregate function that produced it.
                        LabelText = FormatTimeSpanValue();
                        switch (ProcessMap.MapLayoutWorker.NodeAggregateFunction)
                        {
                            case EnumAggregateFunction.Sum:
                                LabelDescription = $"Sum Node Duration";
                                break;

                            case EnumAggregateFunction.Avg:
                                LabelDescription = $"Average Node Duration";
                                break;

                            case EnumAggregateFunction.Max:
                                LabelDescription = $"Max Node Duration";
                                break;

                            case EnumAggregateFunction.Min:
                                LabelDescription = $"Minimum Node Duration";
                                break;

                            case EnumAggregateFunction.Med:
                                LabelDescription = $"Median Node Duration";
                                break;

                            default:
                                LabelDescription = "N/A";
                                break;
                        }
                    }
                    // The self-loop duration is described with the edge aggregate function, not
                    // the node one. With no self-follow aggregate the text is nulled, which hides
                    // the badge.
                    if (NodeObject.SelfFollowDurationAggregate.HasValue)
                    {
                        SelfLoopLabelText = TimeSpanFormatHelper.FormatTimeSpanValue(NodeObject.SelfFollowDurationAggregate.Value);
                        switch (ProcessMap.MapLayoutWorker.EdgeAggregateFunction)
                        {
                            case EnumAggregateFunction.Sum:
                                SelfLoopLabelDescription = $"Sum Edge Duration";
                                break;

                            case EnumAggregateFunction.Avg:
                                SelfLoopLabelDescription = $"Average Edge Duration";
                                break;

                            case EnumAggregateFunction.Max:
                                SelfLoopLabelDescription = $"Max Edge Duration";
                                break;

                            case EnumAggregateFunction.Min:
                                SelfLoopLabelDescription = $"Minimum Edge Duration";
                                break;

                            case EnumAggregateFunction.Med:
                                SelfLoopLabelDescription = $"Median Edge Duration";
                                break;

                            default:
                                SelfLoopLabelDescription = "N/A";
                                break;
                        }
                    }
                    else
                    {
                        SelfLoopLabelText = null;
                    }
                    break;
            }
            // Runs for every mode, including the ones the switch ignores, so a layout change
            // always leads to a render request.
            StateHasChanged();
        }

        /// <summary>
        /// Returns "N/A" both when NodeObject is null and when the duration aggregate is null, so
        /// the label never renders empty for these cases.
        /// </summary>
        private string FormatTimeSpanValue()
        {
            if (NodeObject == null)
                return "N/A";

            if (!NodeObject.DurationAggregate.HasValue)
                return "N/A";

            return TimeSpanFormatHelper.FormatTimeSpanValue(NodeObject.DurationAggregate.Value);
        }

        /// <summary>
        /// Ignores events for other maps. For this map, only an event naming this node's activity
        /// refreshes its name and severity, but every event refreshes the colour and the
        /// percentage.
        /// </summary>
        private async Task UpdateProcessMapNode(UpdateProcessMapActivityNodeEvent x)
        {
            if (x == null)
            {
                return;
            }

            // The static string.Equals treats two nulls as equal. A node without a ProcessMapId
            // therefore reacts to events that also carry no map id.
            if (string.Equals(x.ProcessMapId, ProcessMapId))
            {
                if (string.Equals(x.ActivityName, Node.Name))
                {
                    NodeActivity = GetNodeActivityInfo(Node.Name);
                    if (NodeActivity != null)
                    {
                        Severity = NodeActivity.ConformanceIssueSeverity;

                        // The fallback here is the raw Node.Name. OnInitialized falls back to
                        // NodeObject.DisplayName instead, so the shown name can change after the
                        // first update.
                        if (string.IsNullOrEmpty(NodeActivity?.DisplayName))
                        {
                            NodeName = Node?.Name;
                        }
                        else
                        {
                            NodeName = NodeActivity.DisplayName;
                        }
                    }
                    else
                    {
                        NodeName = Node.Name;
                    }
                }

                // Severity is looked up again inside GetNodeColour, and ProcessName is now set, so
                // the per-process colour rules can apply from this point on.
                NodeColor = GetNodeColour(NodeObject);
                GenerateNodeActivityPercentageString(NodeObject?.CasePercent);

                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The precision grows as the value shrinks, so small shares do not collapse to zero.
        /// Examples: 0.0005 gives "0.05%", 0.005 gives "0.5%", and 0.256 gives "25.6%". Negative
        /// values fall into the first branch.
        /// </summary>
        private void GenerateNodeActivityPercentageString(double? activityPercentage)
        {
            if (activityPercentage.HasValue)
            {
                var tempVal = activityPercentage.GetValueOrDefault();

                if (tempVal < 0.001)
                {
                    ActivityPercentage = tempVal.ToString("0.##%");
                }
                else if (tempVal < 0.01)
                {
                    ActivityPercentage = tempVal.ToString("0.#%");
                }
                else
                {
                    // With "#.#%" an integral percentage drops its decimal point: 0.5 gives "50%"
                    // and 1.0 gives "100%".
                    ActivityPercentage = tempVal.ToString("#.#%");
                }
            }
            else
            {
                ActivityPercentage = "N/A";
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, and also when CaseView, its Log or its activity
        /// list is missing. Otherwise the lookup is left to FindInfo.
        /// </summary>
        public SuperActivityInfo GetNodeActivityInfo(string nodeName)
        {
            if (!string.IsNullOrEmpty(nodeName))
            {
                return CaseView?.Log?.ActivityInfoList?.FindInfo(nodeName);
            }
            return null;
        }

        /// <summary>
        /// Start and end nodes ignore self-loop clicks. Both JavaScript functions must exist on the
        /// page; otherwise the interop call throws. A null rectangle means no popup is shown.
        /// </summary>
        public async Task HandleNodeLoopClicked(MouseEventArgs args)
        {
            if (!IsStartOrEndNode)
            {
                ElementRect objectRect = await JSRuntime.InvokeAsync<ElementRect>("getElementRect", ElementID);
                if (objectRect != null)
                {
                    var viewport = await JSRuntime.InvokeAsync<SuperDocumentViewport>("getViewport");
                    ShowNodeLoopInfo(Node, objectRect, viewport);
                }
            }
        }

        /// <summary>
        /// Builds the self-loop popup but does not render it. The fragment travels in a
        /// ShowProcessMapPopUpEvent to whichever component handles that event. SessionBus is used
        /// without a null check, so it must be injected.
        /// </summary>
        public void ShowNodeLoopInfo(ProcessNode node, ElementRect elementRect, SuperDocumentViewport elementViewport)
        {
            // The popup is sized 350 wide by 400 tall. These same numbers drive the bounds checks
            // in CalculatePopupPosition.
            var position = CalculatePopupPosition(elementRect, 350, 400, elementViewport);
            // The callbacks are created with this component as receiver. Invoking them from inside
            // the popup therefore runs these handlers and re-renders this node.
            RenderFragment t = new RenderFragment(builder =>
            {
                builder.OpenComponent(0, typeof(ProcessNodeLoopPopupComponent));
                builder.AddAttribute(1, nameof(ProcessNodeLoopPopupComponent.Node), node?.NodeObject);
                builder.AddAttribute(2, nameof(ProcessNodeLoopPopupComponent.Notebook), ProcessMap?.CurrentNotebook);
                builder.AddAttribute(3, nameof(ProcessNodeLoopPopupComponent.ProcessMap), ProcessMap);
                // The loop popup is always read-only. It also receives the map itself, which the
                // node popup does not.
                builder.AddAttribute(4, nameof(ProcessNodeLoopPopupComponent.ReadOnly), true);
                builder.AddAttribute(5, nameof(ProcessNodeLoopPopupComponent.OnEditActivity), EventCallback.Factory.Create<string>(this, new Action<string>((x) => { HandleShowActivityEditor(x); })));
                builder.AddAttribute(6, nameof(ProcessNodeLoopPopupComponent.OnShowData), EventCallback.Factory.Create<SuperCaseView>(this, new Action<SuperCaseView>((x) => { this.ShowData(x); })));
                builder.AddAttribute(7, nameof(ProcessNodeLoopPopupComponent.OnAddFilter), EventCallback.Factory.Create<FilterBlock>(this, new Func<FilterBlock, Task>((x) => { return HandleAddNewFilter(x); })));
                builder.AddAttribute(8, nameof(ProcessNodeLoopPopupComponent.OnRemoveFilter), EventCallback.Factory.Create<FilterBlock>(this, new Func<FilterBlock, Task>((x) => { return HandleRemoveNewFilter(x); })));
                builder.AddAttribute(9, nameof(ProcessNodeLoopPopupComponent.OnTakeAction), EventCallback.Factory.Create(this, new Func<Task>(TakeAction)));
                builder.CloseComponent();
            });

            SessionBus.Publish(new ShowProcessMapPopUpEvent
            {
                Component = t,
                Position = position,
            });
        }

        public async Task HandleNodeClicked(MouseEventArgs args)
        {
            if (!IsStartOrEndNode)
            {
                ElementRect objectRect = await JSRuntime.InvokeAsync<ElementRect>("getElementRect", ElementID);
                if (objectRect != null)
                {
                    var viewport = await JSRuntime.InvokeAsync<SuperDocumentViewport>("getViewport");
                    ShowNodeInfo(Node, objectRect, viewport);
                }
            }
        }

        /// <summary>
        /// Same flow as the loop popup, but the fragment carries the CaseView and the map's
        /// HideFilters flag instead of the map and a read-only flag.
        /// </summary>
        public void ShowNodeInfo(ProcessNode node, ElementRect elementRect, SuperDocumentViewport elementViewport)
        {
            var position = CalculatePopupPosition(elementRect, 350, 400, elementViewport);
            RenderFragment t = new RenderFragment(builder =>
            {
                builder.OpenComponent(0, typeof(ProcessNodePopupComponent));
                builder.AddAttribute(1, nameof(ProcessNodePopupComponent.CaseView), CaseView);
                builder.AddAttribute(2, nameof(ProcessNodePopupComponent.Node), node?.NodeObject);
                builder.AddAttribute(3, nameof(ProcessNodePopupComponent.IsFilterHidden), ProcessMap?.HideFilters);
                builder.AddAttribute(4, nameof(ProcessNodePopupComponent.Notebook), ProcessMap?.CurrentNotebook);
                builder.AddAttribute(5, nameof(ProcessNodePopupComponent.OnEditActivity), EventCallback.Factory.Create<string>(this, new Action<string>((x) => { HandleShowActivityEditor(x); })));
                builder.AddAttribute(6, nameof(ProcessNodePopupComponent.OnShowData), EventCallback.Factory.Create<SuperCaseView>(this, new Action<SuperCaseView>((x) => { this.ShowData(x); })));
                builder.AddAttribute(7, nameof(ProcessNodePopupComponent.OnAddFilter), EventCallback.Factory.Create<FilterBlock>(this, new Func<FilterBlock, Task>((x) => { return HandleAddNewFilter(x); })));
                builder.AddAttribute(8, nameof(ProcessNodePopupComponent.OnRemoveFilter), EventCallback.Factory.Create<FilterBlock>(this, new Func<FilterBlock, Task>((x) => { return HandleRemoveNewFilter(x); })));
                builder.AddAttribute(9, nameof(ProcessNodePopupComponent.OnTakeAction), EventCallback.Factory.Create(this, new Func<Task>(TakeAction)));
                builder.CloseComponent();
            });

            SessionBus.Publish(new ShowProcessMapPopUpEvent
            {
                Component = t,
                Position = position,
            });
        }

        /// <summary>
        /// Combines the anchor id with the cascaded map id. The same anchor in two different maps
        /// therefore gets different DOM ids.
        /// </summary>
        private string GeneratePortID(ProcessAnchor port)
        {
            return $"portElement_{port.Id}_{ProcessMapRef?.ProcessMapId}";
        }

        /// <summary>
        /// Publishes a take-action request for the current notebook's investigation. The id falls
        /// back to the default Guid when there is no notebook or investigation.
        /// </summary>
        private async Task TakeAction()
        {
            SessionBus.Publish(new CreateAnalysisTakeActionEvent()
            {
                InvestigationId = CurrentNotebook?.Investigation?.InvestigationId ?? default(Guid),
            });
        }

        /// <summary>
        /// Forwards the case view chosen in a popup to the data dialog via the bus, with the same
        /// investigation-id fallback as TakeAction.
        /// </summary>
        public void ShowData(SuperCaseView currentCaseView)
        {
            SessionBus.Publish(new ShowDataDialogEvent()
            {
                CaseView = currentCaseView,
                InvestigationId = CurrentNotebook?.Investigation?.InvestigationId ?? default(Guid),
            });
        }

        /// <summary>
        /// Both filter handlers only forward to the parent's callbacks. An EventCallback the parent
        /// never bound completes without doing anything.
        /// </summary>
        private async Task HandleRemoveNewFilter(FilterBlock filter)
        {
            await OnRemoveFilter.InvokeAsync(filter);
        }

        private async Task HandleAddNewFilter(FilterBlock filter)
        {
            await OnAddFilter.InvokeAsync(filter);
        }

        /// <summary>
        /// CaseView and its Log are dereferenced directly, so the activity editor can only be
        /// opened when the node was given a CaseView with a log.
        /// </summary>
        private void HandleShowActivityEditor(string activityName)
        {
            SessionBus.Publish(new EditActivityInfoEvent()
            {
                Log = CaseView.Log,
                ActivityName = activityName,
                DatasetId = CaseView.Log.DatasetId,
                ProcessMapId = ProcessMapId,
            });
        }

        /// <summary>
        /// Low gives a light yellow background, Medium a darker yellow, and High the danger
        /// background. No severity, or any other value, gives the primary background.
        /// </summary>
        private string GetSeverityClass()
        {
            try
            {
                if (Severity != null)
                {
                    switch (Severity.GetValueOrDefault())
                    {
                        case SeverityEnum.Low:
                            return $"tw-text-white tw-bg-yellow-300";

                        case SeverityEnum.Medium:
                            return $"tw-text-white tw-bg-yellow-500";

                        case SeverityEnum.High:
                            return $"tw-text-white tw-bg-danger";
                    }
                }
                return $"tw-text-white tw-bg-primary";
            }
            catch (Exception)
            {
                return $"tw-text-white tw-bg-primary";
            }
        }

        /// <summary>
        /// Places a popup of the given size beside the node's right edge, at its vertical midpoint.
        /// It switches to the opposite anchoring on any side where the popup would leave the
        /// viewport.
        /// </summary>
        private PopupPosition CalculatePopupPosition(ElementRect elementRect, int elementWidth, int elementHeight, SuperDocumentViewport elementViewport)
        {
            double? bottom = null;
            double? right = null;
            double? top = null;
            double? left = null;

            var rightPoint = elementRect.Left + elementRect.Width;
            var topPoint = elementRect.Top + (elementRect.Height / 2);

            // Example: a rectangle with Left 100, Width 50, Top 200 and Height 40 gives rightPoint
            // 150 and topPoint 220. In an 1000 x 800 viewport, 220 + 400 = 620 is not beyond 800,
            // and 150 + 350 = 500 is not beyond 1000, so no flag is set.
            var topOutOfBounds = topPoint < 0;
            var bottomOutOfBounds = topPoint + elementHeight > elementViewport.ClientHeight;
            var leftOutOfBounds = rightPoint < 0;
            var rightOutOfBounds = rightPoint + elementWidth > elementViewport.ClientWidth;

            // With all four flags false, the popup's left-top corner sits at (rightPoint,
            // topPoint). In the example above that is Left 150, Top 220.
            if (!bottomOutOfBounds && !topOutOfBounds && !leftOutOfBounds && !rightOutOfBounds)
                return new PopupPosition
                {
                    Left = rightPoint,
                    Top = topPoint,
                };

            // Each overflow replaces the default anchor with a distance from the opposite viewport
            // edge. Example: Top 600 and Height 40 give topPoint 620, and 620 + 400 overflows 800,
            // so top = 800 - 600 - 20 = 180.
            if (topOutOfBounds)
                bottom = elementViewport.ClientHeight - elementRect.Bottom + (elementRect.Height / 2);

            if (bottomOutOfBounds)
                top = elementViewport.ClientHeight - elementRect.Top - (elementRect.Height / 2);

            if (leftOutOfBounds)
                right = elementViewport.ClientWidth - elementRect.Left + elementRect.Width;

            if (rightOutOfBounds)
                left = elementViewport.ClientWidth - elementRect.Left;

            // These fallbacks run only when the overflow was on the other axis. The unaffected
            // axis keeps its default anchor, for example bottom = topPoint when only the right
            // edge overflowed.
            if (bottom == null && top == null)
                bottom = topPoint;

            if (right == null && left == null)
                right = rightPoint;

            // The locals are stored crosswise: `right` goes to Left, `bottom` to Top, `top` to
            // Bottom, and `left` to Right. In the Top 600 example the result is Left 150, Top
            // null, Bottom 180 and Right null.
            return new PopupPosition
            {
                Left = right,
                Top = bottom,
                Bottom = top,
                Right = left,
            };
        }

        /// <summary>
        /// Outside debug mode each port is zero-sized but still rendered with its id. The in/out
        /// colour is applied only in debug mode.
        /// </summary>
        public string GetPortStyle(ProcessAnchor port)
        {
            var portColour = port.AnchorPortType == PortType.InPort ? "tw-bg-red-600" : "tw-bg-green-600";

            if (!DebugMode)
                return $"tw-h-0 tw-w-0";

            return $"tw-h-2 tw-w-2 {portColour}";
        }

        /// <summary>
        /// Decides the colour in this order: a null node gives the default; then a conformance
        /// severity from the case view; then the activity lists of the known standard processes;
        /// otherwise the default. Any exception also gives the default.
        /// </summary>
        public string GetNodeColour(ProcessMapNode node)
        {
            try
            {
                if (node == null)
                    return DefaultNodeColor;

                if (CaseView != null)
                {
                    // The lookup uses the component's own Node name, not the name of the node
                    // argument.
                    var activity = GetNodeActivityInfo(Node?.Name);
                    if (activity != null)
                    {
                        var severity = activity.ConformanceIssueSeverity;
                        // Only Low, Medium and High return a colour here. Any other severity falls
                        // through to the per-process rules.
                        if (severity != null)
                        {
                            switch (activity.ConformanceIssueSeverity)
                            {
                                case SeverityEnum.Low:
                                    return LOW_COLOR;

                                case SeverityEnum.Medium:
                                    return MEDIUM_COLOR;

                                case SeverityEnum.High:
                                    return HIGH_COLOR;
                            }
                        }
                    }
                }

                // Matches exact activity names for each known process. For example, an Accounts
                // Payable "paid early" node returns RED, while cancelling an invoice returns
                // ORANGE.
                if (!string.IsNullOrEmpty(ProcessName))
                {
                    switch (ProcessName)
                    {
                        case StandardNames.AccountsPayable:
                            if (node.Name == AccountsPayableStandardActivities.PaidEarly.Name)
                            {
                                return RED;
                            }
                            if (node.Name == AccountsPayableStandardActivities.DueDateMissed.Name ||
                                node.Name == AccountsPayableStandardActivities.CancelInvoice.Name)
                            {
                                return ORANGE;
                            }
                            break;

                        case StandardNames.AccountsReceivable:
                            if (node.Name == AccountsReceivableStandardActivities.DueDateMissed.Name ||
                                node.Name == AccountsReceivableStandardActivities.CancelInvoice.Name)
                            {
                                return RED;
                            }
                            if (node.Name == AccountsReceivableStandardActivities.UpdateInvoice.Name)
                            {
                                return ORANGE;
                            }
                            break;

                        case StandardNames.OrderToCash:
                            if (node.Name == OrderToCashStandardActivities.UpdateInvoiceLine.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateEstimatedDeliveryDate.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateEstimatedShippingDate.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateInvoiceCurrency.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateInvoiceItem.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateInvoiceQuantity.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateInvoiceValue.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateRequestedDeliveryDate.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateSalesOrderCurrency.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateSalesOrderItem.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateSalesOrderLine.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateSalesOrderQuantity.Name ||
                                node.Name == OrderToCashStandardActivities.UpdateSalesOrderValue.Name || 
                                node.Name == OrderToCashStandardActivities.RejectSalesOrderLine.Name)
                            {
                                return ORANGE;
                            }
                            if (node.Name == OrderToCashStandardActivities.InvoiceDueDateMissed.Name ||
                                node.Name == OrderToCashStandardActivities.MissedShippingDate.Name ||
                                node.Name == OrderToCashStandardActivities.CancelSalesOrderLine.Name)
                            {
                                return RED;
                            }
                            break;

                        case StandardNames.Procurement:
                            if (node.Name == ProcurementStandardActivities.UpdatePurchaseOrderLine.Name)
                            {
                                return ORANGE;
                            }
                            break;

                        case StandardNames.ProcureToPay:
                            if (node.Name == ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name ||
                                node.Name == ProcureToPayStandardActivities.UpdatePurchaseOrderCurrency.Name ||
                                node.Name == ProcureToPayStandardActivities.UpdatePurchaseOrderItemName.Name ||
                                node.Name == ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name ||
                                node.Name == ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name)
                            {
                                return ORANGE;
                            }
                            if (node.Name == ProcureToPayStandardActivities.MissedDeliveryDateLine.Name)
                            {
                                return RED;
                            }
                            break;

                        case StandardNames.ServiceTickets:
                            if (node.Name == ServiceTicketsStandardActivities.Reassign.Name)
                            {
                                return ORANGE;
                            }
                            if (node.Name == ServiceTicketsStandardActivities.Escalate.Name)
                            {
                                return RED;
                            }
                            break;

                        // An unknown process name returns the default at once. A known process
                        // whose activity is not listed breaks out of the switch and reaches the
                        // default at the end.
                        default:
                            return DefaultNodeColor;
                    }
                }
            }
            catch (Exception ex)
            {
                return DefaultNodeColor;
            }

            return DefaultNodeColor;
        }

        /// <summary>
        /// When the node has self-loop cases, the top port row is narrowed to half width and
        /// centred. Otherwise no extra class is added.
        /// </summary>
        public string AdjustTopPortContainerSize()
        {
            if (NodeObject != null && NodeObject.SelfLoopFollowCaseCount > 0)
                return $"tw-mx-auto tw-w-1/2";
            return string.Empty;
        }

        /// <summary>
        /// Undoes both subscriptions made in OnInitialized. Nothing is removed when ProcessMap was
        /// null or no bus tokens were stored.
        /// </summary>
        public void Dispose()
        {
            if (ProcessMap != null)
                ProcessMap.OnMapLayoutChangedAction -= HandleMapLayoutChanged;

            Subscriptions?.ForEach(x =>
            {
                SessionBus.Unsubscribe(x);
            });
        }

        /// <summary>
        /// The sequence numbers are fixed literals so that Blazor's diff can match elements between
        /// renders. The anchor helpers open their own regions, so their inner numbering can restart
        /// at zero.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Virtual nodes get only an anchor frame and an optional debug marker, with no pill,
            // labels or click handlers.
            if (IsVirtual.GetValueOrDefault())
            {
                BuildVirtualNode(builder);
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-relative tw-isolate");

            // When backbone anchors exist, the top row is split into left, backbone and right
            // columns. Otherwise all top anchors share one evenly spaced row.
            if (Node?.TopAnchors != null)
            {
                if (Node?.TopBackBoneAnchors != null && Node.TopBackBoneAnchors.Any())
                {
                    RenderBackBoneAnchors(builder, 2, " tw-absolute tw-inset-x-0 tw-bottom-full tw-flex tw-items-end " + AdjustTopPortContainerSize(),
                        Node.TopLeftAnchors, Node.TopBackBoneAnchors, Node.TopRightAnchors);
                }
                else
                {
                    RenderAnchorRow(builder, 3, "tw-h-0 tw-absolute tw-inset-x-0 tw-bottom-full tw-flex tw-items-end  tw-justify-around " + AdjustTopPortContainerSize(),
                        Node.TopAnchors, string.Empty);
                }
            }

            // The self-loop badge is rendered only when SetLabelText left a non-empty loop label.
            // Its border takes NodeColor, and clicks open the self-loop popup.
            if (NodeObject != null && !string.IsNullOrEmpty(SelfLoopLabelText))
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "title", SelfLoopLabelDescription);
                builder.AddAttribute(6, "class", "hover:tw-bg-containerwrapper-alternate tw-bg-background tw-z-50 tw-relative tw-text-sm tw-font-bold tw-mx-auto tw-w-3/5 tw-border-b-0 tw-rounded-t-full tw-border-4 tw-flex panzoom-exclude tw-items-center tw-justify-center tw-cursor-pointer tw-pointer-events-auto");
                builder.AddAttribute(7, "style", "border-color:" + NodeColor);
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(HandleNodeLoopClicked)));

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "title", SelfLoopLabelDescription);
                builder.AddAttribute(11, "class", "tw-flex tw-space-x-4 tw-items-center tw-justify-center tw-cursor-pointer tw-pointer-events-auto panzoom-exclude tw-w-full");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(HandleNodeLoopClicked)));
                builder.AddMarkupContent(13, "<i class=\"fas fa-redo-alt tw-text-xs\"></i>");

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-cursor-pointer tw-pointer-events-auto panzoom-exclude");
                builder.AddAttribute(16, "title", SelfLoopLabelDescription);
                builder.AddContent(17, SelfLoopLabelText);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // The pill carries ElementID, which the click handlers use to measure it.
            // GetSeverityClass is appended to its classes to set the background colour.
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "id", ElementID);
            builder.AddAttribute(20, "class", "tw-flex tw-items-center tw-w-full tw-px-2 tw-py-2 tw-rounded-full tw-text-white tw-z-50 tw-relative tw-cursor-pointer " + GetSeverityClass());
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(HandleNodeClicked)));

            if (Node?.RightAnchors != null)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", " tw-w-0 tw-absolute tw-inset-y-0 tw-left-full tw-flex tw-flex-col tw-items-center tw-justify-center");
                RenderAnchorRow(builder, 24, "tw-flex tw-flex-col tw-items-start tw-justify-around tw-h-1/2", Node.RightAnchors, string.Empty);
                builder.CloseElement();
            }

            if (Node?.LeftAnchors != null)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tw-w-0 tw-absolute tw-inset-y-0 tw-right-full tw-flex tw-flex-col tw-items-center tw-justify-center");
                RenderAnchorRow(builder, 27, "tw-flex tw-flex-col tw-items-start tw-justify-around tw-h-1/2", Node.LeftAnchors, string.Empty);
                builder.CloseElement();
            }

            if (Node?.BottomAnchors != null)
            {
                if (Node?.BottomBackBoneAnchors != null && Node.BottomBackBoneAnchors.Any())
                {
                    RenderBackBoneAnchors(builder, 28, " tw-absolute tw-inset-x-0 tw-top-full tw-flex tw-items-end tw-w-3/4 tw-mx-auto",
                        Node.BottomLeftAnchors, Node.BottomBackBoneAnchors, Node.BottomRightAnchors);
                }
                else
                {
                    RenderAnchorRow(builder, 29, "tw-h-0 tw-absolute tw-inset-x-0 tw-top-full tw-flex tw-items-start tw-justify-around tw-w-3/4 tw-mx-auto",
                        Node.BottomAnchors, string.Empty);
                }
            }

            // The percentage circle and the name-plus-metric block appear only for ordinary
            // activities.
            if (!IsStartOrEndNode)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "tw-font-bold tw-h-5 tw-w-5 tw-flex tw-items-center tw-justify-center tw-rounded-full tw-p-7 tw-text-black tw-bg-background");
                builder.AddContent(32, ActivityPercentage);
                builder.CloseElement();
            }

            if (!IsStartOrEndNode)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "tw-flex tw-flex-col tw-items-center tw-white tw-px-4");

                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "tw-text-xl tw-font-semibold tw-truncate tw-w-full");
                builder.AddAttribute(37, "title", NodeName);
                builder.AddAttribute(38, "style", "width:200px");
                builder.AddContent(39, NodeName);
                builder.CloseElement();

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "tw-flex tw-font-medium tw-w-full");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "tw-truncate tw-w-full");
                builder.AddAttribute(44, "title", LabelDescription);
                builder.AddAttribute(45, "style", "max-width:125px");
                builder.AddContent(46, LabelText);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                // Start and end nodes show only a centred name, limited to 100px, in place of the
                // 200px name and metric label of ordinary nodes.
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "tw-flex tw-flex-col tw-items-center tw-white tw-px-4 tw-w-full");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "tw-text-xl tw-font-semibold tw-truncate tw-mx-auto tw-w-full tw-text-center");
                builder.AddAttribute(51, "title", NodeName);
                builder.AddAttribute(52, "style", "width:100px");
                builder.AddContent(53, NodeName);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The virtual node is an invisible box that still lays out the top, bottom, left and right
        /// anchor rows, so edges can attach to its port ids. Its id element shows a "V" marker only
        /// in debug mode.
        /// </summary>
        private void BuildVirtualNode(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-relative tw-isolate tw-flex tw-items-center tw-absolute tw-justify-center");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-absolute tw-bg-invisible tw-inset-0 tw-h-full tw-z-10");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-h-full tw-relative");

            if (Node?.TopAnchors != null)
            {
                if (Node?.TopBackBoneAnchors != null && Node.TopBackBoneAnchors.Any())
                {
                    RenderBackBoneAnchors(builder, 6, " tw-absolute tw-inset-x-0 tw-bottom-full tw-flex tw-items-end",
                        Node.TopLeftAnchors, Node.TopBackBoneAnchors, Node.TopRightAnchors);
                }
                else
                {
                    // The top row here passes a single space as the port class suffix. The bottom,
                    // left and right rows pass an empty string.
                    RenderAnchorRow(builder, 7, "tw-h-4 tw-absolute tw-inset-x-0 tw-bottom-full tw-flex tw-items-end  tw-justify-around",
                        Node.TopAnchors, " ");
                }
            }

            if (Node?.BottomAnchors != null)
            {
                if (Node?.BottomBackBoneAnchors != null && Node.BottomBackBoneAnchors.Any())
                {
                    RenderBackBoneAnchors(builder, 8, " tw-absolute tw-inset-x-0 tw-top-full tw-flex tw-items-end",
                        Node.BottomLeftAnchors, Node.BottomBackBoneAnchors, Node.BottomRightAnchors);
                }
                else
                {
                    RenderAnchorRow(builder, 9, "tw-h-4  tw-absolute tw-inset-x-0 tw-top-full tw-flex tw-items-start tw-justify-around",
                        Node.BottomAnchors, string.Empty);
                }
            }

            if (Node?.LeftAnchors != null)
            {
                RenderAnchorRow(builder, 10, "tw-w-4 tw-absolute tw-inset-y-0 tw-right-full tw-flex tw-flex-col tw-items-end tw-justify-around",
                    Node.LeftAnchors, string.Empty);
            }

            if (Node?.RightAnchors != null)
            {
                RenderAnchorRow(builder, 11, " tw-w-4 tw-absolute tw-inset-y-0 tw-left-full tw-flex tw-flex-col tw-items-start tw-justify-around",
                    Node.RightAnchors, string.Empty);
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "id", ElementID);
            if (DebugMode)
            {
                builder.AddMarkupContent(14, "<div class=\"tw-h-6 tw-w-6 tw-text-center tw-flex tw-items-center tw-justify-center tw-border-black tw-border-2 tw-rounded-full\">V</div>");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out three equal flex columns: left anchors, backbone anchors centred in the middle,
        /// and right anchors. The whole block sits in one region at the caller's sequence number.
        /// </summary>
        private void RenderBackBoneAnchors(RenderTreeBuilder builder, int sequence, string containerClass,
            IEnumerable<ProcessAnchor> leftAnchors, IEnumerable<ProcessAnchor> backBoneAnchors, IEnumerable<ProcessAnchor> rightAnchors)
        {
            // The region gives the children their own sequence space. The same helper can
            // therefore be called from several places without clashing numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", containerClass);
            RenderAnchorColumn(builder, 2, "tw-flex-1", "tw-flex tw-items-end  tw-justify-around", leftAnchors);
            RenderAnchorColumn(builder, 3, "tw-flex-1 tw-flex-shrink-0", "tw-flex tw-items-end  tw-justify-center", backBoneAnchors);
            RenderAnchorColumn(builder, 4, "tw-flex-1", "tw-flex tw-items-end  tw-justify-around", rightAnchors);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a single anchor row in a column div. It passes a space as the port class suffix so
        /// that the suffix stays separate from the port style classes.
        /// </summary>
        private void RenderAnchorColumn(RenderTreeBuilder builder, int sequence, string columnClass, string rowClass, IEnumerable<ProcessAnchor> anchors)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);
            RenderAnchorRow(builder, 2, rowClass, anchors, " ");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A null anchor list still renders an empty row container. Every port reuses sequence 2
        /// inside the loop, which Blazor allows, and ports are matched by their order.
        /// </summary>
        private void RenderAnchorRow(RenderTreeBuilder builder, int sequence, string rowClass, IEnumerable<ProcessAnchor> anchors, string portClassSuffix)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", rowClass);
            if (anchors != null)
            {
                foreach (var port in anchors)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "id", GeneratePortID(port));
                    // The suffix is concatenated directly onto the style string, so callers pass
                    // either a leading space or an empty string.
                    builder.AddAttribute(4, "class", GetPortStyle(port) + portClassSuffix);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
