/*
 * Turns an event log into a Standard Operating Procedure as Word (DOCX) bytes, built entirely in
 * memory. GenerateDocumentAsync first uses SopActivityExtractor to pull activities, roles (only
 * when the resource section is requested) and process-flow metrics. It then asks the LLM service
 * for narrative content through SopPrompts, and falls back to SopPrompts' generated content if
 * that call throws. Sections are then appended in a fixed order to one shared Body: the styles
 * part comes first and the page-size section properties come last. The private helpers all write
 * directly into that Body, and the finished package bytes, section titles and counts are returned
 * in a SopDocumentOutput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.AIReports.Sop
{
    /// <summary>
    /// Generates SOP DOCX documents.
    /// </summary>
    public class SopDocxGenerator
    {
        /// <summary>
        /// Generate the SOP document.
        /// </summary>
        public async Task<SopDocumentOutput> GenerateDocumentAsync(
            SuperLog eventLog,
            string processName,
            string datasetName,
            string projectName,
            string language,
            bool includeResourceSection,
            bool includeBpmnDiagram,
            ILLMService llmService,
            CancellationToken cancellationToken)
        {
            // The result object is filled in stages, with counts first and bytes last, and is
            // returned only when every stage succeeds.
            var output = new SopDocumentOutput();

            // The outer catch only logs and rethrows, so a failure anywhere outside the LLM call
            // reaches the caller as the original exception and no partial output is returned.
            try
            {
                // Extract data from event log
                var extractor = new SopActivityExtractor();
                // This list drives the whole document: it is sent to the LLM prompt, sets the
                // order and number of procedure steps, and supplies the RACI matrix rows.
                var activities = extractor.ExtractActivities(eventLog);
                output.ActivityCount = activities.Count;

                Log.Information($"[SopDocxGenerator] Extracted {activities.Count} activities");

                // Roles are extracted only when the resource section is wanted. Otherwise an empty
                // list is passed to the prompt and fallback builders, and the roles section is
                // skipped later because its Count is zero.
                var roles = includeResourceSection ? extractor.ExtractRoles(eventLog) : new List<SopRole>();
                var processFlow = extractor.ExtractProcessFlow(eventLog);

                // Generate LLM content
                SopLlmContent llmContent;
                // The catch below accepts any exception from the LLM path, including an
                // OperationCanceledException raised through the token. In every such case the
                // document is still produced, using fallback text.
                try
                {
                    // On success this content supplies the purpose text, definitions, overview,
                    // per-activity details and descriptions, KPIs and risks used in the sections
                    // below.
                    llmContent = await GenerateLlmContentAsync(processName, activities, roles, processFlow, language, llmService, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged here, as a warning, because generation
                    // continues.
                    Log.Warning($"[SopDocxGenerator] LLM content generation failed, using fallback: {ex.Message}");
                    // Fallback content is built from the process name, activities and roles only;
                    // the process flow is not passed in.
                    llmContent = GenerateFallbackContent(processName, activities, roles);
                }

                // Build document
                using var memoryStream = new System.IO.MemoryStream();
                // The package is saved into memoryStream when this using block disposes the
                // document, so the bytes must be read only after the block ends.
                using (var document = WordprocessingDocument.Create(memoryStream, WordprocessingDocumentType.Document, true))
                {
                    // The main document part must exist before the styles part can be attached to
                    // it and before any body content is added.
                    var mainPart = document.AddMainDocumentPart();
                    mainPart.Document = new Document();
                    // Every section helper appends to this single Body, so the order of the calls
                    // below is the order of content in the file.
                    var body = mainPart.Document.AppendChild(new Body());

                    // Add styles
                    AddStyles(mainPart);

                    // Collects the titles of the sections actually written. For example, with
                    // includeResourceSection false this ends with 10 entries, and with it true and
                    // at least one role it ends with 11.
                    var sections = new List<string>();

                    // Section 1: Title Page
                    AddTitlePage(body, processName, projectName);
                    // The title page is recorded as a section even though it carries no heading.
                    sections.Add("Title Page");

                    // Section 2: Document Control
                    AddDocumentControlSection(body);
                    sections.Add("Document Control");

                    // Section 3: Table of Contents
                    AddTableOfContents(body);
                    sections.Add("Table of Contents");

                    // Section 4: Purpose & Scope
                    AddPurposeScopeSection(body, llmContent.PurposeAndScope);
                    sections.Add("Purpose & Scope");

                    // Section 5: Definitions
                    AddDefinitionsSection(body, llmContent.Definitions);
                    sections.Add("Definitions");

                    // Section 6: Process Overview
                    AddProcessOverviewSection(body, processFlow, llmContent.ProcessOverview, includeBpmnDiagram);
                    sections.Add("Process Overview");

                    // Section 7: Roles & Responsibilities
                    if (includeResourceSection && roles.Count > 0)
                    {
                        // The roles section needs both the flag and at least one extracted role;
                        // an empty role list omits the section and its title entry.
                        AddRolesSection(body, roles, activities);
                        sections.Add("Roles & Responsibilities");
                    }

                    // Section 8: Step-by-Step Procedure
                    AddProcedureSection(body, activities, llmContent.ActivityDetails, llmContent.ActivityDescriptions);
                    // The procedure section writes one step per extracted activity, so its length
                    // grows with the activity count.
                    sections.Add("Step-by-Step Procedure");

                    // Section 9: KPIs
                    AddKpisSection(body, llmContent.Kpis);
                    sections.Add("KPIs");

                    // Section 10: Risks & Controls
                    AddRisksControlsSection(body, llmContent.RisksAndControls);
                    sections.Add("Risks & Controls");

                    // Section 11: Appendices
                    AddAppendicesSection(body, processFlow);
                    sections.Add("Appendices");

                    // Recorded inside the using block, before the section properties are appended.
                    // The list only tracks content sections and does not include the page-setup
                    // element.
                    output.Sections = sections;
                    output.SectionCount = sections.Count;

                    // Add section properties
                    AddSectionProperties(body);
                }

                // ToArray runs after the package was disposed and flushed into the stream, so it
                // holds the complete DOCX.
                output.DocumentBytes = memoryStream.ToArray();
                // The logged byte count is the length of the final package, not the amount of body
                // text.
                Log.Information($"[SopDocxGenerator] Generated document with {output.SectionCount} sections, {output.DocumentBytes.Length} bytes");
            }
            catch (Exception ex)
            {
                // The full exception is logged here; the bare throw below preserves the original
                // stack trace for the caller.
                Log.Error(ex, "[SopDocxGenerator] Document generation failed");
                throw;
            }

            // Reached only on success, with DocumentBytes, Sections, SectionCount and
            // ActivityCount all set.
            return output;
        }

        /// <summary>
        /// Add document styles.
        /// </summary>
        private void AddStyles(MainDocumentPart mainPart)
        {
            // The styles part holds the three heading styles that AddHeading refers to by the ids
            // Heading1 to Heading3.
            var stylePart = mainPart.AddNewPart<StyleDefinitionsPart>();
            // Font sizes are given in half-points, so "28", "24" and "20" render as 14, 12 and 10
            // point headings.
            var styles = new Styles();

            // Heading 1
            styles.Append(CreateHeadingStyle("Heading1", "Heading 1", "28", true));
            // Heading 2
            styles.Append(CreateHeadingStyle("Heading2", "Heading 2", "24", true));
            // Heading 3
            styles.Append(CreateHeadingStyle("Heading3", "Heading 3", "20", true));

            // Assigning Styles attaches the built collection to the part so it is saved with the
            // package.
            stylePart.Styles = styles;
        }

        /// <summary>
        /// Builds one paragraph style that is based on, and followed by, the style id "Normal", so
        /// the paragraph after a heading returns to that style. All three callers pass bold as
        /// true, and the colour is a hex RGB value shared by every heading level.
        /// </summary>
        private Style CreateHeadingStyle(string styleId, string styleName, string fontSize, bool bold)
        {
            return new Style(
                new StyleName { Val = styleName },
                new BasedOn { Val = "Normal" },
                new NextParagraphStyle { Val = "Normal" },
                new StyleRunProperties(
                    new Bold { Val = bold },
                    new FontSize { Val = fontSize },
                    new Color { Val = "1E40AF" }
                )
            )
            {
                // As a paragraph style, it applies through ParagraphStyleId, which is how
                // AddHeading uses it.
                Type = StyleValues.Paragraph,
                StyleId = styleId
            };
        }

        /// <summary>
        /// Add title page.
        /// </summary>
        private void AddTitlePage(Body body, string processName, string projectName)
        {
            // Spacing
            for (int i = 0; i < 8; i++)
            {
                // Eight empty paragraphs push the title block down the first page.
                body.AppendChild(new Paragraph());
            }

            // Document type
            var docTypePara = new Paragraph(
                new ParagraphProperties(
                    new Justification { Val = JustificationValues.Center }
                ),
                new Run(
                    new RunProperties(
                        new Bold(),
                        new FontSize { Val = "56" },
                        new Color { Val = "1E40AF" }
                    ),
                    new Text("Standard Operating Procedure")
                )
            );
            // FontSize 56 is in half-points, so the document-type line renders at 28 point.
            body.AppendChild(docTypePara);

            // One blank paragraph separates the document-type line from the process name.
            body.AppendChild(new Paragraph());

            // Process name
            var titlePara = new Paragraph(
                new ParagraphProperties(
                    new Justification { Val = JustificationValues.Center }
                ),
                new Run(
                    new RunProperties(
                        new Bold(),
                        new FontSize { Val = "44" }
                    ),
                    new Text(processName)
                )
            );
            // The process name is written as-is at 22 point (44 half-points), centred.
            body.AppendChild(titlePara);

            // Spacing
            for (int i = 0; i < 4; i++)
            {
                // Four more empty paragraphs separate the title from the project and date lines.
                body.AppendChild(new Paragraph());
            }

            // Project name
            var projectPara = new Paragraph(
                new ParagraphProperties(
                    new Justification { Val = JustificationValues.Center }
                ),
                new Run(
                    new RunProperties(new FontSize { Val = "24" }),
                    new Text(projectName)
                )
            );
            // The project name is centred at 12 point (24 half-points).
            body.AppendChild(projectPara);

            // Date
            var datePara = new Paragraph(
                new ParagraphProperties(
                    new Justification { Val = JustificationValues.Center }
                ),
                new Run(
                    new RunProperties(new FontSize { Val = "24" }),
                    new Text($"Generated: {DateTime.UtcNow:MMMM dd, yyyy}")
                )
            );
            // The date uses UtcNow, and the month name follows the current thread culture. A
            // page-break paragraph follows so that Document Control starts on a new page.
            body.AppendChild(datePara);

            // Page break
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add document control section (version history, approvals).
        /// </summary>
        private void AddDocumentControlSection(Body body)
        {
            // Document Control holds two tables of mostly bracketed placeholder text meant to be
            // completed by hand.
            AddHeading(body, "Document Control", 1);

            // Version Control Table
            var versionTable = new Table();
            // Table properties are appended before any row because in WordprocessingML the table
            // properties element must come first inside a table.
            AddTableProperties(versionTable);

            // Header row
            var versionHeaderRow = new TableRow();
            // Header cells get grey shading and bold text through the isHeader flag of
            // AddTableCell.
            AddTableCell(versionHeaderRow, "Version", isHeader: true);
            AddTableCell(versionHeaderRow, "Date", isHeader: true);
            AddTableCell(versionHeaderRow, "Author", isHeader: true);
            AddTableCell(versionHeaderRow, "Changes", isHeader: true);
            versionTable.AppendChild(versionHeaderRow);

            // Sample version rows
            var versionRow1 = new TableRow();
            AddTableCell(versionRow1, "1.0");
            // Only the first version row is filled from the data, with today's UTC date in ISO
            // form (year-month-day).
            AddTableCell(versionRow1, DateTime.UtcNow.ToString("yyyy-MM-dd"));
            AddTableCell(versionRow1, "[Author Name]");
            AddTableCell(versionRow1, "Initial version generated from process mining data");
            versionTable.AppendChild(versionRow1);

            var versionRow2 = new TableRow();
            // The second version row contains nothing but placeholders.
            AddTableCell(versionRow2, "1.1");
            AddTableCell(versionRow2, "[Date]");
            AddTableCell(versionRow2, "[Author]");
            AddTableCell(versionRow2, "[Description of changes]");
            versionTable.AppendChild(versionRow2);

            body.AppendChild(versionTable);
            // An empty paragraph gives spacing between the version table and the Approval heading.
            body.AppendChild(new Paragraph());

            // Approval section
            AddHeading(body, "Approval", 2);

            var approvalTable = new Table();
            AddTableProperties(approvalTable);

            var approvalHeaderRow = new TableRow();
            AddTableCell(approvalHeaderRow, "Role", isHeader: true);
            AddTableCell(approvalHeaderRow, "Name", isHeader: true);
            AddTableCell(approvalHeaderRow, "Signature", isHeader: true);
            AddTableCell(approvalHeaderRow, "Date", isHeader: true);
            approvalTable.AppendChild(approvalHeaderRow);

            // These three approver titles are fixed text and are not taken from the extracted
            // roles.
            var roles = new[] { "Process Owner", "Quality Manager", "Department Head" };
            foreach (var role in roles)
            {
                var row = new TableRow();
                AddTableCell(row, role);
                // Name, signature and date are left blank for signing, so each approval row has
                // one filled cell and three empty ones.
                AddTableCell(row, "");
                AddTableCell(row, "");
                AddTableCell(row, "");
                approvalTable.AppendChild(row);
            }

            body.AppendChild(approvalTable);
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add table of contents placeholder.
        /// </summary>
        private void AddTableOfContents(Body body)
        {
            // The table of contents is an italic grey hint followed by static text lines rather
            // than generated entries.
            AddHeading(body, "Table of Contents", 1);

            var tocPara = new Paragraph(
                new Run(
                    new RunProperties(
                        new Italic(),
                        new Color { Val = "666666" }
                    ),
                    new Text("[Right-click and select 'Update Field' to generate Table of Contents in Word]")
                )
            );
            body.AppendChild(tocPara);

            // An empty paragraph separates the hint from the entry list.
            body.AppendChild(new Paragraph());

            // Manual TOC entries
            var tocEntries = new[]
            {
                "1. Document Control",
                "2. Purpose & Scope",
                "3. Definitions",
                "4. Process Overview",
                "5. Roles & Responsibilities",
                "6. Step-by-Step Procedure",
                "7. KPIs",
                "8. Risks & Controls",
                "9. Appendices"
            };

            // The nine entries are fixed strings and do not change with includeResourceSection or
            // with the sections actually written.
            foreach (var entry in tocEntries)
            {
                // Each entry is a plain paragraph with no link or page number.
                body.AppendChild(new Paragraph(
                    new Run(new Text(entry))
                ));
            }

            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add purpose & scope section.
        /// </summary>
        private void AddPurposeScopeSection(Body body, string content)
        {
            // Only the Purpose text comes from the generated content; Scope is fixed wording and
            // Out of Scope is a placeholder.
            AddHeading(body, "Purpose & Scope", 1);

            AddHeading(body, "Purpose", 2);
            // The purpose string goes straight into one paragraph, so line breaks inside it are
            // not split into separate paragraphs.
            AddParagraph(body, content);

            AddHeading(body, "Scope", 2);
            AddParagraph(body, "This SOP applies to all personnel involved in the execution of this process. " +
                "It covers the end-to-end process flow from initiation to completion.");

            AddHeading(body, "Out of Scope", 2);
            AddParagraph(body, "[Define what is explicitly not covered by this SOP]");

            // A page break ends the section so that Definitions starts on a new page.
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add definitions section.
        /// </summary>
        private void AddDefinitionsSection(Body body, List<SopDefinition> definitions)
        {
            // The definitions appear as a two-column term and definition table.
            AddHeading(body, "Definitions", 1);

            var table = new Table();
            AddTableProperties(table);

            var headerRow = new TableRow();
            AddTableCell(headerRow, "Term", isHeader: true);
            AddTableCell(headerRow, "Definition", isHeader: true);
            table.AppendChild(headerRow);

            // One row is written per definition, in list order. An empty list produces a table
            // with only the header row.
            foreach (var def in definitions)
            {
                var row = new TableRow();
                AddTableCell(row, def.Term);
                AddTableCell(row, def.Definition);
                table.AppendChild(row);
            }

            body.AppendChild(table);
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add process overview section.
        /// </summary>
        private void AddProcessOverviewSection(Body body, SopProcessFlow processFlow, string overview, bool includeBpmn)
        {
            // The section writes the generated overview text first, then bullet points taken from
            // the extracted process-flow metrics.
            AddHeading(body, "Process Overview", 1);

            AddParagraph(body, overview);

            AddHeading(body, "Process Summary", 2);

            // P0 multiplies by 100 and rounds to whole percent, so a HappyPathPercentage of 0.473
            // is shown as about 47% (the exact spacing depends on culture).
            var summaryItems = new[]
            {
                $"Total Activities: {processFlow.TotalActivities}",
                $"Process Variants: {processFlow.TotalVariants}",
                $"Happy Path Steps: {processFlow.HappyPathSteps}",
                $"Happy Path Coverage: {processFlow.HappyPathPercentage:P0} of cases"
            };

            foreach (var item in summaryItems)
            {
                // Each summary line becomes its own bullet paragraph.
                AddBulletPoint(body, item);
            }

            // BPMN Diagram placeholder
            if (includeBpmn)
            {
                // The diagram part is text only: a heading, an instruction line and a bordered
                // placeholder paragraph, with no image embedded.
                body.AppendChild(new Paragraph());
                AddHeading(body, "Process Flow Diagram", 2);
                // The instruction line is fixed text and is written only when includeBpmn is true.
                AddParagraph(body, "[Insert BPMN diagram here - export from valdetor Process Map view]");

                // Placeholder box
                var boxPara = new Paragraph(
                    new ParagraphProperties(
                        new ParagraphBorders(
                            new TopBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                            new BottomBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                            new LeftBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                            new RightBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" }
                        ),
                        new Justification { Val = JustificationValues.Center }
                    ),
                    new Run(
                        new RunProperties(new Color { Val = "999999" }),
                        new Text("[BPMN Diagram Placeholder]")
                    )
                );
                // Border Size is in eighths of a point, so 4 draws a half-point light grey box
                // around the centred placeholder text.
                body.AppendChild(boxPara);
            }

            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add roles & responsibilities section.
        /// </summary>
        private void AddRolesSection(Body body, List<SopRole> roles, List<SopActivity> activities)
        {
            // Called only when roles exist. The section has a prose list of roles and a matrix of
            // roles against activities.
            AddHeading(body, "Roles & Responsibilities", 1);

            AddHeading(body, "Role Definitions", 2);

            // At most the first 10 roles are described. For example, a role with activities A, B,
            // C and D, an ActivityCount of 4 and a Percentage of 0.25 reads "...including A, B, C.
            // Involvement: 4 activities (25% of process)."
            foreach (var role in roles.Take(10))
            {
                AddParagraph(body, $"{role.Name}: Responsible for activities including {string.Join(", ", role.Activities.Take(3))}. " +
                    $"Involvement: {role.ActivityCount} activities ({role.Percentage:P0} of process).");
            }

            // RACI Matrix
            AddHeading(body, "RACI Matrix", 2);
            // The legend lists all four letters, although the matrix below only ever writes R.
            AddParagraph(body, "R = Responsible, A = Accountable, C = Consulted, I = Informed");

            // The matrix is capped at 5 role columns and 15 activity rows to keep the table
            // readable on one page width.
            var raciTable = new Table();
            AddTableProperties(raciTable);

            // Header
            var headerRow = new TableRow();
            AddTableCell(headerRow, "Activity", isHeader: true);
            foreach (var role in roles.Take(5))
            {
                // A role name longer than 15 characters keeps its first 15 and gains "...", so a
                // 20-character name becomes 18 characters wide.
                AddTableCell(headerRow, role.Name.Length > 15 ? role.Name.Substring(0, 15) + "..." : role.Name, isHeader: true);
            }
            raciTable.AppendChild(headerRow);

            // Activity rows
            foreach (var activity in activities.Take(15))
            {
                var row = new TableRow();
                // Activity names are cut at 30 characters the same way, but only for display.
                AddTableCell(row, activity.Name.Length > 30 ? activity.Name.Substring(0, 30) + "..." : activity.Name);

                foreach (var role in roles.Take(5))
                {
                    // Membership is checked with the full, untruncated activity name against the
                    // role's activity list. A match writes "R" and no match leaves the cell empty.
                    var cellValue = role.Activities.Contains(activity.Name) ? "R" : "";
                    AddTableCell(row, cellValue);
                }

                // Each activity row has one cell per listed role, so its column count matches the
                // header row.
                raciTable.AppendChild(row);
            }

            body.AppendChild(raciTable);
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add step-by-step procedure section.
        /// </summary>
        private void AddProcedureSection(Body body, List<SopActivity> activities, Dictionary<string, SopActivityDetail> activityDetails, Dictionary<string, string> descriptions)
        {
            // Writes one level-2 heading per activity in list order, numbered from 1, each
            // followed by Purpose, Inputs, Outputs, Procedure and Notes subsections.
            AddHeading(body, "Step-by-Step Procedure", 1);

            int stepNumber = 1;
            foreach (var activity in activities)
            {
                AddHeading(body, $"Step {stepNumber}: {activity.Name}", 2);

                // The detail lookup is by exact activity name and yields null when no detail
                // exists for it.
                var detail = activityDetails.GetValueOrDefault(activity.Name);
                // The description is chosen in order: the detail's description, then the
                // description dictionary, then a generic sentence. With neither present, activity
                // "Approve" gets "Execute the Approve activity according to established
                // guidelines."
                var description = detail?.Description ?? descriptions.GetValueOrDefault(activity.Name) ??
                    $"Execute the {activity.Name} activity according to established guidelines.";

                AddHeading(body, "Purpose", 3);
                AddParagraph(body, description);

                AddHeading(body, "Inputs", 3);
                // Generated inputs are used only when the list is present and non-empty; otherwise
                // a single placeholder bullet is written.
                if (detail?.Inputs != null && detail.Inputs.Count > 0)
                {
                    foreach (var input in detail.Inputs)
                        AddBulletPoint(body, input);
                }
                else
                {
                    AddBulletPoint(body, $"[Specify required input documents or data]");
                }

                AddHeading(body, "Outputs", 3);
                // Outputs follow the same rule as inputs: the generated list if non-empty,
                // otherwise one placeholder bullet.
                if (detail?.Outputs != null && detail.Outputs.Count > 0)
                {
                    foreach (var output in detail.Outputs)
                        AddBulletPoint(body, output);
                }
                else
                {
                    AddBulletPoint(body, $"[Specify output documents or results]");
                }

                AddHeading(body, "Procedure", 3);
                // Generated procedural steps are written as plain paragraphs, so any numbering
                // must already be inside the strings.
                if (detail?.ProceduralSteps != null && detail.ProceduralSteps.Count > 0)
                {
                    foreach (var step in detail.ProceduralSteps)
                        AddParagraph(body, step);
                }
                else
                {
                    // The fallback procedure is five fixed numbered lines, two of which mention
                    // the activity name.
                    AddParagraph(body, $"1. Review all prerequisites for {activity.Name}");
                    AddParagraph(body, $"2. Gather required inputs and verify completeness");
                    AddParagraph(body, $"3. Execute the {activity.Name} according to standard procedures");
                    AddParagraph(body, $"4. Verify the output meets quality requirements");
                    AddParagraph(body, $"5. Document completion and proceed to next step");
                }

                AddHeading(body, "Notes", 3);
                // Each step gets its own small notes table with header-styled labels in the first
                // column.
                var noteTable = new Table();
                AddTableProperties(noteTable);

                var noteRow1 = new TableRow();
                AddTableCell(noteRow1, "Frequency", isHeader: true);
                // N0 adds group separators and drops decimals, so a frequency of 12345 shows as
                // "12,345" in an English culture.
                AddTableCell(noteRow1, $"{activity.Frequency:N0} occurrences in analyzed data");
                noteTable.AppendChild(noteRow1);

                var noteRow2 = new TableRow();
                AddTableCell(noteRow2, "Average Duration", isHeader: true);
                // The average duration is turned into minutes, hours or days by FormatDuration.
                AddTableCell(noteRow2, FormatDuration(activity.AverageDuration));
                noteTable.AppendChild(noteRow2);

                // The Primary Resource row is added only when the activity has a non-empty
                // resource, so a notes table has either two or three rows.
                if (!string.IsNullOrEmpty(activity.PrimaryResource))
                {
                    var noteRow3 = new TableRow();
                    AddTableCell(noteRow3, "Primary Resource", isHeader: true);
                    AddTableCell(noteRow3, activity.PrimaryResource);
                    noteTable.AppendChild(noteRow3);
                }

                body.AppendChild(noteTable);
                // An empty paragraph keeps this step's table apart from the next step's heading.
                body.AppendChild(new Paragraph());

                // The step number advances once per activity, so step numbers match list positions
                // plus one.
                stepNumber++;
            }

            // One page break follows the last step, not each step.
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add KPIs section.
        /// </summary>
        private void AddKpisSection(Body body, List<SopKpi> kpis)
        {
            // KPIs are listed in a five-column table in the order the generated content supplies
            // them.
            AddHeading(body, "Key Performance Indicators", 1);

            AddParagraph(body, "The following KPIs should be monitored to ensure process effectiveness:");

            var table = new Table();
            AddTableProperties(table);

            var headerRow = new TableRow();
            AddTableCell(headerRow, "KPI", isHeader: true);
            AddTableCell(headerRow, "Description", isHeader: true);
            AddTableCell(headerRow, "Current", isHeader: true);
            AddTableCell(headerRow, "Target", isHeader: true);
            AddTableCell(headerRow, "Monitoring", isHeader: true);
            table.AppendChild(headerRow);

            foreach (var kpi in kpis)
            {
                var row = new TableRow();
                AddTableCell(row, kpi.Name);
                AddTableCell(row, kpi.Description);
                // An empty or null Current value is shown as "[Baseline]". Target and
                // MeasurementFrequency are written as they are.
                AddTableCell(row, string.IsNullOrEmpty(kpi.Current) ? "[Baseline]" : kpi.Current);
                AddTableCell(row, kpi.Target);
                AddTableCell(row, kpi.MeasurementFrequency);
                table.AppendChild(row);
            }

            body.AppendChild(table);
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add risks & controls section.
        /// </summary>
        private void AddRisksControlsSection(Body body, List<SopRisk> risks)
        {
            // Risks are listed in a five-column table with defaults for two of the columns.
            AddHeading(body, "Risks & Controls", 1);

            AddParagraph(body, "The following risks have been identified along with recommended controls:");

            var table = new Table();
            AddTableProperties(table);

            var headerRow = new TableRow();
            AddTableCell(headerRow, "Risk", isHeader: true);
            AddTableCell(headerRow, "Likelihood", isHeader: true);
            AddTableCell(headerRow, "Impact", isHeader: true);
            AddTableCell(headerRow, "Control", isHeader: true);
            AddTableCell(headerRow, "Owner", isHeader: true);
            table.AppendChild(headerRow);

            foreach (var risk in risks)
            {
                var row = new TableRow();
                AddTableCell(row, risk.Description);
                // A missing likelihood defaults to "Medium" and a missing owner to "TBD"; Impact
                // and Control are written as they are.
                AddTableCell(row, string.IsNullOrEmpty(risk.Likelihood) ? "Medium" : risk.Likelihood);
                AddTableCell(row, risk.Impact);
                AddTableCell(row, risk.Control);
                AddTableCell(row, string.IsNullOrEmpty(risk.Owner) ? "TBD" : risk.Owner);
                table.AppendChild(row);
            }

            body.AppendChild(table);
            body.AppendChild(new Paragraph(
                new Run(new Break { Type = BreakValues.Page })
            ));
        }

        /// <summary>
        /// Add appendices section.
        /// </summary>
        private void AddAppendicesSection(Body body, SopProcessFlow processFlow)
        {
            // Appendices is the last content section, so it ends without a page break.
            AddHeading(body, "Appendices", 1);

            AddHeading(body, "Appendix A: Process Variants", 2);
            AddParagraph(body, $"The process has {processFlow.TotalVariants} identified variants. The top variants are:");

            // Up to five top variants are listed. P1 keeps one decimal, so a Percentage of 0.1234
            // shows as about 12.3%.
            foreach (var variant in processFlow.TopVariants.Take(5))
            {
                AddBulletPoint(body, $"Variant {variant.Rank}: {variant.Percentage:P1} of cases - {variant.Steps} steps");
            }

            // Appendices B and C are placeholder paragraphs only.
            AddHeading(body, "Appendix B: Data Dictionary", 2);
            AddParagraph(body, "[Add data field definitions relevant to this process]");

            AddHeading(body, "Appendix C: Related Documents", 2);
            AddParagraph(body, "[List related SOPs, policies, and reference documents]");
        }

        /// <summary>
        /// Add section properties.
        /// </summary>
        private void AddSectionProperties(Body body)
        {
            // Page size is given in twentieths of a point: 12240 x 15840 is 8.5 x 11 inches, and
            // 1440 gives one-inch margins. The section properties must be the last child of the
            // body, which is why the method runs after all sections.
            var sectionProps = new SectionProperties(
                new PageSize { Width = 12240, Height = 15840 },
                new PageMargin { Top = 1440, Right = 1440, Bottom = 1440, Left = 1440 }
            );
            body.AppendChild(sectionProps);
        }

        #region Text Helpers

        private void AddHeading(Body body, string text, int level)
        {
            // The style id is built as "Heading" plus the level. Only levels 1 to 3 have styles
            // defined in AddStyles, and those are the only levels used here.
            var paragraph = new Paragraph(
                new ParagraphProperties(
                    new ParagraphStyleId { Val = $"Heading{level}" }
                ),
                new Run(new Text(text))
            );
            body.AppendChild(paragraph);
        }

        private void AddParagraph(Body body, string text)
        {
            // Writes one unstyled paragraph containing a single run of text.
            body.AppendChild(new Paragraph(new Run(new Text(text))));
        }

        private void AddBulletPoint(Body body, string text)
        {
            // Marks the paragraph with numbering id 1 at level 0 and also prefixes the text with a
            // dash, so each bullet line begins with "- ".
            var paragraph = new Paragraph(
                new ParagraphProperties(
                    new NumberingProperties(
                        new NumberingLevelReference { Val = 0 },
                        new NumberingId { Val = 1 }
                    )
                ),
                new Run(new Text($"- {text}"))
            );
            body.AppendChild(paragraph);
        }

        private void AddTableProperties(Table table)
        {
            // A Pct width is in fiftieths of a percent, so 5000 makes every table span the full
            // text width. All borders are single half-point lines.
            table.AppendChild(new TableProperties(
                new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct },
                new TableBorders(
                    new TopBorder { Val = BorderValues.Single, Size = 4 },
                    new BottomBorder { Val = BorderValues.Single, Size = 4 },
                    new LeftBorder { Val = BorderValues.Single, Size = 4 },
                    new RightBorder { Val = BorderValues.Single, Size = 4 },
                    new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                    new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 }
                )
            ));
        }

        private void AddTableCell(TableRow row, string text, bool isHeader = false)
        {
            // A table cell must contain at least one paragraph, so each cell wraps its text in
            // one. Header cells get light grey shading and bold text, while other cells get white
            // shading and no bold.
            var cell = new TableCell(
                new TableCellProperties(
                    new Shading { Fill = isHeader ? "E5E7EB" : "FFFFFF" }
                ),
                new Paragraph(
                    new Run(
                        new RunProperties(new Bold { Val = isHeader }),
                        new Text(text)
                    )
                )
            );
            row.AppendChild(cell);
        }

        #endregion

        /// <summary>
        /// Durations under 60 minutes are shown in whole minutes, under 24 hours in hours with one
        /// decimal, and otherwise in days. For example, 90 minutes gives "1.5 hours", 36 hours
        /// gives "1.5 days", and 59.6 minutes rounds to "60 minutes".
        /// </summary>
        private string FormatDuration(TimeSpan duration)
        {
            if (duration.TotalMinutes < 60)
                return $"{duration.TotalMinutes:F0} minutes";
            if (duration.TotalHours < 24)
                return $"{duration.TotalHours:F1} hours";
            return $"{duration.TotalDays:F1} days";
        }

        /// <summary>
        /// Generate LLM content with all details.
        /// </summary>
        private async Task<SopLlmContent> GenerateLlmContentAsync(
            string processName,
            List<SopActivity> activities,
            List<SopRole> roles,
            SopProcessFlow processFlow,
            string language,
            ILLMService llmService,
            CancellationToken cancellationToken)
        {
            // The user message is built from the same extracted data used for the document, and
            // the system prompt is chosen by the requested language.
            var context = SopPrompts.BuildContext(processName, activities, roles, processFlow);

            var request = new LLMRequest
            {
                Messages = new List<LLMMessage>
                {
                    new LLMMessage { Role = LLMMessageRole.System, Content = SopPrompts.GetSopSystemPrompt(language) },
                    new LLMMessage { Role = LLMMessageRole.User, Content = context }
                }
            };

            // One request is sent with the caller's token. Any exception from sending or parsing
            // surfaces to GenerateDocumentAsync, which then switches to the fallback.
            var response = await llmService.SendAsync(request, cancellationToken);
            // The parser is also given the activity list along with the raw response text.
            return SopPrompts.ParseResponse(response.Content, activities);
        }

        /// <summary>
        /// Generate fallback content when LLM fails.
        /// </summary>
        private SopLlmContent GenerateFallbackContent(
            string processName,
            List<SopActivity> activities,
            List<SopRole> roles)
        {
            // Fallback content comes from SopPrompts without calling the LLM. An exception here is
            // not caught by the inner handler and reaches the outer catch, which rethrows it.
            return SopPrompts.GenerateFallback(processName, activities, roles);
        }
    }
}
