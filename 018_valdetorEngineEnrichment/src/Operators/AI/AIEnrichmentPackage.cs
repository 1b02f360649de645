/*
 * Holds four path strings: a working directory, input and output directories, and a script's full
 * path.
 */
using valdetor.Engine.Python;


namespace valdetor.Engine.Enrichment.Operators.AI
{
    public class AIEnrichmentPackage
    {
        public string WorkDir { get; set; }
        public string InDir { get; set; }
        public string OutDir { get; set; }
        public string ScriptFullPath { get; set; }
    }

}
