/*
 * Holds one alarm's data and gets a column's value for the alarm's case from the matching row in a
 * case view.
 */
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.CalculatorViews.Performance.CaseStage
{
  public record AlarmDTO
  {
    public int AlarmId { get; set; }
    public string? CaseId { get; set; }
    public AlarmStatusEnum Status { get; set; }
    public AlarmLevelEnum Level { get; set; }
    public string? Duration { get; set; }
    public DateTime CreatedDate { get; set; }

    public string GetColumnValue(SuperColumn column, SuperCaseView caseView)
    {
      // Any null argument, blank CaseId, missing key or null row falls through to an empty string;
      // a found value is formatted by interpolation, so a null value also yields an empty string.
      if (caseView != null && column != null && !string.IsNullOrWhiteSpace(CaseId) && caseView.CaseRowLookup.TryGetValue(CaseId, out SuperCaseRow row) && row != null)
        return $"{row.GetValue(column.ColumnName) }";

      return string.Empty;
    }
  }
}
