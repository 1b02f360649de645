/*
 * Renders a single-line text input bound to a string Value, with an optional label above it and an
 * optional validation message below it. InvokeCallbackOnChange picks the input event: when false,
 * the value is bound on the change event; when true, every keystroke arrives through oninput, and
 * blank text is mapped to null. Either path updates Value and then raises ValueChanged followed by
 * OnValueChanged. When FocusOnRender is set, the input is focused after the first render through
 * the element reference that the render tree captures.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Label;

namespace valdetor.Blazor.SimpleComponents.Inputs
{
    public class ValdetorSimpleInputText : ComponentBase
    {
        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public string ValidationMessage { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public string PlaceHolderText { get; set; }

        /// <summary>
        /// Read only inside the first-render check, so turning it on after the first render does
        /// not focus the input.
        /// </summary>
        [Parameter]
        public bool FocusOnRender { get; set; } = false;

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<string> OnValueChanged { get; set; }

        [Parameter]
        public bool InvokeCallbackOnChange { get; set; } = false;

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>
        /// One Guid-based value per instance, given both to the input's id and to the label.
        /// </summary>
        public string Id { get; set; } = ($"{nameof(ValdetorSimpleInputText)}-{Guid.NewGuid()}");

        /// <summary>
        /// Captured by whichever input branch renders; it is only usable after rendering, which is
        /// why focusing happens in OnAfterRenderAsync.
        /// </summary>
        public ElementReference TextInputRef { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender == true && FocusOnRender == true)
            {
                // Waits 100 ms, focuses the input, then requests a re-render through InvokeAsync;
                // any exception along the way is swallowed, so a focus problem never surfaces to
                // the caller.
                try
                {
                    await Task.Delay(100);
                    await TextInputRef.FocusAsync();
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception)
                {

                }
            }
        }

        private async Task HandleValueChanged()
        {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }

        /// <summary>
        /// Used only by the oninput branch: empty or whitespace text, such as "   ", and a null
        /// event value (which formats as an empty string) become null; anything else is kept as its
        /// string form, spaces included.
        /// </summary>
        private async Task HandleValueOnChanged(ChangeEventArgs tenantName)
        {
            if (string.IsNullOrWhiteSpace($"{tenantName.Value}"))
            {
                Value = null;
            }
            else
            {
                Value = $"{tenantName.Value}";
            }
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full " + ((string.IsNullOrEmpty(LabelText)) ? "" : "tw-space-y-1") + " ");
            if (!string.IsNullOrEmpty(LabelText))
              {
                __builder.OpenComponent<valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(2);
                __builder.AddComponentParameter(3, "Id", Id);
                __builder.AddComponentParameter(4, "LabelText", LabelText);
                __builder.CloseComponent();
              }

            // When false, the input binds on the change event, which fires once the edit is
            // committed; when true, it reacts to every keystroke through oninput.
            if (InvokeCallbackOnChange == false)
              {
                __builder.OpenElement(5, "input");
                __builder.AddAttribute(6, "id", Id);
                // Caller attributes come before class, type, placeholder and value, so those later
                // attributes win on a name clash.
                __builder.AddMultipleAttributes(7, AdditionalAttributes);
                __builder.AddAttribute(8, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(9, "type", "text");
                __builder.AddAttribute(10, "placeholder", PlaceHolderText);
                __builder.AddAttribute(11, "value", BindConverter.FormatValue(Value));
                // The binder writes the new string straight into Value with no null mapping, then
                // raises both callbacks.
                __builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, async __value =>
                {
                    Value = __value;
                    await HandleValueChanged();
                }, Value));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddElementReferenceCapture(13, __value => TextInputRef = __value);
                __builder.CloseElement();
              }
            else
              {
                __builder.OpenElement(14, "input");
                __builder.AddAttribute(15, "id", Id);
                __builder.AddMultipleAttributes(16, AdditionalAttributes);
                __builder.AddAttribute(17, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(18, "type", "text");
                // The raw Value is written without a binder, so HandleValueOnChanged does the
                // conversion when input arrives.
                __builder.AddAttribute(19, "value", Value);
                __builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleValueOnChanged));
                __builder.AddAttribute(21, "placeholder", PlaceHolderText);
                __builder.AddElementReferenceCapture(22, __value => TextInputRef = __value);
                __builder.CloseElement();
              }

            // A message that is null or empty renders nothing below the input.
            if (!string.IsNullOrEmpty(ValidationMessage))
              {
                __builder.OpenElement(23, "span");
                __builder.AddAttribute(24, "class", "tw-text-xs tw-text-danger");
                __builder.AddContent(25, ValidationMessage);
                __builder.CloseElement();
              }

            __builder.CloseElement();
        }
    }
}
