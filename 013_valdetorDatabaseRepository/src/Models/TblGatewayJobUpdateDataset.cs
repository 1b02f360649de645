using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the tblGatewayJobUpdateDataset table in the Azure Sql Database.
/// </summary>
public partial class TblGatewayJobUpdateDataset
{

  /// <summary>
	/// The database unique job identifier.
	/// </summary>
  public Guid JobId { get; set; }
  public Guid DatasetId { get; set; }
  public string Environment { get; set; }

  public DateTime DateCreated { get; set; }

  public DateTime? DateModified { get; set; }

  public Guid? CreatedBy { get; set; }

  public Guid? ModifiedBy { get; set; }
  public string SystemName { get; set; }
  public string TransformerFilename { get; set; }
  /// <summary>
  /// DateOnly carries no time part; null means no minimum date is requested.
  /// </summary>
  public DateOnly? DesiredMinDate { get; set; }
  public string TransformerDatabaseFilename { get; set; }

  #region Nullable Joined Objects

  /// <summary>
  /// These navigations may be null when not loaded or when no matching row exists.
  /// </summary>
  public virtual TblDataset Dataset { get; set; }

  public virtual TblGatewayJob Job { get; set; }

  #endregion
}
