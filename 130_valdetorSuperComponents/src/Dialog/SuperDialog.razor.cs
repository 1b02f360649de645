using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Dialog
{
    /// <summary>
    /// A modal overlay with three layouts. EmptyPopupMode renders only EmptyContainerContent.
    /// ContainerMode renders a backdrop and a bare styled box holding ContainerContent. Otherwise
    /// it renders a backdrop and a pane with header, body and footer.
    /// </summary>
    public class SuperDialog : ComponentBase
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Boolean indicating if the dialog is displayed/ hidden
        /// </summary>
        [Parameter]
        public bool IsDialogShown { get; set; }

        /// <summary>
        /// Turn this ON if you want to be in a container mode
        /// If this is ON then you have to provide the entire of the dialog yourself
        /// but not the background `div`, you don't get the `Header`, `Body` or `Footer`
        /// </summary>
        [Parameter]
        public bool ContainerMode { get; set; }

        /// <summary>
        /// Content to display if ContainerMode is ON
        /// 
        /// If you want to create a design of your own please turn `ContainerMode` ON and use
        /// a render fragment content to create your own unique dialog window.
        /// </summary>
        [Parameter]
        public RenderFragment ContainerContent { get; set; }

        /// <summary>
        /// If you wanna have an absolute empty dialog with a dialog-container
        /// This is the option you wanna have a dialog without containers
        /// but you have to style the enire container on your own
        /// 
        /// This takes precedence over all pther SuperDialog parameters
        /// </summary>
        [Parameter]
        public RenderFragment EmptyContainerContent { get; set; }

        /// <summary>
        /// Body content of the dialog pane
        /// </summary>
        [Parameter]
        public RenderFragment Body { get; set; }

        /// <summary>
        /// Header of the dialog pane this is the title section of the dialog
        /// </summary>
        [Parameter]
        public RenderFragment Header { get; set; }

        /// <summary>
        /// Footer of the dialog this is the area where your dialog actions should be restricted
        /// </summary>
        [Parameter]
        public RenderFragment Footer { get; set; }

        /// <summary>
        /// Width css of the dialog
        /// (default is "auto")
        /// NOTE: in case of a width we don't check if you have given px, vw, rem etc we just set it to your dialog css
        /// so make sure that your width has proper CSS
        /// </summary>
        [Parameter]
        public string Width { get; set; } = "auto";

        /// <summary>
        /// Height css of the dialog
        /// (default is "auto")
        /// NOTE: in case of a height we don't check if you have given px, vh, rem etc we just set it to your dialog css
        /// so make sure that your height has proper CSS value
        /// </summary>
        [Parameter]
        public string Height { get; set; } = "auto";

        /// <summary>
        /// MinWidth css of the dialog
        /// (default is "auto")
        /// NOTE: in case of a min width we don't check if you have given px, vw, rem etc we just set it to your dialog css
        /// so make sure that your min width has proper CSS value
        /// </summary>
        [Parameter]
        public string MinWidth { get; set; } = "auto";

        /// <summary>
        /// MinHeight css of the dialog
        /// (default is "auto")
        /// NOTE: in case of a min height we don't check if you have given px, vh, rem etc we just set it to your dialog
        /// css so make sure that your min height has proper CSS value
        /// </summary>
        [Parameter]
        public string MinHeight { get; set; } = "auto";

        /// <summary>
        /// MaxWidth css of the dialog
        /// (default is "100vw")
        /// NOTE: in case of a max width we don't check if you have given px, vw, rem etc we just set it to your dialog
        /// css so make sure that your max width has proper CSS value
        /// </summary>
        [Parameter]
        public string MaxWidth { get; set; } = "100vw";

        /// <summary>
        /// MaxHeight css of the dialog
        /// (default is "100vh")
        /// NOTE: in case of a max height we don't check if you have given px, vh, rem etc we just set it to your dialog
        /// css so make sure that your max height has proper CSS value
        /// </summary>
        [Parameter]
        public string MaxHeight { get; set; } = "100vh";

        /// <summary>
        /// Boolean to tell us if we need to hide the close button or not
        /// </summary>
        [Parameter]
        public bool HideCloseButton { get; set; }

        /// <summary>
        /// Fire this event every time you need to cancel/ close the dialog
        /// This event is fired by the <see cref="SuperDialog"/> you need to set the <see cref="IsDialogShown"/> to
        /// false in order to close the dialog when the event is fired
        /// </summary>
        [Parameter]
        public EventCallback OnCloseDialog { get; set; }

        /// <summary>
        /// Fire this event every time you need to perform an action using EventCallback
        /// </summary>
        [Parameter]
        public EventCallback OnOpenDialog { get; set; }

        /// <summary>
        /// Indicates whether Super Dialog has encountered error on load
        /// </summary>
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// If you just wish to have a empty dialog popup use this flag on
        /// to get no background or modal popup window dimension mask
        /// and build your own dialog dimensions at a later point on UI
        /// </summary>
        [Parameter]
        public bool EmptyPopupMode { get; set; }

        /// <summary>
        /// The Element Reference of Super Dialog to identify dialog
        /// so we can mount it on the document body
        /// This mounting helps us remove CSS or Z-index conflicts
        /// </summary>
        private ElementReference DialogElement { get; set; }

        /// <summary>
        /// Used for interacting with JavaScript
        /// </summary>
        private IJSObjectReference Module { get; set; }

        /// <summary>
        /// A fresh id per instance, so the element's id attribute is never the same for two dialogs
        /// on one page.
        /// </summary>
        public string ElementID { get; set; }
        public string HiddenClass { get; private set; }

        protected override void OnInitialized()
        {
            ElementID = $"dialog_{Guid.NewGuid()}";
        }

        /// <summary>
        /// Only on first render: loads the script module and moves the dialog element under the
        /// document body, so that parent CSS or z-index cannot clip it. Any failure goes to
        /// OnException instead of being thrown.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // The import is read from Module only here, so an instance that is shown
                    // several times still imports and moves the element only once.
                    Module = await JSRuntime.InvokeAsync<IJSObjectReference>(
                      "import", "./_content/valdetor/Super.Components/js/components.js");
                    if (Module != null)
                    {
                        await Module.InvokeVoidAsync("DialogToDocumentBody", DialogElement);
                    }

                    // OnOpenDialog fires after the first render whether or not the dialog is shown
                    // at that time.
                    await OnOpenDialog.InvokeAsync();
                }
                catch (Exception ex)
                {
                    await OnException.InvokeAsync(ex);
                }
            }
        }

        /// <summary>
        /// The not-awaited callback means exceptions from the parent's handler are not seen here.
        /// The parent still owns IsDialogShown.
        /// </summary>
        public void HandleOnCloseDialog()
        {
            IsDialogShown = false;
            OnCloseDialog.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this instance to its descendants. IsFixed means the value is read once, so
            // children do not re-render when the dialog's parameters change.
            builder.OpenComponent<CascadingValue<SuperDialog>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildDialogContent);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder content)
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "id", ElementID);
            content.AddAttribute(6, "class", "tw-fixed tw-inset-0 tw-text-bodytext tw-overflow-y-auto");
            content.AddAttribute(7, "aria-labelledby", "modal-title");
            content.AddAttribute(8, "role", "dialog");
            content.AddAttribute(9, "aria-modal", "true");
            // The outer div is always rendered so the element reference and the body mount stay in
            // place. Only its contents depend on IsDialogShown.
            content.AddAttribute(10, "hidden", !IsDialogShown);
            content.AddElementReferenceCapture(11, element => DialogElement = element);

            if (IsDialogShown)
            {
                // Takes precedence over ContainerMode and the pane, and adds no backdrop.
                if (EmptyPopupMode)
                {
                    content.AddContent(12, EmptyContainerContent);
                }
                else
                {
                    content.OpenElement(13, "div");
                    content.AddAttribute(14, "class", "tw-font-Poppins tw-flex tw-items-center tw-justify-center tw-h-full");
                    content.AddMarkupContent(15, "<div class=\"tw-fixed tw-inset-0 tw-bg-gray-500/75\" aria-hidden=\"true\"></div>");

                    if (ContainerMode)
                    {
                        // Sequence numbers 39 to 42 are kept apart from 16 to 38, which
                        // BuildDialogPane uses on the same builder.
                        content.OpenElement(39, "div");
                        content.AddAttribute(40, "class", "tw-flex tw-flex-col tw-align-center tw-bg-background tw-rounded-2xl tw-text-left tw-overflow-hidden tw-shadow-xl tw-transform tw-transition-all");
                        // Width and Height are used here without any fallback, unlike the pane, so
                        // null or blank gives an empty CSS value.
                        content.AddAttribute(41, "style", $"width: {Width}; height: {Height}");
                        content.AddContent(42, ContainerContent);
                        content.CloseElement();
                    }
                    else
                    {
                        BuildDialogPane(content);
                    }

                    content.CloseElement();
                }
            }

            content.CloseElement();
        }

        private void BuildDialogPane(RenderTreeBuilder pane)
        {
            pane.OpenElement(16, "div");
            pane.AddAttribute(17, "class", "tw-flex tw-flex-col tw-space-y-4 tw-align-center tw-bg-background tw-rounded-lg tw-text-left tw-overflow-hidden tw-shadow-xl tw-transform tw-transition-all tw-p-8");
            pane.AddAttribute(18, "style", BuildDialogStyle());

            // The header row is drawn when there is a header or a visible close button. The body
            // div is always drawn, even when Body is null.
            if (Header != null || !HideCloseButton)
            {
                pane.OpenElement(19, "div");
                pane.AddAttribute(20, "class", "tw-flex tw-items-center tw-justify-end tw-w-full");

                if (Header != null)
                {
                    pane.OpenElement(21, "div");
                    pane.AddAttribute(22, "class", "tw-flex-1 tw-text-headertext");
                    pane.AddContent(23, Header);
                    pane.CloseElement();
                }

                if (!HideCloseButton)
                {
                    pane.OpenElement(24, "svg");
                    pane.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseDialog));
                    pane.AddAttribute(26, "xmlns", "http://www.w3.org/2000/svg");
                    pane.AddAttribute(27, "fill", "none");
                    pane.AddAttribute(28, "viewBox", "0 0 24 24");
                    pane.AddAttribute(29, "stroke-width", "1.5");
                    pane.AddAttribute(30, "stroke", "currentColor");
                    pane.AddAttribute(31, "class", "tw-w-6 tw-h-6 hover:tw-text-danger tw-cursor-pointer");
                    pane.AddMarkupContent(32, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18L18 6M6 6l12 12\"></path>");
                    pane.CloseElement();
                }

                pane.CloseElement();
            }

            pane.OpenElement(33, "div");
            pane.AddAttribute(34, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden tw-h-full tw-w-full");
            pane.AddContent(35, Body);
            pane.CloseElement();

            if (Footer != null)
            {
                pane.OpenElement(36, "div");
                pane.AddAttribute(37, "class", "tw-flex tw-items-center tw-w-full");
                pane.AddContent(38, Footer);
                pane.CloseElement();
            }

            pane.CloseElement();
        }

        /// <summary>
        /// Blank or whitespace values fall back to the same defaults as the parameters. For
        /// example, with Width set to "" and every other value left at its default, the result is
        /// "width:auto; height:auto; min-width:auto; min-height:auto; max-width:100vw;
        /// max-height:100vh;".
        /// </summary>
        private string BuildDialogStyle()
        {
            return $"width:{CssOrDefault(Width, "auto")}; "
                + $"height:{CssOrDefault(Height, "auto")}; "
                + $"min-width:{CssOrDefault(MinWidth, "auto")}; "
                + $"min-height:{CssOrDefault(MinHeight, "auto")}; "
                + $"max-width:{CssOrDefault(MaxWidth, "100vw")}; "
                + $"max-height:{CssOrDefault(MaxHeight, "100vh")};";
        }

        private static string CssOrDefault(string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
    }
}
