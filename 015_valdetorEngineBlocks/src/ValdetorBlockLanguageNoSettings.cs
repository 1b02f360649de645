/*
 * Identifies a block by type name and operator name, with no settings.
 */
namespace valdetor.Engine.Blocks
{
    public class ValdetorBlockLanguageNoSettings
    {
        public string BlockTypeName { get; set; }
        public string OperatorName { get; set; }
    }
}
