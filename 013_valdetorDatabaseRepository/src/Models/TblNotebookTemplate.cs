using System;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblNotebookTemplate table.
/// Templates are tenant-specific, reusable notebook configurations.
/// IsGlobal = true: Available to ALL tenants (system templates)
/// IsGlobal = false: Only available to the tenant that created it (TenantId)
/// </summary>
public partial class TblNotebookTemplate
{
    public Guid NotebookTemplateId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// The template body that is copied into new notebooks.
    /// </summary>
    public string MclText { get; set; }

    /// <summary>
    /// True if this template is available to ALL tenants (system templates)
    /// False if this template is specific to the owner tenant (TenantId)
    /// </summary>
    public bool IsGlobal { get; set; }

    /// <summary>
    /// Must be set when IsGlobal is false so the template has an owning tenant; ignored for global
    /// templates.
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// The image bytes are loaded with the row; ThumbnailLastModified tracks when it was last
    /// replaced.
    /// </summary>
    public byte[] ThumbnailImage { get; set; }

    public DateTime? ThumbnailLastModified { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    /// <summary>
    /// Names are copied onto the row so they can be shown without joining to users.
    /// </summary>
    public string CreatedByName { get; set; }

    public Guid? ModifiedBy { get; set; }

    public string ModifiedByName { get; set; }

    /// <summary>
    /// Category for grouping related templates (e.g., "IT Analysis", "Procurement", "Finance")
    /// </summary>
    public string Category { get; set; }

    /// <summary>
    /// The business process this template analyzes (e.g., "Invoice to Pay", "Order to Cash", "Procure to Pay")
    /// </summary>
    public string ProcessName { get; set; }

    /// <summary>
    /// The notebook ID from which this template was originally created (for tracking purposes if notebook is deleted)
    /// </summary>
    public Guid? OriginatingNotebookId { get; set; }

    /// <summary>
    /// Order for auto-adding this template when creating instances in IOCs.
    /// 0 means no auto-add. Higher numbers are added first.
    /// Example: Process Analysis = 100, Process Creator = 99, Executive Summary = 0
    /// </summary>
    public int AutoAddedDefaultSortOrder { get; set; }
}
