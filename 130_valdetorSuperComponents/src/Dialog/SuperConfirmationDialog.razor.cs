using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Super.Components.Button;

namespace valdetor.Super.Components.Dialog
{
    /// <summary>
    /// A yes/no dialog built on SuperDialog. While the confirm handler runs, both buttons are
    /// disabled and the yes button shows loading.
    /// </summary>
    public class SuperConfirmationDialog : ComponentBase
    {
        /// <summary>
        /// Boolean indicating if the dialog is displayed/ hidden
        /// </summary>
        [Parameter]
        public bool IsDialogShown { get; set; }

        /// <summary>
        /// Fire this event every time you need to cancel/ close the dialog
        /// This event is fired by the <see cref="SuperConfirmationDialog"/> you need to set the <see cref="IsDialogShown"/>
        /// to false in order to close the dialog when the event is fired
        /// </summary>
        [Parameter]
        public EventCallback OnCloseDialog { get; set; }

        /// <summary>
        /// Fire this event every time you need to take action when confirmation was given
        /// </summary>
        [Parameter]
        public EventCallback OnConfirmClick { get; set; }

        /// <summary>
        /// Fire this event every time you need to take action when cancel dialog event was given
        /// This is different than the <see cref="OnCloseDialog"/> event as it is called anytime the user clicks on "No"
        /// </summary>
        [Parameter]
        public EventCallback OnCancelClick { get; set; }

        /// <summary>
        /// Width of the modal. This accepts all HTML allowed width i.e. auto, 100%, 200px etc
        /// when not set, auto is used
        /// </summary>
        [Parameter]
        public string Width { get; set; }

        /// <summary>
        /// Title of the dialog
        /// </summary>
        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// What text to display on the cancel button, typically values are (No, Cancel, Decline) whatever is
        /// termed as negative action
        /// default is "Cancel"
        /// </summary>
        [Parameter]
        public string NoText { get; set; } = "Cancel";

        /// <summary>
        /// What text to display on the submit action button, typically values are (Yes, Submit, Accept, OK) whatever is
        /// termed as positive action
        /// default is "Submit"
        /// </summary>
        [Parameter]
        public string YesText { get; set; } = "Submit";

        /// <summary>
        /// Body text of the dialog
        /// </summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>
        /// Boolean to tell us if we should disable the button
        /// </summary>
        private bool IsDisabled { get; set; }

        /// <summary>
        /// Boolean to tell us if we should display loading state on button
        /// </summary>
        private bool IsLoading { get; set; }

        /// <summary>
        /// Hides the dialog locally and tells the parent. The call is not awaited, so the parent's
        /// handler runs fire-and-forget. The parent must also set IsDialogShown to false, or the
        /// next parameter update shows the dialog again.
        /// </summary>
        public void HandleOnCloseDialog()
        {
            IsDialogShown = false;
            OnCloseDialog.InvokeAsync();
        }

        /// <summary>
        /// Order matters. The flags are set and a render is forced before the confirm handler runs,
        /// so the buttons appear disabled and loading while the work is in progress.
        /// </summary>
        public async Task HandleOnConfirmClick()
        {
            if (IsDisabled)
            {
                return;
            }

            IsDisabled = true;
            IsLoading = true;
            // Yields once so the handler goes async before rendering, which lets the disabled
            // state reach the screen before any long-running work starts.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // If this throws, the lines below never run, so the buttons stay disabled and loading.
            await OnConfirmClick.InvokeAsync();

            IsDisabled = false;
            IsLoading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The No button is disabled too, but this check also drops cancel clicks that arrive while
        /// a confirm is running.
        /// </summary>
        public void HandleOnCancelClick()
        {
            if (!IsDisabled)
            {
                OnCancelClick.InvokeAsync();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered while hidden, so the inner SuperDialog is created again on each
            // show and runs its first-render setup each time.
            if (!IsDialogShown)
            {
                return;
            }

            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, nameof(SuperDialog.IsDialogShown), IsDialogShown);
            builder.AddComponentParameter(2, nameof(SuperDialog.OnCloseDialog), EventCallback.Factory.Create(this, HandleOnCloseDialog));
            // The corner X is hidden, so the only way out is through the footer buttons.
            builder.AddComponentParameter(3, nameof(SuperDialog.HideCloseButton), true);
            builder.AddComponentParameter(4, nameof(SuperDialog.Width), Width);
            // The header and body fragments use sequence numbers in one shared range with the
            // outer builder. These need to stay unique within each fragment.
            builder.AddComponentParameter(5, nameof(SuperDialog.Header), (RenderFragment)(header =>
            {
                header.OpenElement(6, "p");
                header.AddAttribute(7, "class", "tw-text-xl tw-font-semibold");
                header.AddContent(8, Title);
                header.CloseElement();
            }));
            builder.AddComponentParameter(9, nameof(SuperDialog.Body), (RenderFragment)(body =>
            {
                body.OpenElement(10, "p");
                body.AddAttribute(11, "class", "tw-font-light tw-py-4");
                body.AddContent(12, Text);
                body.CloseElement();
            }));
            builder.AddComponentParameter(13, nameof(SuperDialog.Footer), (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        private void BuildFooter(RenderTreeBuilder footer)
        {
            footer.OpenElement(14, "div");
            footer.AddAttribute(15, "class", "tw-flex tw-items-center tw-w-full tw-space-x-2");

            footer.OpenComponent<SuperButton>(16);
            // Parameters are passed by string name, so renaming a SuperButton parameter breaks
            // this only at runtime.
            footer.AddComponentParameter(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCancelClick));
            footer.AddComponentParameter(18, "Disabled", IsDisabled);
            footer.AddComponentParameter(19, "ButtonStyle", ButtonStyle.Outlined);
            footer.AddComponentParameter(20, "ButtonClassColor", "danger");
            footer.AddComponentParameter(21, "FullWidth", true);
            footer.AddComponentParameter(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, NoText)));
            footer.CloseComponent();

            footer.OpenComponent<SuperButton>(25);
            footer.AddComponentParameter(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnConfirmClick));
            footer.AddComponentParameter(27, "Disabled", IsDisabled);
            footer.AddComponentParameter(28, "Loading", IsLoading);
            footer.AddComponentParameter(29, "FullWidth", true);
            footer.AddComponentParameter(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, YesText)));
            footer.CloseComponent();

            footer.CloseElement();
        }
    }
}
