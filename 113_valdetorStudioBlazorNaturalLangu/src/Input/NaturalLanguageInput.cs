/*
 * Shows a value as plain text that turns into an input box when clicked and back into text when
 * the box loses focus. The EditMode flag, set by the click and focus-out handlers, chooses which
 * of the two elements is rendered. A committed edit is converted to TItem and sent to the parent
 * through ValueChanged. If the conversion fails, the exception goes to OnException instead.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Studio.Blazor.NaturalLanguageComponents.Input
{
    public class NaturalLanguageInput<TItem> : ComponentBase
    {
        #region Public Component Attributes
        [Parameter]
        public TItem Value { get; set; }

        [Parameter]
        public EventCallback<TItem> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }
        #endregion

        #region Private Variables
        private bool EditMode { get; set; }
        private ElementReference InputRef { get; set; }
        #endregion


        #region Private Helper Methods
        private string GetInputType() 
        {
            // Only these six exact types get a numeric input. Any other type, including a nullable
            // one such as int?, falls through to a plain text box.
            if (typeof(TItem) == typeof(short) || typeof(TItem) == typeof(int) || typeof(TItem) == typeof(long) ||
                typeof(TItem) == typeof(float) || typeof(TItem) == typeof(double) || typeof(TItem) == typeof(decimal))
            {
                return "number";
            }
            return "text";
        }

        private async Task HandleOnValueEditMode() 
        {
            EditMode = true;
            // The short delay makes the handler yield once, and the re-render is then requested
            // through InvokeAsync so that it runs on the component's dispatcher.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleOnValueChange(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // The browser reports the input's content as its value. For example, "12" with
                    // TItem int becomes 12. "abc" or an empty string for int throws, so the catch
                    // below reports it and Value keeps its old content.
                    Value = (TItem)Convert.ChangeType(args.Value, typeof(TItem));
                    await ValueChanged.InvokeAsync(Value);
                }
            }
            catch (Exception ex) 
            {
                await OnException.InvokeAsync(ex);
            }
        }

        private async Task HandleOnFocusOut()
        {
            EditMode = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        #endregion

        #region Build Render Tree
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (EditMode)
            {
                __builder.OpenElement(0, "input");
                __builder.AddAttribute(1, "class", "tw-ring-0 tw-outline-none tw-p-1 tw-border-0 tw-appearance-none tw-inline-block tw-pl-2");
                __builder.AddAttribute(2, "value", Value);
                // onchange fires when the edit is committed, not on each keystroke, so the parent
                // is notified once per commit.
                __builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnValueChange));
                __builder.AddAttribute(4, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, HandleOnFocusOut));
                __builder.AddAttribute(5, "type", GetInputType());
                __builder.AddAttribute(6, "title", "");
                __builder.AddElementReferenceCapture(7, (__value) => { InputRef = __value; });
                __builder.CloseElement();
            }
            else 
            {
                // In read mode a click on the text switches to edit mode, and the input appears on
                // the next render.
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnValueEditMode));
                __builder.AddContent(10, Value);
                __builder.CloseElement();
            }
        }
        #endregion
    }
}
