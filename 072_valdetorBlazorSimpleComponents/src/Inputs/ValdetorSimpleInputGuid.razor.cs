/*
 * Renders a text input for an optional Guid, with an optional label above and an optional red
 * validation message below. InvokeCallbackOnChange picks one of two input modes. The default binds
 * Value on the change event and raises the callbacks through HandleValueChanged. The other listens
 * to every input event and parses the text itself in HandleValueOnChanged. Both paths set Value
 * before raising ValueChanged and then OnValueChanged.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.SimpleComponents.Inputs {
    public class ValdetorSimpleInputGuid :
        ComponentBase {

        [Parameter]
        public Guid? Value { get; set; }

        [Parameter]
        public string ValidationMessage { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public string PlaceHolderText { get; set; }

        [Parameter]
        public EventCallback<Guid?> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<Guid?> OnValueChanged { get; set; }

        /// <summary>
        /// Read at each render. Switching it swaps which input element is rendered, and the two use
        /// different sequence numbers, so the renderer replaces the element instead of patching it.
        /// </summary>
        [Parameter]
        public bool InvokeCallbackOnChange { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        public string Id { get; set; } = $"{nameof(ValdetorSimpleInputGuid)}-{Guid.NewGuid()}";

        private async Task HandleValueChanged() {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }

        /// <summary>
        /// Runs on every keystroke in the second mode. Blank text and text that isn't a whole GUID
        /// both set Value to null, so while the user has typed only "3f25" the parent receives
        /// null; only once Guid.TryParse accepts the full text does it receive a Guid. A null event
        /// value formats as an empty string and so lands in the blank case.
        /// </summary>
        private async Task HandleValueOnChanged(ChangeEventArgs value) {
            if (string.IsNullOrWhiteSpace($"{value.Value}")) {
                Value = null;
            }
            else if (Guid.TryParse($"{value.Value}", out var parsed)) {
                Value = parsed;
            }
            else {
                Value = null;
            }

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
            // Default mode: two-way binding on the change event, which a text input raises when
            // the edit is committed, such as on blur, rather than on each keystroke.
            if (!InvokeCallbackOnChange) {
                __builder.OpenElement(5, "input");
                __builder.AddAttribute(6, "id", Id);
                // Captured attributes come after id, so a caller-supplied id replaces Id; class,
                // type, placeholder and value come later and win over captured ones.
                __builder.AddMultipleAttributes(7, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
                __builder.AddAttribute(8, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(9, "type", "text");
                __builder.AddAttribute(10, "placeholder", PlaceHolderText);
                __builder.AddAttribute(11, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue<System.Nullable<System.Guid>>(Value, null));
                __builder.AddAttribute(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.Nullable<System.Guid>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<System.Nullable<System.Guid>>(async (__value) => { Value = __value; await global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => HandleValueChanged()); } , Value), Value, null));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            else {
                __builder.OpenElement(13, "input");
                __builder.AddAttribute(14, "id", Id);
                __builder.AddMultipleAttributes(15, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
                __builder.AddAttribute(16, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(17, "type", "text");
                // This handler receives the raw ChangeEventArgs and does its own parsing, instead
                // of going through the binder used in the other branch.
                __builder.AddAttribute(18, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleValueOnChanged));
                __builder.AddAttribute(19, "placeholder", PlaceHolderText);
                __builder.CloseElement();
            }
            // Shown only when the parent passes a non-empty message.
            if (!string.IsNullOrEmpty(ValidationMessage)) {
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "tw-text-xs tw-text-danger");
                __builder.AddContent(22, ValidationMessage);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
