using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Repositories;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public partial class ProjectRepository : RepositoryPermissioned<TblProject>
    {
        /// <summary>
        /// Find the project by dashboard GUID.
        /// </summary>
        /// <param name="dashboardId">The unique ID of the dashboard object.</param>
        /// <returns>The project that this dashboard belongs to.</returns>
        public TblProject? FindByDashboard(Guid dashboardId)
        {
            var dashboard = Context.TblDashboards
                .Include(x => x.Project)
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .FirstOrDefault(x => x.DashboardId == dashboardId);

            // Null both when no dashboard matches and when the dashboard has no project.
            return dashboard?.Project;
        }

        /// <summary>
        /// Find the project by investigation GUID.
        /// </summary>
        /// <param name="investigationId">The unique ID of the investigation object.</param>
        /// <returns>The project that this investigation belongs to.</returns>
        public TblProject? FindByInvestigation(Guid investigationId)
        {
            var investigation = Context.TblInvestigations
                .Include(x => x.Project)
                    .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .FirstOrDefault(x => x.InvestigationId == investigationId);
            return investigation?.Project;
        }

        /// <summary>
        /// Find the project by AI investigation GUID.
        /// </summary>
        /// <param name="aiInvestigationId">The unique ID of the AI investigation object.</param>
        /// <returns>The project that this AI investigation belongs to.</returns>
        public TblProject? FindByAiInvestigation(Guid aiInvestigationId)
        {
            var aiInvestigation = Context.TblAiInvestigations
                .Include(x => x.Project)
                .FirstOrDefault(x => x.AiInvestigationId == aiInvestigationId);
            return aiInvestigation?.Project;
        }


        /// <summary>
        /// Update the thumbnail value for the Project record.  This must be the URL to the thumbnail.
        /// </summary>
        /// <param name="projectId">The Project GUID we are updating.</param>
        /// <param name="thumbnail">The URL of the thumbnail.</param>
        public async Task UpdateThumbnail(Guid projectId, string thumbnail)
        {
            // Throws before any query runs if no permissions are set on this repository.
            ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));

            var existingProject = Context.TblProjects.FirstOrDefault(p => p.ProjectId == projectId);
            // An unknown projectId throws here instead of returning silently.
            ArgumentNullException.ThrowIfNull(existingProject, nameof(existingProject));

            existingProject.Thumbnail = thumbnail;

            Context.TblProjects.Update(existingProject);
            await Context.SaveChangesAsync();
        }


        /// <summary>
        /// Returns the name unchanged if the tenant has no project with that name. The check and
        /// any later insert are separate steps, so a concurrent insert can still produce a
        /// duplicate.
        /// </summary>
        public string GetUniqueProjectName(Guid tenantId, string projectName)
        {
            var newProjectName = projectName;
            // Starts at 1 so that the first suffix produced is 2.
            var nameCount = 1;
            // Each pass queries the database once; the loop ends at the first name no project in
            // this tenant uses. With "Sales", "Sales 2" and "Sales 3" taken, it tries "Sales 2",
            // then "Sales 3", and returns "Sales 4".
            while (Context.TblProjects.Any(p => p.TenantId == tenantId && p.Name == newProjectName))
            {
                nameCount++;
                // Always appends to the original name, so the result is "Sales 3" and not "Sales 2
                // 3". Numbering starts at 2, and the bare name counts as the first.
                newProjectName = $"{projectName} {nameCount}";
            }

            return newProjectName;
        }



        /// <summary>
        /// Get the project that this investigation belongs to.
        /// </summary>
        /// <param name="investigationId">The unique ID of the investigation.</param>
        /// <returns>A project object or null if it investigation or project is not found..</returns>
        public TblProject? GetProjectFromInvestigation(Guid investigationId)
        {
            // Joins on ProjectId instead of loading the investigation, so only the project row is
            // returned. Returns null if either the investigation or its project is missing.
            return Context.TblInvestigations.Join(
                    Context.TblProjects,
                    investigation => investigation.ProjectId,
                    project => project.ProjectId,
                    (investigation, project) => new
                    {
                        investigation,
                        project
                    })
                .Where(joined => joined.investigation.InvestigationId == investigationId)
                .Select(joined => joined.project)
                .FirstOrDefault();
        }

        /// <summary>
        /// Get the project of the enrichment, or null if the enrichment or its project is not found.
        /// </summary>
        public TblProject? GetProjectFromEnrichment(Guid enrichmentId)
        {
            return Context.TblEnrichments
                .Where(enrichment => enrichment.EnrichmentId == enrichmentId)
                .Join(Context.TblProjects, enrichment => enrichment.ProjectId, project => (Guid?)project.ProjectId, (enrichment, project) => project)
                .FirstOrDefault();
        }

        /// <summary>
        /// Find the project of the enrichment that the enrichment notebook belongs to.
        /// </summary>
        public TblProject? FindByEnrichmentNotebook(Guid enrichmentNotebookId)
        {
            var enrichmentId = Context.TblEnrichmentNotebooks
                .Where(notebook => notebook.EnrichmentNotebookId == enrichmentNotebookId)
                .Select(notebook => (Guid?)notebook.EnrichmentId)
                .FirstOrDefault();
            return enrichmentId == null ? null : GetProjectFromEnrichment(enrichmentId.Value);
        }
    }
}
