/*
 * Renders a small metrics panel that lets the user switch a process map between count and duration
 * layouts and, in duration mode, pick an aggregate function. The parameters seed private
 * current-mode and current-aggregate state once, in OnInitializedAsync. After that, tab clicks go
 * through SetMapLayoutMode and drop-down changes go through HandleAggregateFunctionChanged, and
 * both report the combined settings to the parent through OnMapLayoutModeChanged. SetMapLayoutMode
 * also refreshes the list of allowed aggregate functions that BuildRenderTree uses to fill the
 * drop-down. The render tree is written by hand, so its sequence numbers must stay fixed for
 * Blazor's diffing.
 */
using System;
using System.Threading.Tasks;
using valdetor.Engine.ProcessMap;
using valdetor.Engine.SuperMath;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;

namespace valdetor.BlockViews.CommonViews.Process
{
    public class ValdetorProcessMapLayoutModeComponent : ComponentBase
    {
        /// <summary>
        /// Raw SVG drawn as the Count tab icon; AddMarkupContent inserts it unencoded, and its fill
        /// of currentColor lets the tab's text color classes tint it.
        /// </summary>
        private const string CountIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.0\" class=\"tw-stroke-current tw-fill-current tw-h-5 tw-w-5\" viewBox=\"0 0 512 512\" fill=\"currentColor\"><path d=\"M404.6 39.7c-14.3 3-25.6 9.3-36.2 20-3.4 3.4-7.1 8.2-8.3 10.6-4.2 8.6-2 19.1 5.4 25.5 4.7 4.2 7.4 5.2 13.6 5.2 7.2 0 11.1-2.1 18.7-9.8 7.7-7.9 12.9-10.2 22.9-10.2 7.4 0 11.5 1.5 16.6 5.9 4.8 4.3 7.1 10.6 6.4 17.5-1.2 11.4-8.6 19.7-21.7 24.1-13 4.3-18.5 11.5-17.8 23.2.3 4.9 1 7.1 3.4 10.5 3.6 5.2 7.1 7.3 16.4 9.9 14.1 3.9 24.6 11.4 29.8 21.4 2.4 4.4 2.7 6.2 2.7 14.5 0 8.5-.3 10.1-2.8 14.8-3.6 6.9-9.8 12.9-16.7 16.1-4.8 2.3-6.7 2.6-16 2.6-9.4-.1-11.1-.3-16.1-2.8-6.7-3.2-12.7-9.4-16.4-16.9-5.2-10.3-11.9-15-21.5-15-12.7 0-22 9.8-22 23 0 2.8 1.4 6.9 4.7 13.3 3.8 7.7 6.2 11 13.3 18 7.3 7.3 10.1 9.4 18 13.2 13.9 6.6 21.6 8.2 39 8.1 17.4-.2 25.8-2.1 40-9.1 8.1-3.9 10.9-6 19.1-14.2 8.2-8.2 10.2-11 14.2-19.1 13.2-26.9 9.1-56.7-10.4-75.9-3-3-7.8-6.7-10.7-8.3-5.5-3.2-8.2-6.1-8.2-9 0-.9 3.7-5.4 8.3-10 8.9-8.9 12.5-14.8 15.2-25.3 5.7-22.2-5.3-48.1-26.3-61.8-3.7-2.4-9.1-5.4-12-6.6-11.9-5-30.8-6.4-44.6-3.4zM228 117.1c-8.6 1.3-21.7 5.9-28.7 10-7.5 4.4-19.9 16.8-24.6 24.5-8.2 13.7-10.7 25.6-6.8 33.3 6 11.6 19.7 15.4 30.7 8.5 4.7-2.9 6.2-5.2 10.9-15.5 3.1-6.9 9.2-13.1 16.5-16.7 4.7-2.3 6.700-2.7 14.5-2.7 7.5 0 9.7.4 13.5 2.4 22 11.4 22.6 38.3 1.5 67.6-8.4 11.7-14.9 18.7-58 62.8-21.4 21.9-39.5 40.8-40.2 42-1.9 3.4-1.6 10.8.7 14.5 1.1 1.8 3.4 4.1 5.2 5.2 3.2 1.9 5.2 2 70.9 2h67.6l4.4-2.3c12.5-6.6 14.5-23.5 3.9-33.1-2.1-1.9-5.6-3.9-7.7-4.5-2.3-.7-15.2-1.1-31.8-1.1-29.1 0-30.5-.2-30.5-4.2 0-1 8.1-10.4 18.1-21 28.8-30.7 41.9-48.9 49.8-69.2 9.8-25.2 9.5-45.4-1.1-65.9-3.2-6.2-6.3-10.3-12.7-16.7-9.9-9.9-18.5-14.9-30.8-18.1-9.2-2.3-26.1-3.2-35.3-1.8zM23.5 242.9c-7.4 3.3-12.5 11.3-12.5 19.6 0 1.6 1.1 5.4 2.5 8.2 3 6.5 9 10.7 16.7 11.7 2.9.4 6.4 1.4 7.6 2.2 5.3 3.5 5.2 2 5.2 90.6 0 81.3 0 82.2 2.1 86.5 7.9 16.3 30.5 16.2 39.2-.1l2.2-4.1.3-97.5c.2-70.7 0-99-.8-102.8-1.4-6.3-5.7-11.7-11.5-14.3-3.5-1.6-6.8-1.9-25.5-1.9s-22 .3-25.5 1.9z\"></path></svg>";

        /// <summary>
        /// Raw SVG for the Duration tab icon, inserted the same way as the Count icon.
        /// </summary>
        private const string DurationIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-stroke-current tw-fill-current tw-h-5 tw-w-5\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M15.91 13.34l2.636-4.026-.454-.406-3.673 3.099c-.675-.138-1.402.068-1.894.618-.736.823-.665 2.088.159 2.824.824.736 2.088.665 2.824-.159.492-.55.615-1.295.402-1.95zm-3.91-10.646v-2.694h4v2.694c-1.439-.243-2.592-.238-4 0zm8.851 2.064l1.407-1.407 1.414 1.414-1.321 1.321c-.462-.484-.964-.927-1.5-1.328zm-18.851 4.242h8v2h-8v-2zm-2 4h8v2h-8v-2zm3 4h7v2h-7v-2zm21-3c0 5.523-4.477 10-10 10-2.79 0-5.3-1.155-7.111-3h3.28c1.138.631 2.439 1 3.831 1 4.411 0 8-3.589 8-8s-3.589-8-8-8c-1.392 0-2.693.369-3.831 1h-3.28c1.811-1.845 4.321-3 7.111-3 5.523 0 10 4.477 10 10z\"></path></svg>";

        [Parameter]
        public ProcessMapLayoutMode MapLayoutMode { get; set; }
        [Parameter]
        public EnumAggregateFunction AggregateFunction { get; set; }
        /// <summary>
        /// Receives the mode and the aggregate together whenever either one changes through the UI,
        /// so the parent always gets both values rather than only the one that changed.
        /// </summary>
        [Parameter]
        public EventCallback<ValdetorMapLayoutModeSettings> OnMapLayoutModeChanged { get; set; }
        /// <summary>
        /// Options offered in the duration drop-down, replaced on every SetMapLayoutMode call; it
        /// stays null until initialization reaches that call, and BuildRenderTree guards against
        /// that.
        /// </summary>
        EnumAggregateFunction[] AggregateFunctions { get; set; }
        /// <summary>
        /// Working copies of the two parameters, set once at initialization and afterwards changed
        /// only by user actions; nothing in this class copies later parameter values from the
        /// parent into them.
        /// </summary>
        ProcessMapLayoutMode? CurrentMapLayoutMode { get; set; }
        EnumAggregateFunction? CurrentAggregateFunction { get; set; }
        [Parameter]
        public bool HideControls { get; set; }
        /// <summary>
        /// Decided once from HideControls at initialization, so a later change to HideControls does
        /// not show or hide the panel.
        /// </summary>
        public bool ControlsHidden { get; private set; }

        protected override async Task OnInitializedAsync()
        {
            // Initialize the ControlHidden var.  It will always start as false.
            ControlsHidden = false;

            // Override the initialization here for the HideControls parameter.
            if (HideControls)
            {
                ControlsHidden = true;
            }

            // Seeding the current values before calling SetMapLayoutMode makes its comparison see
            // no change. Initialization therefore fills AggregateFunctions and may adjust the
            // aggregate without raising OnMapLayoutModeChanged. Example: parameters Duration and
            // Count leave the component in Duration with Median, and the parent is not told about
            // Median.
            CurrentAggregateFunction = AggregateFunction;
            CurrentMapLayoutMode = MapLayoutMode;
            await SetMapLayoutMode(CurrentMapLayoutMode.GetValueOrDefault());
        }

        /// <summary>
        /// Underlines the tab whose mode equals the current mode and dims the other one; a null
        /// current mode dims both tabs.
        /// </summary>
        private string GenerateTabClass(ProcessMapLayoutMode mapLayoutMode)
        {
            if (CurrentMapLayoutMode == mapLayoutMode)
            {
                return "tw-text-primary tw-underline tw-cursor-pointer";
            }
            return "tw-text-primary tw-opacity-30 hover:tw-animate-pulse tw-cursor-pointer";
        }


        private async Task SetMapLayoutMode(ProcessMapLayoutMode mapLayoutMode)
        {
            // Recomputed even when the already active tab is clicked again, so the drop-down
            // always lists the valid functions for the requested mode.
            AggregateFunctions = ProcessMapLayoutWorker.GetValidAggregateFunctions(mapLayoutMode);
            switch (mapLayoutMode)
            {
                case ProcessMapLayoutMode.Duration:
                    // Duration needs an aggregate that is neither null nor Count, so either of
                    // those falls back to Median, which guarantees the drop-down has a value in
                    // Duration mode. Count and Undefined keep whatever aggregate was chosen, so a
                    // function picked earlier is still in place on returning to Duration.
                    if (CurrentAggregateFunction is null || CurrentAggregateFunction == EnumAggregateFunction.Count)
                    {
                        CurrentAggregateFunction = EnumAggregateFunction.Median;
                    }
                    break;
                case ProcessMapLayoutMode.Count:
                    break;
                case ProcessMapLayoutMode.Undefined:
                    break;
                default:
                    break;
            }

            // Only a real mode change is reported, and clicking the active tab raises no event.
            // Example: from Duration with Mean, clicking Count sends Count with Mean, because the
            // aggregate is kept.
            if (mapLayoutMode != CurrentMapLayoutMode)
            {
                CurrentMapLayoutMode = mapLayoutMode;
                await OnMapLayoutModeChanged.InvokeAsync(new ValdetorMapLayoutModeSettings() 
                { 
                    LayoutMode = CurrentMapLayoutMode, 
                    AggregateFunction = CurrentAggregateFunction 
                });
            }
        }

        /// <summary>
        /// Handles the drop-down's change event. Enum.Parse accepts the option's name or its
        /// numeric text and throws on any other value; every successful parse raises the event with
        /// the unchanged current mode.
        /// </summary>
        public async Task HandleAggregateFunctionChanged(ChangeEventArgs args)
        {
            CurrentAggregateFunction = (EnumAggregateFunction)Enum.Parse(typeof(EnumAggregateFunction), $"{args.Value}");

            await OnMapLayoutModeChanged.InvokeAsync(new ValdetorMapLayoutModeSettings() 
            {
                LayoutMode = CurrentMapLayoutMode, 
                AggregateFunction = CurrentAggregateFunction 
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Hidden controls render nothing at all, not even the placeholder, so the panel takes
            // up no space.
            if (ControlsHidden)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-background tw-rounded-lg tw-p-4 tw-flex tw-flex-col tw-space-y-4 tw-font-Poppins tw-border");
            // The whitespace in this and the later markup string only reproduces template spacing
            // between elements.
            builder.AddMarkupContent(2, "<div class=\"tw-text-sm tw-text-primary tw-font-medium\">Metrics</div>\r\n        ");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-w-full tw-items-center tw-justify-center tw-space-x-8");

            // Count tab
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center " + GenerateTabClass(ProcessMapLayoutMode.Count));
            // The lambda returns the Task from SetMapLayoutMode, so Blazor awaits it and then
            // re-renders, updating the highlighted tab and the drop-down.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMapLayoutMode(ProcessMapLayoutMode.Count)));
            builder.AddAttribute(8, "title", "Count");
            builder.AddMarkupContent(9, CountIconMarkup);
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-text-tiny tw-font-semibold " + GenerateTabClass(ProcessMapLayoutMode.Count));
            builder.AddContent(12, "Count");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n            ");

            // Duration tab
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center " + GenerateTabClass(ProcessMapLayoutMode.Duration));
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMapLayoutMode(ProcessMapLayoutMode.Duration)));
            builder.AddAttribute(17, "title", "Duration");
            builder.AddMarkupContent(18, DurationIconMarkup);
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-text-tiny tw-font-semibold " + GenerateTabClass(ProcessMapLayoutMode.Duration));
            builder.AddContent(21, "Duration");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // SetMapLayoutMode ensures an aggregate is set whenever the mode is Duration, so the
            // HasValue check below acts only as a guard.
            if (CurrentMapLayoutMode == ProcessMapLayoutMode.Duration)
            {
                if (CurrentAggregateFunction.HasValue)
                {
                    builder.OpenElement(22, "select");
                    builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleAggregateFunctionChanged));
                    // The selected option is driven by the enum name of the current function.
                    builder.AddAttribute(24, "value", Enum.GetName(typeof(EnumAggregateFunction), CurrentAggregateFunction.Value));
                    builder.AddAttribute(25, "class", "tw-bg-background tw-border tw-px-2 tw-text-xs tw-font-bold  tw-flex tw-items-center tw-bg-transparent tw-rounded-lg tw-font-Poppins tw-py-2 tw-w-full focus:tw-ring-primary");
                    if (AggregateFunctions != null)
                    {
                        foreach (var aggregateFunction in AggregateFunctions)
                        {
                            // Sequence numbers repeat on each pass of the loop, the usual pattern
                            // for elements generated in a loop.
                            builder.OpenElement(26, "option");
                            builder.AddAttribute(27, "class", "tw-py-1");
                            builder.AddAttribute(28, "value", (object)aggregateFunction);
                            builder.AddContent(29, $"{aggregateFunction}");
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                }
            }
            else
            {
                // Invisible placeholder keeps the panel height stable.
                builder.OpenElement(30, "select");
                // It covers both Count and Undefined modes and has no change handler, so it can
                // never report a selection.
                builder.AddAttribute(31, "value", "null");
                builder.AddAttribute(32, "class", "tw-invisible tw-border tw-px-2 tw-text-xs tw-font-bold tw-flex tw-items-center  tw-font-Poppins tw-py-2 tw-w-full");
                builder.OpenElement(33, "option");
                builder.AddAttribute(34, "class", "tw-py-1");
                builder.AddAttribute(35, "value", "null");
                builder.AddContent(36, "null");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the outer panel opened first; every open must pair with a close, or the
            // render tree is malformed.
            builder.CloseElement();
        }
    }
}
