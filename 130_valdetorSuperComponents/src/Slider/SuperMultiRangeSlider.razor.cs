/*
 * Renders two range inputs for choosing a pair of values and reports a value to the parent when
 * the mouse is released on its input. The first render imports a slider script. On mouseup, the
 * input's element reference and a new .NET reference are passed to the script's getInputValue,
 * which gives the script access to the JSInvokable OnValueChange. OnValueChange parses the text
 * value, updates the matching value and its integer copy, raises the matching changed callback and
 * rerenders. The ids and values are also written as CSS custom properties on the wrapper, so the
 * fill gradients can follow them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace valdetor.Super.Components.Slider
{
    public class SuperMultiRangeSlider : ComponentBase, IAsyncDisposable
    {
        [Inject] public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Each id names both an input element and a CSS custom property. OnValueChange compares
        /// the incoming id with these to decide which value to update.
        /// </summary>
        [Parameter] public string Id1 { get; set; }

        [Parameter] public string Id2 { get; set; }

        [Parameter] public double? Min { get; set; }

        [Parameter] public double? Max { get; set; }

        [Parameter] public double? Step { get; set; }

        [Parameter] public double? Value1
        {
            get;
            set;
        }

        [Parameter] public double? Value2
        {
            get;
            set;
        }

        [Parameter] public EventCallback<double?> Value1Changed { get; set; }

        [Parameter] public EventCallback<double?> Value2Changed { get; set; }

        [Parameter] public string ThumbLabelCSS{ get; set; }

        /// <summary>
        /// Integer copies of the values with the fraction dropped toward zero; for example, 42.9
        /// becomes 42 and -3.7 becomes -3.
        /// </summary>
        private int SanitizedValue1 { get; set; }

        private int SanitizedValue2 { get; set; }

        private ElementReference FirstInput { get; set; }

        private ElementReference SecondInput { get; set; }

        /// <summary>
        /// Set only after the first render, so it stays null until the import finishes.
        /// </summary>
        public IJSObjectReference? Module { get; private set; }

        protected override void OnInitialized()
        {
            if (string.IsNullOrEmpty(Id1))
            {
                // A bare GUID string is used because the same id appears in the id attribute and
                // in the CSS custom property names.
                Id1 = $"{Guid.NewGuid()}";
            }

            if (string.IsNullOrEmpty(Id2))
            {
                Id2 = $"{Guid.NewGuid()}";
            }

            // These defaults give a 0 to 100 range with step 1 when the parent supplies none.
            if (!Min.HasValue)
            {
                Min = 0;
            }

            if (!Max.HasValue)
            {
                Max = 100;
            }

            if (!Step.HasValue)
            {
                Step = 1;
            }

            // A missing first value starts at Min and a missing second value starts at Max, so by
            // default the thumbs sit at both ends. With Min 2.5 the cast gives 2.
            if (Value1.HasValue)
            {
                SanitizedValue1 = SanitizeValue(Value1);
            }
            else
            {
                SanitizedValue1 = (int)Min.Value;
            }

            if (Value2.HasValue)
            {
                SanitizedValue2 = SanitizeValue(Value2);
            }
            else
            {
                SanitizedValue2 = (int)Max.Value;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                Module = await JSRuntime!.InvokeAsync<IJSObjectReference>(
                       "import", "./_content/valdetor/Super.Components/js/rangeslider.js");
            }
        }

        private async Task HandleOnMouseUpEvent(ElementReference element)
        {
            // A new DotNetObjectReference is created on every mouseup and passed with the element
            // to the script.
            await Module.InvokeVoidAsync("getInputValue", element, DotNetObjectReference.Create(this));
        }

        [JSInvokable]
        public async Task OnValueChange(string id, string value)
        {
            // Parsing uses the invariant culture, so a dot is the decimal separator whatever the
            // server culture. Unparsable text or an unmatched id leaves the values unchanged but
            // still triggers the rerender below.
            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var newValue))
            {
                if (id == Id1)
                {
                    Value1 = newValue;
                    // The cast truncates toward zero, the same result SanitizeValue gives.
                    SanitizedValue1 = (int)Value1;
                    await Value1Changed.InvokeAsync(Value1);
                }

                else if (id == Id2)
                {
                    Value2 = newValue;
                    SanitizedValue2 = (int)Value2;
                    await Value2Changed.InvokeAsync(Value2);
                }
            }
          
            // Yields for one millisecond, then queues the rerender through InvokeAsync so it runs
            // on the component's dispatcher even though the call came from JavaScript.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private int SanitizeValue(double? value)
        {
            // Flooring positive values and ceiling negative ones both truncate toward zero; for
            // example, 7.8 gives 7 and -7.8 gives -7. A null value yields 0.
            if (value > 0)
                value = Math.Floor(value.Value);
            if (value < 0)
                value = Math.Ceiling(value.Value);

            return value != null ? (int)value : 0;
        }

        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            try
            {
                // Only the imported module is disposed here. Any exception is written to the
                // console.
                if (Module is not null)
                {
                    await Module.DisposeAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error disposing select. " + ex.Message);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-labelledby", "multi-lbl");
            // Defines --Id1, --Id2, --min and --max from the current values and builds --fill from
            // two gradients, each with a stop driven by one value. --r, --dif and --uw are not set
            // in this style.
            builder.AddAttribute(4, "style", $"--{Id1}: {Value1}; --{Id2}: {Value2};\r\n             --min: {Min}; --max: {Max};\r\n             --fill: linear-gradient(90deg, red calc(var(--r) + (var(--{Id1}) - var(--min))/var(--dif)*var(--uw)), transparent 0), \r\n                     linear-gradient(90deg, red calc(var(--r) + (var(--{Id2}) - var(--min))/var(--dif)*var(--uw)), transparent 0)");
            builder.AddAttribute(5, "b-p247ruof49");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "sr-only");
            builder.AddAttribute(8, "for", Id1);
            builder.AddAttribute(9, "b-p247ruof49");
            builder.AddContent(10, "Value A");
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n    ");
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "range");
            builder.AddAttribute(14, "id", Id1);
            builder.AddAttribute(15, "min", Min);
            builder.AddAttribute(16, "max", Max);
            builder.AddAttribute(17, "step", Step);
            builder.AddAttribute(18, "value", Value1);
            // The lambda reads FirstInput when the mouse is released. By then the reference
            // captured during render has been assigned.
            builder.AddAttribute(19, "onmouseup", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => HandleOnMouseUpEvent(FirstInput)));
            builder.AddAttribute(20, "b-p247ruof49");
            builder.AddElementReferenceCapture(21, __value => FirstInput = __value);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n    ");
            builder.OpenElement(23, "output");
            builder.AddAttribute(24, "for", Id1);
            builder.AddAttribute(25, "id", "output-" + Id1);
            // When set, ThumbLabelCSS replaces the default label classes. The output's --c and
            // data-value carry the first value for styling.
            builder.AddAttribute(26, "class", string.IsNullOrEmpty(ThumbLabelCSS) ? "tw-text-lg tw-text-primary tw-font-semibold" : ThumbLabelCSS);
            builder.AddAttribute(27, "style", "--c: var(--" + Id1 + ")");
            builder.AddAttribute(28, "data-value", Value1);
            builder.AddAttribute(29, "b-p247ruof49");
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n    ");
            builder.OpenElement(31, "label");
            builder.AddAttribute(32, "class", "sr-only");
            builder.AddAttribute(33, "for", Id2);
            builder.AddAttribute(34, "b-p247ruof49");
            builder.AddContent(35, "Value B");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    ");
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "type", "range");
            builder.AddAttribute(39, "id", Id2);
            builder.AddAttribute(40, "min", Min);
            builder.AddAttribute(41, "max", Max);
            builder.AddAttribute(42, "step", Step);
            builder.AddAttribute(43, "value", Value2);
            // Mirrors the first input, but the handler reads SecondInput, so the script receives
            // the second element.
            builder.AddAttribute(44, "onmouseup", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => HandleOnMouseUpEvent(SecondInput)));
            builder.AddAttribute(45, "b-p247ruof49");
            builder.AddElementReferenceCapture(46, __value => SecondInput = __value);
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n    ");
            builder.OpenElement(48, "output");
            builder.AddAttribute(49, "for", Id2);
            builder.AddAttribute(50, "id", "output-" + Id2);
            builder.AddAttribute(51, "class", string.IsNullOrEmpty(ThumbLabelCSS) ? "tw-text-lg tw-text-primary tw-font-semibold" : ThumbLabelCSS);
            builder.AddAttribute(52, "style", "--c: var(--" + Id2 + ")");
            builder.AddAttribute(53, "data-value", Value2);
            builder.AddAttribute(54, "b-p247ruof49");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
