/*
 * Builds the enrichment notebook for the service tickets standard process. With a log, it adds the
 * following operators in this order: trim string attributes, correct time zones, set the expected
 * order, convert columns to proper data types, hide standard attributes, then set display names.
 * StandardDatasetOperatorFactory also calls GetNotebook with a null log just to read the
 * notebook's derived-attribute version.
 */
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.TimeZone;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Standards.CreditApplications;
using valdetor.Engine.Standards.Manufacturing;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.Standards.Procurement;
using valdetor.Engine.Standards.ServiceTickets;

namespace valdetor.Engine.DatasetOperators.Standards
{
  public class DatasetOperatorNotebookGeneratorServiceTickets : BaseDatasetOperatorNotebookGenerator
  {
    public override ValdetorEnrichmentNotebook GetNotebook(SuperLog log)
    {
      int notebookVersion = 414;
      var datasetOperatorNotebook = new ValdetorEnrichmentNotebook(notebookVersion);

      // A null log returns the notebook with its version but no operators, which is all the
      // version lookups in StandardDatasetOperatorFactory need.
      if (log == null)
        return datasetOperatorNotebook;

      datasetOperatorNotebook.AddNewOperator(new OperatorTrimAllStringAttributes());
      datasetOperatorNotebook.AddNewOperator(new OperatorCorrectTimeZone());

      datasetOperatorNotebook.AddNewOperator(new OperatorSetExpectedOrder()
      {
        ProcessName = StandardNames.ServiceTickets
      });

      datasetOperatorNotebook.AddNewOperator(new OperatorConvertColumnsToProperDataTypeIfPossible()
      {
        ProcessName = StandardNames.ServiceTickets,
        StandardAttributes = new ServiceTicketsStandardAttributes()
      });
      // Appends a HideAttribute operator for each hidden standard attribute, then one operator
      // that hides all-null attributes, all after the type conversion and before display names are
      // set.
      StandardDatasetOperatorFactory.HideRequiredAttributes(datasetOperatorNotebook, typeof(ServiceTicketsStandardAttributes));

      datasetOperatorNotebook.AddNewOperator(new OperatorAttributeSetDisplayNamesEtc(new ServiceTicketsStandardAttributes()));

      return datasetOperatorNotebook;
    }
  }
}
