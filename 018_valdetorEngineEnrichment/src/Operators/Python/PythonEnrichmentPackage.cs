/*
 * Carries the folder paths, script path and filtered case view that OperatorPython.CreatePackage
 * prepares for one script run; setters are internal, so other assemblies can only read them.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using Serilog;
using valdetor.Engine.Python;
using valdetor.Engine.Types;
using System.Text.Json;

namespace valdetor.Engine.Enrichment.Operators.Python
{
    public class PythonEnrichmentPackage
    {
        public string WorkDir { get; internal set; }
        public string InDir { get; internal set; }
        public string OutDir { get; internal set; }


        public SuperCaseView FilteredCaseView { get; internal set; }

        public string ScriptFullPath { get; internal set; }
        
    }
}
