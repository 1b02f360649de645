/*
 * Carries a block type name, an operator name and several JSON strings.
 */
namespace valdetor.Engine.Blocks
{
    public class ValdetorBlockLanguageJsonStringData
    {
        public string BlockTypeName { get; set; }
        public string OperatorName { get; set; }
        public string[] JsonStrings { get; set; }
    }
}
