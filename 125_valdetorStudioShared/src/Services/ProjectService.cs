using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.Storage;
using valdetor.SolutionIO.MCL;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Result of a project operation: Project is set on a successful create or update, and
    /// ErrorMessage only on failure.
    /// </summary>
    public class ProjectOperationResult
    {
        public bool Success { get; set; }
        public TblProject? Project { get; set; }
        public string? ErrorMessage { get; set; }

        public static ProjectOperationResult Ok(TblProject? project = null) => new() { Success = true, Project = project };
        public static ProjectOperationResult Fail(string error) => new() { Success = false, ErrorMessage = error };
    }

    /// <summary>
    /// Service for project management in valdetor Studio: create, rename, delete, members,
    /// thumbnails, and import/export of .mpz project packages (MCL archives).
    /// </summary>
    public class ProjectService
    {
        private readonly ValdetorDbService _dbService;
        private readonly ILogger<ProjectService> _logger;
        private readonly ReportPackageService _reportPackageService;

        public ProjectService(ILogger<ProjectService> logger, ValdetorDbService dbService, ReportPackageService reportPackageService)
        {
            _logger = logger;
            _dbService = dbService;
            _reportPackageService = reportPackageService;
        }

        public void InitializeFullPermissions()
        {
            _dbService.InitFullPermissions(null);
        }

        /// <summary>
        /// True when another project of the tenant already has this name (the project with
        /// excludeProjectId, the one being renamed, does not count).
        /// </summary>
        public bool ProjectNameExists(Guid tenantId, string name, Guid? excludeProjectId = null)
        {
            return _dbService.Database.Projects.GetTenantProjects(tenantId)
                .Any(p => p.ProjectId != excludeProjectId && string.Equals(p.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public ProjectOperationResult CreateProjectWithResult(Guid tenantId, string name, string? description, Guid createdBy)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(name))
                    return ProjectOperationResult.Fail("A valid project name is required.");
                if (ProjectNameExists(tenantId, name))
                    return ProjectOperationResult.Fail($"A project named '{name.Trim()}' already exists.");

                var project = _dbService.Database.Projects.AddProject(tenantId, name.Trim(), description ?? string.Empty, hasProcessMining: true);
                // AddProject makes the database's own user the owner; a service running with full
                // permissions has no user, so the creator is added as owner here.
                if (_dbService.Database.Permissions.ValdetorUserId != createdBy && createdBy != Guid.Empty)
                {
                    _dbService.Database.ProjectPermissions.AddPermission(project.ProjectId, createdBy, true);
                }

                _logger.LogInformation("Created project {ProjectId} ({Name}) in tenant {TenantId}", project.ProjectId, project.Name, tenantId);
                return ProjectOperationResult.Ok(project);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create project {Name}", name);
                return ProjectOperationResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Renames a project and sets its description and thumbnail; a null description or
        /// thumbnail keeps the stored value.
        /// </summary>
        public ProjectOperationResult UpdateProjectWithResult(Guid projectId, string name, string? description = null, string? thumbnail = null, Guid? updatedBy = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(name))
                    return ProjectOperationResult.Fail("A valid project name is required.");

                var existing = _dbService.Database.Projects.GetById(projectId);
                if (existing == null)
                    return ProjectOperationResult.Fail("Project not found.");
                if (ProjectNameExists(existing.TenantId, name, projectId))
                    return ProjectOperationResult.Fail($"A project named '{name.Trim()}' already exists.");

                var project = _dbService.Database.Projects.EditProject(projectId, name.Trim(), description ?? existing.Description);
                if (thumbnail != null)
                {
                    _dbService.Database.Projects.UpdateThumbnail(projectId, thumbnail).GetAwaiter().GetResult();
                    project.Thumbnail = thumbnail;
                }

                _logger.LogInformation("Updated project {ProjectId} by {UserId}", projectId, updatedBy);
                return ProjectOperationResult.Ok(project);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update project {ProjectId}", projectId);
                return ProjectOperationResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the project's rows and its folder in the tenant's storage.
        /// </summary>
        public async Task DeleteProject(TblTenant tenant, Guid projectId)
        {
            ArgumentNullException.ThrowIfNull(tenant, nameof(tenant));

            await _dbService.Database.Projects.DeleteProjectAsync(projectId);
            ValdetorStorageHelper.GetTenantStorage().DeleteDirectoryIfExists(tenant.Name, $"{DatasetStoragePathHelper.ProjectsDirectory}/{projectId}");
            _logger.LogInformation("Deleted project {ProjectId} of tenant {Tenant}", projectId, tenant.Name);
        }

        /// <summary>
        /// Creates a project from a .mpz package file; datasets are trimmed to maxCases (0 = no limit).
        /// </summary>
        public async Task<CreateProjectFromMCLResult> ImportProjectAsync(string packageFilename, Guid tenantId, Guid userId, int maxCases)
        {
            var reader = new MclProjectReader(new ReplaceGuidsList(), _dbService.Database, tenantId, userId, _reportPackageService);
            var result = await reader.CreateProjectFromMCL(packageFilename, maxCases);
            if (!result.Success || result.Project == null)
            {
                _logger.LogError("Failed to import project package {File}: {Error}", packageFilename, result.ErrorMessage);
                return result;
            }

            if (_dbService.Database.Permissions.ValdetorUserId != userId && userId != Guid.Empty)
            {
                await _dbService.Database.ProjectPermissions.AddPermissionAsync(result.Project.ProjectId, userId, true);
            }

            return result;
        }

        /// <summary>
        /// Writes the project, its datasets and report packages to a .mpz package file.
        /// </summary>
        public async Task<ProjectOperationResult> ExportProjectAsync(Guid projectId, string outFilename)
        {
            try
            {
                await new MclProjectWriter(_dbService.Database, _reportPackageService).SaveProject(projectId, outFilename);
                return ProjectOperationResult.Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to export project {ProjectId}", projectId);
                return ProjectOperationResult.Fail(ex.Message);
            }
        }

        public async Task<ProjectOperationResult> AddUserToProjectAsync(Guid projectId, Guid userId, bool isOwner = false)
        {
            try
            {
                await _dbService.Database.ProjectPermissions.AddPermissionAsync(projectId, userId, isOwner);
                return ProjectOperationResult.Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to add user {UserId} to project {ProjectId}", userId, projectId);
                return ProjectOperationResult.Fail(ex.Message);
            }
        }

        public Task RemoveUserFromProjectAsync(Guid projectId, Guid userId)
        {
            _dbService.Database.ProjectPermissions.RemovePermission(projectId, userId);
            return Task.CompletedTask;
        }

        public async Task SetUserAsProjectOwnerAsync(Guid projectId, Guid userId, bool isOwner)
        {
            var permission = (await _dbService.Database.ProjectPermissions.GetPermissionsAsync(projectId))
                .FirstOrDefault(p => p.UserId == userId);
            ArgumentNullException.ThrowIfNull(permission, nameof(permission));

            await _dbService.Database.ProjectPermissions.SetProjectPermissionOwner(permission.ProjectPermissionId, isOwner);
        }

        /// <summary>Stores the thumbnail (a data URL); false if the project cannot be updated.</summary>
        public async Task<bool> UpdateThumbnailAsync(Guid projectId, string thumbnail)
        {
            try
            {
                await _dbService.Database.Projects.UpdateThumbnail(projectId, thumbnail);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update thumbnail of project {ProjectId}", projectId);
                return false;
            }
        }

        public Task<bool> RemoveThumbnailAsync(Guid projectId) => UpdateThumbnailAsync(projectId, null!);
    }
}
