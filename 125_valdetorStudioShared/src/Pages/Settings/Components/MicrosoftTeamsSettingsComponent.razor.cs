/*
 * Loads a tenant's Microsoft Teams channel list from a tenant setting stored as JSON. Users can
 * add, edit and remove channels in memory, and the list is written back only after a confirmation
 * dialog raised over the session bus is confirmed. OnInitializedAsync subscribes to confirmation
 * events and deserializes the stored value into ChannelSettings. The editor and delete dialogs
 * work through TeamsChannel and the visibility flags. Save sets AwaitingConfirmation and shows the
 * dialog, and HandleApplyChanges then runs Submit, which updates, deletes or creates the stored
 * setting. Dispose removes the bus subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Text.Json;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Resources;
using valdetor.Teams;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public partial class MicrosoftTeamsSettingsComponent
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; } = null!;

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; } = null!;

        [Inject]
        public required MessageService MessageService { get; set; } = null!;

        [Inject]
        public required ISessionBus SessionBus { get; set; } = null!;

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; } = null!;
        /// <summary>
        /// Holds the id returned by SessionBus.Subscribe. It stays null if initialization fails
        /// before subscribing, and then Dispose skips unsubscribing.
        /// </summary>
        public Guid? Subscription { get; private set; }

        public Guid TenantId { get; private set; }
        /// <summary>
        /// Working copy of the channel list. It starts empty, so the page has a list to render when
        /// nothing is stored or loading fails.
        /// </summary>
        public TeamsTenantSetting ChannelSettings { get; private set; } = new TeamsTenantSetting(); 
        /// <summary>
        /// The channel shown in the editor or delete dialog. It is null when neither dialog is
        /// open.
        /// </summary>
        public TeamsChannelSetting? TeamsChannel { get; set; } = null;
        public bool ConfirmDeleteVisible { get; private set; } = false;
        public bool ChannelEditorDialogVisible { get; private set; } = false;

        public bool EditMode { get; private set; } = false;

        /// <summary>
        /// The stored setting record. Null means nothing is stored, which is how Submit chooses
        /// between creating and updating.
        /// </summary>
        public TenantSetting? TeamsSetting { get; private set; } = null;

        /// <summary>
        /// True only between this component showing its confirmation dialog and the confirmation
        /// arriving. While it is false, confirmation events raised for other dialogs are ignored.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }


        protected override async Task OnInitializedAsync()
        {
            try
            {
                // A confirmation on the session bus runs Submit only after this component asked
                // for it. The Guid is kept so Dispose can unsubscribe.
                Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
                TenantId = ApplicationState.GetCurrentTenantId();
                ChannelSettings = new TeamsTenantSetting();

                // The key "MicrosoftTeams" must match the key Submit uses to delete and create the
                // setting.
                var setting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "MicrosoftTeams");

                if (setting != null)
                {
                    TeamsSetting = setting;
                    var data = setting.GetValueAsString();

                    // A blank stored value, or JSON that deserializes to null, leaves the empty
                    // default list in place.
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        var s = JsonSerializer.Deserialize<TeamsTenantSetting>(data);

                        if (s != null)
                        {
                            ChannelSettings = s;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than shown to the user. The component keeps whatever
                // state was set before the exception.
                MessageService.LogError("Error: Retrieving TenantSettingDefaultSettingKeys.MicrosoftTeams tenant settings", ex);
            }
        }
        private void HandleOnSaveChangesClicked()
        {
            // The flag is set before publishing, so a confirmation delivered during Publish is
            // still accepted.
            AwaitingConfirmation = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = "Microsoft Teams Setting",
                Body = "Are you sure you want to apply these changes?",
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!AwaitingConfirmation)
            {
                return;
            }
            // The flag is cleared before saving, so a repeated confirmation event cannot start a
            // second Submit.
            AwaitingConfirmation = false;
            await Submit();
        }

        private async Task ViewNewChannelEditorDialog()
        {
            TeamsChannel = new TeamsChannelSetting();
            EditMode = false;
            await ShowChannelEditorDialog();
        }

        private async Task ShowChannelEditorDialog()
        {
            ChannelEditorDialogVisible = true;
            await Task.Delay(0);
            // InvokeAsync runs the re-render on the component's dispatcher, so the dialog appears
            // even when this is reached from a bus callback.
            await InvokeAsync(StateHasChanged);
        }

        private async Task CloseChannelEditorDialog()
        {
            ChannelEditorDialogVisible = false;
            // Dropping TeamsChannel discards the dialog's working object. A cancelled edit leaves
            // the list unchanged because EditChannel hands the dialog a copy.
            TeamsChannel = null;
            await Task.Delay(0);
            await InvokeAsync(StateHasChanged);
        }

        private async Task EditChannel(TeamsChannelSetting setting)
        {
            // The with-expression gives the dialog a copy, so the list entry changes only when
            // UpdateChannel copies the fields back.
            TeamsChannel = setting with { };
            EditMode = true;
            await ShowChannelEditorDialog();
        }

        private async Task ConfirmDeleteChannel(TeamsChannelSetting setting)
        {
            // Unlike editing, this keeps the list entry itself so that DeleteChannel can remove it
            // from Channels.
            TeamsChannel = setting;
            ConfirmDeleteVisible = true;
            await Task.Delay(0);
            await InvokeAsync(StateHasChanged);
        }

        private async Task CloseConfirmDelete()
        {
            TeamsChannel = null;
            ConfirmDeleteVisible = false;
            await Task.Delay(0);
            await InvokeAsync(StateHasChanged);
        }

        private async Task DeleteChannel(TeamsChannelSetting setting)
        {
            if (setting != null)
            {
                // Removal happens only in memory. The stored setting changes only when Submit runs
                // after confirmation.
                ChannelSettings.Channels.Remove(setting);
            }

            await CloseConfirmDelete();
        }

        public async Task AddNewChannel(TeamsChannelSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            // Names are compared exactly, so "Ops" and "ops" count as different. On a duplicate,
            // the editor stays open with the user's input.
            if (ChannelSettings.Channels.Any(x => x.Name == setting.Name))
            {
                MessageService.ShowError("A channel with the same name already exist.");
                return;
            }

            ChannelSettings.Channels.Add(setting);
            await CloseChannelEditorDialog();
        }

        public async Task UpdateChannel(TeamsChannelSetting setting)
        {
            try
            {
                if (setting == null)
                {
                    return;
                }

                // Entries are matched by Id. If no entry has that Id, nothing changes, but the
                // dialog still closes.
                var channelSetting = ChannelSettings.Channels.FirstOrDefault(x => x.Id == setting.Id);

                if (channelSetting != null)
                {
                    // The entry being edited is excluded from the check, so saving it under its
                    // own name is allowed.
                    if (ChannelSettings.Channels.Any(x => x.Name == setting.Name && setting.Id != x.Id))
                    {
                        MessageService.ShowError("A channel with the same name already exist.");
                        return;
                    }

                    // Only Webhook and Name are copied back. Any other fields changed on the
                    // dialog's copy are discarded.
                    channelSetting.Webhook = setting.Webhook;
                    channelSetting.Name = setting.Name;
                }

                await CloseChannelEditorDialog();
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to update setting.", ex);
            }
        }

        private async Task Submit()
        {
            try
            {
                // There are four cases. With a stored setting and channels, the JSON is updated.
                // With a stored setting and an empty list, the setting is deleted and TeamsSetting
                // is cleared so the next save creates it again. With no stored setting and
                // channels, a new setting is created. With no stored setting and no channels,
                // nothing is written.
                if (TeamsSetting != null)
                {
                    if (ChannelSettings.Channels.Any())
                    {
                        var json = JsonSerializer.Serialize(ChannelSettings);
                        TeamsSetting.SetValueAsString(json);

                        await TenantSettingsHelper.UpdateTenantSettingAsync(TeamsSetting);
                    }
                    else
                    {
                        await TenantSettingsHelper.DeleteSettingAsync(TenantId, "MicrosoftTeams");
                        TeamsSetting = null;
                    }
                }
                else if (ChannelSettings.Channels.Any())
                {
                    TeamsSetting = new TenantSetting()
                    {
                        Category = "Notification",
                        IsEncrypted = false,
                        SettingDescription = "valdetor tenant Settings for Microsoft Teams channel webhooks.",
                        SettingKey = "MicrosoftTeams",
                        SettingName = "valdetor MicrosoftTeams",
                        TenantId = TenantId
                    };

                    var json = JsonSerializer.Serialize(ChannelSettings);

                    TeamsSetting.SetValueAsString(json);
                    await TenantSettingsHelper.AddTenantSettingAsync(TenantId, TeamsSetting);
                }

                // Success is published after every branch, including the case where nothing was
                // written.
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
                {
                    Message = "You have successfully changed tenant Microsoft Teams settings.",
                });
            }
            catch (Exception ex)
            {
                // Any exception from serializing or storing skips the success event. The in-memory
                // list is kept so the user can retry.
                MessageService.ShowError("Unable to save changes. Please try again.", ex);
            }
        }
        public void Dispose()
        {
            if (Subscription != null)
            {
                // Unsubscribing stops the bus from calling HandleApplyChanges on a disposed
                // component.
                SessionBus.Unsubscribe((Guid)Subscription);
            }
        }
        private string FormatDate(DateTime dateTime)
        {
            // Without application state, the tenant id is null and the culture falls back to
            // "en-US". The "d" format then gives that culture's short date pattern.
            var tenantId = ApplicationState?.GetCurrentTenantId();
            var culture = System.Globalization.CultureInfo.GetCultureInfo(tenantId.HasValue
                ? valdetor.Shared.Helpers.GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
                : "en-US");
            return dateTime.ToString("d", culture);
        }
    }

}
