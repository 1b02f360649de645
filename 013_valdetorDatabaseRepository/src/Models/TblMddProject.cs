/*
 * Holds one tenant-owned project record. It stores name and description, audit stamps, a
 * transformer file name, a database name, a local-storage flag and an optional last-accessed time.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblMddProject table in the Azure Sql Database.
/// </summary>
public partial class TblMddProject
{
  public Guid MddProjectId { get; set; }

  public Guid TenantId { get; set; }

  public string ProjectName { get; set; }

  public string ProjectDescription { get; set; }

  public DateTime DateCreated { get; set; }

  public DateTime? DateModified { get; set; }

  public Guid? CreatedBy { get; set; }

  public Guid? ModifiedBy { get; set; }

  public string TransformerFilename { get; set; }

  public bool UseLocalStorage { get; set; }

  public string DatabaseName { get; set; }

  /// <summary>
  /// Nullable, so a row may have no last-access time recorded.
  /// </summary>
  public DateTime? DateLastAccessed { get; set; }
}
