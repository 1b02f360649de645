/*
 * Declares the contract for turning a SuperLog into a ValdetorEnrichmentNotebook; each subclass
 * decides how the notebook is built.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.DatasetOperators.Standards
{
    public abstract class BaseDatasetOperatorNotebookGenerator
    {
        public abstract ValdetorEnrichmentNotebook GetNotebook(SuperLog log);
    }
}
