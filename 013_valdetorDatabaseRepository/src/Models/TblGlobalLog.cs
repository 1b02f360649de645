/*
 * Maps one global log row: an action with short and long text, stamped with tenant, user, license,
 * endpoint and product details.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the tblGlobalLog table in the Azure Sql Database.
/// </summary>
public partial class TblGlobalLog
{
  public int Id { get; set; }
  public string Action { get; set; }
  public DateTime DateCreated { get; set; }
  public string ShortText { get; set; }
  public string LargeText { get; set; }
  public string TenantName { get; set; }
  public string UserName { get; set; }
  public string UserEmail { get; set; }
  public string LicenseEmail { get; set; }
  public string ServerEndpoint { get; set; }
  public string ProductName { get; set; }
  public string ProductVersion { get; set; }
  /// <summary>
  /// SessionId and IsErrorVisible are nullable. A null IsErrorVisible is a distinct state from
  /// false.
  /// </summary>
  public Guid? SessionId { get; set; }
  public bool? IsErrorVisible { get; set; }
}
