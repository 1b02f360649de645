/*
 * Shows an always-open purchase dialog that contains a pricing-table custom element and a
 * localized close button. Both the dialog's own close event and the button call the parent's
 * OnClose, so the parent decides when to stop rendering it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Stripe;

/// <summary>
/// StripePurchaseDialog component that encapsulates the Stripe pricing table and purchase dialog.
///
/// This component provides:
/// - Stripe pricing table display
/// - Purchase dialog shell (SuperDialog wrapper)
/// - A close button
///
/// Usage:
/// &lt;StripePurchaseDialog OnClose="HandleCloseDialog" /&gt;
/// </summary>
public class StripePurchaseDialog : ComponentBase
{
    /// <summary>
    /// Localizer
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Callback to handle dialog close event
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        // Hard-coded true, so this component cannot hide itself. The dialog stays visible for as
        // long as the parent keeps rendering it.
        builder.AddComponentParameter(1, "IsDialogShown", true);
        builder.AddComponentParameter(2, "ContainerMode", true);
        builder.AddComponentParameter(3, "Width", "90%");
        builder.AddComponentParameter(4, "Height", "90%");
        // Creating the callback with this as receiver forwards the close to the parent's OnClose,
        // and this component then re-renders after the handler completes.
        builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
        // The fragment runs only when SuperDialog renders ContainerContent. Its sequence numbers
        // continue from 7 so they stay distinct from the outer tree.
        builder.AddAttribute(6, "ContainerContent", new RenderFragment(RenderContainerContent));
        builder.CloseComponent();
    }

    private void RenderContainerContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-bg-primary tw-w-full tw-h-full tw-p-8");
        // Inserted as raw markup so the browser handles the custom element as plain HTML. Blazor
        // does not diff its contents and only replaces the block if this string changes.
        builder.AddMarkupContent(9, "<div class=\"tw-w-full tw-flex-1 \"><stripe-pricing-table pricing-table-id=\"PRICING_TABLE_ID\" publishable-key=\"STRIPE_PUBLISHABLE_KEY\"></stripe-pricing-table></div>");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-mx-auto tw-p-4");
        builder.OpenElement(12, "button");
        // Uses the same OnClose path as the dialog's own close event, so both ways of closing
        // behave identically.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        builder.AddAttribute(14, "class", "tw-w-60 tw-px-4 tw-py-2 tw-text-sm tw-font-semibold tw-flex tw-items-center tw-justify-center tw-rounded-lg tw-bg-background tw-text-primary hover:tw-bg-opacity-80");
        // IStringLocalizer returns the key name itself when no resource matches, so a missing
        // entry shows "Action.Close" on the button.
        builder.AddContent(15, L["Action.Close"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
