/*
 * Reports which source solution a log came from by reading the valdetorSourceSolution event
 * column, giving an empty string when that column is absent or its value is null or empty.
 */
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.DatasetOperators.ErpSystems
{
  public class ErpSystemsDatasetOperatorFactory
  {
    public static string DetectErpSystem(SuperLog log)
    {
      var eventSourceSolution = GetEventSourceSolution(log);
      if (!string.IsNullOrEmpty(eventSourceSolution))
      {
        return eventSourceSolution;
      }

      return string.Empty;
    }

    private static string GetEventSourceSolution(SuperLog log)
    {
      string attributeName = "valdetorSourceSolution";
      if (log.EventTable.ColumnList.Where(p => p.ColumnName == attributeName).Any())
      {
        // Only event row 0 is read, so values in later rows never change the result.
        return log.EventTable.GetValue(0, attributeName);
      }

      return string.Empty;
    }
  }
}
