using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// BPMN-model repository (v2.5.2).
/// </summary>
/// <remarks>
/// Backs both the always-visible canned models and the opt-in
/// user-created models. The 4-state lifecycle (<see cref="TblBpmnDiagram.LifecycleState"/>)
/// drives which surface a row appears on. The defining v1.1 question
/// — is the target frozen? — lives on <see cref="TblBpmnDiagramRevision"/>
/// rows; the current frozen revision pointer is
/// <see cref="TblBpmnDiagram.CurrentRevisionNumber"/>.
///
/// Tenant isolation is enforced via repository methods that take the
/// tenant id as a parameter rather than from Http context — matches
/// the pattern in <see cref="AnalysisTemplateRepository"/>.
/// </remarks>
public class BpmnDiagramRepository
{
    /// <summary>
    /// Shared by every method. Each method either saves its own changes or only reads.
    /// </summary>
    protected readonly ValdetorContext Context;

    /// <summary>Initializes a new instance of the <see cref="BpmnDiagramRepository"/> class.</summary>
    /// <param name="context">The database context.</param>
    public BpmnDiagramRepository(ValdetorContext context)
    {
        Context = context;
    }

    /// <summary>Lists all BPMN diagrams for a tenant, across every project, ordered by most recently modified.</summary>
    /// <param name="tenantId">The tenant identifier (user's effective tenant).</param>
    public async Task<List<TblBpmnDiagram>> ListByTenantAsync(Guid tenantId)
    {
        try
        {
            // Newest activity first, with CreatedAt standing in when the diagram was never
            // modified.
            return await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.TenantId == tenantId)
                .OrderByDescending(tbl_bpmn_diagram => tbl_bpmn_diagram.DateModified ?? tbl_bpmn_diagram.CreatedAt).ToListAsync();
        }
        catch (Exception e)
        {
            // On failure this logs and returns an empty list, so callers see the same result for
            // an error as for a tenant with no diagrams.
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return new List<TblBpmnDiagram>();
        }
    }

    /// <summary>Returns the number of BPMN diagrams attached to a project.</summary>
    public async Task<int> CountByProjectAsync(Guid projectId)
    {
        // Unlike the try-wrapped methods, this and the overview queries let database exceptions
        // reach the caller.
        return await Context.TblBpmnDiagrams.Where(diagram => diagram.ProjectId == projectId).CountAsync();
    }
    public async Task<OverviewModelCounts> GetCountsByProjectsAsync(ICollection<Guid> projectIds)
    {
        // A null or empty set returns zero counts without a database round trip.
        if (projectIds == null || projectIds.Count == 0)
            return new OverviewModelCounts();

        // GroupBy on a constant folds every matching row into one group, so the total, Draft and
        // Published counts come back from a single query. When no row matches there is no group at
        // all, and FirstOrDefaultAsync yields null.
        var counts = await Context.TblBpmnDiagrams
            .Where(diagram => projectIds.Contains(diagram.ProjectId))
            .GroupBy(_ => 1)
            .Select(group => new
            {
                Total = group.Count(),
                Draft = group.Count(diagram => diagram.LifecycleState == "Draft"),
                Published = group.Count(diagram => diagram.LifecycleState == "Published")
            })
            .FirstOrDefaultAsync();

        // The null case means no diagram matched the given projects, so every count stays at its
        // default instead of failing.
        return counts == null
            ? new OverviewModelCounts()
            : new OverviewModelCounts
            {
                TotalModels = counts.Total,
                DraftModels = counts.Draft,
                PublishedModels = counts.Published
            };
    }
    public async Task<OverviewModelRow[]> GetRecentByProjectsWithProjectAsync(
        ICollection<Guid> projectIds,
        int take)
    {
        // A null or empty id set, or a non-positive take, returns an empty array without querying.
        if (projectIds == null || projectIds.Count == 0 || take <= 0)
            return Array.Empty<OverviewModelRow>();

        // An inner join drops any diagram whose ProjectId has no matching project row, so these
        // lists can hold fewer rows than the counts report.
        return await Context.TblBpmnDiagrams
            .Join(
                Context.TblProjects,
                bpmnDiagram => bpmnDiagram.ProjectId,
                project => project.ProjectId,
                (bpmnDiagram, project) => new
                {
                    tbl_bpmn_diagram = bpmnDiagram,
                    tbl_project = project
                })
            .Where(all =>
                projectIds.Contains(all.tbl_bpmn_diagram.ProjectId))
            .OrderByDescending(all =>
                all.tbl_bpmn_diagram.DateModified ??
                all.tbl_bpmn_diagram.CreatedAt)
            .Select(all => new OverviewModelRow
            {
                BpmnDiagramId = all.tbl_bpmn_diagram.BpmnDiagramId,
                ProjectId = all.tbl_bpmn_diagram.ProjectId,
                ProjectName = all.tbl_project.Name,
                Name = all.tbl_bpmn_diagram.Name,
                LifecycleState = all.tbl_bpmn_diagram.LifecycleState,
                ActivityDate =
                    all.tbl_bpmn_diagram.DateModified ??
                    all.tbl_bpmn_diagram.CreatedAt
            })
            .Take(take)
            .ToArrayAsync();
    }
    public async Task<OverviewModelRow[]> GetDraftsByProjectsAsync(
        ICollection<Guid> projectIds,
        int take)
    {
        if (projectIds == null || projectIds.Count == 0 || take <= 0)
            return Array.Empty<OverviewModelRow>();

        return await Context.TblBpmnDiagrams
            .Join(
                Context.TblProjects,
                bpmnDiagram => bpmnDiagram.ProjectId,
                project => project.ProjectId,
                (bpmnDiagram, project) => new
                {
                    tbl_bpmn_diagram = bpmnDiagram,
                    tbl_project = project
                })
            .Where(all =>
                projectIds.Contains(all.tbl_bpmn_diagram.ProjectId) &&
                all.tbl_bpmn_diagram.LifecycleState == "Draft")
            .OrderByDescending(all =>
                all.tbl_bpmn_diagram.DateModified ??
                all.tbl_bpmn_diagram.CreatedAt)
            .Select(all => new OverviewModelRow
            {
                BpmnDiagramId = all.tbl_bpmn_diagram.BpmnDiagramId,
                ProjectId = all.tbl_bpmn_diagram.ProjectId,
                ProjectName = all.tbl_project.Name,
                Name = all.tbl_bpmn_diagram.Name,
                LifecycleState = all.tbl_bpmn_diagram.LifecycleState,
                ActivityDate =
                    all.tbl_bpmn_diagram.DateModified ??
                    all.tbl_bpmn_diagram.CreatedAt
            })
            .Take(take)
            .ToArrayAsync();
    }
    public async Task<OverviewModelRow[]> GetPublishedByProjectsWithProjectAsync(
        ICollection<Guid> projectIds,
        int take)
    {
        if (projectIds == null || projectIds.Count == 0 || take <= 0)
            return Array.Empty<OverviewModelRow>();

        return await Context.TblBpmnDiagrams
            .Join(
                Context.TblProjects,
                bpmnDiagram => bpmnDiagram.ProjectId,
                project => project.ProjectId,
                (bpmnDiagram, project) => new
                {
                    tbl_bpmn_diagram = bpmnDiagram,
                    tbl_project = project
                })
            .Where(all =>
                projectIds.Contains(all.tbl_bpmn_diagram.ProjectId) &&
                all.tbl_bpmn_diagram.LifecycleState == "Published")
            .OrderByDescending(all =>
                all.tbl_bpmn_diagram.PublishedAt ??
                all.tbl_bpmn_diagram.CreatedAt)
            .Select(all => new OverviewModelRow
            {
                BpmnDiagramId = all.tbl_bpmn_diagram.BpmnDiagramId,
                ProjectId = all.tbl_bpmn_diagram.ProjectId,
                ProjectName = all.tbl_project.Name,
                Name = all.tbl_bpmn_diagram.Name,
                LifecycleState = all.tbl_bpmn_diagram.LifecycleState,
                ActivityDate =
                    all.tbl_bpmn_diagram.PublishedAt ??
                    all.tbl_bpmn_diagram.CreatedAt
            })
            .Take(take)
            .ToArrayAsync();
    }

    /// <summary>Lists all BPMN diagrams attached to a project, ordered by most recently modified.</summary>
    /// <param name="projectId">The project Guid.</param>
    /// <param name="tenantId">The tenant identifier (user's effective tenant). Used for tenant-isolation filtering.</param>
    public async Task<List<TblBpmnDiagram>> ListByProjectAsync(Guid projectId, Guid tenantId)
    {
        try
        {
            return await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.ProjectId == projectId && tbl_bpmn_diagram.TenantId == tenantId)
                .OrderByDescending(tbl_bpmn_diagram => tbl_bpmn_diagram.DateModified ?? tbl_bpmn_diagram.CreatedAt).ToListAsync();
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return new List<TblBpmnDiagram>();
        }
    }

    /// <summary>Loads a single diagram by id, scoped to a tenant.</summary>
    public async Task<TblBpmnDiagram> GetAsync(Guid bpmnDiagramId, Guid tenantId)
    {
        try
        {
            // Filtering on the tenant as well as the id means a diagram id from another tenant
            // returns null, just as an unknown id does.
            return await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId && tbl_bpmn_diagram.TenantId == tenantId).FirstOrDefaultAsync();
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            // A null return covers both "not found" and a failed query. The log entry is the only
            // way to tell them apart.
            return null;
        }
    }

    /// <summary>
    /// Creates a diagram header + its first frozen revision (<paramref name="initialBpmnXml"/>)
    /// in a single atomic operation. Use this for EVERY creation path —
    /// the model always carries at least one frozen revision from day
    /// one, never a header without rows.
    /// </summary>
    /// <remarks>
    /// The caller is responsible for:
    /// <list type="bullet">
    ///   <item><description>populating <see cref="TblBpmnDiagram.ProjectId"/> and <see cref="TblBpmnDiagram.TenantId"/>;</description></item>
    ///   <item><description>populating <see cref="TblBpmnDiagram.Name"/> and <see cref="TblBpmnDiagram.Description"/>;</description></item>
    ///   <item><description>setting <see cref="TblBpmnDiagram.LifecycleState"/> to the desired initial state (for example Draft).</description></item>
    /// </list>
    /// The repository is responsible for:
    /// <list type="bullet">
    ///   <item><description>generating the new <see cref="TblBpmnDiagram.BpmnDiagramId"/> if the caller did not set one;</description></item>
    ///   <item><description>setting <see cref="TblBpmnDiagram.CreatedAt"/> if the caller did not set it;</description></item>
    ///   <item><description>setting <see cref="TblBpmnDiagram.CurrentRevisionNumber"/> = 1;</description></item>
    ///   <item><description>inserting the initial <see cref="TblBpmnDiagramRevision"/> row.</description></item>
    /// </list>
    /// </remarks>
    /// <param name="diagram">The diagram header to insert. The repository may mutate the passed-in reference (id / createdAt / revision pointer) for the caller's convenience.</param>
    /// <param name="initialBpmnXml">BPMN-2.0 XML that becomes revision 1.</param>
    /// <param name="createdByUserId">User who created the diagram. Stored on the revision row.</param>
    /// <returns>The persisted diagram, or null on failure.</returns>
    public async Task<TblBpmnDiagram> CreateWithInitialRevisionAsync(
        TblBpmnDiagram diagram,
        string initialBpmnXml,
        Guid? createdByUserId)
    {
        // These argument checks run outside the try block. A null diagram or an empty ProjectId
        // surfaces as an exception to the caller rather than as a null return.
        ArgumentNullException.ThrowIfNull(diagram);

        if (diagram.ProjectId == Guid.Empty)
        {
            throw new ArgumentException("A BPMN diagram must belong to a project (ProjectId is empty).", nameof(diagram));
        }

        if (diagram.BpmnDiagramId == Guid.Empty)
        {
            diagram.BpmnDiagramId = Guid.NewGuid();
        }

        // default(DateTime) marks a CreatedAt the caller did not set. Any other value the caller
        // supplied is kept.
        if (diagram.CreatedAt == default)
        {
            diagram.CreatedAt = DateTime.UtcNow;
        }

        // This always overwrites CurrentRevisionNumber with 1, whatever the caller passed, so the
        // header matches the single revision row inserted below.
        diagram.CurrentRevisionNumber = 1;

        var revision = new TblBpmnDiagramRevision
        {
            BpmnRevisionId = Guid.NewGuid(),
            BpmnDiagramId = diagram.BpmnDiagramId,
            RevisionNumber = 1,
            BpmnXml = initialBpmnXml,
            Comment = "Initial revision",
            CreatedAt = DateTime.UtcNow,
            CreatedByUserId = createdByUserId
        };

        try
        {
            // The header and its first revision are both only tracked until the single
            // SaveChangesAsync. Entity Framework Core writes them in one transaction, so either
            // both rows persist or neither does.
            await Context.TblBpmnDiagrams.AddAsync(diagram);
            await Context.TblBpmnDiagramRevisions.AddAsync(revision);
            await Context.SaveChangesAsync();
            return diagram;
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return null;
        }
    }

    /// <summary>
    /// Updates the renameable metadata on a diagram (name, description,
    /// lifecycle state). Does NOT mutate revisions — to change content,
    /// append a new revision and update the diagram's
    /// <see cref="TblBpmnDiagram.CurrentRevisionNumber"/> separately.
    /// </summary>
    /// <param name="bpmnDiagramId">Target diagram.</param>
    /// <param name="tenantId">Tenant for isolation.</param>
    /// <param name="name">New name. Pass null for no change.</param>
    /// <param name="description">New description. Pass null for no change.</param>
    /// <param name="lifecycleState">New lifecycle state. Pass null for no change.</param>
    /// <param name="modifiedByUserId">User performing the edit.</param>
    /// <param name="submittedForReviewAt">Pass a value to set the override-email fire time; null leaves the existing value.</param>
    /// <param name="publishedAt">Pass a value to set the distribution-surface visibility start time; null leaves the existing value.</param>
    /// <param name="clearSubmittedForReviewAt">Set true to explicitly null-out the submitted-for-review timestamp (backs off a pending override email).</param>
    /// <param name="clearPublishedAt">Set true to explicitly null-out the published-at timestamp.</param>
    /// <returns>True on success; false when the diagram is not found or the call fails.</returns>
    public async Task<bool> UpdateMetadataAsync(
        Guid bpmnDiagramId,
        Guid tenantId,
        string name,
        string description,
        string lifecycleState,
        Guid? modifiedByUserId,
        DateTime? submittedForReviewAt = null,
        DateTime? publishedAt = null,
        bool clearSubmittedForReviewAt = false,
        bool clearPublishedAt = false)
    {
        try
        {
            var existing = await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId && tbl_bpmn_diagram.TenantId == tenantId).FirstOrDefaultAsync();
            // A missing diagram, or one that belongs to another tenant, returns false without any
            // write.
            if (existing == null)
            {
                return false;
            }

            if (name != null) { existing.Name = name; }
            if (description != null) { existing.Description = description; }
            // The state string is stored as given, with no transition check. PublishAsync and
            // UnpublishAsync are the checked paths for Draft and Published.
            if (lifecycleState != null) { existing.LifecycleState = lifecycleState; }
            // The modifier and DateModified are written on every successful call, even when name,
            // description and lifecycleState are all null. Any call therefore moves the diagram to
            // the top of the "most recently modified" orderings.
            existing.ModifiedByUserId = modifiedByUserId;
            existing.DateModified = DateTime.UtcNow;

            if (submittedForReviewAt.HasValue) { existing.SubmittedForReviewAt = submittedForReviewAt; }
            // The clear flag is applied after the set value, so when a caller passes both
            // submittedForReviewAt and clearSubmittedForReviewAt the timestamp ends up null.
            if (clearSubmittedForReviewAt) { existing.SubmittedForReviewAt = null; }
            if (publishedAt.HasValue) { existing.PublishedAt = publishedAt; }
            // As above, clearPublishedAt wins over publishedAt when both are given.
            if (clearPublishedAt) { existing.PublishedAt = null; }

            await Context.SaveChangesAsync();
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return false;
        }
    }

    /// <summary>Hard-deletes the diagram and (via cascade) all of its revisions.</summary>
    public async Task<bool> DeleteAsync(Guid bpmnDiagramId, Guid tenantId)
    {
        try
        {
            var existing = await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId && tbl_bpmn_diagram.TenantId == tenantId).FirstOrDefaultAsync();
            if (existing == null)
            {
                return false;
            }

            // Only the header is removed here. Revision rows go with it only if the database
            // relationship deletes them.
            Context.TblBpmnDiagrams.Remove(existing);
            await Context.SaveChangesAsync();
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return false;
        }
    }

    /// <summary>
    /// Convenience: marks the diagram Published by setting
    /// <see cref="TblBpmnDiagram.LifecycleState"/> = Published and
    /// stamping <see cref="TblBpmnDiagram.PublishedAt"/>. Only a diagram
    /// currently in Draft can be published.
    /// </summary>
    public async Task<bool> PublishAsync(Guid bpmnDiagramId, Guid tenantId, Guid? actorUserId)
    {
        try
        {
            var diagram = await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId && tbl_bpmn_diagram.TenantId == tenantId).FirstOrDefaultAsync();
            if (diagram == null)
            {
                return false;
            }

            // Since v2.5.2, only Draft → Published. Unpublish
            // (Published → Draft) returns the model to its working
            // state; re-publish stamps a fresh PublishedAt. Other
            // transitions (Archived, Submitted) are out of scope for
            // v1.1 and reject explicitly so callers route them to
            // their dedicated paths.
            var previousState = diagram.LifecycleState;
            // Only the exact string "Draft" passes. Any other state, including null or a different
            // casing, is logged and reported as false, the same result as a missing diagram.
            if (previousState != "Draft")
            {
                Log.Warning("BpmnDiagramRepository.PublishAsync: diagram {BpmnDiagramId} in tenant {TenantId} is in state '{LifecycleState}' and cannot be published.", bpmnDiagramId, tenantId, previousState);
                return false;
            }

            diagram.LifecycleState = "Published";
            // Each publish stamps a new PublishedAt. Unpublishing clears it, so a re-published
            // diagram sorts by its latest publish time.
            diagram.PublishedAt = DateTime.UtcNow;
            diagram.DateModified = DateTime.UtcNow;
            diagram.ModifiedByUserId = actorUserId;

            await Context.SaveChangesAsync();
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return false;
        }
    }

    /// <summary>
    /// Convenience: flips a Published diagram back to Draft, clearing
    /// <see cref="TblBpmnDiagram.PublishedAt"/>. The user-facing "Unpublish"
    /// action (v1.1) — the picker checkmark disappears from
    /// that model and Model Overview hides it from the quality rollup,
    /// while the row itself stays in the catalog as an editable Draft.
    /// </summary>
    /// <remarks>
    /// Returns false when the diagram is missing or is not currently
    /// Published.
    /// </remarks>
    public async Task<bool> UnpublishAsync(Guid bpmnDiagramId, Guid tenantId, Guid? actorUserId)
    {
        try
        {
            var diagram = await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId && tbl_bpmn_diagram.TenantId == tenantId).FirstOrDefaultAsync();
            if (diagram == null)
            {
                return false;
            }

            var previousState = diagram.LifecycleState;
            // Only an exact "Published" state can be withdrawn. Every other state returns false
            // without changing the row.
            if (previousState != "Published")
            {
                Log.Warning("BpmnDiagramRepository.UnpublishAsync: diagram {BpmnDiagramId} in tenant {TenantId} is in state '{LifecycleState}' and cannot be unpublished.", bpmnDiagramId, tenantId, previousState);
                return false;
            }

            diagram.LifecycleState = "Draft";
            // Clearing PublishedAt here means the published listings never see a stale publish
            // time for a row that is back in Draft.
            diagram.PublishedAt = null;
            diagram.DateModified = DateTime.UtcNow;
            diagram.ModifiedByUserId = actorUserId;

            await Context.SaveChangesAsync();
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return false;
        }
    }

    /// <summary>Returns true when the diagram exists, belongs to the tenant, and is currently Published.</summary>
    public async Task<bool> IsPublishedAsync(Guid bpmnDiagramId, Guid tenantId)
    {
        try
        {
            // Only the state column is read, not the whole row.
            var lifecycleState = await Context.TblBpmnDiagrams
                .Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId && tbl_bpmn_diagram.TenantId == tenantId)
                .Select(tbl_bpmn_diagram => tbl_bpmn_diagram.LifecycleState).FirstOrDefaultAsync();

            // A missing row gives a null state, so unknown ids and other tenants' diagrams report
            // false.
            return lifecycleState == "Published";
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return false;
        }
    }

    /// <summary>
    /// Duplicates an existing diagram — creates a new model whose
    /// current revision's XML is a copy of the source's current
    /// revision's XML. The duplicate is a fresh working-draft model
    /// (LifecycleState = Draft, OwnerUserId = new user,
    /// CurrentRevisionNumber = 1) with a fresh UUID and its own
    /// revision-1 row — entirely independent of the source, so editing
    /// the duplicate never bumps the source's revision and vice versa.
    /// </summary>
    /// <remarks>
    /// Used by the duplicate path. The new name is
    /// "&lt;source&gt; (Copy)".
    /// </remarks>
    /// <param name="sourceBpmnDiagramId">Diagram to duplicate.</param>
    /// <param name="tenantId">Tenant for isolation; the copy is created in the caller's tenant.</param>
    /// <param name="projectId">Target project.</param>
    /// <param name="createdByUserId">User performing the duplicate; OwnerUserId on the copy.</param>
    /// <returns>The persisted copy, or null on failure.</returns>
    public async Task<TblBpmnDiagram> DuplicateAsync(
        Guid sourceBpmnDiagramId,
        Guid tenantId,
        Guid projectId,
        Guid? createdByUserId)
    {
        try
        {
            var source = await Context.TblBpmnDiagrams.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == sourceBpmnDiagramId && tbl_bpmn_diagram.TenantId == tenantId).FirstOrDefaultAsync();
            if (source == null)
            {
                return null;
            }

            // The copy takes the revision with the highest RevisionNumber for the source, not a
            // row looked up by the source's CurrentRevisionNumber. The revision query is filtered
            // by diagram id only, because the source has already been checked against the tenant.
            var sourceRevision = await Context.TblBpmnDiagramRevisions.Where(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.BpmnDiagramId == sourceBpmnDiagramId).OrderByDescending(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.RevisionNumber).FirstOrDefaultAsync();

            // Only name, description and the revision XML carry over. Publish and review
            // timestamps stay unset, so the copy starts as a plain Draft. The project comes from
            // the caller and can differ from the source's project.
            var copied = new TblBpmnDiagram
            {
                BpmnDiagramId = Guid.NewGuid(),
                TenantId = tenantId,
                ProjectId = projectId,
                Name = source.Name + " (Copy)",
                Description = source.Description,
                LifecycleState = "Draft",
                OwnerUserId = createdByUserId,
                CreatedAt = DateTime.UtcNow,
                CreatedByUserId = createdByUserId,
                CurrentRevisionNumber = 1
            };

            var copiedRevision = new TblBpmnDiagramRevision
            {
                BpmnRevisionId = Guid.NewGuid(),
                BpmnDiagramId = copied.BpmnDiagramId,
                RevisionNumber = 1,
                BpmnXml = sourceRevision?.BpmnXml ?? string.Empty,
                Comment = "Copied from '" + source.Name + "'",
                CreatedAt = DateTime.UtcNow,
                CreatedByUserId = createdByUserId
            };

            await Context.TblBpmnDiagrams.AddAsync(copied);
            await Context.TblBpmnDiagramRevisions.AddAsync(copiedRevision);
            await Context.SaveChangesAsync();

            return copied;
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return null;
        }
    }
    /// <summary>
    /// Lists the tenant's Published diagrams with their project names, newest publish first.
    /// Diagrams without a matching project row are left out by the join.
    /// </summary>
    public async Task<List<PublishedDiagramEntry>> ListPublishedByTenantAsync(Guid tenantId)
    {
        try
        {
            return await Context.TblBpmnDiagrams
                .Join(
                    Context.TblProjects,
                    bpmnDiagram => bpmnDiagram.ProjectId,
                    project => project.ProjectId,
                    (bpmnDiagram, project) => new
                    {
                        tbl_bpmn_diagram = bpmnDiagram,
                        tbl_project = project
                    })
                .Where(all =>
                    all.tbl_bpmn_diagram.TenantId == tenantId &&
                    all.tbl_bpmn_diagram.LifecycleState == "Published")
                .OrderByDescending(all => all.tbl_bpmn_diagram.PublishedAt)
                .Select(all => new PublishedDiagramEntry
                {
                    BpmnDiagramId = all.tbl_bpmn_diagram.BpmnDiagramId,
                    ProjectId = all.tbl_bpmn_diagram.ProjectId,
                    ProjectName = all.tbl_project.Name,
                    Name = all.tbl_bpmn_diagram.Name,
                    Description = all.tbl_bpmn_diagram.Description,
                    CurrentRevisionNumber = all.tbl_bpmn_diagram.CurrentRevisionNumber,
                    OwnerUserId = all.tbl_bpmn_diagram.OwnerUserId,
                    PublishedAt = all.tbl_bpmn_diagram.PublishedAt,
                    CreatedAt = all.tbl_bpmn_diagram.CreatedAt
                })
                .ToListAsync();
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            // On error this logs and returns an empty list.
            return new List<PublishedDiagramEntry>();
        }
    }
    /// <summary>
    /// Returns ids of diagrams in the project and tenant that have at least one investigation
    /// output row.
    /// </summary>
    public async Task<HashSet<Guid>> GetAiBuiltDiagramIdsAsync(Guid projectId, Guid tenantId)
    {
        try
        {
            var diagramIds = await Context.TblBpmnAiInvestigationOutputs
                .Join(
                    Context.TblBpmnDiagrams,
                    aiInvestigationOutput => aiInvestigationOutput.BpmnDiagramId,
                    diagram => diagram.BpmnDiagramId,
                    (aiInvestigationOutput, diagram) => new
                    {
                        tbl_bpmn_ai_investigation_output = aiInvestigationOutput,
                        tbl_bpmn_diagram = diagram
                    })
                .Where(all =>
                    all.tbl_bpmn_diagram.ProjectId == projectId &&
                    all.tbl_bpmn_diagram.TenantId == tenantId)
                .Select(all => all.tbl_bpmn_ai_investigation_output.BpmnDiagramId)
                .Distinct()
                .ToListAsync();

            return diagramIds.ToHashSet();
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            // On failure the set is empty, which callers cannot tell apart from "no diagrams came
            // from investigations".
            return new HashSet<Guid>();
        }
    }
}
