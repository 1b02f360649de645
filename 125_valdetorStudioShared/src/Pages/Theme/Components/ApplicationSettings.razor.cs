/*
 * Renders a server settings panel with two checkboxes and a save button, and saves the two flags
 * only after a session-wide confirmation dialog approves them. On initialization the component
 * subscribes to confirmation events on the session bus and reads the current flags through a
 * settings helper. Checkbox edits change only the in-memory properties. Clicking save sets a
 * pending flag and asks the bus to show the dialog. When a confirmed event arrives while that flag
 * is set, both values are written through the helper and copied into static fields, and a success
 * event is published.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Events;
using valdetor.ComponentBus;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    /// <summary>
    /// Builds its markup in code through BuildRenderTree instead of a template, and implements
    /// IDisposable so the bus subscription can be removed.
    /// </summary>
    public class ApplicationAdvanceSettingsComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Inline icon added as raw markup beside the About heading, so it is inserted into the DOM
        /// without encoding.
        /// </summary>
        private const string SettingsIconMarkup =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M11.828 2.25c-.916 0-1.699.663-1.85 1.567l-.091.549a.798.798 0 01-.517.608 7.45 7.45 0 00-.478.198.798.798 0 01-.796-.064l-.453-.324a1.875 1.875 0 00-2.416.2l-.243.243a1.875 1.875 0 00-.2 2.416l.324.453a.798.798 0 01.064.796 7.448 7.448 0 00-.198.478.798.798 0 01-.608.517l-.55.092a1.875 1.875 0 00-1.566 1.849v.344c0 .916.663 1.699 1.567 1.85l.549.091c.281.047.508.25.608.517.06.162.127.321.198.478a.798.798 0 01-.064.796l-.324.453a1.875 1.875 0 00.2 2.416l.243.243c.648.648 1.67.733 2.416.2l.453-.324a.798.798 0 01.796-.064c.157.071.316.137.478.198.267.1.47.327.517.608l.092.55c.15.903.932 1.566 1.849 1.566h.344c.916 0 1.699-.663 1.85-1.567l.091-.549a.798.798 0 01.608-.517 7.507 7.507 0 00.478-.198.798.798 0 01.796.064l.453.324a1.875 1.875 0 002.416-.2l.243-.243c.648-.648.733-1.67.2-2.416l-.324-.453a.798.798 0 01-.064-.796c.071-.157.137-.316.198-.478.1-.267.327-.47.608-.517l.55-.091a1.875 1.875 0 001.566-1.85v-.344c0-.916-.663-1.699-1.567-1.85l-.549-.091a.798.798 0 01-.608-.517 7.507 7.507 0 00-.198-.478.798.798 0 01.064-.796l.324-.453a1.875 1.875 0 00-.2-2.416l-.243-.243a1.875 1.875 0 00-2.416-.2l-.453.324a.798.798 0 01-.796.064 7.462 7.462 0 00-.478-.198.798.798 0 01-.517-.608l-.091-.55a1.875 1.875 0 00-1.85-1.566h-.344zM12 15.75a3.75 3.75 0 100-7.5 3.75 3.75 0 000 7.5z\" clip-rule=\"evenodd\"></path></svg>";

        /// <summary>
        /// Shared styling for both settings cards, so the upload and LLM sections stay visually
        /// identical.
        /// </summary>
        private const string SettingsCardClass = "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6";

        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Created per component instance rather than injected. Every read and write of the
        /// persisted flags goes through it.
        /// </summary>
        private ServerSettingsHelper _serverSettingsHelper = new ServerSettingsHelper();

        // Server-level settings
        public bool DisableAdvancedUploader { get; set; } = false;
        public bool DisableLocalLlm { get; set; } = false;

        /// <summary>
        /// Handle returned by Subscribe, kept so Dispose can remove exactly this component's
        /// handler.
        /// </summary>
        public Guid Subscription { get; private set; }

        /// <summary>
        /// The confirmed event is published on a bus other components can also use. This flag lets
        /// only a confirmation that follows this component's own save request trigger a save.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }

        protected override void OnInitialized()
        {
            // Subscribes before the values are loaded. The handler is wrapped so the bus sees a
            // plain callback that awaits the async save.
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));

            // Load settings from server params
            DisableAdvancedUploader = _serverSettingsHelper.GetAdvanceUploaderDisabled();
            DisableLocalLlm = _serverSettingsHelper.GetLocalLlmDisabled();
        }

        private void HandleOnSaveChangesClicked()
        {
            // Set before publishing, so a confirmation that answers this request is accepted by
            // HandleApplyChanges.
            AwaitingConfirmation = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = L["Settings.Advanced.Title"],
                Body = L["Common.ConfirmApplyChanges"]
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // Confirmations raised for any other dialog arrive here too, and are ignored unless a
            // save is pending.
            if (!AwaitingConfirmation)
            {
                return;
            }
            // Cleared before any saving, so a second confirmed event for the same dialog does
            // nothing.
            AwaitingConfirmation = false;
            // Save settings to server params
            _serverSettingsHelper.SaveAdvanceUploaderDisabled(DisableAdvancedUploader);

            // Update the static variable for immediate effect
            valdetor.Studio.Types.CyraNexStaticInfo.AdvanceUploaderDisabled = DisableAdvancedUploader;

            // Same pattern as the uploader flag: it is saved through the helper first, then
            // mirrored into the static field.
            _serverSettingsHelper.SaveLocalLlmDisabled(DisableLocalLlm);
            valdetor.Studio.Types.CyraNexStaticInfo.LocalLlmDisabled = DisableLocalLlm;

            // Published only after both flags are saved and mirrored, so the success message
            // follows a complete save.
            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent() { Message = L["Settings.Advanced.SaveSuccess"] });
            // The bus may call this handler outside the renderer's context, so InvokeAsync
            // dispatches the re-render onto the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Without this the bus would keep calling HandleApplyChanges after the component is
            // gone.
            SessionBus.Unsubscribe(Subscription);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals that Blazor's diffing uses to match nodes
            // between renders. They must stay unique and in this order, and should not be
            // computed.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Page header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.Advanced.Title"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // About section
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            // Inline style gives the About card its background colour in addition to the utility
            // classes.
            builder.AddAttribute(9, "style", "background-color: #E6E8F7;");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(12, SettingsIconMarkup);
            builder.OpenElement(13, "h3");
            builder.AddAttribute(14, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(15, L["Settings.Advanced.About"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(18, L["Settings.Advanced.AboutDescription1"].Value);
            builder.CloseElement();
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(21, L["Settings.Advanced.AboutDescription2"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

            // File upload settings
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", SettingsCardClass);
            builder.OpenElement(26, "h3");
            builder.AddAttribute(27, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(28, L["Settings.Advanced.FileUploadSettings"].Value);
            builder.CloseElement();
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(31, L["Settings.Advanced.FileUploadDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-space-y-4");
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(34);
            builder.AddComponentParameter(35, "LabelText", L["Settings.Advanced.DisableAdvancedUploader"].Value);
            // One-way value plus ValueChanged acts as a manual two-way binding. Ticking the box
            // only updates the property until the save is confirmed.
            builder.AddComponentParameter(36, "Value", DisableAdvancedUploader);
            // Created with this component as receiver, so the component re-renders after each
            // change.
            builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => DisableAdvancedUploader = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Local LLM settings
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", SettingsCardClass);
            // Heading and description here are fixed markup strings, not localizer lookups, so
            // they show the same text in every culture.
            builder.AddMarkupContent(40, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Local LLM Settings</h3>");
            builder.AddMarkupContent(41, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4\">Control whether users can load local AI models on this server. Local models use significant memory (~8 GB RAM).</p>");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tw-space-y-4");
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(44);
            builder.AddComponentParameter(45, "LabelText", "Disable Local LLM");
            builder.AddComponentParameter(46, "Value", DisableLocalLlm);
            // Like the uploader checkbox, this only updates the in-memory flag. HandleApplyChanges
            // saves it later.
            builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => DisableLocalLlm = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the cards column and then the outer scroll container opened first, so the
            // actions row after it sits outside the scrolling area.
            builder.CloseElement();
            builder.CloseElement();

            // Actions
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            builder.OpenComponent<SuperButton>(50);
            // Clicking only requests confirmation. Nothing is saved until the confirmed event
            // reaches HandleApplyChanges.
            builder.AddComponentParameter(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            // Button text is passed as a ChildContent fragment. Sequence 53 belongs to that nested
            // builder, not to the outer sequence.
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(content => content.AddContent(53, L["Common.SaveChanges"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
