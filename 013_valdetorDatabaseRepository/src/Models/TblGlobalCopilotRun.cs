using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblGlobalCopilotRun table in the Azure Sql Database.
/// </summary>
public partial class TblGlobalCopilotRun
{
  /// <summary>
  /// One row per prompt and response; rows sharing ThreadId belong to the same conversation.
  /// </summary>
  public int Id { get; set; }
  public string RunId { get; set; }
  public string CopilotId { get; set; }
  public string Prompt { get; set; }
  public DateTime DateCreated { get; set; }
  public string Response { get; set; }
  public string TenantName { get; set; }
  public string UserName { get; set; }
  public string UserEmail { get; set; }
  public string LicenseEmail { get; set; }
  public string ServerEndpoint { get; set; }
  public string ProductName { get; set; }
  public string ProductVersion { get; set; }
	
  /// <summary>
  /// The generated thread ID of all prompts - with the same thread ID for that user.
  /// </summary>
  public string ThreadId { get; set; }
}
