/*
 * Renders the general server settings page, where the form edits one ServerSettingInfo object and
 * a telemetry flag, and saves them only after a confirmation round trip over the session bus.
 * OnInitialized subscribes to confirmation events and loads the settings. The Save button raises a
 * flag and asks for a dialog. The confirmed handler checks that flag, then saves, applies
 * telemetry, announces success and an update, and reloads. The markup is built by hand in
 * BuildRenderTree, and each input writes its new value straight back into ServerSettings or
 * IsTelemetryEnabled. Dispose ends the bus subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.Shared.Services;
using valdetor.Studio.Types;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Events;
using valdetor.Studio.Helpers;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    /// <summary>
    /// Keeps no copy of the form apart from ServerSettings and IsTelemetryEnabled. What the user
    /// types lives only there until a confirmed save hands it to ServerSettingsHelper. IDisposable
    /// is implemented so the session bus subscription ends with the component.
    /// </summary>
    public class ApplicationGeneralSettingsComponent : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ILogger<ApplicationGeneralSettingsComponent> Log { get; set; }

        /// <summary>
        /// Reads the settings on start and saves them on confirm. It also switches telemetry on or
        /// off and reloads the general settings after a save.
        /// </summary>
        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Supplies every visible string by resource key. The render code takes .Value from each
        /// lookup, so a missing key shows whatever the localizer returns for it.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Set in OnInitialized and never null after that. The inputs change this same object in
        /// place, and the object itself is what SaveGeneralServerSettings receives.
        /// </summary>
        public ServerSettingInfo ServerSettings { get; set; }

        /// <summary>
        /// Token returned by Subscribe and used by Dispose to unsubscribe. It stays null if
        /// SessionBus is null, and then Dispose does nothing.
        /// </summary>
        public Guid? Subscription { get; private set; }

        /// <summary>
        /// True only while HandleApplyChanges runs. It disables the Save button and swaps the
        /// button label for the spinner and the saving text.
        /// </summary>
        public bool SavingSettings { get; private set; }

        /// <summary>
        /// Gate between the Save click and the confirmed event. The bus delivers every
        /// ConfirmationDialogOnConfirmedEvent to this handler, so only a confirmation that comes
        /// after this component asked for one leads to a save.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }

        /// <summary>
        /// Local state of the telemetry checkbox, loaded once from the helper. Changing it has no
        /// effect until a confirmed save applies it.
        /// </summary>
        public bool IsTelemetryEnabled { get; set; }

        /// <summary>
        /// Runs once, before the first render. That ordering matters because BuildRenderTree reads
        /// ServerSettings and its link objects without null checks.
        /// </summary>
        protected override void OnInitialized()
        {
            // The async lambda awaits HandleApplyChanges, so the whole save runs inside the bus
            // callback. The subscription is made before the settings load, but nothing can confirm
            // until the user clicks Save.
            Subscription = SessionBus?.Subscribe<ConfirmationDialogOnConfirmedEvent>(async (x) =>
            {
                await HandleApplyChanges(x);
            });

            // Load current settings
            ServerSettings = ServerSettingsHelper.GetGeneralServerSettings();

            // If no settings exist, create default ones
            if (ServerSettings == null)
            {
                // When the helper has no saved settings, the form starts from a new object with
                // the type's own defaults.
                ServerSettings = new ServerSettingInfo();
            }
            // The company link has no default (the footer shows none), but its inputs below edit it in place
            ServerSettings.CompanyLink ??= new MediaLink();

            // Load telemetry status
            IsTelemetryEnabled = ServerSettingsHelper.IsTelemetryEnabled();
        }

        /// <summary>
        /// Does not save anything itself. It sets the flag, then publishes a request for the
        /// confirmation dialog with a localized title and body. The flag comes first so it is
        /// already true whenever the confirmation returns.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            AwaitingConfirmation = true;
            SessionBus?.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = L["Settings.General.SaveTitle"],
                Body = L["Common.ConfirmApplyChanges"],
            });
        }

        /// <summary>
        /// Writes the form to the helper, applies telemetry, publishes the success and update
        /// events, and reloads the settings. It uses two yield-and-render steps around the work so
        /// the button shows the saving state during it.
        /// </summary>
        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // Example: a confirmation that follows another component's dialog finds the flag false
            // and returns here without touching anything.
            if (!AwaitingConfirmation)
            {
                return;
            }
            // The flag is cleared before any awaited work. A second confirmation arriving during
            // the save then returns at the gate instead of starting another save.
            AwaitingConfirmation = false;
            // The busy state is set before the first render request so the button is disabled
            // while the save runs.
            SavingSettings = true;
            // The one-millisecond delay yields control. InvokeAsync then runs StateHasChanged on
            // the component's dispatcher, since this handler is invoked from the bus rather than
            // from a UI event.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Saves the object that the inputs edited in place, including the three link objects.
            ServerSettingsHelper.SaveGeneralServerSettings(ServerSettings);

            // Save telemetry settings
            if (IsTelemetryEnabled)
            {
                // The helper's telemetry state follows the checkbox in both directions. Leaving
                // the box unticked calls DisableTelemetry even if telemetry was already off.
                ServerSettingsHelper.EnableTelemetry();
            }
            else
            {
                ServerSettingsHelper.DisableTelemetry();
            }

            // Update static info
            CyraNexStaticInfo.IsTelemetryEnabled = IsTelemetryEnabled;

            // Published after the save and the telemetry calls return. If one of them throws, this
            // event and every step below are skipped, and SavingSettings stays true.
            SessionBus?.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = L["Settings.General.SaveSuccess"]
            });

            // The reload comes after the save and before the update event goes out, and that order
            // is kept for whatever responds to the event.
            ServerSettingsHelper.LoadGeneralServerSettings();

            // The event carries no data, so subscribers have to read the settings themselves.
            SessionBus?.Publish(new ServerSettingsUpdateEvent());

            // Clears the busy state and renders again through the same yield and dispatcher steps
            // used at the start, which restores the normal button label.
            SavingSettings = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Without unsubscribing, the bus would keep a handler that points at this disposed
        /// component and would still run saves through it.
        /// </summary>
        public void Dispose()
        {
            if (Subscription != null)
            {
                SessionBus?.Unsubscribe(Subscription.Value);
            }
        }

        /// <summary>
        /// Builds the markup by hand. Each builder call has a fixed sequence number that the
        /// renderer uses to match output between renders. Numbers rise through the method, gaps are
        /// allowed, and a new element needs its own number rather than one already used. The
        /// offline block inside the if uses numbers 139 to 150, which no other branch reuses.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The outer container scrolls vertically, so the cards below can be longer than the
            // page area.
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Page title
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.General.Title"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // About panel
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            // The About panel's background colour is set inline rather than through a class.
            builder.AddAttribute(10, "style", "background-color: #E6E8F7;");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            // The icon is inserted as one block of raw markup. The renderer treats a markup block
            // as a single unit instead of diffing its elements.
            builder.AddMarkupContent(13, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M11.078 2.25c-.917 0-1.699.663-1.85 1.567L9.05 4.889c-.02.12-.115.26-.297.348a7.493 7.493 0 00-.986.57c-.166.115-.334.126-.45.083L6.3 5.508a1.875 1.875 0 00-2.282.819l-.922 1.597a1.875 1.875 0 00.432 2.385l.84.692c.095.078.17.229.154.43a7.598 7.598 0 000 1.139c.015.2-.059.352-.153.43l-.841.692a1.875 1.875 0 00-.432 2.385l.922 1.597a1.875 1.875 0 002.282.818l1.019-.382c.115-.043.283-.031.45.082.312.214.641.405.985.57.182.088.277.228.297.35l.178 1.071c.151.904.933 1.567 1.85 1.567h1.844c.916 0 1.699-.663 1.85-1.567l.178-1.072c.02-.12.114-.26.297-.349.344-.165.673-.356.985-.57.167-.114.335-.125.45-.082l1.02.382a1.875 1.875 0 002.28-.819l.923-1.597a1.875 1.875 0 00-.432-2.385l-.84-.692c-.095-.078-.17-.229-.154-.43a7.614 7.614 0 000-1.139c-.016-.2.059-.352.153-.43l.84-.692c.708-.582.891-1.59.433-2.385l-.922-1.597a1.875 1.875 0 00-2.282-.818l-1.02.382c-.114.043-.282.031-.449-.083a7.49 7.49 0 00-.985-.57c-.183-.087-.277-.227-.297-.348l-.179-1.072a1.875 1.875 0 00-1.85-1.567h-1.843zM12 15.75a3.75 3.75 0 100-7.5 3.75 3.75 0 000 7.5z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(14, "h3");
            builder.AddAttribute(15, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(16, L["Settings.General.About"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(20, L["Settings.General.AboutDescription1"].Value);
            builder.CloseElement();
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(24, L["Settings.General.AboutDescription2"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Column that holds the four cards (company, links, features, telemetry). It is closed
            // after the telemetry card and before the Save button row.
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

            // Company information
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(30, "h3");
            builder.AddAttribute(31, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(32, L["Settings.General.CompanyInformation"].Value);
            builder.CloseElement();
            builder.OpenElement(34, "p");
            builder.AddAttribute(35, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(36, L["Settings.General.CompanyInformationDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-space-y-4");

            // Each text input gets its current value and a ValueChanged callback that writes into
            // ServerSettings. Creating the callback with this as the receiver makes the component
            // render again after each change.
            builder.OpenComponent<ValdetorSimpleInputText>(40);
            builder.AddComponentParameter(41, "LabelText", L["Settings.General.CompanyName"].Value);
            builder.AddComponentParameter(42, "Value", ServerSettings.CompanyName);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.CompanyName = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputText>(45);
            builder.AddComponentParameter(46, "LabelText", L["Settings.General.ProductDisplayName"].Value);
            builder.AddComponentParameter(47, "Value", ServerSettings.ProductDisplayName);
            builder.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.ProductDisplayName = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputText>(50);
            builder.AddComponentParameter(51, "LabelText", L["Settings.General.SupportEmailAddress"].Value);
            builder.AddComponentParameter(52, "Value", ServerSettings.SupportEmail);
            builder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.SupportEmail = value));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // Website links
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(57, "h3");
            builder.AddAttribute(58, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(59, L["Settings.General.WebsiteLinks"].Value);
            builder.CloseElement();
            builder.OpenElement(61, "p");
            builder.AddAttribute(62, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(63, L["Settings.General.WebsiteLinksDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "tw-space-y-4");

            // Each link row pairs two inputs, a display name and a link, bound to the Name and
            // Link of one MediaLink.
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "tw-flex tw-space-x-3");
            builder.OpenComponent<ValdetorSimpleInputText>(69);
            builder.AddComponentParameter(70, "LabelText", L["Settings.General.CompanyLinkTitle"].Value);
            // CompanyLink (set in OnInitialized), PrivacyPolicyLink and ContactLink are read here
            // without a null check, so each must be non-null when the page renders.
            builder.AddComponentParameter(71, "Value", ServerSettings.CompanyLink.Name);
            builder.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.CompanyLink.Name = value));
            builder.CloseComponent();
            builder.OpenComponent<ValdetorSimpleInputText>(74);
            builder.AddComponentParameter(75, "LabelText", L["Settings.General.CompanyMainSiteLink"].Value);
            builder.AddComponentParameter(76, "Value", ServerSettings.CompanyLink.Link);
            builder.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.CompanyLink.Link = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "tw-flex tw-space-x-3");
            builder.OpenComponent<ValdetorSimpleInputText>(81);
            builder.AddComponentParameter(82, "LabelText", L["Settings.General.PrivacyPolicyTitle"].Value);
            builder.AddComponentParameter(83, "Value", ServerSettings.PrivacyPolicyLink.Name);
            builder.AddComponentParameter(84, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.PrivacyPolicyLink.Name = value));
            builder.CloseComponent();
            builder.OpenComponent<ValdetorSimpleInputText>(86);
            builder.AddComponentParameter(87, "LabelText", L["Settings.General.PrivacyPolicyLink"].Value);
            builder.AddComponentParameter(88, "Value", ServerSettings.PrivacyPolicyLink.Link);
            builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.PrivacyPolicyLink.Link = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "tw-flex tw-space-x-3");
            builder.OpenComponent<ValdetorSimpleInputText>(93);
            builder.AddComponentParameter(94, "LabelText", L["Settings.General.ContactLinkTitle"].Value);
            builder.AddComponentParameter(95, "Value", ServerSettings.ContactLink.Name);
            builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.ContactLink.Name = value));
            builder.CloseComponent();
            builder.OpenComponent<ValdetorSimpleInputText>(98);
            builder.AddComponentParameter(99, "LabelText", L["Settings.General.ContactLink"].Value);
            builder.AddComponentParameter(100, "Value", ServerSettings.ContactLink.Link);
            builder.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ServerSettings.ContactLink.Link = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Feature toggles
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(105, "h3");
            builder.AddAttribute(106, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(107, L["Settings.General.FeatureToggles"].Value);
            builder.CloseElement();
            builder.OpenElement(109, "p");
            builder.AddAttribute(110, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(111, L["Settings.General.FeatureTogglesDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "tw-space-y-4");

            // The checkboxes use the same Value and ValueChanged binding with bool values, and
            // each writes its flag straight into ServerSettings.
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(115);
            builder.AddComponentParameter(116, "LabelText", L["Settings.General.ShowHelp"].Value);
            builder.AddComponentParameter(117, "Value", ServerSettings.ShowHelpLink);
            builder.AddComponentParameter(118, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ServerSettings.ShowHelpLink = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputCheckbox>(120);
            builder.AddComponentParameter(121, "LabelText", L["Settings.General.ShowSupportChat"].Value);
            builder.AddComponentParameter(122, "Value", ServerSettings.ShowSupportChat);
            builder.AddComponentParameter(123, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ServerSettings.ShowSupportChat = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputCheckbox>(125);
            builder.AddComponentParameter(126, "LabelText", L["Settings.General.ShowTermsOfService"].Value);
            builder.AddComponentParameter(127, "Value", ServerSettings.ShowTermsOfService);
            builder.AddComponentParameter(128, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ServerSettings.ShowTermsOfService = value));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // Telemetry
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(132, "h3");
            builder.AddAttribute(133, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(134, L["Settings.General.Telemetry"].Value);
            builder.CloseElement();
            builder.OpenElement(136, "p");
            builder.AddAttribute(137, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(138, L["Settings.General.TelemetryDescription"].Value);
            builder.CloseElement();

            // In offline mode a warning box appears above the telemetry checkbox, and the checkbox
            // is disabled.
            if (CyraNexStaticInfo.IsOfflineMode)
            {
                builder.OpenElement(139, "div");
                builder.AddAttribute(140, "class", "tw-bg-amber-50 tw-border tw-border-amber-200 tw-rounded-lg tw-p-4 tw-mb-4");
                builder.OpenElement(141, "div");
                builder.AddAttribute(142, "class", "tw-flex tw-items-center tw-space-x-2");
                builder.AddMarkupContent(143, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-5 tw-h-5 tw-text-amber-600\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M9.401 3.003c1.155-2 4.043-2 5.197 0l7.355 12.748c1.154 2-.29 4.5-2.599 4.5H4.645c-2.309 0-3.752-2.5-2.598-4.5L9.4 3.003zM12 8.25a.75.75 0 01.75.75v3.75a.75.75 0 01-1.5 0V9a.75.75 0 01.75-.75zm0 8.25a.75.75 0 100-1.5.75.75 0 000 1.5z\" clip-rule=\"evenodd\"></path></svg>");
                builder.OpenElement(144, "span");
                builder.AddAttribute(145, "class", "tw-text-sm tw-font-medium tw-text-amber-800");
                builder.AddContent(146, L["Settings.General.OfflineModeEnabled"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(148, "p");
                builder.AddAttribute(149, "class", "tw-text-sm tw-text-amber-700 tw-mt-2");
                builder.AddContent(150, L["Settings.General.TelemetryOfflineWarning"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "tw-space-y-4");
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(153);
            builder.AddComponentParameter(154, "LabelText", L["Settings.General.SendTelemetry"].Value);
            // Disabling the checkbox only blocks changes. A confirmed save still applies whatever
            // IsTelemetryEnabled holds, even in offline mode.
            builder.AddComponentParameter(155, "Disabled", CyraNexStaticInfo.IsOfflineMode);
            builder.AddComponentParameter(156, "Value", IsTelemetryEnabled);
            // This writes only the local flag. The helper hears about the change on the next
            // confirmed save.
            builder.AddComponentParameter(157, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => IsTelemetryEnabled = value));
            builder.CloseComponent();
            builder.OpenElement(159, "p");
            builder.AddAttribute(160, "class", "tw-text-xs tw-text-gray-500 tw-ml-6");
            builder.AddContent(161, L["Settings.General.TelemetryNote"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Save button
            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // The button is disabled while a save runs. Clicking it only asks for the confirmation
            // dialog.
            builder.OpenComponent<SuperButton>(165);
            builder.AddComponentParameter(166, "Disabled", SavingSettings);
            builder.AddComponentParameter(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            // The label is passed as a RenderFragment that is evaluated on every render, so it
            // always follows the current value of SavingSettings.
            builder.AddAttribute(168, "ChildContent", (RenderFragment)(content =>
            {
                // While saving, the fragment shows the spinner and the saving text, and the return
                // skips the normal label.
                if (SavingSettings)
                {
                    content.OpenElement(169, "span");
                    content.AddAttribute(170, "class", "tw-flex tw-items-center tw-space-x-2");
                    content.AddMarkupContent(171, "<svg class=\"tw-animate-spin tw-h-4 tw-w-4\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\r\n                    <path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg>");
                    content.OpenElement(172, "span");
                    content.AddContent(173, L["Common.Saving"].Value);
                    content.CloseElement();
                    content.CloseElement();
                    return;
                }

                // Default label, shown whenever no save is running.
                content.OpenElement(174, "span");
                content.AddContent(175, L["Common.SaveChanges"].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
