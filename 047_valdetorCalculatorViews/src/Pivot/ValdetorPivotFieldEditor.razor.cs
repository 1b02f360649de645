/*
 * Backs a Blazor editor where the user ticks up to two of the given fields and assigns them to the
 * pivot's row and column areas. Each change is reported through the matching two-way binding
 * callback. OnInitialized seeds SelectedFields from the bound names. A tick fills the row area
 * first and then the column area, and an untick clears whichever area holds that field.
 * CheckBoxDisabled is true once two fields are chosen and false after any removal.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Pivot
{
    public partial class ValdetorPivotFieldEditor
    {
        [Parameter]
        public List<string>? Fields { get; set; }

        [Parameter]
        public string? RowAreaFieldName { get; set; }

        [Parameter]
        public EventCallback<string?> RowAreaFieldNameChanged { get; set; }

        [Parameter]
        public string? ColumnAreaFieldName { get; set; }

        [Parameter]
        public EventCallback<string?> ColumnAreaFieldNameChanged { get; set; }

        /// <summary>
        /// Holds the names currently assigned to an area; it is null until OnInitialized runs, so
        /// the handlers rely on initialization having happened first.
        /// </summary>
        private List<string>? SelectedFields { get; set; }

        private bool CheckBoxDisabled { get; set; } = false;

        protected override void OnInitialized()
        {
            SelectedFields = new List<string>();
            if (!String.IsNullOrEmpty(RowAreaFieldName))
            {
                SelectedFields.Add(RowAreaFieldName);
            }

            if (!String.IsNullOrEmpty(ColumnAreaFieldName))
            {
                SelectedFields.Add(ColumnAreaFieldName);
            }

            // The count reaches 2 only when both bound names were non-empty on entry.
            CheckBoxDisabled = SelectedFields.Count() == 2;
        }

        private async Task HandleOnCheckboxChanged(ChangeEventArgs args, string fieldName)
        {
            // A value that does not parse as a boolean is ignored and nothing changes.
            if (Boolean.TryParse(args.Value?.ToString(), out bool value))
            {
                if (value)
                {
                    // An empty row area takes the new field first; otherwise the column area is
                    // set, replacing any name it already held.
                    if (String.IsNullOrEmpty(RowAreaFieldName))
                    {
                        RowAreaFieldName = fieldName;
                        await RowAreaFieldNameChanged.InvokeAsync(RowAreaFieldName);
                    }
                    else
                    {
                        ColumnAreaFieldName = fieldName;
                        await ColumnAreaFieldNameChanged.InvokeAsync(ColumnAreaFieldName);
                    }

                    SelectedFields.Add(fieldName);
                    CheckBoxDisabled = SelectedFields.Count() == 2;
                }
                else
                {
                    // A field that matches neither area leaves all state unchanged.
                    if (!String.IsNullOrEmpty(RowAreaFieldName) && RowAreaFieldName.Equals(fieldName))
                    {
                        await HandleOnRemoveRowArea();
                    }
                    else if (!String.IsNullOrEmpty(ColumnAreaFieldName) && ColumnAreaFieldName.Equals(fieldName))
                    {
                        await HandleOnRemoveColumnArea();
                    }
                }
            }
        }

        private async Task HandleOnRemoveRowArea()
        {
            // Remove runs before the name is cleared, because it needs the old name to find the
            // entry.
            SelectedFields.Remove(RowAreaFieldName);
            CheckBoxDisabled = false;
            RowAreaFieldName = null;
            await RowAreaFieldNameChanged.InvokeAsync(RowAreaFieldName);
        }

        private async Task HandleOnRemoveColumnArea()
        {
            SelectedFields.Remove(ColumnAreaFieldName);
            CheckBoxDisabled = false;
            ColumnAreaFieldName = null;
            await ColumnAreaFieldNameChanged.InvokeAsync(ColumnAreaFieldName);
        }
    }
}
