/*
 * Renders a sign-in card for one tenant's Microsoft work-account login and reports problems
 * through a single alert. On initialization the component reads the tenant's
 * AuthenticationSettings JSON into a private settings object, or sets ErrorMessage when that JSON
 * is missing or cannot be parsed. BuildRenderTree reads IsLoading, ErrorMessage, ShowDebugInfo and
 * AzureSettings. The button handler and the help link change the page only by setting these
 * fields, and the component re-renders after each event callback completes. The parent must supply
 * Tenant before initialization, because both the parsing and the markup dereference it without a
 * null check.
 */
using System;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Website.Components.Company;

public class CompanyAzureLogin : ComponentBase
{
    /// <summary>
    /// Every visible string is looked up here by key. Results are cast to string when added as
    /// content, and are assigned to ErrorMessage through LocalizedString's implicit conversion to
    /// string.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResources> L { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public TblTenant Tenant { get; set; } = default!;

    [Inject]
    private ILogger<CompanyAzureLogin> Logger { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Set at the start of HandleAzureLogin and cleared in its finally block. While it is true, the
    /// button is disabled and shows the spinner and redirect text instead of the icon.
    /// </summary>
    private bool IsLoading = false;
    /// <summary>
    /// Holds the shared alert text, and null or empty hides the alert. Initialization, the login
    /// handler and the help link each overwrite whatever value was there before.
    /// </summary>
    private string? ErrorMessage = null;
    private bool ShowDebugInfo = false;
    /// <summary>
    /// Stays null when the tenant has no settings or parsing fails. It is also null when the JSON
    /// is the literal null, because Deserialize returns null for that without throwing.
    /// HandleAzureLogin and the debug panel both branch on this.
    /// </summary>
    private AzureAdSettings? AzureSettings = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match frames between renders.
        // Frames inside conditional branches keep their own numbers, so 14 to 17 appear only while
        // an error is set.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card shadow-lg");
        builder.AddAttribute(2, "style", "max-width: 400px; width: 100%;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body p-5");

        // Header with tenant name
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "text-center mb-4");
        builder.OpenElement(7, "h2");
        builder.AddAttribute(8, "class", "h3 mb-2");
        builder.AddContent(9, Tenant.DisplayName);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n            ");
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "text-muted");
        builder.AddContent(13, (string)L["Company.SignInWithMicrosoft"]);
        builder.CloseElement();
        builder.CloseElement();

        // The alert sits between the header and the button and shows whatever message was written
        // last.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "alert alert-danger");
            builder.AddAttribute(16, "role", "alert");
            builder.AddContent(17, ErrorMessage);
            builder.CloseElement();
        }

        // Sign-in button
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "d-grid gap-2");
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "class", "btn btn-primary btn-lg d-flex align-items-center justify-content-center");
        // The callback is bound to this component, so after HandleAzureLogin returns the component
        // re-renders with the new message and the button enabled again.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(HandleAzureLogin)));
        // A false boolean value makes Blazor omit the disabled attribute entirely instead of
        // writing disabled="false".
        builder.AddAttribute(24, "disabled", IsLoading);
        if (IsLoading)
        {
            builder.AddMarkupContent(25, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>\r\n                    ");
            builder.OpenElement(26, "span");
            builder.AddContent(27, (string)L["Company.RedirectingToMicrosoft"]);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(28, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 23 23\" class=\"me-2\"><path fill=\"#f3f3f3\" d=\"M0 0h23v23H0z\"></path>\r\n                        <path fill=\"#f35325\" d=\"M1 1h10v10H1z\"></path>\r\n                        <path fill=\"#81bc06\" d=\"M12 1h10v10H12z\"></path>\r\n                        <path fill=\"#05a6f0\" d=\"M1 12h10v10H1z\"></path>\r\n                        <path fill=\"#ffba08\" d=\"M12 12h10v10H12z\"></path></svg>\r\n                    ");
            builder.OpenElement(29, "span");
            builder.AddContent(30, (string)L["Company.SignInWithMicrosoft"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n\r\n        ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "mt-4 text-center");
        builder.OpenElement(34, "small");
        builder.AddAttribute(35, "class", "text-muted");
        builder.AddContent(36, (string)L["Company.UseWorkOrSchoolAccount"]);
        builder.CloseElement();
        builder.CloseElement();

        // The debug panel renders only while ShowDebugInfo is true. Null properties of
        // AzureSettings render as empty text after their labels.
        if (ShowDebugInfo)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "mt-4 p-3 bg-light rounded");
            builder.OpenElement(39, "h6");
            builder.AddAttribute(40, "class", "text-muted");
            builder.AddContent(41, (string)L["Company.AzureAdConfiguration"]);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                ");
            builder.OpenElement(43, "small");
            builder.AddAttribute(44, "class", "text-break");
            if (AzureSettings != null)
            {
                builder.OpenElement(45, "div");
                builder.AddContent(46, (string)L["Company.AzureAd.TenantId"]);
                builder.AddContent(47, ": ");
                builder.AddContent(48, AzureSettings.TenantId);
                builder.CloseElement();
                builder.AddMarkupContent(49, "\r\n                        ");
                builder.OpenElement(50, "div");
                builder.AddContent(51, (string)L["Company.AzureAd.ClientId"]);
                builder.AddContent(52, ": ");
                builder.AddContent(53, AzureSettings.ClientId);
                builder.CloseElement();
                builder.AddMarkupContent(54, "\r\n                        ");
                builder.OpenElement(55, "div");
                builder.AddContent(56, (string)L["Company.AzureAd.Domain"]);
                builder.AddContent(57, ": ");
                builder.AddContent(58, AzureSettings.Domain);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "text-danger");
                builder.AddContent(61, (string)L["Company.NoAzureAdSettings"]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Help link
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "text-center mt-4");
        builder.OpenElement(64, "small");
        builder.OpenElement(65, "a");
        builder.AddAttribute(66, "href", "#");
        // preventDefault stops the browser from following the "#" href. A click therefore only
        // runs ShowHelp and leaves the URL fragment unchanged.
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ShowHelp)));
        builder.AddEventPreventDefaultAttribute(68, "onclick", true);
        builder.AddAttribute(69, "class", "text-decoration-none");
        builder.AddContent(70, (string)L["Company.NeedHelpSigningIn"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs before the first render. The default System.Text.Json options match property names
    /// case-sensitively, so the JSON keys must read exactly TenantId, ClientId, ClientSecret and
    /// Domain, and any key with different casing is left null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Parse Azure AD settings from tenant
        try
        {
            // Null and empty settings both take the warning branch. Malformed JSON makes
            // Deserialize throw, so it reaches the catch and shows the load-error message instead.
            if (!string.IsNullOrEmpty(Tenant.AuthenticationSettings))
            {
                AzureSettings = System.Text.Json.JsonSerializer.Deserialize<AzureAdSettings>(Tenant.AuthenticationSettings);
            }
            else
            {
                Logger.LogWarning("No Azure AD settings found for tenant {TenantName}", Tenant.Name);
                ErrorMessage = L["Company.AzureAdNotConfigured"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error parsing Azure AD settings for tenant {TenantName}", Tenant.Name);
            ErrorMessage = L["Company.ErrorLoadingAuthConfig"];
        }
    }

    /// <summary>
    /// Clears the previous message first so a stale error is not shown next to the new result. When
    /// AzureSettings is null it sets the short not-configured message. Otherwise it logs the
    /// attempt and sets a localized status message, then returns without navigating. The finally
    /// block resets IsLoading on every path, including both early returns.
    /// </summary>
    private async Task HandleAzureLogin()
    {
        IsLoading = true;
        ErrorMessage = null;

        try
        {
            if (AzureSettings == null)
            {
                ErrorMessage = L["Company.AzureAdNotConfiguredShort"];
                return;
            }

            Logger.LogInformation("Initiating Azure AD login for tenant {TenantName}", Tenant.Name);

            ErrorMessage = L["Company.AzureAdComingSoon"];
            return;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error initiating Azure AD login for tenant {TenantName}", Tenant.Name);
            ErrorMessage = L["Company.ErrorConnectingToMicrosoft"];
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Reuses the error alert to display help text, replacing any error currently shown.
    /// </summary>
    private void ShowHelp()
    {
        ErrorMessage = L["Company.ContactItAdminForHelp"];
    }

    // Settings model for Azure AD configuration
    private class AzureAdSettings
    {
        /// <summary>
        /// Each property maps to a JSON key of the same name in Tenant.AuthenticationSettings.
        /// Because all of them are nullable, a missing key leaves its property null instead of
        /// failing the parse.
        /// </summary>
        public string? TenantId { get; set; }
        public string? ClientId { get; set; }
        public string? ClientSecret { get; set; }
        public string? Domain { get; set; }
    }
}
