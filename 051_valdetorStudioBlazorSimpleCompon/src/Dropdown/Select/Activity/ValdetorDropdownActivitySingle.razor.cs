/*
 * Builds an activity dropdown from a case view. OnInitialized runs a frequency calculation once
 * and keeps its first result table. Each row of that table is turned into display text, and
 * non-null selections are passed on through OnSelectionChanged.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Data;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown.Select.Activity
{
    public partial class ValdetorDropdownActivitySingle
    {
        [Microsoft.AspNetCore.Components.EditorRequired]
        [Microsoft.AspNetCore.Components.Parameter]
        public SuperCaseView CaseView { get; set; } = null;

        [Microsoft.AspNetCore.Components.Parameter] public string SelectedItem { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<string> OnSelectionChanged { get; set; }

        private DataTable ActivityValues { get; set; }

        /// <summary>
        /// This runs only once, so a CaseView assigned later does not recompute the table. When
        /// CaseView is null, ActivityValues stays null.
        /// </summary>
        protected override void OnInitialized()
        {
            if (this.CaseView != null)
            {
                var calculator = new Engine.FilterAndCalculator.Calculators.CalculatorActivityFrequency();
                var result = calculator.Calculate(CaseView);
                this.ActivityValues = result.GetFirstTable();
            }
        }

        private string GetActivityRowAsString(DataRow row)
        {
            try
            {
                // Column 2 must hold a boxed double. DBNull.Value is not null, so it reaches the
                // cast, which throws and falls into the catch.
                object d = row.ItemArray[2];
                if (d == null)
                    return "INVALID DATA";

                // The value is a fraction: 0.1234 becomes 12.34 and is shown as "12.34%" with two
                // decimals in the current culture.
                double percent = (double)d * 100;

                return $"{row.ItemArray[0]} | {row.ItemArray[1]} | {String.Format("{0:n2}%", percent)}";
            }
            catch
            {
                return "INVALID DATA";
            }
        }

        private void HandleSelectionChanged(string item)
        {
            // A null selection is not forwarded to OnSelectionChanged.
            if (item != null)
                OnSelectionChanged.InvokeAsync(item);
        }
    }
}
