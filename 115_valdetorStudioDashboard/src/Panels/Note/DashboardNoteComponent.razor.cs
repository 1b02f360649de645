/*
 * Renders a dashboard note panel: the panel's description appears as Markdown, optionally under
 * its title, with text size and weight taken from the panel's extra options. Update loads those
 * options into Data and sets or clears the error flags. It then copies Data into a
 * DashboardNoteOptions through a JSON round trip and applies colors. BuildRenderTree chooses one
 * view by checking RefreshingPanel, Data, Options and ErrorState in that order. RefreshPanel
 * reruns Update and renders twice, once with the refreshing flag raised and once after it is
 * reset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews.CommonViews.Markdown;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard.Panels.Note
{
    public class DashboardNoteComponent : DashboardPanelComponentBase
    {
        /// <summary>
        /// Holds the panel's raw extra options. It is null when there is no panel or the panel has
        /// none, and in that case the render shows the "Data N/A" warning.
        /// </summary>
        public Dictionary<string, object> Data { get; set; }

        public DashboardNoteOptions Options { get; set; } = new DashboardNoteOptions();

        /// <summary>
        /// LoadData sets this when Data is missing, and LoadComponentParameters sets it when the
        /// conversion throws. When it is true and both Data and Options are present, the render
        /// shows a generic error instead of the note.
        /// </summary>
        public bool ErrorState { get; set; }

        public string ErrorMessage { get; private set; }

        public bool IsReady { get; private set; }

        /// <summary>
        /// The catch handles failures from Update that its own steps don't catch, and failures from
        /// the base call. It records the message, sets ErrorState and logs through MessageService.
        /// Because the base call comes after Update, it is skipped when Update throws.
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
                ErrorState = true;
                ErrorMessage = ex.Message;
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        private void Update()
        {
            Data = DashboardPanel?.ExtraOptions;

            // LoadData sets ErrorState from whether Data is present, so it runs first and an
            // error from reading the options is kept.
            LoadData();

            LoadComponentParameters();

            SetColors();
        }

        /// <summary>
        /// Runs on every Update, so an earlier failure is cleared once options are present again.
        /// With no options it records "N/A".
        /// </summary>
        private void LoadData()
        {
            if (Data == null)
            {
                ErrorMessage = "N/A";
                ErrorState = true;
                return;
            }

            ErrorMessage = string.Empty;
            ErrorState = false;
        }

        /// <summary>
        /// IsReady becomes true only after the first render, and one extra render is requested so
        /// markup that depends on it can update. Later renders leave it unchanged.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsReady = true;
                await InvokeAsync(StateHasChanged);
            }
        }

        public override async Task UpdatePanel()
        {
            await RefreshPanel();
        }

        /// <summary>
        /// Converts the loosely typed Data dictionary into DashboardNoteOptions by serializing it
        /// to JSON and deserializing it back. With System.Text.Json defaults, keys match property
        /// names case-sensitively and missing keys keep their default values. For example,
        /// {"PanelTextSize": 18} gives size 18, weight 0 and a visible title. A value of the wrong
        /// JSON kind, such as a string for PanelTextSize, throws. The catch then sets ErrorState
        /// with the exception message, and Options keeps its previous value.
        /// </summary>
        public override void LoadComponentParameters()
        {
            try
            {
                if (Data != null)
                {
                    var x = JsonSerializer.Serialize(Data);
                    var y = JsonSerializer.Deserialize<DashboardNoteOptions>(x);

                    if (y != null)
                    {
                        Options = y;
                    }
                }

                // These defaults apply only if Options has been set to null. It starts as an
                // instance, and a failed or null deserialization leaves it unchanged.
                if (Options == null)
                {
                    var defaultOptions = new DashboardNoteOptions
                    {
                        PanelTextSize = 14,
                        PanelTextWeight = 500,
                        PanelDisableTitle = false
                    };
                    Options = defaultOptions;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
            }
        }

        /// <summary>
        /// Update runs before the flag is raised, so the render after the flag is reset shows the
        /// new options. The first StateHasChanged shows the refreshing status and the second shows
        /// the note.
        /// </summary>
        public override async Task RefreshPanel()
        {
            Update();
            RefreshingPanel = true;
            await InvokeAsync(StateHasChanged);
            RefreshingPanel = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sequence numbers are fixed literals per call site, which Blazor's diffing relies on, so
        /// keep them unique and unchanged when editing branches. Only one child is emitted inside
        /// the outer div: the refreshing status, a missing-data warning, a missing-options warning,
        /// a generic error, or the note.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", PanelInstanceId);
            __builder.AddAttribute(2, "class", "tw-p-3 tw-h-full tw-p-4 tw-flex tw-flex-col " + DefaultCSS);
            __builder.AddAttribute(3, "style", StyleText);
            if (RefreshingPanel == true)
            {
                __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Status.GeneralStatusComponent>(4);
                __builder.AddComponentParameter(5, "StatusMessage", (object)"Refreshing...");
                __builder.CloseComponent();
            }
            else if (Data == null)
            {
                __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(6);
                __builder.AddComponentParameter(7, "Style", (string)this.StyleText);
                __builder.AddComponentParameter(8, "IsWarning", (object)true);
                __builder.AddComponentParameter(9, "AdditionalMessage", (object)"Data N/A");
                __builder.CloseComponent();
            }
            else if (Options == null)
            {
                __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(10);
                __builder.AddComponentParameter(11, "Style", (string)this.StyleText);
                __builder.AddComponentParameter(12, "IsWarning", (object)true);
                __builder.AddComponentParameter(13, "AdditionalMessage", (object)"Options N/A");
                __builder.CloseComponent();
            }
            else if (Options != null && Data != null)
            {
                if (ErrorState == true)
                {
                    __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(14);
                    __builder.AddComponentParameter(15, "Style", (string)this.StyleText);
                    __builder.AddComponentParameter(16, "AdditionalMessage", (string)"Panel: An Error Has Occured");
                    __builder.CloseComponent();
                }
                else
                {
                    if (Options.PanelDisableTitle == false)
                    {
                        __builder.OpenElement(17, "div");
                        __builder.AddAttribute(18, "class", "tw-text-lg tw-pb-2 tw-truncate");
                        __builder.AddAttribute(19, "style", "color:" + PanelTitleColor + ";");
                        __builder.AddAttribute(20, "title", DashboardPanel?.Title);

                        __builder.AddContent(21, DashboardPanel?.Title);
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(22, "div");
                    __builder.AddAttribute(23, "class", "tw-flex tw-flex-1 tw-overflow-hidden");
                    // With the defaults this produces "font-size:14px;font-weight:500". The size
                    // is formatted from a double, so 12.5 becomes 12.5px.
                    __builder.AddAttribute(24, "style", "color:" + PanelTextColor + ";font-size:" + $"{Options.PanelTextSize}" + "px" + ";font-weight:" + Options.PanelTextWeight);
                    __builder.OpenComponent<MarkdownView>(25);
                    // The note body is the panel's Description, not the Data options; the options
                    // only style it.
                    __builder.AddComponentParameter(26, "Content", (object)DashboardPanel?.Description);
                    __builder.AddComponentParameter(27, "HeaderTextColor", (object)PanelTitleColor);
                    __builder.AddComponentParameter(28, "BodyTextColor", (object)PanelTextColor);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
            }

            __builder.CloseElement();
        }
    }
}
