/*
 * Search box with a debounce: each key release restarts a one-shot timer, and when that timer runs
 * out the component may raise OnSearch with the current text. The oninput binder keeps SearchText
 * current, and the timer callback reads it on a timer thread, then moves back onto the renderer's
 * context through InvokeAsync before it touches state or callbacks. Submitting the form, by Enter
 * or the optional Search button, stops any pending timer and raises OnSearch at once.
 * OnInitialized creates the timer, and the handlers use null-conditional calls so that they also
 * work when no timer exists yet.
 */
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Shared.Components.SearchBar
{
    public class ValdetorSearchBar : ComponentBase
    {
        /// <summary>
        /// One-shot timer, created once in OnInitialized with the InputDebounce interval; later
        /// changes to InputDebounce do not reach it.
        /// </summary>
        private System.Timers.Timer TimerObject;

        [Parameter] public string Placeholder { get; set; }
        [Parameter] public EventCallback<string> OnSearch { get; set; }
        [Parameter] public EventCallback<string> OnInput { get; set; }
        [Parameter] public bool ShowSearchButton { get; set; }
        /// <summary>
        /// Interval in milliseconds for System.Timers.Timer; the default waits half a second after
        /// the last key release.
        /// </summary>
        [Parameter] public double InputDebounce { get; set; } = 500;
        [Parameter] public string SearchText { get; set; }
        /// <summary>
        /// Minimum text length before the timer may search; a null value is replaced by 0 in
        /// OnInitialized.
        /// </summary>
        [Parameter] public int? TextLengthTrigger { get; set; }
        /// <summary>
        /// The timer only raises OnSearch when this is true; a null value is replaced by false in
        /// OnInitialized.
        /// </summary>
        [Parameter] public bool? AutoSearch { get; set; }
        public ElementReference InputText { get; set; }

        protected override void OnInitialized()
        {
            if(AutoSearch == null)
                AutoSearch = false;

            if(TextLengthTrigger == null)
                TextLengthTrigger = 0;

            TimerObject = new System.Timers.Timer(InputDebounce);
            TimerObject.Elapsed += OnInputFinish;
            // AutoReset false makes the timer fire once per Start instead of repeating.
            TimerObject.AutoReset = false;
        }

        /// <summary>
        /// Runs on a timer thread, so all work is wrapped in InvokeAsync. A search happens only for
        /// non-empty text at least TextLengthTrigger long with AutoSearch true; with a trigger of
        /// 3, "ab" does nothing and "abc" searches. Empty text never searches, even with a trigger
        /// of 0.
        /// </summary>
        private void OnInputFinish(object sender, ElapsedEventArgs e)
        {
            InvokeAsync(() =>
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    if (SearchText.Length >= TextLengthTrigger)
                    {
                        if (AutoSearch == true)
                        {
                            TimerObject?.Stop();
                            OnSearch.InvokeAsync(SearchText);
                        }
                    }
                }
            });
        }

        public async Task HandleOnSearch()
        {
            TimerObject?.Stop();
            await OnSearch.InvokeAsync(SearchText);
        }

        /// <summary>
        /// Stop then Start restarts the countdown: keys released 200 ms apart with a 500 ms
        /// debounce give a single elapse, 500 ms after the last key.
        /// </summary>
        public void HandleOnKeyUp(KeyboardEventArgs args)
        {
            TimerObject?.Stop();
            TimerObject?.Start();
        }

        /// <summary>
        /// Passes the raw input text to OnInput and skips a null value.
        /// </summary>
        public async Task HandleOnInput(ChangeEventArgs args)
        {
            var searchString = args.Value?.ToString();

            if (searchString is not null)
            {
                await OnInput.InvokeAsync(searchString);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "form");
            builder.AddAttribute(1, "class", "tw-h-full tw-w-full");
            // Enter in the input, or a click on the button below, submits the form and runs
            // HandleOnSearch.
            builder.AddAttribute(2, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleOnSearch));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-h-full");

            builder.AddMarkupContent(5,
                "<div class=\"tw-flex tw-items-center tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-l-md tw-px-4 tw-text-bodytext\">" +
                "<svg width=\"16\" height=\"16\" viewBox=\"0 0 16 16\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">" +
                "<path d=\"M12.5233 11.4628L15.7355 14.6743L14.6743 15.7355L11.4628 12.5233C10.2678 13.4812 8.7815 14.0022 7.25 14C3.524 14 0.5 10.976 0.5 7.25C0.5 3.524 3.524 0.5 7.25 0.5C10.976 0.5 14 3.524 14 7.25C14.0022 8.7815 13.4812 10.2678 12.5233 11.4628ZM11.0188 10.9063C11.9706 9.92741 12.5022 8.61532 12.5 7.25C12.5 4.349 10.1503 2 7.25 2C4.349 2 2 4.349 2 7.25C2 10.1503 4.349 12.5 7.25 12.5C8.61532 12.5022 9.92741 11.9706 10.9063 11.0188L11.0188 10.9063Z\" fill=\"currentColor\"></path>" +
                "</svg></div>");

            builder.OpenElement(6, "input");
            // The input rounds its own right corners only when no button sits to its right.
            builder.AddAttribute(7, "class", "tw-bg-containerwrapper tw-bg-opacity-20 tw-text-bodytext tw-px-4 tw-text-sm tw-w-full tw-h-full " + (ShowSearchButton ? "" : "tw-rounded-r-md"));
            builder.AddAttribute(8, "placeholder", Placeholder);
            builder.AddAttribute(9, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleOnKeyUp));
            builder.AddAttribute(10, "value", BindConverter.FormatValue(SearchText));
            // Updates SearchText on every keystroke, so the debounced callback reads the latest
            // text.
            builder.AddAttribute(11, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchText = value, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.AddElementReferenceCapture(12, reference => InputText = reference);
            builder.CloseElement();

            if (ShowSearchButton)
            {
                // The button has no type attribute, so inside the form it acts as a submit button
                // and reaches HandleOnSearch through onsubmit.
                builder.AddMarkupContent(13, "<button class=\"tw-w-1/4 tw-bg-primary tw-text-bodytext tw-rounded-r-md tw-text-sm\">Search</button>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
