using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Blazor.SimpleComponents.Inputs
{
    /// <summary>
    /// Multi-line text field; the value is bound on change, and the caret position is reported
    /// after each click or key release when OnCursorPosition is set.
    /// </summary>
    public class ValdetorSimpleInputTextArea : ComponentBase
    {
        [Inject]
        public Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public string PlaceHolderText { get; set; }

        [Parameter]
        public int? Rows { get; set; }

        [Parameter]
        public bool FullHeight { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<string> OnValueChanged { get; set; }

        [Parameter]
        public EventCallback<int> OnCursorPosition { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        public string Id { get; set; } = $"{nameof(ValdetorSimpleInputTextArea)}-{Guid.NewGuid()}";

        private async Task HandleValueChanged()
        {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }

        private async Task ReportCursorPosition()
        {
            if (OnCursorPosition.HasDelegate)
            {
                var position = await JSRuntime.InvokeAsync<int>("eval", $"document.getElementById('{Id}')?.selectionStart ?? 0");
                await OnCursorPosition.InvokeAsync(position);
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"tw-flex tw-flex-col tw-w-full {(FullHeight ? "tw-h-full" : "")} {(string.IsNullOrEmpty(LabelText) ? "" : "tw-space-y-1")}");
            if (!string.IsNullOrEmpty(LabelText))
            {
                __builder.OpenComponent<valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(2);
                __builder.AddComponentParameter(3, "Id", Id);
                __builder.AddComponentParameter(4, "LabelText", LabelText);
                __builder.CloseComponent();
            }
            __builder.OpenElement(5, "textarea");
            __builder.AddAttribute(6, "id", Id);
            __builder.AddMultipleAttributes(7, AdditionalAttributes);
            __builder.AddAttribute(8, "class", $"tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 {(FullHeight ? "tw-h-full" : "")}");
            __builder.AddAttribute(9, "rows", Rows);
            __builder.AddAttribute(10, "placeholder", PlaceHolderText);
            __builder.AddAttribute(11, "value", BindConverter.FormatValue(Value));
            __builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, async __value => { Value = __value; await HandleValueChanged(); }, Value));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReportCursorPosition));
            __builder.AddAttribute(14, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, ReportCursorPosition));
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
