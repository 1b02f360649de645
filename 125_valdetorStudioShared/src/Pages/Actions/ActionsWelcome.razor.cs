/*
 * Renders the empty-state view of the actions area: a centered, responsive grid of three cards.
 * Two cards offer a large SuperButton that forwards its click to a parent-supplied callback, and
 * the third shows a self-serve help link and a mail link. All visible text comes from the injected
 * localizer by resource key. Icons and the mail link are constant HTML strings inserted as raw
 * markup. BuildRenderTree lays out the cards and gives each button its inner label row through a
 * private builder method passed as the ChildContent fragment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Actions
{
	/// <summary>
	/// Component displayed when no actions exist; provides options for creating different action types.
	/// </summary>
	public class ActionsWelcome : ComponentBase
	{
		/// <summary>
		/// The icon strings are written into the tree with AddMarkupContent, so they are inserted
		/// as HTML rather than encoded text. Any edit must keep each one a complete, well-formed
		/// element.
		/// </summary>
		private const string EmailIconSvg = "<svg class=\"tw-w-6 tw-h-6 tw-text-primary\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M0 3v18h24v-18h-24zm21.518 2l-9.518 7.713-9.518-7.713h19.036zm-19.518 14v-11.817l10 8.104 10-8.104v11.817h-20z\"></path></svg>";

		private const string PlusIconSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-5 tw-h-5\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 6v12m6-6H6\"></path></svg>";

		private const string WarningIconSvg = "<svg class=\"tw-w-5 tw-h-5 tw-text-primary\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M12 1l-12 22h24l-12-22zm-1 8h2v7h-2v-7zm1 11.25c-.69 0-1.25-.56-1.25-1.25s.56-1.25 1.25-1.25 1.25.56 1.25 1.25-.56 1.25-1.25 1.25z\"></path></svg>";

		private const string HelpIconSvg = "<svg class=\"tw-w-5 tw-h-5 tw-text-primary\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm0 18.25c-.69 0-1.25-.56-1.25-1.25s.56-1.25 1.25-1.25c.691 0 1.25.56 1.25 1.25s-.559 1.25-1.25 1.25zm1.961-5.928c-.904.975-.947 1.514-.935 2.178h-2.005c-.007-1.475.02-2.125 1.431-3.468.573-.544 1.025-.975.962-1.821-.058-.805-.73-1.226-1.365-1.226-.709 0-1.538.527-1.538 2.013h-2.01c0-2.4 1.409-3.95 3.59-3.95 1.036 0 1.942.339 2.55.955.57.578.865 1.372.854 2.298-.016 1.383-.857 2.291-1.534 3.021z\"></path></svg>";

		private const string ExternalLinkIconSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M21 13v10h-21v-19h12v2h-10v15h17v-8h2zm3-12h-10.988l4.035 4-6.977 7.07 2.828 2.828 6.977-7.07 4.125 4.172v-11z\"></path></svg>";

		/// <summary>
		/// The mail link is a whole anchor kept as one markup string, unlike the self-serve link,
		/// which is built element by element. Its address appears both in the href and as the
		/// visible text, so both must be changed together. The embedded line breaks and spaces
		/// become part of the rendered whitespace.
		/// </summary>
		private const string SupportMailLink = "<a class=\"tw-text-primary hover:tw-text-primary/80 tw-font-medium tw-text-sm hover:tw-underline tw-flex tw-items-center tw-gap-2\" href=\"mailto:support@helpdesk.example\"><svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M0 3v18h24v-18h-24zm21.518 2l-9.518 7.713-9.518-7.713h19.036zm-19.518 14v-11.817l10 8.104 10-8.104v11.817h-20z\"></path></svg>\r\n                    support@helpdesk.example\r\n                </a>";

		/// <summary>
		/// These class strings are shared by all three cards' headers, titles and text, and by both
		/// button label rows. Changing one restyles every place that uses it.
		/// </summary>
		private const string CardHeaderClass = "tw-flex tw-items-center tw-space-x-3";
		private const string CardTitleClass = "tw-text-xl tw-font-semibold tw-text-headertext";
		private const string CardTextClass = "tw-text-sm tw-text-bodytext tw-leading-relaxed";
		private const string ButtonContentClass = "tw-flex tw-items-center tw-space-x-2";
		private const string LinkClass = "tw-text-primary hover:tw-text-primary/80 tw-font-medium tw-text-sm hover:tw-underline tw-flex tw-items-center tw-gap-2";

		/// <summary>
		/// Localizer for the shared resources.
		/// </summary>
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		/// <summary>
		/// Event callback that is triggered when the user clicks the "Create a Grid Email" button.
		/// This allows the parent component to handle the creation of a new grid email action.
		/// </summary>
		[Parameter]
		public EventCallback OnCreateGridEmail { get; set; }

		/// <summary>
		/// Event callback for the creation of a new ai report.
		/// This allows the parent component to handle the creation of a new ai report.
		/// </summary>
		[Parameter]
		public EventCallback OnCreateAIReport { get; set; }

		/// <summary>
		/// Event callback that is triggered when the user clicks the create error report action button.
		/// This allows the parent component to handle the creation of a new  error report action.
		/// </summary>
		[Parameter]
		public EventCallback OnCreateErrorReport { get; set; }

		/// <summary>
		/// Sequence numbers are hard-coded literals because Blazor's diffing matches frames by the
		/// number at each call site across renders. They must stay constant and must not be
		/// computed. The gaps between them are left unused here.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-py-8");
			builder.OpenElement(2, "div");
			// One column below the md breakpoint and two above it. With three cards, the support
			// card wraps onto a second row.
			builder.AddAttribute(3, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 tw-gap-6 tw-max-w-4xl tw-w-full");

			// Grid email card
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "tw-rounded-lg tw-border tw-border-headertext/20 tw-p-6 tw-space-y-4");
			// Only the grid email card sets an inline background colour. The other two cards use
			// the tw-bg-containerwrapper class instead.
			builder.AddAttribute(6, "style", "background-color: #E6E8F7;");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", CardHeaderClass);
			builder.AddMarkupContent(9, EmailIconSvg);
			builder.OpenElement(10, "h2");
			builder.AddAttribute(11, "class", CardTitleClass);
			builder.AddContent(12, L["Actions.GridEmail"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.OpenElement(14, "p");
			builder.AddAttribute(15, "class", CardTextClass);
			builder.AddContent(16, L["Actions.GridEmailDescription"].Value);
			builder.CloseElement();
			builder.OpenComponent<SuperButton>(18);
			// The parent's parameterless callback is wrapped as a MouseEventArgs callback, so the
			// click's event arguments are not passed on to the parent.
			builder.AddComponentParameter(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateGridEmail));
			builder.AddComponentParameter(20, "ButtonSize", ButtonSize.Large);
			// SuperButton renders this fragment as its content. The fragment is built by
			// BuildGridEmailButtonContent with its own sequence numbers.
			builder.AddAttribute(21, "ChildContent", new RenderFragment(BuildGridEmailButtonContent));
			builder.CloseComponent();
			builder.CloseElement();

			// Error and warning report card
			builder.OpenElement(29, "div");
			builder.AddAttribute(30, "class", "tw-bg-containerwrapper tw-rounded-lg tw-border tw-border-headertext/10 tw-p-6 tw-space-y-4");
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", CardHeaderClass);
			builder.AddMarkupContent(33, WarningIconSvg);
			builder.OpenElement(34, "h2");
			builder.AddAttribute(35, "class", CardTitleClass);
			builder.AddContent(36, L["Actions.ErrorWarningReport"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.OpenElement(38, "p");
			builder.AddAttribute(39, "class", CardTextClass);
			builder.AddContent(40, L["Actions.ErrorWarningReportDescription"].Value);
			builder.CloseElement();
			builder.OpenComponent<SuperButton>(42);
			builder.AddComponentParameter(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateErrorReport));
			builder.AddComponentParameter(44, "ButtonSize", ButtonSize.Large);
			// Only the error report button sets ButtonStyle, which makes it visually distinct from
			// the grid email button.
			builder.AddComponentParameter(45, "ButtonStyle", ButtonStyle.Secondary);
			builder.AddAttribute(46, "ChildContent", new RenderFragment(BuildErrorReportButtonContent));
			builder.CloseComponent();
			builder.CloseElement();

			// Support card
			builder.OpenElement(54, "div");
			builder.AddAttribute(55, "class", "tw-bg-containerwrapper tw-rounded-lg tw-border tw-border-headertext/10 tw-p-6 tw-space-y-4");
			builder.OpenElement(56, "div");
			builder.AddAttribute(57, "class", CardHeaderClass);
			builder.AddMarkupContent(58, HelpIconSvg);
			builder.OpenElement(59, "h2");
			builder.AddAttribute(60, "class", CardTitleClass);
			builder.AddContent(61, L["Actions.Support"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.OpenElement(63, "p");
			builder.AddAttribute(64, "class", CardTextClass);
			builder.AddContent(65, L["Actions.SupportDescription"].Value);
			builder.CloseElement();
			// Stacks the self-serve link and the mail link vertically with a small gap.
			builder.OpenElement(67, "div");
			builder.AddAttribute(68, "class", "tw-flex tw-flex-col tw-gap-2");
			builder.OpenElement(69, "a");
			builder.AddAttribute(70, "class", LinkClass);
			builder.AddAttribute(71, "href", "https://helpdesk.example/help-agent/");
			// Opens the help page in a new tab. The rel values keep the new page from reaching
			// this window through window.opener and stop the referrer from being sent.
			builder.AddAttribute(72, "target", "_blank");
			builder.AddAttribute(73, "rel", "noopener noreferrer");
			builder.AddMarkupContent(74, ExternalLinkIconSvg);
			// AddContent encodes the localized text, so markup in a translation is shown
			// literally.
			builder.AddContent(75, L["Actions.SelfServeSupport"].Value);
			builder.CloseElement();
			// Inserted as raw markup in the same column as the self-serve link, after it.
			builder.AddMarkupContent(77, SupportMailLink);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Builds the label row inside the grid email button: the plus icon followed by the
		/// localized action name. tw-whitespace-nowrap keeps the label on a single line even when
		/// the card is narrow.
		/// </summary>
		private void BuildGridEmailButtonContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", ButtonContentClass);
			builder.AddMarkupContent(24, PlusIconSvg);
			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "class", "tw-whitespace-nowrap");
			builder.AddContent(27, L["Actions.CreateGridEmailAction"].Value);
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Mirrors BuildGridEmailButtonContent with the error report label key. Its sequence
		/// numbers fill the range skipped around the error report button in BuildRenderTree.
		/// </summary>
		private void BuildErrorReportButtonContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(47, "div");
			builder.AddAttribute(48, "class", ButtonContentClass);
			builder.AddMarkupContent(49, PlusIconSvg);
			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class", "tw-whitespace-nowrap");
			builder.AddContent(52, L["Actions.CreateErrorReportAction"].Value);
			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
