/*
 * Renders a modal connector-setup form by building the render tree in code instead of Razor
 * markup. While IsVisible is false it emits nothing. Otherwise it opens a SuperDialog and passes
 * it header, body and footer fragments. Closing the dialog is forwarded to the parent through
 * OnCancel, and the Save button is wired to HandleCreateConnectorSetup. The body holds a name
 * input, a description textarea and three drop-downs, all produced by a shared RenderSelect helper
 * so they look and behave alike.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    public class DynamicAx2012Dialog : ComponentBase
    {
        /// <summary>
        /// One Tailwind class string shared by the input, the textarea and every select, so all
        /// controls keep the same look.
        /// </summary>
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// Set by the parent and the only switch for rendering; BuildRenderTree emits no frames
        /// while it is false.
        /// </summary>
        [Parameter] public bool IsVisible { get; set; }
        /// <summary>
        /// Raised when SuperDialog reports a close request.
        /// </summary>
        [Parameter] public EventCallback OnCancel { get; set; }

        private void HandleCreateConnectorSetup()
        {
            
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before any frame removes SuperDialog from the tree entirely, so each time
            // the dialog reopens a fresh instance is created.
            if (!IsVisible)
            {
                return;
            }

            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "50%");
            // This is always true here, because the false case has already returned.
            builder.AddComponentParameter(2, "IsDialogShown", IsVisible);
            // Creating the callback with this as receiver makes this component re-render after the
            // parent's OnCancel handler completes.
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnCancel.InvokeAsync(EventCallback.Empty)));
            // Each fragment is its own builder scope, so its sequence numbers restart at 0 without
            // clashing with the outer 0–6.
            builder.AddAttribute(4, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(0, "span");
                header.AddContent(1, "Dynamics AX 2012 Data Connector");
                header.CloseElement();
            }));
            builder.AddAttribute(5, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(6, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(0, "div");
                footer.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-end");
                footer.OpenComponent<SuperButton>(2);
                footer.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCreateConnectorSetup));
                footer.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Save")));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        private static void RenderBody(RenderTreeBuilder body)
        {
            body.OpenElement(0, "div");
            body.OpenElement(1, "label");
            body.AddAttribute(2, "for", "connectorName");
            body.AddContent(3, "Connector Name");
            body.CloseElement();
            body.OpenElement(4, "input");
            body.AddAttribute(5, "type", "text");
            body.AddAttribute(6, "class", InputClass);
            body.AddAttribute(7, "id", "connectorName");
            body.AddAttribute(8, "placeholder", "Enter connector name ");
            body.CloseElement();
            body.CloseElement();

            body.OpenElement(9, "div");
            body.OpenElement(10, "label");
            body.AddAttribute(11, "for", "connectorDescription");
            body.AddContent(12, "Connector Description");
            body.CloseElement();
            body.OpenElement(13, "textarea");
            body.AddAttribute(14, "class", InputClass);
            body.AddAttribute(15, "id", "connectorDescription");
            body.AddAttribute(16, "rows", "3");
            body.CloseElement();
            body.CloseElement();

            // Each select gets its own outer sequence number, 17 to 19. RenderSelect wraps its
            // frames in a region, so the inner numbers 0–13 can repeat across calls.
            RenderSelect(body, 17, "gatewayDatasource", "Gateway Datasource", "Please select a datasource",
                new[] { "1", "2", "3", "4", "5" });
            RenderSelect(body, 18, "processTypes", "Process(es)", "Please select required process(es)",
                new[] { "Procurement", "Accounts Payable", "Accounts Receivable" });
            RenderSelect(body, 19, "updateFrequency", "Update Frequency", "Please select a frequency",
                new[] { "Weekly", "Daily" });
        }

        private static void RenderSelect(RenderTreeBuilder builder, int sequence, string id, string label, string placeholder, IEnumerable<string> options)
        {
            // The region scopes the fixed sequence numbers below to this call, which lets several
            // selects be rendered side by side safely.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "for", id);
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "class", InputClass);
            builder.AddAttribute(6, "id", id);
            // The placeholder option is disabled and selected, with an empty value, so it shows
            // first but cannot be chosen again once the user picks something.
            builder.OpenElement(7, "option");
            builder.AddAttribute(8, "disabled");
            builder.AddAttribute(9, "selected");
            builder.AddAttribute(10, "value");
            builder.AddContent(11, placeholder);
            builder.CloseElement();
            // Every loop pass reuses sequence numbers 12 and 13. Blazor then matches the options
            // by position; for example, the three process names become three sibling option
            // frames.
            foreach (var option in options)
            {
                builder.OpenElement(12, "option");
                builder.AddContent(13, option);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
