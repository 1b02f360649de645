/*
 * Renders a password box with a button that toggles whether the typed text is visible, plus an
 * optional label and validation message. The private ShowPassword flag drives both the input type,
 * through InputType, and which of two svg glyphs the button shows. TogglePasswordVisibility flips
 * the flag, and the click callback re-renders the component. Text changes are bound on the change
 * event, stored in Value, and passed to ValueChanged and then OnValueChanged by
 * HandleValueChanged.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.SimpleComponents.Inputs {
    public class ValdetorSimpleInputPassword :
        ComponentBase {

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public string PlaceHolderText { get; set; }

        [Parameter]
        public string ValidationMessage { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<string> OnValueChanged { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        public string Id { get; set; } = $"{nameof(ValdetorSimpleInputPassword)}-{Guid.NewGuid()}";

        /// <summary>
        /// Component-local state, not a parameter, so a parent re-render leaves it as it is; every
        /// new instance starts with the text hidden.
        /// </summary>
        private bool ShowPassword { get; set; } = false;

        /// <summary>
        /// Derived at each render: false gives "password", true gives "text".
        /// </summary>
        private string InputType => ShowPassword ? "text" : "password";

        /// <summary>
        /// Only flips the flag; the re-render triggered by the click callback applies the new type
        /// and glyph.
        /// </summary>
        private void TogglePasswordVisibility() {
            ShowPassword = !ShowPassword;
        }

        private async Task HandleValueChanged() {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"tw-flex tw-flex-col tw-w-full {(string.IsNullOrEmpty(LabelText) ? "" : "tw-space-y-1")} ");
            if (!string.IsNullOrEmpty(LabelText)) {
                __builder.OpenComponent<global::valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(2);
                __builder.AddComponentParameter(3, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
                __builder.AddComponentParameter(4, "LabelText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(LabelText));
                __builder.CloseComponent();
            }

            __builder.OpenElement(5, "div");
            // tw-relative makes this wrapper the positioning box for the absolutely placed button,
            // so the button lines up with the input's right edge.
            __builder.AddAttribute(6, "class", "tw-relative tw-w-full");

            __builder.OpenElement(7, "input");
            __builder.AddAttribute(8, "id", Id);
            __builder.AddMultipleAttributes(9, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
            // tw-pr-10 reserves room on the right so typed text doesn't run under the toggle
            // button.
            __builder.AddAttribute(10, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper tw-w-full tw-p-2 tw-pr-10 placeholder:tw-text-bodytext/50");
            // type comes after the captured attributes, so InputType wins over any type the caller
            // passes. The element keeps sequence 7 in both states, so toggling changes only this
            // attribute and the same input, with its text, stays in place.
            __builder.AddAttribute(11, "type", InputType);
            __builder.AddAttribute(12, "placeholder", PlaceHolderText);
            __builder.AddAttribute(13, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Value, null));
            __builder.AddAttribute(14, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<string>(async (__value) => { Value = __value; await global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => HandleValueChanged()); } , Value), Value, null));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();

            __builder.AddMarkupContent(15, "\r\n        ");
            __builder.OpenElement(16, "button");
            // type="button" stops a click from submitting an enclosing form.
            __builder.AddAttribute(17, "type", "button");
            __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, TogglePasswordVisibility));
            __builder.AddAttribute(19, "class", "tw-absolute tw-inset-y-0 tw-right-0 tw-flex tw-items-center tw-pr-3 tw-text-bodytext/60 hover:tw-text-bodytext");
            // tabindex -1 keeps the toggle out of the keyboard tab order, so tabbing moves from
            // the input to the next field.
            __builder.AddAttribute(20, "tabindex", "-1");
            // Each branch has its own sequence number, so the renderer swaps the markup block when
            // the flag changes.
            if (ShowPassword) {
                __builder.AddMarkupContent(21, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-5 tw-w-5\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" stroke-width=\"2\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M13.875 18.825A10.05 10.05 0 0112 19c-4.478 0-8.268-2.943-9.543-7a9.97 9.97 0 011.563-3.029m5.858.908a3 3 0 114.243 4.243M9.878 9.878l4.242 4.242M9.88 9.88l-3.29-3.29m7.532 7.532l3.29 3.29M3 3l3.59 3.59m0 0A9.953 9.953 0 0112 5c4.478 0 8.268 2.943 9.543 7a10.025 10.025 0 01-4.132 5.411m0 0L21 21\"></path></svg>");
            }
            else {
                __builder.AddMarkupContent(22, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-5 tw-w-5\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" stroke-width=\"2\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15 12a3 3 0 11-6 0 3 3 0 016 0z\"></path>\r\n                    <path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M2.458 12C3.732 7.943 7.523 5 12 5c4.478 0 8.268 2.943 9.542 7-1.274 4.057-5.064 7-9.542 7-4.477 0-8.268-2.943-9.542-7z\"></path></svg>");
            }
            __builder.CloseElement();
            __builder.CloseElement();

            // Sits below the whole input row and appears only when the parent passes a non-empty
            // message.
            if (!string.IsNullOrEmpty(ValidationMessage)) {
                __builder.OpenElement(23, "span");
                __builder.AddAttribute(24, "class", "tw-text-xs tw-text-danger");
                __builder.AddContent(25, ValidationMessage);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
