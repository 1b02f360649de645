/*
 * Shows an error or warning block with an icon, a level label and an optional extra message.
 * AuthorizeView with the "ExceptionViewPolicy" policy gates the details. Authorized users get a
 * clickable icon whose tooltip holds Exception.Message, and they see AdditionalMessage. Everyone
 * else gets a generic tooltip and no message. Clicking the icon sets ShowExceptionDialog, and the
 * next render adds a SuperDialog with the exception text; closing the dialog clears the flag.
 * IsWarning switches both the label and the colour classes through ErrorLevelLabel and
 * ErrorLevelCss.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Dialog;
using System;

namespace valdetor.Super.Components.Error
{
    public class GeneralErrorComponent : ComponentBase
    {
        [Parameter]
        public string AdditionalMessage { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        [Parameter]
        public string Style { get; set; }

        [Parameter]
        public Exception Exception { get; set; }

        [Parameter]
        public bool IsWarning { get; set; }

        /// <summary>
        /// Set by the authorized icon's click and cleared by the dialog's OnCloseDialog. Both
        /// callbacks are created with this component as receiver, so each change triggers a
        /// re-render that adds or removes the dialog.
        /// </summary>
        public bool ShowExceptionDialog { get; set; } = false;

        /// <summary>
        /// Returns "Warning" when IsWarning is set, otherwise "Error".
        /// </summary>
        public string ErrorLevelLabel()
        {
            var label = "Error";
            if(IsWarning)
            {
                label = "Warning";
            }

            return label;
        }

        /// <summary>
        /// Builds the colour class and, if asked, its hover class. IsWarning false with hasHover
        /// true gives "tw-text-danger hover:tw-text-red-700"; IsWarning true with hasHover false
        /// gives "tw-text-yellow-400".
        /// </summary>
        public string ErrorLevelCss(bool hasHover = true)
        {
            var css = "tw-text-danger";
            if(IsWarning)
            {
                css = "tw-text-yellow-400";
            }

            if(hasHover)
            {
                css += IsWarning ? " hover:tw-text-yellow-600" : " hover:tw-text-red-700";
            }

            return css;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // A null CssClass concatenates as empty, leaving only the fixed classes and trailing
            // space.
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-1 tw-h-full tw-bg-background " + CssClass + " ");
            builder.AddAttribute(2, "style", Style);

            builder.OpenComponent<AuthorizeView>(3);
            builder.AddComponentParameter(4, "Policy", "ExceptionViewPolicy");
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(6, "i");
                // Both icon variants use the hover colours. Only this authorized one adds a
                // pointer cursor and a click handler.
                content.AddAttribute(7, "class", "fas fa-exclamation-triangle tw-text-xl tw-mx-4 " + ErrorLevelCss(true) + " tw-cursor-help tw-cursor-pointer");
                // With a null Exception the tooltip ends after the colon with no message.
                content.AddAttribute(8, "title", "An error has occured: " + Exception?.Message);
                content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowExceptionDialog = true; }));
                content.CloseElement();
            }));
            builder.AddAttribute(10, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(11, "i");
                content.AddAttribute(12, "class", "fas fa-exclamation-triangle tw-text-xl tw-mx-4 " + ErrorLevelCss(true) + " tw-cursor-help");
                content.AddAttribute(13, "title", "An error has occured.");
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(14, "\r\n\r\n    ");

            builder.OpenElement(15, "div");
            // The label uses ErrorLevelCss(false), so it carries the level colour without any
            // hover class.
            builder.AddAttribute(16, "class", "tw-font-Poppins tw-font-semibold " + ErrorLevelCss(false));
            builder.AddContent(17, ErrorLevelLabel());
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n\r\n    ");

            builder.OpenComponent<AuthorizeView>(19);
            builder.AddComponentParameter(20, "Policy", "ExceptionViewPolicy");
            builder.AddAttribute(21, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                // Authorized users see the extra message only when it is non-empty; otherwise this
                // AuthorizeView renders nothing.
                if (!string.IsNullOrEmpty(AdditionalMessage))
                {
                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "tw-p-4 tw-font-Roboto tw-text-xs tw-font-medium tw-pt-0");
                    content.AddContent(24, AdditionalMessage);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();

            // The dialog is added after the outer div closes, as its sibling, and only while the
            // flag is set.
            if (ShowExceptionDialog)
            {
                builder.OpenComponent<SuperDialog>(25);
                builder.AddComponentParameter(26, "Width", "80%");
                builder.AddComponentParameter(27, "Height", "85%");
                // Always passed as true; whether the dialog shows depends only on whether this
                // block is rendered at all.
                builder.AddComponentParameter(28, "IsDialogShown", true);
                builder.AddComponentParameter(29, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowExceptionDialog = false; }));
                builder.AddAttribute(30, "Header", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(31, "<p class=\"tw-text-xl tw-font-semibold tw-text-primary\">\r\n                Exception\r\n            </p>");
                }));
                builder.AddAttribute(32, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(33, "div");
                    body.AddAttribute(34, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
                    body.OpenElement(35, "div");
                    body.AddAttribute(36, "class", "tw-flex tw-flex-col");
                    // AddContent with an object renders its string form, which for an Exception is
                    // its ToString output, type and stack trace included; the plain message
                    // follows below.
                    body.AddContent(37, (object)Exception);
                    body.AddMarkupContent(38, "\r\n                    ");
                    body.AddMarkupContent(39, "<div class=\"tw-text-lg tw-font-semibold tw-text-primary\">Message</div>\r\n                    ");
                    body.AddContent(40, Exception?.Message);
                    body.CloseElement();
                    body.CloseElement();
                }));
                builder.CloseComponent();
            }
        }
    }
}
