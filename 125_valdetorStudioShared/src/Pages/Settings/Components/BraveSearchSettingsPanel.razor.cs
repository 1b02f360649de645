/*
 * Lets a user store or delete the Brave Search API key kept as a server setting, with each change
 * gated by a shared confirmation dialog reached through the session bus. On initialization the
 * panel subscribes to the dialog's show and confirm events, then reads the stored key only to
 * learn whether one exists; the key itself is never loaded into the input. Clicking Save or Remove
 * records a pending action and its dialog title, then publishes a show event. A later confirm
 * event runs the matching save or delete, and any dialog shown with another title cancels the
 * pending action. The markup is built by hand in BuildRenderTree from the loading and configured
 * flags, and Dispose drops both bus subscriptions.
 */
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Settings panel for managing the Brave Search API key used for web search.
    /// </summary>
    public class BraveSearchSettingsPanel : ComponentBase, IDisposable
    {
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        [Inject] public required ILogger<BraveSearchSettingsPanel> Log { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        /// <summary>
        /// Carries all confirmation dialog traffic: this panel both publishes show events on it and
        /// listens for show and confirm events.
        /// </summary>
        [Inject] public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        /// <summary>
        /// True until OnInitializedAsync finishes, whether it succeeds or fails; while true the key
        /// card shows a loading line and the Save button is disabled.
        /// </summary>
        private bool IsLoading { get; set; } = true;
        /// <summary>
        /// Whether a non-blank key is stored. It is set from the initial read and after each
        /// successful save or remove, and it picks the status text and whether the Remove button is
        /// rendered.
        /// </summary>
        private bool IsConfigured { get; set; }
        /// <summary>
        /// Text typed into the password input, updated on each keystroke; it is set to null after a
        /// successful save or remove so the field empties.
        /// </summary>
        private string? ApiKeyValue { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Subscriptions are made before the settings read so they exist even if that read
                // throws; the confirm handler ignores the event payload and acts only on
                // _pendingAction.
                _confirmSubscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async (message) => await HandleConfirmedAsync());
                _showSubscription = SessionBus.Subscribe<ConfirmationDialogOnShowEvent>(async (message) => await HandleDialogShownAsync(message));
                // The value is only tested for blankness, so a stored whitespace-only value counts
                // as not configured.
                var apiKey = await ServerSettingsTableHelper.GetServerSettingValueAsync("BraveSearchApiKey");
                IsConfigured = !string.IsNullOrWhiteSpace(apiKey);
            }
            catch (Exception exception)
            {
                // On failure IsConfigured keeps its default of false, so the panel shows the
                // not-configured status and no Remove button.
                Log.LogError(exception, "Error loading Brave Search settings");
                MessageService?.ShowError("Unable to update web search settings. Please try again.", exception);
            }
            finally
            {
                // Runs in finally so the form replaces the loading line after an error too.
                IsLoading = false;
            }
        }

        private void HandleSaveClicked()
        {
            // Repeats the Save button's Disabled rule, so a blank or whitespace-only key never
            // opens the dialog.
            if (string.IsNullOrWhiteSpace(ApiKeyValue))
            {
                return;
            }

            // The title is kept alongside the action because HandleDialogShownAsync compares
            // incoming show events to it; it must equal the Title published below.
            _pendingAction = "save";
            _pendingTitle = "Save Web Search API Key";
            SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = "Save Web Search API Key",
                Body = "Are you sure you want to save this Brave Search API key?"
            });
        }

        private void HandleRemoveKeyClicked()
        {
            // Reachable only through the Remove button, which is rendered only while IsConfigured
            // is true.
            _pendingAction = "remove";
            _pendingTitle = "Remove Web Search API Key";
            SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = "Remove Web Search API Key",
                Body = "Are you sure you want to remove the Brave Search API key? Web search will stop working."
            });
        }

        /// <summary>
        /// Receives every show event on the bus, including this panel's own. For example, after
        /// Save the incoming "Save Web Search API Key" event matches _pendingTitle and leaves
        /// "save" in place.
        /// </summary>
        private Task HandleDialogShownAsync(ConfirmationDialogOnShowEvent message)
        {
            // A dialog opened elsewhere means this panel's earlier dialog was closed unanswered.
            if (message.Title != _pendingTitle)
            {
                _pendingAction = null;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs for any confirmation on the bus, not only ones raised here. With no pending action
        /// both branches are skipped, so another component's confirmation does nothing in this
        /// panel.
        /// </summary>
        private async Task HandleConfirmedAsync()
        {
            try
            {
                if (_pendingAction == "save")
                {
                    await SaveApiKeyAsync();
                }
                else if (_pendingAction == "remove")
                {
                    await RemoveApiKeyAsync();
                }
            }
            finally
            {
                // Cleared even if the operation throws, so a later confirmation cannot repeat the
                // save or delete.
                _pendingAction = null;
            }
        }

        private async Task SaveApiKeyAsync()
        {
            try
            {
                // Reuses the stored row when present so its metadata is kept; otherwise it builds
                // a new row with a fixed key, name, category and type.
                var setting = await ServerSettingsTableHelper.GetServerSettingAsync("BraveSearchApiKey");
                if (setting == null)
                {
                    setting = new ServerSetting
                    {
                        SettingKey = "BraveSearchApiKey",
                        SettingName = "Brave Search API Key",
                        Category = "WebSearch",
                        SettingDescription = "API key for Brave Search web search service",
                        SettingType = "String",
                        IsEncrypted = true
                    };
                }

                // The value saved is whatever the input held when the dialog was confirmed, not
                // when Save was clicked. The empty-string fallback keeps null from being passed.
                setting.SetValueAsString(ApiKeyValue ?? string.Empty);
                // Also applied to rows loaded from the store, so every save marks the key as
                // encrypted.
                setting.IsEncrypted = true;
                await ServerSettingsTableHelper.SaveServerSettingAsync(setting);

                // Local state changes only after the save call returns, so on failure the previous
                // status and the typed text remain.
                IsConfigured = true;
                ApiKeyValue = null;
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
                {
                    Message = "Brave Search API key saved successfully."
                });
                // This method runs from a bus callback rather than a UI event, so the re-render
                // goes through InvokeAsync onto the component's dispatcher.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception exception)
            {
                Log.LogError(exception, "Error saving Brave Search API key");
                MessageService?.ShowError("Unable to save API key. Please try again.", exception);
            }
        }

        private async Task RemoveApiKeyAsync()
        {
            try
            {
                // Deletes by key only, so no stored row needs to be loaded first.
                await ServerSettingsTableHelper.DeleteServerSettingAsync("BraveSearchApiKey");

                // The Remove button disappears on this render because it depends on IsConfigured.
                IsConfigured = false;
                ApiKeyValue = null;
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
                {
                    Message = "Brave Search API key has been removed."
                });
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception exception)
            {
                Log.LogError(exception, "Error removing Brave Search API key");
                MessageService?.ShowError("Unable to remove API key. Please try again.", exception);
            }
        }

        /// <summary>
        /// Handles returned by Subscribe; each stays null until OnInitializedAsync reaches its
        /// Subscribe call.
        /// </summary>
        private Guid? _confirmSubscription = null;
        /// <summary>
        /// Holds "save", "remove" or null. The click handlers set it, and it is cleared when
        /// another dialog is shown or after any confirmation.
        /// </summary>
        private string? _pendingAction = null;
        private Guid? _showSubscription = null;
        /// <summary>
        /// Title of the dialog this panel last opened, used to recognise its own show event among
        /// all show events on the bus.
        /// </summary>
        private string? _pendingTitle = null;

        public void Dispose()
        {
            // Each handle is checked separately because initialization may have thrown before one
            // or both subscriptions were made.
            if (_confirmSubscription != null)
                SessionBus.Unsubscribe((Guid)_confirmSubscription);
            if (_showSubscription != null)
                SessionBus.Unsubscribe((Guid)_showSubscription);
        }

        /// <summary>
        /// Writes the markup by hand. Sequence numbers are fixed per call site so the renderer's
        /// diff can match elements across renders; gaps such as 7 and 11 are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.WebSearch"].Value);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200");
            builder.AddContent(10, L["Settings.ServerSetting"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // About card
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6 tw-bg-containerwrapper");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(16, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15l-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"></path></svg>");
            builder.OpenElement(17, "h3");
            builder.AddAttribute(18, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(19, L["Settings.BraveSearch.AboutTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(23, L["Settings.BraveSearch.AboutDesc"].Value);
            builder.CloseElement();
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(27, L["Settings.BraveSearch.GetKeyInstructions"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // API key card
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-bg-background tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(33, "h3");
            builder.AddAttribute(34, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(35, L["Settings.BraveSearch.ApiKey"].Value);
            builder.CloseElement();

            // The loading flag swaps only the contents of the key card; the header, about card and
            // actions row render either way.
            if (IsLoading)
            {
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "tw-text-sm tw-text-bodytext");
                builder.AddContent(38, L["Common.Loading"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "tw-mb-4");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "tw-flex tw-items-center tw-space-x-2 tw-mb-2");
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "tw-text-sm tw-font-medium tw-text-bodytext");
                builder.AddContent(45, L["Settings.BraveSearch.Status"].Value);
                builder.CloseElement();
                if (IsConfigured)
                {
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "tw-text-sm tw-font-semibold tw-text-green-700");
                    builder.AddContent(48, L["Settings.BraveSearch.Configured"].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "tw-text-sm tw-font-semibold tw-text-amber-700");
                    builder.AddContent(51, L["Settings.BraveSearch.NotConfigured"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "tw-mb-4");
                builder.OpenElement(54, "label");
                builder.AddAttribute(55, "class", "tw-block tw-text-sm tw-font-medium tw-text-bodytext tw-mb-1");
                builder.AddAttribute(56, "for", "braveApiKey");
                builder.AddContent(57, L["Settings.BraveSearch.ApiKeyLabel"].Value);
                builder.CloseElement();
                builder.OpenElement(59, "input");
                builder.AddAttribute(60, "id", "braveApiKey");
                builder.AddAttribute(61, "type", "password");
                builder.AddAttribute(62, "class", "tw-w-full tw-max-w-lg tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-md tw-text-sm tw-text-headertext focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-primary");
                builder.AddAttribute(63, "placeholder", "BSA...");
                builder.AddAttribute(64, "aria-label", "Brave Search API key");
                // Together with the binder and SetUpdatesAttributeName, this forms two-way binding
                // on oninput. Because the callback's receiver is this component, each keystroke
                // re-renders it, which refreshes the Save button's Disabled state.
                builder.AddAttribute(65, "value", BindConverter.FormatValue(ApiKeyValue));
                builder.AddAttribute(66, "oninput", EventCallback.Factory.CreateBinder(this, value => ApiKeyValue = value, ApiKeyValue));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(68, "p");
                builder.AddAttribute(69, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
                builder.AddContent(70, L["Settings.BraveSearch.ApiKeyHelpText"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // These three closes end the key card's inner box, the card column and the outer
            // scroll container opened first, so the actions row renders outside that container.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Actions
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // Removal is offered only when a key is stored.
            if (IsConfigured)
            {
                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "type", "button");
                builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRemoveKeyClicked));
                builder.AddAttribute(77, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                builder.AddAttribute(78, "aria-label", "Remove API key");
                builder.AddContent(79, L["Settings.BraveSearch.RemoveKey"].Value);
                builder.CloseElement();
            }
            builder.OpenComponent<valdetor.Super.Components.Button.SuperButton>(80);
            builder.AddComponentParameter(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveClicked));
            // Disabled while loading or while the typed key is blank. For example, typing "   "
            // keeps it disabled because whitespace-only counts as blank.
            builder.AddComponentParameter(82, "Disabled", IsLoading || string.IsNullOrWhiteSpace(ApiKeyValue));
            // The localized label is passed as the button's ChildContent render fragment.
            builder.AddAttribute(83, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(84, L["Action.SaveChanges"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
