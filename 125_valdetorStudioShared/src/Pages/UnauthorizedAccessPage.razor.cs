/*
 * Serves the /unauthorized route and draws content only for a signed-in user. That content is an
 * inline SVG illustration, localized forbidden-access text, a clickable heading that reloads the
 * application root and, on non-desktop builds, a sign-out link. OnInitializedAsync reads the
 * cascaded authentication state and stores its principal in User, which BuildRenderTree then
 * checks. Without that state, or for an anonymous user, only three nested empty layout divs are
 * rendered. The illustration mixes fixed markup constants, inserted verbatim, with shapes built by
 * AddThemedShape, whose fill color is looked up from the application theme at render time.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages
{
    [Route("/unauthorized")]
    public class UnauthorizedAccessPage : ComponentBase
    {
        #region Fields

        /// <summary>
        /// Newline plus spaces placed around the markup fragments so each element keeps its own
        /// line when inserted. It only adds whitespace text nodes inside the svg and does not
        /// change what is drawn.
        /// </summary>
        private const string Indent = "\r\n                        ";

        /// <summary>
        /// Fixed-color SVG elements emitted as one raw block before the first themed shape.
        /// AddMarkupContent inserts this text without encoding, so every fragment must stay
        /// well-formed SVG with escaped quotes, or the surrounding svg element can break.
        /// </summary>
        private const string BackdropMarkup =
            "<circle cx=\"332.47856\" cy=\"254\" r=\"254.00001\" fill=\"#f2f2f2\"></circle>" + Indent +
            "<path d=\"M498.46363,113.58835H33.17063c-.99774-.02133-1.78931-.84746-1.76797-1.84521,.02069-.96771,.80026-1.74727,1.76797-1.76796H498.46363c.99774,.02133,1.78931,.84746,1.76794,1.84521-.02069,.96771-.80023,1.74727-1.76794,1.76796Z\" fill=\"#cacaca\"></path>" + Indent +
            "<rect x=\"193.77441\" y=\"174.47256\" width=\"163.61147\" height=\"34.98639\" rx=\"17.49318\" ry=\"17.49318\" fill=\"#fff\"></rect>" + Indent +
            "<path d=\"M128.17493,244.44534H422.98542c9.66122,0,17.49316,7.83197,17.49316,17.49319h0c0,9.66122-7.83194,17.49319-17.49316,17.49319H128.17493c-9.66122,0-17.49318-7.83197-17.49318-17.49319h0c0-9.66122,7.83196-17.49319,17.49318-17.49319Z\" fill=\"#fff\"></path>" + Indent +
            "<path d=\"M128.17493,314.41812H422.98542c9.66122,0,17.49316,7.83197,17.49316,17.49319h0c0,9.66122-7.83194,17.49319-17.49316,17.49319H128.17493c-9.66122,0-17.49318-7.83197-17.49318-17.49319h0c0-9.66122,7.83196-17.49319,17.49318-17.49319Z\" fill=\"#fff\"></path>" + Indent +
            "<path d=\"M91.64085,657.75932l-.69385-.06793c-23.54068-2.42871-44.82135-15.08929-58.18845-34.61835-3.66138-5.44159-6.62299-11.32251-8.815-17.50409l-.21069-.58966,.62375-.05048c7.44699-.59924,15.09732-1.86292,18.49585-2.46417l-21.91473-7.42511-.1355-.65033c-1.29926-6.10406,1.24612-12.38458,6.4285-15.86176,5.19641-3.64447,12.08731-3.76111,17.40405-.29449,2.38599,1.52399,4.88162,3.03339,7.29489,4.49359,8.29321,5.01636,16.8688,10.20337,23.29828,17.30121,9.74951,10.97778,14.02298,25.76984,11.63,40.25562l4.7829,17.47595Z\" fill=\"#f2f2f2\"></path>" + Indent +
            "<polygon points=\"171.30016 646.86102 182.10017 646.85999 187.23916 605.198 171.29716 605.19897 171.30016 646.86102\" fill=\"#a0616a\"></polygon>" + Indent +
            "<path d=\"M170.9192,658.12816l33.21436-.00122v-.41998c-.00049-7.13965-5.78833-12.92737-12.92798-12.92773h-.00079l-6.06702-4.60278-11.3197,4.60345-2.89941,.00012,.00055,13.34814Z\" fill=\"#2f2e41\"></path>" + Indent +
            "<polygon points=\"84.74116 616.94501 93.38016 623.42603 122.49316 593.185 109.74116 583.61902 84.74116 616.94501\" fill=\"#a0616a\"></polygon>" + Indent +
            "<path d=\"M77.67448,625.72966l26.569,19.93188,.25208-.336c4.2843-5.71136,3.12799-13.81433-2.58279-18.09937l-.00064-.00049-2.09079-7.32275-11.81735-3.11102-2.31931-1.73993-8.01019,10.67767Z\" fill=\"#2f2e41\"></path>" + Indent +
            "<path d=\"M120.64463,451.35271s.59625,16.26422,1.3483,29.30737c.12335,2.13916-4.88821,4.46301-4.75842,6.7901,.08609,1.54395,1.02808,3.04486,1.1156,4.65472,.09235,1.69897-1.20822,3.20282-1.1156,4.95984,.09052,1.71667,1.57422,3.6853,1.66373,5.44244,.96317,18.9093,4.45459,41.54633,.9584,47.87439-1.72299,3.11871-23.68533,46.32446-23.68533,46.32446,0,0,12.23666,18.35498,15.73285,12.23663,4.61771-8.08099,40.20615-45.88745,40.20615-53.10712,0-7.21088,8.23346-61.25323,8.23346-61.25323l5.74103,31.98169,2.63239,6.33655-.82715,3.71997,1.70117,5.02045,.09192,4.96838,1.65619,9.22614s-4.98199,71.88159-2.17633,73.88312c2.81439,2.01038,16.44086,5.62018,18.04901,2.01038,1.59955-3.6098,12.0108-75.01947,12.0108-75.01947,0,0,1.6781-32.72424,3.49622-63.14111,.1048-1.76556,1.34607-3.89825,1.4422-5.63763,.11365-2.01898-.67297-4.64111-.56818-6.599,.11365-2.24628,1.11005-3.82831,1.20618-5.97852,.74292-16.6156-3.42761-36.84912-4.7561-38.84192-4.01202-6.01343-7.62177-10.82074-7.62177-10.82074,0,0-54.03558-17.75403-68.47485,.28625l-3.30185,25.37585Z\" fill=\"#2f2e41\"></path>" + Indent;

        /// <summary>
        /// Each of the remaining markup constants sits between two specific themed shapes in
        /// BuildRenderTree. SVG paints later elements over earlier ones, so the position of each
        /// constant in the render order decides what it covers and what covers it.
        /// </summary>
        private const string ArmMarkup =
            Indent +
            "<path d=\"M287.43909,337.57097c-2.23248,4.23007-7.47144,5.84943-11.70148,3.61694-.45099-.23804-.88013-.51541-1.28229-.82895l-46.26044,29.37308,.13336-15.9924,44.93842-26.07846c3.20093-3.58887,8.70514-3.90332,12.29401-.70239,3.00305,2.67844,3.7796,7.0657,1.87842,10.61218Z\" fill=\"#a0616a\"></path>" + Indent;

        private const string HeadMarkup =
            Indent +
            "<circle cx=\"167.29993\" cy=\"248.60526\" r=\"24.9798\" fill=\"#a0616a\"></circle>" + Indent +
            "<path d=\"M167.8769,273.59047c-.20135,.00662-.4032,.01108-.6048,.01657-.0863,.22388-.17938,.44583-.2868,.66357l.8916-.68015Z\" fill=\"#2f2e41\"></path>" + Indent +
            "<path d=\"M174.73243,249.29823c.03918,.24612,.09912,.48846,.17914,.72449-.03302-.24731-.09308-.49026-.17914-.72449Z\" fill=\"#2f2e41\"></path>" + Indent +
            "<path d=\"M192.59852,224.6942c-1.0282,3.19272-1.94586-.85715-5.32825-.12869-4.06885,.87625-8.80377,.57532-12.13586-1.91879-4.96478-3.64273-11.39874-4.62335-17.22333-2.62509-5.70154,2.01706-15.25348,3.43933-16.73907,9.30179-.51642,2.03781-.7215,4.24933-1.97321,5.9382-1.09436,1.47662-2.82166,2.31854-4.26608,3.45499-4.87726,3.83743-1.14954,14.73981,1.15881,20.50046,2.30838,5.76065,7.60355,9.95721,13.42526,12.10678,5.63281,2.07977,11.7464,2.44662,17.75531,2.28317,1.04517-2.7106,.59363-5.84137-.26874-8.65134-.93359-3.04199-2.31592-5.97791-2.70593-9.13599s.46643-6.74527,3.11444-8.50986c2.4339-1.62192,6.39465-.63388,7.32062,1.98843-.54028-3.27841,2.7807-6.4509,6.20508-7.00882,3.67651-.599,7.35291,.72833,11.01886,1.38901s2.36475-14.77301,.64209-18.98425Z\" fill=\"#2f2e41\"></path>" + Indent;

        private const string CrossAndHandMarkup =
            Indent +
            "<path d=\"M294.78675,264.41051l-13.42828,13.42828-13.42828-13.42828c-2.17371-2.17374-5.69806-2.17374-7.87177,0s-2.17371,5.69803,0,7.87177l13.42828,13.42828-13.42828,13.42828c-2.17169,2.17575-2.1684,5.70007,.00739,7.87177,2.17285,2.16879,5.69153,2.16879,7.86438-.00003l13.42828-13.42828,13.42828,13.42828c2.17578,2.17169,5.70007,2.1684,7.87177-.00735,2.16882-2.17288,2.16882-5.6915,0-7.86438l-13.42828-13.42828,13.42828-13.42828c2.17371-2.17374,2.17371-5.69803,0-7.87177s-5.69806-2.17374-7.87177,0h0Z\" fill=\"#fff\"></path>" + Indent +
            "<path d=\"M261.21387,242.74385c1.5069,4.53946-.95154,9.44101-5.49097,10.94791-.48401,.16064-.9812,.27823-1.4859,.35141l-10.83051,53.71692-11.44788-11.16785,12.29266-50.48209c-.37366-4.7944,3.21008-8.98395,8.00452-9.3576,4.01166-.31265,7.71509,2.16425,8.95807,5.9913Z\" fill=\"#a0616a\"></path>" + Indent;

        private const string GroundLineMarkup =
            Indent +
            "<path d=\"M272.93684,658.99046l-271.75,.30731c-.65759-.00214-1.18896-.53693-1.18683-1.19452,.00211-.6546,.53223-1.18469,1.18683-1.18683l271.75-.30731c.65759,.00214,1.18896,.53693,1.18683,1.19452-.00208,.6546-.53223,1.18469-1.18683,1.18683Z\" fill=\"#cacaca\"></path>" + Indent;

        /// <summary>
        /// Every visible text on the page is looked up from this localizer by key during each
        /// render.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Supplied by an ancestor that cascades authentication state. It is null when no such
        /// ancestor exists, which is why OnInitializedAsync checks it before awaiting.
        /// </summary>
        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationStateTask { get; set; }

        #endregion Fields

        #region Properties

        /// <summary>
        /// Holds the principal taken from the cascaded authentication state. It stays null when
        /// that state is absent, and a null value makes BuildRenderTree skip all content.
        /// </summary>
        public ClaimsPrincipal User { get; set; }
        /// <summary>
        /// Used only by the home heading's click handler, which calls it with a null-conditional,
        /// so a null value makes the click do nothing.
        /// </summary>
        [Inject]
        public NavigationManager Navigator { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Blazor renders once before this awaited task finishes, so the first render sees User as
        /// null and shows only the empty containers. After the task completes, the component
        /// re-renders with the stored principal. This method runs once per component instance, so
        /// later changes to authentication state are not read here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (AuthenticationStateTask != null)
            {
                var authstate = await AuthenticationStateTask;
                User = authstate.User;
            }
        }

        /// <summary>
        /// Only the database login maps to a sign-out route. Desktop and every other method give an
        /// empty string. The path is relative, so it resolves against the document base.
        /// </summary>
        private string GenerateSignoutEndpoint()
        {
            // The global authentication method is read on each call, so each render uses its
            // current value.
            switch (CyraNexStaticInfo.AuthenticationMethod)
            {
                case AuthenticationType.Desktop:
                    return string.Empty;

                case AuthenticationType.Identity:
                    return "Account/SignOut";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves a theme color name such as "primary" or "secondary" to the hex string used as
        /// an SVG fill. It is called on every render, so a theme change appears the next time this
        /// page re-renders.
        /// </summary>
        private static string ThemeColor(string name)
        {
            return valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName(name);
        }

        /// <summary>
        /// Opens one SVG element at the given sequence number, writes each name/value pair at the
        /// following numbers, and writes the themed fill last. A shape with n attributes therefore
        /// takes n + 2 consecutive sequence numbers. For example, a path at 14 with only "d" uses
        /// 14 for the element, 15 for d and 16 for fill, which is why the next call in
        /// BuildRenderTree starts at 17. Blazor diffs the tree by these numbers, so the literal
        /// starting values chosen by callers must leave each range free.
        /// </summary>
        private static void AddThemedShape(RenderTreeBuilder builder, int sequence, string element, string colorName, params (string Name, string Value)[] attributes)
        {
            builder.OpenElement(sequence, element);
            for (var i = 0; i < attributes.Length; i++)
            {
                // Attribute i is written at sequence + 1 + i, which keeps the caller's order and
                // leaves no gaps.
                builder.AddAttribute(sequence + 1 + i, attributes[i].Name, attributes[i].Value);
            }
            // Fill is written after all caller attributes and always comes from the theme lookup.
            builder.AddAttribute(sequence + 1 + attributes.Length, "fill", ThemeColor(colorName));
            builder.CloseElement();
        }

        /// <summary>
        /// Builds three nested full-size flex containers. Only when User is authenticated does it
        /// fill the innermost container with the illustration and text. The innermost container
        /// centers its children in a column with vertical spacing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-overflow-hidden");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-6 tw-font-Poppins tw-justify-center tw-items-center");

            // A null User or a null Identity counts as not authenticated, as does an identity
            // whose IsAuthenticated is false.
            var isAuthenticated = User?.Identity != null && User.Identity.IsAuthenticated;
            if (isAuthenticated)
            {
                // The max-height and max-width classes cap the illustration's size. flex-1 lets it
                // take the free column space up to that cap.
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tw-flex-1 tw-max-h-96 tw-max-w-96");

                builder.OpenElement(8, "svg");
                builder.AddAttribute(9, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(10, "xmlns:xlink", "http://www.w3.org/1999/xlink");
                builder.AddAttribute(11, "class", "tw-w-full tw-h-full tw-object-contain");
                // The viewBox sets the coordinate space that every coordinate below is written in,
                // so the drawing scales with the svg element's rendered size.
                builder.AddAttribute(12, "viewBox", "0 0 586.47858 659.29778");

                // Fixed markup goes first, so every themed shape that follows is painted over it.
                builder.AddMarkupContent(13, BackdropMarkup);
                AddThemedShape(builder, 14, "path", "secondary",
                    ("d", "M174.53779,284.10378l-21.4209-4.28418-9.9964,13.56656h0c-18.65262,18.34058-18.93359,34.52753-15.60379,60.47382v36.41553l-2.41,24.41187s-8.53156,17.84521,.26788,22.00006,66.59857,3.80066,72.117,2.14209,.73517-3.69482-.71399-11.4245c-2.72211-14.51929-.90131-7.51562-.71399-12.13849,2.68585-66.31363-3.57013-93.5379-4.20544-100.69376l-10.89398-19.75858-6.42639-10.71042Z"));

                // Placed between two themed shapes, so it paints over the first and under the
                // second.
                builder.AddMarkupContent(17, ArmMarkup);
                AddThemedShape(builder, 18, "path", "secondary",
                    ("d", "M157.62488,302.62425l-5.26666-.55807c-4.86633-.50473-9.64093,1.57941-12.57947,5.491-1.12549,1.48346-1.9339,3.18253-2.37491,4.99164l-.00317,.01447c-1.32108,5.44534,.75095,11.15201,5.25803,14.48117l18.19031,13.41101c12.76544,17.24899,36.75653,28.69272,64.89832,37.98978l43.74274-27.16666-15.47186-18.73843-30.00336,16.0798-44.59833-34.52374-.0257-.02075-16.97424-10.936-4.79169-.5152Z"));

                builder.AddMarkupContent(21, HeadMarkup);
                // The element, its four attributes and the fill take sequence numbers 22 through
                // 27, so the next markup block starts at 28.
                AddThemedShape(builder, 22, "circle", "primary",
                    ("cx", "281.3585"),
                    ("cy", "285.71051"),
                    ("r", "51.12006"),
                    ("transform", "translate(-26.58509 542.54478) rotate(-85.26884)"));

                // This block and the ground-line block at 32 follow the same rule: each is drawn
                // over every element before it and under every element after it.
                builder.AddMarkupContent(28, CrossAndHandMarkup);
                AddThemedShape(builder, 29, "path", "secondary",
                    ("d", "M146.12519,312.22478l-4.04883,3.41412c-3.73322,3.16214-5.53476,8.05035-4.74649,12.87888,.29129,1.83917,.95773,3.59879,1.95786,5.16949l.00824,.0123c3.01477,4.72311,8.5672,7.17865,14.08978,6.23117l22.27075-3.84171c21.28461,2.72995,46.15155-6.65967,72.34302-20.53055l10.67969-50.37274-24.23297-1.80811-9.16821,32.78271-55.78815,8.28149-.03278,.00415-19.64294,4.67767-3.68896,3.1011Z"));

                builder.AddMarkupContent(32, GroundLineMarkup);

                // The g element has no fill of its own, and each child still gets its themed fill.
                // The ellipses at 34, 40 and 46 each take six numbers (element, four attributes,
                // fill). The one-attribute paths from 52 take three each and end at 69, so the
                // text below starts at 70.
                builder.OpenElement(33, "g");
                AddThemedShape(builder, 34, "ellipse", "secondary", ("cx", "56.77685"), ("cy", "82.05834"), ("rx", "8.45661"), ("ry", "8.64507"));
                AddThemedShape(builder, 40, "ellipse", "secondary", ("cx", "85.9906"), ("cy", "82.05834"), ("rx", "8.45661"), ("ry", "8.64507"));
                AddThemedShape(builder, 46, "ellipse", "secondary", ("cx", "115.20435"), ("cy", "82.05834"), ("rx", "8.45661"), ("ry", "8.64507"));
                AddThemedShape(builder, 52, "path", "secondary",
                    ("d", "M148.51577,88.89113c-.25977,0-.51904-.10059-.71484-.30078l-5.70605-5.83301c-.38037-.38867-.38037-1.00977,0-1.39844l5.70605-5.83252c.38721-.39453,1.021-.40088,1.41406-.01562,.39502,.38623,.40186,1.01953,.01562,1.41406l-5.02197,5.1333,5.02197,5.13379c.38623,.39453,.37939,1.02783-.01562,1.41406-.19434,.19043-.44678,.28516-.69922,.28516Z"));
                AddThemedShape(builder, 55, "path", "secondary",
                    ("d", "M158.10415,88.89113c-.25244,0-.50488-.09473-.69922-.28516-.39502-.38623-.40186-1.01904-.01562-1.41406l5.02148-5.13379-5.02148-5.1333c-.38623-.39453-.37939-1.02783,.01562-1.41406,.39404-.38672,1.02783-.37939,1.41406,.01562l5.70557,5.83252c.38037,.38867,.38037,1.00977,0,1.39844l-5.70557,5.83301c-.1958,.2002-.45508,.30078-.71484,.30078Z"));
                AddThemedShape(builder, 58, "path", "secondary",
                    ("d", "M456.61398,74.41416h-10.60999c-1.21002,0-2.19,.97998-2.19,2.19v10.62c0,1.21002,.97998,2.19,2.19,2.19h10.60999c1.21002,0,2.20001-.97998,2.20001-2.19v-10.62c0-1.21002-.98999-2.19-2.20001-2.19Z"));
                AddThemedShape(builder, 61, "path", "secondary",
                    ("d", "M430.61398,74.41416h-10.60999c-1.21002,0-2.19,.97998-2.19,2.19v10.62c0,1.21002,.97998,2.19,2.19,2.19h10.60999c1.21002,0,2.20001-.97998,2.20001-2.19v-10.62c0-1.21002-.98999-2.19-2.20001-2.19Z"));
                AddThemedShape(builder, 64, "path", "secondary",
                    ("d", "M481.11398,74.91416h-10.60999c-1.21002,0-2.19,.97998-2.19,2.19v10.62c0,1.21002,.97998,2.19,2.19,2.19h10.60999c1.21002,0,2.20001-.97998,2.20001-2.19v-10.62c0-1.21002-.98999-2.19-2.20001-2.19Z"));
                AddThemedShape(builder, 67, "path", "secondary",
                    ("d", "M321.19229,78.95414h-84.81c-1.48004,0-2.67004,1.20001-2.67004,2.67004s1.19,2.66998,2.67004,2.66998h84.81c1.46997,0,2.66998-1.20001,2.66998-2.66998s-1.20001-2.67004-2.66998-2.67004Z"));
                // These three calls close the g group, the svg and the size-capped div, in that
                // order. The text elements that follow are therefore siblings of that div inside
                // the centered column.
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(70, "h2");
                builder.AddAttribute(71, "class", "tw-font-bold tw-text-3xl tw-text-secondary");
                // AddContent encodes the localized string as text, so a translation containing
                // angle brackets is shown literally instead of being parsed as markup.
                builder.AddContent(72, L["Error.Forbidden"].Value);
                builder.CloseElement();
                // Whitespace-only markup between sibling elements. It matches the spacing of
                // hand-written markup and adds no visible content.
                builder.AddMarkupContent(73, "\r\n                ");

                builder.OpenElement(74, "p");
                builder.AddAttribute(75, "class", "tw-font-medium tw-text-secondary");
                builder.AddContent(76, L["Error.ForbiddenMessage"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(77, "\r\n                ");

                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "tw-my-8");

                builder.OpenElement(80, "h3");
                builder.AddAttribute(81, "class", "tw-text-center tw-font-bold");
                builder.AddContent(82, L["Error.ForbiddenDetail"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(83, "\r\n                    ");

                builder.OpenElement(84, "h5");
                builder.AddAttribute(85, "class", "tw-text-center tw-font-bold");
                builder.AddContent(86, L["Error.ContactAdminPermission"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(87, "\r\n                    ");

                builder.OpenElement(88, "h5");
                builder.AddAttribute(89, "class", "tw-text-center tw-font-bold tw-underline tw-cursor-pointer");
                // The callback is created with this component as receiver, so Blazor re-renders
                // the page after the handler runs. Passing forceLoad as true makes the browser
                // load the root URL as a full page load instead of a client-side route change.
                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigator?.NavigateTo("/", true)));
                builder.AddContent(91, L["Common.Home"].Value);
                builder.CloseElement();

                // Desktop builds get no sign-out link. Elsewhere the link target comes from
                // GenerateSignoutEndpoint and can be an empty string, depending on the configured
                // authentication method.
                if (!CyraNexStaticInfo.IsDesktop)
                {
                    builder.OpenElement(92, "h5");
                    builder.AddAttribute(93, "class", "tw-text-center tw-font-bold");
                    builder.OpenElement(94, "a");
                    builder.AddAttribute(95, "class", "tw-underline");
                    builder.AddAttribute(96, "href", GenerateSignoutEndpoint());
                    builder.AddContent(97, L["Nav.SignOut"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Closes the tw-my-8 details div opened at sequence 78. That div holds the detail
                // heading, the contact line, the home heading and the optional sign-out link.
                builder.CloseElement();
            }

            // These close the centered column, the overflow-hidden area and the outer container.
            // They run on both branches, so open and close calls stay balanced whether or not
            // content was added.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion Methods
    }
}
