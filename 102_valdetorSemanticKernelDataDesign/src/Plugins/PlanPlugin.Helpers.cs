/*
 * Builds and edits the Markdown text of the implementation plan. GenerateInitialPlan produces a
 * template with a bold DRAFT status line, seven "## N." sections, a "- [ ]" checklist and a footer
 * below a "---" divider. UpdateSection swaps out the body under one of those headers. The static
 * regexes are shared with the status and checklist code in the other part of this class. The
 * template's header format and divider must stay consistent with SectionHeaderRegex and
 * UpdateSection's fallback, or section boundaries will be misplaced.
 */
using valdetor.SemanticKernel.DataDesigner.Context;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    public partial class PlanPlugin
    {
        // Pre-compiled regexes for high-performance matching (avoids recompiling per request)
        private static readonly Regex UncheckedItemRegex = new Regex(@"- \[ \]", RegexOptions.Compiled);
        /// <summary>
        /// IgnoreCase means "- [X]" also counts as checked, while the unchecked pattern needs a
        /// literal space between the brackets.
        /// </summary>
        private static readonly Regex CheckedItemRegex = new Regex(@"- \[x\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Multiline lets $ match at each line end, so group 1 captures an item's text up to its
        /// own line break. An item with nothing after "- [ ] " is not captured here.
        /// </summary>
        private static readonly Regex UncheckedItemWithTextRegex = new Regex(@"- \[ \] (.+)$", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Only a line starting with "## ", digits and a period counts as a section boundary, so
        /// plain "##" headings inside section content do not end a section.
        /// </summary>
        private static readonly Regex SectionHeaderRegex = new Regex(@"^## \d+\.", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Generates the initial plan template.
        /// </summary>
        private string GenerateInitialPlan(string processType, string sourceSystem)
        {
            // The "Status: DRAFT" text is what ApprovePlan later replaces. The timestamp is local
            // time.
            return $@"# Event Log Implementation Plan

**Status: DRAFT**

## 1. Source System

- **System Type**: {sourceSystem}
- **Documentation**: [TODO: Add links to official documentation]
- **Special Considerations**: [TODO: Note any multi-record tables, required filters, etc.]

## 2. Business Process

- **Process Type**: {processType}
- **Description**: [TODO: Describe what the user is trying to analyze]
- **Expected Case Volume**: [TODO: Estimate number of cases]

## 3. Case ID Strategy

- **Primary Key**: [TODO: Identify the column that uniquely identifies cases]
- **Table**: [TODO: Main table containing cases]
- **Composite Key**: No [TODO: Update if composite key needed]
- **Validation Status**: PENDING

## 4. Case Attributes

- **Main Table**: [TODO: Table name]
- **Attributes to Include**:
  - [TODO: List columns and their descriptions]
- **Query Status**: PENDING

## 5. Activities

| Activity Name | Source Table | Datetime Column | Coverage | Status |
|--------------|--------------|-----------------|----------|--------|
| [TODO] | [TODO] | [TODO] | [TODO]% | PENDING |

## 6. Filters

- **Transaction Type Filter**: [TODO: If applicable]
- **Date Range**: [TODO: If applicable]
- **Other Filters**: [TODO: Company code, status, etc.]

## 7. Execution Checklist

- [ ] Source system identified and documented
- [ ] Case ID strategy validated (passes validate_case_attributes)
- [ ] Case Attributes query written
- [ ] At least 3 activities approved by user
- [ ] Activity queries written
- [ ] All queries validated with review_queries
- [ ] Event log built successfully
- [ ] Event log reviewed with user

---

*This plan was created on {DateTime.Now:yyyy-MM-dd HH:mm}*
";
        }

        /// <summary>
        /// Updates a specific section of the plan.
        /// </summary>
        private string UpdateSection(string planContent, string section, string newContent)
        {
            // Map section names to headers
            Dictionary<string, string> sectionMap = new(StringComparer.OrdinalIgnoreCase)
            {
                { "source_system", "## 1. Source System" },
                { "business_process", "## 2. Business Process" },
                { "case_id", "## 3. Case ID Strategy" },
                { "case_attributes", "## 4. Case Attributes" },
                { "activities", "## 5. Activities" },
                { "filters", "## 6. Filters" },
                { "checklist", "## 7. Execution Checklist" }
            };

            // The lookup ignores case, so "Case_ID" works. An unknown key returns the input
            // unchanged, which the caller reports as a warning.
            if (!sectionMap.TryGetValue(section, out string? sectionHeader))
            {
                return planContent; // Invalid section
            }

            // Only the first occurrence of the header, in any letter case, is used.
            int sectionStart = planContent.IndexOf(sectionHeader, StringComparison.OrdinalIgnoreCase);
            if (sectionStart < 0)
            {
                return planContent; // Section not found
            }

            // Find the end of this section (next ## heading or end of file)
            int contentAfterSection = sectionStart + sectionHeader.Length;
            // The remaining text starts after the header, so the current header cannot be found as
            // the next section.
            string remainingContent = planContent.Substring(contentAfterSection);

            // Find next section (## N.) using pre-compiled regex
            Match nextSectionMatch = SectionHeaderRegex.Match(remainingContent);

            int sectionEnd;
            if (nextSectionMatch.Success)
            {
                // Converts the offset in the remaining text back to an offset in the whole plan.
                // For example, a header at 100 with length 22 and a next match at 150 gives an end
                // of 272.
                sectionEnd = sectionStart + sectionHeader.Length + nextSectionMatch.Index;
            }
            else
            {
                // Find the divider before footer
                int dividerIndex = remainingContent.IndexOf("---");
                // The check is "> 0", so a divider at the very start of the remaining text is not
                // used as the end.
                if (dividerIndex > 0)
                {
                    sectionEnd = sectionStart + sectionHeader.Length + dividerIndex;
                }
                else
                {
                    // With no later header or divider, the section runs to the end of the file.
                    sectionEnd = planContent.Length;
                }
            }

            // Rebuild the plan
            string before = planContent.Substring(0, sectionStart + sectionHeader.Length);
            string after = planContent.Substring(sectionEnd);

            // Trimming and the two blank-line separators keep spacing stable across repeated
            // updates. For example, "x" between headers becomes "## 1. Source System\n\nx\n\n## 2.
            // ...".
            return before + "\n\n" + newContent.Trim() + "\n\n" + after.TrimStart();
        }
    }
}
