/*
 * Describes one block as plain settable data for the configuration format. MclWriter fills these
 * fields from notebook blocks and dashboard blocks. Only the dashboard-block mapping sets
 * ParentBlockId; only the ordinary-block mapping copies ImportanceScore, Prompt and PromptId.
 */
using valdetor.Engine.Blocks;

namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    public class BlockConfiguration
    {
        public Guid? Id { get; set; }

        public string? Title { get; set; }

        public string? Description { get; set; }
        public bool AutoTitle { get; set; }

        public bool Disabled { get; set; }

        public int? ImportanceScore { get; set; }

        public string? DisplaySettings { get; set; }

        public string? OperatorTypeName { get; set; }
        public string? OperatorSettings { get; set; }

        public BlockTypeEnum BlockType { get; set; }

        public Guid? ParentBlockId { get; set; }

        public bool? IsFirstBlock { get; set; }

        public string? Prompt { get; set; }
        public int? PromptId { get; set; }
    }
}
