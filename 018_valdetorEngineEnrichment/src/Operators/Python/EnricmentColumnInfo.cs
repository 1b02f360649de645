/*
 * Immutable record describing one column: its name, data type and source, plus an optional display
 * name and display format.
 */
namespace valdetor.Engine.Enrichment.Operators.Python
{
    public record EnricmentColumnInfo(
        string ColumnName,
        valdetor.Engine.Model.TypeEnum DataType,
        valdetor.Engine.Model.Super.SourceEnum Source,
        string? ColumnDisplayName = null,
        valdetor.Engine.Types.DisplayFormatEnum? Format = null);
}
