/*
 * Renders one input that starts as a plain text box showing the placeholder and turns into a
 * native date input once it is clicked or once a date is set. The private Focused flag, together
 * with DateValue.HasValue, decides which branch BuildRenderTree takes. Clicking the text box sets
 * Focused and re-renders, and blurring the date input clears it, so the text box comes back only
 * while no date is held. Each keystroke in the date input parses the raw text and pushes the date,
 * or null, through DateValueChanged, while the change binder writes the parsed date into DateValue
 * itself.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Shared.Components.DateTimePicker
{
    public class ValdetorDateTimePicker : ComponentBase
    {
        [Parameter] public DateTime? DateValue { get; set; }
        [Parameter] public EventCallback<DateTime?> DateValueChanged { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool DisableLabel { get; set; }
        /// <summary>
        /// Controls which input renders; it flips through HandleInputFocused from the click, focus
        /// and blur events.
        /// </summary>
        private bool Focused { get; set; }

        protected override void OnInitialized()
        {
            // Only the first DateValue seeds this flag; BuildRenderTree also checks
            // DateValue.HasValue, so a later bound date still shows the date input.
            Focused = DateValue.HasValue;
        }

        private void HandleInputFocused(bool focused)
        {
            Focused = focused;
            // Re-renders so BuildRenderTree can swap between the text input and the date input.
            StateHasChanged();
        }

        private async void HandleInputChanged(ChangeEventArgs args)
        {
            // The value is parsed with the current culture; a cleared input gives an empty string,
            // which fails to parse and sends null to the parent.
            var parsed = DateTime.TryParse(args.Value?.ToString(), out var date);
            await DateValueChanged.InvokeAsync(parsed ? date : null);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            const string inputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";
            // Matches the value format of an HTML date input and is used both to write the value
            // and to parse it back in the change binder.
            const string dateFormat = "yyyy-MM-dd";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssClass);

            if (!DisableLabel)
            {
                // The label targets the fixed id SearchText, which both input branches use.
                builder.AddMarkupContent(2, "<label for=\"SearchText\">Search Date</label>");
            }

            // The two branches use separate sequence numbers (3 to 11 and 12 to 19), so the
            // renderer treats a switch as a new element instead of patching the type attribute.
            if (Focused || DateValue.HasValue)
            {
                builder.OpenElement(3, "input");
                builder.AddAttribute(4, "type", "date");
                builder.AddAttribute(5, "class", inputClass);
                builder.AddAttribute(6, "id", "SearchText");
                builder.AddAttribute(7, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => HandleInputFocused(true)));
                builder.AddAttribute(8, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => HandleInputFocused(false)));
                builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInputChanged));
                builder.AddAttribute(10, "value", BindConverter.FormatValue(DateValue, dateFormat, CultureInfo.InvariantCulture));
                builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value => DateValue = value, DateValue, dateFormat, CultureInfo.InvariantCulture));
                // Tells the renderer that onchange updates value, so the browser's current text is
                // not overwritten on the next diff.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(12, "input");
                builder.AddAttribute(13, "type", "text");
                builder.AddAttribute(14, "class", inputClass);
                builder.AddAttribute(15, "id", "SearchText");
                builder.AddAttribute(16, "placeholder", Placeholder);
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleInputFocused(true)));
                // In this branch DateValue is always null, so the value is empty and the
                // placeholder shows.
                builder.AddAttribute(18, "value", BindConverter.FormatValue(DateValue));
                builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => DateValue = value, DateValue));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
