/*
 * Maps a data table column to a display name and format.
 */
namespace valdetor.Types.Formatters
{
	public record DataTableColumnFormatSettings
	{
		public string ColumnName { get; set; }
		public string DisplayName { get; set; }
		public DisplayFormat Format { get; set; }
	}
}
