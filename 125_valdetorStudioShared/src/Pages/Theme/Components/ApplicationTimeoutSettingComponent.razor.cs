/*
 * Edits the application timeout interval, checks its range, and saves it only after the user
 * confirms through the shared confirmation dialog on the session bus. The save click validates
 * TimeoutInterval, sets _awaitingOwnConfirmation and publishes a show-dialog event. The bus
 * subscription made in OnInitialized then calls HandleApplyChanges, which saves only while that
 * flag is set. After saving, it reapplies the timeout through ApplicationState for the current
 * tenant, or for no tenant, and publishes a success event; Dispose removes the subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Components;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    public class ApplicationTimeoutSettingComponent : ComponentBase, IDisposable
    {
        private const string ClockIconMarkup =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\">" +
            "<path fill-rule=\"evenodd\" d=\"M12 2.25c-5.385 0-9.75 4.365-9.75 9.75s4.365 9.75 9.75 9.75 9.75-4.365 9.75-9.75S17.385 2.25 12 2.25zM12.75 6a.75.75 0 00-1.5 0v6c0 .414.336.75.75.75h4.5a.75.75 0 000-1.5h-3.75V6z\" clip-rule=\"evenodd\"></path></svg>";

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Handle returned by Subscribe, passed back to Unsubscribe in Dispose.
        /// </summary>
        public Guid Subscription { get; private set; }

        /// <summary>
        /// Set when this component opens the dialog and cleared by the first confirmation it
        /// handles. Confirmations that arrive while it is false, such as those for other
        /// components' dialogs, are ignored.
        /// </summary>
        private bool _awaitingOwnConfirmation;

        /// <summary>
        /// Bound to the number input. Null is allowed, skips the range checks and is saved as null.
        /// </summary>
        public int? TimeoutInterval { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // The subscription is made before the load, so it stays active even if reading the
                // setting throws. A ConfirmationDialogOnConfirmedEvent runs the save only after
                // this component has opened its own dialog.
                Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
                // The stored value is read once here; later edits live only in TimeoutInterval
                // until saved.
                TimeoutInterval = ServerSettingsHelper.GetApplicationTimeoutInterval();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// The range is inclusive: 4 is rejected with the minimum message, 5 and 4320 pass, and
        /// 4321 is rejected with the maximum message. A rejected value returns before the flag is
        /// set, so no later confirmation can save it.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            if (TimeoutInterval != null)
            {
                if (TimeoutInterval < 5)
                {
                    MessageService.ShowError(string.Format(L["Settings.Timeout.MinIntervalError"], 5));
                    return;
                }

                if (TimeoutInterval > 4320) // 3 days
                {
                    MessageService.ShowError(string.Format(L["Settings.Timeout.MaxIntervalError"], 4320));
                    return;
                }
            }

            _awaitingOwnConfirmation = true;
            // No save happens here; the save waits for the confirmation event that follows this
            // dialog.
            SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = L["Settings.Timeout.SaveTitle"],
                Body = L["Common.ConfirmApplyChanges"]
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!_awaitingOwnConfirmation)
            {
                return;
            }

            // The flag is cleared before saving, so a repeated confirmation event does not save a
            // second time.
            _awaitingOwnConfirmation = false;
            ServerSettingsHelper.SaveApplicationTimeoutInterval(TimeoutInterval);

            // With a current tenant, the timeout is applied for that tenant; otherwise it is
            // applied with a null tenant.
            if (ApplicationState.ApplicationStateContainer.CurrentTenant is object)
            {
                await ApplicationState.SetApplicationTimeout(ApplicationState.GetCurrentTenant());
            }
            else
            {
                await ApplicationState.SetApplicationTimeout(tenant: null);
            }

            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = L["Settings.Timeout.SaveSuccess"]
            });
        }

        /// <summary>
        /// Removes the bus handler so confirmations no longer reach this component after it is torn
        /// down.
        /// </summary>
        public void Dispose()
        {
            SessionBus.Unsubscribe(Subscription);
        }

        /// <summary>
        /// Builds a header, an about panel with the clock icon, a card with the number input, and a
        /// right-aligned save button; all visible text comes from the localizer.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            AddTextElement(builder, 4, "h2", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext", L["Settings.Timeout.Title"]);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(7, "style", "background-color: #E6E8F7;");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(10, ClockIconMarkup);
            AddTextElement(builder, 11, "h3", "tw-text-xl tw-font-semibold", L["Settings.Timeout.About"]);
            builder.CloseElement();
            AddTextElement(builder, 12, "p", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2", L["Settings.Timeout.AboutDescription1"]);
            AddTextElement(builder, 13, "p", "tw-text-sm tw-text-gray-700 tw-leading-relaxed", L["Settings.Timeout.AboutDescription2"]);
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            AddTextElement(builder, 18, "h3", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4", L["Settings.Timeout.Configuration"]);
            AddTextElement(builder, 19, "p", "tw-text-sm tw-text-bodytext tw-mb-4", L["Settings.Timeout.ConfigurationDescription"]);
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-space-y-4");
            // Value and ValueChanged are wired by hand, so each change from the input is stored in
            // TimeoutInterval and passed back on the next render.
            builder.OpenComponent<ValdetorSimpleInputNumber<int?>>(22);
            builder.AddComponentParameter(23, "Label", L["Settings.Timeout.IntervalMinutes"].Value);
            builder.AddComponentParameter(24, "Value", TimeoutInterval);
            builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => TimeoutInterval = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            builder.OpenComponent<SuperButton>(28);
            // Clicking only runs validation and opens the dialog; the setting is written later in
            // HandleApplyChanges.
            builder.AddComponentParameter(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Common.SaveChanges"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one element with a class and text inside its own region, so each call uses a
        /// single sequence number from the caller.
        /// </summary>
        private static void AddTextElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, elementName);
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Four settable string properties; as a record, two instances are equal when all four values
    /// are equal.
    /// </summary>
    public record UIThemeSetting
    {
        public string Key { get; set; }
        public string Color { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
