/*
 * Renders a dashboard panel that shows the panel title above a centered No Data message. Update
 * runs LoadComponentParameters, which copies DashboardPanel.Title or an empty string into Title,
 * then SetColors. Errors from either step end up in ErrorMessage and ErrorState. Initialization
 * and RefreshPanel both call Update, and UpdatePanel delegates to RefreshPanel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard.Panels.NoData
{
    public class NoDataDashboardComponent : DashboardPanelComponentBase
    {
        [Inject]
        public required ILogger<NoDataDashboardComponent> Log { get; set; }

        public object ChildView { get; private set; }

        public bool ErrorState { get; set; }

        public string ErrorMessage{ get; private set; }

        public bool IsReady { get; private set; }

        public bool IsBlankView { get; private set; }

        protected override void OnInitialized()
        {
            try {
                Update();
                base.OnInitialized();
            }
            catch (Exception ex) {
                // Update absorbs its own exceptions, so this catches failures from elsewhere, such
                // as base.OnInitialized, and both records and logs them.
                ErrorState = true;
                ErrorMessage = ex.Message;
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        private void Update()
        {
            try
            {
                // LoadComponentParameters has its own catch, so this handler mainly receives
                // failures from SetColors; both paths set the same two fields.
                LoadComponentParameters();
                SetColors();
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                ErrorState = true;
            }
        }

        public override async Task UpdatePanel()
        {
             await RefreshPanel();
        }

        /// <summary>
        /// The message appears only on a later render, since this method requests none.
        /// </summary>
        public void HandleLoadError(string errorMessage)
        {
            ErrorMessage = errorMessage;
            ErrorState = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render sets IsReady and requests one more render; later renders
            // return without doing anything.
            if (firstRender)
            {
                IsReady = true;
                await InvokeAsync(() => StateHasChanged());
            }
        }

        public override void LoadComponentParameters()
        {
            try {
                if (DashboardPanel != null) {
                    Title = DashboardPanel.Title;
                } else {
                    // A missing panel yields an empty title rather than null, so the title div
                    // still renders, just with no text.
                    Title = string.Empty;
                }
                
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                ErrorState = true;
            }
        }

        public override async Task RefreshPanel()
        {
            Update();
            // Brackets two renders so the Refreshing status shows for one render before the normal
            // view returns.
            RefreshingPanel = true;
            await InvokeAsync(() => StateHasChanged());
            RefreshingPanel = false;
            await InvokeAsync(() => StateHasChanged());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-2 " + DefaultCSS);
            builder.AddAttribute(2, "style", StyleText);

            // Refresh and pending execution take precedence over ErrorState; in the normal view
            // the title row is built even when DisableTitle leaves out the title text.
            if (RefreshingPanel)
            {
                builder.OpenComponent<GeneralStatusComponent>(3);
                builder.AddComponentParameter(4, "StatusMessage", "Refreshing...");
                builder.CloseComponent();
            }
            else if (!HasExecuted)
            {
                builder.OpenComponent<GeneralStatusComponent>(14);
                builder.AddComponentParameter(15, "StatusMessage", "Pending Execution");
                builder.CloseComponent();
            }
            else if (ErrorState)
            {
                builder.OpenComponent<GeneralErrorComponent>(5);
                builder.AddComponentParameter(6, "AdditionalMessage", "Panel:" + ErrorMessage);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-font-Poppins tw-text-base tw-font-light tw-truncate tw-flex-shrink-0 tw-flex tw-space-x-2 tw-items-center tw-p-4");
                builder.AddAttribute(9, "style", "color:" + PanelTitleColor + ";");
                if (!DisableTitle)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "tw-text-lg tw-truncate");
                    builder.AddContent(12, Title);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.AddMarkupContent(13, "<div class=\"tw-grow tw-flex tw-items-center tw-text-lg tw-font-semibold tw-justify-center tw-overflow-hidden tw-p-4\">\r\n                        No Data\r\n                    </div>");
            }

            builder.CloseElement();
        }
    }
}
