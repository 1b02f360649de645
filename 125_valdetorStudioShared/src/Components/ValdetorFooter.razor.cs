/*
 * Blazor footer component that shows the server settings, the current tenant name, a latency
 * warning and the disk space state. On init it copies the static server settings and subscribes to
 * two session-bus events. Each event recopies the settings and forces two renders, first with
 * RefreshFooter true, then false. The latency warning is set once after the first render from the
 * cascaded result, and RefreshLatency measures latency again. RefreshDiskSpace writes its result
 * into shared static state.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Types;
using valdetor.Shared.Services;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components
{
    public partial class ValdetorFooter: ComponentBase
    {
        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [CascadingParameter] public required LatencyTest LatencyResult { get; set; }
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        /// <summary>
        /// Ids returned by SessionBus.Subscribe, one for each subscription made in OnInitialized.
        /// </summary>
        public List<Guid> Subscriptions { get; set; } = new List<Guid>();
        public bool ShowLatencyWarning { get; private set; }
        public ServerSettingInfo? ServerSettings { get; private set; }
        public bool RefreshFooter { get; private set; }

        protected override void OnInitialized()
        {
            ServerSettings = CyraNexStaticInfo.ServerSettings;

            // Bus handlers can run outside the renderer's context, so HandleUpdateSettings
            // re-renders through InvokeAsync.
            Subscriptions.Add(SessionBus.Subscribe<ServerSettingsUpdateEvent>(async (x) =>
            {
                await HandleUpdateSettings();
            }));
            
            Subscriptions.Add(SessionBus.Subscribe<TenantLoadedEvent>(async (x) =>
            {
                await HandleUpdateSettings();
            }));
        }

        private async Task HandleUpdateSettings()
        {
            ServerSettings = CyraNexStaticInfo.ServerSettings;

            // Markup bound to RefreshFooter sees it true in one render and false in the next. The
            // 1 ms delays yield so the two renders happen separately.
            RefreshFooter = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            RefreshFooter = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                if (LatencyResult.Latency != null)
                {
                    // The threshold is 225 ms, so 230 ms shows the warning and 225 ms does not. A
                    // null latency leaves the warning off. StateHasChanged is needed because the
                    // state changes after rendering.
                    if (LatencyResult.Latency.Value.TotalMilliseconds > 225)
                    {
                        ShowLatencyWarning = true;
                        this.StateHasChanged();
                    }
                }
            }
        }

        private async Task RefreshLatency()
        {
            var latency = await LatencyResult.GetLatency();
            // Unlike OnAfterRender, this also clears the warning when latency falls to 225 ms or
            // below.
            if (latency.TotalMilliseconds > 225)
            {
                ShowLatencyWarning = true;
            }
            else
            {
                ShowLatencyWarning = false;
            }

            this.StateHasChanged();
        }

        private string GetTenantNameIfLoaded()
        {
            if (this.ApplicationState.ApplicationStateContainer.CurrentTenant != null)
                return this.ApplicationState.GetCurrentTenantDisplayName();

            // When no tenant is loaded, an empty string is returned and no name is shown.
            return string.Empty;
        }

        /// <summary>
        /// Helper method to refresh disk space and update UI
        /// </summary>
        private void RefreshDiskSpace()
        {
            try
            {
                // The result goes into static state that other readers of LowDiskSpace share. A
                // log entry is sent only when space is low.
                CyraNexStaticInfo.LowDiskSpace = Studio.Helpers.DiskSpaceUtility.CheckDiskSpace(CyraNexStaticInfo.LocalStorageDirectory);
                if (CyraNexStaticInfo.LowDiskSpace)
                {
                    ApplicationState.SendEntityGlobalLogSession("Warning", "Site", "Low Disk Space");
                }
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and no re-render is requested.
                MessageService.LogError("Error checking disk space", ex);
            }
        }
    }
}
