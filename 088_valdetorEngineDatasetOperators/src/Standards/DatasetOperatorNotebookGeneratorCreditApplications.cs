/*
 * Builds the enrichment notebook for a credit-application log. A null log gets an empty notebook
 * created with 102. Any other log gets one operator that records whether a case contains activity
 * "A_Cancelled" in attribute "CanceledApplication".
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.DatasetOperators.Activity;

namespace valdetor.Engine.DatasetOperators.Standards
{
    public class DatasetOperatorNotebookGeneratorCreditApplications : BaseDatasetOperatorNotebookGenerator
    {
        public override ValdetorEnrichmentNotebook GetNotebook(SuperLog log)
        {
            var retValue = new ValdetorEnrichmentNotebook(102);

            if (log == null)
            {
                return retValue;
            }
            retValue.AddNewOperator(new OperatorContainsActivity()
            {
                ActivityName = "A_Cancelled",
                NewAttributeName = "CanceledApplication",
            });
            return retValue;
        }
    }
}
