/*
 * Listens on the session bus for thumbnail requests, takes a screenshot of a notebook page element
 * or a dashboard through the screenshot service, and stores a full-size copy and a copy resized
 * with 400 through the thumbnail service. It then writes the resized image string onto the
 * notebook or dashboard, saves it through the application state and publishes an update event on
 * the bus. The subscription is made in OnInitialized and removed in Dispose. Exceptions are caught
 * at every level and shown through MessageService instead of being rethrown, so a failed capture
 * never reaches the bus handler.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.Actions;
using valdetor.Engine.Blocks;
using valdetor.Services.Thumbnails;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Enums;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Components
{
    public class ThumbnailGeneratorComponent : ComponentBase, IDisposable
    {
        #region Blazor Component Properties

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        [Inject]
        public CaptureScreenshotService ScreenshotService { get; set; }

        [Inject]
        public ThumbnailService ThumbnailService { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        [Inject]
        public ILogger<ThumbnailGeneratorComponent> Log { get; set; }

        [Inject]
        public ActionLogScopedService ActionLogScoped { get; set; }

        #endregion

        /// <summary>
        /// Tokens returned by SessionBus.Subscribe, kept so Dispose can unsubscribe them; stays
        /// null when no bus was injected at initialization and is reset to null after disposal.
        /// </summary>
        public List<Guid> Subscriptions {get;set;}

        #region Blazor component lifecycle

        protected override void OnInitialized()
        {
            // Without a bus nothing is subscribed, Subscriptions stays null and Dispose then skips
            // its loop.
            if (SessionBus != null)
            {
                Subscriptions = new List<Guid>
                {
                    SessionBus.Subscribe<GenerateAndSaveThumbnailEvent>(async args =>
                    {
                        // Generate catches its own exceptions, so awaiting it here does not let a
                        // thumbnail failure escape into the bus handler.
                        await Generate(args);
                    })
                };
            }
        }

        /// <summary>
        /// Implemented explicitly, so it is only reachable through IDisposable, which is how Blazor
        /// disposes the component; nulling the list at the end makes a second call a no-op.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (SessionBus != null && Subscriptions != null)
            {
                foreach (var subscription in Subscriptions)
                {
                    SessionBus.Unsubscribe(subscription);
                }
                Subscriptions = null;
            }
        }

        #endregion

        #region Public Component Functions

        public async Task Generate(GenerateAndSaveThumbnailEvent args)
        {
            try
            {
                if (args != null)
                {
                    // Dashboard goes to the dashboard path and the seven listed notebook-like
                    // types share the notebook path; any other ThumbnailType value matches no case
                    // and the request is silently ignored.
                    switch (args.ThumbnailType)
                    {
                        case EThumbnailType.Dashboard:
                            await GenerateDashboardThumbanil(args.ContainerId, args.EntityId);
                            break;

                        case EThumbnailType.Notebook:
                        case EThumbnailType.Calculator:
                        case EThumbnailType.Query:
                        case EThumbnailType.QueryTemplate:
                        case EThumbnailType.DashboardTemplate:
                        case EThumbnailType.GraphFormula:
                        case EThumbnailType.Information:
                            // The type is passed on so SaveNotebookThumbnails can apply its
                            // template-specific skip and capture rules.
                            await GenerateNotebookThumbanil(args.ContainerId, args.EntityId, args.ThumbnailType);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to generate thumbnail", exception);
            }
        }

        #endregion

        /// <summary>
        ///     Thumbnails are square.
        /// </summary>
        public int LargeImageSize { get; set; } = 2560;

        /// <summary>
        /// If ApplicationState is null or no dashboard matches entityId, a null dashboard is passed
        /// on and SaveDashboardThumbanils reports it through its own null check.
        /// </summary>
        private async Task GenerateDashboardThumbanil(string containerId, Guid entityId)
        {
            try
            {
                var dashboard = ApplicationState?.GetProjectDashboardById(entityId);
                await SaveDashboardThumbanils(dashboard, containerId);
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to generate thumbnail", exception);
            }
        }

        private async Task GenerateNotebookThumbanil(string containerId, Guid entityId, EThumbnailType thumbnailType = EThumbnailType.Notebook)
        {
            try
            {
                // A null ApplicationState or an unknown entityId yields a null notebook, which
                // SaveNotebookThumbnails reports and stops on.
                var notebook = ApplicationState?.GetNotebookFromProject(entityId);
                await SaveNotebookThumbnails(notebook, containerId, thumbnailType);
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to generate thumbnail", exception);
            }
        }

        /// <summary>
        /// Despite its name this does not throw: it only shows the exception through
        /// MessageService, and nothing happens at all when MessageService is null, so callers must
        /// return themselves after calling it.
        /// </summary>
        private void ThrowError(Exception exception)
        {
            MessageService?.ShowError("Unable to generate thumbnail.", exception);
        }

        public async Task SaveNotebookThumbnails(ValdetorNotebook notebook, string containerId, EThumbnailType thumbnailType)
        {
            try
            {
                // Each guard reports and returns before any screenshot is taken; ApplicationState
                // is required because the tenant name used in the blob paths comes from it.
                if (ScreenshotService == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(ScreenshotService)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }
                if (notebook == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(notebook)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }
                if (ApplicationState == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(ApplicationState)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }
                if (ThumbnailService == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(ThumbnailService)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }
                // A QueryTemplate or DashboardTemplate with no dashboard panels is not captured at all, but subscribers
                // still get a successful update with a null ThumbnailUrl so they stop waiting for
                // an image.
                if (thumbnailType is EThumbnailType.QueryTemplate or EThumbnailType.DashboardTemplate && !(notebook.NotebookDashboard?.DashboardPanels != null && notebook.NotebookDashboard.DashboardPanels.Length > 0))
                {
                    Log?.LogInformation($"Skipping thumbnail generation for empty dashboard. Notebook: {notebook.NotebookId}");
                    SessionBus?.Publish(new NotebookThumbnailUpdateEvent()
                    {
                        NotebookId = notebook.NotebookId,
                        Success = true,
                        ThumbnailUrl = null,
                    });
                    return;
                }
                string imageUrl = null;
                // QueryTemplate and DashboardTemplate are captured with the dashboard capture, the same call dashboards
                // use; every other notebook type captures the page element whose id is
                // containerId.
                if (thumbnailType is EThumbnailType.QueryTemplate or EThumbnailType.DashboardTemplate)
                {
                    imageUrl = await ScreenshotService.GetDashboardAsBase64Image(containerId, LargeImageSize);
                }
                else
                {
                    // screenshot the element on the page that has the id "containerId"
                    imageUrl = await ScreenshotService.GetElementAsBase64Image(containerId, LargeImageSize);
                }

                //this is to give some time for the image to generate.
                await Task.Delay(1000);

                // A null or empty capture result is only logged: nothing is saved, the notebook
                // keeps its old ThumbnailUrl and no update event is sent.
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    // The full-size image is saved first with a null suffix and the resized one
                    // second with "-400", both under the lowercased tenant name; if the first save
                    // throws, the catch below skips the resize, the second save and the notebook
                    // update.
                    await ThumbnailService.SaveThumbnailToBlob(imageUrl, notebook, notebook.Investigation, ApplicationState.GetCurrentTenantName().ToLowerInvariant(), null);

                    // The 400 is passed to ResizeImage as the target size, so a capture requested
                    // at LargeImageSize (2560 by default) is stored a second time at that smaller
                    // size.
                    var smallImage = ScreenshotService.ResizeImage(imageUrl, 400);
                    if (!string.IsNullOrEmpty(smallImage))
                    {
                        await ThumbnailService.SaveThumbnailToBlob(smallImage, notebook, notebook.Investigation, ApplicationState.GetCurrentTenantName().ToLowerInvariant(), "-400");

                        // The notebook is updated only when the resized image is non-empty; if
                        // resizing returns empty, the full-size blob is already stored but the
                        // notebook is not changed and no event is published.
                        SaveNotebook(notebook, smallImage, (int)thumbnailType);
                    }
                }

                else
                {
                    Log?.LogInformation($"Thumbnail generator returned empty image string. {GetType().Name}::{MethodBase.GetCurrentMethod()}");
                }
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to generate thumbnail", exception);
            }
        }

        private void SaveNotebook(ValdetorNotebook notebook, string imageUrl, int thumbnailType)
        {
            try
            {
                // The action is started before the null check so that a null notebook still
                // records a not-successful outcome; when ActionLogScoped is null, actionItem is
                // null and both outcome calls are skipped.
                var actionItem = ActionLogScoped?.StartLogAction("Edit", "UpdateThumbnail", "Notebook");
                if (notebook != null)
                {
                    // The resized base64 string itself, not a blob address, becomes the notebook's
                    // ThumbnailUrl.
                    notebook.ThumbnailUrl = imageUrl;
                    // Save, publish, then mark success: if the save throws, no update event goes
                    // out, the action item never gets an outcome and the error is shown by the
                    // catch below.
                    ApplicationState?.SaveNotebook(notebook);
                    SessionBus?.Publish(new NotebookThumbnailUpdateEvent()
                    {
                        NotebookId = notebook.NotebookId,
                        ThumbnailUrl = imageUrl,
                    });
                    ActionLogScoped?.OutcomeSuccess(actionItem);
                }
                else
                {
                    ActionLogScoped?.OutcomeNotSuccess(actionItem);
                    ThrowError(new ArgumentNullException($"A valid {nameof(notebook)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                }
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to generate thumbnail", exception);
            }
        }

        private async Task SaveDashboardThumbanils(ValdetorDashboard dashboard, string containerId)
        {
            try
            {
                if (ScreenshotService == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(ScreenshotService)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }
                if (dashboard == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(dashboard)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }
                if (ApplicationState == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(ApplicationState)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }
                if (ThumbnailService == null)
                {
                    ThrowError(new ArgumentNullException($"A valid {nameof(ThumbnailService)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                    return;
                }

                // Dashboards always use the dashboard capture at LargeImageSize, regardless of the
                // element type behind containerId.
                var imageUrl = await ScreenshotService.GetDashboardAsBase64Image(containerId, LargeImageSize);

                // A fixed one-second pause after the capture call has returned and before its
                // result is checked or saved.
                await Task.Delay(1000);  //this is to give some time for the image to generate.

                if (!string.IsNullOrEmpty(imageUrl))
                {
                    // Dashboard blobs are keyed by DashboardId alone, whereas notebook blobs are
                    // saved from the notebook and its Investigation; the null and "-400" suffixes
                    // keep the two sizes apart.
                    await ThumbnailService.SaveDashboardThumbnailToBlob(imageUrl, dashboard.DashboardId, ApplicationState.GetCurrentTenantName().ToLowerInvariant(), null);

                    var smallImage = ScreenshotService.ResizeImage(imageUrl, 400);
                    if (!string.IsNullOrEmpty(smallImage))
                    {
                        await ThumbnailService.SaveDashboardThumbnailToBlob(smallImage, dashboard.DashboardId, ApplicationState.GetCurrentTenantName().ToLowerInvariant(), "-400");

                        // Reached only when both the full-size and the resized image are
                        // non-empty, mirroring the notebook path.
                        SaveDashboard(dashboard, smallImage);
                    }
                }
                else
                {
                    Log?.LogInformation($"Thumbnail generator returned empty image string. {GetType().Name}::{MethodBase.GetCurrentMethod()}");
                }
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to generate thumbnail", exception);
            }
        }

        private void SaveDashboard(ValdetorDashboard dashboard, string imageUrl)
        {
            try
            {
                // Started before the null check for the same reason as in SaveNotebook, so a null
                // dashboard is logged as not successful.
                var actionItem = ActionLogScoped?.StartLogAction("Edit", "UpdateThumbnail", "Dashboard");
                if (dashboard != null)
                {
                    dashboard.ThumbnailUrl = imageUrl;
                    // The dashboard is saved together with its panels before the event is
                    // published, so listeners handling DashboardThumbnailUpdateEvent see the
                    // stored state.
                    ApplicationState?.SaveDashboardAndPanels(dashboard, false);
                    // ThumbnailUrl in the event is read back from the dashboard, which was just
                    // set to the resized image string.
                    SessionBus?.Publish(new DashboardThumbnailUpdateEvent()
                    {
                        DashboardId = dashboard.DashboardId,
                        ThumbnailUrl = dashboard.ThumbnailUrl,
                    });
                    ActionLogScoped?.OutcomeSuccess(actionItem);
                }
                else
                {
                    ActionLogScoped?.OutcomeNotSuccess(actionItem);
                    ThrowError(new ArgumentNullException($"A valid {nameof(dashboard)} is required to execute {GetType().Name}::{MethodBase.GetCurrentMethod()}."));
                }
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to generate thumbnail", exception);
            }
        }
    }
}
