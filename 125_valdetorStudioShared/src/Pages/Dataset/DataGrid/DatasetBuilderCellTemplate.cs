using System.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid
{
    /// <summary>
    /// One td of the dataset builder grid: the row's text in the column, reported to OnSelected
    /// with the row and column when clicked.
    /// </summary>
    public class DatasetBuilderCellTemplate : ComponentBase
    {
        [Parameter]
        public DataColumn Column { get; set; }

        [Parameter]
        public DataRow Row { get; set; }

        [Parameter]
        public GridSelectionMode SelectionMode { get; set; }

        [Parameter]
        public EventCallback<GridSelectionResult> OnSelected { get; set; }

        private object Value => Row == null || Column == null ? null : Row[Column];

        private Task HandleClick()
        {
            return OnSelected.InvokeAsync(new GridSelectionResult
            {
                Value = Value,
                SelectionMode = SelectionMode,
                Row = Row,
                Column = Column
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "tw-px-2 tw-py-1 tw-text-xs tw-whitespace-nowrap tw-cursor-pointer group-hover:tw-bg-primary/10");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddContent(3, Value is DBNull ? string.Empty : Value?.ToString());
            builder.CloseElement();
        }
    }
}
