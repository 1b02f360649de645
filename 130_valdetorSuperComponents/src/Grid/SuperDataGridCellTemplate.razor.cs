using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Types.Formatters;

namespace valdetor.Super.Components.Grid
{
    /// <summary>
    /// One td of a SuperDataGrid row: the column's ChildContent for the row, or else its value
    /// through the DisplayFormatter. A click reports the cell to the grid when cell selection is on.
    /// </summary>
    public class SuperDataGridCellTemplate<TItem> : ComponentBase
    {
        [CascadingParameter]
        public SuperDataGrid<TItem> Grid { get; set; }

        [Parameter]
        public ESuperDataGridSelectionMode GridSelectionMode { get; set; }

        [Parameter]
        public Func<TItem, object> CompiledExpression { get; set; }

        [Parameter]
        public Func<TItem, object> CompiledValueExpression { get; set; }

        [Parameter]
        public RenderFragment<TItem> ChildContent { get; set; }

        [Parameter]
        public TItem RowData { get; set; }

        [Parameter]
        public SuperDataGridColumn<TItem> Column { get; set; }

        [Parameter]
        public IDisplayFormatter DisplayFormatter { get; set; }

        [Parameter]
        public bool AllowCellSelection { get; set; }

        [Parameter]
        public bool HighlightSelected { get; set; }

        public bool IsSelected { get; private set; }

        private string GetDisplayValue()
        {
            var value = CompiledExpression?.Invoke(RowData);
            if (value == null)
            {
                return string.Empty;
            }
            return DisplayFormatter != null ? DisplayFormatter.Format(value) : value.ToString();
        }

        public async Task HandleClick(MouseEventArgs args)
        {
            if (!AllowCellSelection || GridSelectionMode == ESuperDataGridSelectionMode.None)
            {
                return;
            }

            var value = CompiledValueExpression?.Invoke(RowData);
            var columnName = Column?.GetHeaderFieldTitle();
            var result = value != null
                ? new CellSelectionResult<TItem>(RowData, value, columnName)
                : new CellSelectionResult<TItem> { RowData = RowData, ColumnName = columnName };

            IsSelected = HighlightSelected;
            if (Grid != null)
            {
                await Grid.HandleOnSelectCell(this);
                await Grid.HandleCellClicked(result);
            }
        }

        public async Task Deselect()
        {
            IsSelected = false;
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "tw-p-2 tw-overflow-ellipsis tw-overflow-hidden tw-whitespace-nowrap"
                + (AllowCellSelection && GridSelectionMode != ESuperDataGridSelectionMode.None ? " tw-cursor-pointer group-hover:tw-bg-containerwrapper-alternate" : "")
                + (IsSelected ? " tw-bg-primary/10" : ""));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            if (ChildContent != null)
            {
                builder.AddContent(3, ChildContent, RowData);
            }
            else
            {
                builder.AddContent(4, GetDisplayValue());
            }
            builder.CloseElement();
        }
    }
}
