using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Service for managing notebook templates.
/// Handles reading and managing templates stored in TblNotebookTemplate table.
/// </summary>
public class TemplateService
{
    private readonly ValdetorDbService _dbService;
    private readonly ILogger<TemplateService> _logger;

    /// <summary>
    /// Constructor to create the object. Called by the Dependency Injection service.
    /// </summary>
    public TemplateService(ValdetorDbService dbService, ILogger<TemplateService> logger)
    {
        _dbService = dbService;
        _logger = logger;
    }

    /// <summary>
    /// Set the Database Repository to run as a root level user. This is for trusted services that require full access.
    /// </summary>
    public void InitializeFullPermissions()
    {
        _dbService.InitFullPermissions();
    }

    #region Get Templates

    /// <summary>
    /// Gets all global templates.
    /// </summary>
    /// <returns>List of global templates</returns>
    public List<ValdetorGlobalTemplateInfo> GetGlobalTemplates()
    {
        // Each read method below catches every exception, logs it, and returns an empty list or
        // null, so callers never see a database error thrown at them.
        try
        {
            return _dbService.Database.NotebookTemplates.GetAllGlobalTemplateInfo().ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting global templates");
            // An empty list is returned both when there are no global templates and when the query
            // failed; only the log tells the two apart.
            return new List<ValdetorGlobalTemplateInfo>();
        }
    }

    /// <summary>
    /// Gets all templates for a tenant.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <returns>List of notebook templates</returns>
    public List<TblNotebookTemplate> GetTemplatesForTenant(Guid tenantId)
    {
        try
        {
            return _dbService.Database.NotebookTemplates.GetTemplatesForTenant(tenantId).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting templates for tenant {TenantId}", tenantId);
            return new List<TblNotebookTemplate>();
        }
    }

    /// <summary>
    /// Gets templates by category.
    /// </summary>
    /// <param name="category">Template category</param>
    /// <param name="tenantId">Optional tenant ID for tenant-specific templates</param>
    /// <returns>List of templates in the category</returns>
    public List<ValdetorGlobalTemplateInfo> GetTemplatesByCategory(string category, Guid? tenantId = null)
    {
        try
        {
            // A null tenantId is passed straight through to the repository, which decides whether
            // the result includes tenant templates.
            return _dbService.Database.NotebookTemplates.GetTemplatesByCategory(category, tenantId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting templates for category {Category}", category);
            return new List<ValdetorGlobalTemplateInfo>();
        }
    }

    /// <summary>
    /// Gets a single template by ID.
    /// </summary>
    /// <param name="templateId">Template ID</param>
    /// <returns>Template or null if not found</returns>
    public TblNotebookTemplate GetTemplateById(Guid templateId)
    {
        try
        {
            return _dbService.Database.NotebookTemplates.GetTemplateById(templateId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting template {TemplateId}", templateId);
            // A null return means either "not found" or "lookup failed".
            return null;
        }
    }

    /// <summary>
    /// Gets the full template details including MCL text.
    /// </summary>
    /// <param name="templateId">Template ID</param>
    /// <returns>Full template or null if not found</returns>
    public ValdetorGlobalTemplate GetFullTemplate(Guid templateId)
    {
        try
        {
            return _dbService.Database.NotebookTemplates.GetTemplate(templateId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting full template {TemplateId}", templateId);
            return null;
        }
    }

    /// <summary>
    /// Gets the thumbnail image for a template.
    /// </summary>
    /// <param name="templateId">Template ID</param>
    /// <returns>Thumbnail as byte array or null</returns>
    public byte[] GetTemplateThumbnail(Guid templateId)
    {
        try
        {
            return _dbService.Database.NotebookTemplates.GetTemplateThumbnail(templateId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting thumbnail for template {TemplateId}", templateId);
            // A null return covers a missing template, a template without a thumbnail, and a
            // failed query alike.
            return null;
        }
    }

    /// <summary>
    /// Gets templates that should be auto-added to new projects.
    /// </summary>
    /// <param name="tenantId">Tenant ID for tenant-specific auto-added templates</param>
    /// <returns>List of auto-added templates</returns>
    public List<ValdetorGlobalTemplateInfo> GetAutoAddedTemplates(Guid? tenantId = null)
    {
        try
        {
            // The repository receives the nullable tenantId as given, so the scope of the result
            // depends on whether a tenant was supplied.
            return _dbService.Database.NotebookTemplates.GetAutoAddedTemplates(tenantId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting auto-added templates");
            return new List<ValdetorGlobalTemplateInfo>();
        }
    }

    #endregion

    #region Create/Update/Delete Templates

    /// <summary>
    /// Creates a new notebook template.
    /// </summary>
    /// <param name="name">Template name</param>
    /// <param name="description">Template description</param>
    /// <param name="mclText">MCL script text</param>
    /// <param name="category">Template category</param>
    /// <param name="isGlobal">Whether this is a global template</param>
    /// <param name="processName">ProcessName for template filtering</param>
    /// <param name="tenantId">Tenant ID (null for global templates)</param>
    /// <param name="userId">User ID creating the template</param>
    /// <param name="userName">User name creating the template</param>
    /// <param name="autoAddedDefaultSortOrder">Default sort order for auto-added templates</param>
    /// <returns>Creation result</returns>
    public TemplateCreationResult CreateTemplate(
        string name,
        string description,
        string mclText,
        string category,
        bool isGlobal,
        string processName,
        Guid? tenantId,
        Guid? userId,
        string userName,
        int autoAddedDefaultSortOrder = 0)
    {
        try
        {
            // Validate inputs
            if (string.IsNullOrWhiteSpace(name))
            {
                return TemplateCreationResult.Failure("Template name is required", "NAME_REQUIRED");
            }

            if (string.IsNullOrWhiteSpace(mclText))
            {
                return TemplateCreationResult.Failure("MCL text is required", "MCL_REQUIRED");
            }

            // Check for duplicate name
            var existingTemplate = _dbService.Database.NotebookTemplates.FindTemplate(name, tenantId, isGlobal);

            if (existingTemplate != null)
            {
                return TemplateCreationResult.Failure(
                    $"A template with name '{name}' already exists",
                    "DUPLICATE_NAME");
            }

            // Create template using the database layer method
            var template = _dbService.Database.NotebookTemplates.AddOrUpdate(
                name,
                description,
                tenantId,
                mclText,
                category,
                isGlobal,
                processName ?? string.Empty,
                Guid.Empty,
                userId,
                userName,
                autoAddedDefaultSortOrder);

            _logger.LogInformation("Created template {Name} ({Id})", name, template.NotebookTemplateId);

            // The returned template is whatever the repository's AddOrUpdate produced, including
            // its new NotebookTemplateId.
            return TemplateCreationResult.Success(template);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating template {Name}", name);
            return TemplateCreationResult.Failure("An error occurred while creating the template");
        }
    }

    /// <summary>
    /// Updates an existing template.
    /// </summary>
    /// <param name="templateId">Template ID to update</param>
    /// <param name="name">New template name (null to keep existing)</param>
    /// <param name="description">New description (null to keep existing)</param>
    /// <param name="mclText">New MCL text (null to keep existing)</param>
    /// <param name="category">New category (null to keep existing)</param>
    /// <param name="processName">New process name (null to keep existing)</param>
    /// <param name="autoAddedDefaultSortOrder">New sort order (null to keep existing)</param>
    /// <param name="userId">User ID making the update</param>
    /// <param name="userName">User name making the update</param>
    /// <returns>Update result</returns>
    public TemplateUpdateResult UpdateTemplate(
        Guid templateId,
        string name = null,
        string description = null,
        string mclText = null,
        string category = null,
        string processName = null,
        int? autoAddedDefaultSortOrder = null,
        Guid? userId = null,
        string userName = null)
    {
        try
        {
            // Get the existing template
            var template = _dbService.Database.NotebookTemplates.GetTemplateById(templateId);

            if (template == null)
            {
                return TemplateUpdateResult.Failure($"Template with ID '{templateId}' not found", "TEMPLATE_NOT_FOUND");
            }

            // Check for duplicate name if renaming
            if (!string.IsNullOrEmpty(name))
            {
                // The duplicate search uses the template's own tenant and global flag, not values
                // from the caller, so a rename is checked only within the template's existing
                // scope.
                var existingTemplate = _dbService.Database.NotebookTemplates.FindTemplate(name, template.TenantId, template.IsGlobal);

                // If the only match is the template itself, the rename goes ahead, so re-saving
                // the same name or changing only its case (if FindTemplate matches
                // case-insensitively) is allowed.
                if (existingTemplate != null && existingTemplate.NotebookTemplateId != templateId)
                {
                    return TemplateUpdateResult.Failure(
                        $"A template with name '{name}' already exists",
                        "DUPLICATE_NAME");
                }

                template.Name = name;
            }

            // Update fields
            if (description != null)
                template.Description = description;

            if (mclText != null)
                template.MclText = mclText;

            if (category != null)
                template.Category = category;

            if (processName != null)
                template.ProcessName = processName;

            if (autoAddedDefaultSortOrder != null)
                template.AutoAddedDefaultSortOrder = autoAddedDefaultSortOrder.Value;

            // The modification stamp and user are always overwritten, even when no field changed.
            // A null userId or userName therefore clears the previous editor.
            template.DateModified = DateTime.UtcNow;
            template.ModifiedBy = userId;
            template.ModifiedByName = userName;

            _dbService.Database.NotebookTemplates.Update(template);

            _logger.LogInformation("Updated template {Name} ({Id})", template.Name, templateId);

            return TemplateUpdateResult.Success(template);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating template {TemplateId}", templateId);
            return TemplateUpdateResult.Failure("An error occurred while updating the template");
        }
    }

    /// <summary>
    /// Deletes a tenant-specific template. Cannot delete global templates.
    /// </summary>
    /// <param name="templateId">Template ID to delete</param>
    /// <returns>Deletion result</returns>
    public TemplateDeletionResult DeleteTemplate(Guid templateId)
    {
        try
        {
            // Get the existing template
            var template = _dbService.Database.NotebookTemplates.GetTemplateById(templateId);

            if (template == null)
            {
                return TemplateDeletionResult.Failure($"Template with ID '{templateId}' not found", "TEMPLATE_NOT_FOUND");
            }

            // Don't allow deleting global templates
            if (template.IsGlobal)
            {
                return TemplateDeletionResult.Failure(
                    "Cannot delete global templates",
                    "CANNOT_DELETE_GLOBAL");
            }

            // The template is loaded before deletion so its name can still be logged after the row
            // is gone.
            _dbService.Database.NotebookTemplates.DeleteTemplate(templateId);

            _logger.LogInformation("Deleted template {Name} ({Id})", template.Name, templateId);

            return TemplateDeletionResult.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting template {TemplateId}", templateId);
            return TemplateDeletionResult.Failure("An error occurred while deleting the template");
        }
    }

    /// <summary>
    /// Updates the thumbnail image for a template.
    /// </summary>
    /// <param name="templateId">Template ID</param>
    /// <param name="thumbnailImage">New thumbnail image</param>
    /// <returns>Update result</returns>
    public TemplateUpdateResult UpdateThumbnail(Guid templateId, byte[] thumbnailImage)
    {
        try
        {
            var template = _dbService.Database.NotebookTemplates.GetTemplateById(templateId);

            if (template == null)
            {
                return TemplateUpdateResult.Failure($"Template with ID '{templateId}' not found", "TEMPLATE_NOT_FOUND");
            }

            // The thumbnail array is passed through unchanged. A null or empty array is not
            // rejected here.
            _dbService.Database.NotebookTemplates.UpdateTemplateThumbnail(templateId, thumbnailImage);

            // Reload template to get updated data
            template = _dbService.Database.NotebookTemplates.GetTemplateById(templateId);

            _logger.LogInformation("Updated thumbnail for template {Name} ({Id})", template?.Name, templateId);

            return TemplateUpdateResult.Success(template);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating thumbnail for template {TemplateId}", templateId);
            return TemplateUpdateResult.Failure("An error occurred while updating the thumbnail");
        }
    }

    #endregion
}

/// <summary>
/// Result of a template creation operation.
/// </summary>
public class TemplateCreationResult
{
    /// <summary>Whether the operation succeeded</summary>
    public bool IsSuccess { get; set; }

    /// <summary>The created template</summary>
    public TblNotebookTemplate Template { get; set; }

    /// <summary>Error message if failed</summary>
    public string ErrorMessage { get; set; }

    /// <summary>Error code if failed</summary>
    public string ErrorCode { get; set; }

    /// <summary>Creates a success result</summary>
    public static TemplateCreationResult Success(TblNotebookTemplate template)
    {
        // A success result has ErrorMessage and ErrorCode left null, while a failure has Template
        // left null. Callers should check IsSuccess before reading either.
        return new TemplateCreationResult
        {
            IsSuccess = true,
            Template = template
        };
    }

    /// <summary>Creates a failure result</summary>
    public static TemplateCreationResult Failure(string error, string code = null)
    {
        // The code is optional. Failures from caught exceptions pass none, so ErrorCode is null
        // exactly in the cases that are not validation errors.
        return new TemplateCreationResult
        {
            IsSuccess = false,
            ErrorMessage = error,
            ErrorCode = code
        };
    }
}

/// <summary>
/// Result of a template update operation.
/// </summary>
public class TemplateUpdateResult
{
    /// <summary>Whether the operation succeeded</summary>
    public bool IsSuccess { get; set; }

    /// <summary>The updated template</summary>
    public TblNotebookTemplate Template { get; set; }

    /// <summary>Error message if failed</summary>
    public string ErrorMessage { get; set; }

    /// <summary>Error code if failed</summary>
    public string ErrorCode { get; set; }

    /// <summary>Creates a success result</summary>
    public static TemplateUpdateResult Success(TblNotebookTemplate template)
    {
        return new TemplateUpdateResult
        {
            IsSuccess = true,
            Template = template
        };
    }

    /// <summary>Creates a failure result</summary>
    public static TemplateUpdateResult Failure(string error, string code = null)
    {
        return new TemplateUpdateResult
        {
            IsSuccess = false,
            ErrorMessage = error,
            ErrorCode = code
        };
    }
}

/// <summary>
/// Result of a template deletion operation.
/// </summary>
public class TemplateDeletionResult
{
    /// <summary>Whether the operation succeeded</summary>
    public bool IsSuccess { get; set; }

    /// <summary>Error message if failed</summary>
    public string ErrorMessage { get; set; }

    /// <summary>Error code if failed</summary>
    public string ErrorCode { get; set; }

    /// <summary>Creates a success result</summary>
    public static TemplateDeletionResult Success()
    {
        return new TemplateDeletionResult
        {
            IsSuccess = true
        };
    }

    /// <summary>Creates a failure result</summary>
    public static TemplateDeletionResult Failure(string error, string code = null)
    {
        return new TemplateDeletionResult
        {
            IsSuccess = false,
            ErrorMessage = error,
            ErrorCode = code
        };
    }
}
