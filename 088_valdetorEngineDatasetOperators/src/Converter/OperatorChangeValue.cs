using System;
using System.Linq;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Converter
{
  /// <summary>
  /// This operator is used to change a attribute value
  /// </summary>
  public class OperatorChangeValue : IEnrichmentOperator
  {
    /// <summary>
    /// Property Member Attribute Name
    /// </summary>
    public string AttributeName { get; set; }

    /// <summary>
    /// Property Member FromValue
    /// </summary>
    public string FromValue { get; set; }

    /// <summary>
    /// Property Member ToValue
    /// </summary>
    public string ToValue { get; set; }

    /// <summary>
    /// Method OperatorName.  Returns the name of the operator.
    /// </summary>
    public string OperatorName
    {
      get
      {
        return GetType().Name;
      }
    }

    /// <summary>
    /// Load the operator settings from string. 
    /// </summary>
    /// <param name="text">Any text that is used to recreate the operator settings.</param>
    public void LoadSettingsFromText(string text)
    {
      // Values are copied field by field into this instance instead of replacing it.
      var serializationSettings = JsonConvert.DeserializeObject<OperatorChangeValue>(text);

      AttributeName = serializationSettings.AttributeName;
      FromValue = serializationSettings.FromValue;
      ToValue = serializationSettings.ToValue;
    }

    /// <summary>
    /// Save the settings for the operator to a string.
    /// </summary>
    /// <returns>The text that can be loaded to recreate the operator settings.</returns>
    public string SaveSettingsToString()
    {
      return ValdetorJson.SerializeObject(this);
    }

    /// <summary>
    /// Executes the operator on the passed Super Log.
    /// </summary>
    /// <param name="log">The input type</param>
    /// <param name="enrichmentBlockId">The enrichment block that contains this operator</param>
    /// <param name="executionSettings">the execution settings for the operator</param>
    /// <returns>The data used in this operator</returns>
    public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
      // Case attributes take precedence. If the name exists in both tables, only case values are
      // changed and events are left untouched.
      if (log.CaseTable.ColumnList.Where(p => p.ColumnName == AttributeName).FirstOrDefault() != null)
      {
        foreach (var row in log.CaseView.Rows)
        {
          // Matching is exact string equality, with no trimming or case folding.
          if (row.GetValue(AttributeName) == FromValue)
            row.SetValue(AttributeName, ToValue);
        }
      }
      else if (log.EventTable.ColumnList.Where(p => p.ColumnName == AttributeName).FirstOrDefault() != null)
      {
        // Events are reached through the case view, so only events of cases in that view are
        // changed.
        foreach (var row in log.CaseView.GetAllEvents())
        {
          if (row.GetValue(AttributeName) == FromValue)
            row.SetValue(AttributeName, ToValue);
        }

      }
      // The same log is changed in place and then returned.
      return log;
    }

    /// <summary>
    /// Checks to see if the operator has already been run on the passed in data
    /// </summary>
    /// <param name="log">The input type</param>
    /// <returns>True if this operator was already run on this data</returns>
    public bool IsAlreadyCalculated(SuperLog log)
    {
      // Always reports false, so the replacement is applied again on every run.
      return false;
    }
  }
}
