/*
 * Lets the user pick data from a parent calculator block's output tables to configure a dashboard
 * block. SetDefaultValues runs from OnInitialized and, in Add or Edit mode, loads the parent's
 * tables, chooses the shown table and fills TableList and SortedTableList. BuildRenderTree draws a
 * table dropdown when there is more than one table, a fields panel chosen by SelectorType, and a
 * grid over SortedTableList. Clicking a grid cell builds a SelectorSingleValueFromLabel, while
 * clicking column titles collects SelectedColumns. NotifyParent then wraps CurrentSelector in a
 * new DashboardBlock and hands it to EditorWrapper, or forwards validation errors on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Grid;

namespace valdetor.MiscellaneousViews.Dashboard;

public class DashboardBlockDatatableSelectorEditor : ValdetorEditorBase
{
    [Inject] private ILogger<DashboardBlockDatatableSelectorEditor> Log { get; set; }
    // This information is what will be displayed / edited within the editor

    public string Description { get; set; }
    public string Title { get; set; }
    public SelectorOutput OutputValue { get; set; }
    public CalculatorBlock ParentBlock { get; set; }
    public DashboardBlock Block { get; set; }
    /// <summary>
    /// The table shown in the grid; its columns become the grid columns and its rows fill
    /// TableList.
    /// </summary>
    public DataTable SelectedDatatable { get; private set; }
    public DataTable[] Datatables { get; set; }
    public ElementReference InputTitleRef { get; set; }
    /// <summary>
    /// The rows the grid actually renders, in the current sort order.
    /// </summary>
    public List<DataRow> SortedTableList { get; set; }
    /// <summary>
    /// Rows of the selected table; the sort handler falls back to this list when the sort order is
    /// neither ascending nor descending.
    /// </summary>
    public List<DataRow> TableList { get; set; }
    public List<string> SelectedColumns { get; set; }
    /// <summary>
    /// Chooses which fields panel renders: Single, Multiple, or none for any other value.
    /// </summary>
    public EDataTableSelectorType SelectorType { get; set; }
    /// <summary>
    /// Restored from the existing block in Edit mode and replaced on each cell click; NotifyParent
    /// reads it to build the block.
    /// </summary>
    public object CurrentSelector { get; private set; }
    /// <summary>
    /// Position of SelectedDatatable in Datatables; used as the dropdown value and copied into each
    /// new single-value selector.
    /// </summary>
    public int TableIndex { get; set; }
    public object SelectedCell { get; private set; }

    /// <summary>
    /// Errors during setup are logged and shown to the user instead of escaping the component.
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            //set default values
            SetDefaultValues(EditorWrapper.CaseView);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex);
        }
    }

    public override Task AutoGenerateTitle()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Exceptions here, including a missing EditorWrapper, are only logged, not shown to the user.
    /// </summary>
    protected override void NotifyParent(bool success)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(EditorWrapper, nameof(EditorWrapper));

            if (success)
            {
                // A new block is built each time rather than changing the existing one; it gets
                // only the parent and, below, the selector.
                var block = new DashboardBlock { ParentBlock = ParentBlock };

                // A null selector or any other selector type matches neither case, leaving
                // DataSelector unset.
                switch (CurrentSelector)
                {
                    case SelectorSingleValueFromLabel selectorSingleValueFromLabel:
                        block.DataSelector = selectorSingleValueFromLabel;
                        break;
                    case SelectorMultiColumns multiColumn:
                        block.DataSelector = multiColumn;
                        break;
                }

                // Title and description are pushed to the wrapper before the block is handed over.
                EditorWrapper.Title = Title;
                EditorWrapper.Description = Description;

                EditorWrapper.SetValidBlock(block);

            }
            else
            {
                EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
        }
    }

    /// <summary>
    /// No checks run, so ValidationErrorMessages stays the empty list created in SetDefaultValues.
    /// </summary>
    public override void ValidateInputSettings()
    {
    }

    /// <summary>
    /// The lists are reset first so the handlers can add to them without null checks; view states
    /// other than Add and Edit keep only these reset values.
    /// </summary>
    protected override void SetDefaultValues(SuperCaseView caseView)
    {
        ValidationErrorMessages = new List<string>();
        OutputValue = new SelectorOutput();
        TableList = new List<DataRow>();
        SortedTableList = new List<DataRow>();
        SelectedColumns = new List<string>();

        switch (EditorWrapper.SettingsViewState)
        {
            case ESettingsViewState.Add:
                SelectorType = EDataTableSelectorType.None;
                // If the parent is not a CalculatorBlock this is null and the next line throws,
                // which OnInitialized catches and reports.
                ParentBlock = EditorWrapper.ParentBlock as CalculatorBlock;
                if (ParentBlock.OutputData.TableCount > 0)
                {
                    Datatables = ParentBlock.OutputData.Tables;
                    SelectedDatatable = ParentBlock.OutputData.GetFirstTable();

                    //Select the first table.
                    TableIndex = Array.IndexOf(Datatables, SelectedDatatable);
                    SetTableList();
                }
                // Passing TableIndex back through the change handler re-resolves the same table;
                // e.g. a first table at index 0 gives value 0 and Datatables[0]. With no tables,
                // Datatables stays null and only the outer div renders.
                if (SelectedDatatable != null)
                    DataTablesChanged(new ChangeEventArgs { Value = TableIndex });
                break;

            case ESettingsViewState.Edit:
                Block = EditorWrapper.ExistingBlock as DashboardBlock;
                // In Edit mode the parent comes from the existing block, not from
                // EditorWrapper.ParentBlock as in Add mode.
                ParentBlock = EditorWrapper.ExistingBlock.ParentBlock as CalculatorBlock;
                Title = Block.Title;
                Description = Block.Description;

                // When editing existing settings, the selector and its type are restored, and the
                // parent's tables are loaded so the grid section is rendered.
                CurrentSelector = Block.DataSelector;
                switch (CurrentSelector)
                {
                    case SelectorSingleValueFromLabel:
                        SelectorType = EDataTableSelectorType.Single;
                        break;
                    case SelectorMultiColumns:
                        SelectorType = EDataTableSelectorType.Multiple;
                        break;
                }

                if (ParentBlock.OutputData.TableCount > 0)
                {
                    Datatables = ParentBlock.OutputData.Tables;
                    SelectedDatatable = ParentBlock.OutputData.GetFirstTable();
                    // The stored table index is used only when in range; e.g. index 2 with two
                    // tables falls back to the first table.
                    if (CurrentSelector is SelectorSingleValueFromLabel existingSingle && existingSingle.TableIndex >= 0 && existingSingle.TableIndex < Datatables.Length)
                        SelectedDatatable = Datatables[existingSingle.TableIndex];

                    // Recomputed from the chosen table so the dropdown value always matches
                    // SelectedDatatable.
                    TableIndex = Array.IndexOf(Datatables, SelectedDatatable);
                    SetTableList();
                }

                break;

        }

    }

    public override Dictionary<string, object> GetParameters(BaseBlock block)
    {
        return null;
    }

    /// <summary>
    /// args.Value is the option's value attribute, an array index as text; a non-numeric value
    /// makes int.Parse throw and an out-of-range index throws on the array access.
    /// </summary>
    public void DataTablesChanged(ChangeEventArgs args)
    {
        SortedTableList = new List<DataRow>();

        SelectedDatatable = Datatables[int.Parse(args.Value.ToString())];
        TableIndex = Array.IndexOf(Datatables, SelectedDatatable);
        SetTableList();
    }

    private void SetTableList()
    {
        if (SelectedDatatable != null)
        {
            // Both lists end up as the same list instance until a sort assigns a new list to
            // SortedTableList.
            TableList = SelectedDatatable.Rows.OfType<DataRow>().Select(x => x).ToList();
            SortedTableList = TableList;
        }
    }

    /// <summary>
    /// Sorts the currently shown rows by the clicked column's values; any other order value
    /// restores TableList.
    /// </summary>
    private void HandleSortTableColumn((string columnName, ESuperDataGridSortOrder sortOrder, Guid guid) args)
    {
        SortedTableList = args.sortOrder switch
        {
            ESuperDataGridSortOrder.Ascending => SortedTableList.OrderBy(x => x.Field<object>(args.columnName)).ToList(),
            ESuperDataGridSortOrder.Descending => SortedTableList.OrderByDescending(x => x.Field<object>(args.columnName)).ToList(),
            _ => TableList
        };

        // TableList is also reordered ascending by the clicked column, so a later fallback shows
        // the rows in that order rather than the table's own row order.
        TableList = TableList.OrderBy(x => x.Field<object>(args.columnName)).ToList();
    }

    /// <summary>
    /// Adding the same column twice keeps two entries, and Remove drops only one of them.
    /// </summary>
    private void HandleColumnSelected((string columnName, bool isSelected) args)
    {
        if (args.isSelected)
        {
            SelectedColumns.Add(args.columnName);
        }
        else
        {
            SelectedColumns.Remove(args.columnName);
        }

        // While any column stays selected the multi-value panel shows; deselecting the last one
        // hides it.
        if (SelectedColumns.Any())
        {
            SelectorType = EDataTableSelectorType.Multiple;
        }
        else
        {
            SelectorType = EDataTableSelectorType.None;
        }
    }

    /// <summary>
    /// A cell click switches to single-value mode and drops any column selection.
    /// </summary>
    private void HandleCellTableSection(CellSelectionResult<DataRow> args)
    {
        SelectedColumns.Clear();
        SelectorType = EDataTableSelectorType.Single;
        SelectedCell = args.Value;
        // The table's first column is always treated as the label column, and the clicked row's
        // value there becomes the label.
        var labelColumnName = args.RowData.Table.Columns[0].ColumnName;
        var labelName = args.RowData.Field<object>(labelColumnName).ToString();

        // Clicking a cell in the label column picks the second column as the value column when one
        // exists; e.g. columns Name and Amount: clicking Name or Amount both give Amount, and a
        // one-column table uses the label column itself.
        var valueColumnName = args.ColumnName == labelColumnName && args.RowData.Table.Columns.Count > 1 ? args.RowData.Table.Columns[1].ColumnName : args.ColumnName;

        CurrentSelector = new SelectorSingleValueFromLabel
        {
            TableIndex = TableIndex,
            LabelColumnName = labelColumnName,
            LabelName = labelName,
            ValueColumnName = valueColumnName
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until SetDefaultValues has found a calculator parent.
        if (ParentBlock is null)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-overflow-hidden tw-h-full tw-space-y-4");

        if (Datatables != null)
        {
            // The dropdown is shown only when there is a choice; each option's value is the
            // table's array index, matching what DataTablesChanged parses.
            if (Datatables.Length > 1)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-w-full");
                builder.AddMarkupContent(4, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"dataTables\">Tables</label>\r\n                    ");
                builder.OpenElement(5, "select");
                builder.AddAttribute(6, "id", "dataTables");
                builder.AddAttribute(7, "value", TableIndex);
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, DataTablesChanged));
                builder.AddAttribute(9, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");

                // Only unnamed tables consume this counter; e.g. tables [unnamed, "Sales",
                // unnamed] show as "Table 1", "Sales", "Table 2".
                var unnamedTableNumber = 1;
                foreach (var table in Datatables)
                {
                    if (string.IsNullOrEmpty(table.TableName))
                    {
                        builder.OpenElement(10, "option");
                        builder.AddAttribute(11, "value", Array.IndexOf(Datatables, table));
                        builder.AddContent(12, "Table ");
                        builder.AddContent(13, unnamedTableNumber++);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(14, "option");
                        builder.AddAttribute(15, "value", Array.IndexOf(Datatables, table));
                        builder.AddContent(16, table.TableName);
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            switch (SelectorType)
            {
                case EDataTableSelectorType.Single:
                    builder.OpenComponent<SingleValueFields>(17);
                    // The as-cast passes null when CurrentSelector is not a label selector.
                    builder.AddComponentParameter(18, "Selector", CurrentSelector as SelectorSingleValueFromLabel);
                    builder.AddComponentParameter(19, "ParentBlock", ParentBlock);
                    builder.AddComponentParameter(20, "TenantId", EditorWrapper?.TenantId);
                    builder.CloseComponent();
                    break;
                case EDataTableSelectorType.Multiple:
                    builder.OpenComponent<MultiValueFields>(21);
                    builder.AddComponentParameter(22, "SelectedColumns", SelectedColumns);
                    builder.CloseComponent();
                    break;
            }

            builder.AddMarkupContent(23, "<p class=\"tw-text-sm\">Select a single cell for single output or select multiple column titles for multi-output dashbaord block.</p>");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-flex-1 tw-overflow-hidden tw-w-full");

            builder.OpenComponent<SuperDataGrid<DataRow>>(26);
            // After a sort the handler assigns a new list, so the next render passes the new
            // instance to the grid.
            builder.AddComponentParameter(27, "Items", (ICollection<DataRow>)SortedTableList);
            builder.AddComponentParameter(28, "GridDataType", default(ESuperDataGridType));
            builder.AddComponentParameter(29, "AllowSorting", true);
            builder.AddComponentParameter(30, "AllowColumnSelection", true);
            builder.AddComponentParameter(31, "AllowCellSelection", true);
            builder.AddComponentParameter(32, "OnCellClicked", EventCallback.Factory.Create<CellSelectionResult<DataRow>>(this, HandleCellTableSection));
            builder.AddComponentParameter(33, "OnColumnClicked", EventCallback.Factory.Create<(string, bool)>(this, HandleColumnSelected));
            builder.AddComponentParameter(34, "OnSortColumnClicked", EventCallback.Factory.Create<(string, ESuperDataGridSortOrder, Guid)>(this, HandleSortTableColumn));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                // Grid columns are rebuilt from the selected table on every render, so switching
                // tables changes the columns.
                foreach (DataColumn column in SelectedDatatable.Columns)
                {
                    gridBuilder.OpenComponent<SuperDataGridColumn<DataRow>>(36);
                    gridBuilder.AddComponentParameter(37, "Title", column.ColumnName);
                    gridBuilder.AddComponentParameter(38, "ColumnName", column.ColumnName);
                    // Each loop pass captures its own column variable, so every expression reads
                    // its own column's name.
                    gridBuilder.AddComponentParameter(39, "FieldExpression", (Expression<Func<DataRow, object>>)(row => row.Field<object>(column.ColumnName)));
                    gridBuilder.AddAttribute(40, "ChildContent", (RenderFragment<DataRow>)(context => cellBuilder =>
                    {
                        cellBuilder.AddContent(41, context.Field<object>(column.ColumnName));
                    }));
                    gridBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
