using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblOpportunity table in the Azure Sql Database.
/// </summary>
public partial class TblOpportunity
{
  public Guid OpportunityId { get; set; }
  public Guid ProjectId { get; set; }
  public string OpportunityTitle { get; set; }
  public string OpportunitySummary { get; set; }
  public string OpportunityDescription { get; set; }
  public string OpportunityAnalysis { get; set; }
  public string OpportunityPriority { get; set; }
  public string OpportunityEffort { get; set; }
  /// <summary>
  /// Stored as a long, a whole number.
  /// </summary>
  public long OpportunityBusinessValue { get; set; }
  public string OpportunityIcon { get; set; }
  /// <summary>
  /// IsDraft marks opportunities that are not final.
  /// </summary>
  public bool IsDraft { get; set; }
  public DateTime DateCreated { get; set; }
  public DateTime? DateUpdated { get; set; }
  public Guid? NotebookLinkId { get; set; }
  public Guid? BlockLinkId { get; set; }

  /// <summary>
  /// A valdetor suggestion for how to include this opportunity in the results of an investigation
  /// </summary>
  public string OpportunityValdetorSuggestion { get; set; }

  public virtual TblProject Project { get; set; }

}
