/*
 * Builds one self-contained HTML schema report from an extracted schema and a list of anomalies,
 * and writes it to SchemaReport.html in the given directory. GenerateReport validates its inputs
 * and delegates to GenerateSinglePage, which appends to a single StringBuilder in a fixed order:
 * the header, the navigation bar, then the overview, diagram, anomaly and table-detail sections,
 * and finally the footer. Each section writer adds its own opening and closing tags. Table links
 * and section ids both come from TableAnchor, which keeps them matching. The footer's script
 * filters rows and panels by the lowercase data-table attributes that the overview and detail
 * sections emit.
 */
using System.Text;
using valdetor.DataDesigner.Common.Services.SchemaReport.Models;

namespace valdetor.DataDesigner.Common.Services.SchemaReport;

/// <summary>
/// Generates a single-page interactive HTML schema report with an ER diagram,
/// sections for overview, anomalies, relationship map, and per-table details.
/// </summary>
public static class HtmlReportGenerator
{
    /// <summary>
    /// Generates a complete HTML report including table index, table details, and ER diagram.
    /// </summary>
    /// <param name="schema">The extracted database schema.</param>
    /// <param name="anomalies">Detected anomalies to include in the report.</param>
    /// <param name="outputDirectory">Directory where the report file will be written.</param>
    public static void GenerateReport(
        DatabaseSchema schema,
        List<SchemaAnomaly> anomalies,
        string outputDirectory)
    {
        // All three arguments are checked before any directory or file is touched, so a null
        // argument leaves nothing half-written.
        ArgumentNullException.ThrowIfNull(schema);
        ArgumentNullException.ThrowIfNull(anomalies);
        ArgumentNullException.ThrowIfNull(outputDirectory);

        // CreateDirectory also creates missing parent folders and does nothing if the folder
        // already exists, so repeated runs can reuse the same output directory.
        Directory.CreateDirectory(outputDirectory);

        var html = GenerateSinglePage(schema, anomalies);
        // The whole page is built in memory and written in one call, which replaces any earlier
        // SchemaReport.html in that folder.
        File.WriteAllText(Path.Combine(outputDirectory, "SchemaReport.html"), html, Encoding.UTF8);
    }

    // ---- Single-page version (everything in one HTML file) ----

    private static string GenerateSinglePage(DatabaseSchema schema, List<SchemaAnomaly> anomalies)
    {
        // Content is appended strictly in document order. PageHeader leaves body and html open,
        // and PageFooter closes them, so the section writers must run between those two calls.
        var sb = new StringBuilder();

        // Only the database name is escaped here. PageHeader inserts the title without escaping,
        // so it relies on the caller having done it.
        sb.AppendLine(PageHeader($"Schema Report - {Esc(schema.DatabaseName)}"));

        // Navigation
        sb.AppendLine("<nav id=\"nav\">");
        // Each href must match the id of a section written below: overview, diagram, anomalies and
        // tables.
        sb.AppendLine("  <a href=\"#overview\">Overview</a>");
        sb.AppendLine("  <a href=\"#diagram\">ER Diagram</a>");
        // The counts in the link labels come from the same values that the overview stat cards
        // display.
        sb.AppendLine("  <a href=\"#anomalies\">Anomalies (" + anomalies.Count + ")</a>");
        sb.AppendLine("  <a href=\"#tables\">Tables (" + schema.TableCount + ")</a>");
        // filterTables is defined in the script that PageFooter writes. It runs on each keystroke
        // and reads this input by its id, "search".
        sb.AppendLine("  <input type=\"text\" id=\"search\" placeholder=\"Filter tables...\" oninput=\"filterTables()\" />");
        sb.AppendLine("</nav>");

        // Overview section
        WriteOverviewSection(sb, schema, anomalies);

        // ER Diagram section
        WriteDiagramSection(sb, schema);

        // Anomalies section
        WriteAnomaliesSection(sb, schema, anomalies);

        // Table details section
        WriteTablesSection(sb, schema);

        // The footer comes last because it closes the body and holds the filter script.
        sb.AppendLine(PageFooter(schema));

        return sb.ToString();
    }

    // ---- Overview Section ----

    private static void WriteOverviewSection(StringBuilder sb, DatabaseSchema schema, List<SchemaAnomaly> anomalies)
    {
        // The stat cards and the table index together make up the overview the nav bar links to.
        sb.AppendLine("<section id=\"overview\">");
        sb.AppendLine("<h2>Overview</h2>");

        sb.AppendLine("<div class=\"stats-row\">");
        sb.AppendLine(StatCard("Tables", schema.TableCount.ToString()));
        sb.AppendLine(StatCard("Columns", schema.TotalColumnCount.ToString()));
        sb.AppendLine(StatCard("Relationships", schema.TotalRelationshipCount.ToString()));
        sb.AppendLine(StatCard("Orphan Tables", schema.OrphanTableCount.ToString()));
        sb.AppendLine(StatCard("Anomalies", anomalies.Count.ToString()));
        // The Total Rows card is left out when the total is zero or less. This treats the row
        // count as unknown rather than showing a misleading 0.
        if (schema.TotalRowCount > 0)
            sb.AppendLine(StatCard("Total Rows", schema.TotalRowCount.ToString("N0")));
        sb.AppendLine("</div>");

        // Table index
        sb.AppendLine("<h3>Table Index</h3>");
        sb.AppendLine("<table id=\"table-index\">");
        sb.AppendLine("<thead><tr><th>Table Name</th><th>Type</th><th>Columns</th><th>Relationships</th><th>Row Count</th></tr></thead>");
        sb.AppendLine("<tbody>");
        // Tables are sorted by name here and again in the details section, so the index and the
        // detail panels appear in the same order.
        foreach (var table in schema.Tables.OrderBy(t => t.Name))
        {
            var anchor = TableAnchor(table.Name);
            // A negative row count marks an unknown count and is shown as "-". Other counts use N0
            // grouping; in an English culture, 1234567 becomes "1,234,567".
            var rowStr = table.RowCount >= 0 ? table.RowCount.ToString("N0") : "-";
            var rowClass = table.IsOrphan ? " class=\"orphan\"" : "";
            // The data-table value is lowercased with the invariant culture. filterTables
            // lowercases the query too, so filtering is a case-insensitive substring match. The id
            // table-index is what the script's selector looks for.
            sb.AppendLine($"<tr{rowClass} data-table=\"{Esc(table.Name.ToLowerInvariant())}\">");
            sb.AppendLine($"  <td><a href=\"#{Esc(anchor)}\">{Esc(table.Name)}</a></td>");
            sb.AppendLine($"  <td>{Esc(table.TableType)}</td>");
            sb.AppendLine($"  <td>{table.Columns.Count}</td>");
            sb.AppendLine($"  <td>{table.RelationshipCount}</td>");
            sb.AppendLine($"  <td>{rowStr}</td>");
            sb.AppendLine("</tr>");
        }
        sb.AppendLine("</tbody></table>");

        sb.AppendLine("</section>");
    }

    // ---- Diagram Section ----

    private static void WriteDiagramSection(StringBuilder sb, DatabaseSchema schema)
    {
        // The diagram sits inside a scrolling container, limited to 80% of the viewport height by
        // the CSS in PageHeader.
        sb.AppendLine("<section id=\"diagram\">");
        sb.AppendLine("<h2>ER Diagram</h2>");
        sb.AppendLine("<div class=\"diagram-container\">");

        // The generated diagram markup is appended as-is, without Esc, so the browser renders it
        // as markup rather than text.
        var diagram = ErDiagramGenerator.GenerateFullDiagram(schema);
        sb.AppendLine(diagram);

        sb.AppendLine("</div>");

        // Relationship summary table
        if (schema.ForeignKeys.Count > 0)
        {
            // The foreign-key list is written only when the schema has at least one foreign key.
            // It sits inside a collapsed details element so it does not push the later sections
            // down.
            sb.AppendLine("<details><summary>Foreign Key Relationships (" + schema.ForeignKeys.Count + ")</summary>");
            sb.AppendLine("<table>");
            sb.AppendLine("<thead><tr><th>Constraint</th><th>Parent Table</th><th>Column</th><th>Referenced Table</th><th>Referenced Column</th></tr></thead>");
            sb.AppendLine("<tbody>");
            // Sorting by parent table and then constraint name groups each table's keys together
            // in a stable order.
            foreach (var fk in schema.ForeignKeys.OrderBy(f => f.ParentTable).ThenBy(f => f.Name))
            {
                sb.AppendLine("<tr>");
                sb.AppendLine($"  <td>{Esc(fk.Name)}</td>");
                sb.AppendLine($"  <td><a href=\"#{Esc(TableAnchor(fk.ParentTable))}\">{Esc(fk.ParentTable)}</a></td>");
                sb.AppendLine($"  <td>{Esc(fk.ParentColumn)}</td>");
                sb.AppendLine($"  <td><a href=\"#{Esc(TableAnchor(fk.ReferencedTable))}\">{Esc(fk.ReferencedTable)}</a></td>");
                sb.AppendLine($"  <td>{Esc(fk.ReferencedColumn)}</td>");
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</tbody></table>");
            sb.AppendLine("</details>");
        }

        sb.AppendLine("</section>");
    }

    // ---- Anomalies Section ----

    private static void WriteAnomaliesSection(StringBuilder sb, DatabaseSchema schema, List<SchemaAnomaly> anomalies)
    {
        sb.AppendLine("<section id=\"anomalies\">");
        sb.AppendLine("<h2>Anomalies</h2>");

        // With no anomalies, a placeholder message is shown instead, so the nav target still
        // exists.
        if (anomalies.Count == 0)
        {
            sb.AppendLine("<p class=\"empty-state\">No anomalies detected.</p>");
        }
        else
        {
            // Sorting the groups by enum key follows the enum's underlying numeric order, not the
            // alphabetical order of the labels.
            var byType = anomalies.GroupBy(a => a.Type).OrderBy(g => g.Key);
            foreach (var group in byType)
            {
                // These details elements are open by default, unlike the foreign-key list. The
                // label is not escaped because AnomalyTypeLabel returns only fixed text or an enum
                // name.
                sb.AppendLine($"<details open><summary>{AnomalyTypeLabel(group.Key)} ({group.Count()})</summary>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Severity</th><th>Table</th><th>Description</th></tr></thead>");
                sb.AppendLine("<tbody>");
                foreach (var anomaly in group.OrderBy(a => a.AffectedTable))
                {
                    // Only Warning gets the yellow style; every other severity value uses the info
                    // colour.
                    var severityClass = anomaly.Severity == AnomalySeverity.Warning ? "severity-warning" : "severity-info";
                    sb.AppendLine("<tr>");
                    sb.AppendLine($"  <td><span class=\"{severityClass}\">{anomaly.Severity}</span></td>");
                    sb.AppendLine($"  <td><a href=\"#{Esc(TableAnchor(anomaly.AffectedTable))}\">{Esc(anomaly.AffectedTable)}</a></td>");
                    sb.AppendLine($"  <td>{Esc(anomaly.Description)}</td>");
                    sb.AppendLine("</tr>");
                }
                sb.AppendLine("</tbody></table>");
                sb.AppendLine("</details>");
            }
        }

        sb.AppendLine("</section>");
    }

    // ---- Tables Section ----

    private static void WriteTablesSection(StringBuilder sb, DatabaseSchema schema)
    {
        sb.AppendLine("<section id=\"tables\">");
        sb.AppendLine("<h2>Table Details</h2>");

        // Each table becomes a collapsible panel. Its id is the anchor that links elsewhere in the
        // page point to.
        foreach (var table in schema.Tables.OrderBy(t => t.Name))
        {
            var anchor = TableAnchor(table.Name);
            // The panel carries the class table-detail and a lowercase data-table value, which
            // filterTables uses to hide or auto-open it.
            sb.AppendLine($"<details class=\"table-detail\" id=\"{Esc(anchor)}\" data-table=\"{Esc(table.Name.ToLowerInvariant())}\">");
            sb.AppendLine("<summary class=\"table-summary\">");
            sb.AppendLine($"  <span class=\"table-name\">{Esc(table.Name)}</span>");
            // The span is not closed on this line. When the row count is known, the fragment below
            // is appended before the closing tag, so the summary reads like "5 cols | 2 rels |
            // 1,000 rows". The line break before the fragment collapses to a space in HTML.
            sb.AppendLine($"  <span class=\"table-meta\">{table.Columns.Count} cols | {table.RelationshipCount} rels");
            if (table.RowCount >= 0)
                sb.Append($" | {table.RowCount:N0} rows");
            sb.AppendLine("</span>");
            sb.AppendLine("</summary>");

            sb.AppendLine("<div class=\"table-content\">");

            // Columns table
            sb.AppendLine("<table>");
            sb.AppendLine("<thead><tr><th>#</th><th>Column</th><th>Type</th><th>Nullable</th><th>Default</th><th>FK</th></tr></thead>");
            sb.AppendLine("<tbody>");
            // Columns are listed in the order of the table's Columns collection, not by
            // OrdinalPosition.
            foreach (var col in table.Columns)
            {
                var fkAnnotation = "";
                if (col.IsForeignKey)
                {
                    // The first outgoing key whose parent column matches the column name, ignoring
                    // case, supplies the link. If a column is flagged as a foreign key but no
                    // outgoing key matches, the FK cell stays empty.
                    var outFk = table.OutgoingForeignKeys.FirstOrDefault(f =>
                        f.ParentColumn.Equals(col.Name, StringComparison.OrdinalIgnoreCase));
                    if (outFk != null)
                        fkAnnotation = $"<a href=\"#{Esc(TableAnchor(outFk.ReferencedTable))}\">{Esc(outFk.ReferencedTable)}.{Esc(outFk.ReferencedColumn)}</a>";
                }

                var typeStr = col.DataType;
                // A length is shown only when it is present and positive. For example, varchar
                // with MaxLength 50 is shown as "varchar(50)", while a null, zero or negative
                // length leaves just the type name.
                if (col.MaxLength.HasValue && col.MaxLength.Value > 0)
                    typeStr += $"({col.MaxLength})";

                sb.AppendLine("<tr>");
                sb.AppendLine($"  <td>{col.OrdinalPosition}</td>");
                sb.AppendLine($"  <td>{Esc(col.Name)}</td>");
                sb.AppendLine($"  <td>{Esc(typeStr)}</td>");
                sb.AppendLine($"  <td>{(col.IsNullable ? "Yes" : "No")}</td>");
                // A missing default is shown as an empty cell.
                sb.AppendLine($"  <td>{Esc(col.DefaultValue ?? "")}</td>");
                sb.AppendLine($"  <td>{fkAnnotation}</td>");
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</tbody></table>");

            // Outgoing FKs
            if (table.OutgoingForeignKeys.Count > 0)
            {
                sb.AppendLine("<h4>References (outgoing)</h4>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Constraint</th><th>Column</th><th>References</th></tr></thead>");
                sb.AppendLine("<tbody>");
                // Outgoing keys keep the order of the table's list and are not sorted, unlike the
                // schema-wide list in the diagram section.
                foreach (var fk in table.OutgoingForeignKeys)
                {
                    sb.AppendLine("<tr>");
                    sb.AppendLine($"  <td>{Esc(fk.Name)}</td>");
                    sb.AppendLine($"  <td>{Esc(fk.ParentColumn)}</td>");
                    sb.AppendLine($"  <td><a href=\"#{Esc(TableAnchor(fk.ReferencedTable))}\">{Esc(fk.ReferencedTable)}.{Esc(fk.ReferencedColumn)}</a></td>");
                    sb.AppendLine("</tr>");
                }
                sb.AppendLine("</tbody></table>");
            }

            // Incoming FKs
            if (table.IncomingForeignKeys.Count > 0)
            {
                sb.AppendLine("<h4>Referenced By (incoming)</h4>");
                sb.AppendLine("<table>");
                sb.AppendLine("<thead><tr><th>Constraint</th><th>From Table</th><th>Column</th></tr></thead>");
                sb.AppendLine("<tbody>");
                // Incoming keys link back to the table that owns the constraint, which is the
                // parent table.
                foreach (var fk in table.IncomingForeignKeys)
                {
                    sb.AppendLine("<tr>");
                    sb.AppendLine($"  <td>{Esc(fk.Name)}</td>");
                    sb.AppendLine($"  <td><a href=\"#{Esc(TableAnchor(fk.ParentTable))}\">{Esc(fk.ParentTable)}</a></td>");
                    sb.AppendLine($"  <td>{Esc(fk.ParentColumn)}</td>");
                    sb.AppendLine("</tr>");
                }
                sb.AppendLine("</tbody></table>");
            }

            sb.AppendLine("</div>");
            sb.AppendLine("</details>");
        }

        sb.AppendLine("</section>");
    }

    // ---- Helpers ----

    private static string Esc(string text) => System.Web.HttpUtility.HtmlEncode(text);

    /// <summary>
    /// Anchors for index links, foreign-key links, anomaly links and panel ids are all built here.
    /// Changing the prefix or the sanitizing rule changes every one of them together, so they stay
    /// matched.
    /// </summary>
    private static string TableAnchor(string tableName)
        => "tbl-" + ErDiagramGenerator.SanitizeFileName(tableName);

    /// <summary>
    /// Both the value and the label are HTML-encoded, so callers can pass raw text.
    /// </summary>
    private static string StatCard(string label, string value)
        => $"<div class=\"stat-card\"><div class=\"stat-value\">{Esc(value)}</div><div class=\"stat-label\">{Esc(label)}</div></div>";

    /// <summary>
    /// Any anomaly type without an entry here falls back to its enum name, so new enum members
    /// still get a heading.
    /// </summary>
    private static string AnomalyTypeLabel(AnomalyType type) => type switch
    {
        AnomalyType.OrphanTable => "Orphan Tables",
        AnomalyType.SingleColumnTable => "Single-Column Tables",
        AnomalyType.WideTable => "Wide Tables",
        AnomalyType.ImpliedRelationship => "Implied Relationships",
        _ => type.ToString()
    };

    private static string PageHeader(string title)
    {
        // The $$ raw string makes single braces literal CSS, and only {{title}} is interpolated.
        // The title appears in both the title and h1 elements. Header cells stick at 42px so they
        // stay just below the sticky nav bar; inside table panels they are reset to static. The
        // hidden class is the one the filter script toggles.
        return $$"""
            <!DOCTYPE html>
            <html lang="en">
            <head>
            <meta charset="UTF-8">
            <meta name="viewport" content="width=device-width, initial-scale=1.0">
            <title>{{title}}</title>
            <style>
            * { margin: 0; padding: 0; box-sizing: border-box; }
            body { background: #181825; color: #cdd6f4; font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', sans-serif; font-size: 14px; padding: 0; }
            h1 { font-size: 20px; margin-bottom: 16px; color: #cdd6f4; }
            h2 { font-size: 18px; margin: 32px 0 12px; color: #cdd6f4; border-bottom: 1px solid #313244; padding-bottom: 8px; }
            h3 { font-size: 15px; margin: 20px 0 8px; color: #a6adc8; }
            h4 { font-size: 13px; margin: 16px 0 6px; color: #a6adc8; }
            a { color: #89b4fa; text-decoration: none; }
            a:hover { text-decoration: underline; }
            section { padding: 0 24px; }
            nav { position: sticky; top: 0; z-index: 100; background: #1e1e2e; border-bottom: 1px solid #313244; padding: 10px 24px; display: flex; gap: 16px; align-items: center; }
            nav a { color: #89b4fa; font-size: 13px; font-weight: 500; }
            nav input { margin-left: auto; background: #313244; border: 1px solid #45475a; border-radius: 4px; padding: 4px 10px; color: #cdd6f4; font-size: 12px; width: 200px; outline: none; }
            nav input:focus { border-color: #89b4fa; }
            .stats-row { display: flex; gap: 12px; flex-wrap: wrap; margin-bottom: 20px; }
            .stat-card { background: #1e1e2e; border: 1px solid #313244; border-radius: 6px; padding: 12px 16px; min-width: 120px; }
            .stat-value { font-size: 22px; font-weight: bold; color: #cdd6f4; }
            .stat-label { font-size: 11px; color: #6c7086; margin-top: 2px; text-transform: uppercase; }
            table { width: 100%; border-collapse: collapse; margin-bottom: 12px; }
            th { text-align: left; padding: 8px 12px; background: #313244; color: #a6adc8; font-size: 11px; text-transform: uppercase; position: sticky; top: 42px; }
            td { padding: 5px 12px; border-bottom: 1px solid #252536; font-size: 13px; }
            tr:hover { background: #1e1e2e; }
            tr.orphan td { color: #6c7086; }
            .diagram-container { overflow: auto; background: #181825; border: 1px solid #313244; border-radius: 6px; padding: 16px; margin-bottom: 20px; max-height: 80vh; }
            .empty-state { color: #6c7086; font-style: italic; padding: 32px 0; text-align: center; }
            .severity-warning { color: #f9e2af; }
            .severity-info { color: #89b4fa; }
            details { margin-bottom: 4px; }
            summary { cursor: pointer; padding: 6px 0; color: #a6adc8; font-size: 13px; }
            summary:hover { color: #cdd6f4; }
            .table-detail { background: #1e1e2e; border: 1px solid #313244; border-radius: 6px; margin-bottom: 6px; }
            .table-summary { padding: 10px 16px; display: flex; align-items: center; justify-content: space-between; }
            .table-name { color: #cdd6f4; font-weight: 600; font-size: 14px; }
            .table-meta { color: #6c7086; font-size: 12px; }
            .table-content { padding: 0 16px 12px; }
            .table-content table th { position: static; }
            .footer { margin: 32px 24px 24px; padding-top: 12px; border-top: 1px solid #313244; color: #6c7086; font-size: 11px; }
            .hidden { display: none; }
            </style>
            </head>
            <body>
            <section style="padding-top: 16px;">
            <h1>{{title}}</h1>
            </section>
            """;
    }

    private static string PageFooter(DatabaseSchema schema)
    {
        // The timestamp is formatted as it stands and then labelled UTC; no conversion is done
        // here. In the script, an empty query clears hidden on every index row and panel. A
        // non-empty query hides rows and panels whose data-table does not contain it, and opens
        // the panels that match. Clearing the query does not collapse panels that were opened this
        // way.
        return $$"""
            <div class="footer">
              Generated {{schema.GeneratedAt:yyyy-MM-dd HH:mm:ss}} UTC | {{schema.DatabaseType}} | {{schema.TableCount}} tables | valdetor Schema Report
            </div>
            <script>
            function filterTables() {
              var q = document.getElementById('search').value.toLowerCase();
              document.querySelectorAll('#table-index tbody tr').forEach(function(row) {
                row.classList.toggle('hidden', q && row.getAttribute('data-table').indexOf(q) === -1);
              });
              document.querySelectorAll('.table-detail').forEach(function(detail) {
                var match = !q || detail.getAttribute('data-table').indexOf(q) !== -1;
                detail.classList.toggle('hidden', !match);
                if (match && q) { detail.open = true; }
              });
            }
            </script>
            </body>
            </html>
            """;
    }
}
