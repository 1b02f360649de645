/*
 * Holds the per-session studio state: current user, role, tenant list, selected tenant and loaded
 * project, plus a cache of projects loaded under the USER role. The user and role must be set
 * before LoadProject, which throws otherwise. Changing tenant reinitialises the database service
 * for the user and rebuilds the name-sorted tenant list before the tenant is picked. SetTenant and
 * LoadProject also stamp the tenant or project on the scoped action log and record a Login or Load
 * action. ReloadUserProject drops a project from the cache and a dataset from memory, then loads
 * the project again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Roles;
using valdetor.Services.Impersonation;
using valdetor.SolutionIO;
using valdetor.Studio.TenantCache;
using valdetor.SuperLogging;

namespace valdetor.Studio.ApplicationState
{
    public class SuperApplicationStateContainer
    {
        private ValdetorDbService DbService { get; }
        private ActionLogScopedService ActionLogScoped { get; }
        public TblUser? CurrentUser { get; private set; }
        public IRoleDefinition<ValdetorRole>? CurrentRole { get; private set; }
        public ValdetorRoleDefinition? OriginalUserRole { get; private set; }

        public List<TblTenant>? UserTenants { get; private set; }
        public ValdetorProject? CurrentProject { get; private set; }
        public TblTenant? CurrentTenant { get; set; }

        // projects of users in the USER role cached for performance 
        private Dictionary<Guid, ValdetorProject>? UserProjectsCache { get; set; } = new Dictionary<Guid, ValdetorProject>();

        public SuperApplicationStateContainer(ValdetorDbService dbService, ActionLogScopedService actionLogScoped)
        {
            DbService = dbService;
            ActionLogScoped = actionLogScoped;
        }
        public void SetCurrentUser(TblUser user)
        {
            CurrentUser = user;
        }

        /// <summary>
        /// CurrentRole and OriginalUserRole each get their own definition built from the same role
        /// record. A later impersonator role therefore replaces only CurrentRole, and
        /// OriginalUserRole keeps the signed-in role.
        /// </summary>
        public void SetCurrentUserRole(TblRole role)
        {
            ArgumentNullException.ThrowIfNull(role, nameof(role));
            CurrentRole = new ValdetorRoleDefinition(role);
            OriginalUserRole = new ValdetorRoleDefinition(role);
        }

        /// <summary>
        /// Only CurrentRole changes here; OriginalUserRole keeps whatever the TblRole overload last
        /// stored.
        /// </summary>
        public void SetCurrentUserRole(ValdetorImpersonatorRoleDefinition role)
        {
            CurrentRole = role;
        }

        /// <summary>
        /// Rebuilds UserTenants from the database permissions, sorted by name. When the permissions
        /// or the tenant list are missing, it yields an empty list rather than null.
        /// </summary>
        public void SetUserTenants()
        {
            // Guard against uninitialized database service
            if (DbService?.Database?.Permissions == null)
            {
                Log.Warning("SetUserTenants called but database permissions not initialized - setting empty tenant list");
                UserTenants = new List<TblTenant>();
                return;
            }

            if (DbService.Database.Permissions.TenantList == null)
            {
                Log.Warning("SetUserTenants: User has no tenant list - setting empty tenant list");
                UserTenants = new List<TblTenant>();
                return;
            }

            var userTenants = DbService!.Database!.Permissions!.TenantList!.OrderBy(x => x.Name).ToList();
            UserTenants = userTenants;
        }

        /// <summary>
        /// Does nothing when no connection string is available. Otherwise it reinitialises the
        /// database service for the user, refreshes the tenant list and selects the tenant with the
        /// matching id, or null if that tenant is not in the refreshed list.
        /// </summary>
        public void UpdateTenant(Guid userId, Guid tenantId)
        {
            var connectionString = DbService?.Database?.GetConnectionString();
            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                DbService?.Init(userId, connectionString);
                SetUserTenants();
                CurrentTenant = UserTenants?.FirstOrDefault(x => x.TenantId == tenantId);
            }
        }

        public void ClearTenant()
        {
            CurrentTenant = null;
        }

        /// <summary>
        /// tblTenant must not be null, because its id and name are read at once; they then tag
        /// later action-log entries.
        /// </summary>
        public void SetTenant(TblTenant tblTenant)
        {
            CurrentTenant = tblTenant;
            ActionLogScoped.TenantId = CurrentTenant.TenantId;
            ActionLogScoped.TenantName = CurrentTenant.Name;
            ActionLogScoped.LogSimpleAction("Login", tblTenant.DisplayName ?? "", "Tenant");
        }


        /// <summary>
        /// Loads the project for the current user and role.
        /// </summary>
        /// <param name="projectId"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<List<FailedInvestigation>> LoadProject(Guid projectId, IProgressReporter? progressReporter = null)
        {
            Log.Debug($"LoadProject: Started");
            // projectId is a Guid, which is a value type, so this check cannot throw; the user and
            // role checks after it can.
            ArgumentNullException.ThrowIfNull(projectId, nameof(projectId));
            ArgumentNullException.ThrowIfNull(CurrentUser, nameof(CurrentUser));
            ArgumentNullException.ThrowIfNull(CurrentRole, nameof(CurrentRole));

            var stopwatch = Stopwatch.StartNew();

            var userId = CurrentUser.UserId;
            var roleName = CurrentRole.GetRoleName();
            ProjectLoadResult? result;
            UserProjectsCache ??= new Dictionary<Guid, ValdetorProject>();

            // Under the USER role, a project loaded once is served from this instance's dictionary
            // without calling ValdetorCache again. Other roles go through ValdetorCache on every
            // call.
            if (CurrentRole.IsCurrentRole("USER"))
            {
                if (!UserProjectsCache.TryGetValue(projectId, out var project))
                {
                    result = await ValdetorCache.GetProjectFromCacheOrLoad(userId, roleName, projectId, true, progressReporter);
                    CurrentProject = result?.Project;
                    if (result != null)
                    {
                        // Only a non-null result is cached, so a failed load is retried on the
                        // next call.
                        UserProjectsCache[projectId] = result.Project;
                    }
                }
                else
                {
                    CurrentProject = project;
                    // A cache hit runs no load, so it reports an empty failure list.
                    result = new ProjectLoadResult { Project = project, FailedInvestigations = new List<FailedInvestigation>() };
                }
            }
            else
            {
                result = await ValdetorCache.GetProjectFromCacheOrLoad(userId, roleName, projectId, true, progressReporter);
                CurrentProject = result?.Project;
            }

            Log.Debug($"ValdetorCache.GetProjectFromCacheOrLoad - {stopwatch.ElapsedMilliseconds} ms");

            // If the load returned null, this throws after CurrentProject has already been set to
            // null.
            ArgumentNullException.ThrowIfNull(CurrentProject, nameof(CurrentProject));

            ActionLogScoped.ProjectId = CurrentProject.ProjectId;
            ActionLogScoped.ProjectName = CurrentProject.ProjectName;
            ActionLogScoped.LogSimpleAction("Load", CurrentProject.ProjectName ?? "", "Project");
            Log.Debug($"LoadProject: End - {stopwatch.ElapsedMilliseconds} ms");

            // Falls back to an empty list, so callers never receive null.
            return result?.FailedInvestigations ?? new List<FailedInvestigation>();
        }

        public void SetProject(ValdetorProject project)
        {
            CurrentProject = project;
        }

        public void ClearProject()
        {
            CurrentProject = null;
        }

        /// <summary>
        /// Clears the cached project and dataset and reloads the project.
        /// </summary>
        public async Task ReloadUserProject(ValdetorProject valdetorProject, Guid datasetId)
        {
            // Removing the entry first makes the LoadProject call below go back through
            // ValdetorCache for the USER role instead of returning the old cached instance.
            UserProjectsCache.Remove(valdetorProject.ProjectId);
            ValdetorCache.RemoveDatasetFromMemory(datasetId);
            // No progress reporter is passed, so this reload publishes no load progress.
            await LoadProject(valdetorProject.ProjectId);
            // This acts on the freshly loaded project, not on the valdetorProject instance passed
            // in.
            CurrentProject?.ReExecuteNotebooksIfTheyUseDataset(datasetId, true);
        }

    }
}
