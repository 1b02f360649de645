namespace valdetor.Engine.Blocks
{
    using valdetor.Engine.FilterAndCalculator;
    using valdetor.SuperLogging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.Json;

    /// <summary>
    /// New unified knowledge structure for AI organization with three required message sections.
    /// Replaces the historical KnowledgeConfiguration system for all operators.
    /// </summary>
    public class BaseKnowledge
    {
        /// <summary>
        /// Type of entity this knowledge describes (process, dataset, operator, etc.)
        /// </summary>
        public string EntityType { get; set; } = "Unknown";

        /// <summary>
        /// Name of the entity this knowledge describes
        /// </summary>
        public string? EntityName { get; set; }

        /// <summary>
        /// Message sections for AI context - 3 required sections per entity
        /// </summary>
        public List<KnowledgeSegment> MessageSections { get; set; } = new List<KnowledgeSegment>();

        /// <summary>
        /// Date when this knowledge was generated
        /// </summary>
        public DateTime GeneratedDate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Totals over all sections, recomputed on every read. For example, sections of 120 and 80
        /// characters give a CharCount of 200.
        /// </summary>
        public int CharCount => MessageSections.Sum(s => s.CharCount);
        public int WordCount => MessageSections.Sum(s => s.WordCount);
        public double EstimatedTokens => MessageSections.Sum(s => s.EstimatedTokens);
        public int SectionCount => MessageSections.Count;

        /// <summary>
        /// Returns concatenated message sections with description
        /// </summary>
        /// <returns>Full text of all message sections</returns>
        public string ToFullText()
        {
            // Sections are joined one per line with no headers, and the result ends with a line
            // break.
            if (MessageSections.Count == 0)
                return string.Empty;

            var result = new StringBuilder();
            foreach (var section in MessageSections)
            {
                result.AppendLine(section.Message);
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns message sections with formatted headers
        /// </summary>
        /// <returns>Formatted text with section headers</returns>
        public string ToFormattedText()
        {
            // Each section becomes a "## Name" heading, then its message, then a blank line.
            if (MessageSections.Count == 0)
                return string.Empty;

            var result = new StringBuilder();
            foreach (var section in MessageSections)
            {
                result.AppendLine($"## {section.Name}");
                result.AppendLine(section.Message);
                result.AppendLine();
            }
            return result.ToString();
        }

        /// <summary>
        /// Creates a BaseKnowledge from a single KnowledgeMessageSection
        /// </summary>
        /// <param name="section">The message section</param>
        /// <param name="entityType">Entity type</param>
        /// <param name="entityName">Entity name</param>
        /// <returns>BaseKnowledge instance</returns>
        public static BaseKnowledge FromMessageSection(KnowledgeSegment section, string entityType, string? entityName)
        {
            // The list is new but holds the same section object that was passed in.
            return new BaseKnowledge
            {
                EntityType = entityType,
                EntityName = entityName,
                MessageSections = new List<KnowledgeSegment> { section }
            };
        }

        /// <summary>
        /// Creates a BaseKnowledge from multiple KnowledgeMessageSections
        /// </summary>
        /// <param name="sections">The message sections</param>
        /// <param name="entityType">Entity type</param>
        /// <param name="entityName">Entity name</param>
        /// <returns>BaseKnowledge instance</returns>
        public static BaseKnowledge FromMessageSections(IEnumerable<KnowledgeSegment> sections, string entityType, string? entityName)
        {
            // ToList copies the sequence once, so later changes to the source don't reach this
            // instance. The section objects themselves are shared.
            return new BaseKnowledge
            {
                EntityType = entityType,
                EntityName = entityName,
                MessageSections = sections.ToList()
            };
        }

        /// <summary>
        /// Merges multiple BaseKnowledge instances into one, combining their sections
        /// </summary>
        /// <param name="baseKnowledges">The BaseKnowledge instances to merge</param>
        /// <param name="entityType">Entity type for the merged result</param>
        /// <param name="entityName">Entity name for the merged result</param>
        /// <returns>Merged BaseKnowledge instance</returns>
        public static BaseKnowledge Merge(IEnumerable<BaseKnowledge> baseKnowledges, string entityType, string? entityName)
        {
            // Sections are appended in input order with no de-duplication. The inputs' entity
            // names and dates are dropped, and GeneratedDate is the time of the merge.
            var merged = new BaseKnowledge
            {
                EntityType = entityType,
                EntityName = entityName
            };

            foreach (var knowledge in baseKnowledges)
            {
                merged.MessageSections.AddRange(knowledge.MessageSections);
            }

            return merged;
        }

        /// <summary>
        /// Serializes this BaseKnowledge to JSON string
        /// </summary>
        public string ToJson()
        {
            // Uses System.Text.Json with default naming. The read-only count properties are
            // written too, and they are ignored when read back.
            var options = new JsonSerializerOptions { WriteIndented = true };
            return JsonSerializer.Serialize(this, options);
        }

        /// <summary>
        /// Deserializes a JSON string to BaseKnowledge
        /// </summary>
        public static BaseKnowledge? FromJson(string json)
        {
            // Blank input returns null without logging. A parse failure is logged and also returns
            // null, so callers can't tell the two apart.
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                // Default options match property names case-sensitively. The JSON literal null
                // also yields null.
                return JsonSerializer.Deserialize<BaseKnowledge>(json);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to deserialize BaseKnowledge from JSON");
                return null;
            }
        }
    }
}
