using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblInvestigation table in the Azure Sql Database.
/// </summary>
public partial class TblInvestigation
{
    public Guid InvestigationId { get; set; }

    public Guid ProjectId { get; set; }

    public string InvestigationName { get; set; }

    public string InvestigationDescription { get; set; }

    /// <summary>
    /// Every investigation is tied to exactly one dataset, since the id is non-nullable.
    /// </summary>
    public Guid DatasetId { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// A decimal order lets a new investigation take a value between two neighbours without
    /// renumbering, e.g. 1.5 between 1 and 2.
    /// </summary>
    public decimal InvestigationOrder { get; set; }
    public bool IsUsedForOperationCenter { get; set; }
    /// <summary>
    /// Null means the investigation is not inside a folder.
    /// </summary>
    public Guid? InvestigationFolderId { get; set; }

    /// <summary>
    /// If not null, id of the investigation from which this one was copied.
    /// </summary>
    public Guid? CopiedFromId { get; set; }

    /// <summary>
    /// Indicated that this investigation is the overall base case investigation for the project
    /// </summary>
    public bool IsBaseKnowledge { get; set; }

    /// <summary>
    /// JSON containing the insights section state for notebooks in this investigation.
    /// Used to persist collapsed/expanded state, ordering, and exclusion mode for insights notebooks.
    /// This is the single source of truth for insight section settings across all tabs.
    /// </summary>
    public string InsightsSectionJson { get; set; }

    /// <summary>
    /// Timestamp of when insights notebooks were last generated for this investigation.
    /// Used for caching to avoid redundant generation and detect when regeneration is needed.
    /// </summary>
    public DateTime? InsightsGeneratedDate { get; set; }

    /// <summary>
    /// Navigations resolved from CreatedBy and ModifiedBy; null when those ids are null.
    /// </summary>
    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblDataset Dataset { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

    public virtual TblProject Project { get; set; }

    /// <summary>
    /// Initialised to an empty list so notebooks can be added without a null check.
    /// </summary>
    public virtual ICollection<TblNotebook> TblNotebooks { get; set; } = new List<TblNotebook>();
}
