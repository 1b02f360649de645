/*
 * Shows a modal about-dialog with product, database, connection, screen, browser, tenant and
 * project details, plus buttons that copy identifiers to the clipboard. OnInitialized reads the
 * database version before the first render. OnAfterRenderAsync then fetches screen data through JS
 * interop once and forces a second render, so the screen fields start out blank. BuildRenderTree
 * builds the dialog shell in code from header, body (BuildBody) and footer fragments, and binds
 * the copy handlers as event callbacks inside them. Tenant and project values are read from the
 * cascaded application state on each render and again when a copy is clicked.
 */
using valdetor.Shared.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Super.Components;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Toast;
using valdetor.Studio.Shared.Resources;
using valdetor.DatabaseRepository;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Builds its whole UI in C# through RenderTreeBuilder with literal sequence numbers rather
    /// than markup. The numbers run from 0 in BuildRenderTree through the body (16–203) and footer
    /// (204–220), so each frame in the dialog has a distinct, ascending number.
    /// </summary>
    public class CyraNexInfoDialog : ComponentBase
    {
        /// <summary>
        /// Reference for the application state.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// The latency result.
        /// </summary>
        [CascadingParameter]
        public required LatencyTest LatencyResult { get; set; }

        /// <summary>
        /// Callback to close the dialog.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// JS runtime.
        /// </summary>
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Data about the current browser.
        /// </summary>
        [Inject]
        public required valdetor.Super.Components.SharedComponentData ComponentData { get; set; }

        /// <summary>
        /// Clipboard service for copy action.
        /// </summary>
        [Inject]
        public ClipboardService? Clipboard { get; set; }

        /// <summary>
        /// Message service to display toast notifications.
        /// </summary>
        [Inject]
        public MessageService? MessageService { get; set; }

        /// <summary>
        /// Localizer for translations.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Navigation manager to detect base URL.
        /// </summary>
        [Inject]
        public required NavigationManager Navigation { get; set; }

        /// <summary>
        /// The size of the windows - screen.
        /// </summary>
        public ScreenInfo? ScreenInformation { get; private set; }

        /// <summary>
        /// Current database version number read from schema
        /// </summary>
        public int? DatabaseVersion { get; private set; }

        /// <summary>
        /// Runs once before the first render, so DatabaseVersion is already set when BuildBody
        /// first draws it. The lookup is synchronous, so initialization waits until it returns.
        /// </summary>
        protected override void OnInitialized()
        {
            // The (string?)null cast selects the constructor overload that takes a string. The
            // database object is used only to obtain a connection string and is not stored on the
            // component.
            valdetor.DatabaseRepository.Implementation.ValdetorDatabase database = new valdetor.DatabaseRepository.Implementation.ValdetorDatabase((string?)null);
            // The version helper is given that connection string. A null result leaves the
            // database version cell empty, because BuildBody boxes it as object? before rendering.
            this.DatabaseVersion = valdetor.DatabaseRepository.DatabaseUpgrade.SqlServerScriptHelper.GetVersion(database.GetConnectionString());
        }


        /// <summary>
        /// Screen data lives in the browser, so it is read here after the first render, when JS
        /// interop can be called. It is read only once; later renders reuse the stored value.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // since we are using global state, it is not best practice to use OnAfterRenderAsync see: https://learn.microsoft.com/en-gb/aspnet/core/blazor/components/lifecycle?view=aspnetcore
            // however since we need window.Screen.Width information we need to call JS, hence we read it here
            if (firstRender)
            {
                // Calls the JS function by this exact name and deserializes its result into
                // ScreenInfo. Until this returns, ScreenInformation is null, so the first render
                // shows an empty width and height and a zoom of zero.
                this.ScreenInformation = await this.JSRuntime.InvokeAsync<ScreenInfo>("getBroswerInfo");
                // Setting a property inside OnAfterRenderAsync does not re-render by itself.
                // Without this call the screen fields would stay blank until some other event
                // redrew the dialog. InvokeAsync runs StateHasChanged on the renderer's
                // dispatcher.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Copies tenant ID to clipboard with toast notification
        /// </summary>
        private async Task CopyTenantId()
        {
            // Any exception from reading state or writing the clipboard is caught here and turned
            // into a localized error message, so a failed copy does not escape the click handler.
            try
            {
                // The null-conditional chain yields null when the state, its container or the
                // current tenant is missing, and the guard below then skips the copy.
                var tenantIdStr = ApplicationState?.ApplicationStateContainer?.CurrentTenant?.TenantId.ToString();
                // With no tenant or no injected Clipboard the method does nothing: no copy, no
                // toast, no error.
                if (!string.IsNullOrEmpty(tenantIdStr) && Clipboard != null)
                {
                    // The success toast below is shown only after this write completes. If the
                    // write throws, control jumps to the catch and only the error message appears.
                    await Clipboard.WriteTextAsync(tenantIdStr);
                    MessageService?.ShowToast(new ToastMessage
                    {
                        Content = L["About.TenantIdCopied"],
                        Type = EToastType.Success,
                        Timeout = 3000
                    });
                }
            }
            catch
            {
                // If MessageService is also null, a failure produces no visible feedback.
                MessageService?.ShowError(L["About.CopyTenantIdError"]);
            }
        }

        /// <summary>
        /// Copies tenant name to clipboard with toast notification
        /// </summary>
        private async Task CopyTenantName()
        {
            try
            {
                // Same pattern as the tenant ID copy. A null or empty name is treated like a
                // missing tenant, and nothing is copied.
                var tenantName = ApplicationState?.ApplicationStateContainer?.CurrentTenant?.Name;
                if (!string.IsNullOrEmpty(tenantName) && Clipboard != null)
                {
                    // Copies the raw tenant name, not the display name shown in the row above it.
                    await Clipboard.WriteTextAsync(tenantName);
                    MessageService?.ShowToast(new ToastMessage
                    {
                        Content = L["About.TenantNameCopied"],
                        Type = EToastType.Success,
                        Timeout = 3000
                    });
                }
            }
            catch
            {
                // Uses its own localized error key, so each copy action reports its failure
                // separately.
                MessageService?.ShowError(L["About.CopyTenantNameError"]);
            }
        }

        /// <summary>
        /// Copies project ID to clipboard with toast notification
        /// </summary>
        private async Task CopyProjectId()
        {
            try
            {
                // The project ID is converted to text as is. The button that calls this is only
                // rendered for a project ID that has a value other than Guid.Empty.
                var projectIdStr = ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId.ToString();
                if (!string.IsNullOrEmpty(projectIdStr) && Clipboard != null)
                {
                    // As with the other copies, the toast follows only a completed write.
                    await Clipboard.WriteTextAsync(projectIdStr);
                    MessageService?.ShowToast(new ToastMessage
                    {
                        Content = L["About.ProjectIdCopied"],
                        Type = EToastType.Success,
                        Timeout = 3000
                    });
                }
            }
            catch
            {
                // Reached on any exception from the chain above or from the clipboard write.
                MessageService?.ShowError(L["About.CopyProjectIdError"]);
            }
        }

        /// <summary>
        /// Copies all API related info (tenant ID, project ID, base URL) to clipboard
        /// </summary>
        private async Task CopyAllForApi()
        {
            // Unlike the single-value copies, this copies whenever Clipboard is present, even with
            // no tenant or project open.
            try
            {
                if (Clipboard != null)
                {
                    // A missing tenant becomes an empty string, so the first line still appears,
                    // as a bare "Tenant ID: " label.
                    var tenantId = ApplicationState?.ApplicationStateContainer?.CurrentTenant?.TenantId.ToString() ?? string.Empty;
                    // Left nullable so the check below can drop the project line entirely.
                    var projectId = ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId;
                    // NavigationManager.BaseUri is the app's absolute base address and ends with a
                    // slash.
                    var baseUrl = Navigation.BaseUri;

                    // Lines are collected in a fixed order: tenant, then optional project, then
                    // base URL. With a tenant and an open project the result has three lines; with
                    // no project only the tenant and base URL lines remain.
                    var clipboardText = new System.Collections.Generic.List<string>
                    {
                        $"Tenant ID: {tenantId}"
                    };

                    // Uses the same condition BuildBody uses to show the project rows, so the
                    // copied text matches what the dialog displays.
                    if (projectId.HasValue && projectId != Guid.Empty)
                    {
                        clipboardText.Add($"Project ID: {projectId}");
                    }

                    clipboardText.Add($"Base URL: {baseUrl}");

                    // Joined with Environment.NewLine of the process running the component, with
                    // no trailing newline after the base URL.
                    var fullText = string.Join(Environment.NewLine, clipboardText);
                    // If this write throws, no toast is shown and the catch below reports the
                    // error.
                    await Clipboard.WriteTextAsync(fullText);

                    // The success toast reuses the same shape as the single copies, with its own
                    // localized text.
                    MessageService?.ShowToast(new ToastMessage
                    {
                        Content = L["About.AllCopiedForApi"],
                        Type = EToastType.Success,
                        Timeout = 3000
                    });
                }
            }
            catch
            {
                // Covers failures in any of the steps above, including the clipboard write.
                MessageService?.ShowError(L["About.CopyAllForApiError"]);
            }
        }

        /// <summary>
        /// Emits one SuperDialog whose Header, Body and Footer parameters are RenderFragments. The
        /// diff matches frames across renders by sequence number, so the numbers should stay fixed
        /// literals and stay distinct when markup is added.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            // Always passed as true: the dialog has no hidden state of its own, so the parent
            // removes it by no longer rendering this component.
            builder.AddComponentParameter(1, "IsDialogShown", true);
            // The dialog's own close event is forwarded to OnClose, with EventCallback.Empty
            // passed as the argument object.
            builder.AddComponentParameter(2, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(EventCallback.Empty)));
            // With the built-in close button hidden, the footer Close button is the visible way to
            // close the dialog.
            builder.AddComponentParameter(3, "HideCloseButton", true);
            builder.AddComponentParameter(4, "MaxWidth", "600px");
            builder.AddComponentParameter(5, "MaxHeight", "90vh");
            // Header fragment: an icon, the localized title, a space, then the product display
            // name, all inside one flex row.
            builder.AddAttribute(6, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(7, "div");
                header.AddAttribute(8, "class", "tw-flex tw-items-center tw-space-x-3");
                // Raw markup is inserted unescaped; the trailing whitespace keeps the spacing
                // between the icon and the title text.
                header.AddMarkupContent(9, "<i class=\"fas fa-info-circle tw-text-2xl\" style=\"color: #5B6BD9;\"></i>\r\n            ");
                header.OpenElement(10, "div");
                header.AddAttribute(11, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
                header.AddContent(12, L["About.Title"].Value);
                header.AddContent(13, " ");
                // The product name comes from the static server settings, the same source used in
                // the product card.
                header.AddContent(14, CyraNexStaticInfo.ServerSettings.ProductDisplayName);
                header.CloseElement();
                header.CloseElement();
            }));
            // The body is drawn by BuildBody, which uses sequence numbers 16 through 203.
            builder.AddAttribute(15, "Body", (RenderFragment)BuildBody);
            // Footer numbering resumes at 204, after the highest body number, so the footer and
            // body never share a sequence number.
            builder.AddAttribute(204, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(205, "div");
                footer.AddAttribute(206, "class", "tw-flex tw-justify-end tw-items-center tw-w-full tw-px-6 tw-pb-4 tw-space-x-2");

                footer.OpenComponent<SuperButton>(207);
                // Bound through EventCallback.Factory with this component as receiver, so Blazor
                // re-renders this component after the async copy finishes.
                footer.AddComponentParameter(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAllForApi));
                // Passes ButtonStyle's default value explicitly for both footer buttons.
                footer.AddComponentParameter(209, "ButtonStyle", default(ButtonStyle));
                footer.AddComponentParameter(210, "ButtonClassColor", "success");
                footer.AddAttribute(211, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(212, "<i class=\"fas fa-copy tw-mr-2\"></i>");
                    content.AddContent(213, L["About.CopyAllForApi"].Value);
                }));
                footer.CloseComponent();

                // Whitespace text between the two buttons, kept as a separate markup frame.
                footer.AddMarkupContent(214, "\r\n            ");

                footer.OpenComponent<SuperButton>(215);
                // Raises OnClose just like the dialog's close event, so both paths leave closing
                // to the parent.
                footer.AddComponentParameter(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync(EventCallback.Empty)));
                footer.AddComponentParameter(217, "ButtonStyle", default(ButtonStyle));
                footer.AddComponentParameter(218, "ButtonClassColor", "primary");
                footer.AddAttribute(219, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(220, L["Common.Close"].Value);
                }));
                footer.CloseComponent();

                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the body of the dialog with product, system, tenant and project information.
        /// </summary>
        private void BuildBody(RenderTreeBuilder body)
        {
            // Outer column for all cards; tw-overflow-y-auto lets it scroll vertically when the
            // content is taller than the space the dialog allows.
            body.OpenElement(16, "div");
            body.AddAttribute(17, "class", "tw-flex tw-flex-col tw-space-y-4 tw-p-6 tw-overflow-y-auto");

            // product information
            body.OpenElement(18, "div");
            // Product card: name, version and database version as label/value rows. Each row is a
            // flex line with the localized label on the left and the value on the right.
            body.AddAttribute(19, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-4 tw-border tw-border-gray-200");
            body.OpenElement(20, "h3");
            body.AddAttribute(21, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-3");
            body.AddContent(22, L["About.ProductInfo"].Value);
            body.CloseElement();
            body.AddMarkupContent(23, "\r\n                ");
            body.OpenElement(24, "div");
            body.AddAttribute(25, "class", "tw-grid tw-grid-cols-1 tw-gap-3");

            body.OpenElement(26, "div");
            body.AddAttribute(27, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(28, "span");
            body.AddAttribute(29, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(30, L["About.ProductName"].Value);
            body.CloseElement();
            body.AddMarkupContent(31, "\r\n                        ");
            body.OpenElement(32, "span");
            body.AddAttribute(33, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // Same static product name as in the header.
            body.AddContent(34, CyraNexStaticInfo.ServerSettings.ProductDisplayName);
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(35, "\r\n                    ");

            body.OpenElement(36, "div");
            body.AddAttribute(37, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(38, "span");
            body.AddAttribute(39, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(40, L["About.ProductVersion"].Value);
            body.CloseElement();
            body.AddMarkupContent(41, "\r\n                        ");
            body.OpenElement(42, "span");
            body.AddAttribute(43, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // Product version comes from static info, not from the database.
            body.AddContent(44, CyraNexStaticInfo.ProductVersion);
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(45, "\r\n                    ");

            body.OpenElement(46, "div");
            body.AddAttribute(47, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(48, "span");
            body.AddAttribute(49, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(50, L["About.DatabaseVersion"].Value);
            body.CloseElement();
            body.AddMarkupContent(51, "\r\n                        ");
            body.OpenElement(52, "span");
            body.AddAttribute(53, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // Boxed as object? so a null version renders as empty text instead of failing or
            // showing a default number.
            body.AddContent(54, (object?)DatabaseVersion);
            body.CloseElement();
            body.CloseElement();

            // Closes the grid and then the product card. The number of CloseElement calls must
            // match the OpenElement calls above, or later sections end up nested inside this card.
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(55, "\r\n\r\n            ");

            // system information
            body.OpenElement(56, "div");
            // System card: connection latency, screen resolution, zoom and browser language.
            body.AddAttribute(57, "class", "tw-bg-white tw-rounded-lg tw-p-4 tw-border tw-border-gray-200");
            body.OpenElement(58, "h3");
            body.AddAttribute(59, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-3");
            body.AddContent(60, L["About.SystemInfo"].Value);
            body.CloseElement();
            body.AddMarkupContent(61, "\r\n                ");
            body.OpenElement(62, "div");
            body.AddAttribute(63, "class", "tw-grid tw-grid-cols-1 tw-gap-3");

            body.OpenElement(64, "div");
            body.AddAttribute(65, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(66, "span");
            body.AddAttribute(67, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(68, L["About.ConnectionStatus"].Value);
            body.CloseElement();
            body.AddMarkupContent(69, "\r\n                        ");
            body.OpenElement(70, "div");
            body.AddAttribute(71, "class", "tw-flex tw-items-center tw-space-x-2");
            // A null Latency becomes TimeSpan.Zero, which is 0 ms and falls into the best band
            // below.
            double latencyMs = LatencyResult.Latency.GetValueOrDefault().TotalMilliseconds;
            // Bands: under 100 ms is green, 100 up to but not including 500 is yellow, 500 and
            // above is red. For example, 250 ms gives yellow.
            string statusColor = latencyMs < 100 ? "green" : latencyMs < 500 ? "yellow" : "red";
            // Uses the same thresholds as the color, so the two must be changed together: 250 ms
            // gives "Good", 40 ms "Excellent", 700 ms "Poor".
            string statusText = latencyMs < 100 ? "Excellent" : latencyMs < 500 ? "Good" : "Poor";
            body.OpenElement(72, "span");
            // The color name is spliced into the class names; 250 ms yields tw-bg-yellow-100 and
            // tw-text-yellow-800.
            body.AddAttribute(73, "class", $"tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full tw-bg-{statusColor}-100 tw-text-{statusColor}-800");
            body.AddContent(74, statusText);
            body.CloseElement();
            body.AddMarkupContent(75, "\r\n                            ");
            body.OpenElement(76, "span");
            body.AddAttribute(77, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // The double is rendered with current-culture formatting and no rounding, so
            // fractional milliseconds appear in full.
            body.AddContent(78, (object)latencyMs);
            body.AddContent(79, " ms");
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(80, "\r\n                    ");

            body.OpenElement(81, "div");
            body.AddAttribute(82, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(83, "span");
            body.AddAttribute(84, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(85, L["About.ScreenResolution"].Value);
            body.CloseElement();
            body.AddMarkupContent(86, "\r\n                        ");
            body.OpenElement(87, "span");
            body.AddAttribute(88, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // Width and height stay null until the after-render JS call returns, so at first the
            // row shows only " x ".
            body.AddContent(89, (object?)ScreenInformation?.Width);
            body.AddContent(90, " x ");
            body.AddContent(91, (object?)ScreenInformation?.Height);
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(92, "\r\n                    ");

            body.OpenElement(93, "div");
            body.AddAttribute(94, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(95, "span");
            body.AddAttribute(96, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(97, L["About.BrowserZoom"].Value);
            body.CloseElement();
            body.AddMarkupContent(98, "\r\n                        ");
            body.OpenElement(99, "span");
            body.AddAttribute(100, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // The "P" format multiplies by 100 and applies culture rules. In en-US a zoom of 1.25
            // becomes "125.00%", and a missing value becomes "0.00%".
            body.AddContent(101, (ScreenInformation?.Zoom ?? 0d).ToString("P"));
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(102, "\r\n                    ");

            body.OpenElement(103, "div");
            body.AddAttribute(104, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(105, "span");
            body.AddAttribute(106, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(107, L["About.BrowserLanguage"].Value);
            body.CloseElement();
            body.AddMarkupContent(108, "\r\n                        ");
            body.OpenElement(109, "span");
            body.AddAttribute(110, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // Shows ComponentData.BrowserLocal exactly as the injected data holds it.
            body.AddContent(111, ComponentData.BrowserLocal);
            body.CloseElement();
            body.CloseElement();

            // Closes the system grid and card, in that order.
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(112, "\r\n\r\n            ");

            // tenant information
            body.OpenElement(113, "div");
            // Tenant card. It also holds the project rows further down when a project is open.
            body.AddAttribute(114, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-4 tw-border tw-border-gray-200");
            body.OpenElement(115, "h3");
            body.AddAttribute(116, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-3");
            body.AddContent(117, L["About.TenantInfo"].Value);
            body.CloseElement();
            body.AddMarkupContent(118, "\r\n                    ");
            body.OpenElement(119, "div");
            body.AddAttribute(120, "class", "tw-space-y-3");

            body.OpenElement(121, "div");
            body.AddAttribute(122, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(123, "span");
            body.AddAttribute(124, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(125, L["About.DisplayName"].Value);
            body.CloseElement();
            body.AddMarkupContent(126, "\r\n                            ");
            body.OpenElement(127, "span");
            body.AddAttribute(128, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // A null anywhere in the chain renders as empty text rather than throwing.
            body.AddContent(129, ApplicationState?.ApplicationStateContainer?.CurrentTenant?.DisplayName);
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(130, "\r\n\r\n                        ");

            body.OpenElement(131, "div");
            body.AddAttribute(132, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(133, "span");
            body.AddAttribute(134, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(135, L["About.TenantName"].Value);
            body.CloseElement();
            body.AddMarkupContent(136, "\r\n                            ");
            body.OpenElement(137, "div");
            body.AddAttribute(138, "class", "tw-flex tw-items-center tw-space-x-2");
            body.OpenElement(139, "span");
            body.AddAttribute(140, "class", "tw-text-base tw-font-medium tw-text-gray-900");
            // Shows the same tenant name that CopyTenantName copies.
            body.AddContent(141, ApplicationState?.ApplicationStateContainer?.CurrentTenant?.Name);
            body.CloseElement();
            body.AddMarkupContent(142, "\r\n                                ");
            body.OpenElement(143, "button");
            // The copy handler is bound with this component as receiver, so the component
            // re-renders after the copy and its toast.
            body.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyTenantName));
            body.AddAttribute(145, "class", "tw-inline-flex tw-items-center tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded tw-transition-colors tw-duration-200");
            body.AddAttribute(146, "style", "color: #5B6BD9; background-color: #E6E8F7; border: 1px solid #5B6BD9;");
            // Hover colors are swapped by inline browser event attributes, not C# handlers, so
            // hovering causes no round trip and no re-render.
            body.AddAttribute(147, "onmouseover", "this.style.backgroundColor='#5B6BD9'; this.style.color='white';");
            body.AddAttribute(148, "onmouseout", "this.style.backgroundColor='#E6E8F7'; this.style.color='#5B6BD9';");
            body.AddAttribute(149, "title", L["About.CopyTenantName"].Value);
            // Icon-only button content; the localized title attribute supplies the tooltip text.
            body.AddMarkupContent(150, "<i class=\"fas fa-copy tw-text-xs\"></i>");
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(151, "\r\n\r\n                        ");

            body.OpenElement(152, "div");
            body.AddAttribute(153, "class", "tw-flex tw-justify-between tw-items-center");
            body.OpenElement(154, "span");
            body.AddAttribute(155, "class", "tw-text-sm tw-text-gray-600");
            body.AddContent(156, L["About.TenantId"].Value);
            body.CloseElement();
            body.AddMarkupContent(157, "\r\n                            ");
            body.OpenElement(158, "div");
            body.AddAttribute(159, "class", "tw-flex tw-items-center tw-space-x-2");
            body.OpenElement(160, "span");
            body.AddAttribute(161, "class", "tw-font-mono tw-text-sm tw-text-gray-900");
            // Boxed as object? so a missing tenant renders as empty text. A present ID is shown in
            // its default string form, matching what CopyTenantId copies.
            body.AddContent(162, (object?)ApplicationState?.ApplicationStateContainer?.CurrentTenant?.TenantId);
            body.CloseElement();
            body.AddMarkupContent(163, "\r\n                                ");
            body.OpenElement(164, "button");
            // Same button pattern as the tenant name copy, bound to CopyTenantId.
            body.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyTenantId));
            body.AddAttribute(166, "class", "tw-inline-flex tw-items-center tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded tw-transition-colors tw-duration-200");
            body.AddAttribute(167, "style", "color: #5B6BD9; background-color: #E6E8F7; border: 1px solid #5B6BD9;");
            body.AddAttribute(168, "onmouseover", "this.style.backgroundColor='#5B6BD9'; this.style.color='white';");
            body.AddAttribute(169, "onmouseout", "this.style.backgroundColor='#E6E8F7'; this.style.color='#5B6BD9';");
            body.AddAttribute(170, "title", L["About.CopyTenantId"].Value);
            body.AddMarkupContent(171, "<i class=\"fas fa-copy tw-text-xs\"></i>");
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();

            // project information, only when a project is open
            var projectId = ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId;
            // Project rows render only for a project ID that has a value other than Guid.Empty.
            // Their sequence numbers (172–203) are the same whether or not the block is emitted,
            // which lets the diff insert or remove the block cleanly.
            if (projectId.HasValue && projectId != Guid.Empty)
            {
                body.OpenElement(172, "div");
                // The top border separates the project rows from the tenant rows inside the same
                // card.
                body.AddAttribute(173, "class", "tw-pt-3 tw-mt-3 tw-border-t tw-border-gray-300");

                body.OpenElement(174, "div");
                body.AddAttribute(175, "class", "tw-flex tw-justify-between tw-items-center tw-mb-3");
                body.OpenElement(176, "span");
                body.AddAttribute(177, "class", "tw-text-sm tw-text-gray-600");
                body.AddContent(178, L["About.ProjectName"].Value);
                body.CloseElement();
                body.AddMarkupContent(179, "\r\n                                    ");
                body.OpenElement(180, "span");
                body.AddAttribute(181, "class", "tw-text-base tw-font-medium tw-text-gray-900");
                // A null project name renders as empty text.
                body.AddContent(182, ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectName);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(183, "\r\n\r\n                                ");

                body.OpenElement(184, "div");
                body.AddAttribute(185, "class", "tw-flex tw-justify-between tw-items-center");
                body.OpenElement(186, "span");
                body.AddAttribute(187, "class", "tw-text-sm tw-text-gray-600");
                body.AddContent(188, L["About.ProjectId"].Value);
                body.CloseElement();
                body.AddMarkupContent(189, "\r\n                                    ");
                body.OpenElement(190, "div");
                body.AddAttribute(191, "class", "tw-flex tw-items-center tw-space-x-2");
                body.OpenElement(192, "span");
                body.AddAttribute(193, "class", "tw-font-mono tw-text-sm tw-text-gray-900");
                // Shows the project ID in the same default string form that CopyProjectId copies.
                body.AddContent(194, (object?)ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId);
                body.CloseElement();
                body.AddMarkupContent(195, "\r\n                                        ");
                body.OpenElement(196, "button");
                // Because this button exists only inside the guarded block, CopyProjectId is only
                // reachable when a project ID is set.
                body.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyProjectId));
                body.AddAttribute(198, "class", "tw-inline-flex tw-items-center tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded tw-transition-colors tw-duration-200");
                body.AddAttribute(199, "style", "color: #5B6BD9; background-color: #E6E8F7; border: 1px solid #5B6BD9;");
                body.AddAttribute(200, "onmouseover", "this.style.backgroundColor='#5B6BD9'; this.style.color='white';");
                body.AddAttribute(201, "onmouseout", "this.style.backgroundColor='#E6E8F7'; this.style.color='#5B6BD9';");
                body.AddAttribute(202, "title", L["About.CopyProjectId"].Value);
                body.AddMarkupContent(203, "<i class=\"fas fa-copy tw-text-xs\"></i>");
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();

                // Closes the project wrapper opened at the start of this block.
                body.CloseElement();
            }

            // Closes, in order, the tenant rows container, the tenant card and the outer column
            // opened first in this method.
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
        }
    }
}
