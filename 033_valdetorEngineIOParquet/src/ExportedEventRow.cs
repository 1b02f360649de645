/*
 * Pairs an event row with its position in the exported event table.
 */
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.IO.Parquet;

public class ExportedEventRow
{
	public required int EventIndex {get;set;}

	public required SuperEventRow EventRow { get; set; }
}
