using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Actions
{
	/// <summary>
	/// Component for the ActionsTitleBar.
	/// This component handles the title area for the Actions pages.
	/// </summary>
	public class ActionsTitleBar : ComponentBase
	{
		/// <summary>
		/// Raw SVG markup for the title icon; AddMarkupContent inserts it unescaped, so it must
		/// stay well-formed markup.
		/// </summary>
		private const string TitleIconSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"tw-object-contain tw-h-5 tw-fill-current\"><path d=\"M12 18l1.291-4h-4.291l6.584-7-1.375 4h3.791l-6 7zm1.5-16c-5.288 0-9.649 3.914-10.377 9h-3.123l4 5.917 4-5.917h-2.847c.711-3.972 4.174-7 8.347-7 4.687 0 8.5 3.813 8.5 8.5s-3.813 8.5-8.5 8.5c-3.015 0-5.662-1.583-7.171-3.957l-1.2 1.775c1.916 2.536 4.948 4.182 8.371 4.182 5.797 0 10.5-4.702 10.5-10.5s-4.703-10.5-10.5-10.5z\"></path></svg>";

		private const string RefreshIconSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M16.023 9.348h4.992v-.001M2.985 19.644v-4.992m0 0h4.992m-4.993 0l3.181 3.183a8.25 8.25 0 0013.803-3.7M4.031 9.865a8.25 8.25 0 0113.803-3.7l3.181 3.182m0-4.991v4.99\"></path></svg>";

		private const string AddIconSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12.002 2c5.518 0 9.998 4.48 9.998 9.998 0 5.517-4.48 9.997-9.998 9.997-5.517 0-9.997-4.48-9.997-9.997 0-5.518 4.48-9.998 9.997-9.998zm-.747 9.25h-3.5c-.414 0-.75.336-.75.75s.336.75.75.75h3.5v3.5c0 .414.336.75.75.75s.75-.336.75-.75v-3.5h3.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3.5v-3.5c0-.414-.336-.75-.75-.75s-.75.336-.75.75z\" fill-rule=\"nonzero\"></path></svg>";

		/// <summary>
		/// Localizer for the shared resources.
		/// </summary>
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		/// <summary>
		/// Event callback triggered when the user clicks the Add New Action button.
		/// </summary>
		[Parameter]
		public EventCallback OnOpenActionsDialog { get; set; }

		/// <summary>
		/// Event callback triggered when the user clicks the Refresh All Actions button.
		/// This enables manual refreshing of all action history records to see the latest status and changes.
		/// </summary>
		[Parameter]
		public EventCallback RefreshActions { get; set; }

		/// <summary>
		/// Task-based method to open the actions dialog.
		/// </summary>
		private async Task OpenActionsDialog()
		{
			await OnOpenActionsDialog.InvokeAsync();
		}

		/// <summary>
		/// Task-based method to refresh the action grid.
		/// </summary>
		private async Task RefreshActionGrid()
		{
			await RefreshActions.InvokeAsync();
		}

		/// <summary>
		/// Sequence numbers are shared across this method and the fragment builders (0–26), so each
		/// number appears once in the component; Blazor diffs by sequence, and a reused number
		/// would make updates match the wrong frames.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<TitleBarHeader>(0);
			builder.AddComponentParameter(1, "Title", L["Nav.Actions"].Value);
			// Sequence 3 is skipped here because BuildTitleIcon uses it for its own content.
			builder.AddAttribute(2, "TitleIconContent", new RenderFragment(BuildTitleIcon));
			builder.AddAttribute(4, "ButtonContent", new RenderFragment(BuildButtonContent));
			builder.CloseComponent();
		}

		private void BuildTitleIcon(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(3, TitleIconSvg);
		}

		private void BuildButtonContent(RenderTreeBuilder builder)
		{
			// Only users who satisfy "ManageActionsPolicy" get the refresh and add links; with no
			// Unauthorized fragment, everyone else sees nothing in their place.
			builder.OpenComponent<AuthorizeView>(5);
			builder.AddComponentParameter(6, "Policy", "ManageActionsPolicy");
			// The authentication state is ignored, because the refresh and add links look the same for
			// every authorized user.
			builder.AddAttribute(7, "Authorized", new RenderFragment<AuthenticationState>(context => b =>
			{
				BuildRefreshButton(b);
				BuildAddButton(b);
			}));
			builder.CloseComponent();
		}

		private void BuildAddButton(RenderTreeBuilder builder)
		{
			// The add link is built inside the AuthorizeView, so only users who pass the policy
			// see it.
			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-4");
			builder.OpenElement(20, "div");
			// The click goes through OpenActionsDialog, which does nothing more than raise
			// OnOpenActionsDialog; when no parent handler is bound, the callback is empty and
			// invoking it does nothing.
			builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenActionsDialog));
			builder.AddAttribute(22, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
			builder.AddMarkupContent(23, AddIconSvg);
			builder.OpenElement(24, "div");
			builder.AddAttribute(25, "class", "tw-text-xs tw-font-bold");
			builder.AddContent(26, L["Actions.AddNewAction"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Uses sequences 8–16, which sit between the AuthorizeView (5–7) and the add link (18–26),
		/// so no number is used twice.
		/// </summary>
		private void BuildRefreshButton(RenderTreeBuilder builder)
		{
			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-space-x-4");
			builder.OpenElement(10, "div");
			// Raises RefreshActions; it is up to the parent to reload the history.
			builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshActionGrid));
			builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
			builder.AddMarkupContent(13, RefreshIconSvg);
			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "tw-text-xs tw-font-bold");
			builder.AddContent(16, L["Actions.RefreshActions"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
