/*
 * Renders a dashboard panel that shows a process map for the SuperCaseView produced by the panel's
 * block. Update first pulls the block output into Data. It then calls LoadComponentParameters,
 * which rebuilds Options from the block's JSON Parameters and the panel's ExtraOptions.
 * MapSettings turns Options into a new ValdetorProcessMapSettings on every read. BuildRenderTree
 * picks a refreshing, pending, warning, error or map view from RefreshingPanel, HasExecuted, Data,
 * Options and ErrorState, and while ExpandedProcessMapVisible is set it adds a near-fullscreen
 * dialog holding a second map.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Dashboard.Panels.ProcessMap
{
    public class ProcessMapDashboardComponent : DashboardPanelComponentBase
    {
        /// <summary>
        /// Holds the block output cast to SuperCaseView in Update. It is null when the block or its
        /// output is missing, and the renderer then shows "Data N/A".
        /// </summary>
        public SuperCaseView Data { get; set; }

        [Inject]
        public required ILogger<ProcessMapDashboardComponent> Log { get; set; }

        /// <summary>
        /// Replaced by a new instance on every LoadComponentParameters call, so values from earlier
        /// settings never carry over.
        /// </summary>
        public ProcessMapSettings Options { get; set; }

        /// <summary>
        /// Built anew on each read, so the map always sees the current Options; it returns null
        /// until LoadComponentParameters has assigned Options. It starts from a compact embedded
        /// layout with the controls and variant panel hidden. Each color is overridden only when
        /// its option is non-empty, so a null or empty string keeps the record's own default. Each
        /// `with` produces a modified copy instead of changing the earlier one.
        /// </summary>
        public ValdetorProcessMapSettings MapSettings
        {
            get
            {
                if (Options == null)
                {
                    return null;
                }
                var newMapSettings = new ValdetorProcessMapSettings()
                {
                    HideControls = true,
                    ShowVariantPanel = false,
                    ShowMapLayoutMode = true,
                };
                if (!string.IsNullOrEmpty(Options.DefaultNodeColor))
                {
                    newMapSettings = newMapSettings with { DefaultNodeBackgroundColor = Options.DefaultNodeColor };
                }
                if (!string.IsNullOrEmpty(Options.DefaultLinkColor))
                {
                    newMapSettings = newMapSettings with { DefaultEdgeBackgroundColor = Options.DefaultLinkColor };
                }
                if (!string.IsNullOrEmpty(Options.DefaultNodeTextColor))
                {
                    newMapSettings = newMapSettings with { DefaultNodeTextColor = Options.DefaultNodeTextColor };
                }
                if (!string.IsNullOrEmpty(Options.DefaultLinkTextColor))
                {
                    newMapSettings = newMapSettings with { DefaultEdgeTextColor = Options.DefaultLinkTextColor };
                }
                if (Options.SelectedVariants != null)
                {
                    // Copied into a new list, so the settings do not share the options array.
                    newMapSettings = newMapSettings with { SelectedVariants = Options.SelectedVariants.ToList() };
                }
                return newMapSettings;
            }
        }

        /// <summary>
        /// Cleared at the start of LoadComponentParameters and set by any caught failure. The
        /// renderer checks it only after Data and Options are both non-null.
        /// </summary>
        public bool ErrorState { get; set; }

        public string ErrorMessage { get; private set; }

        public bool IsReady { get; private set; }

        public bool ParametersChanged { get; private set; }

        public bool RefreshMap { get; private set; }

        /// <summary>
        /// Controls the expanded dialog rendered after the main panel div. The panel-click handler
        /// sets it; the dialog's close callback and HandleOnBeforeTakeAction clear it.
        /// </summary>
        bool ExpandedProcessMapVisible { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Set before Update, so the CSS is in place even when loading throws.
                DefaultCSS = "tw-shadow-sm tw-rounded-lg";
                // A failed cast of the block output, or any other exception, is caught below; in
                // that case base.OnInitialized is skipped and the message is kept for the error
                // view.
                Update();
                base.OnInitialized();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        private void Update()
        {
            // Direct cast: a non-null output of any other type throws InvalidCastException, which
            // the callers' catch blocks turn into ErrorState.
            Data = (SuperCaseView)DashboardBlock?.Output?.OutputValue;
            LoadComponentParameters();
            SetColors();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // IsReady becomes true only after the first render, and the queued StateHasChanged
                // renders once more with it set.
                IsReady = true;
                await InvokeAsync(StateHasChanged);
            }
        }

        public override async Task UpdatePanel()
        {
            try
            {
                // Exceptions from RefreshPanel, such as a failed cast in Update, are logged here.
                // ErrorState is set, but ErrorMessage keeps whatever it held before.
                await RefreshPanel();
            }
            catch (Exception eventException)
            {
                Log.LogError(eventException, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                ErrorState = true;
            }
        }

        public override void LoadComponentParameters()
        {
            try
            {

                // Reset so that a successful reload clears an earlier error; any exception below
                // sets it again with a message.
                ErrorState = false;
                if (DashboardPanel != null)
                {
                    Title = DashboardPanel.Title;
                }
                else
                {
                    Title = string.Empty;
                }
                this.Options = new ProcessMapSettings();

                if (BlockSettings != null)
                {
                    if(BlockSettings.ContainsKey("Parameters"))
                    {
                        var parametersFeld = BlockSettings.GetValueOrDefault("Parameters");
                        if (parametersFeld != null)
                        {
                            // The JSON text is parsed loosely into object values. A nested array
                            // arrives as a JSON token whose ToString gives its JSON text, which is
                            // why TopVariants is parsed a second time. Example:
                            // {"TopVariants":["A","B"]} gives SelectedVariants ["A","B"].
                            var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(parametersFeld.ToString() ?? string.Empty);
                            if (parameters != null)
                            {
                                if (parameters.ContainsKey("TopVariants"))
                                {
                                    if (parameters["TopVariants"] != null)
                                    {
                                        this.Options.SelectedVariants = JsonConvert.DeserializeObject<string[]>(parameters["TopVariants"].ToString() ?? string.Empty);
                                    }
                                }
                                else
                                {
                                    // A missing key clears the variant filter. A key that is
                                    // present with a null value also leaves SelectedVariants null,
                                    // the default of a new Options.
                                    this.Options.SelectedVariants = null;
                                }

                                // A missing or null LabelDisplayType falls back to the name Auto
                                // from ELabelDisplayType; any other value is kept in its string
                                // form.
                                if (parameters.ContainsKey("LabelDisplayType") && parameters["LabelDisplayType"] != null)
                                {
                                    this.Options.LabelDisplayType = parameters.ContainsKey("LabelDisplayType") ? parameters["LabelDisplayType"].ToString() : $"{ELabelDisplayType.Auto}";
                                }
                                else
                                {
                                    this.Options.LabelDisplayType = $"{ELabelDisplayType.Auto}";
                                }

                                // EventAttribute follows the same pattern as TopVariants: it is
                                // copied as a string when present and non-null, and stays null
                                // otherwise.
                                if (parameters.ContainsKey("EventAttribute"))
                                {
                                    if (parameters["EventAttribute"] != null)
                                    {
                                        this.Options.EventAttribute = parameters["EventAttribute"].ToString();
                                    }
                                }
                                else
                                {
                                    this.Options.EventAttribute = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Auto is assigned here only when BlockSettings is null. When BlockSettings
                    // exists but has no Parameters entry, LabelDisplayType stays null.
                    this.Options.LabelDisplayType = $"{ELabelDisplayType.Auto}";
                }
                // Each color is read from ExtraOptions on its own. Interpolation turns a present
                // but null value into an empty string, which MapSettings treats as unset. A
                // missing key gives null, and a null ExtraOptions leaves all four colors null.
                if (DashboardPanel?.ExtraOptions != null)
                {
                    if (DashboardPanel.ExtraOptions.ContainsKey("DefaultNodeColor"))
                    {
                        this.Options.DefaultNodeColor = $"{DashboardPanel.ExtraOptions.GetValueOrDefault("DefaultNodeColor")}";
                    }
                    else
                    {
                        this.Options.DefaultNodeColor = null;
                    }
                    if (DashboardPanel.ExtraOptions.ContainsKey("DefaultLinkColor"))
                    {
                        this.Options.DefaultLinkColor = $"{DashboardPanel.ExtraOptions.GetValueOrDefault("DefaultLinkColor")}";
                    }
                    else
                    {
                        this.Options.DefaultLinkColor = null;
                    }
                    if (DashboardPanel.ExtraOptions.ContainsKey("DefaultNodeTextColor"))
                    {
                        this.Options.DefaultNodeTextColor = $"{DashboardPanel.ExtraOptions.GetValueOrDefault("DefaultNodeTextColor")}";
                    }
                    else
                    {
                        this.Options.DefaultNodeTextColor = null;
                    }
                    if (DashboardPanel.ExtraOptions.ContainsKey("DefaultLinkTextColor"))
                    {
                        this.Options.DefaultLinkTextColor = $"{DashboardPanel.ExtraOptions.GetValueOrDefault("DefaultLinkTextColor")}";
                    }
                    else
                    {
                        this.Options.DefaultLinkTextColor = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Malformed JSON in Parameters lands here. Options keeps whatever was filled in
                // before the failure, because it was assigned first.
                ErrorMessage = e.Message;
                ErrorState = true;
            }
        }

        public override async Task RefreshPanel()
        {
            // Reloads Data and Options before anything is rendered, so both renders below use the
            // new values.
            Update();

            // Sets RefreshingPanel around a first render, which draws the Refreshing status in
            // place of the map. It then renders again with the flag cleared, which draws the map
            // view again.
            RefreshingPanel = true;
            await InvokeAsync(StateHasChanged);
            RefreshingPanel = false;
            await InvokeAsync(StateHasChanged);
        }

        private void HandleOnBeforeTakeAction()
        {
            try
            {
                // Closes the expanded dialog before the action goes ahead.
                ExpandedProcessMapVisible = false;
                var currentBlock = Notebook;
            }
            catch (Exception eventException)
            {
                Log.LogError(eventException, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                ErrorState = true;
            }
        }

        private void HandleOnProcessMapPanelClicked()
        {
            try
            {
                // Opens the fullscreen dialog on the next render.
                ExpandedProcessMapVisible = true;
            }
            catch (Exception eventException)
            {
                Log.LogError(eventException, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                ErrorState = true;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Sequence numbers are fixed literals tied to each source position, as Blazor's
            // diffing requires. A new element or attribute needs a number of its own, and existing
            // numbers stay unchanged.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", PanelInstanceId);
            __builder.AddAttribute(2, "class", $"tw-relative tw-h-full {DefaultCSS}");
            __builder.AddAttribute(3, "style", StyleText);
            __builder.AddAttribute(4, "title", Title);
            // The order of the branches sets their precedence. Refreshing wins over everything,
            // and a block that has not executed shows Pending Execution. Missing Data is reported
            // before missing Options, and ErrorState is shown only when both exist.
            if (RefreshingPanel)
            {
                __builder.OpenComponent<GeneralStatusComponent>(5);
                __builder.AddComponentParameter(6, "StatusMessage", "Refreshing...");
                __builder.CloseComponent();
            }
            else if (HasExecuted)
            {
                if (Data == null)
                {
                    __builder.OpenComponent<GeneralErrorComponent>(7);
                    __builder.AddComponentParameter(8, "IsWarning", true);
                    __builder.AddComponentParameter(9, "AdditionalMessage", "Data N/A");
                    __builder.CloseComponent();
                }
                else if (Options == null)
                {
                    __builder.OpenComponent<GeneralErrorComponent>(10);
                    __builder.AddComponentParameter(11, "IsWarning", true);
                    __builder.AddComponentParameter(12, "AdditionalMessage", "Options N/A");
                    __builder.CloseComponent();
                }
                else if (Options != null && Data != null)
                {
                    if (ErrorState)
                    {
                        __builder.OpenComponent<GeneralErrorComponent>(13);
                        __builder.AddComponentParameter(14, "CssClass", DefaultCSS);
                        __builder.AddComponentParameter(15, "Style", StyleText);
                        __builder.AddComponentParameter(16, "AdditionalMessage", "Panel:" + ErrorMessage);
                        __builder.CloseComponent();
                    }
                    else if (!RefreshingPanel)
                    {
                        __builder.OpenElement(17, "div");
                        __builder.AddAttribute(18, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2");
                        // The title row is skipped when DisableTitle is set, so the map gets the
                        // full height.
                        if (!DisableTitle)
                        {
                            __builder.OpenElement(19, "div");
                            __builder.AddAttribute(20, "class", "tw-pt-2 tw-px-4 tw-flex-1");
                            __builder.OpenElement(21, "span");
                            __builder.AddAttribute(22, "class", "tw-text-base tw-font-light tw-truncate tw-flex-shrink-0 tw-truncate");
                            __builder.AddAttribute(23, "style", "color:" + PanelTitleColor);
                            __builder.AddContent(24, Title);
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.OpenElement(25, "div");
                        __builder.AddAttribute(26, "class", "tw-flex tw-h-full tw-w-full");
                        // Embedded map. MapSettings is rebuilt from Options at this point, and
                        // IsExportMode is false.
                        __builder.OpenComponent<ValdetorProcessMap>(27);
                        __builder.AddComponentParameter(28, "InputCaseView", Data);
                        __builder.AddComponentParameter(29, "ProcessMapSettings", MapSettings);
                        __builder.AddComponentParameter(30, "IsExportMode", false);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
            }
            else
            {
                __builder.OpenComponent<GeneralStatusComponent>(31);
                __builder.AddComponentParameter(32, "StatusMessage", "Pending Execution");
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            // Rendered after the panel div closes, so the dialog sits beside the panel rather than
            // inside it.
            if (ExpandedProcessMapVisible)
            {
                __builder.OpenComponent<SuperDialog>(33);
                __builder.AddComponentParameter(34, "Width", "95%");
                __builder.AddComponentParameter(35, "Height", "95%");
                __builder.AddComponentParameter(36, "IsDialogShown", true);
                // The EventCallback is created with this component as its receiver. After the flag
                // clears, the component re-renders and the dialog is dropped.
                __builder.AddComponentParameter(37, "OnCloseDialog", EventCallback.Factory.Create(this, () =>
                {
                    ExpandedProcessMapVisible = false;
                }));
                __builder.AddAttribute(38, "Body", (RenderFragment)delegate (RenderTreeBuilder __builder2)
                {
                    __builder2.OpenElement(39, "div");
                    __builder2.AddAttribute(40, "class", "tw-flex tw-h-full tw-w-full");
                    // A second map instance over the same Data with its own MapSettings copy,
                    // marked as fullscreen.
                    __builder2.OpenComponent<ValdetorProcessMap>(41);
                    __builder2.AddComponentParameter(42, "InputCaseView", Data);
                    __builder2.AddComponentParameter(43, "ProcessMapSettings", MapSettings);
                    __builder2.AddComponentParameter(44, "IsFullscreen", true);
                    __builder2.AddComponentParameter(45, "IsExportMode", false);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                });
                __builder.CloseComponent();
            }
        }
    }
}
