/*
 * Shows a progress dialog by rendering SuperDialog with IsDialogShown true, Width 25%, Height 30%
 * and HideCloseButton true. It supplies a Body containing a spinner, a fixed "Work in progress!"
 * heading, the CurrentLoadingStatus text and, when given, ExtraContent. The only inputs are the
 * status text and the extra fragment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Super.Components.Dialog;

namespace valdetor.Super.Components.Status
{
    public class SuperProgressComponent : ComponentBase
    {
        [Parameter] public string CurrentLoadingStatus { get; set; } = string.Empty;

        /// <summary>
        /// Optional markup placed after the text block inside the same centred column; nothing is
        /// added when it is null.
        /// </summary>
        [Parameter] public RenderFragment ExtraContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<SuperDialog>(0);
            // IsDialogShown is passed as a constant true, so this component has no parameter of
            // its own for hiding the dialog.
            __builder.AddComponentParameter(1, "IsDialogShown", true);
            __builder.AddComponentParameter(2, "Width", "25%");
            __builder.AddComponentParameter(3, "Height", "30%");
            __builder.AddComponentParameter(4, "HideCloseButton", true);
            // Body is passed as a RenderFragment, so its markup is built whenever the dialog
            // renders the fragment, reading CurrentLoadingStatus and ExtraContent as they are at
            // that moment.
            __builder.AddAttribute(5, "Body", new RenderFragment(__builder2 =>
            {
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-font-Roboto");
                __builder2.AddMarkupContent(8, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-primary tw-h-12 tw-w-12 tw-animate-spin\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg>\r\n            ");
                __builder2.OpenElement(9, "div");
                __builder2.AddAttribute(10, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
                __builder2.AddMarkupContent(11, "<span class=\"tw-font-Poppins tw-font-semibold tw-text-lg tw-text-primary\">Work in progress!</span>\r\n                ");
                __builder2.OpenElement(12, "span");
                __builder2.AddAttribute(13, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-headertext tw-text-center");
                // CurrentLoadingStatus defaults to an empty string, so this span renders empty
                // until the parent supplies status text.
                __builder2.AddContent(14, CurrentLoadingStatus);
                __builder2.CloseElement();
                __builder2.CloseElement();
                if (ExtraContent != null) {
                    __builder2.AddContent(15, ExtraContent);
                }
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
    }
}
