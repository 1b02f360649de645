/*
 * Renders a number input bound to a value of the type parameter TItem, with an optional label
 * above. Changes arrive through the change event and the binder converts them back to TItem with
 * invariant culture. The result is stored in Value, and HandleValueChanged then raises
 * ValueChanged, OnValueChanged and the argument-less OnCallback in that order. Whether the value
 * currently holds an int only decides if a step of 1 is added.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.SimpleComponents.Inputs {
    public class ValdetorSimpleInputNumber<TItem> :
        ComponentBase {

        [Parameter]
        public TItem Value { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public EventCallback<TItem> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<TItem> OnValueChanged { get; set; }

        /// <summary>
        /// Fires last, after both typed callbacks, with no value, for callers that only need to
        /// know a change happened.
        /// </summary>
        [Parameter]
        public EventCallback OnCallback { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>
        /// nameof drops type arguments, so every closed type gives the same
        /// "ValdetorSimpleInputNumber-" prefix before the GUID.
        /// </summary>
        public string Id { get; set; } = $"{nameof(ValdetorSimpleInputNumber<TItem>)}-{Guid.NewGuid()}";

        private async Task HandleValueChanged() {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
            await OnCallback.InvokeAsync();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"tw-flex tw-flex-col {(string.IsNullOrEmpty(LabelText) ? "" : "tw-space-y-1")} ");
            if (!string.IsNullOrEmpty(LabelText)) {
                __builder.OpenComponent<global::valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(2);
                __builder.AddComponentParameter(3, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
                __builder.AddComponentParameter(4, "LabelText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(LabelText));
                __builder.CloseComponent();
            }
            // Tests the runtime value, not TItem. For TItem int it always matches; for a nullable
            // int it matches only while a number is held, so null falls to the else branch and the
            // step attribute disappears. The branches use different sequence numbers, so moving
            // between them replaces the input element.
            if (this.Value is int) {
                __builder.OpenElement(5, "input");
                __builder.AddAttribute(6, "id", Id);
                // step sits before the captured attributes, so a caller's step overrides it, while
                // class, type and value come after and override the caller's.
                __builder.AddAttribute(7, "step", "1");
                __builder.AddMultipleAttributes(8, AdditionalAttributes);
                __builder.AddAttribute(9, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(10, "type", "number");
                // Invariant culture keeps '.' as the decimal mark, e.g. 2.5 renders as "2.5" even
                // under a culture that writes "2,5", matching what a number input accepts; the
                // binder parses back the same way.
                __builder.AddAttribute(11, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue<TItem>(Value, global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.AddAttribute(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<TItem>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<TItem>(async (__value) => { Value = __value; await global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => HandleValueChanged()); } , Value), Value, global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            else {
                __builder.OpenElement(13, "input");
                __builder.AddAttribute(14, "id", Id);
                __builder.AddMultipleAttributes(15, AdditionalAttributes);
                __builder.AddAttribute(16, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(17, "type", "number");
                __builder.AddAttribute(18, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue<TItem>(Value, global::System.Globalization.CultureInfo.InvariantCulture));
                // Same binding as the int branch; only the step attribute and the sequence numbers
                // differ.
                __builder.AddAttribute(19, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<TItem>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<TItem>(async (__value) => { Value = __value; await global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => HandleValueChanged()); } , Value), Value, global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
