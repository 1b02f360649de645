/*
 * Formats one value with a formatter chosen from the value's runtime type and the browser's
 * culture, then renders the resulting text inside nested styled divs that carry the given id. The
 * text is worked out on initialization and again whenever a parameter pass brings a value
 * different from the last one stored. A null value is shown as N/A.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Super.Components;
using valdetor.Types.Formatters;
using System;
using System.Globalization;

namespace valdetor.CalculatorViews.SingleValue
{
	public class CommonSingleValueDisplay : ComponentBase
	{
		[Parameter]
		public string Title { get; set; }

		[Parameter]
		public object Value { get; set; }

		[Parameter]
		public string Id  { get; set; }

		[Inject]
		public required SharedComponentData ComponentData { get; set; }

		private string DisplayValue { get; set; }

		private object _value { get; set; }

		protected override void OnInitialized()
		{
			SetValue();
		}

		protected override void OnParametersSet()
		{
			// _value starts null, so the first parameter pass after initialization formats a
			// non-null Value a second time. Equals on boxed numbers or spans compares by value, so
			// a re-render with the same number is skipped.
			if (!Equals(_value, Value))
			{
				SetValue();
				_value = Value;
			}
		}

		private void SetValue()
		{
			if (Value is not null)
            {
				var formatter = DisplayFormatterFactory.CreateFormatter(DisplayFormat.AutoByDataType, new DisplayFormatterOption { 
					Culture = new CultureInfo(ComponentData.BrowserLocal) }, Value.GetType());

                DisplayValue = ((IDisplayFormatter<object>)formatter).Format(Value);
            }
            else
            {
                DisplayValue = "N/A";
            }


            StateHasChanged();
        }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "id", Id);
			builder.AddAttribute(2, "class", "tw-flex tw-flex-col tw-content-start tw-px-6");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "tw-flex tw-items-center tw-space-x-2");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "tw-text-secondary tw-text-2xl tw-font-Poppins tw-font-semibold");
			builder.AddContent(7, DisplayValue);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
