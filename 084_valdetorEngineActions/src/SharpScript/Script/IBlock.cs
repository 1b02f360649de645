/*
 * Read-only view of a block's result, either a single value or tables indexed from zero; default
 * members derive HasSingleValue, HasTables and the first table.
 */
using System;
using System.Data;

namespace valdetor.Engine.Actions.SharpScript.Script;

public interface IBlock
{
    Guid BlockId { get; }
    string Title { get; }
    string Description { get; }
    string BlockType { get; }
    bool IsCalculatorBlock { get; }
    bool IsFilterBlock { get; }
    bool IsAlertBlock { get; }
    object SingleValue { get; }
    bool HasSingleValue => SingleValue != null;
    int TableCount { get; }
    bool HasTables => TableCount > 0;
    DataTable GetTable(int tableIndex);
    DataTable GetFirstTable() => GetTable(0);
}
