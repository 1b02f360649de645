using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
///  (keys omitted; columns TypeUserId, CreatedByUser, ApiKey, AuthenticationPassword  dropped by V2)
/// </summary>
public partial class TblUser
{
    /// <summary>
    /// The key every navigation collection below points back to through its own foreign key.
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// The user's key in the external identity directory, held apart from UserId so the internal id
    /// never depends on the sign-in provider.
    /// </summary>
    public Guid UserAdb2cKey { get; set; }

    /// <summary>
    /// The central role; the role held inside each tenant lives in TblUserTenants and can differ
    /// from this one.
    /// </summary>
    public int RoleId { get; set; }

    public string DisplayName { get; set; } = null!;

    /// <summary>
    /// The display form of the user's email addresses — the sign-in email plus every verified delegated email
    /// comma-joined. It exists so the GUI can show and search one email column.
    /// </summary>
    public string Emails { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// A disabled account keeps its row and all its references, so created-by and modified-by links
    /// on other tables still resolve.
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// Set to true when a tiny URL record is created for a user who had not accepted the terms
    /// before.
    /// </summary>
    public bool AcceptTerms { get; set; }

    /// <summary>
    /// Non-nullable, so a user who has never signed in still carries some value here rather than
    /// null.
    /// </summary>
    public DateTime LastLogin { get; set; }

    /// <summary>
    /// True for a service account — a user a signed enrollment package created on a mapped tenant.
    /// Such an account holds credentials no person can hold, so emails must never be sent to it. Always
    /// false until valdetor 47.
    /// </summary>
    public bool IsServiceAccount { get; set; }

    /// <summary>
    /// The tenant a service account was enrolled onto, when it was enrolled by package —
    /// the tenant whose entity-property key grants it access, which no central policy could express. Null for an
    /// ordinary central user.
    /// </summary>
    public Guid? HomeTenantId { get; set; }

    /// <summary>
    /// Navigation for HomeTenantId; it is null exactly when HomeTenantId is null, which is the case
    /// for ordinary central users.
    /// </summary>
    public virtual TblTenant? HomeTenant { get; set; }

    /// <summary>
    /// Navigation for RoleId; every user carries exactly one central role.
    /// </summary>
    public virtual TblRole Role { get; set; } = null!;

    // Entity Class Navigation Properties.  Note this may not be a complete list if this was manually updated for abstract classes/ baseclass objects.
    //   TblAction - NavigationReference - TblAction.CreatedByUserNavigation -> TblUser.TblActionCreatedByNavigations - OneToMany - List<TblAction>
    //   TblAction - NavigationReference - TblAction.ModifiedByUserNavigation -> TblUser.TblActionModifiedByNavigations - OneToMany - List<TblAction>
    //   TblActionStep - NavigationReference - TblActionStep.CreatedByUserNavigation -> TblUser.TblActionStepCreatedByNavigations - OneToMany - List<TblActionStep>
    //   TblActionStep - NavigationReference - TblActionStep.ModifiedByUserNavigation -> TblUser.TblActionStepModifiedByNavigations - OneToMany - List<TblActionStep>
    //   TblActionTrigger - NavigationReference - TblActionTrigger.CreatedByUserNavigation -> TblUser.TblActionTriggerCreatedByNavigations - OneToMany - List<TblActionTrigger>
    //   TblActionTrigger - NavigationReference - TblActionTrigger.ModifiedByUserNavigation -> TblUser.TblActionTriggerModifiedByNavigations - OneToMany - List<TblActionTrigger>
    //   TblApp - NavigationReference - TblApp.CreatedByUserNavigation -> TblUser.TblAppCreatedByNavigations - OneToMany - List<TblApp>
    //   TblApp - NavigationReference - TblApp.ModifiedByUserNavigation -> TblUser.TblAppModifiedByNavigations - OneToMany - List<TblApp>
    //   TblBlock - NavigationReference - TblBlock.CreatedByUserNavigation -> TblUser.TblBlockCreatedByNavigations - OneToMany - List<TblBlock>
    //   TblBlock - NavigationReference - TblBlock.ModifiedByUserNavigation -> TblUser.TblBlockModifiedByNavigations - OneToMany - List<TblBlock>
    //   TblBlockTemplate - NavigationReference - TblBlockTemplate.CreatedByUserNavigation -> TblUser.TblBlockTemplateCreatedByNavigations - OneToMany - List<TblBlockTemplate>
    //   TblBlockTemplate - NavigationReference - TblBlockTemplate.ModifiedByUserNavigation -> TblUser.TblBlockTemplateModifiedByNavigations - OneToMany - List<TblBlockTemplate>
    //   TblDashboard - NavigationReference - TblDashboard.CreatedByUserNavigation -> TblUser.TblDashboardCreatedByNavigations - OneToMany - List<TblDashboard>
    //   TblDashboard - NavigationReference - TblDashboard.ModifiedByUserNavigation -> TblUser.TblDashboardModifiedByNavigations - OneToMany - List<TblDashboard>
    //   TblDashboardPanel - NavigationReference - TblDashboardPanel.CreatedByUserNavigation -> TblUser.TblDashboardPanelCreatedByNavigations - OneToMany - List<TblDashboardPanel>
    //   TblDashboardPanel - NavigationReference - TblDashboardPanel.ModifiedByUserNavigation -> TblUser.TblDashboardPanelModifiedByNavigations - OneToMany - List<TblDashboardPanel>
    //   TblDataset - NavigationReference - TblDataset.CreatedByUserNavigation -> TblUser.TblDatasetCreatedByNavigations - OneToMany - List<TblDataset>
    //   TblDataset - NavigationReference - TblDataset.ModifiedByUserNavigation -> TblUser.TblDatasetModifiedByNavigations - OneToMany - List<TblDataset>
    //   TblEnrichment - NavigationReference - TblEnrichment.CreatedByUserNavigation -> TblUser.TblEnrichmentCreatedByNavigations - OneToMany - List<TblEnrichment>
    //   TblEnrichment - NavigationReference - TblEnrichment.ModifiedByUserNavigation -> TblUser.TblEnrichmentModifiedByNavigations - OneToMany - List<TblEnrichment>
    //   TblEnrichmentNotebook - NavigationReference - TblEnrichmentNotebook.CreatedByUserNavigation -> TblUser.TblEnrichmentNotebookCreatedByNavigations - OneToMany - List<TblEnrichmentNotebook>
    //   TblEnrichmentNotebook - NavigationReference - TblEnrichmentNotebook.ModifiedByUserNavigation -> TblUser.TblEnrichmentNotebookModifiedByNavigations - OneToMany - List<TblEnrichmentNotebook>
    //   TblInvestigation - NavigationReference - TblInvestigation.CreatedByUserNavigation -> TblUser.TblInvestigationCreatedByNavigations - OneToMany - List<TblInvestigation>
    //   TblInvestigation - NavigationReference - TblInvestigation.ModifiedByUserNavigation -> TblUser.TblInvestigationModifiedByNavigations - OneToMany - List<TblInvestigation>
    //   TblLlmModel - NavigationReference - TblLlmModel.CreatedByUserNavigation -> TblUser.TblLlmModelCreatedByNavigations - OneToMany - List<TblLlmModel>
    //   TblLlmModel - NavigationReference - TblLlmModel.ModifiedByUserNavigation -> TblUser.TblLlmModelModifiedByNavigations - OneToMany - List<TblLlmModel>
    //   TblLlmProvider - NavigationReference - TblLlmProvider.CreatedByUserNavigation -> TblUser.TblLlmProviderCreatedByNavigations - OneToMany - List<TblLlmProvider>
    //   TblLlmProvider - NavigationReference - TblLlmProvider.ModifiedByUserNavigation -> TblUser.TblLlmProviderModifiedByNavigations - OneToMany - List<TblLlmProvider>
    //   TblNotebook - NavigationReference - TblNotebook.CreatedByUserNavigation -> TblUser.TblNotebookCreatedByNavigations - OneToMany - List<TblNotebook>
    //   TblNotebook - NavigationReference - TblNotebook.ModifiedByUserNavigation -> TblUser.TblNotebookModifiedByNavigations - OneToMany - List<TblNotebook>
    //   TblProject - NavigationReference - TblProject.CreatedByUserNavigation -> TblUser.TblProjectCreatedByNavigations - OneToMany - List<TblProject>
    //   TblProject - NavigationReference - TblProject.ModifiedByUserNavigation -> TblUser.TblProjectModifiedByNavigations - OneToMany - List<TblProject>
    //   TblDatasetHistory - NavigationReference - TblDatasetHistory.User -> TblUser.TblDatasetHistories - OneToMany - ICollection<TblDatasetHistory>
    //   TblDatasetPipelineQueue - NavigationReference - TblDatasetPipelineQueue.User -> TblUser.TblDatasetPipelineQueues - OneToMany - ICollection<TblDatasetPipelineQueue>
    //   TblDatasetPipeline - NavigationReference - TblDatasetPipeline.User -> TblUser.TblDatasetPipelines - OneToMany - ICollection<TblDatasetPipeline>
    //   TblDatasetSelector - NavigationReference - TblDatasetSelector.User -> TblUser.TblDatasetSelectors - OneToMany - ICollection<TblDatasetSelector>
    //   TblGroupUser - NavigationReference - TblGroupUser.User -> TblUser.TblGroupUsers - OneToMany - ICollection<TblGroupUser>
    //   TblNotification - NavigationReference - TblNotification.User -> TblUser.TblNotifications - OneToMany - ICollection<TblNotification>
    //   TblAppPermission - NavigationReference - TblAppPermission.User -> TblUser.TblAppPermissions - OneToMany - ICollection<TblAppPermission>
    //   TblProjectPermission - NavigationReference - TblProjectPermission.User -> TblUser.TblProjectPermissions - OneToMany - ICollection<TblProjectPermission>
    //   TblActionEntity - NavigationReference - TblActionEntity.User -> TblUser.TblActionEntities - OneToMany - ICollection<TblActionEntity>
    public virtual ICollection<TblAction> TblActionCreatedByNavigations { get; set; } = new List<TblAction>();

    /// <summary>
    /// Each pair of CreatedBy and ModifiedBy collections below comes from two separate foreign keys
    /// on the same table, so one row can show up in both lists of a user, or in one list each of
    /// two different users.
    /// </summary>
    public virtual ICollection<TblActionEntity> TblActionEntities { get; set; } = new List<TblActionEntity>();

    /// <summary>
    /// Filled from TblAction.ModifiedByUserNavigation, kept apart from the created-by list just
    /// above.
    /// </summary>
    public virtual ICollection<TblAction> TblActionModifiedByNavigations { get; set; } = new List<TblAction>();

    public virtual ICollection<TblActionStep> TblActionStepCreatedByNavigations { get; set; } = new List<TblActionStep>();

    public virtual ICollection<TblActionStep> TblActionStepModifiedByNavigations { get; set; } = new List<TblActionStep>();

    public virtual ICollection<TblActionTrigger> TblActionTriggerCreatedByNavigations { get; set; } = new List<TblActionTrigger>();

    public virtual ICollection<TblActionTrigger> TblActionTriggerModifiedByNavigations { get; set; } = new List<TblActionTrigger>();

    public virtual ICollection<TblApp> TblAppCreatedByNavigations { get; set; } = new List<TblApp>();

    /// <summary>
    /// Per-app permission rows for this user, separate from the role on the user row and from the
    /// roles in TblUserTenants.
    /// </summary>
    public virtual ICollection<TblAppPermission> TblAppPermissions { get; set; } = new List<TblAppPermission>();

    public virtual ICollection<TblApp> TblAppModifiedByNavigations { get; set; } = new List<TblApp>();

    public virtual ICollection<TblBlock> TblBlockCreatedByNavigations { get; set; } = new List<TblBlock>();

    public virtual ICollection<TblBlock> TblBlockModifiedByNavigations { get; set; } = new List<TblBlock>();

    public virtual ICollection<TblBlockTemplate> TblBlockTemplateCreatedByNavigations { get; set; } = new List<TblBlockTemplate>();

    public virtual ICollection<TblBlockTemplate> TblBlockTemplateModifiedByNavigations { get; set; } = new List<TblBlockTemplate>();

    public virtual ICollection<TblDashboard> TblDashboardCreatedByNavigations { get; set; } = new List<TblDashboard>();

    public virtual ICollection<TblDashboard> TblDashboardModifiedByNavigations { get; set; } = new List<TblDashboard>();

    public virtual ICollection<TblDashboardPanel> TblDashboardPanelCreatedByNavigations { get; set; } = new List<TblDashboardPanel>();

    public virtual ICollection<TblDashboardPanel> TblDashboardPanelModifiedByNavigations { get; set; } = new List<TblDashboardPanel>();

    public virtual ICollection<TblDataset> TblDatasetCreatedByNavigations { get; set; } = new List<TblDataset>();

    /// <summary>
    /// Unlike the created and modified pairs, these single-reference collections come from one User
    /// navigation on the dependent table.
    /// </summary>
    public virtual ICollection<TblDatasetHistory> TblDatasetHistories { get; set; } = new List<TblDatasetHistory>();

    public virtual ICollection<TblDataset> TblDatasetModifiedByNavigations { get; set; } = new List<TblDataset>();

    public virtual ICollection<TblDatasetPipelineQueue> TblDatasetPipelineQueues { get; set; } = new List<TblDatasetPipelineQueue>();

    public virtual ICollection<TblDatasetPipeline> TblDatasetPipelines { get; set; } = new List<TblDatasetPipeline>();

    public virtual ICollection<TblDatasetSelector> TblDatasetSelectors { get; set; } = new List<TblDatasetSelector>();

    public virtual ICollection<TblEnrichment> TblEnrichmentCreatedByNavigations { get; set; } = new List<TblEnrichment>();

    public virtual ICollection<TblEnrichment> TblEnrichmentModifiedByNavigations { get; set; } = new List<TblEnrichment>();

    public virtual ICollection<TblEnrichmentNotebook> TblEnrichmentNotebookCreatedByNavigations { get; set; } = new List<TblEnrichmentNotebook>();

    public virtual ICollection<TblEnrichmentNotebook> TblEnrichmentNotebookModifiedByNavigations { get; set; } = new List<TblEnrichmentNotebook>();

    /// <summary>
    /// The group memberships of this user; any permissions they grant add to the direct app and
    /// project permissions.
    /// </summary>
    public virtual ICollection<TblGroupUser> TblGroupUsers { get; set; } = new List<TblGroupUser>();

    public virtual ICollection<TblInvestigation> TblInvestigationCreatedByNavigations { get; set; } = new List<TblInvestigation>();

    public virtual ICollection<TblInvestigation> TblInvestigationModifiedByNavigations { get; set; } = new List<TblInvestigation>();

    public virtual ICollection<TblLlmModel> TblLlmModelCreatedByNavigations { get; set; } = new List<TblLlmModel>();

    public virtual ICollection<TblLlmModel> TblLlmModelModifiedByNavigations { get; set; } = new List<TblLlmModel>();

    public virtual ICollection<TblLlmProvider> TblLlmProviderCreatedByNavigations { get; set; } = new List<TblLlmProvider>();

    public virtual ICollection<TblLlmProvider> TblLlmProviderModifiedByNavigations { get; set; } = new List<TblLlmProvider>();

    public virtual ICollection<TblNotebook> TblNotebookCreatedByNavigations { get; set; } = new List<TblNotebook>();

    public virtual ICollection<TblNotebook> TblNotebookModifiedByNavigations { get; set; } = new List<TblNotebook>();

    /// <summary>
    /// The notifications addressed to this user; a service account should never get emails, so
    /// callers must check IsServiceAccount.
    /// </summary>
    public virtual ICollection<TblNotification> TblNotifications { get; set; } = new List<TblNotification>();

    public virtual ICollection<TblProject> TblProjectCreatedByNavigations { get; set; } = new List<TblProject>();

    /// <summary>
    /// Per-project permission rows for this user, kept apart from TblAppPermissions.
    /// </summary>
    public virtual ICollection<TblProjectPermission> TblProjectPermissions { get; set; } = new List<TblProjectPermission>();

    public virtual ICollection<TblProject> TblProjectModifiedByNavigations { get; set; } = new List<TblProject>();

    /// <summary>
    /// Holds settings from every tenant at once; filter by TenantId before reading, or one tenant's
    /// values leak into another.
    /// </summary>
    public virtual ICollection<TblTenantUserSetting> TblTenantUserSettings { get; set; } = new List<TblTenantUserSetting>();

    /// <summary>
    /// The tiny URLs this user has already followed; an entry here lets them be recognised as a
    /// returning user.
    /// </summary>
    public virtual ICollection<TblTinyUrlUser> TblTinyUrlUsers { get; set; } = new List<TblTinyUrlUser>();

    /// <summary>
    /// External-identity bindings (valdeTor 45). See TblUserExternalAuth.
    /// </summary>
    public virtual ICollection<TblUserExternalAuth> TblUserExternalAuths { get; set; } = new List<TblUserExternalAuth>();

    /// <summary>
    /// The settings that apply in every tenant, as opposed to the tenant-scoped ones in
    /// TblTenantUserSettings.
    /// </summary>
    public virtual ICollection<TblUserSetting> TblUserSettings { get; set; } = new List<TblUserSetting>();

    /// <summary>
    /// The tenants this user can sign into, each with the role they hold there.
    /// </summary>
    public virtual ICollection<TblUserTenant> TblUserTenants { get; set; } = new List<TblUserTenant>();
}
