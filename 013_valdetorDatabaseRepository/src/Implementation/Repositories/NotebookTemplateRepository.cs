using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using valdetor.Api.Dto;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Templates are keyed by name, compared case-insensitively, within either the global scope or
	/// one tenant's scope. Every write method saves at once, so each call is its own unit of work.
	/// </summary>
	public class NotebookTemplateRepository : Repository<TblNotebookTemplate>
	{
		public NotebookTemplateRepository(ValdetorContext context) : base(context)
		{
		}

		/// <summary>
		/// Finds a notebook template by name and tenant
		/// </summary>
		/// <param name="templateName">The name of the template to find</param>
		/// <param name="tenantId">The tenant ID (null for global templates)</param>
		/// <param name="isGlobal">Whether to search for a global template</param>
		/// <returns>The found template or null if not found</returns>
		public TblNotebookTemplate FindTemplate(string templateName, Guid? tenantId, bool isGlobal)
		{
			// A global lookup ignores tenantId entirely. In both branches, "Sales" and "sales"
			// resolve to the same row.
			if (isGlobal)
			{
				// Global templates ignore tenant ID - just check IsGlobal and name
				return Context.TblNotebookTemplates
					.Where(p => p.IsGlobal && p.Name.ToLower() == templateName.ToLowerInvariant())
					.FirstOrDefault();
			}

			// Tenant templates must match tenant ID and name
			return Context.TblNotebookTemplates
				.Where(p => p.TenantId == tenantId && p.Name.ToLower() == templateName.ToLowerInvariant())
				.FirstOrDefault();
		}

		/// <summary>
		/// Adds a new template or updates an existing one
		/// </summary>
		/// <param name="templateName">The template name</param>
		/// <param name="description">Description of the template</param>
		/// <param name="tenantId">The tenant ID (null for global templates)</param>
		/// <param name="mclText">The MCL JSON string content</param>
		/// <param name="category">Template category</param>
		/// <param name="isGlobal">Whether this is a global template</param>
		/// <param name="processName">Process name (optional)</param>
		/// <param name="originatingNotebookId">Notebook ID where template originated (required)</param>
		/// <param name="userId">User ID of the creator</param>
		/// <param name="userName">User name of the creator</param>
		/// <param name="autoAddedDefaultSortOrder">Auto-add sort order (0 = not auto-added, 1-n = order in auto-add list)</param>
		/// <returns>The created or updated template</returns>
		public TblNotebookTemplate AddOrUpdate(
			string templateName,
			string description,
			Guid? tenantId,
			string mclText,
			string category,
			bool isGlobal,
			string processName,
			Guid originatingNotebookId,
			Guid? userId,
			string userName,
			int autoAddedDefaultSortOrder = 0)
		{
			// Only null and "" are rejected, and this happens before any query runs. A
			// whitespace-only name passes.
			if (string.IsNullOrEmpty(templateName))
			{
				throw new ArgumentException("Template name cannot be null or empty", nameof(templateName));
			}

			// MCL text has the same rule: null or "" throws before anything is read or written.
			if (string.IsNullOrEmpty(mclText))
			{
				throw new ArgumentException("MCL text cannot be null or empty", nameof(mclText));
			}

			// The lookup uses the same scope and case rule as a later call would, so a second add
			// with the same name updates instead of duplicating. Name is not rewritten on update,
			// so the casing used at creation is kept. For a global template, TenantId is forced to
			// null here and on insert.
			var existingTemplate = FindTemplate(templateName, tenantId, isGlobal);

			if (existingTemplate != null)
			{
				// Update existing template
				existingTemplate.TenantId = isGlobal ? null : tenantId;
				existingTemplate.MclText = mclText;
				existingTemplate.Description = description;
				existingTemplate.Category = category;
				existingTemplate.IsGlobal = isGlobal;
				existingTemplate.ProcessName = processName;
				existingTemplate.OriginatingNotebookId = originatingNotebookId;
				existingTemplate.AutoAddedDefaultSortOrder = autoAddedDefaultSortOrder;
				// DateModified and ModifiedBy are set only on update. A new row leaves them unset
				// and fills the Created fields instead.
				existingTemplate.DateModified = DateTime.UtcNow;
				existingTemplate.ModifiedBy = userId;
				existingTemplate.ModifiedByName = userName;

				// Update marks every column as modified, so the whole row is written back, not
				// just the changed fields.
				Context.TblNotebookTemplates.Update(existingTemplate);
				Context.SaveChanges();

				return existingTemplate;
			}
			else
			{
				// Create new template
				var newTemplate = new TblNotebookTemplate
				{
					NotebookTemplateId = Guid.NewGuid(),
					TenantId = isGlobal ? null : tenantId,
					Name = templateName,
					DateCreated = DateTime.UtcNow,
					Description = description,
					MclText = mclText,
					Category = category,
					IsGlobal = isGlobal,
					ProcessName = processName,
					OriginatingNotebookId = originatingNotebookId,
					AutoAddedDefaultSortOrder = autoAddedDefaultSortOrder,
					CreatedBy = userId,
					CreatedByName = userName,
				};

				Context.TblNotebookTemplates.Add(newTemplate);
				Context.SaveChanges();

				return newTemplate;
			}
		}

		/// <summary>
		/// Gets all global template info (lightweight, without MCL content) for Settings caching
		/// </summary>
		/// <returns>Array of global template info</returns>
		public ValdetorGlobalTemplateInfo[] GetAllGlobalTemplateInfo()
		{
			// The projection keeps MclText and the thumbnail bytes out of the result set.
			// HasThumbnail is evaluated in the database, so the image is never loaded.
			return Context.TblNotebookTemplates
				.Where(t => t.IsGlobal)
				.Select(t => new ValdetorGlobalTemplateInfo
				{
					NotebookTemplateId = t.NotebookTemplateId,
					Name = t.Name,
					Description = t.Description,
					DateModified = t.DateModified,
					Category = t.Category,
					ProcessName = t.ProcessName,
					ThumnailLastModified = t.ThumbnailLastModified,
					HasThumbnail = t.ThumbnailImage != null,
					AutoAddedDefaultSortOrder = t.AutoAddedDefaultSortOrder
				})
				.ToArray();
		}

		/// <summary>
		/// Gets a template with its full MCL content
		/// </summary>
		/// <param name="templateId">The template ID</param>
		/// <returns>The template with MCL content or null if not found</returns>
		public ValdetorGlobalTemplate GetTemplate(Guid templateId)
		{
			// This returns any template by id, global or tenant-owned. It returns null when the id
			// is unknown.
			return Context.TblNotebookTemplates
				.Where(t => t.NotebookTemplateId == templateId)
				.Select(t => new ValdetorGlobalTemplate
				{
					NotebookTemplateId = t.NotebookTemplateId,
					Name = t.Name,
					Description = t.Description,
					MclText = t.MclText,
					TenantId = t.TenantId,
					DateCreated = t.DateCreated,
					DateModified = t.DateModified,
					CreatedBy = t.CreatedBy,
					CreatedByName = t.CreatedByName,
					ModifiedBy = t.ModifiedBy,
					ModifiedByName = t.ModifiedByName,
					Category = t.Category,
					ProcessName = t.ProcessName,
					OriginatingNotebookId = t.OriginatingNotebookId,
					ThumnailLastModified = t.ThumbnailLastModified,
					HasThumbnail = t.ThumbnailImage != null
				})
				.FirstOrDefault();
		}

		/// <summary>
		/// Gets all templates available to a tenant (both global and tenant-specific)
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <returns>List of templates available to the tenant</returns>
		public IEnumerable<TblNotebookTemplate> GetTemplatesForTenant(Guid? tenantId)
		{
			// The list is newest first. Global templates are always included, whatever tenantId
			// is.
			return Context.TblNotebookTemplates
				.Where(t => t.IsGlobal || t.TenantId == tenantId)
				.OrderByDescending(t => t.DateCreated)
				.ToList();
		}

		/// <summary>
		/// Gets all templates in a specific category
		/// </summary>
		/// <param name="category">The category to filter by</param>
		/// <param name="tenantId">Optional tenant ID for Custom category filtering</param>
		/// <returns>List of templates in the specified category</returns>
		public List<ValdetorGlobalTemplateInfo> GetTemplatesByCategory(string category, Guid? tenantId = null)
		{
			// Outside the Custom category, or when no tenant is given, no tenant filter is
			// applied. Templates of every tenant in that category are then returned.
			var query = Context.TblNotebookTemplates
				.Where(t => t.Category == category);

			// For Custom category, also filter by tenant (show tenant's custom templates + global)
			if (category == "Custom" && tenantId.HasValue)
			{
				// Rows with a null TenantId are the global ones, because AddOrUpdate nulls
				// TenantId for globals.
				query = query.Where(t => t.TenantId == tenantId.Value || t.TenantId == null);
			}

			return query
				.Select(t => new ValdetorGlobalTemplateInfo
				{
					NotebookTemplateId = t.NotebookTemplateId,
					Name = t.Name,
					Description = t.Description,
					DateModified = t.DateModified,
					Category = t.Category,
					ProcessName = t.ProcessName,
					ThumnailLastModified = t.ThumbnailLastModified,
					HasThumbnail = t.ThumbnailImage != null,
					TenantId = t.TenantId,
					IsGlobal = t.IsGlobal
				})
				.OrderBy(t => t.Name)
				.ToList();
		}

		/// <summary>
		/// Inserts or updates a notebook template directly (for sync scenarios)
		/// </summary>
		/// <param name="template">The template to insert or update</param>
		public void InsertTemplate(TblNotebookTemplate template)
		{
			// Find looks at entities already tracked by this context before querying. The id is
			// the match key here, not the name.
			var existing = Context.TblNotebookTemplates
				.Find(template.NotebookTemplateId);

			if (existing != null)
			{
				// Update existing
				existing.Name = template.Name;
				existing.Description = template.Description;
				existing.MclText = template.MclText;
				existing.Category = template.Category;
				existing.ProcessName = template.ProcessName;
				existing.IsGlobal = template.IsGlobal;
				existing.TenantId = template.TenantId;
				// An incoming DateModified is kept so synced rows carry their source timestamp.
				// Only when it is missing is the current time used.
				existing.DateModified = template.DateModified ?? DateTime.UtcNow;
				// The incoming creator's name becomes the modifier name, with "Server" when none
				// is given. The existing row's Created fields are left untouched.
				existing.ModifiedByName = template.CreatedByName ?? "Server";
				existing.ThumbnailImage = template.ThumbnailImage;
				existing.ThumbnailLastModified = template.ThumbnailLastModified;
				existing.AutoAddedDefaultSortOrder = template.AutoAddedDefaultSortOrder;
				existing.OriginatingNotebookId = template.OriginatingNotebookId;
			}
			else
			{
				// Add new
				Context.TblNotebookTemplates.Add(template);
			}

			// One save covers both the update and the insert path.
			Context.SaveChanges();
		}

		/// <summary>
		/// Deletes a notebook template by ID
		/// </summary>
		/// <param name="templateId">The template ID to delete</param>
		public void DeleteTemplate(Guid templateId)
		{
			// An unknown id is a silent no-op, not an error.
			var template = GetTemplateById(templateId);
			if (template != null)
			{
				Context.TblNotebookTemplates.Remove(template);
				Context.SaveChanges();
			}
		}


		/// <summary>
		/// Gets a template by name and category (for scheduler template resolution)
		/// </summary>
		/// <param name="name">Template name (case-insensitive)</param>
		/// <param name="category">Template category (e.g., "Process Map", "Custom")</param>
		/// <param name="tenantId">Tenant ID for filtering Custom templates</param>
		/// <returns>Template metadata or null if not found</returns>
		public TblNotebookTemplate GetTemplateByNameAndCategory(string name, string category, Guid? tenantId = null)
		{
			// When several rows match, such as a tenant's Custom template and a global one with
			// the same name, the first row the database returns wins.
			var query = Context.TblNotebookTemplates
				.Where(t => t.Name.ToLower() == name.ToLowerInvariant()
					&& t.Category == category);

			// For Custom category, filter by tenant (tenant's custom templates + global)
			if (category == "Custom" && tenantId.HasValue)
			{
				query = query.Where(t => t.TenantId == tenantId.Value || t.TenantId == null);
			}

			return query.FirstOrDefault();
		}

		/// <summary>
		/// Updates an existing template
		/// </summary>
		/// <param name="template">The template to update</param>
		public void Update(TblNotebookTemplate template)
		{
			// DateModified is always overwritten with the current time, whatever the caller set.
			template.DateModified = DateTime.UtcNow;
			Context.TblNotebookTemplates.Update(template);
			Context.SaveChanges();
		}

		/// <summary>
		/// Gets a template by ID
		/// </summary>
		/// <param name="templateId">The template ID</param>
		/// <returns>The template or null if not found</returns>
		public TblNotebookTemplate GetTemplateById(Guid templateId)
		{
			return Context.TblNotebookTemplates
				.FirstOrDefault(t => t.NotebookTemplateId == templateId);
		}

		/// <summary>
		/// Gets the thumbnail image for a template
		/// </summary>
		/// <param name="templateId">The template ID</param>
		/// <returns>The thumbnail bytes or null if not found</returns>
		public byte[] GetTemplateThumbnail(Guid templateId)
		{
			// Null is returned both for an unknown id and for a template that has no thumbnail.
			return Context.TblNotebookTemplates
				.Where(t => t.NotebookTemplateId == templateId)
				.Select(t => t.ThumbnailImage)
				.FirstOrDefault();
		}

		/// <summary>
		/// Updates the thumbnail for a template
		/// </summary>
		/// <param name="templateId">The template ID</param>
		/// <param name="thumbnailImage">The new thumbnail image bytes</param>
		public void UpdateTemplateThumbnail(Guid templateId, byte[] thumbnailImage)
		{
			var template = GetTemplateById(templateId);
			if (template != null)
			{
				template.ThumbnailImage = thumbnailImage;
				// Both timestamps are stamped together, so a thumbnail change also counts as a
				// template modification.
				template.ThumbnailLastModified = DateTime.UtcNow;
				template.DateModified = DateTime.UtcNow;
				Context.TblNotebookTemplates.Update(template);
				Context.SaveChanges();
			}
		}

		/// <summary>
		/// Gets all templates that are set for automatic addition to new notebooks
		/// </summary>
		/// <returns>List of templates ordered by AutoAddedDefaultSortOrder</returns>
		public List<ValdetorGlobalTemplateInfo> GetAutoAddedTemplates(Guid? tenantId = null)
		{
			// A sort order of 0 means not auto-added. Negative values are excluded too.
			var query = Context.TblNotebookTemplates
				.Where(t => t.AutoAddedDefaultSortOrder > 0);

			if (tenantId.HasValue)
			{
				query = query.Where(t => t.IsGlobal || t.TenantId == tenantId.Value);
			}
			else
			{
				// Without a tenant, only global templates are considered.
				query = query.Where(t => t.IsGlobal);
			}

			// Results are ordered by sort order, and ties fall back to name. For example, orders
			// 1, 1, 2 list the two 1s alphabetically.
			return query
				.Select(t => new ValdetorGlobalTemplateInfo
				{
					NotebookTemplateId = t.NotebookTemplateId,
					Name = t.Name,
					Description = t.Description,
					DateModified = t.DateModified,
					Category = t.Category,
					ProcessName = t.ProcessName,
					ThumnailLastModified = t.ThumbnailLastModified,
					HasThumbnail = t.ThumbnailImage != null,
					TenantId = t.TenantId,
					IsGlobal = t.IsGlobal,
					AutoAddedDefaultSortOrder = t.AutoAddedDefaultSortOrder
				})
				.OrderBy(t => t.AutoAddedDefaultSortOrder)
				.ThenBy(t => t.Name)
				.ToList();
		}

		/// <summary>
		/// Checks if a notebook's MCL matches a template's MCL (normalized comparison)
		/// </summary>
		/// <param name="notebookTemplateId">The template ID to compare against</param>
		/// <param name="notebookMcl">The notebook's MCL text</param>
		/// <returns>True if the notebook MCL matches the template MCL</returns>
		public bool DoesNotebookMatchTemplate(Guid notebookTemplateId, string notebookMcl)
		{
			// A template that no longer exists never counts as a match.
			var template = GetTemplateById(notebookTemplateId);
			if (template == null)
				return false;

			var templateNormalized = NormalizeMcl(template.MclText);
			var notebookNormalized = NormalizeMcl(notebookMcl);

			return templateNormalized == notebookNormalized;
		}

		/// <summary>
		/// Normalizes MCL JSON by removing formatting differences
		/// </summary>
		private string NormalizeMcl(string mcl)
		{
			// Null and "" both normalize to "", so they compare equal to each other.
			if (string.IsNullOrEmpty(mcl))
				return string.Empty;

			try
			{
				// Parse and re-serialize to normalize formatting
				using var doc = System.Text.Json.JsonDocument.Parse(mcl);
				var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = false };
				return System.Text.Json.JsonSerializer.Serialize(doc.RootElement, options);
			}
			catch (System.Text.Json.JsonException)
			{
				// If not valid JSON, return as-is
				return mcl;
			}
		}
	}
}
