/*
 * Holds one project row: its key, owning tenant, name and description, audit times and user ids,
 * format-version fields and three feature flags, plus collections of related rows and references
 * to its tenant and to the users who created and last modified it. TenantId, CreatedBy and
 * ModifiedBy are raw Guid keys stored beside the Tenant, CreatedByNavigation and
 * ModifiedByNavigation object references, and nothing in the class keeps the two sides in step.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public class TblProject
{
    public Guid ProjectId { get; set; }

    public Guid TenantId { get; set; }

    /// <summary>
    /// The null! initializer only silences nullable warnings; a new instance still holds null here
    /// until a value is assigned, and the same holds for Description.
    /// </summary>
    public string Name { get; set; } = null!;

    public string Description { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Nullable, unlike DateCreated, so a row may carry no modification time at all.
    /// </summary>
    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public string Thumbnail { get; set; }

    /// <summary>
    /// Case identifier / segmentation format generation:
    /// 0 = v7.4 and earlier (standard CaseId→Activity columns, CaseId ASC default ordering),
    /// 1 = v7.5 onward (P3 format), 2 = v8.0-beta2+ (A3 format, introduces Adapter concept).
    /// </summary>
    public byte FormatVersion { get; set; }

    public DateTime? FormatVersionUpdatedAt { get; set; }

    public string MigratedByStudioVersion { get; set; }

    public bool HasProcessMining { get; set; }

    public bool HasBpmn { get; set; }

    public bool HasPi { get; set; }

    /// <summary>
    /// Each collection starts as an empty List, so a caller can enumerate it or call Add on a new
    /// instance without a null check.
    /// </summary>
    public virtual ICollection<TblAction> TblActions { get; set; } = new List<TblAction>();

    public virtual ICollection<TblAiInvestigation> TblAiInvestigations { get; set; } = new List<TblAiInvestigation>();

    public virtual ICollection<TblBpmnAiInvestigation> TblBpmnAiInvestigations { get; set; } = new List<TblBpmnAiInvestigation>();

    public virtual ICollection<TblBpmnDiagram> TblBpmnDiagrams { get; set; } = new List<TblBpmnDiagram>();

    public virtual ICollection<TblCopilotAssistant> TblCopilotAssistants { get; set; } = new List<TblCopilotAssistant>();

    public virtual ICollection<TblCopilotNotebookRun> TblCopilotNotebookRuns { get; set; } = new List<TblCopilotNotebookRun>();

    public virtual ICollection<TblDashboard> TblDashboards { get; set; } = new List<TblDashboard>();

    public virtual ICollection<TblDataset> TblDatasets { get; set; } = new List<TblDataset>();

    public virtual ICollection<TblEasyValdetor> TblEasyValdetors { get; set; } = new List<TblEasyValdetor>();

    public virtual ICollection<TblInsight> TblInsights { get; set; } = new List<TblInsight>();

    public virtual ICollection<TblInvestigation> TblInvestigations { get; set; } = new List<TblInvestigation>();

    public virtual ICollection<TblOpportunity> TblOpportunities { get; set; } = new List<TblOpportunity>();

    public virtual ICollection<TblProjectPermission> TblProjectPermissions { get; set; } = new List<TblProjectPermission>();

    public virtual ICollection<TblProjectSetting> TblProjectSettings { get; set; } = new List<TblProjectSetting>();

    public virtual ICollection<TblReportPackage> TblReportPackages { get; set; } = new List<TblReportPackage>();

    public virtual ICollection<TblSupportingFile> TblSupportingFiles { get; set; } = new List<TblSupportingFile>();

    /// <summary>
    /// Setting this reference does not change CreatedBy, and setting CreatedBy does not change this
    /// reference; the same holds for ModifiedByNavigation and Tenant.
    /// </summary>
    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

    public virtual TblTenant Tenant { get; set; }
}
