/*
 * Carries one grid's data, its preview copy, sort choice and column format settings, together with
 * the investigation, notebook and calculator block it belongs to. ColumnCount defaults to 5 and
 * RowCount defaults to 10.
 */
using System;
using System.Collections.Generic;
using System.Data;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Types.Formatters;

namespace valdetor.ActionViews.Steps.Email.Grids
{
    public record TableData
    {
        public Guid Id { get; private set; }
        public ValdetorInvestigation Investigation { get; set; }
        public ValdetorNotebook Notebook { get; set; }
        public CalculatorBlock Block { get; set; }
        public DataTable Table { get; set; }
        public DataTable PreviewTable { get; set; }
        public string SortColumnName { get; set; }
        public EnumOrdering SortOrder { get; set; }
        public List<DataTableColumnFormatSettings> FormatSettings { get; set; }
        public int ColumnCount { get; set; } = 5;
        public int RowCount { get; set; } = 10;

        public TableData()
        {
            // Each instance gets a fresh Guid, and the private setter keeps it fixed afterwards.
            Id = Guid.NewGuid();
        }
    }
}
