/*
 * Defines a reusable template for one block type, with a default title, description, operator
 * names, settings and format settings. It also holds flags for default selection, hiding and draft
 * state, plus audit fields linked to the creating and modifying users.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblBlockTemplate
{
    public Guid BlockTemplateId { get; set; }

    public int BlocktypeId { get; set; }

    public string BlockTitle { get; set; } = null!;

    public string BlockDescription { get; set; } = null!;

    /// <summary>
    /// Unlike on TblBlock, BlockOperatorName is required here.
    /// </summary>
    public string BlockOperatorName { get; set; } = null!;

    public string? SelectorOperatorName { get; set; }

    public string? BlockSettings { get; set; }

    public string FormatSettings { get; set; } = null!;

    public bool SelectedByDefault { get; set; }

    public bool Hidden { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public bool IsDraft { get; set; }

    public virtual TblBlocktype Blocktype { get; set; } = null!;

    public virtual TblUser? CreatedByNavigation { get; set; }

    public virtual TblUser? ModifiedByNavigation { get; set; }
}
