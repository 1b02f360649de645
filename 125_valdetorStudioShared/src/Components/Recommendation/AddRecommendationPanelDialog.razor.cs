/*
 * A Blazor dialog for defining a recommendation panel on a dashboard, with its render tree written
 * by hand. OnInitialized sets the defaults, and BuildRenderTree wraps a SuperDialog around header,
 * body and footer fragments. The body binds inputs to the private Title, Description and MaxCount
 * values, and a clickable toggle flips SortAscending. The footer's Create button calls
 * ValidateInputSettings, which either shows the errors or calls HandleCreatePanel.
 * HandleCreatePanel builds a DashboardPanelRecommendation, publishes it on the session bus and
 * then reports the close to the parent through OnCloseDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Dashboard.Panels.Recommendation;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace valdetor.Studio.Shared.Components.Recommendation
{
    public class AddRecommendationPanelDialog : ComponentBase
    {
        #region private_properties

        /// <summary>
        /// Carries the AddCustomDashboardPanelEvent that HandleCreatePanel publishes, which is how
        /// the new panel reaches other components.
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }
        #endregion

        #region public_properties

        /// <summary>
        /// Must be cascaded by an ancestor before Create is clicked, because HandleCreatePanel
        /// reads the current user's display name and id and the current project id from it.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }


        /// <summary>
        /// Used only in the catch block of OnInitialized.
        /// </summary>
        [Inject]
        ILogger<AddRecommendationPanelDialog> Log { get; set; }


        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Always invoked with false, whether the dialog is dismissed or a panel has just been
        /// created, so the argument does not tell the two cases apart.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnCloseDialog { get; set; }

        /// <summary>
        /// Copied onto the new panel and also sent in the published event.
        /// </summary>
        [Parameter]
        public Guid DashboardId { get; set; }

        /// <summary>
        /// Created in OnInitialized and emptied at the start of each ValidateInputSettings run, so
        /// it holds only the latest run's messages.
        /// </summary>
        public List<string> ValidationErrorMessages { get; private set; }

        private string Title { get; set; }
        private string Description { get; set; }
        private DateTime Date { get; set; }
        /// <summary>
        /// Bound to a text input through an int binder and stored under the "MaxCount" key of
        /// ExtraOptions.
        /// </summary>
        private int MaxCount { get; set; }
        /// <summary>
        /// Changed only through SetSortOrder, which keeps ToggleClass in step with it.
        /// </summary>
        public bool SortAscending { get; set; }
        public string ToggleClass { get; private set; }

        /// <summary>
        /// Replaced with a new object on every create, so it refers to the most recently published
        /// panel.
        /// </summary>
        public DashboardPanelRecommendation DashboardPanel { get; private set; }
        #endregion

        #region protected_methods

        /// <summary>
        /// Creates an initial panel object. HandleCreatePanel fills in a new instance on every
        /// call. The defaults give a non-empty title, 4 items and ascending order.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // Must exist before ValidateInputSettings calls Clear on it.
                ValidationErrorMessages = new List<string>();

                DashboardPanel = new DashboardPanelRecommendation();

                Title = "Recommendations";
                MaxCount = 4;
                // Sets ToggleClass as well as SortAscending, so the first render already shows the
                // toggle in its ascending position.
                SetSortOrder(true);
            }
            catch (Exception ex)
            {
                // Logs the exception with the component type name and the current method as
                // context.
                Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                // The error is also shown to the user, and the component goes on rendering with
                // whatever values were set before the failure.
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// The sequence numbers are constants that stay unique across all three fragments: 0 to 4,
        /// 8 and 74 here, 5 to 7 in the header, 9 to 73 in the body and 75 to 80 in the footer.
        /// Keep them fixed literals so the diff matches frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "60%");
            // Passed as true on every render, so this component keeps no visibility state of its
            // own, and closing is reported only through OnCloseDialog.
            builder.AddComponentParameter(2, "IsDialogShown", true);
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseDialog));
            builder.AddAttribute(4, "Header", (RenderFragment)BuildHeader);
            builder.AddAttribute(8, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(74, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }
        #endregion

        #region public_methods

        /// <summary>
        /// Title is the only field that is checked. If the user clears the title, one localized
        /// message is collected, shown through MessageService, and no panel is created. Any
        /// non-empty title goes straight to HandleCreatePanel.
        /// </summary>
        public void ValidateInputSettings()
        {
            ValidationErrorMessages.Clear();
            if (string.IsNullOrEmpty(Title))
            {
                ValidationErrorMessages.Add(L["Recommendation.ValidTitleRequired"]);
            }

            if (ValidationErrorMessages.Any())
            {
                MessageService.ShowErrors(ValidationErrorMessages);
                return;
            }

            HandleCreatePanel();
        }

        /// <summary>
        /// Shared by the dialog's own close button and the end of HandleCreatePanel.
        /// </summary>
        public void HandleOnCloseDialog()
        {
            OnCloseDialog.InvokeAsync(false);
        }
        public void HandleCreatePanel()
        {
            // A new object and Id on each call, so two creates from the same dialog give two
            // distinct panels.
            DashboardPanel = new DashboardPanelRecommendation();
            DashboardPanel.Id = Guid.NewGuid();
            DashboardPanel.Title = Title;
            DashboardPanel.Description = Description;
            // Every panel from this dialog starts at a fixed 2 by 1 size.
            DashboardPanel.SizeX = 2;
            DashboardPanel.SizeY = 1;
            DashboardPanel.DashboardId = DashboardId;
            DashboardPanel.CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
            DashboardPanel.CreatedByUserId = ApplicationState.GetCurrentUserId();
            // The settings travel as a loose dictionary with the keys ProjectId, MaxCount and
            // SortAscending. With the defaults unchanged, this gives MaxCount 4 and SortAscending
            // true.
            DashboardPanel.ExtraOptions = new Dictionary<string, object>
            {
                { "ProjectId", ApplicationState.GetCurrentProjectId() },
                { "MaxCount", MaxCount },
                { "SortAscending", SortAscending }
            };

            // Notify other components
            SessionBus.Publish<AddCustomDashboardPanelEvent>(new AddCustomDashboardPanelEvent
            {
                DashboardId = DashboardId,
                DashboardPanel = DashboardPanel
            });
            // Runs after Publish, so the event is already sent before the parent hears about the
            // close.
            HandleOnCloseDialog();
        }

        /// <summary>
        /// With an argument, it sets the exact value. Without one, it flips the current value. For
        /// example, the initial true becomes false on a click, and ToggleClass switches to the
        /// start-aligned gray style.
        /// </summary>
        private void SetSortOrder(bool? initialState = null)
        {
            if (initialState != null)
            {
                SortAscending = (bool)initialState;
            }
            else
                SortAscending = !SortAscending;

            if (SortAscending)
            {
                ToggleClass = "tw-justify-end tw-bg-primary";
            }
            else
            {
                ToggleClass = "tw-justify-start tw-bg-gray-300";
            }
        }
        #endregion

        #region private_methods

        /// <summary>
        /// Uses sequence numbers 5 to 7, which sit inside the gap BuildRenderTree leaves between 4
        /// and 8.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(7, L["Recommendation.Panel"]);
            builder.CloseElement();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "form-group tw-w-full");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
            builder.AddAttribute(15, "for", "templateTitle");
            builder.AddContent(16, L["Label.Title"]);
            builder.CloseElement();
            // Whitespace text nodes between elements, kept only so the markup spacing matches.
            builder.AddMarkupContent(17, "\r\n                ");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "id", "templateTitle");
            builder.AddAttribute(20, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(21, "type", "text");
            builder.AddAttribute(22, "placeholder", L["Recommendation.EnterTextPlaceholder"]);
            // The value and onchange pair form a two-way binding that commits when the browser
            // fires change, not on every keystroke.
            builder.AddAttribute(23, "value", BindConverter.FormatValue(Title));
            builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Title = value, Title));
            // Tells the renderer that the browser itself updates value, so the renderer keeps its
            // own copy in step with what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n            ");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-mb-6");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-flex tw-h-5/6");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-w-full");
            builder.OpenElement(32, "label");
            builder.AddAttribute(33, "class", "tw-font-Poppins tw-font-medium tw-text-sm");
            builder.AddAttribute(34, "for", "templateDescription");
            builder.AddContent(35, L["Label.Description"]);
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n                        ");
            builder.OpenElement(37, "textarea");
            builder.AddAttribute(38, "type", "text");
            builder.AddAttribute(39, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(40, "id", "templateDescription");
            builder.AddAttribute(41, "placeholder", L["Recommendation.EnterTemplateDescriptionPlaceholder"]);
            builder.AddAttribute(42, "rows", "6");
            builder.AddAttribute(43, "value", BindConverter.FormatValue(Description));
            builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Description = value, Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n            ");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "form-group tw-w-full");
            builder.OpenElement(48, "label");
            builder.AddAttribute(49, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
            builder.AddAttribute(50, "for", "maxCount");
            builder.AddContent(51, L["Recommendation.MaxCount"]);
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n                ");
            builder.OpenElement(53, "input");
            builder.AddAttribute(54, "id", "maxCount");
            builder.AddAttribute(55, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(56, "type", "text");
            builder.AddAttribute(57, "placeholder", L["Recommendation.EnterTextPlaceholder"]);
            builder.AddAttribute(58, "value", BindConverter.FormatValue(MaxCount));
            // Any integer the binder produces is accepted, including zero or negative numbers,
            // since ValidateInputSettings checks only Title.
            builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => MaxCount = value, MaxCount));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n            ");

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "form-group tw-w-full");
            builder.OpenElement(63, "label");
            builder.AddAttribute(64, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
            builder.AddAttribute(65, "for", "maxCount");
            builder.AddContent(66, L["Recommendation.SortAscending"]);
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n                ");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "tw-h-full tw-flex tw-items-center");
            builder.OpenElement(70, "div");
            // ToggleClass is appended here, so the re-render after a click picks up the new
            // alignment and color.
            builder.AddAttribute(71, "class", "tw-w-10 tw-h-6 tw-flex tw-items-center tw-rounded-full tw-p-1 tw-duration-300 tw-ease-in-out " + ToggleClass);
            // Calls SetSortOrder with no argument, which flips the value. An EventCallback
            // re-renders this component afterward, so the new ToggleClass shows at once.
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSortOrder()));
            // The round knob; its left or right position comes from the justify class on the
            // parent div.
            builder.AddMarkupContent(73, "<div class=\"tw-bg-background tw-w-4 tw-h-4 tw-rounded-full tw-shadow-md tw-transform tw-duration-300 tw-ease-in-out\"></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence numbers 75 to 80. Create is the only button here, so cancelling goes
        /// through the dialog's own close.
        /// </summary>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
            builder.OpenComponent<SuperButton>(77);
            // A click validates first, and a panel is created only when validation finds no
            // errors.
            builder.AddComponentParameter(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ValidateInputSettings));
            builder.AddAttribute(79, "ChildContent", (RenderFragment)(content => content.AddContent(80, L["Action.Create"])));
            builder.CloseComponent();
            builder.CloseElement();
        }
        #endregion
    }
}
