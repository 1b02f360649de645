using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblGroupUser table in the Azure Sql Database.
/// </summary>
public class TblGroupUser
{
  /// <summary>
  /// Join row between a group and a user; each pair identifies one membership.
  /// </summary>
  public Guid GroupId { get; set; }
  public Guid UserId { get; set; }
  public DateTime DateCreated { get; set; }
  public Guid? CreatedBy { get; set; }
  public virtual TblGroup Group { get; set; }
  public virtual TblUser User { get; set; }
}
