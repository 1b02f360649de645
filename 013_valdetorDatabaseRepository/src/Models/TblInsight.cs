/*
 * Holds one insight owned by a project. It carries title, summary, description and analysis text,
 * an integer interest value, a draft flag and optional notebook and block ids.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblInsight table in the Azure Sql Database.
/// </summary>
public partial class TblInsight
{
  public Guid InsightId { get; set; }
  public string InsightTitle { get; set; }
  public string InsightSummary { get; set; }
  public string InsightDescription { get; set; }
  public string InsightAnalysis { get; set; }
  public int InsightInterest { get; set; }
  public Guid ProjectId { get; set; }
  public string InsightIcon { get; set; }
  public bool IsDraft { get; set; }
  public DateTime DateCreated { get; set; }
  /// <summary>
  /// Nullable, unlike DateCreated, so an insight may have no update stamp.
  /// </summary>
  public DateTime? DateUpdated { get; set; }
  public Guid? NotebookLinkId { get; set; }
  public Guid? BlockLinkId { get; set; }

  /// <summary>
  /// Navigation to the owning project, paired by name with ProjectId.
  /// </summary>
  public virtual TblProject Project { get; set; }

}
