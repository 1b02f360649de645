/*
 * Wraps an HTML date input with two-way binding on a DateTime Value and an optional label above
 * it. The browser's change event goes through a binder that parses the text with the fixed
 * "yyyy-MM-dd" pattern and stores the result in Value. HandleValueChanged then raises ValueChanged
 * and OnValueChanged in that order. The label and the input share the instance Id.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.SimpleComponents.Inputs {
    public class ValdetorSimpleInputDate :
        ComponentBase {

        [Parameter]
        public DateTime Value { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public string PlaceHolderText { get; set; }

        [Parameter]
        public EventCallback<DateTime> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<DateTime> OnValueChanged { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        public string Id { get; set; } = $"{nameof(ValdetorSimpleInputDate)}-{Guid.NewGuid()}";

        private async Task HandleValueChanged() {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            // The vertical gap class is added only when a label sits above the input; with no
            // label the column holds just the input.
            __builder.AddAttribute(1, "class", $"tw-flex tw-flex-col {(string.IsNullOrEmpty(LabelText) ? "" : "tw-space-y-1")} ");
            if (!string.IsNullOrEmpty(LabelText)) {
                __builder.OpenComponent<global::valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(2);
                __builder.AddComponentParameter(3, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
                __builder.AddComponentParameter(4, "LabelText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(LabelText));
                __builder.CloseComponent();
            }
            __builder.OpenElement(5, "input");
            __builder.AddAttribute(6, "id", Id);
            // Captured attributes come after id but before class, type, placeholder and value.
            // When names clash the later attribute wins, so a caller's id replaces Id while a
            // caller's class or type is ignored.
            __builder.AddMultipleAttributes(7, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
            __builder.AddAttribute(8, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            __builder.AddAttribute(9, "type", "date");
            __builder.AddAttribute(10, "placeholder", PlaceHolderText);
            // Invariant culture with "yyyy-MM-dd" matches the format a date input sends and
            // accepts, so the round trip doesn't depend on the user's culture.
            __builder.AddAttribute(11, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Value, "yyyy-MM-dd", global::System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddAttribute(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<System.DateTime>(async (__value) => { Value = __value; await global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => HandleValueChanged()); } , Value), Value, "yyyy-MM-dd", global::System.Globalization.CultureInfo.InvariantCulture));
            // Tells the renderer that the change event rewrites value, so its copy of the
            // attribute is kept in line with what the user picked.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
