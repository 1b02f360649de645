using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Types.Formatters;

namespace valdetor.Super.Components.Grid
{
    /// <summary>
    /// The filter drop-down of a grid column: one checkbox for each distinct value the column has
    /// in the grid's items, with Apply, Reset and Cancel.
    /// </summary>
    public class SuperDataGridColumnFilterList<TItem> : ComponentBase
    {
        [Parameter]
        public SuperDataGridColumn<TItem> Column { get; set; }

        [Parameter]
        public IDisplayFormatter DisplayFormatter { get; set; }

        /// <summary>
        /// When true every value starts checked; otherwise the column's SelectedValues are.
        /// </summary>
        [Parameter]
        public bool SelectAll { get; set; }

        [Parameter]
        public EventCallback<List<GridCellItem>> OnFilter { get; set; }

        [Parameter]
        public EventCallback OnReset { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }

        public List<GridCellItem> Values { get; private set; } = new List<GridCellItem>();

        protected override void OnInitialized()
        {
            RefreshList();
        }

        /// <summary>
        /// Rebuilds the value list from all the grid's items (not only the filtered ones).
        /// </summary>
        public void RefreshList()
        {
            var items = Column?.Grid?.Items ?? (ICollection<TItem>)Array.Empty<TItem>();
            var selected = Column?.SelectedValues ?? new List<GridCellItem>();
            Values = items
                .Select(row => Column.GetValue(row))
                .Distinct()
                .Select(value => new GridCellItem
                {
                    Id = Guid.NewGuid(),
                    Value = value,
                    DisplayValue = value == null ? string.Empty : DisplayFormatter != null ? DisplayFormatter.Format(value) : value.ToString(),
                    Selected = SelectAll || selected.Any(s => Equals(s.Value, value))
                })
                .OrderBy(x => x.DisplayValue, StringComparer.OrdinalIgnoreCase)
                .ToList();
            StateHasChanged();
        }

        private async Task Apply()
        {
            await OnFilter.InvokeAsync(Values.Where(x => x.Selected).ToList());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-p-2 tw-space-y-1 tw-max-h-80 tw-overflow-auto");
            foreach (var item in Values)
            {
                builder.OpenElement(2, "label");
                builder.SetKey(item.Id);
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2");
                builder.OpenElement(4, "input");
                builder.AddAttribute(5, "type", "checkbox");
                builder.AddAttribute(6, "checked", item.Selected);
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => item.Selected = e.Value is bool b && b));
                builder.CloseElement();
                builder.OpenElement(8, "span");
                builder.AddContent(9, item.DisplayValue);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-justify-end tw-space-x-2 tw-pt-2");
            AddButton(builder, 12, "Reset", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReset.InvokeAsync()));
            AddButton(builder, 15, "Cancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
            AddButton(builder, 18, "Apply", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void AddButton(RenderTreeBuilder builder, int seq, string text, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenElement(seq, "button");
            builder.AddAttribute(seq + 1, "onclick", onClick);
            builder.AddContent(seq + 2, text);
            builder.CloseElement();
        }
    }
}
