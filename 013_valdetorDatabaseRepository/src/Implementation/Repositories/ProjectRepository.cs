using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Repository class for the TblProject class
/// </summary>
public partial class ProjectRepository : RepositoryPermissioned<TblProject>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ProjectRepository"/> class.
	/// </summary>
	/// <param name="context">The context.</param>
	/// <param name="permissions"></param>
	public ProjectRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
	{
	}

	/// <summary>
	/// Gets the projects including permission data.
	/// </summary>
	/// <value>
	/// The projects with permission.
	/// </value>
	private IQueryable<TblProject> ProjectsWithPermissionIncludes =>
		Context.TblProjects.Include(d => d.CreatedByNavigation)
			.Include(d => d.ModifiedByNavigation)
			.Include(d => d.TblProjectPermissions.Where(p => !p.User.Disabled))
			.ThenInclude(p => p.User);
	/// <summary>
	/// Gets the projects including permission data.
	/// </summary>
	/// <value>
	/// The projects with permission.
	/// </value>
	private IQueryable<TblProject> ProjectsWithInvestigationIncludes =>
		Context.TblProjects.Include(d => d.CreatedByNavigation)
			.Include(d => d.ModifiedByNavigation)
			.Include(d => d.TblDatasets)
			.Include(d => d.TblInvestigations)
			.Include(d => d.TblProjectPermissions.Where(p => !p.User.Disabled))
			.ThenInclude(p => p.User);

	/// <summary>
	/// Gets all the project in a tenant
	/// </summary>
	/// <param name="tenantId"></param>
	/// <returns></returns>
	public TblProject[] GetTenantProjects(Guid tenantId)
	{
		try
		{
			// The permission include drops rows whose user is disabled, so TblProjectPermissions
			// on the results can be a subset of the stored rows.
			return ProjectsWithPermissionIncludes.Where(project => project.TenantId == tenantId).ToArray();
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// Gets the projects in the tenant that the user has permission to view.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public IEnumerable<TblProject> GetMyTenantProjects(Guid tenantId)
	{
		try
		{
			// Throws when Permissions is null. The project filter below compares permission rows
			// against this user id.
			ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId, "Permissions?.ValdetorUserId");

			return ProjectsWithPermissionIncludes.
				Where(project => project.TenantId == tenantId &&
								project.TblProjectPermissions.Any(p => p.UserId == Permissions.ValdetorUserId)).ToArray();
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// Gets the projects in the tenant that the user has permission to view.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public async Task<IEnumerable<TblProject>> GetMyTenantProjectsAsync(Guid tenantId)
	{
		try
		{
			ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId, "Permissions?.ValdetorUserId");

			return await ProjectsWithPermissionIncludes.
				Where(project => project.TenantId == tenantId &&
								project.TblProjectPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId)).ToArrayAsync();
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// Gets the project names in the tenant that the user has permission to view.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public async Task<TblProject[]> GetMyTenantProjectNamesAsync(Guid tenantId)
	{
		// Only ProjectId and Name are filled in the returned objects. Every other property is left
		// at its default.
		ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId, "Permissions?.ValdetorUserId");

		return await Context.TblProjects.
			Where(project => project.TenantId == tenantId &&
							project.TblProjectPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId)).
			Select(project=> new TblProject()
			{
				ProjectId = project.ProjectId,
				Name = project.Name,
			}).ToArrayAsync();
	}

	/// <summary>
	/// Gets the BPMN project names in the tenant that the user has permission to view.
	/// </summary>
	/// <param name="tenantId"></param>
	/// <returns></returns>
	public async Task<TblProject[]> GetMyTenantBpmnProjectNamesAsync(Guid tenantId)
	{
		// Only ProjectId and Name are filled. The filter requires HasBpmn and a permission row for
		// the current user.
		ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId, "Permissions?.ValdetorUserId");

		return await Context.TblProjects.
			Where(project => project.TenantId == tenantId &&
							 project.HasBpmn &&
							 project.TblProjectPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId)).
			Select(project => new TblProject()
			{
				ProjectId = project.ProjectId,
				Name = project.Name,
			}).ToArrayAsync();
	}

	/// <summary>
	/// Gets the PI project ids the user has access to in a tenant.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns>The PI project ids.</returns>
	public async Task<Guid[]> GetMyTenantPiProjectIdsAsync(Guid tenantId)
	{
		ArgumentNullException.ThrowIfNull(Permissions?.UserAndRoleData, "Permissions?.UserAndRoleData");
		// Role ids 5 and 10 skip the per-user permission check and see every PI project in the
		// tenant. For every other role, any permission row for the user is enough.
		bool isAdmin = Permissions.UserAndRoleData.RoleId == 5 ||
						Permissions.UserAndRoleData.RoleId == 10;

		return await Context.TblProjects.
			Where(project => project.TenantId == tenantId &&
							project.HasPi &&
							(isAdmin ||
							 project.TblProjectPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId))).
			Select(project => project.ProjectId).ToArrayAsync();
	}

	/// <summary>
	/// Gets the PI project ids the current user can manage in a tenant.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns>The manageable PI project ids.</returns>
	public async Task<Guid[]> GetMyManageableTenantPiProjectIdsAsync(Guid tenantId)
	{
		ArgumentNullException.ThrowIfNull(Permissions?.UserAndRoleData, "Permissions?.UserAndRoleData");
		// Role ids 5 and 10 see every PI project. Every other role needs a permission row for this
		// user with IsOwner set, so view-only access is excluded.
		bool isAdmin = Permissions.UserAndRoleData.RoleId == 5 ||
						Permissions.UserAndRoleData.RoleId == 10;

		return await Context.TblProjects.
			Where(project => project.TenantId == tenantId &&
							project.HasPi &&
							(isAdmin ||
							 project.TblProjectPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId && permission.IsOwner))).
			Select(project => project.ProjectId).ToArrayAsync();
	}

	/// <summary>
	/// Users if the current user has permission to view the project.
	/// </summary>
	/// <param name="tenantId"></param>
	/// <param name="projectId"></param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public bool HasProjectPermission(Guid tenantId, Guid projectId)
	{
		try
		{
			ArgumentNullException.ThrowIfNull(Permissions?.UserAndRoleData, "Permissions?.UserAndRoleData");

			// Role ids 5 and 10 only need the project to belong to the tenant. Other users need a
			// permission row on the project.
			if (Permissions.UserAndRoleData.RoleId == 5 ||
				Permissions.UserAndRoleData.RoleId == 10)
				return IsProjectInTenant(tenantId, projectId);

			// This loads all of the user's tenant projects with their includes and then filters in
			// memory.
			return GetMyTenantProjects(tenantId).Any(p => p.ProjectId == projectId);
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// Users if the project Exists in the tenant.
	/// </summary>
	/// <param name="tenantId"></param>
	/// <param name="projectId"></param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public bool IsProjectInTenant(Guid tenantId, Guid projectId)
	{
		return Context.TblProjects.Any(project => project.ProjectId == projectId && project.TenantId == tenantId);
	}

	/// <summary>
	/// Gets the user's projects. If the user has a role of Administrator or GlobalAdministrator then all the project in the tenant are returned.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public async Task<TblProject[]> GetAllTenantProjectsAsync(Guid tenantId)
	{
		try
		{
			ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId, "Permissions?.ValdetorUserId");
			ArgumentNullException.ThrowIfNull(Permissions?.UserAndRoleData, "Permissions?.UserAndRoleData");

			// Role ids 5 and 10 get every project in the tenant. Everyone else gets only projects
			// with a permission row for them.
			if (Permissions.UserAndRoleData.RoleId == 5 ||
				Permissions.UserAndRoleData.RoleId == 10)
				return await ProjectsWithPermissionIncludes.
					Where(project => project.TenantId == tenantId).ToArrayAsync();
			return (await GetMyTenantProjectsAsync(tenantId)).ToArray();
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// Gets the user's BPMN projects. If the user has a role of Administrator or GlobalAdministrator then all BPMN projects in the tenant are returned.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns></returns>
	public async Task<TblProject[]> GetAllTenantBpmnProjectsAsync(Guid tenantId)
	{
		try
		{
			ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId, "Permissions?.ValdetorUserId");
			ArgumentNullException.ThrowIfNull(Permissions?.UserAndRoleData, "Permissions?.UserAndRoleData");

			if (Permissions.UserAndRoleData.RoleId == 5 ||
				Permissions.UserAndRoleData.RoleId == 10)
				return await ProjectsWithPermissionIncludes.
					Where(project => project.TenantId == tenantId && project.HasBpmn).ToArrayAsync();
			// The BPMN filter is applied in memory after the user's projects are loaded, unlike
			// the admin branch above, which filters in the query.
			return (await GetMyTenantProjectsAsync(tenantId)).Where(project => project.HasBpmn).ToArray();
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// Deletes the asynchronous.
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <returns>Task&lt;System.Threading.Tasks.Task&gt;.</returns>
	public async Task DeleteAsync(Guid projectId)
	{
		//delete the datasets
		var project = GetById(projectId);
		// GetById returns null for an unknown id, and then nothing is deleted.
		ArgumentNullException.ThrowIfNull(project, "project");

		// The dataset repository shares this context and permission profile, so its deletes and
		// the project removal below use the same change tracker.
		DatasetRepository datasetRepository = new DatasetRepository(Context, Permissions);

		var datasets = datasetRepository.GetAllDatasetsForProject(projectId);

		foreach (var dataset in datasets)
		{
			await datasetRepository.DeleteDatasetAsync(projectId, dataset.DatasetId);
		}

		// Datasets are removed one at a time first, and the project row is removed only after all
		// of them.
		Context.TblProjects.Remove(project);
		await Context.SaveChangesAsync();

	}

	/// <summary>
	/// Deletes the project using bulk SQL operations for improved performance
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <returns>Task</returns>
	public async Task DeleteProjectBulkAsync(Guid projectId)
	{
		// Set command timeout to 5 minutes for large projects
		var previousTimeout = Context.Database.GetCommandTimeout();
		// The timeout is changed on the shared context, so the finally block must restore it.
		// Otherwise later commands on this context would keep the 5-minute value.
		Context.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

		try
		{
			// Execute with retry strategy for transient failures
			var strategy = Context.Database.CreateExecutionStrategy();
			// The delete runs inside the execution strategy so a transient SQL failure is retried.
			// The interpolated value is sent as a parameter.
			await strategy.ExecuteAsync(async () =>
			{
				// Delete project - cascade will handle all related entities
				await Context.Database.ExecuteSqlInterpolatedAsync($"DELETE FROM [tblProject] WHERE [ProjectGuid] = {projectId}");
			});
		}
		finally
		{
			// Restore previous timeout
			Context.Database.SetCommandTimeout(previousTimeout);
		}
	}

	/// <summary>
	/// Deletes the project one dataset at a time using bulk SQL for each dataset.
	/// More resilient to network timeouts than bulk deletion of the entire project.
	/// Reports progress as a tuple of (current, total, currentDatasetName).
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <param name="progress">Optional progress reporter. Reports (currentDataset, totalDatasets, datasetName).</param>
	/// <returns>Task</returns>
	public async Task DeleteProjectPerDatasetAsync(Guid projectId, IProgress<(int current, int total, string name)> progress)
	{
		// Step 1: Delete child entities one dataset at a time

		// Get all dataset IDs for this project (fast query)
		var datasetIds = await Context.TblDatasets
			.Where(d => d.ProjectId == projectId)
			.Select(d => d.DatasetId)
			.ToListAsync();

		// Try to get dataset names for progress reporting (best effort - don't fail if table doesn't exist)
		Dictionary<Guid, string> datasetNames = new();
		// The names are only for progress text. Any failure here is swallowed and leaves the
		// dictionary empty, and the loop then falls back to the dataset id as the name.
		try
		{
			var datasetInfo = await Context.Database
				.SqlQuery<TblDatasetInfo>($"SELECT [DatasetGuid] as DatasetId, [DatasetName] as Name FROM [tblDataset] WHERE [ProjectId] = {projectId}")
				.ToListAsync();

			foreach (var info in datasetInfo)
			{
				// An empty or null name is replaced by the id, so progress never shows a blank
				// label.
				var name = string.IsNullOrEmpty(info.Name) ? info.DatasetId.ToString() : info.Name;
				datasetNames[info.DatasetId] = name;
			}
		}
		catch
		{
			// Ignore errors getting dataset names - we'll just use IDs
		}

		var totalDatasets = datasetIds.Count;
		var currentDataset = 0;

		// Set statement timeout for individual dataset deletions
		var previousTimeout = Context.Database.GetCommandTimeout();
		// Ten minutes applies to each single-dataset delete, not to the whole loop.
		Context.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));

		try
		{
			var strategy = Context.Database.CreateExecutionStrategy();

			foreach (var datasetId in datasetIds)
			{
				currentDataset++;
				// Datasets missing from the name query are also reported by their id.
				var datasetName = datasetNames.GetValueOrDefault(datasetId, datasetId.ToString());

				// Progress is reported before each delete, so a report of (3, 10, name) means the
				// third dataset is starting, not finished. With no datasets nothing is reported
				// here and only the final report below is sent.
				progress?.Report((currentDataset, totalDatasets, datasetName));

				// Delete children of this dataset with retry strategy for transient failures
				await strategy.ExecuteAsync(async () =>
				{
					// Delete dataset - cascade handles TblCase and other child entities
					await Context.Database.ExecuteSqlInterpolatedAsync($"DELETE FROM [tblDataset] WHERE [DatasetGuid] = {datasetId}");
				});
			}
		}
		finally
		{
			// Restore previous timeout
			Context.Database.SetCommandTimeout(previousTimeout);
		}

		// This report always follows the loop, even when the project has no datasets, giving (0,
		// 0, ...) in that case.
		progress?.Report((totalDatasets, totalDatasets, "Finalizing project deletion"));

		// Step 2: Delete the remaining project
		var strategy2 = Context.Database.CreateExecutionStrategy();
		await strategy2.ExecuteAsync(async () =>
		{
			// Delete project - cascade handles remaining child entities
			await Context.Database.ExecuteSqlInterpolatedAsync($"DELETE FROM [tblProject] WHERE [ProjectGuid] = {projectId}");
		});
	}

	private class TblDatasetInfo
	{
		public Guid DatasetId { get; set; }
		public string? Name { get; set; }
	}

	/// <summary>
	/// Gets a tenant projects using the tenant name.
	/// </summary>
	/// <param name="tenantName"></param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public TblProject[] GetTenantProjects(string tenantName)
	{
		try
		{
			// Only the argument is lower-cased. A stored tenant name matches only if its database
			// comparison equals the lower-cased value.
			return Context.TblProjects.Where(project => project.Tenant.Name == tenantName.ToLowerInvariant()).ToArray();
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// Checks whether a project with the same name exists in the tenant.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <param name="name">The name.</param>
	/// <returns>True if the name is already used.</returns>
	public bool HasDuplicateName(Guid tenantId, string name)
	{
		ArgumentNullException.ThrowIfNull(Permissions, "Permissions");

		// This is an exact equality test in the query. Whether case is ignored depends on the
		// database collation.
		return Context.TblProjects.Any(p => p.TenantId == tenantId && p.Name == name);
	}

	/// <summary>
	/// Adds the project with permissions.
	/// </summary>
	/// <param name="tblProject">The tbl project.</param>
	/// <returns>TblProject.</returns>
	public TblProject AddProject(TblProject tblProject)
	{
		ArgumentNullException.ThrowIfNull(Permissions, "Permissions");

		// An empty user id is stored as no creator. No owner permission is added in that case, so
		// the new project is visible only through the admin-role paths.
		Guid? createdBy = Permissions.ValdetorUserId == Guid.Empty ? null : Permissions.ValdetorUserId;
		tblProject.CreatedBy = createdBy;
		tblProject.DateCreated = DateTime.UtcNow;

		Context.TblProjects.Add(tblProject);
		// The project must be saved before AddPermission runs, so the permission row refers to an
		// existing project.
		Context.SaveChanges();

		if (createdBy != null)
		{
			ProjectPermissionRepository projectPermissionRepository = new ProjectPermissionRepository(Context, Permissions);
			// The creator is added with owner set to true, which makes the project manageable by
			// them.
			projectPermissionRepository.AddPermission(tblProject.ProjectId, createdBy.Value, true);
		}

		// The project is re-read through Find after the permission is added. The
		// ArgumentNullException fires only if the row cannot be found.
		var project = GetById(tblProject.ProjectId);
		ArgumentNullException.ThrowIfNull(project, "project");

		return project;
	}

	/// <summary>
	/// Adds the project with permissions.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <param name="name">The name of the project</param>
	/// <param name="description">The description for the project.</param>
	/// <returns>TblProject.</returns>
	public TblProject AddProject(Guid tenantId, string name, string description, string? thumbnail = null, bool hasProcessMining = false, bool hasBpmn = false, bool hasPi = false)
	{
		ArgumentNullException.ThrowIfNull(Permissions, "Permissions");

		// Projects created through this overload always get FormatVersion 2 and a freshly
		// generated id.
		var newProject = new TblProject()
		{
			ProjectId = Guid.NewGuid(),
			TenantId = tenantId,
			Name = name,
			Description = description,
			Thumbnail = thumbnail,
			FormatVersion = 2,
			HasProcessMining = hasProcessMining,
			HasBpmn = hasBpmn,
			HasPi = hasPi
		};

		return AddProject(newProject);
	}

	/// <summary>
	/// Edits the project.
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <param name="name">The name.</param>
	/// <param name="description">The description.</param>
	/// <returns>TblProject.</returns>
	/// <exception cref="Exception"></exception>
	public TblProject EditProject(Guid projectId, string name, string description)
	{
		ArgumentNullException.ThrowIfNull(Permissions, "Permissions");

		var existingProject = Context.TblProjects.FirstOrDefault(p => p.ProjectId == projectId);
		// An unknown project id raises an ArgumentNullException rather than returning null.
		ArgumentNullException.ThrowIfNull(existingProject, "existingProject");

		existingProject.Name = name;
		existingProject.Description = description;

		// Update marks the whole entity as modified, so every column is written back, not just the
		// name and description.
		Context.TblProjects.Update(existingProject);
		Context.SaveChanges();
		return existingProject;
	}

	/// <summary>
	/// Edits the name of the project.
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <param name="name">The new name.</param>
	/// <returns>The modified tbl project.</returns>
	public async Task<TblProject> EditProjectNameAsync(Guid projectId, string name)
	{
		ArgumentNullException.ThrowIfNull(Permissions, "Permissions");

		var existingProject = Context.TblProjects.FirstOrDefault(p => p.ProjectId == projectId);
		ArgumentNullException.ThrowIfNull(existingProject, "existingProject");

		existingProject.Name = name;

		Context.TblProjects.Update(existingProject);
		await Context.SaveChangesAsync();
		return existingProject;
	}

	/// <summary>
	/// Gets the by identifier.
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <returns>TblProject.</returns>
	public TblProject GetById(Guid projectId)
	{
		return Context.TblProjects.Find(projectId);
	}

	/// <summary>
	/// Gets the user count.
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <returns>System.Int32.</returns>
	public int GetUserCount(Guid projectId)
	{
		// Distinct ensures a user with several permission rows on the project is counted once. A
		// project with no rows gives 0.
		return Context.TblProjectPermissions.Where(p => p.ProjectId == projectId)
			.Select(p => p.UserId).Distinct().Count();
	}

	/// <summary>
	/// Gets the by identifier and includes the permissions.
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <returns>TblProject.</returns>
	public async Task<TblProject> GetByIdAndIncludeRelatedAsync(Guid projectId)
	{
		// This returns null when no project matches the id.
		return await ProjectsWithPermissionIncludes.FirstOrDefaultAsync(x => x.ProjectId == projectId);
	}
	/// <summary>
	/// Gets the by identifier and includes the datasets and investigations.
	/// </summary>
	/// <param name="projectId">The project identifier.</param>
	/// <returns>TblProject.</returns>
	public async Task<TblProject> GetProjectToDeleteIncludeRelatedAsync(Guid projectId)
	{
		return await ProjectsWithInvestigationIncludes.FirstOrDefaultAsync(x => x.ProjectId == projectId);
	}
	/// <summary>
	/// Finds the by tenant.
	/// </summary>
	/// <param name="tenantId">The tenant identifier.</param>
	/// <returns>TblProject.</returns>
	public TblProject FindByTenant(Guid tenantId)
	{
		// This returns the first project found for the tenant, or null if the tenant has none. No
		// order is given, so which project comes back is not fixed.
		return Context.TblProjects.FirstOrDefault(p => p.TenantId == tenantId);
	}

	/// <summary>
	/// Finds the project by analysis identifier.
	/// </summary>
	/// <param name="analysisId">The analysis identifier.</param>
	/// <returns>TblProject.</returns>
	public TblProject? FindByAnalysis(Guid analysisId)
	{
		// This returns null when no notebook has the id. The analysis id is matched against
		// NotebookId.
		return Context.TblNotebooks.Include(x => x.Investigation).ThenInclude(p => p.Project)
				   .FirstOrDefault(x => x.NotebookId == analysisId)?.Investigation.Project;
	}
}
