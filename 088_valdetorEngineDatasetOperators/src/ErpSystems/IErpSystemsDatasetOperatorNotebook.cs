/*
 * Contract for objects that build an enrichment notebook from a log.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.DatasetOperators.ErpSystems
{
	public interface IErpSystemsDatasetOperatorNotebook
	{
		ValdetorEnrichmentNotebook GetNotebook(SuperLog log);
	}
}
