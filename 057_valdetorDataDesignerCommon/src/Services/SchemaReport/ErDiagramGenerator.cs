/*
 * Renders a schema as a standalone SVG entity-relationship diagram string, either for every table
 * or for one table plus its direct foreign-key neighbours. Both entry points pick which tables and
 * foreign keys to draw. They pass these to CalculateLayout, which returns a top-left position per
 * table name, and then to RenderSvg, which sizes the canvas and writes relationship curves
 * followed by table boxes. GetTableHeight is the one height formula shared by layout, canvas
 * sizing, drawing and line anchoring, so these stay consistent. Schema text is HTML-encoded before
 * it goes into the markup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using valdetor.DataDesigner.Common.Services.SchemaReport.Models;

namespace valdetor.DataDesigner.Common.Services.SchemaReport;

/// <summary>
/// Generates SVG entity-relationship diagrams from database schema information.
/// </summary>
public static class ErDiagramGenerator
{
	/// <summary>
	/// Sizes are in SVG pixels. TablePadding is both the outer margin and half the horizontal gap
	/// between grid columns.
	/// </summary>
	private const int TableWidth = 220;
	private const int HeaderHeight = 28;
	private const int ColumnRowHeight = 18;
	private const int TablePadding = 30;
	/// <summary>
	/// Tables with more columns than this show the first 15 plus one summary row.
	/// </summary>
	private const int MaxColumnsShown = 15;

	private const string BgColor = "#181825";
	private const string TableBgColor = "#1e1e2e";
	private const string TableHeaderColor = "#313244";
	private const string TableBorderColor = "#45475a";
	private const string TextColor = "#cdd6f4";
	private const string SubTextColor = "#a6adc8";
	private const string FkLineColor = "#89b4fa";
	private const string FkColumnColor = "#f9e2af";
	private const string PkColumnColor = "#a6e3a1";

	/// <summary>
	/// Generates a full ER diagram SVG containing all tables and relationships.
	/// </summary>
	public static string GenerateFullDiagram(DatabaseSchema schema)
	{
		var positions = CalculateLayout(schema.Tables, schema.ForeignKeys);
		return RenderSvg(schema.Tables, schema.ForeignKeys, positions, null);
	}

	/// <summary>
	/// Generates a focused ER diagram SVG containing only a specific table and its direct relationships.
	/// </summary>
	public static string GenerateTableDiagram(DatabaseSchema schema, TableSchema focusTable)
	{
		// Names compare ignoring case, so foreign-key references that differ in case from
		// TableSchema.Name still match.
		var relatedTableNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { focusTable.Name };

		foreach (var fk in focusTable.OutgoingForeignKeys)
		{
			relatedTableNames.Add(fk.ReferencedTable);
		}

		foreach (var fk in focusTable.IncomingForeignKeys)
		{
			relatedTableNames.Add(fk.ParentTable);
		}

		var tables = schema.Tables.Where(t => relatedTableNames.Contains(t.Name)).ToList();
		// This keeps every foreign key whose two ends are both in the set, including keys between
		// two neighbours of the focus table.
		var foreignKeys = schema.ForeignKeys
			.Where(fk => relatedTableNames.Contains(fk.ParentTable) && relatedTableNames.Contains(fk.ReferencedTable))
			.ToList();

		var positions = CalculateLayout(tables, foreignKeys);
		return RenderSvg(tables, foreignKeys, positions, focusTable.Name);
	}

	/// <summary>
	/// Calculates layout positions for tables using a simple grid layout with FK-aware ordering.
	/// </summary>
	private static Dictionary<string, (int X, int Y)> CalculateLayout(List<TableSchema> tables, List<ForeignKeySchema> foreignKeys)
	{
		if (tables.Count == 0)
			return [];

		// Build adjacency for ordering connected tables together
		var adjacency = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

		foreach (var table in tables)
		{
			adjacency[table.Name] = [];
		}

		// Each foreign key links both tables in both directions, and keys to tables outside the
		// list are ignored. The sets absorb repeated keys between the same pair, so the degree
		// used for ordering counts distinct neighbours.
		foreach (var fk in foreignKeys)
		{
			if (adjacency.ContainsKey(fk.ParentTable) && adjacency.ContainsKey(fk.ReferencedTable))
			{
				adjacency[fk.ParentTable].Add(fk.ReferencedTable);
				adjacency[fk.ReferencedTable].Add(fk.ParentTable);
			}
		}

		// Order tables: connected tables first, then orphans
		var ordered = tables
			.OrderByDescending(t => adjacency.GetValueOrDefault(t.Name)?.Count ?? 0)
			.ThenBy(t => t.Name)
			.ToList();

		// Tables with the most neighbours come first, ties broken by name, so orphans with 0 land
		// last. The grid is near-square: 10 tables give ceil(sqrt(10)) = 4 per row and ceil(10/4)
		// = 3 rows, the last holding 2.
		var columnsPerRow = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(ordered.Count)));
		var rows = (int)Math.Ceiling((double)ordered.Count / columnsPerRow);

		var positions = new Dictionary<string, (int X, int Y)>(StringComparer.OrdinalIgnoreCase);

		// Pre-compute row heights based on max table height in each row
		var rowHeights = new int[rows];

		// Each row is as tall as its tallest table, so boxes in the next row never overlap it.
		for (var i = 0; i < ordered.Count; i++)
		{
			var row = i / columnsPerRow;
			var height = GetTableHeight(ordered[i]);

			if (height > rowHeights[row])
			{
				rowHeights[row] = height;
			}
		}

		// Pre-compute Y offsets for each row
		var rowOffsets = new int[rows];
		rowOffsets[0] = TablePadding;

		for (var r = 1; r < rows; r++)
		{
			// For example, the first row starts at 30. If its tallest table is 90 high, the second
			// row starts at 30 + 90 + 30 = 150.
			rowOffsets[r] = rowOffsets[r - 1] + rowHeights[r - 1] + TablePadding;
		}

		for (var i = 0; i < ordered.Count; i++)
		{
			var col = i % columnsPerRow;
			var row = i / columnsPerRow;

			// Grid columns are 280 apart (220 width plus a 60 gap): column 0 is at x=30 and column
			// 2 at x=590.
			var x = TablePadding + col * (TableWidth + 2 * TablePadding);
			var y = rowOffsets[row];

			positions[ordered[i].Name] = (x, y);
		}

		return positions;
	}

	private static int GetTableHeight(TableSchema table)
	{
		var visibleColumns = Math.Min(table.Columns.Count, MaxColumnsShown);
		var extraRow = table.Columns.Count > MaxColumnsShown ? 1 : 0;
		// The height is the header, one row per shown column, a summary row if truncated, and an 8
		// px bottom margin. For example, 3 columns give 28 + 3*18 + 8 = 90, and 20 columns give 28
		// + 16*18 + 8 = 324.
		return HeaderHeight + ((visibleColumns + extraRow) * ColumnRowHeight) + 8;
	}

	private static string RenderSvg(List<TableSchema> tables, List<ForeignKeySchema> foreignKeys,
		Dictionary<string, (int X, int Y)> positions, string? focusTableName)
	{
		if (tables.Count == 0)
		{
			// Returns a fixed placeholder image when there is nothing to draw.
			return "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"100\"><text x=\"200\" y=\"50\" text-anchor=\"middle\" fill=\"#a6adc8\" font-family=\"sans-serif\">No tables found.</text></svg>";
		}

		// Calculate SVG dimensions
		var maxX = positions.Values.Max(p => p.X) + TableWidth + TablePadding;
		// For each position, the table placed there is found so its height can be added; distinct
		// grid cells map back to one table each. The canvas extends TablePadding past the farthest
		// right and bottom edges.
		var maxY = positions.Values.Max(p => p.Y + GetTableHeight(tables.First(t => positions.ContainsKey(t.Name) && positions[t.Name] == p))) + TablePadding;

		var sb = new StringBuilder();
		sb.AppendLine($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{maxX}\" height=\"{maxY}\" style=\"background:{BgColor}\">");

		// Arrow marker definition
		sb.AppendLine("<defs>");
		// refX=10 puts the arrow tip exactly at the path's end point, on the referenced table's
		// edge.
		sb.AppendLine("  <marker id=\"arrow\" viewBox=\"0 0 10 6\" refX=\"10\" refY=\"3\" markerWidth=\"10\" markerHeight=\"6\" orient=\"auto-start-reverse\">");
		sb.AppendLine($"    <path d=\"M0,0 L10,3 L0,6 Z\" fill=\"{FkLineColor}\" />");
		sb.AppendLine("  </marker>");
		sb.AppendLine("</defs>");

		// Draw FK relationship lines first (behind tables)
		foreach (var fk in foreignKeys)
		{
			// Curves are written before tables because later SVG elements paint on top, hiding the
			// line ends under the boxes.
			if (positions.ContainsKey(fk.ParentTable) && positions.ContainsKey(fk.ReferencedTable))
			{
				RenderRelationshipLine(sb, fk, positions, tables);
			}
		}

		// Draw tables
		foreach (var table in tables)
		{
			if (!positions.TryGetValue(table.Name, out var pos))
				continue;

			// Equals with a null focus name gives false, so the full diagram highlights no table.
			var isFocus = table.Name.Equals(focusTableName, StringComparison.OrdinalIgnoreCase);
			RenderTable(sb, table, pos.X, pos.Y, isFocus);
		}

		sb.AppendLine("</svg>");
		return sb.ToString();
	}

	private static void RenderTable(StringBuilder svg, TableSchema table, int x, int y, bool isFocus)
	{
		var height = GetTableHeight(table);
		var borderColor = isFocus ? FkLineColor : TableBorderColor;
		var borderWidth = isFocus ? 2 : 1;

		svg.AppendLine($"  <g transform=\"translate({x},{y})\">");

		// Clickable link (wrapping anchor)
		var tableId = HttpUtility.HtmlEncode("tbl-" + SanitizeFileName(table.Name));
		// The whole box links to the fragment tbl-<name>, with characters invalid in file names
		// replaced by SanitizeFileName.
		svg.AppendLine($"    <a href=\"#{tableId}\">");

		// Table background
		svg.AppendLine($"    <rect width=\"{TableWidth}\" height=\"{height}\" rx=\"4\" fill=\"{TableBgColor}\" stroke=\"{borderColor}\" stroke-width=\"{borderWidth}\" />");

		// Header background
		svg.AppendLine($"    <rect width=\"{TableWidth}\" height=\"{HeaderHeight}\" rx=\"4\" fill=\"{TableHeaderColor}\" />");
		// Header bottom mask (straight edge)
		svg.AppendLine($"    <rect x=\"0\" y=\"{HeaderHeight - 4}\" width=\"{TableWidth}\" height=\"4\" fill=\"{TableHeaderColor}\" />");

		// Table name
		var encodedName = HttpUtility.HtmlEncode(table.Name);
		// A baseline at y=18 places the name inside the 28 px header.
		svg.AppendLine($"    <text x=\"{TableWidth / 2}\" y=\"18\" text-anchor=\"middle\" fill=\"{TextColor}\" font-family=\"sans-serif\" font-size=\"12\" font-weight=\"bold\">{encodedName}</text>");

		// Columns
		var columnsToShow = table.Columns.Take(MaxColumnsShown).ToList();

		for (var i = 0; i < columnsToShow.Count; i++)
		{
			var col = columnsToShow[i];
			// The first row's baseline is at 28 + 14 = 42, and each later row is 18 px lower.
			var rowY = HeaderHeight + 14 + (i * ColumnRowHeight);

			// The foreign-key colour takes precedence over the primary-key colour when a column is
			// both.
			var prefix = col.IsForeignKey ? FkColumnColor : col.IsPrimaryKey ? PkColumnColor : SubTextColor;
			var encodedColName = HttpUtility.HtmlEncode(col.Name);
			var encodedDataType = HttpUtility.HtmlEncode(col.DataType);
			var nullable = col.IsNullable ? "?" : "";

			svg.AppendLine($"    <text x=\"8\" y=\"{rowY}\" fill=\"{prefix}\" font-family=\"monospace\" font-size=\"10\">{encodedColName}</text>");
			svg.AppendLine($"    <text x=\"{TableWidth - 8}\" y=\"{rowY}\" text-anchor=\"end\" fill=\"{SubTextColor}\" font-family=\"monospace\" font-size=\"9\">{encodedDataType}{nullable}</text>");
		}

		if (table.Columns.Count > MaxColumnsShown)
		{
			// The summary uses the extra row that GetTableHeight reserved. With 20 columns it
			// reads "+5 more columns" at y = 42 + 15*18 = 312.
			var moreRowY = HeaderHeight + 14 + (columnsToShow.Count * ColumnRowHeight);
			var remaining = table.Columns.Count - MaxColumnsShown;
			svg.AppendLine($"    <text x=\"{TableWidth / 2}\" y=\"{moreRowY}\" text-anchor=\"middle\" fill=\"{SubTextColor}\" font-family=\"sans-serif\" font-size=\"9\" font-style=\"italic\">... +{remaining} more columns</text>");
		}

		// Close anchor tag
		svg.AppendLine("    </a>");
		svg.AppendLine("  </g>");
	}

	private static void RenderRelationshipLine(StringBuilder svg, ForeignKeySchema fk,
		Dictionary<string, (int X, int Y)> positions, List<TableSchema> tables)
	{
		// Direct indexing relies on RenderSvg having checked that both names are in positions.
		var fromPos = positions[fk.ParentTable];
		var toPos = positions[fk.ReferencedTable];

		var fromTable = tables.FirstOrDefault(t => t.Name.Equals(fk.ParentTable, StringComparison.OrdinalIgnoreCase));
		var toTable = tables.FirstOrDefault(t => t.Name.Equals(fk.ReferencedTable, StringComparison.OrdinalIgnoreCase));

		if (fromTable == null || toTable == null)
			return;

		var fromHeight = GetTableHeight(fromTable);
		var toHeight = GetTableHeight(toTable);

		int startX, startY, endX, endY;

		// Determine connection points based on relative positions
		if (fromPos.X < toPos.X)
		{
			startX = fromPos.X + TableWidth;
			startY = fromPos.Y + (fromHeight / 2);
			endX = toPos.X;
			endY = toPos.Y + (toHeight / 2);
		}
		else if (fromPos.X > toPos.X)
		{
			startX = fromPos.X;
			startY = fromPos.Y + (fromHeight / 2);
			endX = toPos.X + TableWidth;
			endY = toPos.Y + (toHeight / 2);
		}
		else
		{
			// Same column, connect from bottom to top
			startX = fromPos.X + (TableWidth / 2);
			endX = toPos.X + (TableWidth / 2);

			// In the same grid column, the line leaves the upper table's bottom edge and reaches
			// the lower table's top edge, both at horizontal centre.
			if (fromPos.Y < toPos.Y)
			{
				startY = fromPos.Y + fromHeight;
				endY = toPos.Y;
			}
			else
			{
				startY = fromPos.Y;
				endY = toPos.Y + toHeight;
			}
		}

		// Draw a curved path
		var midX = (startX + endX) / 2;

		// A cubic Bezier with both control points at the horizontal midpoint gives an S-curve.
		// marker-end places the arrow at the referenced table.
		svg.AppendLine($"  <path d=\"M{startX},{startY} C{midX},{startY} {midX},{endY} {endX},{endY}\" stroke=\"{FkLineColor}\" stroke-width=\"1.5\" fill=\"none\" opacity=\"0.6\" marker-end=\"url(#arrow)\" />");
	}

	internal static string SanitizeFileName(string name)
	{
		var invalidChars = Path.GetInvalidFileNameChars();
		var sb = new StringBuilder(name.Length);

		foreach (var ch in name)
		{
			// Each character from Path.GetInvalidFileNameChars, a platform-dependent set, becomes
			// '_', so a/b gives a_b.
			sb.Append(invalidChars.Contains(ch) ? '_' : ch);
		}

		return sb.ToString();
	}
}
