using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the tblGatewayJobUpdateDatasetLog table in the Azure Sql Database.
/// </summary>
public partial class TblGatewayJobUpdateDatasetLog
{
  /// <summary>
  /// Each log row records one outcome for a job, dataset and execution; DurationMs is null when no
  /// timing was recorded.
  /// </summary>
  public int LogId { get; set; }
  public DateTime DateCreated { get; set; }
  public Guid JobId { get; set; }
  public Guid DatasetId { get; set; }
  public Guid ExecutionId { get; set; }
  public string Environment { get; set; }
  public string Result { get; set; }
  public string Message { get; set; }
  public int? DurationMs { get; set; }
}
