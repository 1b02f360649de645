using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.SimpleComponents.Inputs {
    /// <summary>
    /// Time-of-day field bound through an HTML time input; a cleared field is reported as null.
    /// </summary>
    public class ValdetorSimpleInputTime : ComponentBase {

        [Parameter]
        public TimeOnly? Value { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public EventCallback<TimeOnly?> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<TimeOnly?> OnValueChanged { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        public string Id { get; set; } = $"{nameof(ValdetorSimpleInputTime)}-{Guid.NewGuid()}";

        private async Task HandleValueChanged() {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"tw-flex tw-flex-col {(string.IsNullOrEmpty(LabelText) ? "" : "tw-space-y-1")} ");
            if (!string.IsNullOrEmpty(LabelText)) {
                __builder.OpenComponent<valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(2);
                __builder.AddComponentParameter(3, "Id", Id);
                __builder.AddComponentParameter(4, "LabelText", LabelText);
                __builder.CloseComponent();
            }
            __builder.OpenElement(5, "input");
            __builder.AddAttribute(6, "id", Id);
            __builder.AddMultipleAttributes(7, AdditionalAttributes);
            __builder.AddAttribute(8, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2");
            __builder.AddAttribute(9, "type", "time");
            __builder.AddAttribute(10, "value", BindConverter.FormatValue(Value, "HH:mm", System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, async (TimeOnly? __value) => { Value = __value; await HandleValueChanged(); }, Value, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
