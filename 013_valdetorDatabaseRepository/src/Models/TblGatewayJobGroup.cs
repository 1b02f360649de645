/*
 * Holds one gateway job group row as a plain Entity Framework Core entity. Scheduling, retry and
 * software fields sit beside audit stamps. The virtual Datasource property lets the context attach
 * the linked datasource row.
 */
using System;
using Microsoft.EntityFrameworkCore;
using valdetor.Helpers;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the tblGatewayJobGroup table in the Azure Sql Database.
/// </summary>
public partial class TblGatewayJobGroup
{

  /// <summary>
	/// The database unique job group identifier.
	/// </summary>
  public Guid JobGroupId { get; set; }
  /// <summary>
  /// The null! initialiser only silences nullable warnings. The property still starts as null, so
  /// code that reads it before assignment sees null.
  /// </summary>
  public string Name { get; set; } = null!;
  public Guid DatasourceId { get; set; }

  public string JobCommand { get; set; }

  public string RequiredSoftwareVersion { get; set; }

  public string SoftwareDownloadUrl { get; set; }

  public DateTime DateCreated { get; set; }

  /// <summary>
  /// Unlike DateCreated, this is nullable, so a row can carry no modification stamp.
  /// </summary>
  public DateTime? DateModified { get; set; }

  public Guid? CreatedBy { get; set; }

  public string Description { get; set; }

  public string ScheduleFrequency { get; set; }

  public Guid? ModifiedBy { get; set; }

  public string JobSettings { get; set; }

  public string WarehouseDatabase { get; set; }

  public string SystemName { get; set; }

  public string ExtractionType { get; set; }

  /// <summary>
  /// MaxRetrys and ConcurrentJobs are nullable, so callers must handle a missing value separately
  /// from zero.
  /// </summary>
  public int? MaxRetrys { get; set; }

  public bool IsDeleted { get; set; }

  public int? ConcurrentJobs { get; set; }

  public bool NoStiching { get; set; }

  public bool UseLastModified { get; set; }

  public Guid? PackageId { get; set; }

  /// <summary>
  /// StartDate, EndDate and DayIncrement are non-nullable, so an unset instance holds
  /// DateTime.MinValue and 0 rather than null.
  /// </summary>
  public DateTime StartDate { get; set; }

  public DateTime EndDate { get; set; }

  public int DayIncrement { get; set; }

  public string SolutionType { get; set; }

  /// <summary>
  /// This navigation pairs by name with DatasourceId.
  /// </summary>
  public virtual TblGatewayDatasource Datasource { get; set; }

}
