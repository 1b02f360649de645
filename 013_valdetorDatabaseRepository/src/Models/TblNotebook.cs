using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblNotebook table in the Azure Sql Database.
/// </summary>
public partial class TblNotebook
{
    public Guid NotebookId { get; set; }

    public Guid InvestigationId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// Type is used to indicate if this is a normal notebook (null) or a debug notebook (1). Debug notebooks are used to validate code as its written rather then save and load the notebook
    /// </summary>
    public int? NotebookType { get; set; }
    public string ThumbnailUrl { get; set; }
    /// <summary>
    /// A decimal order, so a notebook can be placed between two others without renumbering.
    /// </summary>
    public decimal NotebookOrder { get; set; }
    public double LastExecutionDuration { get; set; }
    /// <summary>
    /// Non-nullable, so a notebook never viewed still holds a value, the default DateTime when not
    /// set.
    /// </summary>
    public DateTime LastViewTime { get; set; }

    /// <summary>
    /// If not null, id of the investigation notebook from which this one was copied.
    /// </summary>
    public Guid? CopiedFromId { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblInvestigation Investigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

    /// <summary>
    /// Initialised to an empty list so blocks can be added without a null check.
    /// </summary>
    public virtual ICollection<TblBlock> TblBlocks { get; set; } = new List<TblBlock>();

    /// <summary>
    /// One-to-one link to the separate execution row, which may be absent.
    /// </summary>
    public virtual TblNotebookExecution TblNotebookExecution { get; set; }
}
