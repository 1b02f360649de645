/*
 * Renders a clickable box that flips a bool Value and reports the new state to its parent, with an
 * optional text label beside it. A click on the inner box runs HandleValueChanged, which toggles
 * the local Value and then raises ValueChanged and OnValueChanged in that order. The event
 * callback then makes the component render again, which swaps the box's colour classes and the
 * glyph's visibility to match. Each instance gets its own Id, which is handed on to ValdetorLabel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Blazor.SimpleComponents.Inputs {
    public class ValdetorSimpleInputCheckbox :
        ComponentBase {

        [Parameter]
        public bool Value { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public EventCallback<bool> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<bool> OnValueChanged { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>
        /// Unique per instance because Guid.NewGuid runs once at construction, e.g.
        /// "ValdetorSimpleInputCheckbox-" followed by the 36-character GUID text; ValdetorLabel
        /// prefixes it with "label_" for its own element id.
        /// </summary>
        public string Id { get; set; } = $"{nameof(ValdetorSimpleInputCheckbox)}-{Guid.NewGuid()}";

        private async Task HandleValueChanged() {
            // Value is flipped locally first, so both callbacks receive the new state; a parent
            // bound through ValueChanged gets it before OnValueChanged fires.
            Value = !Value;

            await ValueChanged.InvokeAsync(Value);

            await OnValueChanged.InvokeAsync(Value);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "title", Title);
            __builder.AddAttribute(2, "class", "tw-flex tw-items-center tw-space-x-3 tw-pl-0.5");
            __builder.OpenElement(3, "div");
            // The receiver argument makes this component re-render after the handler, which is how
            // the new Value reaches the class strings below.
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleValueChanged));
            __builder.AddAttribute(5, "class", $"tw-rounded tw-h-4 tw-w-4 tw-shrink-0 tw-ring-1 tw-ring-gray-300 tw-cursor-pointer tw-flex tw-items-center tw-justify-center {(Value ? "tw-bg-primary tw-text-white" : "tw-bg-background")}");
            __builder.OpenElement(6, "svg");
            __builder.AddAttribute(7, "xmlns", "http://www.w3.org/2000/svg");
            __builder.AddAttribute(8, "viewBox", "0 0 20 20");
            __builder.AddAttribute(9, "stroke-width", "2");
            // tw-invisible keeps the glyph's space in the layout, so the box keeps its size while
            // Value is false.
            __builder.AddAttribute(10, "class", $"tw-w-3.5 tw-h-3.5 tw-stroke-current tw-text-white {(Value ? "tw-visible" : "tw-invisible")}");
            __builder.OpenElement(11, "title");
            __builder.AddContent(12, Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n            <path fill-rule=\"evenodd\" d=\"M16.704 4.153a.75.75 0 01.143 1.052l-8 10.5a.75.75 0 01-1.127.075l-4.5-4.5a.75.75 0 011.06-1.06l3.894 3.893 7.48-9.817a.75.75 0 011.05-.143z\" clip-rule=\"evenodd\"></path>");
            __builder.CloseElement();
            __builder.CloseElement();
            // Whitespace-only LabelText counts as absent here, unlike the other inputs, which test
            // only for null or empty.
            if (!string.IsNullOrWhiteSpace(LabelText)) {
                __builder.OpenComponent<global::valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(14);
                __builder.AddComponentParameter(15, "LabelText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(LabelText));
                __builder.AddComponentParameter(16, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
                __builder.CloseComponent();
            }

            __builder.CloseElement();
        }
    }
}
