/*
 * Picks the notebook generator for a log's standard process name and builds its operator notebook,
 * or builds the default notebook through a separate entry point. Version lookups build a notebook
 * with no log and read its derived-attribute version number or text. A shared helper appends the
 * attribute-hiding operators that generators such as the service tickets one call.
 */
using System;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Standards.AccountsPayable;

namespace valdetor.Engine.DatasetOperators.Standards
{
  public class StandardDatasetOperatorFactory
  {
    public static ValdetorEnrichmentNotebook GetDefaultDatasetOperatorNotebook(SuperLog log)
    {
      var notebook = new DatasetOperatorNotebookDefault();

      return notebook.GetNotebook(log);
    }

    public static BaseDatasetOperatorNotebookGenerator GetOperatorNotebookFromProcessName(string processName)
    {
      // Matches the exact process-name strings in StandardNames; any other name, including null,
      // falls through to return null.
      switch (processName)
      {
        case StandardNames.AccountsPayable:
          return new DatasetOperatorNotebookGeneratorAccountsPayable();

        case StandardNames.ProcureToPay:
          return new DatasetOperatorNotebookGeneratorProcureToPay();

        case StandardNames.Procurement:
          return new DatasetOperatorNotebookGeneratorProcurement();

        case StandardNames.AccountsReceivable:
          return new DatasetOperatorNotebookGeneratoAccountReceivable();

        case StandardNames.OrderToCash:
          return new DatasetOperatorNotebookGeneratorOrderToCash();

        case StandardNames.CreditApplications:
          return new DatasetOperatorNotebookGeneratorCreditApplications();

        case StandardNames.Manufacturing:
          return new DatasetOperatorNotebookGeneratorManufacturing();

        case StandardNames.ServiceTickets:
          return new DatasetOperatorNotebookGeneratorServiceTickets();
      }

        // Null means an unknown process, and each caller below checks for it.
        return null;
    }

    public static int GetDerivedAttributesVersion(string processName)
    {
      var operatorGenerator = GetOperatorNotebookFromProcessName(processName);
      // An unknown process name reports version 0.
      if (operatorGenerator == null)
        return 0;

      // Passing null asks for a notebook without any log data, so only its version properties are
      // used here.
      var notebook = operatorGenerator.GetNotebook(null);
      if (notebook == null)
        return 0;

      return notebook.DerivedAttributeVersion;
    }

    public static string GetDerivedAttributesVersionText(string processName)
    {
      var operatorGenerator = GetOperatorNotebookFromProcessName(processName);
      // An unknown process name reports the text "N/A" in place of a version.
      if (operatorGenerator == null)
        return "N/A";

      var notebook = operatorGenerator.GetNotebook(null);
      if (notebook == null)
        return "N/A";

      return notebook.DerivedAttributeVersionText;
    }


    public static ValdetorEnrichmentNotebook GetStandardDatasetOperatorNotebook(SuperLog log)
    {
      // The log must be non-null here because its ProcessName is read directly, and the same log
      // is then handed to GetNotebook.
      var notebook = GetOperatorNotebookFromProcessName(log.ProcessName);
      // An unknown process gives null rather than falling back to the default notebook.
      if (notebook == null)
        return null;

      return notebook.GetNotebook(log);
    }

    #region Helpers

    public static void HideRequiredAttributes(ValdetorEnrichmentNotebook datasetOperatorNotebook, Type type)
    {
      // Each attribute flagged IsHidden gets its own HideAttribute operator, in the order
      // GetAllAttributes returns them.
      foreach (var attribute in StandardAttributesHelper.GetAllAttributes(type))
      {
        if (attribute.IsHidden == true)
          datasetOperatorNotebook.AddNewOperator(new Enrichment.HideAttribute()
          {
            AttributeName = attribute.Name
          });
      }
      // Added once after the per-attribute operators, even when no attribute was flagged hidden.
      datasetOperatorNotebook.AddNewOperator(new OperatorHideAttributesIfAllRowsAreNull());
    }

    #endregion Helpers
  }
}
