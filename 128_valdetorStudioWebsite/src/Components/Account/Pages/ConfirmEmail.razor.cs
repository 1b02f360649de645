/*
 * Confirms a user's email address from values in the link's query string, renders the result, and
 * can offer a further link to a password reset. OnInitializedAsync checks the query values and
 * looks up the user. It then decodes the code and asks the Identity user manager to confirm it,
 * setting ShowSucess and, when a reset code came along, ResetLink. BuildRenderTree reads those two
 * members to choose between a status message, a reset-password link and a login link, and it also
 * fills two named sections with a title and an image. Any failure, thrown or reported by Identity,
 * goes to the message service, and the page keeps its initial message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using valdetor.Blazor.Configuration.IdentityModels;
using valdetor.IdentityAuthentication.Models;
using valdetor.Shared.Services;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Website.Components.Account.Shared;

namespace valdetor.Studio.Website.Components.Account.Pages;

/// <summary>
/// The query keys UserId, ConfirmationCode and ResetCode bind by name to the query-supplied
/// properties below, and AccountLayout wraps the rendered output.
/// </summary>
[Route("/Account/ConfirmEmail")]
[Layout(typeof(AccountLayout))]
public class ConfirmEmail : ComponentBase
{
    /// <summary>
    /// Inline SVG markup that the image section emits as raw markup, so the browser inserts it as
    /// elements and does not escape it as text.
    /// </summary>
    private const string AccountImageMarkup = "<svg class=\"tw-w-full tw-h-full tw-max-h-96 tw-max-w-96 tw-object-contain tw-p-8\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" data-name=\"Layer 1\" viewBox=\"0 0 761 514.94857\"><rect x=\"13.55322\" y=\"499.94857\" width=\"727.44678\" height=\"2\" fill=\"#3f3d56\"></rect>\r\n        <circle cx=\"14\" cy=\"500.94857\" r=\"14\" fill=\"#3f3d56\"></circle>\r\n        <circle cx=\"747\" cy=\"500.94857\" r=\"14\" fill=\"#3f3d56\"></circle>\r\n        <path d=\"M628.22781,693.52571h-285a9.01016,9.01016,0,0,1-9-9v-483a9.01016,9.01016,0,0,1,9-9h285a9.01016,9.01016,0,0,1,9,9v483A9.01016,9.01016,0,0,1,628.22781,693.52571Zm-285-499a7.00818,7.00818,0,0,0-7,7v483a7.00818,7.00818,0,0,0,7,7h285a7.00818,7.00818,0,0,0,7-7v-483a7.00818,7.00818,0,0,0-7-7Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#3f3d56\"></path>\r\n        <path d=\"M524.72781,221.52571h-78a1,1,0,0,1,0-2h78a1,1,0,0,1,0,2Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#3f3d56\"></path>\r\n        <path d=\"M595.22781,657.52571h-220a9.01016,9.01016,0,0,1-9-9v-392a9.01016,9.01016,0,0,1,9-9h220a9.01016,9.01016,0,0,1,9,9v392A9.01016,9.01016,0,0,1,595.22781,657.52571Zm-220-408a7.00818,7.00818,0,0,0-7,7v392a7.00818,7.00818,0,0,0,7,7h220a7.00818,7.00818,0,0,0,7-7v-392a7.00818,7.00818,0,0,0-7-7Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#3f3d56\"></path>\r\n        <path d=\"M639.72781,295.52571a4.50492,4.50492,0,0,1-4.5-4.5v-19a4.5,4.5,0,0,1,9,0v19A4.50491,4.50491,0,0,1,639.72781,295.52571Zm0-26a2.50263,2.50263,0,0,0-2.5,2.5v19a2.5,2.5,0,0,0,5,0v-19A2.50263,2.50263,0,0,0,639.72781,269.52571Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#3f3d56\"></path>\r\n        <path d=\"M639.72781,326.52571a4.50492,4.50492,0,0,1-4.5-4.5v-19a4.5,4.5,0,0,1,9,0v19A4.50491,4.50491,0,0,1,639.72781,326.52571Zm0-26a2.50263,2.50263,0,0,0-2.5,2.5v19a2.5,2.5,0,0,0,5,0v-19A2.50263,2.50263,0,0,0,639.72781,300.52571Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#3f3d56\"></path>\r\n        <path d=\"M560.22781,404.53334h-150a6,6,0,0,1,0-12h150a6,6,0,0,1,0,12Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#ccc\"></path>\r\n        <path d=\"M560.22781,431.53334h-150a6,6,0,0,1,0-12h150a6,6,0,0,1,0,12Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#ccc\"></path>\r\n        <path d=\"M560.22781,458.53334h-150a6,6,0,0,1,0-12h150a6,6,0,0,1,0,12Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#ccc\"></path>\r\n        <path d=\"M506.83089,377.53334H458.32552a11,11,0,0,1,0-22h48.50537a11,11,0,0,1,0,22Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#6c63ff\"></path>\r\n        <path d=\"M439.19188,549.51809a21.78691,21.78691,0,1,1,21.78691-21.78691h0A21.81169,21.81169,0,0,1,439.19188,549.51809Zm0-41.28049a19.49356,19.49356,0,1,0,19.49355,19.49358,19.49356,19.49356,0,0,0-19.49355-19.49358Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#3f3d56\"></path>\r\n        <path d=\"M439.22929,535.2726a2.49532,2.49532,0,0,1-1.76611-.7334l-8.00537-8.00586a2.49849,2.49849,0,0,1,.00048-3.53516l.41407-.415a2.505,2.505,0,0,1,3.53564,0l4.1499,4.14941a1.50069,1.50069,0,0,0,2.2876-.19727l17.69727-25.15039a2.50179,2.50179,0,0,1,3.4834-.60547l.48144.33887a2.49992,2.49992,0,0,1,.605,3.4834l-20.8374,29.60938a2.49287,2.49287,0,0,1-1.83008,1.05175C439.37285,535.26967,439.30107,535.2726,439.22929,535.2726Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#6c63ff\"></path>\r\n        <path d=\"M525.19287,549.51809a21.78691,21.78691,0,1,1,21.78691-21.78691h0A21.81169,21.81169,0,0,1,525.19287,549.51809Zm0-41.28049a19.49356,19.49356,0,1,0,19.49355,19.49358,19.49355,19.49355,0,0,0-19.49355-19.49358Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#3f3d56\"></path>\r\n        <path d=\"M532.17412,537.69643h-.00391a2.48,2.48,0,0,1-1.7666-.73535l-4.14844-4.15918a1.53669,1.53669,0,0,0-2.12451-.001l-4.14844,4.16113a2.483,2.483,0,0,1-1.7666.73438h-.00391a2.48011,2.48011,0,0,1-1.76513-.73047l-.41455-.41211a2.504,2.504,0,0,1-.00586-3.53516l4.167-4.18066a1.50184,1.50184,0,0,0-.00049-2.11719L515.931,522.4435a2.50234,2.50234,0,0,1,.00488-3.53418l.41553-.41407a2.48047,2.48047,0,0,1,1.76465-.72949h.00391a2.48,2.48,0,0,1,1.7666.73535l4.24414,4.25684a1.53861,1.53861,0,0,0,2.12451,0l4.24414-4.25684a2.48,2.48,0,0,1,1.7666-.73535h.00391a2.48011,2.48011,0,0,1,1.76513.73047l.415.41309a2.50234,2.50234,0,0,1,.00489,3.53418l-4.26221,4.27636a1.503,1.503,0,0,0,0,2.11817l4.1665,4.18066a2.50233,2.50233,0,0,1-.00488,3.53418l-.41553.41406A2.48041,2.48041,0,0,1,532.17412,537.69643Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#ccc\"></path>\r\n        <polygon points=\"601.462 488.504 614.247 488.504 620.332 439.191 601.462 439.191 601.462 488.504\" fill=\"#a0616a\"></polygon>\r\n        <path d=\"M818.22287,677.37645h40.18057a0,0,0,0,1,0,0v15.52431a0,0,0,0,1,0,0H833.532a15.30912,15.30912,0,0,1-15.30912-15.30912v-.21519A0,0,0,0,1,818.22287,677.37645Z\" transform=\"translate(1457.12631 1177.7515) rotate(-180)\" fill=\"#2f2e41\"></path>\r\n        <polygon points=\"605.956 412.091 597.137 421.348 557.236 391.74 570.251 378.078 605.956 412.091\" fill=\"#a0616a\"></polygon>\r\n        <path d=\"M811.68239,612.252h24.87145a0,0,0,0,1,0,0v15.52431a0,0,0,0,1,0,0H796.37327a0,0,0,0,1,0,0v-.21519A15.30912,15.30912,0,0,1,811.68239,612.252Z\" transform=\"translate(-415.1101 591.00356) rotate(-46.39032)\" fill=\"#2f2e41\"></path>\r\n        <path d=\"M914.44535,469.5151a10.48637,10.48637,0,0,0-5.01685-15.27691L859.23289,326.30924l-19.56564,11.71485,55.76037,122.7283a10.54318,10.54318,0,0,0,19.01773,8.76271Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#a0616a\"></path>\r\n        <path d=\"M723.92036,478.68484a10.48631,10.48631,0,0,0,9.417-13.03351L807.3883,349.88484l-20.97339-8.9537L719.84157,458.14652a10.54318,10.54318,0,0,0,4.07879,20.53832Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#a0616a\"></path>\r\n        <path d=\"M858.7388,456.70487l-13.108,194.80558L814.307,648.74658l-6.449-143.72132L790.3534,566.75172l-37.77291,2.76387L767.531,447.492Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#2f2e41\"></path>\r\n        <path d=\"M784.82565,557.53879l5.52775,9.2129,38.6942,26.71746-27.63872,14.74064s-53.43485-29.48129-48.82839-38.6942Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#2f2e41\"></path>\r\n        <path d=\"M886.16775,377.887l-10.90412-30.72952a54.86113,54.86113,0,0,0-28.383-31.312h0a78.50429,78.50429,0,0,0-46.07422-2.522q-1.88085.46728-3.96826.98486a76.6947,76.6947,0,0,0-29.08154,14.04834c-6.71948,5.29687-12.76441,12.00391-13.302,19.21777-.00366.01563-.00952.0293-.01319.04492-1.86108,8.15674-2.78222,50.53614-2.78222,50.53614H768.075l-2.59644,57.12011.21-.41357s94.68287,17.918,94.68287,8.70508v-58.9624l1.94091-21.3501Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#e6e6e6\"></path>\r\n        <circle cx=\"578.29072\" cy=\"86.57722\" r=\"26.2388\" fill=\"#a0616a\"></circle>\r\n        <path d=\"M795.55227,268.22194l-22.06461-.07006c-2.56334-.00814-5.36182-.09872-7.31453-1.75935-2.94116-2.50121-2.44835-7.2205-.87334-10.74552,4.38586-9.816,15.27311-16.04986,26.02045-15.76119s20.92315,6.65,26.71335,15.70879,7.3541,20.4997,5.17342,31.02745a33.82812,33.82812,0,0,0-27.66-19.28683Z\" transform=\"translate(-219.5 -192.52571)\" fill=\"#2f2e41\"></path></svg>";

    [Inject]
    public required NavigationManager Navigator { get; set; }

    [Inject]
    public required SignInManager<ApplicationUser> SignInManager { get; set; }

    [Inject]
    public required UserManager<ApplicationUser> UserManager { get; set; }

    [Inject]
    public required NavigationManager NavigationManager { get; set; }

    [Inject]
    public required IdentityRedirectManager RedirectManager { get; set; }

    /// <summary>
    /// Every use below goes through the null-conditional operator, so error reporting is skipped
    /// when no service is set.
    /// </summary>
    [Inject]
    public required MessageService MessageService { get; set; }
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Cascaded request context, used here only to set a 404 status when no user matches UserId.
    /// </summary>
    [CascadingParameter]
    private HttpContext HttpContext { get; set; }

    [SupplyParameterFromQuery]
    private string UserId { get; set; }

    /// <summary>
    /// Base64url-encoded text that is decoded to UTF-8 before it reaches the user manager.
    /// </summary>
    [SupplyParameterFromQuery]
    private string ConfirmationCode { get; set; }

    /// <summary>
    /// Optional; after a successful confirmation, a non-blank value is copied unchanged into
    /// ResetLink.
    /// </summary>
    [SupplyParameterFromQuery]
    public string ResetCode { get; set; }

    /// <summary>
    /// Becomes true only after ConfirmEmailAsync succeeds; while it is false, BuildRenderTree shows
    /// Message in place of a link.
    /// </summary>
    public bool ShowSucess { get; private set; }
    /// <summary>
    /// Stays null unless confirmation succeeded with a ResetCode, so a non-null value also means
    /// ShowSucess is true. The render uses it to pick the reset link and the reset title.
    /// </summary>
    public string ResetLink { get; private set; }

    /// <summary>
    /// Initial text, shown while initialization runs and still shown after any failure, since the
    /// failure paths leave it unchanged.
    /// </summary>
    private string Message { get; set; } = "Confirming User Account";

    /// <summary>
    /// Runs when the component initializes and sets all the outcome state that the render depends
    /// on.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Each guard below throws into the catch at the end, so every invalid input ends in the
        // same generic error message and no exception leaves the component.
        try
        {
            if (UserManager == null)
                throw new ArgumentNullException("UserManager", "User manager is null.");
            // Blank or whitespace-only values count as missing, not only null.
            if (string.IsNullOrWhiteSpace(UserId))
                throw new ArgumentNullException("UserId", "UserId is null.");
            if (string.IsNullOrWhiteSpace(ConfirmationCode))
                throw new ArgumentNullException("ConfirmationCode", "ConfirmationCode is null.");

            // Looks the user up by the raw UserId string; a null result means no account has that
            // id.
            var user = await UserManager.FindByIdAsync(UserId);
            if (user == null)
            {
                // The status code is set before throwing so that the response carries 404, even
                // though the catch still reports the generic error.
                HttpContext.Response.StatusCode = 404;
                throw new ArgumentNullException("user", "User is null.");
            }

            // Reverses the base64url encoding of the token's UTF-8 bytes; for example, the query
            // value dG9rZW4 decodes to the text token. Malformed input makes the decoder throw,
            // and that throw also lands in the catch.
            var code = System.Text.Encoding.UTF8.GetString(
                Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlDecode(ConfirmationCode));

            // Identity checks the token against this user and marks the email confirmed. A token
            // that does not validate comes back as a failed result carrying error descriptions,
            // not as an exception.
            var newUserResult = await UserManager.ConfirmEmailAsync(user, code);
            if (newUserResult.Succeeded)
            {
                // A blank ResetCode means a plain confirmation, which the render ends with a link
                // to the login page.
                if (string.IsNullOrWhiteSpace(ResetCode))
                {
                    Message = "Thank you for confirming your account.";
                    ShowSucess = true;

                    // Yields once and then asks for a re-render through the component's
                    // dispatcher, so the updated ShowSucess value reaches the output.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                else
                {
                    Message = "Thank you for confirming your account. You'll be redirected to set your new password.";
                    // A relative link carrying the query values as they arrived; for UserId 42 and
                    // ResetCode abc it reads
                    // Account/ResetPassword?userId=42&resetCode=abc&allowAnonymous=true.
                    ResetLink = $"Account/ResetPassword?userId={UserId}&resetCode={ResetCode}&allowAnonymous=true";
                    ShowSucess = true;

                    // Same yield and re-render as the plain branch, here also carrying the new
                    // ResetLink into the output.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            else
            {
                // Shows each Identity error description; ShowSucess stays false, so the page still
                // shows the initial Message.
                MessageService?.ShowErrors(newUserResult.Errors.Select(x => x.Description).ToList());
            }
        }
        catch (Exception ex)
        {
            // Catches every throw above, including the guards, the 404 case and decoding failures,
            // and passes the exception along with a fixed text.
            MessageService?.ShowError("Unable to confirm user. Please try again.", ex);
        }
    }

    /// <summary>
    /// The render tree is built by hand. Each sequence number is a fixed constant tied to its
    /// source position, and Blazor's diffing uses these to match frames between renders. New frames
    /// therefore need new, unique numbers rather than reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the document title through PageTitle from a localized key.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Auth.Email.ConfirmPageTitle"].Value);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        // A centered column holding the heading and exactly one of the three outcome branches
        // below.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-lg tw-text-primary");
        builder.AddContent(8, L["Auth.Email.ConfirmUser"].Value);
        builder.CloseElement();

        // Shown while confirmation is pending or after it failed.
        if (!ShowSucess)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-secondary tw-text-center");
            builder.AddContent(11, Message);
            builder.CloseElement();
        }
        else if (ResetLink != null)
        {
            // Successful confirmation that carried a reset code: a link to the reset page built in
            // OnInitializedAsync.
            builder.OpenElement(12, "div");
            builder.AddContent(13, L["Auth.Email.AccountConfirmed"].Value);
            builder.AddContent(14, " ");
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "class", "tw-underline");
            builder.AddAttribute(17, "href", ResetLink);
            builder.AddContent(18, L["Auth.Email.ClickToResetPassword"].Value);
            builder.CloseElement();
            builder.AddContent(19, ".");
            builder.CloseElement();
        }
        else
        {
            // Successful confirmation without a reset code: a link to the login page.
            builder.OpenElement(20, "div");
            builder.AddContent(21, L["Auth.Email.AccountConfirmed"].Value);
            builder.AddContent(22, " ");
            builder.OpenElement(23, "a");
            builder.AddAttribute(24, "class", "tw-underline");
            builder.AddAttribute(25, "href", "Account/Login");
            builder.AddContent(26, L["Auth.Email.ClickToLogin"].Value);
            builder.CloseElement();
            builder.AddContent(27, ".");
            builder.CloseElement();
        }
        // Closes the outer column div opened at sequence 4.
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n\r\n");

        // Sends its content to the section named account-title, which appears wherever a matching
        // section outlet is placed rather than at this spot.
        builder.OpenComponent<SectionContent>(29);
        builder.AddComponentParameter(30, "SectionName", "account-title");
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(section =>
        {
            // Picks the combined confirm-and-reset title when a reset link exists and the plain
            // confirmation title otherwise; the early return ensures that only one div is written.
            if (ResetLink != null)
            {
                section.OpenElement(32, "div");
                section.AddContent(33, L["Auth.Email.ConfirmAndResetTitle"].Value);
                section.CloseElement();
                return;
            }
            section.OpenElement(34, "div");
            section.AddContent(35, L["Auth.Email.ConfirmAccountTitle"].Value);
            section.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(36, "\r\n");

        // Supplies the inline SVG constant to the account-image section on every render.
        builder.OpenComponent<SectionContent>(37);
        builder.AddComponentParameter(38, "SectionName", "account-image");
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(section =>
        {
            section.AddMarkupContent(40, AccountImageMarkup);
        }));
        builder.CloseComponent();
    }
}
