/*
 * Footer inputs for the rework what-if view that parse the typed average change time and salary
 * and push each value back to the parent through its matching Changed callback, following the
 * Blazor two-way binding pattern.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Shared.Helpers;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.WhatIf.Rework
{
    public partial class CalculatorWhatIfReworkDisplayFooter : ComponentBase
    {
        [Parameter]
        public string Currency { get; set; } = "USD";

        [Parameter]
        public EventCallback OnSubmit { get; set; }

        [Parameter]
        public double AvgChangeTime { get; set; }

        [Parameter]
        public EventCallback<double> AvgChangeTimeChanged { get; set; }

        [Parameter]
        public double AvgSalary { get; set; }

        [Parameter]
        public EventCallback<double> AvgSalaryChanged { get; set; }

        public string CurrencySymbol { get; private set; }

        protected override void OnInitialized()
        {
            // Computed once at initialization, so a later change to Currency does not update the
            // symbol.
            CurrencySymbol = GetFormatHelper.GetCurrencySymbol(Currency);
        }

        private async Task HandleOnAvgChangeTimeChanged(ChangeEventArgs args)
        {
            // Text that does not parse as a double under the current culture becomes 0, e.g. "abc"
            // gives 0 and "12" gives 12.
            AvgChangeTime = double.TryParse(args.Value.ToString(), out var avgChangeTime) ? avgChangeTime : 0;
            await AvgChangeTimeChanged.InvokeAsync(AvgChangeTime);
        }
        private async Task HandleOnAvgSalaryChanged(ChangeEventArgs args)
        {
            AvgSalary = double.TryParse(args.Value.ToString(), out var avgSalary) ? avgSalary : 0;
            await AvgSalaryChanged.InvokeAsync(AvgSalary);
        }
    }
}
