/*
 * A default generator that ignores the log it is given and always returns a new notebook built
 * with argument 0.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.DatasetOperators.Standards
{
    public class DatasetOperatorNotebookDefault : BaseDatasetOperatorNotebookGenerator
    {
        public override ValdetorEnrichmentNotebook GetNotebook(SuperLog log)
        {
            // A new notebook is made on every call, so no two callers get the same instance.
            var valdetorNotebook = new ValdetorEnrichmentNotebook(0);

            return valdetorNotebook;
        }
    }
}
