/*
 * Renders and drives a logo upload panel that edits either the server-wide logo or the current
 * tenant's logo. Which one depends on whether DataSource is a ServerSettingsDataSource. On
 * initialization it builds the allowed extensions from the logo extension enum and loads three
 * logo fields: the server logo, the panel's own logo and the one shown in the preview. An upload
 * checks extension and size, lets the browser shrink raster images, then writes the bytes through
 * ServerSettingsHelper or tenant storage and reads the stored logo back; a delete removes them.
 * After either change it calls ApplicationState.UpdateLogo, publishes an UpdatedLogoEvent,
 * re-renders and raises OnSaveSuccess or OnSaveError.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.Components.Settings;
using valdetor.ComponentBus;
using valdetor.Engine.Storage;
using valdetor.Services;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Resources;
using SettingSources = valdetor.Studio.SettingService.Settings.SettingSource;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Unified logo settings panel that works in both Server and Tenant modes
    /// Server mode: saves to OEM path and uses ApplicationState.UpdateLogo() to trigger default provider
    /// Tenant mode: saves to tenant path and uses ApplicationState.UpdateLogo() to trigger tenant provider
    /// </summary>
    public class UnifiedLogoSettingsPanel : ComponentBase
    {

        /// <summary>
        /// Cascaded from an ancestor and may be absent. Every use goes through ?., so a missing
        /// state skips the tenant lookup and the live logo refresh instead of throwing.
        /// </summary>
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }


        /// <summary>
        /// Resolves the heading, badge and button captions used in BuildRenderTree from
        /// SharedResources keys; the explanatory paragraphs and toast messages are hard-coded
        /// English.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

       /// <summary>
       /// Data source for reading and writing settings (auto-detects Server vs Tenant mode)
       /// </summary>
       [Parameter]
       public ISettingsDataSource DataSource { get; set; }

       /// <summary>
       /// Called when settings are saved successfully
       /// </summary>
       [Parameter]
       public EventCallback<string> OnSaveSuccess { get; set; }

       /// <summary>
       /// Called when an error occurs
       /// </summary>
       [Parameter]
       public EventCallback<string> OnSaveError { get; set; }

       /// <summary>
       /// Called when the user reverts to the server-level default.
       /// </summary>
       [Parameter]
       public EventCallback OnRevertedToDefault { get; set; }

        /// <summary>
        /// Records the exceptions caught in initialization, upload and delete; each of those
        /// catches also shows an error toast, and the upload and delete catches raise OnSaveError
        /// as well.
        /// </summary>
        [Inject] public required ILogger<UnifiedLogoSettingsPanel> Log { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        /// <summary>
        /// Receives an UpdatedLogoEvent after each upload or delete that reaches its notification
        /// step, alongside ApplicationState.UpdateLogo.
        /// </summary>
        [Inject] public required ISessionBus SessionBus { get; set; }
        /// <summary>
        /// Serves the OEM and tenant logo lookups and the OEM save and delete; tenant save and
        /// delete go through TenantStorage instead.
        /// </summary>
        [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }


        /// <summary>
        /// Determines if we're in Server mode (vs Tenant mode)
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        /// <summary>
        /// Determines if we should show inheritance indicator (Tenant mode only)
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        // File upload properties
        private string AcceptableFileTypes { get; set; }
        /// <summary>
        /// Each entry is '.' plus an ELogoImageExtention name, spelled exactly as the enum declares
        /// it. Uploads are matched against it with a case-sensitive Contains after the file's
        /// extension is lowercased.
        /// </summary>
        private List<string> FileTypes { get; set; }
        /// <summary>
        /// Holds a byte count, not megabytes: 5 × 1024 × 1024 = 5,242,880 bytes, which
        /// ConvertBytesToMegabytes turns back into 5 for the warning text.
        /// </summary>
        private long maxFileSizeMB = 5 * 1024 * 1024; // 5 MB

        // Logo state
        private string CurrentLogoSrc { get; set; } // Tenant-level logo (null if should use server logo)
        /// <summary>
        /// Kept apart from CurrentLogoSrc so tenant mode can fall back to it in the preview and
        /// after a tenant logo is removed. A server-mode delete clears it, which also makes
        /// HasServerLogo false.
        /// </summary>
        private string ServerLogoSrc { get; set; } // Server OEM logo (used as fallback/inherited)
        /// <summary>
        /// Feeds the preview image; when it is null or whitespace the preview shows the empty
        /// placeholder instead.
        /// </summary>
        private string DisplayLogoSrc { get; set; } // Logo actually being displayed (tenant or server)

        /// <summary>
        /// Records where the shown logo comes from: Server for the OEM logo, Company for a tenant's
        /// own logo, Null when neither exists.
        /// </summary>
        private SettingSources CurrentSource { get; set; } = SettingSources.Null;
        private bool HasServerLogo => !string.IsNullOrWhiteSpace(ServerLogoSrc);
        /// <summary>
        /// A custom value means the logo belongs to the panel's own level: Server in server mode,
        /// Company in tenant mode. In tenant mode an inherited Server source counts as not custom,
        /// and that is what lets the server-default badge appear.
        /// </summary>
        private bool HasCustomValue => CurrentSource != SettingSources.Null
                                       && (IsServerMode
                                           ? CurrentSource == SettingSources.Server
                                           : CurrentSource == SettingSources.Company);

        /// <summary>
        /// Tenant storage service used for per-tenant logo upload and delete in Tenant mode.
        /// </summary>
        private ITenantStorage TenantStorage { get; set; }


        /// <summary>
        /// Runs synchronously before the first render, so the accept list and logo state are in
        /// place for BuildRenderTree. A failure in either step is logged and shown, and the panel
        /// still renders with whatever was set before the throw.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetAcceptableFileType();
                LoadLogoState();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error initializing UnifiedLogoSettingsPanel");
                MessageService?.ShowError("Unable to update logo. Please try again.", ex);
            }
        }

        private void SetAcceptableFileType()
        {
            FileTypes = new List<string>();
            // Enum.GetNames returns the names in declaration order, so the accept attribute and
            // the unsupported-type warning list the extensions in that order.
            foreach (var fileType in Enum.GetNames<ELogoImageExtention>())
            {
                FileTypes.Add("." + fileType);
            }

            // If the enum had no names, AcceptableFileTypes would stay null and the InputFile
            // would get no accept filter.
            if (FileTypes.Any())
            {
                AcceptableFileTypes = string.Join(",", FileTypes);
            }
        }

        /// <summary>
        /// Fills the three logo fields and CurrentSource. Server mode mirrors the OEM logo into all
        /// of them. Tenant mode prefers the tenant's own logo, then the server logo, then nothing.
        /// For example, no tenant logo but an OEM logo gives CurrentLogoSrc null, DisplayLogoSrc
        /// set to the OEM source and CurrentSource Server: no delete button appears, but the
        /// preview still shows a logo.
        /// </summary>
        private void LoadLogoState()
        {
            // Always load server logo for fallback
            ServerLogoSrc = ServerSettingsHelper.GetOEMLogo();

            if (IsServerMode)
            {
                // Server mode: load OEM logo
                CurrentLogoSrc = ServerLogoSrc;
                DisplayLogoSrc = CurrentLogoSrc;
                CurrentSource = string.IsNullOrWhiteSpace(CurrentLogoSrc)
                    ? SettingSources.Null
                    : SettingSources.Server;
            }
            else
            {
                // Tenant mode: load tenant-specific logo directly from blob storage
                TenantStorage = ValdetorStorageHelper.GetTenantStorage();
                // The tenant name is passed on exactly as returned here, while upload and delete
                // lowercase it first. Without a tenant name, every logo field keeps its default
                // and CurrentSource stays Null.
                var tenantName = ApplicationState?.GetCurrentTenantName();
                if (!string.IsNullOrWhiteSpace(tenantName))
                {
                    var tenantLogo = ServerSettingsHelper.GetTenantLogo(tenantName);
                    if (!string.IsNullOrWhiteSpace(tenantLogo))
                    {
                        // Tenant has custom logo
                        CurrentLogoSrc = tenantLogo;
                        DisplayLogoSrc = tenantLogo;
                        CurrentSource = SettingSources.Company;
                    }
                    else if (HasServerLogo)
                    {
                        // No tenant logo, but server has logo - use it
                        CurrentLogoSrc = null;
                        DisplayLogoSrc = ServerLogoSrc;
                        CurrentSource = SettingSources.Server;
                    }
                    else
                    {
                        // No tenant logo and no server logo
                        CurrentLogoSrc = null;
                        DisplayLogoSrc = null;
                        CurrentSource = SettingSources.Null;
                    }
                }
            }
        }


        /// <summary>
        /// Purple marks a server-level setting and blue a tenant-level one; the result is appended
        /// to the shared pill classes of the header badge.
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            if (IsServerMode)
            {
                return "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200";
            }
            return "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        /// <summary>
        /// Handles a file picked in the hidden InputFile. The steps run in a fixed order: check the
        /// extension, check the size, read the bytes (shrinking raster images), save for the
        /// current mode, read the stored logo back, notify ApplicationState and the session bus,
        /// re-render, then report success. Any exception skips the remaining steps and lands in the
        /// catch.
        /// </summary>
        private async Task HandleOnChange(InputFileChangeEventArgs args)
        {
            try
            {
                if (args?.File != null)
                {
                    var file = args.File;
                    var extension = Path.GetExtension(file.Name).ToLowerInvariant();

                    // If FileTypes were null the comparison would be null == false, which is
                    // false, so the type check would be skipped rather than reject the file.
                    if (FileTypes?.Contains(extension) == false)
                    {
                        MessageService?.ShowWarning($"Unsupported file type. Please upload a logo of the following file type: {string.Join(' ', FileTypes)}");
                        return;
                    }

                    // Checks the original file size before any resizing; a file of exactly
                    // 5,242,880 bytes passes, while one byte more is rejected.
                    if (file.Size > maxFileSizeMB)
                    {
                        MessageService?.ShowWarning($"Unsupported file size. Please upload a logo file no greater than {ConvertBytesToMegabytes(maxFileSizeMB)}MB.");
                        return;
                    }

                    // The stored name is always logo plus the lowercased extension, for example
                    // logo.png.
                    var fileName = "logo" + extension;
                    using var memoryStream = new MemoryStream();

                    // The browser scales a raster image to fit within 500 × 500 pixels, keeping its
                    // aspect ratio, before any bytes are sent. The requested format is the
                    // uploaded file's own content type. An SVG file is kept as uploaded.
                    var resizedImage = extension == ".svg" ? file : await file.RequestImageFileAsync(file.ContentType, 500, 500);
                    // The read is limited to 512,000 bytes; a longer stream makes the read throw,
                    // which ends in the catch with an upload error.
                    using var resizedImageStream = resizedImage.OpenReadStream(maxAllowedSize: 512000);
                    await resizedImageStream.CopyToAsync(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    var imageBytes = memoryStream.ToArray();

                    // Server mode saves and then reads the OEM logo back, so all three fields hold
                    // what the helper now returns rather than anything built from the uploaded
                    // bytes.
                    if (IsServerMode)
                    {
                        // Server mode: save with fixed OEM filename
                        ServerSettingsHelper.SaveOEMLogo(imageBytes, fileName);
                        CurrentLogoSrc = ServerSettingsHelper.GetOEMLogo();
                        ServerLogoSrc = CurrentLogoSrc;
                        DisplayLogoSrc = CurrentLogoSrc;
                        CurrentSource = SettingSources.Server;
                    }
                    else
                    {
                        // Tenant mode: save to tenant-specific storage
                        var tenantName = ApplicationState?.GetCurrentTenantName()?.ToLowerInvariant();
                        // Without a tenant name nothing is saved, yet the notifications and
                        // success message below still run.
                        if (!string.IsNullOrWhiteSpace(tenantName))
                        {
                            await TenantStorage.SaveBytesAsync(tenantName, fileName, imageBytes);

                            // Reload tenant logo from storage
                            CurrentLogoSrc = ServerSettingsHelper.GetTenantLogo(tenantName);
                            DisplayLogoSrc = CurrentLogoSrc;
                            CurrentSource = SettingSources.Company;
                        }
                    }

                    // Trigger real-time update via ValdetorApplicationState
                    ApplicationState?.UpdateLogo();

                    // Also publish UpdatedLogoEvent
                    SessionBus?.Publish(new UpdatedLogoEvent());

                    // Refresh UI
                    await InvokeAsync(StateHasChanged);

                    // "Application" in server mode and "Tenant" otherwise; the same text goes to
                    // the toast and to OnSaveSuccess.
                    var mode = IsServerMode ? "Application" : "Tenant";
                    MessageService?.ShowSuccess($"{mode} logo has been updated.");
                    await OnSaveSuccess.InvokeAsync($"{mode} logo has been updated.");
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error uploading logo");
                MessageService?.ShowError("Error uploading logo.", ex);
                await OnSaveError.InvokeAsync($"Error uploading logo: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the logo of the current mode only; tenant mode then falls back to the already
        /// loaded server logo for the preview. The notification, re-render and success steps run
        /// after the branch, and an exception anywhere goes to the catch and OnSaveError.
        /// </summary>
        private async Task DeleteLogo()
        {
            try
            {
                if (IsServerMode)
                {
                    // Server mode: delete OEM logo
                    ServerSettingsHelper.DeleteOEMLogo();
                    CurrentLogoSrc = null;
                    ServerLogoSrc = null;
                    DisplayLogoSrc = null;
                    CurrentSource = SettingSources.Null;
                }
                else
                {
                    // Tenant mode: delete tenant-specific logo blobs (all possible extensions)
                    var tenantName = ApplicationState?.GetCurrentTenantName()?.ToLowerInvariant();
                    if (!string.IsNullOrWhiteSpace(tenantName))
                    {
                        // Issues one delete per enum name, logo.<name>, because the extension of
                        // the stored tenant file isn't tracked in this component.
                        foreach (var extension in Enum.GetNames(typeof(ELogoImageExtention)))
                        {
                            TenantStorage?.DeleteIfExists(tenantName, $"logo.{extension}");
                        }

                        // Revert to server logo
                        CurrentLogoSrc = null;
                        DisplayLogoSrc = ServerLogoSrc;
                        // The source becomes Server only if an OEM logo was loaded, otherwise
                        // Null, matching the fallback order in LoadLogoState.
                        CurrentSource = HasServerLogo ? SettingSources.Server : SettingSources.Null;
                    }
                }

                // Trigger real-time update
                ApplicationState?.UpdateLogo();
                SessionBus?.Publish(new UpdatedLogoEvent());

                await InvokeAsync(StateHasChanged);

                // The tenant message says the server default is now in use even when HasServerLogo
                // is false and the preview is empty.
                var message = IsServerMode
                    ? "Application logo has been removed."
                    : "Tenant logo has been removed. Now using server default.";
                MessageService?.ShowSuccess(message);
                await OnSaveSuccess.InvokeAsync(message);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error deleting logo");
                MessageService?.ShowError("Unable to update logo. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error deleting logo: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes first and raises OnRevertedToDefault afterwards. DeleteLogo catches its own
        /// errors, so the callback fires even when the delete failed.
        /// </summary>
        private async Task HandleRevertToDefault()
        {
            await DeleteLogo();
            await OnRevertedToDefault.InvokeAsync();
        }

        /// <summary>
        /// Divides by 1024 twice in float, then widens to double: 5,242,880 → 5120 → 5.
        /// </summary>
        private double ConvertBytesToMegabytes(long bytes)
        {
            return (bytes / 1024f) / 1024f;
        }

        /// <summary>
        /// Builds the markup by hand. Each sequence number is a literal tied to its place in this
        /// method, and the conditional blocks keep their own numbers, so the renderer can diff the
        /// badge, delete button and preview branches between renders. The numbers must stay
        /// constants that increase through the code, never computed at run time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header with mode badge
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, IsServerMode ? L["Settings.Logo.ApplicationLogo"].Value : L["Settings.Logo.TenantLogo"].Value);
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(9, IsServerMode ? L["Settings.ServerSetting"].Value : L["Settings.TenantSetting"].Value);
            builder.CloseElement();
            // The green server-default pill appears only in tenant mode, when the data source asks
            // for inheritance indicators and the logo is inherited or absent.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomValue)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(12, L["Settings.ServerDefault"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // About section
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(15, "style", "background-color: #E6E8F7;");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(18, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M1.5 6a2.25 2.25 0 012.25-2.25h16.5A2.25 2.25 0 0122.5 6v12a2.25 2.25 0 01-2.25 2.25H3.75A2.25 2.25 0 011.5 18V6zM3 16.06V18c0 .414.336.75.75.75h16.5A.75.75 0 0021 18v-1.94l-2.69-2.689a1.5 1.5 0 00-2.12 0l-.88.879.97.97a.75.75 0 11-1.06 1.06l-5.16-5.159a1.5 1.5 0 00-2.12 0L3 16.061zm10.125-7.81a1.125 1.125 0 112.25 0 1.125 1.125 0 01-2.25 0z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(19, "h3");
            builder.AddAttribute(20, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(21, L["Settings.Logo.AboutTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2\">Upload a custom logo to brand your application. Supported formats: PNG, JPG, SVG. Recommended dimensions: 200x50 pixels or similar aspect ratio for best results.</p>");
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

            // Logo management card
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(27, "h3");
            builder.AddAttribute(28, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(29, L["Settings.Logo.Management"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(30, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4\">Upload or remove your custom logo.</p>");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.OpenElement(33, "label");
            builder.AddAttribute(34, "class", "tw-inline-flex tw-justify-center tw-items-center tw-mb-0 tw-rounded-lg tw-bg-primary tw-cursor-pointer tw-text-white tw-h-10 tw-text-sm tw-font-medium tw-px-6 tw-space-x-2 hover:tw-bg-primary/90 tw-transition-colors");
            // The label is the visible upload button. Its for value matches the id given to the
            // hidden InputFile below, so clicking it opens the file picker.
            builder.AddAttribute(35, "for", "inputFile");
            builder.AddMarkupContent(36, "<svg fill=\"currentColor\" height=\"18\" viewBox=\"0 0 24 24\" width=\"18\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M0 0h24v24H0z\" fill=\"none\"></path><path d=\"M9 16h6v-6h4l-7-7-7 7h4zm-4 2h14v2H5z\"></path></svg>");
            builder.OpenElement(37, "span");
            builder.AddContent(38, L["Settings.Logo.Upload"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<InputFile>(39);
            // Created with this as the receiver, so the component re-renders after HandleOnChange
            // completes, on top of its own StateHasChanged call.
            builder.AddComponentParameter(40, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleOnChange));
            builder.AddComponentParameter(41, "id", "inputFile");
            builder.AddComponentParameter(42, "class", "tw-hidden");
            // Limits the browser's file dialog to the enum-derived extensions; HandleOnChange
            // still checks the extension itself, since the dialog filter can be bypassed.
            builder.AddComponentParameter(43, "accept", AcceptableFileTypes);
            builder.CloseComponent();
            // Shown only when the panel's own level has a logo. In tenant mode an inherited server
            // logo leaves CurrentLogoSrc null, so no button appears.
            if (!string.IsNullOrWhiteSpace(CurrentLogoSrc))
            {
                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "type", "button");
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteLogo));
                builder.AddAttribute(47, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                // Both modes run the same DeleteLogo action; only the caption differs, delete for
                // the server logo and revert for a tenant logo.
                builder.AddContent(48, IsServerMode ? L["Settings.Logo.DeleteLogo"].Value : L["Settings.RevertToDefault"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Preview card
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(51, "h3");
            builder.AddAttribute(52, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(53, L["Settings.Logo.Preview"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(54, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4\">Preview of your current logo.</p>");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "tw-border tw-border-gray-200 tw-rounded-lg tw-p-8 tw-bg-gray-50 tw-flex tw-items-center tw-justify-center tw-min-h-[200px]");
            // The preview follows DisplayLogoSrc, which can be the inherited server logo, so a
            // tenant without its own logo still sees one here.
            if (string.IsNullOrWhiteSpace(DisplayLogoSrc))
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "tw-text-center tw-text-gray-400");
                builder.AddMarkupContent(59, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-16 tw-h-16 tw-mx-auto tw-mb-3 tw-opacity-50\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 16l4.586-4.586a2 2 0 012.828 0L16 16m-2-2l1.586-1.586a2 2 0 012.828 0L20 14m-6-6h.01M6 20h12a2 2 0 002-2V6a2 2 0 00-2-2H6a2 2 0 00-2 2v12a2 2 0 002 2z\"></path></svg>");
                builder.OpenElement(60, "p");
                builder.AddAttribute(61, "class", "tw-font-medium");
                builder.AddContent(62, L["Settings.Logo.NoLogo"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(63, "<p class=\"tw-text-sm tw-mt-1\">Upload a logo to see it here</p>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(64, "img");
                builder.AddAttribute(65, "class", "tw-max-w-full tw-max-h-64 tw-object-contain");
                // The source string is used as ServerSettingsHelper returned it, with no further
                // check in this component.
                builder.AddAttribute(66, "src", DisplayLogoSrc);
                builder.AddAttribute(67, "alt", "Logo");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
