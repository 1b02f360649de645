/*
 * Serves the company entry page: it looks up the tenant named in the URL, logs diagnostics, and
 * then either redirects the browser to the login endpoint for that tenant's authentication method
 * or records an error for the page to display. OnInitializedAsync, ValidateDatabaseConnectivity
 * and PerformTenantDiagnostics communicate only through the ErrorType, ErrorDetails, ShowError and
 * IsLoading properties, and BuildRenderTree reads those properties to choose a spinner, an empty
 * body or one of several error cards. The markup is built by hand with RenderTreeBuilder: small
 * Add* helpers emit the repeated pieces, and PageStyles supplies their CSS as raw markup.
 * Technical details appear on the page only when the environment is Development.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Website.Components.Layout;
using valdetor.Studio.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Pages.Company
{
    /// <summary>
    /// The route fills TenantName from the last URL segment, so a request for /company/north sets
    /// TenantName to "north" before OnInitializedAsync runs.
    /// </summary>
    [Layout(typeof(EmptyLayout))]
    [Route("/company/{TenantName}")]
    public class CompanyPortal : ComponentBase
    {
        /// <summary>
        /// The stylesheet is injected as raw markup on every render. BuildRenderTree and the Add*
        /// helpers depend on its class names, including error-card, error-section, debug-info and
        /// spinner-border-custom, so renaming a class here also means changing the matching string
        /// in the C# below. The media query folds the two-column error-sections grid into one
        /// column at widths of 768px or less.
        /// </summary>
        private const string PageStyles = @"<style>
    .error-page-container {
        min-height: 100vh;
        display: flex;
        align-items: center;
        justify-content: center;
        background: linear-gradient(135deg, #f5f7fa 0%, #c3cfe2 100%);
        font-family: 'Roboto Flex', -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;
        padding: 20px;
    }

    .error-card {
        background: white;
        border-radius: 12px;
        box-shadow: 0 10px 40px rgba(0, 0, 0, 0.1);
        max-width: 700px;
        width: 100%;
        overflow: hidden;
    }

    .error-header {
        padding: 30px;
        text-align: center;
        border-bottom: 3px solid #f0f0f0;
    }

    .error-icon {
        font-size: 64px;
        margin-bottom: 15px;
    }

    .error-icon.warning {
        color: #ff9800;
    }

    .error-icon.danger {
        color: #f44336;
    }

    .error-icon.info {
        color: #2196f3;
    }

    .error-title {
        font-size: 28px;
        font-weight: 600;
        color: #333;
        margin-bottom: 10px;
    }

    .error-company {
        font-size: 16px;
        color: #666;
        font-weight: 500;
    }

    .error-company-name {
        color: #002f49;
        font-weight: 700;
        font-family: 'Roboto Mono', monospace;
        background: #f0f0f0;
        padding: 2px 8px;
        border-radius: 4px;
    }

    .error-body {
        padding: 30px;
    }

    .error-description {
        font-size: 16px;
        color: #555;
        line-height: 1.6;
        margin-bottom: 25px;
    }

    .error-sections {
        display: grid;
        grid-template-columns: 1fr 1fr;
        gap: 20px;
        margin-bottom: 25px;
    }

    .error-section {
        background: #f8f9fa;
        border-radius: 8px;
        padding: 20px;
        border-left: 4px solid #002f49;
    }

    .error-section h6 {
        font-size: 16px;
        font-weight: 700;
        color: #002f49;
        margin-bottom: 12px;
        display: flex;
        align-items: center;
        gap: 8px;
    }

    .error-section ul {
        margin: 0;
        padding-left: 20px;
        color: #666;
        font-size: 14px;
        line-height: 1.8;
    }

    .error-section li {
        margin-bottom: 6px;
    }

    .error-footer {
        padding: 20px 30px;
        background: #f8f9fa;
        display: flex;
        gap: 12px;
        flex-wrap: wrap;
        border-top: 1px solid #e0e0e0;
    }

    .btn-primary-custom {
        background: #002f49;
        color: white;
        border: none;
        padding: 12px 24px;
        border-radius: 6px;
        font-size: 15px;
        font-weight: 600;
        cursor: pointer;
        transition: all 0.3s ease;
        text-decoration: none;
        display: inline-block;
    }

    .btn-primary-custom:hover {
        background: #004466;
        transform: translateY(-2px);
        box-shadow: 0 4px 12px rgba(0, 47, 73, 0.3);
    }

    .btn-secondary-custom {
        background: white;
        color: #002f49;
        border: 2px solid #002f49;
        padding: 12px 24px;
        border-radius: 6px;
        font-size: 15px;
        font-weight: 600;
        cursor: pointer;
        transition: all 0.3s ease;
        text-decoration: none;
        display: inline-block;
    }

    .btn-secondary-custom:hover {
        background: #f0f0f0;
        transform: translateY(-2px);
    }

    .debug-info {
        margin-top: 20px;
        padding: 15px;
        background: #fff3cd;
        border-left: 4px solid #ff9800;
        border-radius: 6px;
    }

    .debug-info h6 {
        color: #856404;
        font-weight: 700;
        margin-bottom: 8px;
        font-size: 14px;
    }

    .debug-info code {
        font-size: 12px;
        color: #856404;
        font-family: 'Roboto Mono', monospace;
        display: block;
        background: white;
        padding: 10px;
        border-radius: 4px;
        margin-top: 8px;
        overflow-x: auto;
    }

    .spinner-container {
        min-height: 100vh;
        display: flex;
        align-items: center;
        justify-content: center;
        background: linear-gradient(135deg, #f5f7fa 0%, #c3cfe2 100%);
    }

    .spinner-border-custom {
        width: 60px;
        height: 60px;
        border: 5px solid #f3f3f3;
        border-top: 5px solid #002f49;
        border-radius: 50%;
        animation: spin 1s linear infinite;
    }

    @keyframes spin {
        0% { transform: rotate(0deg); }
        100% { transform: rotate(360deg); }
    }

    @media (max-width: 768px) {
        .error-sections {
            grid-template-columns: 1fr;
        }

        .error-title {
            font-size: 24px;
        }

        .error-card {
            margin: 10px;
        }
    }
</style>";

        /// <summary>
        /// Every visible string except the tenant name, punctuation and ErrorDetails is looked up
        /// by key through this localizer, so each key used below needs an entry in SharedResources.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = default!;

        [Inject]
        private ILogger<CompanyPortal> Logger { get; set; } = default!;

        [Inject]
        private ValdetorDbService DbService { get; set; } = default!;

        /// <summary>
        /// Supplies the request path and headers for logging, the session for the EntraID/AzureAD
        /// branch and the response used for redirects. If it is null, the first use, when the path
        /// is logged, throws inside the try, and the generic catch turns that into an error page.
        /// </summary>
        [CascadingParameter]
        private HttpContext HttpContext { get; set; } = default!;

        [Parameter]
        public string TenantName { get; set; } = string.Empty;

        /// <summary>
        /// Null until OnInitializedAsync finds a match. It is stays null when the lookup fails or
        /// throws.
        /// </summary>
        private TblTenant? Tenant { get; set; }

        /// <summary>
        /// Starts true so the first render shows only the spinner. Every error path sets it to
        /// false, but the redirect paths leave it true.
        /// </summary>
        private bool IsLoading { get; set; } = true;

        /// <summary>
        /// Holds one of the fixed strings that BuildRenderTree compares against: TenantNotFound,
        /// DatabaseError, ConfigurationError, CookieError or TenantDisabled. It stays empty when no
        /// path assigns a type, and an empty or unknown value falls to the generic unexpected-error
        /// card.
        /// </summary>
        private string ErrorType { get; set; } = "";

        /// <summary>
        /// Free text that is shown only inside the debug block. Depending on the path, it is an
        /// exception message, a fixed sentence or the joined diagnostic string.
        /// </summary>
        private string ErrorDetails { get; set; } = "";

        /// <summary>
        /// Must be true for any error card to render. When IsLoading is false and this is false,
        /// the page contains only the title and styles.
        /// </summary>
        private bool ShowError { get; set; } = false;


        private bool IsDebugMode
        {
            // The variable is read on every access and compared case-sensitively, so a value such
            // as "development" or an unset variable turns off the debug blocks.
            get
            {
                return Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == "Development";
            }
        }

        /// <summary>
        /// Rendering happens in three stages. The title and styles are always emitted, then the
        /// spinner or an early return ends rendering, and finally one error card is built from
        /// ErrorType. Each branch uses its own block of sequence numbers, such as 20s, 30s or 40s,
        /// and each helper uses its own hundreds range. This keeps the number at every call site
        /// fixed so the renderer's diff can match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The tab title joins the raw route value with a localized suffix, for example "north
            // - " followed by the text for Company.Portal.Login.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, TenantName);
                title.AddContent(3, " - ");
                title.AddContent(4, L["Company.Portal.Login"].Value);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(5, PageStyles);

            // During loading, the method returns before any error markup is produced, so a render
            // that happens while OnInitializedAsync is still awaiting shows only the spinner.
            if (IsLoading)
            {
                builder.AddMarkupContent(6, "<div class=\"spinner-container\"><div class=\"spinner-border-custom\" role=\"status\"></div></div>");
                return;
            }

            if (!ShowError)
                return;

            // These two divs are closed by the two CloseElement calls at the end of the method,
            // after whichever branch runs. Each branch must therefore leave the element stack
            // balanced.
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "error-page-container");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "error-card");

            // The exact strings assigned in OnInitializedAsync, ValidateDatabaseConnectivity and
            // PerformTenantDiagnostics must match these comparisons. Any mismatch silently selects
            // the final generic branch.
            if (ErrorType == "TenantNotFound")
            {
                // The last argument controls whether the requested company name appears under the
                // title. It is true for the cases about a specific tenant (not found,
                // configuration and disabled) and false for database, cookie and unexpected
                // errors.
                AddHeader(builder, "warning", "fa-exclamation-triangle", "Company.Portal.NotFound", true);

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "error-body");
                AddDescription(builder, "Company.Portal.NotFoundDescription");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "error-sections");
                // Items are passed as localizer keys, so this section becomes a list with three
                // entries and the next one a list with two.
                AddListSection(builder, "fa-user-shield", "Company.Portal.IfAdministrator",
                    "Company.Portal.VerifyCompanyName", "Company.Portal.CheckTenantConfigured", "Company.Portal.EnsureAzureAdSetup");
                AddListSection(builder, "fa-user", "Company.Portal.IfUser",
                    "Company.Portal.CheckUrl", "Company.Portal.ContactItAdmin");
                builder.CloseElement();
                // Unlike the other branches, this one has no footer with action links.
                AddDebugInfo(builder, "Company.Portal.DebugInformation");
                builder.CloseElement();
            }
            else if (ErrorType == "DatabaseError")
            {
                AddHeader(builder, "danger", "fa-database", "Company.Portal.SystemError", false);

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "error-body");
                AddDescription(builder, "Company.Portal.TechnicalDifficulties");
                AddDebugInfo(builder, "Company.Portal.TechnicalDetails");
                builder.CloseElement();

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "error-footer");
                AddLink(builder, "/", "btn-primary-custom", "fa-home", "Company.Portal.Home");
                builder.CloseElement();
            }
            else if (ErrorType == "ConfigurationError")
            {
                AddHeader(builder, "info", "fa-cog", "Company.Portal.ConfigurationRequired", true);

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "error-body");
                AddDescription(builder, "Company.Portal.NeedsAdditionalSetup");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "error-section");
                // The inline style widens the single section and overrides its left border colour
                // to match the blue of the info icon used in this branch's header.
                builder.AddAttribute(44, "style", "max-width: 100%; border-left-color: #2196f3;");
                AddHeading(builder, "fa-user-shield", "Company.Portal.AdminActionRequired");
                builder.OpenElement(45, "p");
                builder.AddAttribute(46, "style", "margin: 0; color: #666;");
                builder.AddContent(47, L["Company.Portal.CompleteAzureAdConfig"].Value);
                builder.CloseElement();
                builder.CloseElement();
                AddDebugInfo(builder, "Company.Portal.ConfigurationDetails");
                builder.CloseElement();

                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "error-footer");
                // The button links to the tenant administration path. Whether the visitor may use
                // that page is decided there, not here.
                AddLink(builder, "/admin/tenants", "btn-primary-custom", "fa-cog", "Company.Portal.ConfigureNow");
                builder.CloseElement();
            }
            else if (ErrorType == "CookieError")
            {
                AddHeader(builder, "warning", "fa-cookie-bite", "Company.Portal.AuthenticationError", false);

                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "error-body");
                AddDescription(builder, "Company.Portal.SessionCorrupted");
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "error-section");
                builder.AddAttribute(54, "style", "max-width: 100%;");
                AddHeading(builder, "fa-tools", "Company.Portal.ToFixThisIssue");
                builder.OpenElement(55, "ol");
                builder.AddAttribute(56, "style", "margin: 8px 0 0 0; padding-left: 20px; color: #666;");
                // Steps are written as an ordered list. All three list items share sequence
                // numbers 57 and 58 because they come from the same loop location, and the
                // renderer tolerates that.
                foreach (var stepKey in new[] { "Company.Portal.ClickClearAndLogin", "Company.Portal.ClearCookiesManually", "Company.Portal.CloseReopenBrowser" })
                {
                    builder.OpenElement(57, "li");
                    builder.AddContent(58, L[stepKey].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                AddDebugInfo(builder, "Company.Portal.TechnicalDetails");
                builder.CloseElement();

                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "error-footer");
                // The single action sends the user to the logout endpoint, which is the page's way
                // to clear the session that the CookieError path reports as broken.
                AddLink(builder, "/Account/Logout", "btn-primary-custom", "fa-sign-out-alt", "Company.Portal.ClearAndLogin");
                builder.CloseElement();
            }
            else if (ErrorType == "TenantDisabled")
            {
                AddHeader(builder, "warning", "fa-ban", "Company.Portal.TenantSuspended", true);

                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "error-body");
                AddDescription(builder, "Company.Portal.AccessSuspendedDescription");
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "error-sections");
                AddListSection(builder, "fa-info-circle", "Company.Portal.WhatThisMeans",
                    "Company.Portal.AccessDisabled", "Company.Portal.MayBeDueTo", "Company.Portal.DataSafe");
                AddListSection(builder, "fa-phone-alt", "Company.Portal.WhatToDo",
                    "Company.Portal.ContactOrgAdmin", "Company.Portal.ContactSupportIfError");
                builder.CloseElement();
                AddDebugInfo(builder, "Company.Portal.DebugInformation");
                builder.CloseElement();

                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "error-footer");
                AddLink(builder, "/", "btn-primary-custom", "fa-home", "Company.Portal.Home");
                // This branch alone has two footer actions, a primary home link and a secondary
                // mail link that opens the visitor's mail client.
                AddLink(builder, "mailto:support@vendor.example", "btn-secondary-custom", "fa-envelope", "Company.Portal.ContactSupport");
                builder.CloseElement();
            }
            else
            {
                // The generic branch handles an empty ErrorType, for example after an unknown
                // authentication method or a general exception that no earlier code had
                // classified.
                AddHeader(builder, "danger", "fa-exclamation-circle", "Company.Portal.UnexpectedError", false);

                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "error-body");
                AddDescription(builder, "Company.Portal.UnexpectedErrorDescription");
                AddDebugInfo(builder, "Company.Portal.ErrorDetails");
                builder.CloseElement();

                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "error-footer");
                AddLink(builder, "/", "btn-primary-custom", "fa-home", "Company.Portal.Home");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the card header from an icon, a localized title and, optionally, the company
        /// line. The level value must be one of warning, danger or info to receive a colour from
        /// PageStyles, and the icon is inserted as a Font Awesome class name.
        /// </summary>
        private void AddHeader(RenderTreeBuilder builder, string level, string icon, string titleKey, bool showCompany)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "error-header");
            // The icon markup is built by string concatenation and added as raw markup. Every
            // caller passes a literal level and icon, so no user text enters it.
            builder.AddMarkupContent(102, "<div class=\"error-icon " + level + "\"><i class=\"fas " + icon + "\"></i></div>");
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "error-title");
            builder.AddContent(105, L[titleKey].Value);
            builder.CloseElement();
            if (showCompany)
            {
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "error-company");
                builder.AddContent(108, L["Company.Portal.CompanyLabel"].Value);
                builder.AddContent(109, ": ");
                builder.OpenElement(110, "span");
                builder.AddAttribute(111, "class", "error-company-name");
                // The tenant name from the URL is added with AddContent, which encodes it as text
                // rather than treating it as markup.
                builder.AddContent(112, TenantName);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void AddDescription(RenderTreeBuilder builder, string textKey)
        {
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "error-description");
            builder.AddContent(122, L[textKey].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Emits an h6 with an icon, the localized text and a trailing colon. It is used both
        /// inside AddListSection and directly by the configuration and cookie branches.
        /// </summary>
        private void AddHeading(RenderTreeBuilder builder, string icon, string textKey)
        {
            builder.OpenElement(130, "h6");
            builder.AddMarkupContent(131, "<i class=\"fas " + icon + "\"></i> ");
            builder.AddContent(132, L[textKey].Value);
            builder.AddContent(133, ":");
            builder.CloseElement();
        }

        /// <summary>
        /// The params array lets callers list any number of item keys. An empty array produces a
        /// heading above an empty ul.
        /// </summary>
        private void AddListSection(RenderTreeBuilder builder, string icon, string headingKey, params string[] itemKeys)
        {
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "error-section");
            AddHeading(builder, icon, headingKey);
            builder.OpenElement(142, "ul");
            foreach (var itemKey in itemKeys)
            {
                builder.OpenElement(143, "li");
                builder.AddContent(144, L[itemKey].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Callers can invoke this unconditionally, because the guard makes it a no-op outside
        /// Development or when there are no details to show.
        /// </summary>
        private void AddDebugInfo(RenderTreeBuilder builder, string labelKey)
        {
            if (!IsDebugMode || string.IsNullOrEmpty(ErrorDetails))
                return;

            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "debug-info");
            builder.OpenElement(152, "h6");
            builder.AddMarkupContent(153, "<i class=\"fas fa-bug\"></i> ");
            builder.AddContent(154, L[labelKey].Value);
            builder.AddContent(155, ":");
            builder.CloseElement();
            builder.OpenElement(156, "code");
            // ErrorDetails goes through AddContent, so exception messages and diagnostic text are
            // encoded and shown literally inside the code block.
            builder.AddContent(157, ErrorDetails);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a plain anchor rather than a NavLink, so following it is an ordinary browser
        /// navigation to the href as given.
        /// </summary>
        private void AddLink(RenderTreeBuilder builder, string href, string cssClass, string icon, string textKey)
        {
            builder.OpenElement(160, "a");
            builder.AddAttribute(161, "href", href);
            builder.AddAttribute(162, "class", cssClass);
            builder.AddMarkupContent(163, "<i class=\"fas " + icon + "\"></i> ");
            builder.AddContent(164, L[textKey].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Drives the whole page. The order of its steps is: log the request, prepare DbService,
        /// check that the tenant table can be read, run diagnostics, look up the tenant, reject
        /// disabled tenants, then branch on AuthenticationMethod. Each error exit sets ShowError
        /// and clears IsLoading so the next render shows a card, while a redirect exits immediately
        /// without touching either flag.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Log diagnostic information at start
                Logger.LogInformation("=== TENANT LOOKUP DIAGNOSTIC START ===");
                Logger.LogInformation("Environment: {Environment}", Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"));
                // The length is logged next to the quoted name so that leading or trailing spaces
                // in the URL segment can be spotted, for example 'north ' (Length: 6).
                Logger.LogInformation("Requested TenantName: '{TenantName}' (Length: {Length})", TenantName, TenantName?.Length);
                Logger.LogInformation("URL Path: {Path}", HttpContext.Request.Path);
                Logger.LogInformation("User Agent: {UserAgent}", HttpContext.Request.Headers.UserAgent);

                // Initialize database context
                DbService.InitFullPermissions(null);

                // Log database connection information
                var connectionString = ValdetorDatabase.StaticConnectionString;
                // The static connection string is masked before logging, so a password or Pwd
                // value is logged as *** rather than in clear text.
                var maskedConnectionString = MaskConnectionString(connectionString);
                Logger.LogInformation("Database Connection: {ConnectionString}", maskedConnectionString);

                // Test database connectivity
                var dbAccessible = await ValidateDatabaseConnectivity();
                // On failure, ValidateDatabaseConnectivity has already set ErrorType to
                // DatabaseError and filled ErrorDetails, so this exit only needs to switch the
                // page from the spinner to the error card.
                if (!dbAccessible)
                {
                    ShowError = true;
                    IsLoading = false;
                    return;
                }

                // Perform detailed tenant lookup diagnostics
                var tenantDiagnostics = await PerformTenantDiagnostics(TenantName);
                // The diagnostics run before the real lookup. They can already set ErrorType to
                // ConfigurationError, or to DatabaseError if they throw, and later steps may keep
                // or overwrite that value.
                Logger.LogInformation("Tenant diagnostics: {Diagnostics}", tenantDiagnostics);

                // Look up the tenant by name
                Tenant = DbService.Database.Tenants.LookupTenantByName(TenantName ?? string.Empty);

                // A null result from LookupTenantByName is the only route to the not-found card.
                // When TenantName is null, an empty string is passed to the lookup instead.
                if (Tenant == null)
                {
                    Logger.LogWarning("Tenant not found: {TenantName}", TenantName);
                    // ErrorType is set before the second diagnostics call, so that call can
                    // replace TenantNotFound with ConfigurationError if it finds a
                    // case-insensitive match. Its own fallback to DatabaseError cannot apply here
                    // because ErrorType is no longer empty. The await completes before
                    // ErrorDetails is assigned, so ErrorDetails ends up holding the joined
                    // diagnostic string, such as "Exact match: NOT FOUND | Case-insensitive match:
                    // NOT FOUND | Available tenant count: 3".
                    ErrorType = "TenantNotFound";
                    ErrorDetails = await PerformTenantDiagnostics(TenantName);
                    ShowError = true;
                    IsLoading = false;
                    return;
                }

                Logger.LogInformation("Found tenant: {DisplayName} with authentication method: {AuthMethod}",
                    Tenant.DisplayName, Tenant.AuthenticationMethod);

                // The disabled check runs before any redirect, so a disabled tenant never reaches
                // a login endpoint. Setting ErrorType here replaces any ConfigurationError left by
                // the earlier diagnostics.
                if (Tenant.TenantDisabled)
                {
                    Logger.LogWarning("Attempted access to disabled tenant: {TenantName} (TenantId: {TenantId})", TenantName, Tenant.TenantId);
                    ErrorType = "TenantDisabled";
                    ErrorDetails = $"Tenant '{Tenant.DisplayName}' has been disabled by an administrator.";
                    ShowError = true;
                    IsLoading = false;
                    return;
                }

                // Determine authentication provider based on tenant configuration
                if (Tenant.AuthenticationMethod == "Identity")
                {
                    // Redirect to Identity login page with tenant context
                    var redirectUrl = Uri.EscapeDataString("/");
                    // Both query values are percent-encoded. A tenant named "north east" with
                    // returnUrl "/" gives /Account/Login?tenant=north%20east&returnUrl=%2F.
                    var tenantParam = Uri.EscapeDataString(TenantName ?? string.Empty);
                    var loginPath = "/Account/Login?tenant=" + tenantParam + "&returnUrl=" + redirectUrl;
                    Logger.LogInformation("Redirecting to Identity login: {LoginPath}", loginPath);
                    // The redirect is written to the HTTP response, and IsLoading stays true, so
                    // any render before the browser leaves the page shows only the spinner.
                    HttpContext.Response.Redirect(loginPath);
                    return;
                }
                else if (Tenant.AuthenticationMethod == "EntraID" || Tenant.AuthenticationMethod == "AzureAD")
                {
                    Logger.LogInformation("***** AZURE AD AUTHENTICATION REQUESTED FOR TENANT: {TenantName} *****", TenantName);

                    // Store tenant info in session for the Azure AD login endpoint
                    Microsoft.AspNetCore.Http.SessionExtensions.SetString(HttpContext.Session, "TenantName", TenantName ?? string.Empty);
                    // The values are written to session before redirecting so that a later request
                    // can read them. If session is not available on HttpContext, reading it
                    // throws, and the general catch shows the generic error card. A null
                    // DisplayName is stored as an empty string.
                    Microsoft.AspNetCore.Http.SessionExtensions.SetString(HttpContext.Session, "TenantDisplayName", Tenant.DisplayName ?? string.Empty);

                    // Redirect to the Azure AD login
                    var azureRedirectUrl = Uri.EscapeDataString("/");
                    // The URL has the same shape as the Identity case but points at the
                    // LoginAzureAD endpoint, for example
                    // /Account/LoginAzureAD?tenant=north&returnUrl=%2F.
                    var azureLoginPath = "/Account/LoginAzureAD?tenant=" + Uri.EscapeDataString(TenantName ?? string.Empty) + "&returnUrl=" + azureRedirectUrl;
                    Logger.LogInformation("Auto-redirecting to Azure AD login: {LoginPath}", azureLoginPath);

                    HttpContext.Response.Redirect(azureLoginPath);
                    return;
                }
                else
                {
                    // Fallback - show an error about unsupported authentication method
                    Logger.LogWarning("Unknown authentication method for tenant {TenantName}: {AuthMethod}", TenantName, Tenant.AuthenticationMethod);
                    // No ErrorType is set here. The card therefore shows whatever the earlier
                    // diagnostics stored, such as ConfigurationError for an empty method, and
                    // otherwise falls back to the generic unexpected-error card.
                    ShowError = true;
                    IsLoading = false;
                }
            }
            catch (FormatException formatEx)
            {
                // This catch sits above the general one, which C# requires for the more specific
                // type. A FormatException thrown anywhere in the try block is reported as the
                // CookieError card.
                Logger.LogError(formatEx, "FormatException while processing tenant {TenantName} - corrupted authentication detected", TenantName);
                ErrorType = "CookieError";
                ErrorDetails = "Invalid GUID format in authentication cookies. " + formatEx.Message;
                ShowError = true;
                IsLoading = false;
            }
            catch (Exception ex)
            {
                // Any other exception shows an error card without changing ErrorType. The card
                // reflects a type set before the throw, or the generic branch if none was set.
                Logger.LogError(ex, "Error processing company URL for tenant: {TenantName}", TenantName);
                ShowError = true;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Masks sensitive information in the connection string (passwords)
        /// </summary>
        private string MaskConnectionString(string connectionString)
        {
            // Both null and empty inputs return the placeholder "[NULL]", so the log line never
            // shows a blank value.
            if (string.IsNullOrEmpty(connectionString))
                return "[NULL]";
            
            // Mask password in connection string
            var maskedPattern = @"(Password|Pwd)=[^;]+";
            // $1 keeps the key exactly as written, and the match ignores case.
            // "Server=db;pwd=abc;Database=x" becomes "Server=db;pwd=***;Database=x". The value is
            // matched only up to the next semicolon.
            var maskedReplacement = "$1=***";
            var maskedConnectionString = System.Text.RegularExpressions.Regex.Replace(connectionString, maskedPattern, maskedReplacement, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            
            return maskedConnectionString;
        }

        /// <summary>
        /// Validates database connectivity and accessibility
        /// </summary>
        private async Task<bool> ValidateDatabaseConnectivity()
        {
            // Any exception from reading the tenants is treated as a database failure. This catch
            // is the only place that sets DatabaseError before the tenant lookup.
            try
            {
                // Test basic connectivity by querying tenant table count
                var tenantCount = DbService.Database.Tenants.GetAllTenants().Count();
                Logger.LogInformation("Database accessible. Total tenants in database: {Count}", tenantCount);
                
                // List all tenant names for debugging
                var allTenantNames = DbService.Database.Tenants.GetAllTenants().Select(t => t.Name).ToList();
                // Every tenant name is written to the information log on each visit to this page,
                // not only when the lookup fails.
                Logger.LogInformation("All tenant names in database: [{TenantNames}]", string.Join(", ", allTenantNames));
                
                return true;
            }
            catch (Exception ex)
            {
                // The exception is handled here rather than rethrown, so OnInitializedAsync only
                // receives false and relies on the ErrorType and ErrorDetails set on the next two
                // lines.
                Logger.LogError(ex, "Failed to connect to database or query tenants");
                ErrorType = "DatabaseError";
                ErrorDetails = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Performs detailed diagnostics on tenant lookup for troubleshooting
        /// </summary>
        private async Task<string> PerformTenantDiagnostics(string? tenantName)
        {
            // Results are collected as separate findings and joined with " | " at the end. The
            // same string is used for the log line and for ErrorDetails on the not-found path.
            var diagnostics = new List<string>();
            
            try
            {
                // Reads tenants through a new ValdetorDatabase and not through DbService, so the
                // result does not depend on the DbService instance.
                var valdetorDb = new ValdetorDatabase(null);
                // The tenants are read once into a list, so the exact, case-insensitive, partial
                // and whitespace checks below all run in memory over that list.
                var allTenants = valdetorDb.Tenants.GetAllTenants().ToList();
                
                // Test exact match
                var exactMatch = allTenants.FirstOrDefault(t => t.Name == tenantName);
                // An exact match compares with ==, which is ordinal and case-sensitive, so "North"
                // does not match a stored "north".
                diagnostics.Add($"Exact match: {(exactMatch != null ? "FOUND" : "NOT FOUND")}");
                
                // Test case-insensitive match
                var caseInsensitiveMatch = allTenants.FirstOrDefault(t => t.Name.Equals(tenantName, StringComparison.OrdinalIgnoreCase));
                diagnostics.Add($"Case-insensitive match: {(caseInsensitiveMatch != null ? "FOUND" : "NOT FOUND")}");
                
                // Test partial matches
                var searchName = tenantName ?? string.Empty;
                // A partial match works in either direction. A request for "north" lists a stored
                // "north-east", and a request for "north-east" lists a stored "north". When the
                // request is empty, every name contains it, so every tenant is listed.
                var partialMatches = allTenants.Where(t => t.Name.Contains(searchName, StringComparison.OrdinalIgnoreCase) || 
                                                          searchName.Contains(t.Name, StringComparison.OrdinalIgnoreCase)).Select(t => t.Name).ToList();
                if (partialMatches.Any())
                {
                    diagnostics.Add($"Similar names found: [{string.Join(", ", partialMatches)}]");
                }
                
                // Check tenant configuration if found
                if (caseInsensitiveMatch != null)
                {
                    if (caseInsensitiveMatch.TenantDisabled)
                    {
                        diagnostics.Add("Tenant found but is DISABLED");
                        // This branch reports a disabled tenant as ConfigurationError.
                        // OnInitializedAsync replaces that type with TenantDisabled when its own
                        // lookup finds the tenant, so the value only reaches the page when the
                        // lookup returns null.
                        ErrorType = "ConfigurationError";
                        ErrorDetails = $"Tenant '{tenantName}' exists but is disabled in the system.";
                    }
                    else if (string.IsNullOrEmpty(caseInsensitiveMatch.AuthenticationMethod))
                    {
                        diagnostics.Add("Tenant found but AuthenticationMethod is not set");
                        ErrorType = "ConfigurationError";
                        ErrorDetails = $"Tenant '{tenantName}' exists but has no authentication method configured.";
                    }
                    else if (caseInsensitiveMatch.AuthenticationMethod == "EntraID" || caseInsensitiveMatch.AuthenticationMethod == "AzureAD")
                    {
                        if (string.IsNullOrEmpty(caseInsensitiveMatch.AuthenticationSettings))
                        {
                            diagnostics.Add("Azure AD tenant found but AuthenticationSettings is empty");
                            ErrorType = "ConfigurationError";
                            ErrorDetails = $"Tenant '{tenantName}' is configured for Azure AD but has no authentication settings.";
                        }
                        else
                        {
                            try
                            {
                                // This only checks that the text parses as a JSON object into a
                                // dictionary. No keys are inspected, so any well-formed object,
                                // even "{}", is reported as valid.
                                var config = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(caseInsensitiveMatch.AuthenticationSettings);
                                diagnostics.Add("Azure AD configuration appears valid");
                            }
                            catch (Exception)
                            {
                                diagnostics.Add("Azure AD configuration JSON is invalid");
                                ErrorType = "ConfigurationError";
                                ErrorDetails = $"Tenant '{tenantName}' has invalid Azure AD configuration JSON.";
                            }
                        }
                    }
                }
                
                // If no tenant found, provide helpful diagnostic info
                if (caseInsensitiveMatch == null && exactMatch == null)
                {
                    var allTenantNames = allTenants.Select(t => t.Name).ToList();
                    diagnostics.Add($"Available tenant count: {allTenantNames.Count}");
                    if (allTenantNames.Count > 0)
                    {
                        diagnostics.Add($"First 5 tenant names: [{string.Join(", ", allTenantNames.Take(5))}]");
                        
                        // Check for whitespace differences
                        var trimmedRequest = tenantName?.Trim() ?? string.Empty;
                        // Only the first 10 names are checked. A stored "north " (length 6) that
                        // trims to the requested "north" (length 5) produces a whitespace finding.
                        foreach (var availableName in allTenantNames.Take(10))
                        {
                            if (availableName.Trim() == trimmedRequest)
                            {
                                diagnostics.Add($"Found whitespace issue: database has '{availableName}' (length {availableName.Length}) vs requested '{tenantName}' (length {tenantName?.Length})");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                diagnostics.Add($"Diagnostic error: {ex.Message}");
                // If diagnostics fail, ErrorType is set only when it is still empty, so a type
                // already chosen, such as TenantNotFound on the second call, is kept. The error
                // text is still added to the findings either way.
                if (string.IsNullOrEmpty(ErrorType))
                {
                    ErrorType = "DatabaseError";
                    ErrorDetails = ex.Message;
                }
            }
            
            // Joining the findings in the order they were added gives, for example, "Exact match:
            // FOUND | Case-insensitive match: FOUND | Azure AD configuration appears valid". The
            // method never throws to its caller.
            return string.Join(" | ", diagnostics);
        }
    }
}
