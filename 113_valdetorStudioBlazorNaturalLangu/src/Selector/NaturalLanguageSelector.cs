/*
 * Renders a dropdown inside a sentence. Its options put the entry with an empty value first and
 * sort the rest by display text. After the first render, or after the parent supplies a different
 * Value, OnAfterRenderAsync picks the selected value and calls the page script setSelectorWidth
 * with the visible select, a hidden select and the Updated flag. OnParametersSet hands off to
 * OnAfterRenderAsync through the Reset flag. prevValue remembers the last Value seen. A user
 * choice is matched back to a SelectorValue and raised through ValueChanged. Updated turns on when
 * that choice differs from the first selection, which changes the select's styling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Blazor.NaturalLanguageComponents.Selector
{
    /// <summary>
    /// Dropdown selector being displayed in a sentence to facilitate natural language flow within natural language assistant
    /// </summary>
    public class NaturalLanguageSelector : ComponentBase
    {
        #region Public Component Attributes
        [Parameter]
        public SelectorValue Value { get; set; }
        [Parameter]
        public IEnumerable<SelectorValue> Values { get; set; }

        [Parameter]
        public EventCallback<SelectorValue> ValueChanged { get; set; }
        #endregion

        #region Dependency Injection
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required ILogger<NaturalLanguageSelector> Log { get; set; }
        #endregion


        #region Private Variables
        private object SelectedValue { get; set; }
        private object OriginalSelectedValue { get; set; }

        private bool Reset { get; set; }
        private SelectorValue prevValue { get; set; }
        private ElementReference Selector { get; set; }
        private ElementReference HiddenSelector { get; set; }
        private bool Updated { get; set; }
        private IEnumerable<SelectorValue> OrderedValues { get; set; }
        #endregion

        #region Render life cycle events
        protected override void OnInitialized()
        {
            // Records the starting Value so that OnParametersSet can tell when the parent passes a
            // different object.
            prevValue = Value;
        }

        protected override void OnParametersSet()
        {
            // Compares by reference. A new SelectorValue object triggers a reset even if it holds
            // the same data.
            if (Value != prevValue && !Reset)
            {
                Reset = true;
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender || Reset) 
                {
                    if (Values != null)
                    {
                        SetOrderedValues();
                        if (Value == null)
                        {
                            // With no Value given, the first item in the unsorted Values list is
                            // selected. An empty list makes First throw, and the catch below logs
                            // it.
                            SelectedValue = Values.First().Value;
                            prevValue = Values.First();
                        }
                        else 
                        {
                            SelectedValue = Value.Value;
                            prevValue = Value;
                        }
                        // The first selection is kept across later resets, so Updated always
                        // compares against the initial choice.
                        if (OriginalSelectedValue == null)
                        {
                            OriginalSelectedValue = SelectedValue;
                        }
                        Reset = false;
                        // The selection is set after rendering, so another render is needed for
                        // the select to show it.
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);

                        // A reference has no Context until its element has rendered. The first
                        // render draws nothing because OrderedValues is still null, so the script
                        // call is skipped on that pass.
                        if (this.Selector.Context != null) 
                        {
                            if (HiddenSelector.Context != null) 
                            {
                                await JSRuntime.InvokeVoidAsync("setSelectorWidth", this.Selector, HiddenSelector, Updated);

                                await Task.Delay(1);
                                await InvokeAsync(StateHasChanged);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors from the script call are silently ignored. Other errors are logged with
                // the component type and the method name.
                if (ex is not JSException)
                    Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            }
        }
        #endregion

        #region Private Helper Functions
        private void SetOrderedValues()
        {
            if (Values != null)
            {
                var list = new List<SelectorValue>();
                // Takes at most one option whose value is null or formats as an empty string. The
                // filter below drops any further blank entries. For example, values "" "None", 2
                // "Beta", 1 "Alpha" give the order None, Alpha, Beta.
                var option = Values.FirstOrDefault(v => v.Value == null || (v.Value != null && string.IsNullOrEmpty($"{v.Value}")));
                if (option != null)
                {
                    list.Add(option);
                }

                var values = Values.Where(v => v.Value != null && !string.IsNullOrEmpty($"{v.Value}"));
                if (values != null)
                {
                    list.AddRange(values.OrderBy(v => v.DisplayValue));
                }

                OrderedValues = list;
            }
        }

        protected async Task HandleOnValueChanged(ChangeEventArgs args)
        {
            if (args != null && args.Value != null)
            {
                // The browser sends the chosen option's value as text, so each Value is compared
                // by its string form. For example, 5 matches "5". When two values format the same,
                // the first one in Values wins. When nothing matches, nothing changes.
                var variable = Values.FirstOrDefault(v => $"{v.Value}".Equals(args.Value));
                if (variable != null)
                {
                    SelectedValue = variable.Value;
                    Value = variable;

                    // Example: with an original value of 1, choosing 2 sets Updated to true, and
                    // choosing 1 again sets it back to false.
                    Updated = OriginalSelectedValue == null || !OriginalSelectedValue.Equals(SelectedValue);

                    await ValueChanged.InvokeAsync(variable);
                }
            }
        }
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing is rendered until SetOrderedValues has run in OnAfterRenderAsync.
            if (Values != null && OrderedValues != null)
            {
                __builder.OpenElement(0, "select");
                __builder.AddAttribute(1, "class", "tw-p-1 tw-ring-0 tw-outline-none tw-border-0 tw-appearance-none " + (Updated ? "tw-font-semibold tw-italic tw-text-primary tw-underline tw-decoration-current tw-decoration-dashed" : "tw-text-secondary"));
                __builder.AddAttribute(2, "value", SelectedValue);
                __builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnValueChanged));
                __builder.AddElementReferenceCapture(4, (__value) => { this.Selector = __value; });
                foreach (var variable in OrderedValues)
                {
                    __builder.OpenElement(5, "option");
                    __builder.AddAttribute(6, "value", variable.Value);
                    __builder.AddContent(7, variable.DisplayValue);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(8, "\r\n    ");
                // This hidden select holds a single empty option. It is passed to setSelectorWidth
                // together with the visible select.
                __builder.OpenElement(9, "select");
                __builder.AddAttribute(10, "style", "display: none");
                __builder.AddElementReferenceCapture(11, (__value) => { HiddenSelector = __value; });
                __builder.OpenElement(12, "option");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
