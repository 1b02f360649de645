using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblInfoLog table in the Azure Sql Database.
/// </summary>
public class TblInfoLog
{
  /// <summary>
  /// Minimal log row holding only a message and its timestamp.
  /// </summary>
  public int Id { get; set; }
  public string Message { get; set; }
  public DateTime DateCreated { get; set; }
}
