/*
 * Shows a value picked by a selector from a parent calculator block and offers the formats that
 * fit that value's runtime type. The value and format list are computed in OnInitialized. They are
 * computed again in OnParametersSet only after the first render has set Watch, so the parameter
 * pass that follows initialization does not repeat the work.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Shared.Helpers;
using Microsoft.AspNetCore.Components;

namespace valdetor.MiscellaneousViews.Dashboard
{
    public partial class SingleValueFields : ComponentBase
    {
        public SelectorOutput OutputValue { get; set; }

        [Parameter] public SelectorSingleValueFromLabel Selector { get; set; }
        [Parameter] public CalculatorBlock ParentBlock { get; set; }
        [Parameter] public EventCallback<string> FormatChanged { get; set; }
        [Parameter]
        public Guid? TenantId { get; set; }
        public Dictionary<string, string> PreviewFormats { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Stays false until the first render completes, and gates recomputation in
        /// OnParametersSet.
        /// </summary>
        public bool Watch { get; private set; }


        protected override void OnInitialized()
        {
            if (Selector != null)
            {
                OutputValue = Selector.Select(ParentBlock);
                GetValidFormats();
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                Watch = true;
            }
        }

        protected override void OnParametersSet()
        {
            if (Watch)
            {
                if (Selector != null)
                {
                    OutputValue = Selector.Select(ParentBlock);
                    GetValidFormats();
                }
            }
        }

        private void GetValidFormats()
        {
            PreviewFormats = new Dictionary<string, string>();
            // When the selected output holds no value, the type passed is null, so the offered
            // formats depend on how the helper treats a null type.
            PreviewFormats = GetFormatHelper.GetValidFormats(OutputValue.OutputValue?.GetType());
        }

        public void OutputFormatChanged(ChangeEventArgs args)
        {
            Format = args.Value.ToString();
        }

        private string GetFormattedPreviewValue(dynamic value, string formatKey)
        {
            if (value == null)
            {
                // A null value previews as empty text and never reaches the helper.
                return string.Empty;
            }

            Type type = value?.GetType();

            // Decimal, double and float are cast to their exact type so that the helper overload
            // taking TenantId is chosen. Any other type goes to the overload without a tenant.
            if (type == typeof(decimal))
            {
                return GetFormatHelper.GetFormattedValue((decimal)value, formatKey, TenantId);
            }
            else if (type == typeof(double))
            {
                return GetFormatHelper.GetFormattedValue((double)value, formatKey, TenantId);
            }
            else if (type == typeof(float))
            {
                return GetFormatHelper.GetFormattedValue((float)value, formatKey, TenantId);
            }

            return GetFormatHelper.GetFormattedValue(value, formatKey);
        }

        
    }
}
