/*
 * Represents one block in a notebook: its type, title, description, operator name, and settings,
 * output and display settings held as strings. It also carries audit, disabling, importance, email
 * and alarm fields. Navigations lead to its Blocktype, its Notebook, and the users who created and
 * last changed it.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblBlock
{
    /// <summary>The blocktype ids, as BlockRepository numbers them.</summary>
    public const int Filter = 1;
    public const int Calculator = 2;
    public const int SelectorDashBoard = 3;
    public const int KPI = 4;
    public const int IntelligentKPIBlock = 5;
    /// <summary>
    /// No constant is declared for 6, so Alert is 7 rather than following on from
    /// IntelligentKPIBlock.
    /// </summary>
    public const int Alert = 7;

    public Guid BlockId { get; set; }

    public Guid NotebookId { get; set; }

    public Guid ParentId { get; set; }

    /// <summary>
    /// Compare this value with the constants above, for example KPI is 4, rather than with bare
    /// numbers.
    /// </summary>
    public int BlocktypeId { get; set; }

    public string BlockTitle { get; set; } = null!;

    public string BlockDescription { get; set; } = null!;

    public string? BlockOperatorName { get; set; }

    public string? BlockSettings { get; set; }

    public string? BlockOutput { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public Guid? BlockTemplateId { get; set; }

    public string? DisplaySettings { get; set; }

    public bool AutoTitle { get; set; }

    /// <summary>
    /// Disabled is the flag itself, while DisabledBy and DisabledReason are nullable and record who
    /// disabled the block and why.
    /// </summary>
    public bool Disabled { get; set; }

    public Guid? DisabledBy { get; set; }

    public string? DisabledReason { get; set; }

    public int? ImportanceScore { get; set; }

    public int? ImportanceScoreDefault { get; set; }

    public Guid? EmailGroupId { get; set; }

    public string? EmailFrequency { get; set; }

    public string? EmailSettings { get; set; }

    public Guid? CopiedFromId { get; set; }

    public bool GenerateAlarms { get; set; }

    public virtual TblBlocktype Blocktype { get; set; } = null!;

    public virtual TblUser? CreatedByNavigation { get; set; }

    public virtual TblUser? ModifiedByNavigation { get; set; }

    public virtual TblNotebook Notebook { get; set; } = null!;
}
