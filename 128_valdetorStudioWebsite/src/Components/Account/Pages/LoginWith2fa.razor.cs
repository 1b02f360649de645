/*
 * Serves the second step of an ASP.NET Core Identity sign-in: it asks for an authenticator code
 * and finishes the login. On initialization it loads the user who is still waiting for two-factor
 * verification and sends the browser back to the login page if there is none or the lookup throws.
 * The hand-built render tree draws an EditForm whose fields bind to a posted InputModel. After the
 * form passes data-annotation validation, OnValidSubmitAsync removes spaces and dashes from the
 * code and calls TwoFactorSignInAsync. The result then picks a redirect to the return URL, a
 * redirect to the lockout page, or an error message shown by StatusMessage on the next render.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.Configuration.IdentityModels;
using valdetor.IdentityAuthentication.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Website.Components.Account.Shared;
using Serilog;

namespace valdetor.Studio.Website.Components.Account.Pages
{
    /// <summary>
    /// Login with 2fa.razor
    /// </summary>
    [Microsoft.AspNetCore.Components.Route( "/Account/LoginWith2fa" )]
    [Layout( typeof( AccountLayout ) )]
    public class LoginWith2fa : ComponentBase
    {
        [CascadingParameter ] private HttpContext HttpContext { get; set; } = default!;
        /// <summary>
        /// On a form post, Blazor fills this from the fields of the EditForm named
        /// "login-with-2fa". The initializer gives the first, unsubmitted render a model to bind
        /// to.
        /// </summary>
        [SupplyParameterFromForm ] private InputModel Input { get; set; } = new ( );
        /// <summary>
        /// Read from the query string, echoed in a hidden form field, and used as the redirect
        /// target after a successful sign-in.
        /// </summary>
        [SupplyParameterFromQuery ] private string? ReturnUrl { get; set; }
        /// <summary>
        /// Passed as the isPersistent argument of TwoFactorSignInAsync, so true asks for a
        /// persistent auth cookie instead of a session one. It is also echoed in a hidden field.
        /// </summary>
        [SupplyParameterFromQuery ] private bool RememberMe { get; set; }

        [Inject] 
        public required NavigationManager Navigator { get; set; }
        /// <summary>
        /// Used twice: to find the user whose password step is done but whose second factor is
        /// still pending, and to complete that sign-in with the code.
        /// </summary>
        [Inject] 
        public required SignInManager<ApplicationUser> SignInManager { get; set; }

        [Inject]
        public required UserManager<ApplicationUser> UserManager { get; set; }

        [Inject]
        public required NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Every page transition here goes through this helper, both the bounce back to login and
        /// the success and lockout redirects.
        /// </summary>
        [Inject]
        public required IdentityRedirectManager RedirectManager { get; set; }

        /// <summary>
        /// Localizer for the visible labels and section titles. Each lookup reads .Value, so a
        /// missing key shows the key name itself, which is standard IStringLocalizer behavior.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Text for the StatusMessage component. It stays null until a failed submit sets it, and
        /// the next render shows it.
        /// </summary>
        private string? message;
        /// <summary>
        /// The pending two-factor user loaded in OnInitializedAsync. The submit handler reads it
        /// only to put the user's Id into log entries.
        /// </summary>
        private ApplicationUser? user;

        /// <inheritdoc />
        protected override async Task OnInitializedAsync ( )
        {
            // A missing pending user and any exception during the lookup lead to the same place:
            // the login page. This page cannot run without the state left by the password step.
            try
            {
                // Identity keeps the half-signed-in user in a separate two-factor cookie. If that
                // cookie is absent or expired, this returns null.
                this.user = await SignInManager.GetTwoFactorAuthenticationUserAsync();
                if (user == null)
                {
                    RedirectManager.RedirectTo ("Account/Login" );
                }
            }
            catch ( Exception )
            {
                RedirectManager.RedirectTo ("Account/Login" );
            }
        }

        /// <summary>
        /// Runs only after the DataAnnotationsValidator accepts Input, so TwoFactorCode has already
        /// passed the Required and 6–7 length checks.
        /// </summary>
        private async Task OnValidSubmitAsync ( )
        {
            // This guard stops an empty or whitespace-only code from ever reaching the sign-in
            // call, and shows a fixed message instead.
            if ( string.IsNullOrWhiteSpace ( Input.TwoFactorCode ) )
            {
                message = "Invalid authenticator code.";
                return;
            }

            // The code is normalized before verification so grouped input still matches. For
            // example, "123 456" or "123-456" (7 characters, within the length limit) becomes
            // "123456". A longer form such as "12-34-56" is rejected by StringLength before it
            // gets here.
            var authenticatorCode = Input.TwoFactorCode.Replace ( " " , string.Empty ).Replace ( "-" , string.Empty );

            // The third argument controls whether the auth cookie is persistent. The fourth, from
            // the checkbox, asks Identity to remember this browser so later logins on it can skip
            // the second factor.
            var result = await SignInManager.TwoFactorSignInAsync ( TokenOptions.DefaultEmailProvider, authenticatorCode, RememberMe, Input.RememberMachine );
            // The checks run in order: success goes to ReturnUrl, lockout goes to the lockout
            // page, and every other outcome, including a wrong code, stays on the page with an
            // error.
            if ( result.Succeeded )
            {
                // Structured Serilog entry; UserId becomes a named property. The ! assumes
                // OnInitializedAsync found a user.
                Log.Information( "User with ID '{UserId}' logged in with 2fa.", this.user!.Id );
                RedirectManager.RedirectTo ( ReturnUrl );
            }
            else if ( result.IsLockedOut )
            {
                // A lockout gets a warning-level log and its own page, so the user is not asked to
                // keep entering codes.
                Log.Warning( "User with ID '{UserId}' account locked out.", this.user!.Id );
                RedirectManager.RedirectTo ("Account/Lockout" );
            }
            else
            {
                Log.Warning( "Invalid authenticator code entered for user with ID '{UserId}'.", this.user!.Id );
                // Only this branch sets message. The form re-renders with the text shown through
                // StatusMessage at the top.
                message = "Error: Invalid authenticator code.";
            }
        }

        /// <inheritdoc />
        protected override void BuildRenderTree ( RenderTreeBuilder builder )
        {
            // The status banner is rendered first so it appears above the form. Its Message
            // parameter is null until a failed submit sets it.
            builder.OpenComponent<StatusMessage> ( 0 );
            builder.AddComponentParameter ( 1, "Message", message );
            builder.CloseComponent ( );

            // Sequence numbers in this method are unique, fixed constants. Blazor's diffing
            // matches frames by them, so reordering or reusing a number would mix up frames
            // between renders.
            builder.OpenComponent<EditForm> ( 2 );
            builder.AddComponentParameter ( 3, "Model", Input );
            // EditForm passes attributes it does not declare, such as class and method, on to the
            // rendered form element.
            builder.AddComponentParameter ( 4, "class", "tw-space-y-4 tw-w-96" );
            // The form name ties the posted fields back to the [SupplyParameterFromForm] Input
            // property. Renaming it on one side only would stop the submit from binding.
            builder.AddComponentParameter ( 5, "FormName", "login-with-2fa" );
            // The callback runs only for a valid submit. Invalid input re-renders with validation
            // messages and never reaches OnValidSubmitAsync.
            builder.AddComponentParameter ( 6, "OnValidSubmit", EventCallback.Factory.Create<EditContext> ( this, OnValidSubmitAsync ) );
            builder.AddComponentParameter ( 7, "method", "post" );
            // The lambda ignores the EditContext argument and returns BuildFormContent as the
            // fragment, so the inner markup always reads Input and the query values directly.
            builder.AddAttribute ( 8, "ChildContent", (RenderFragment<EditContext>) ( context => BuildFormContent ) );
            builder.CloseComponent ( );

            // These three SectionContent blocks fill named sections by name. Their content appears
            // wherever the layout places outlets with matching names, not inside this form.
            builder.OpenComponent<SectionContent> ( 9 );
            builder.AddComponentParameter ( 10, "SectionName", "account-title" );
            builder.AddAttribute ( 11, "ChildContent", (RenderFragment) ( content => content.AddContent ( 0, L["Auth.TwoFactor.Title"].Value ) ) );
            builder.CloseComponent ( );

            builder.OpenComponent<SectionContent> ( 12 );
            builder.AddComponentParameter ( 13, "SectionName", "account-subtitle" );
            builder.AddAttribute ( 14, "ChildContent", (RenderFragment) ( content => content.AddContent ( 0, L["Auth.TwoFactor.Subtitle"].Value ) ) );
            builder.CloseComponent ( );

            builder.OpenComponent<SectionContent> ( 15 );
            builder.AddComponentParameter ( 16, "SectionName", "account-image" );
            // AddMarkupContent inserts the SVG constant as raw markup without HTML escaping, so
            // the image renders as elements rather than visible text.
            builder.AddAttribute ( 17, "ChildContent", (RenderFragment) ( content => content.AddMarkupContent ( 0, AccountImageMarkup ) ) );
            builder.CloseComponent ( );
        }

        /// <summary>
        /// Builds the inside of the EditForm: hidden fields, validation, the code input, the
        /// remember-machine checkbox and the submit button. Sequence numbers restart at 0 because
        /// this is a separate render fragment.
        /// </summary>
        private void BuildFormContent ( RenderTreeBuilder builder )
        {
            // The two hidden inputs post the current ReturnUrl and RememberMe values back along
            // with the form fields.
            builder.OpenElement ( 0, "input" );
            builder.AddAttribute ( 1, "type", "hidden" );
            builder.AddAttribute ( 2, "name", "ReturnUrl" );
            builder.AddAttribute ( 3, "value", ReturnUrl );
            builder.CloseElement ( );

            builder.OpenElement ( 4, "input" );
            builder.AddAttribute ( 5, "type", "hidden" );
            builder.AddAttribute ( 6, "name", "RememberMe" );
            builder.AddAttribute ( 7, "value", RememberMe );
            builder.CloseElement ( );

            // This component hooks the attributes on InputModel into the form's EditContext.
            // Without it, the Required and StringLength rules would not be checked before
            // OnValidSubmitAsync.
            builder.OpenComponent<DataAnnotationsValidator> ( 8 );
            builder.CloseComponent ( );

            // Lists every current validation error at the top of the form. role="alert" lets
            // screen readers announce it when it appears.
            builder.OpenComponent<ValidationSummary> ( 9 );
            builder.AddComponentParameter ( 10, "class", "tw-text-red-500" );
            builder.AddComponentParameter ( 11, "role", "alert" );
            builder.CloseComponent ( );

            builder.OpenElement ( 12, "div" );
            builder.AddAttribute ( 13, "class", "tw-flex tw-flex-col tw-space-y-1" );

            builder.OpenElement ( 14, "label" );
            builder.AddAttribute ( 15, "for", "email" );
            builder.AddAttribute ( 16, "class", "tw-font-semibold tw-text-sm" );
            builder.AddContent ( 17, L["Auth.TwoFactor.AuthenticationCode"].Value );
            builder.CloseElement ( );

            // InputText needs all three parameters below. Value supplies the shown text,
            // ValueChanged writes edits back to Input, and ValueExpression identifies the field
            // for validation.
            builder.OpenComponent<InputText> ( 18 );
            builder.AddComponentParameter ( 19, "class", "tw-rounded-lg tw-ring-1 tw-ring-gray-300 focus:tw-ring-black tw-w-full tw-p-2" );
            builder.AddComponentParameter ( 20, "autocomplete", "off" );
            // The code box reads from and writes to Input.TwoFactorCode, which is the same
            // property the submit handler cleans up and verifies.
            builder.AddComponentParameter ( 21, "Value", Input.TwoFactorCode );
            builder.AddComponentParameter ( 22, "ValueChanged", EventCallback.Factory.Create<string?> ( this, value => { Input.TwoFactorCode = value; } ) );
            // The expression has to point at the same property the validation attributes are
            // declared on, or field-level error messages will not attach to this input.
            builder.AddComponentParameter ( 23, "ValueExpression", (Expression<Func<string?>>) ( ( ) => Input.TwoFactorCode ) );
            builder.CloseComponent ( );

            // Shows only the errors for TwoFactorCode. It uses the same expression as
            // ValueExpression above, so the messages match the field being edited.
            builder.OpenComponent<ValidationMessage<string?>> ( 24 );
            builder.AddComponentParameter ( 25, "For", (Expression<Func<string?>>) ( ( ) => Input.TwoFactorCode ) );
            builder.AddComponentParameter ( 26, "class", "tw-text-danger tw-font-semibold tw-text-sm" );
            builder.CloseComponent ( );

            builder.CloseElement ( );

            builder.OpenElement ( 27, "div" );
            builder.AddAttribute ( 28, "class", "tw-flex tw-space-x-2 tw-items-center" );

            // Same three-part binding as the code box, this time for the bool RememberMachine. The
            // checkbox state reaches TwoFactorSignInAsync as its remember-client argument.
            builder.OpenComponent<InputCheckbox> ( 29 );
            builder.AddComponentParameter ( 30, "class", "tw-rounded" );
            builder.AddComponentParameter ( 31, "Value", Input.RememberMachine );
            builder.AddComponentParameter ( 32, "ValueChanged", EventCallback.Factory.Create<bool> ( this, value => { Input.RememberMachine = value; } ) );
            builder.AddComponentParameter ( 33, "ValueExpression", (Expression<Func<bool>>) ( ( ) => Input.RememberMachine ) );
            builder.CloseComponent ( );

            builder.OpenElement ( 34, "div" );
            builder.AddAttribute ( 35, "class", "tw-font-semibold tw-text-sm" );
            builder.AddContent ( 36, L["Auth.TwoFactor.RememberMachine"].Value );
            builder.CloseElement ( );

            builder.CloseElement ( );

            // The submit button triggers validation first. Its label comes from the shared login
            // page-title resource key.
            builder.OpenElement ( 37, "div" );
            builder.AddAttribute ( 38, "class", "tw-pt-6" );
            builder.OpenElement ( 39, "button" );
            builder.AddAttribute ( 40, "type", "submit" );
            builder.AddAttribute ( 41, "class", "tw-w-full tw-py-3 tw-px-4 tw-text-white tw-rounded-lg tw-bg-secondary hover:tw-brightness-90 tw-font-semibold tw-text-sm" );
            builder.AddContent ( 42, L["Auth.Login.PageTitle"].Value );
            builder.CloseElement ( );
            builder.CloseElement ( );
        }

        /// <summary>
        /// Static SVG markup for the account-image section. It is emitted unescaped through
        /// AddMarkupContent in BuildRenderTree.
        /// </summary>
        private const string AccountImageMarkup =
            "<svg class=\"tw-w-full tw-h-full tw-object-contain\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" data-name=\"Layer 1\" viewBox=\"0 0 1100.50064 691.70682\"><title>Two-factor authentication</title>\r\n" +
            "        <path d=\"M1150.25032,388.23743h-1.85859V337.32194a29.4685,29.4685,0,0,0-29.46859-29.46853H1011.05186a29.4685,29.4685,0,0,0-29.46859,29.46853V616.64827a29.46851,29.46851,0,0,0,29.46859,29.46854h107.87128a29.46851,29.46851,0,0,0,29.46859-29.46854V424.47994h1.85859Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <path d=\"M1142.121,339.05342v278.92a22.01111,22.01111,0,0,1-22.01,22.01h-108.39a22.00248,22.00248,0,0,1-22-22.01v-278.92a22.00031,22.00031,0,0,1,22-22h13.15a10.4608,10.4608,0,0,0,9.68,14.4h61.8a10.44027,10.44027,0,0,0,9.67993-14.4H1120.111A22.00894,22.00894,0,0,1,1142.121,339.05342Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#d0cde1\"></path>\r\n" +
            "        <rect x=\"945.85129\" y=\"355.70682\" width=\"126\" height=\"34\" fill=\"#536dfe\"></rect>\r\n" +
            "        <path d=\"M1126.601,487.85341h-122a3.00328,3.00328,0,0,1-3-3v-30a3.00328,3.00328,0,0,1,3-3h122a3.00328,3.00328,0,0,1,3,3v30A3.00328,3.00328,0,0,1,1126.601,487.85341Zm-122-34a1.001,1.001,0,0,0-1,1v30a1.00067,1.00067,0,0,0,1,1h122a1.00067,1.00067,0,0,0,1-1v-30a1.001,1.001,0,0,0-1-1Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <rect x=\"959.85129\" y=\"374.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"981.85129\" y=\"374.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"1003.85129\" y=\"374.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"1025.85129\" y=\"374.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"1047.85129\" y=\"374.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <path d=\"M1142.121,589.61342v28.36a22.01111,22.01111,0,0,1-22.01,22.01h-108.39a22.00248,22.00248,0,0,1-22-22.01v-130.46Z\" transform=\"translate(-49.74968 -104.14659)\" opacity=\"0.1\"></path>\r\n" +
            "        <rect x=\"99.85129\" y=\"459.70682\" width=\"473\" height=\"232\" fill=\"#d0cde1\"></rect>\r\n" +
            "        <path d=\"M502.351,795.85341H151.601a2.00591,2.00591,0,0,1-2-2v-228a2.00587,2.00587,0,0,1,2-2h4.44Z\" transform=\"translate(-49.74968 -104.14659)\" opacity=\"0.1\"></path>\r\n" +
            "        <rect x=\"318.85129\" y=\"490.70682\" width=\"732.99951\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <path d=\"M600.34268,108.46435H390.853v-4.31776H295.86217v4.31776H85.5089a14.17039,14.17039,0,0,0-14.1704,14.1704V409.4906a14.17043,14.17043,0,0,0,14.1704,14.17045H600.34268a14.17044,14.17044,0,0,0,14.1704-14.17045V122.63475A14.17039,14.17039,0,0,0,600.34268,108.46435Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <rect x=\"40.59128\" y=\"29.35679\" width=\"505.16998\" height=\"284.98004\" fill=\"#d0cde1\"></rect>\r\n" +
            "        <circle cx=\"292.74433\" cy=\"16.4075\" r=\"5.18132\" fill=\"#536dfe\"></circle>\r\n" +
            "        <path d=\"M240.601,239.85341h-12a3.00328,3.00328,0,0,1-3-3v-12a3.00328,3.00328,0,0,1,3-3h12a3.00328,3.00328,0,0,1,3,3v12A3.00328,3.00328,0,0,1,240.601,239.85341Zm-12-16a1.0013,1.0013,0,0,0-1,1v12a1.0013,1.0013,0,0,0,1,1h12a1.0013,1.0013,0,0,0,1-1v-12a1.0013,1.0013,0,0,0-1-1Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <rect x=\"176.85129\" y=\"133.70682\" width=\"228\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"345.85129\" y=\"188.70682\" width=\"53\" height=\"16\" fill=\"#536dfe\"></rect>\r\n" +
            "        <path d=\"M452.601,304.85341h-49a3.00328,3.00328,0,0,1-3-3v-12a3.00328,3.00328,0,0,1,3-3h49a3.00328,3.00328,0,0,1,3,3v12A3.00328,3.00328,0,0,1,452.601,304.85341Zm-49-16a1.0013,1.0013,0,0,0-1,1v12a1.0013,1.0013,0,0,0,1,1h49a1.0013,1.0013,0,0,0,1-1v-12a1.0013,1.0013,0,0,0-1-1Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <rect x=\"703.85129\" y=\"206.70682\" width=\"100\" height=\"70\" fill=\"#536dfe\"></rect>\r\n" +
            "        <path d=\"M863.601,375.35341h-96a4.00427,4.00427,0,0,1-4-4v-66a4.00427,4.00427,0,0,1,4-4h96a4.00426,4.00426,0,0,1,4,4v66A4.00426,4.00426,0,0,1,863.601,375.35341Zm-96-70v66H863.6039l-.00293-66Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <path d=\"M852.601,302.85341h-4a33,33,0,1,0-66,0h-4a37,37,0,1,1,74,0Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <path d=\"M825.601,330.35341a10.00023,10.00023,0,1,0-15.29412,8.47258V349.5593a5.29411,5.29411,0,0,0,5.29412,5.29411h0a5.29411,5.29411,0,0,0,5.29411-5.29411V338.826A9.98327,9.98327,0,0,0,825.601,330.35341Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <rect x=\"284.35129\" y=\"562.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"306.35129\" y=\"562.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"328.35129\" y=\"562.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"350.35129\" y=\"562.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"372.35129\" y=\"562.70682\" width=\"16\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <path d=\"M643.60059,778.85352H174.60107a4.00428,4.00428,0,0,1-4-4v-228a4.00427,4.00427,0,0,1,4-4H643.60059a4.004,4.004,0,0,1,4,4v228A4.004,4.004,0,0,1,643.60059,778.85352Zm-468.99952-232v228H643.60352l-.00293-228Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <circle cx=\"145.85129\" cy=\"470.70682\" r=\"6\" fill=\"#3f3d56\"></circle>\r\n" +
            "        <circle cx=\"166.85129\" cy=\"470.70682\" r=\"6\" fill=\"#3f3d56\"></circle>\r\n" +
            "        <circle cx=\"187.85129\" cy=\"470.70682\" r=\"6\" fill=\"#3f3d56\"></circle>\r\n" +
            "        <path d=\"M453.601,680.85341h-135a3.00328,3.00328,0,0,1-3-3v-34a3.00328,3.00328,0,0,1,3-3h135a3.00328,3.00328,0,0,1,3,3v34A3.00328,3.00328,0,0,1,453.601,680.85341Zm-135-38a1.001,1.001,0,0,0-1,1v34a1.001,1.001,0,0,0,1,1h135a1.001,1.001,0,0,0,1-1v-34a1.001,1.001,0,0,0-1-1Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <circle cx=\"437.85129\" cy=\"559.70682\" r=\"18\" fill=\"#536dfe\"></circle>\r\n" +
            "        <path d=\"M493.601,679.85341a19,19,0,1,1,19-19A19.02162,19.02162,0,0,1,493.601,679.85341Zm0-36a17,17,0,1,0,17,17A17.019,17.019,0,0,0,493.601,643.85341Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <polygon points=\"444.118 563.803 434.437 554.121 437.265 551.293 443.584 557.611 461.216 532.555 464.487 534.858 444.118 563.803\" fill=\"#3f3d56\"></polygon>\r\n" +
            "        <polygon points=\"433.761 314.337 40.591 314.337 40.591 50.947 433.761 314.337\" opacity=\"0.1\"></polygon>\r\n" +
            "        <path d=\"M628.69739,413.2984H579.39527v-3.55218a.7043.7043,0,0,0-.70431-.70432H561.78737a.70429.70429,0,0,0-.70431.70432v3.55218H550.51832v-3.55218a.7043.7043,0,0,0-.70432-.70432H532.91042a.7043.7043,0,0,0-.70432.70432v3.55218H521.64136v-3.55218a.70429.70429,0,0,0-.70431-.70432H504.03347a.7043.7043,0,0,0-.70432.70432v3.55218H492.76441v-3.55218a.7043.7043,0,0,0-.70432-.70432H475.15651a.70429.70429,0,0,0-.70431.70432v3.55218H463.88746v-3.55218a.7043.7043,0,0,0-.70432-.70432H446.27956a.7043.7043,0,0,0-.70432.70432v3.55218H435.0105v-3.55218a.70429.70429,0,0,0-.70431-.70432H417.4026a.7043.7043,0,0,0-.70431.70432v3.55218H406.13355v-3.55218a.7043.7043,0,0,0-.70432-.70432H273.01784a.7043.7043,0,0,0-.70432.70432v3.55218H261.74878v-3.55218a.7043.7043,0,0,0-.70432-.70432H244.14088a.70429.70429,0,0,0-.70431.70432v3.55218H232.87183v-3.55218a.7043.7043,0,0,0-.70432-.70432H215.26393a.7043.7043,0,0,0-.70432.70432v3.55218H203.99487v-3.55218a.70429.70429,0,0,0-.70431-.70432H186.387a.7043.7043,0,0,0-.70431.70432v3.55218H175.11792v-3.55218a.7043.7043,0,0,0-.70432-.70432H157.51a.7043.7043,0,0,0-.70432.70432v3.55218H146.241v-3.55218a.7043.7043,0,0,0-.70432-.70432H128.63307a.7043.7043,0,0,0-.70432.70432v3.55218H117.364v-3.55218a.7043.7043,0,0,0-.70431-.70432H99.75611a.70429.70429,0,0,0-.70431.70432v3.55218H66.65326A16.90359,16.90359,0,0,0,49.74968,430.202v7.6434a16.90358,16.90358,0,0,0,16.90358,16.90354H628.69739A16.90358,16.90358,0,0,0,645.601,437.84539V430.202A16.90359,16.90359,0,0,0,628.69739,413.2984Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <path d=\"M474.601,321.85341h-264a3.00328,3.00328,0,0,1-3-3v-110a3.00328,3.00328,0,0,1,3-3h264a3.00328,3.00328,0,0,1,3,3v110A3.00328,3.00328,0,0,1,474.601,321.85341Zm-264-114a1.0013,1.0013,0,0,0-1,1v110a1.0013,1.0013,0,0,0,1,1h264a1.0013,1.0013,0,0,0,1-1v-110a1.0013,1.0013,0,0,0-1-1Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <path d=\"M240.601,269.85341h-12a3.00328,3.00328,0,0,1-3-3v-12a3.00328,3.00328,0,0,1,3-3h12a3.00328,3.00328,0,0,1,3,3v12A3.00328,3.00328,0,0,1,240.601,269.85341Zm-12-16a1.0013,1.0013,0,0,0-1,1v12a1.0013,1.0013,0,0,0,1,1h12a1.0013,1.0013,0,0,0,1-1v-12a1.0013,1.0013,0,0,0-1-1Z\" transform=\"translate(-49.74968 -104.14659)\" fill=\"#3f3d56\"></path>\r\n" +
            "        <rect x=\"176.85129\" y=\"163.70682\" width=\"228\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <rect x=\"264.85129\" y=\"269.70682\" width=\"732.99951\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n" +
            "        <circle cx=\"264.85129\" cy=\"269.70682\" r=\"14\" fill=\"#3f3d56\"></circle>\r\n" +
            "        <circle cx=\"997.85129\" cy=\"271.70682\" r=\"11\" fill=\"#3f3d56\"></circle>\r\n" +
            "        <circle cx=\"1051.85129\" cy=\"492.70682\" r=\"11\" fill=\"#3f3d56\"></circle>\r\n" +
            "        <circle cx=\"321.85129\" cy=\"492.70682\" r=\"11\" fill=\"#3f3d56\"></circle></svg>";

        /// <summary>
        /// Form model filled from the posted fields. It exists only to carry the code and the
        /// checkbox value into OnValidSubmitAsync.
        /// </summary>
        private sealed class InputModel
        {
            /// <summary>
            /// Required rejects null, empty or whitespace-only input. StringLength accepts 6 or 7
            /// characters, which allows a six-digit code with one separator. In the error text, {0}
            /// is the display name, {1} the maximum and {2} the minimum, giving "The Authenticator
            /// code must be at least 6 and at max 7 characters long."
            /// </summary>
            [Required]
            [StringLength(7 , ErrorMessage = "The {0} must be at least {2} and at max {1} characters long." , MinimumLength = 6 )]
            [DataType(DataType.Text )]
            [Display(Name = "Authenticator code" )]
            public string? TwoFactorCode { get; set; }

            /// <summary>
            /// Defaults to false, so the checkbox starts clear and the browser is remembered only
            /// when the user ticks it.
            /// </summary>
            [Display(Name = "Remember this machine" )]
            public bool RememberMachine { get; set; } = false;
        }
    }
}
