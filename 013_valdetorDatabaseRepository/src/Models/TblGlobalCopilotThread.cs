using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblGlobalCopilotThread table in the Azure Sql Database.
/// </summary>
public class TblGlobalCopilotThread
{
  /// <summary>
  /// Holds the text of a whole conversation, keyed by ThreadId and mirroring the context columns on
  /// the run table.
  /// </summary>
  public int Id { get; set; }
  public string ThreadId { get; set; }
  public string CopilotId { get; set; }
  public DateTime DateCreated { get; set; }
  public string ThreadText { get; set; }
  public string TenantName { get; set; }
  public string UserName { get; set; }
  public string UserEmail { get; set; }
  public string LicenseEmail { get; set; }
  public string ServerEndpoint { get; set; }
  public string ProductName { get; set; }
  public string ProductVersion { get; set; }
}
