using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the tblGatewayJobPackage table in the Azure Sql Database.
/// </summary>
public partial class TblGatewayJobPackage
{

  /// <summary>
	/// The database unique job package identifier.
	/// </summary>
  public Guid JobPackageId { get; set; }
  /// <summary>
  /// PackageVersion is an integer, so versions of a package compare numerically.
  /// </summary>
  public int PackageVersion { get; set; }
  /// <summary>
  /// The whole zip is held in memory when a row is loaded.
  /// </summary>
  public byte[] PackageZip { get; set; }
  public DateTime DateCreated { get; set; }
  public Guid? CreatedBy { get; set; }
  public string Description { get; set; }
  public string SolutionType { get; set; }
}
