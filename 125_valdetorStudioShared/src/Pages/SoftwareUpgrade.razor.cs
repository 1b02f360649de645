/*
 * Admins use this Blazor page to check for, download and start a software upgrade. On init it
 * collects other users' sessions and, if asked, a sorted list of versions. After the first render
 * it reads a remote version file to decide whether a newer download exists. The download flow
 * connects Progress<T> handlers that write into static fields and re-render. TriggerUpdate fetches
 * the installer, stores its path in static info and reloads into the updater page. The IsUpdating
 * flag stops a download or a second update from starting while an update runs, and Dispose
 * detaches the progress handlers.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.Configuration;
using valdetor.Installer;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages;

[Layout(typeof(BlankLayout))]
[Authorize(Policy = "TenantAdminPolicy")]
public partial class SoftwareUpgrade : ComponentBase, IDisposable
{
    /// <summary>
    /// Shown until TriggerUpdate or ReportProgress replaces it with the installer download's latest
    /// message.
    /// </summary>
    private string ProgressMessage = "Version upgrade, please wait...";

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Version we are currently having
    /// </summary>
    [SupplyParameterFromQuery]
    public string CurrentVersion { get; set; }

    /// <summary>
    /// Version we will be upgrading to
    /// </summary>
    [SupplyParameterFromQuery]
    public string NewVersion { get; set; }

    /// <summary>
    /// Only an exact true loads the version list; null or false leaves AvailableVersions null.
    /// </summary>
    [SupplyParameterFromQuery]
    public bool? ShowVersions { get; set; }

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required NavigationManager Navigator { get; set; }

    [Inject]
    public required valdetor.Shared.Services.MessageService MessageService { get; set; }

    public List<string> AvailableVersions { get; private set; }

    [Inject]
    public required ServerConnectionService ConnectionService { get; set; }

    public bool VersionSelector { get; set; } = false;

    /// <summary>
    /// Filled on init, overwritten after a download, and added to the updater URL only when not
    /// blank.
    /// </summary>
    public string TargetVersion { get; set; } = null;

    public bool NewVersionAvailable { get; private set; }

    public bool Downloaded { get; private set; }

    public string NewDownloadableVersion { get; private set; }

    public string TargetVersionDisplayText { get; private set; }

    /// <summary>
    /// Static, so these values are shared by every instance of the page in the process and persist
    /// between visits.
    /// </summary>
    public static int CurrentDownloadProgress { get; private set; } = 0;
    public static string CurrentProgress { get; private set; }

    public bool Downloading { get; private set; }

    public bool OnlineUsersVisible { get; private set; }

    public bool ShowUpdateWarning { get; set; } = false;

    public Progress<int> DownloadProgress { get; private set; }

    public Progress<string> StatusProgress { get; private set; }

    /// <summary>
    /// Set before the first await in TriggerUpdate, so a second click or a download request during
    /// an update returns at once.
    /// </summary>
    private bool IsUpdating = false;

    public bool IsOfflineMode => CyraNexStaticInfo.IsOfflineMode;

    protected override async Task OnInitializedAsync()
    {
        // Runs synchronously, before the version list is fetched.
        GetActiveSessions();
        if (ShowVersions == true)
        {
            var versions = await VersionHelper.GetAvailableVersionsMS();
            AvailableVersions = new List<string>();
            // Plain string ordering, so "9.0" sorts above "10.0" because '9' compares after '1'.
            AvailableVersions.AddRange(versions.OrderDescending());
            // Taken from the list as returned, not from the sorted copy, so it need not be the
            // first entry shown.
            TargetVersion = versions.FirstOrDefault();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Update checks are off in offline mode (the offline policy refuses the version URL).
        if (firstRender && !IsOfflineMode)
        {
            //if we are configured for other versions we need to check regarding downloadable versions for the stable version
            var downloadableVersionInfo = await VersionHelper.GetAvailableVersion("https://updates.example/download/Studio/Enterprise/Update/VersionInfo.txt");
            // A blank answer leaves both flags false and skips the re-render.
            if (string.IsNullOrWhiteSpace(downloadableVersionInfo))
            {
                return;
            }
            // A false result from the helper marks a new version as available and keeps its text
            // for the download. A true result marks it as already downloaded.
            if (!DownloadHelper.IsNewCyraNexDownloadAvailable(downloadableVersionInfo))
            {
                NewVersionAvailable = true;
                NewDownloadableVersion = downloadableVersionInfo;
            }
            else
            {
                Downloaded = true;
            }
            // The one-millisecond delay yields before re-rendering; the page uses this pattern
            // wherever it refreshes after changing state.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    private void GetActiveSessions()
    {
        try
        {
            var sessions = ConnectionService.GetAllSessions();
            if (sessions != null)
            {
                // Sorted by tenant, then project, so the next line keeps the first session per
                // email in this order.
                ActiveSessions = sessions.OrderBy(p => p.TenantName).ThenBy(p => p.GetCurrentProjectName()).ToList();
            }
            else
            {
                ActiveSessions = new List<ServerSession>();
            }

            // Drops the current user's own sessions, so only other users are counted. For example,
            // five sessions from the user and two others become one entry per other email.
            ActiveSessions.RemoveAll(x => x.UserEmail == ApplicationState.GetCurrentUserEmail());
            ActiveSessions = ActiveSessions.DistinctBy(x => x.UserEmail).ToList();
        }
        catch (Exception ex)
        {
            // Errors do not stop the page; ActiveSessions keeps whatever value it held when the
            // exception occurred.
            MessageService.ShowError("Unable to get active users.", ex);
        }
    }

    private async Task ShowActiveUsers()
    {
        OnlineUsersVisible = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    public List<ServerSession> ActiveSessions { get; private set; } = new();

    private string GetOnlineUsers()
    {
        if (ActiveSessions != null)
        {
            // Counts distinct emails. For example, three sessions from two emails give "2 User(s)
            // Online"; none gives an empty string.
            var usersOnline = ActiveSessions.DistinctBy(x => x.UserEmail).ToList();
            if (usersOnline.Count > 0)
            {
                return $"{usersOnline.Count} User(s) Online";
            }
        }
        return string.Empty;
    }

    private async Task DownloadLatestVersion()
    {
        try
        {
            if (IsUpdating)
            {
                // if we are updating do not allow download to occur this is to not interfere with running install
                return;
            }

            // Cleared even when there is nothing to download, in which case it stays false.
            Downloaded = false;
            if (!string.IsNullOrWhiteSpace(NewDownloadableVersion))
            {
                Downloading = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // The handlers of a previous download are detached so old Progress instances stop
                // updating the page before new ones replace them.
                if (DownloadProgress != null)
                {
                    DownloadProgress.ProgressChanged -= UpdateDownloadProgress;
                }

                if (StatusProgress != null)
                {
                    StatusProgress.ProgressChanged -= UpdateStatusProgress;
                }

                DownloadProgress = new Progress<int>();
                StatusProgress = new Progress<string>();
                DownloadProgress.ProgressChanged += UpdateDownloadProgress;
                StatusProgress.ProgressChanged += UpdateStatusProgress;

                // Status text and percentage arrive through the two handlers below while this
                // awaits.
                await DownloadHelper.DownloadLatestCyraNexVersionAsync(NewDownloadableVersion,
                    StatusProgress, DownloadProgress);

                #region update-installation-data

                // save the downloaded version as our new version
                TargetVersion = NewDownloadableVersion;

                #endregion update-installation-data

                // Reached only if the download did not throw; on an exception Downloading stays
                // true and the error is shown.
                Downloading = false;
                NewVersionAvailable = false;
                Downloaded = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            MessageService.ShowError("Unable to download latest version.", ex);
        }
    }

    /// <summary>
    /// Stores the reported text in the static field and re-renders.
    /// </summary>
    private void UpdateStatusProgress(object sender, string e)
    {
        CurrentProgress = e;
        StateHasChanged();
    }

    /// <summary>
    /// Stores the reported percentage in the static field and re-renders.
    /// </summary>
    private void UpdateDownloadProgress(object sender, int e)
    {
        CurrentDownloadProgress = e;
        StateHasChanged();
    }

    /// <summary>
    /// Used as the callback for the installer download; each message is shown and also logged.
    /// </summary>
    private void ReportProgress(string message)
    {
        ProgressMessage = message;
        valdetor.SuperLogging.Log.Information(message);
        StateHasChanged();
    }

    private void CloseVersionDialog()
    {
        VersionSelector = false;
    }

    private async Task UpdateTargetVersion(string targetVersion)
    {
        if (!string.IsNullOrWhiteSpace(targetVersion))
        {
            // Blank input is ignored and the previous display text remains.
            TargetVersionDisplayText = VersionHelper.ExtractVersion(targetVersion);
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task NavigateHome()
    {
        // With a project open, the application state chooses the page; otherwise the page goes to
        // the project list.
        if (ApplicationState.HasProject())
        {
            await ApplicationState.NavigateToBestPage();
        }
        else
        {
            Navigator.NavigateTo("projects");
        }
    }

    private async Task TriggerUpdate()
    {
        try
        {
            if (IsUpdating)
            {
                // we are already updating
                return;
            }

            IsUpdating = true;
            ShowUpdateWarning = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // The token is passed to the installer download.
            var cancellationToken = new CancellationTokenSource();
            var Token = cancellationToken.Token;

            ProgressMessage = "Download started.";

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            #region update-installation-data

            // The installer path is kept in static info, where it remains after this page is left.
            CyraNexStaticInfo.UpdateInstallerPath = await InstallerRunHelper.MS_DownloadUpdate(new Progress<string>(ReportProgress), Token);

            #endregion update-installation-data

            // For example, NewVersion=2 and CurrentVersion=1 give
            // "updater?NewVersion=2&CurrentVersion=1", and a non-blank TargetVersion adds a third
            // parameter.
            var updatePageUrl = $"updater?NewVersion={NewVersion}&CurrentVersion={CurrentVersion}";

            if (!string.IsNullOrWhiteSpace(TargetVersion))
            {
                updatePageUrl = $"updater?NewVersion={NewVersion}&CurrentVersion={CurrentVersion}&TargetVersion={TargetVersion}";
            }

            // Passing true forces a full page load instead of in-app routing.
            Navigator.NavigateTo(updatePageUrl, true);
        }
        catch (Exception ex)
        {
            // Resetting the flag lets the user try the update again after an error.
            IsUpdating = false;
            ShowUpdateWarning = false;
            MessageService.LogError("Error updating Valdetor Studio", ex);
            ProgressMessage = "Error updating Valdetor Studio";
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Detaches the handlers of the last download so reports arriving after disposal no longer
    /// reach this component.
    /// </summary>
    public void Dispose()
    {
        if (DownloadProgress != null)
        {
            DownloadProgress.ProgressChanged -= UpdateDownloadProgress;
        }

        if (StatusProgress != null)
        {
            StatusProgress.ProgressChanged -= UpdateStatusProgress;
        }
    }
}
