/*
 * Represents a tenant-scoped group with a default flag and audit stamps. Its membership rows are
 * reached through TblGroupUsers.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblGroup table in the Azure Sql Database.
/// </summary>
public partial class TblGroup
{
  public Guid GroupId { get; set; }
  public Guid TenantId { get; set; }
  public string Name { get; set; }
  public string Description { get; set; }
  public bool DefaultGroup { get; set; }
  public DateTime DateCreated { get; set; }
  public DateTime? DateModified { get; set; }
  public Guid? CreatedBy { get; set; }
  public Guid? ModifiedBy { get; set; }
  /// <summary>
  /// Initialised to an empty list so a new group can be iterated or given members without a null
  /// check.
  /// </summary>
  public virtual ICollection<TblGroupUser> TblGroupUsers { get; set; } = new List<TblGroupUser>();
  public bool ValdetorOnly { get; set; }
}
