/*
 * Lists the report packages of the current project, lets administrators upload or delete them, and
 * previews one selected package in an iframe. On first render the page decides upload rights,
 * loads the list, then selects the package named by the route parameter, if any. Upload completion
 * and deletion both reload the list through the same loader. Selection only searches the loaded
 * Packages list, so it has to run after a load. Page-level failures go to HasError and
 * ErrorMessage, while preview failures go to the separate iframe error fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.Api.Dto.ReportPackages;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages.ReportPackages.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DatabaseRepositoryModels = valdetor.DatabaseRepository.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.ReportPackages
{
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(ValdetorLayout))]
    public partial class ReportPackagesPage : ComponentBase
    {
        /// <summary>
        /// Supplies the current tenant, project and administrator flag; every lookup through its
        /// container is null-conditional, so a missing tenant or project gives null rather than an
        /// exception.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ReportPackageService PackageService { get; set; }

        [Inject]
        public required ILogger<ReportPackagesPage> Logger { get; set; }

        /// <summary>
        /// Optional package id that is selected after the first load; if no loaded package has this
        /// id, a preview error is shown instead.
        /// </summary>
        [Parameter]
        public Guid? PackageIdParam { get; set; }

        protected bool IsLoading { get; set; } = false;
        protected bool HasError { get; set; } = false;
        protected string? ErrorMessage { get; set; }
        protected bool IsUploading { get; set; } = false;
        protected bool ShowUploadDialog { get; set; } = false;
        protected bool ShowHtmlUploadDialog { get; set; } = false;
        /// <summary>
        /// Preview errors are kept apart from HasError so a bad selection does not replace the
        /// package list with a page error.
        /// </summary>
        protected bool HasIframeError { get; set; } = false;
        protected string? IframeError { get; set; }
        /// <summary>
        /// Computed once on first render and checked by the upload and delete handlers.
        /// </summary>
        protected bool CanUpload { get; set; } = false;
        protected List<ReportPackageListItemDto> Packages { get; set; } = new();
        /// <summary>
        /// Null means no preview; it is cleared whenever selection fails or the selected package is
        /// deleted.
        /// </summary>
        protected string? IframeSrc { get; set; }
        protected ReportPackageListItemDto? SelectedPackage { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading happens only once, after the first render; later renders return at once.
            if (!firstRender) return;

            try
            {
                IsLoading = true;
                HasError = false;
                ErrorMessage = null;
                // Renders the loading state before the awaited load begins.
                await InvokeAsync(StateHasChanged);

                CanUpload = ResolveCanUpload();

                await LoadPackagesAsync();

                if (PackageIdParam.HasValue)
                {
                    // Runs after LoadPackagesAsync because SelectPackage only searches the freshly
                    // loaded Packages list.
                    SelectPackage(PackageIdParam.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to load report packages in {Component}", nameof(ReportPackagesPage));
                HasError = true;
                ErrorMessage = "Failed to load report packages. Please refresh the page.";
            }
            finally
            {
                // Clears the loading flag and re-renders on success and on failure alike.
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleUploadClickAsync()
        {
            try
            {
                // Non-administrators get no dialog even if this handler is invoked.
                if (!CanUpload) return;
                ShowUploadDialog = true;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to open upload dialog in {Component}", nameof(ReportPackagesPage));
                HasError = true;
                ErrorMessage = "Failed to open upload dialog.";
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleUploadDialogCloseAsync()
        {
            try
            {
                // Only hides the dialog; the list is not reloaded on a plain close.
                ShowUploadDialog = false;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to close upload dialog in {Component}", nameof(ReportPackagesPage));
            }
        }

        private async Task HandleHtmlUploadClickAsync()
        {
            try
            {
                if (!CanUpload) return;
                ShowHtmlUploadDialog = true;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to open HTML upload dialog in {Component}", nameof(ReportPackagesPage));
                HasError = true;
                ErrorMessage = "Failed to open upload dialog.";
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleHtmlUploadDialogCloseAsync()
        {
            try
            {
                ShowHtmlUploadDialog = false;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to close HTML upload dialog in {Component}", nameof(ReportPackagesPage));
            }
        }

        /// <summary>
        /// Receives the created package; the list is reloaded first so the new id is in Packages,
        /// otherwise SelectPackage would report it as not found.
        /// </summary>
        private async Task HandleUploadDialogCompletedAsync(ReportPackageListItemDto created)
        {
            try
            {
                // Both dialogs are closed because this handler serves both upload kinds.
                ShowUploadDialog = false;
                ShowHtmlUploadDialog = false;
                await LoadPackagesAsync();
                SelectPackage(created.PackageId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to refresh after upload in {Component}", nameof(ReportPackagesPage));
                HasError = true;
                ErrorMessage = "Upload completed but the list failed to refresh. Please reload the page.";
            }
            finally
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleSelectAsync(ReportPackageListItemDto pkg)
        {
            try
            {
                // Selection is synchronous, so this re-render is what shows the new iframe source.
                SelectPackage(pkg.PackageId);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to select package in {Component}", nameof(ReportPackagesPage));
                // Selection failures are shown as a preview error, not as a page error.
                HasIframeError = true;
                IframeError = "Failed to load the package preview.";
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleDeleteAsync(ReportPackageListItemDto pkg)
        {
            try
            {
                // Deletion needs administrator rights and a non-empty tenant name; otherwise it
                // returns without a message, though the finally block still re-renders.
                if (!CanUpload) return;
                var tenantName = ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name;
                if (string.IsNullOrEmpty(tenantName)) return;

                var result = await PackageService.DeleteAsync(pkg.PackageId, tenantName);
                if (!result.IsSuccess)
                {
                    HasError = true;
                    // The service's own message is shown when present, with a fixed fallback.
                    ErrorMessage = result.ErrorMessage ?? "Failed to delete package.";
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // The preview is cleared only when the deleted package is the one being shown, so
                // the iframe never points at removed files.
                if (SelectedPackage?.PackageId == pkg.PackageId)
                {
                    SelectedPackage = null;
                    IframeSrc = null;
                }

                // The list is reloaded only after a successful delete.
                await LoadPackagesAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to delete package in {Component}", nameof(ReportPackagesPage));
                HasError = true;
                ErrorMessage = "Failed to delete package.";
            }
            finally
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task LoadPackagesAsync()
        {
            // Without a current project the list becomes empty and the service is not called.
            var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;
            if (!projectId.HasValue)
            {
                Packages = new List<ReportPackageListItemDto>();
                return;
            }

            var entities = await PackageService.GetByProjectIdAsync(projectId.Value);
            // Each repository entity is copied into a list item, keeping the service's order.
            Packages = entities.Select(MapToDto).ToList();
        }

        private void SelectPackage(Guid packageId)
        {
            // Matches by id against the current Packages list only.
            var match = Packages.FirstOrDefault(p => p.PackageId == packageId);
            if (match == null)
            {
                HasIframeError = true;
                IframeError = "The selected package could not be found.";
                SelectedPackage = null;
                IframeSrc = null;
                return;
            }

            // The match stays selected even if the tenant or project check below fails; only the
            // iframe source is withheld.
            SelectedPackage = match;
            HasIframeError = false;
            IframeError = null;

            var tenantId = ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId;
            var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;
            // Both ids are required because the preview path contains them.
            if (!tenantId.HasValue || !projectId.HasValue)
            {
                HasIframeError = true;
                IframeError = "No tenant or project is currently selected.";
                IframeSrc = null;
                return;
            }

            // For example, tenant T, project P, package K and entry point "index.html" give
            // /internal/report-packages/T/P/K/files/index.html, with each Guid in its default
            // hyphenated form and the entry point appended as stored.
            IframeSrc = $"/internal/report-packages/{tenantId}/{projectId}/{match.PackageId}/files/{match.EntryPoint}";
        }

        private bool ResolveCanUpload()
        {
            try
            {
                // Any exception while reading the flag yields false, which turns off upload and
                // delete.
                return ApplicationState.IsAdministrator;
            }
            catch
            {
                return false;
            }
        }

        private static ReportPackageListItemDto MapToDto(DatabaseRepositoryModels.TblReportPackage entity)
        {
            // Copies every field one to one, with no conversion.
            return new ReportPackageListItemDto
            {
                PackageId = entity.PackageId,
                ProjectId = entity.ProjectId,
                Name = entity.Name,
                Description = entity.Description,
                EntryPoint = entity.EntryPoint,
                FileCount = entity.FileCount,
                SizeBytes = entity.SizeBytes,
                OriginalFilename = entity.OriginalFilename,
                UploadedBy = entity.UploadedBy,
                UploadedAt = entity.UploadedAt,
                DateModified = entity.DateModified
            };
        }

        /// <summary>
        /// Converts with 1024 steps and one decimal: 500 gives "500 B", 1536 gives "1.5 KB",
        /// 1048576 gives "1.0 MB"; MB is the largest unit, so 5 GiB shows as "5120.0 MB", and the
        /// decimal separator follows the current culture.
        /// </summary>
        protected static string FormatBytes(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            var kb = bytes / 1024.0;
            if (kb < 1024) return $"{kb:F1} KB";
            var mb = kb / 1024.0;
            return $"{mb:F1} MB";
        }
    }
}
