using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using valdetor.Types.Formatters;

namespace valdetor.Super.Components.Grid
{
    /// <summary>
    /// Declares one column of a SuperDataGrid. It renders nothing itself: on initialisation it
    /// registers with the grid it sits in, which then draws its header and cells.
    /// </summary>
    public class SuperDataGridColumn<TItem> : ComponentBase
    {
        [CascadingParameter]
        public SuperDataGrid<TItem> Grid { get; set; }

        /// <summary>
        /// The value shown in the cell when there is no ChildContent, e.g. x => x.Name.
        /// </summary>
        [Parameter]
        public Expression<Func<TItem, object>> Expression { get; set; }

        /// <summary>
        /// The value used for filtering; defaults to Expression.
        /// </summary>
        [Parameter]
        public Expression<Func<TItem, object>> FieldExpression { get; set; }

        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// The property or field name sorting and filtering use; defaults to the member Expression reads.
        /// </summary>
        [Parameter]
        public string ColumnName { get; set; }

        [Parameter]
        public RenderFragment<TItem> ChildContent { get; set; }

        [Parameter]
        public IDisplayFormatter DisplayFormatter { get; set; }

        [Parameter]
        public string Width { get; set; }

        [Parameter]
        public string MinWidth { get; set; }

        [Parameter]
        public string MaxWidth { get; set; }

        public Guid ColumnId { get; } = Guid.NewGuid();

        public string ColumnPropertyName { get; set; }

        public ESuperDataGridSortOrder SortOrder { get; set; }

        public bool IsSelected { get; set; }

        public bool IsFiltered { get; set; }

        public List<GridCellItem> SelectedValues { get; set; } = new List<GridCellItem>();

        internal Func<TItem, object> compiledExpression;
        internal Func<TItem, object> compiledValueExpression;

        protected override void OnInitialized()
        {
            compiledExpression = Expression?.Compile();
            compiledValueExpression = (FieldExpression ?? Expression)?.Compile();
            ColumnPropertyName = GetHeaderFieldTitle();
            Grid?.AddColumn(this);
        }

        public string GetHeaderTitle()
        {
            return Title ?? MemberName(Expression) ?? ColumnName ?? string.Empty;
        }

        public string GetHeaderFieldTitle()
        {
            return ColumnName ?? MemberName(Expression) ?? Title;
        }

        /// <summary>
        /// The value of this column for one row, through FieldExpression or Expression.
        /// </summary>
        public object GetValue(TItem row)
        {
            return compiledValueExpression == null ? null : compiledValueExpression(row);
        }

        private static string MemberName(Expression<Func<TItem, object>> expression)
        {
            var body = expression?.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return (body as MemberExpression)?.Member.Name;
        }
    }
}
