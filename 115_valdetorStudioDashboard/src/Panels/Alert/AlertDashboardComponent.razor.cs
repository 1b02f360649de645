/*
 * Renders a clickable dashboard panel that counts triggered alert blocks per alert level and opens
 * the alert dialog when clicked. Update copies the panel's extra options into Data and converts
 * them into Options. It then loads the alert blocks from ExtraParameters, subscribes one handler
 * to each block's executed and cleared events, and recomputes the counts before SetColors runs.
 * Each block event re-reads the list, recomputes HasExecuted and the per-level counts, and asks
 * for a re-render through InvokeAsync so the update runs on the renderer's dispatcher. Dispose
 * detaches the handlers.
 */
#nullable enable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.Dashboard.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard.Panels.Alert;

public class AlertDashboardComponent : DashboardPanelComponentBase, IDisposable
    {
        /// <summary>
        /// Raw extra options of the dashboard panel. This is null when no DashboardPanel is set,
        /// and an executed panel then shows the "Data N/A" warning.
        /// </summary>
        public Dictionary<string, object>? Data { get; set; }
        /// <summary>
        /// Built by serializing Data to JSON and deserializing it with System.Text.Json, so only
        /// keys whose names match AlertOptions properties carry over. When Data is null the JSON is
        /// "null" and Options becomes null, which renders "Options N/A".
        /// </summary>
        public AlertOptions? Options { get; set; }
        public bool ErrorState { get; set; } = false;
        public string ErrorMessage { get; private set; }
        public bool IsReady { get; private set; } = false;
        public bool ParametersChanged { get; private set; } = false;
        public List<AlertBlock>? Alerts { get; private set; }
        public HashSet<ValdetorNotebook>? Notebooks { get; private set; }
        public int TriggeredAlertCount { get; private set; }
        /// <summary>
        /// Holds one entry each for Low, Normal, High and Critical, in that order. It is rebuilt by
        /// UpdateTriggerCounts, and the render loop draws one column per entry.
        /// </summary>
        private IEnumerable<TriggeredAlert>? TriggeredAlertByCategory { get; set; }
        /// <summary>
        /// Replaced with a new empty list on every click and sent as the dialog's FilterGroupIds.
        /// </summary>
        public List<System.Guid> GroupIds { get; private set; }

        #region Life Cycle

        /// <summary>
        /// Loads everything synchronously before the first render. If loading fails, the error is
        /// logged through MessageService instead of being thrown, and base.OnInitialized is not
        /// reached.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Update();
                base.OnInitialized();
            }
            catch (Exception ex)
            {
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        /// <summary>
        /// Only the first render sets IsReady and requests one more render. Later renders leave it
        /// unchanged.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsReady = true;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Any serialization failure records its message and sets ErrorState instead of throwing,
        /// and Options keeps whatever value it had before.
        /// </summary>
        public override void LoadComponentParameters()
        {
            try
            {
                Title = (DashboardPanel != null) ? DashboardPanel.Title : string.Empty;
                var json = JsonSerializer.Serialize(Data);
                Options = JsonSerializer.Deserialize<AlertOptions>(json);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
            }
        }

        /// <summary>
        /// Data is assigned first because LoadComponentParameters reads it. OnInitialized and
        /// RefreshPanel both run this whole sequence.
        /// </summary>
        private void Update()
        {
            Data = (DashboardPanel != null) ? DashboardPanel.ExtraOptions : null;
            LoadComponentParameters();
            LoadData();
            SetColors();
        }

        private void LoadData()
        {
            try
            {
                // Handlers are detached from the current list before it is replaced. Without this,
                // a reload would leave the old blocks calling this component, and re-fetching the
                // same block instances would add the handler a second time.
                if (Alerts != null)
                {
                    UnSubscribeToAlertBlocks();
                }
                Alerts = GetAlerts();
                SubscribeToAlertBlocks();
                UpdateTriggerCounts();

                // GetAlerts returns null when the stored "Alerts" value is not a List<AlertBlock>.
                // In that case the panel counts as executed and all level counts are zero.
                if (Alerts == null)
                {
                    HasExecuted = true;
                    return;
                }

                var executedBlocks = Alerts.Where(x => x.Output != null && x.Output.AlertTriggered == true).ToList();
                if (executedBlocks == null)
                {
                    HasExecuted = true;
                    return;
                }

                // TrueForAll on an empty list is true, so a panel with no triggered alerts shows
                // as executed. It shows "Pending Execution" only while some triggered block still
                // has HasExecuted false.
                HasExecuted = executedBlocks.TrueForAll(x => x.HasExecuted == true);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
            }
        }

        /// <summary>
        /// A missing ExtraParameters or a missing "Alerts" key gives an empty list. An entry of any
        /// other type gives null through the as cast.
        /// </summary>
        private List<AlertBlock>? GetAlerts()
        {
            var value = ExtraParameters?.GetValueOrDefault("Alerts");
            if (value != null)
            {
                return value as List<AlertBlock>;
            }
            return new List<AlertBlock>();
        }

        /// <summary>
        /// The total counts every triggered block whatever its ImportanceScore. Blocks scored 0 or
        /// below fall into no level, so the total can exceed the sum of the four level counts.
        /// </summary>
        private void UpdateTriggerCounts()
        {
            if (Alerts == null)
            {
                TriggeredAlertCount = 0;
            }
            else
            {
                TriggeredAlertCount = Alerts.Count(x => x.Output?.AlertTriggered == true);
            }
            
            TriggeredAlertByCategory = new TriggeredAlert[] {
                TriggeredAlert.AlertsTriggered(AlertLevel.Low, Alerts),
                TriggeredAlert.AlertsTriggered(AlertLevel.Normal, Alerts),
                TriggeredAlert.AlertsTriggered(AlertLevel.High, Alerts),
                TriggeredAlert.AlertsTriggered(AlertLevel.Critical, Alerts)
            };
        }

        /// <summary>
        /// The same handler serves both events, so clearing an alert causes a recount just as
        /// executing one does.
        /// </summary>
        private void UnSubscribeToAlertBlocks()
        {
            if (Alerts != null)
            {
                Alerts.ForEach(x => {
                    x.ExecutedEvent -= AlertBlock_ExecutedEvent;
                    x.ClearedEvent -= AlertBlock_ExecutedEvent;
                });
            }
        }

        private void SubscribeToAlertBlocks()
        {
            if (Alerts != null)
            {
                Alerts.ForEach(x => {
                    x.ExecutedEvent += AlertBlock_ExecutedEvent;
                    x.ClearedEvent += AlertBlock_ExecutedEvent;
                });
            }
        }

        /// <summary>
        /// Null-safe accessor used by the render loop. A missing entry shows as 0.
        /// </summary>
        private int GetTriggeredCount(TriggeredAlert? triggeredAlert)
        {
            if (triggeredAlert != null)
            {
                return triggeredAlert.Count;
            }
            return 0;
        }

        private string GetTriggeredLevel(TriggeredAlert? triggeredAlert)
        {
            if (triggeredAlert != null)
            {
                return triggeredAlert.Level;
            }
            return string.Empty;
        }

        #region Events

        /// <summary>
        /// Runs whenever a subscribed block executes or clears. It re-reads the list but leaves
        /// subscriptions unchanged, so only LoadData attaches handlers to blocks added to the list
        /// since.
        /// </summary>
        private void AlertBlock_ExecutedEvent(BaseBlock executedBlock)
        {
            try
            {
                Alerts = GetAlerts();
                if (Alerts != null)
                {
                    var executedBlocks = Alerts.Where(x => x.Output != null && x.Output.AlertTriggered == true).ToList();
                    if (executedBlocks == null)
                    {
                        HasExecuted = true;
                    }
                    else
                    {
                        HasExecuted = executedBlocks.TrueForAll(x => x.HasExecuted == true);
                    }
                }
                else
                {
                    HasExecuted = true;
                }
                
                UpdateTriggerCounts();
                
                // The handler is synchronous, so the render request is started without being
                // awaited.
                InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
                // A failure is also re-rendered so the error branch can show ErrorMessage.
                InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        #endregion Life Cycle

        public override async Task UpdatePanel()
        {
            await RefreshPanel();
        }

        /// <summary>
        /// When SessionBus is null the event is not published and the click has no effect.
        /// </summary>
        public void OpenAlertDialog()
        {
            GroupIds = new List<Guid>();
            SessionBus?.Publish(new OpenAlertDialogEvent()
            {
                DialogOpened = true,
                FilterGroupIds = GroupIds
            });
        }

        #region Refresh Panel

        /// <summary>
        /// RefreshingPanel is set and the "Refreshing..." status is rendered, then the flag is
        /// cleared and the panel renders again. Update runs before the flag is set, so the new data
        /// is already in place when the status disappears.
        /// </summary>
        public override async Task RefreshPanel()
        {
            Update();
            RefreshingPanel = true;
            await InvokeAsync(StateHasChanged);

            RefreshingPanel = false;
            await InvokeAsync(StateHasChanged);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Branch order decides what shows. Refreshing comes first. An executed panel then checks
        /// for missing Data, then missing Options, then ErrorState, and only after that shows the
        /// counts; an unexecuted panel shows "Pending Execution". Because Options is checked before
        /// ErrorState, a failed first conversion that leaves Options null shows "Options N/A"
        /// rather than the error message.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", PanelInstanceId);
            builder.AddAttribute(2, "class", "tw-group tw-px-4 tw-w-full tw-h-full tw-flex tw-flex-col tw-justify-between tw-cursor-pointer " + DefaultCSS);
            builder.AddAttribute(3, "title", Title);
            builder.AddAttribute(4, "style", StyleText);
            // The click handler sits on the outer div, so a click anywhere on the panel opens the
            // dialog.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAlertDialog));

            if (RefreshingPanel)
            {
                builder.OpenComponent<GeneralStatusComponent>(6);
                builder.AddComponentParameter(7, "StatusMessage", "Refreshing...");
                builder.CloseComponent();
            }
            else if (HasExecuted)
            {
                if (Data == null)
                {
                    builder.OpenComponent<GeneralErrorComponent>(8);
                    builder.AddComponentParameter(9, "IsWarning", true);
                    builder.AddComponentParameter(10, "AdditionalMessage", "Data N/A");
                    builder.CloseComponent();
                }
                else if (Options == null)
                {
                    builder.OpenComponent<GeneralErrorComponent>(11);
                    builder.AddComponentParameter(12, "IsWarning", true);
                    builder.AddComponentParameter(13, "AdditionalMessage", "Options N/A");
                    builder.CloseComponent();
                }
                else if (ErrorState)
                {
                    builder.OpenComponent<GeneralErrorComponent>(14);
                    builder.AddComponentParameter(15, "AdditionalMessage", "Panel:" + ErrorMessage);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "tw-text-lg tw-truncate");
                    builder.AddAttribute(18, "style", "color:" + PanelTitleColor);
                    builder.AddContent(19, Title);
                    builder.CloseElement();

                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "tw-flex tw-flex-wrap tw-justify-between tw-w-full tw-flex-1 tw-px-16");
                    if (TriggeredAlertByCategory != null)
                    {
                        // Each level gets a column with an icon and its count in the level's
                        // colour, and the level name beneath them.
                        foreach (var triggeredAlert in TriggeredAlertByCategory)
                        {
                            builder.OpenElement(23, "div");
                            builder.AddAttribute(24, "class", "tw-flex tw-flex-col tw-justify-center tw-px-4");

                            builder.OpenElement(25, "div");
                            builder.AddAttribute(26, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-2");
                            builder.OpenElement(27, "i");
                            builder.AddAttribute(28, "class", "fas fa-exclamation-triangle tw-text-2xl");
                            builder.AddAttribute(29, "style", "color: " + triggeredAlert.HexColor);
                            builder.CloseElement();
                            builder.OpenElement(31, "span");
                            builder.AddAttribute(32, "class", "tw-text-center tw-font-Poppins tw-font-medium tw-text-4xl");
                            builder.AddAttribute(33, "style", "color: " + triggeredAlert.HexColor);
                            builder.AddContent(34, GetTriggeredCount(triggeredAlert));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(36, "span");
                            builder.AddAttribute(37, "class", "tw-text-center tw-font-Roboto tw-text-xs tw-font-semibold");
                            builder.AddAttribute(38, "style", "color: " + triggeredAlert.HexColor);
                            builder.AddContent(39, GetTriggeredLevel(triggeredAlert));
                            builder.CloseElement();

                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenComponent<GeneralStatusComponent>(40);
                builder.AddComponentParameter(41, "StatusMessage", "Pending Execution");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Handlers are detached so blocks that outlive this component no longer call into it.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeToAlertBlocks();
            base.Dispose();
        }

        #endregion
    }
