using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.SolutionIO;
using valdetor.SolutionIO.MCL;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Factory;
using valdetor.Api.Dto;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services
{
	/// <summary>
	/// Service for managing investigations within projects.
	/// Provides methods for CRUD operations on investigations.
	/// </summary>
	public class InvestigationService
	{
		private readonly ValdetorDbService _dbService;
		private readonly ILogger<InvestigationService> _logger;

		/// <summary>
		/// Investigation name prefix that identifies AI Teammate investigations.
		/// </summary>
		public const string AI_TEAMMATE_PREFIX = "AI Teammate - ";

		public InvestigationService(ValdetorDbService dbService, ILogger<InvestigationService> logger)
		{
			_dbService = dbService;
			_logger = logger;
		}

		/// <summary>
		/// Checks if an investigation is an AI Teammate investigation by name prefix
		/// </summary>
		/// <param name="investigationName">Name of the investigation to check</param>
		/// <returns>True if the investigation is an AI Teammate investigation</returns>
		public static bool IsAiTeammateInvestigation(string investigationName)
		{
			// A null name gives false. The prefix match ignores case, so "ai teammate - x" also
			// counts.
			return investigationName?.StartsWith(AI_TEAMMATE_PREFIX, StringComparison.OrdinalIgnoreCase) ?? false;
		}

		/// <summary>
		/// Initializes full permissions on the database service.
		/// </summary>
		public void InitializeFullPermissions()
		{
			// The cast selects the overload taking a nullable string, since a bare null could
			// match more than one overload.
			_dbService.InitFullPermissions((string?)null);
		}

		/// <summary>
		/// Creates a new investigation within a project.
		/// </summary>
		public async Task<InvestigationCreationResult> CreateInvestigationAsync(
			Guid projectId,
			string name,
			string? description,
			Guid datasetId,
			Guid? folderId,
			bool isUsedForOperationCenter,
			Guid? userId)
		{
			// Every exception becomes a generic failure message. The details only reach the log.
			try
			{
				// Validate name
				if (string.IsNullOrWhiteSpace(name))
				{
					return InvestigationCreationResult.Fail("Investigation name is required");
				}

				if (name.Length > 255)
				{
					return InvestigationCreationResult.Fail("Investigation name cannot exceed 255 characters");
				}

				// Validate dataset exists and belongs to project
				var dataset = _dbService.Database.Datasets.FindById(datasetId);
				if (dataset == null)
				{
					return InvestigationCreationResult.Fail($"Dataset not found: {datasetId}");
				}

				if (dataset.ProjectId != projectId)
				{
					return InvestigationCreationResult.Fail("Dataset does not belong to the specified project");
				}

				// Validate that investigation is on an enriched dataset (Source must not be empty)
				if (string.IsNullOrEmpty(dataset.Source))
				{
					return InvestigationCreationResult.Fail("Investigations cannot be created on original (non-enriched) datasets. Create an enrichment pipeline first, then create the investigation on the enriched dataset.");
				}

				// Check for duplicate name
				if (await NameExistsAsync(projectId, name))
				{
					return InvestigationCreationResult.Fail($"An investigation with name '{name}' already exists in this project");
				}

				// Validate folder if specified
				if (folderId.HasValue)
				{
					var folder = _dbService.Database.InvestigationFolders.GetById(folderId.Value);
					if (folder == null)
					{
						return InvestigationCreationResult.Fail($"Investigation folder not found: {folderId}");
					}
					if (folder.ProjectId != projectId)
					{
						return InvestigationCreationResult.Fail("Investigation folder does not belong to the specified project");
					}
				}

				// Get next order number
				var order = _dbService.Database.Investigations.GenerateNewOrderAtEnd(projectId);

				// Create investigation
				var investigationModel = new TblInvestigation
				{
					InvestigationId = Guid.NewGuid(),
					ProjectId = projectId,
					InvestigationName = name,
					InvestigationDescription = description,
					DatasetId = datasetId,
					IsUsedForOperationCenter = isUsedForOperationCenter,
					InvestigationOrder = order,
					InvestigationFolderId = folderId,
					CreatedBy = userId,
					DateCreated = DateTime.UtcNow
				};

				var createdInvestigation = _dbService.Database.Investigations.Add(investigationModel);

				// Create main notebook
				var mainNotebook = new TblNotebook
				{
					NotebookId = Guid.NewGuid(),
					InvestigationId = createdInvestigation.InvestigationId,
					Name = "~~MAIN~~",
					Description = "Main notebook for the investigation",
					NotebookOrder = 1,
					CreatedBy = userId,
					DateCreated = DateTime.UtcNow
				};

				_dbService.Database.Notebooks.Add(mainNotebook);

				// Create main dashboard for the notebook (must match notebook ID)
				var mainDashboard = new TblDashboard
				{
					DashboardId = mainNotebook.NotebookId,
					ProjectId = projectId,
					Name = mainNotebook.NotebookId.ToString(),
					IsNotebookDashboard = true,
					IsOperationCenter = false,
					DashboardOrder = 0,
					CreatedBy = userId ?? Guid.Empty,
					DateCreated = DateTime.UtcNow,
					LastViewTime = DateTime.UtcNow
				};
				_dbService.Database.Dashboards.Add(mainDashboard);

				_logger.LogInformation(
					"Created investigation '{InvestigationName}' (ID: {InvestigationId}) with main notebook and dashboard for project {ProjectId}",
					name, createdInvestigation.InvestigationId, projectId);

				return InvestigationCreationResult.Ok(createdInvestigation, mainNotebook);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error creating investigation '{InvestigationName}' for project {ProjectId}", name, projectId);
				return InvestigationCreationResult.Fail("An error occurred while creating the investigation");
			}
		}

		/// <summary>
		/// Updates an investigation's properties.
		/// </summary>
		public async Task<InvestigationUpdateResult> UpdateInvestigationAsync(
			Guid projectId,
			Guid investigationId,
			string? name,
			string? description,
			bool? isUsedForOperationCenter,
			Guid? userId)
		{
			try
			{
				var investigation = _dbService.Database.Investigations.Find(projectId, investigationId);
				if (investigation == null)
				{
					return InvestigationUpdateResult.Fail($"Investigation not found: {investigationId}");
				}

				// Validate and check for duplicate name if name is being changed
				if (!string.IsNullOrWhiteSpace(name))
				{
					if (name.Length > 255)
					{
						return InvestigationUpdateResult.Fail("Investigation name cannot exceed 255 characters");
					}

					// A name equal to the current one skips the lookup. The ID check below stops a
					// lookup that finds this same investigation (for example on a case-only
					// change) from counting as a duplicate.
					if (name != investigation.InvestigationName)
					{
						// Check if another investigation already has this name
						var existingWithName = _dbService.Database.Investigations.FindByName(projectId, name);
						if (existingWithName != null && existingWithName.InvestigationId != investigationId)
						{
							return InvestigationUpdateResult.Fail($"An investigation with name '{name}' already exists in this project");
						}
					}
					investigation.InvestigationName = name;
				}

				// Null keeps the description. An empty string clears it.
				if (description != null)
				{
					investigation.InvestigationDescription = description;
				}

				if (isUsedForOperationCenter.HasValue)
				{
					investigation.IsUsedForOperationCenter = isUsedForOperationCenter.Value;
				}

				investigation.DateModified = DateTime.UtcNow;
				// ModifiedBy is overwritten even when userId is null.
				investigation.ModifiedBy = userId;

				_dbService.Database.Investigations.Update(investigation);

				_logger.LogInformation("Updated investigation '{InvestigationName}' (ID: {InvestigationId})", investigation.InvestigationName, investigationId);
				return InvestigationUpdateResult.Ok(investigation);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error updating investigation {InvestigationId}", investigationId);
				return InvestigationUpdateResult.Fail("An error occurred while updating the investigation");
			}
		}

		/// <summary>
		/// Deletes an investigation and all its related notebooks.
		/// </summary>
		public async Task<InvestigationDeletionResult> DeleteInvestigationAsync(Guid projectId, Guid investigationId)
		{
			try
			{
				var investigation = _dbService.Database.Investigations.Find(projectId, investigationId);
				if (investigation == null)
				{
					return InvestigationDeletionResult.Fail($"Investigation not found: {investigationId}");
				}

				var investigationName = investigation.InvestigationName;

				// Delete the investigation (cascades to notebooks and Base Knowledge tables)
				_dbService.Database.Investigations.Delete(projectId, investigationId);

				_logger.LogInformation("Deleted investigation '{InvestigationName}' (ID: {InvestigationId}) from project {ProjectId}", investigationName, investigationId, projectId);
				return InvestigationDeletionResult.Ok();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error deleting investigation {InvestigationId}", investigationId);
				return InvestigationDeletionResult.Fail("An error occurred while deleting the investigation");
			}
		}

		/// <summary>
		/// Gets an investigation by its ID.
		/// </summary>
		public async Task<TblInvestigation?> GetInvestigationByIdAsync(Guid projectId, Guid investigationId)
		{
			try
			{
				return _dbService.Database.Investigations.Find(projectId, investigationId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error retrieving investigation {InvestigationId}", investigationId);
				return null;
			}
		}

		/// <summary>
		/// Gets all investigations for a project.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <param name="includeBaseKnowledge">Whether to include Base Knowledge investigations (default: true)</param>
		public async Task<List<TblInvestigation>> GetInvestigationsForProjectAsync(Guid projectId, bool includeBaseKnowledge = true)
		{
			try
			{
				var investigations = await _dbService.Database.Investigations.GetInvestigationsForProjectAsync(projectId, includeBaseKnowledge);
				return investigations.ToList();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error retrieving investigations for project {ProjectId}", projectId);
				return new List<TblInvestigation>();
			}
		}

		/// <summary>
		/// Gets the notebook count for an investigation.
		/// </summary>
		public int GetNotebookCount(Guid investigationId)
		{
			try
			{
				var notebooks = _dbService.Database.Notebooks.GetAll(investigationId);
				// Counts only user notebooks, so a fresh investigation reports 0. This differs
				// from the clone count, which includes the main notebook.
				return notebooks?.Count(n => n.Name != "~~MAIN~~") ?? 0;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error getting notebook count for investigation {InvestigationId}", investigationId);
				return 0;
			}
		}

		/// <summary>
		/// Validates an investigation name.
		/// </summary>
		public bool ValidateInvestigationName(string name, out string? errorMessage)
		{
			errorMessage = null;

			if (string.IsNullOrWhiteSpace(name))
			{
				errorMessage = "Investigation name is required";
				return false;
			}

			if (name.Length > 255)
			{
				errorMessage = "Investigation name cannot exceed 255 characters";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks if an investigation name already exists in a project.
		/// </summary>
		public async Task<bool> NameExistsAsync(Guid projectId, string name)
		{
			return _dbService.Database.Investigations.NameExists(projectId, name);
		}

		#region Folder Methods

		/// <summary>
		/// Creates a new investigation folder in a project.
		/// </summary>
		public async Task<FolderCreationResult> CreateFolderAsync(
			Guid projectId,
			string name,
			string? description,
			Guid? userId)
		{
			try
			{
				// Validate name
				if (string.IsNullOrWhiteSpace(name))
				{
					return FolderCreationResult.Fail("Folder name is required");
				}

				if (name.Length > 255)
				{
					return FolderCreationResult.Fail("Folder name cannot exceed 255 characters");
				}

				// Check for duplicate name
				var existingFolder = _dbService.Database.InvestigationFolders.GetByName(projectId, name);
				if (existingFolder != null)
				{
					return FolderCreationResult.Fail($"A folder with name '{name}' already exists in this project");
				}

				// Get next order number
				var existingFolders = _dbService.Database.InvestigationFolders.GetAllByProjectId(projectId);
				// One past the highest existing order, not the count. For example, folders ordered
				// 1 and 4 give 5, and no folders give 1.
				var order = existingFolders.Count > 0 ? existingFolders.Max(f => f.FolderOrder) + 1 : 1;

				// Create folder
				var folderModel = new TblInvestigationFolder
				{
					InvestigationFolderId = Guid.NewGuid(),
					ProjectId = projectId,
					FolderName = name,
					FolderDescription = description,
					FolderOrder = order,
					CreatedBy = userId,
					DateCreated = DateTime.UtcNow
				};

				_dbService.Database.InvestigationFolders.Add(folderModel);

				_logger.LogInformation("Created investigation folder '{FolderName}' (ID: {FolderId}) for project {ProjectId}", name, folderModel.InvestigationFolderId, projectId);
				return FolderCreationResult.Ok(folderModel);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error creating folder '{FolderName}' for project {ProjectId}", name, projectId);
				return FolderCreationResult.Fail("An error occurred while creating the folder");
			}
		}

		/// <summary>
		/// Updates an investigation folder's properties.
		/// </summary>
		public async Task<FolderUpdateResult> UpdateFolderAsync(
			Guid projectId,
			Guid folderId,
			string? name,
			string? description,
			Guid? userId)
		{
			try
			{
				var folder = _dbService.Database.InvestigationFolders.GetById(folderId);
				if (folder == null)
				{
					return FolderUpdateResult.Fail("Folder not found");
				}

				if (folder.ProjectId != projectId)
				{
					// The warning separates a project mismatch in the log, while the caller gets
					// the same message as for a missing folder.
					_logger.LogWarning("Folder {FolderId} does not belong to project {ProjectId}", folderId, projectId);
					return FolderUpdateResult.Fail("Folder not found");
				}

				if (!string.IsNullOrWhiteSpace(name))
				{
					if (name.Length > 255)
					{
						return FolderUpdateResult.Fail("Folder name cannot exceed 255 characters");
					}

					if (name != folder.FolderName)
					{
						var existingWithName = _dbService.Database.InvestigationFolders.GetByName(projectId, name);
						if (existingWithName != null && existingWithName.InvestigationFolderId != folderId)
						{
							return FolderUpdateResult.Fail($"A folder with name '{name}' already exists in this project");
						}
					}
					folder.FolderName = name;
				}

				if (description != null)
				{
					folder.FolderDescription = description;
				}

				folder.DateModified = DateTime.UtcNow;
				folder.ModifiedBy = userId;

				_dbService.Database.InvestigationFolders.Update(folder);

				_logger.LogInformation("Updated investigation folder '{FolderName}' (ID: {FolderId}) in project {ProjectId}", folder.FolderName, folderId, projectId);
				return FolderUpdateResult.Ok(folder);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error updating folder {FolderId}", folderId);
				return FolderUpdateResult.Fail("An error occurred while updating the folder");
			}
		}

		/// <summary>
		/// Deletes an investigation folder.
		/// Note: This does not delete investigations in the folder, just moves them to root (no folder).
		/// </summary>
		public async Task<FolderDeletionResult> DeleteFolderAsync(Guid projectId, Guid folderId)
		{
			try
			{
				var folder = _dbService.Database.InvestigationFolders.GetById(folderId);
				if (folder == null)
				{
					return FolderDeletionResult.Fail("Folder not found");
				}

				if (folder.ProjectId != projectId)
				{
					_logger.LogWarning("Folder {FolderId} does not belong to project {ProjectId}", folderId, projectId);
					return FolderDeletionResult.Fail("Folder not found");
				}

				var folderName = folder.FolderName;

				// Move all investigations in this folder to root (no folder)
				var investigations = await GetInvestigationsForProjectAsync(projectId);
				var investigationsInFolder = investigations.Where(i => i.InvestigationFolderId == folderId).ToList();
				foreach (var investigation in investigationsInFolder)
				{
					investigation.InvestigationFolderId = null;
					_dbService.Database.Investigations.Update(investigation);
				}

				// Delete the folder
				_dbService.Database.InvestigationFolders.Delete(folderId);

				_logger.LogInformation("Deleted investigation folder '{FolderName}' (ID: {FolderId}) from project {ProjectId}", folderName, folderId, projectId);
				return FolderDeletionResult.Ok();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error deleting folder {FolderId}", folderId);
				return FolderDeletionResult.Fail("An error occurred while deleting the folder");
			}
		}

		/// <summary>
		/// Gets all investigation folders for a project.
		/// </summary>
		public async Task<List<TblInvestigationFolder>> GetFoldersForProjectAsync(Guid projectId)
		{
			try
			{
				return _dbService.Database.InvestigationFolders.GetAllByProjectId(projectId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error retrieving folders for project {ProjectId}", projectId);
				return new List<TblInvestigationFolder>();
			}
		}

		/// <summary>
		/// Moves an investigation to a folder.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <param name="investigationId">The investigation to move</param>
		/// <param name="folderId">The target folder ID (null to move to root)</param>
		/// <returns>True if successful, false otherwise</returns>
		public async Task<bool> MoveInvestigationToFolderAsync(Guid projectId, Guid investigationId, Guid? folderId)
		{
			try
			{
				// Verify investigation exists and belongs to project
				var investigation = _dbService.Database.Investigations.Find(projectId, investigationId);
				if (investigation == null)
				{
					_logger.LogWarning("Investigation {InvestigationId} not found in project {ProjectId}", investigationId, projectId);
					return false;
				}

				// Verify folder exists if specified
				if (folderId.HasValue)
				{
					var folder = _dbService.Database.InvestigationFolders.GetById(folderId.Value);
					if (folder == null || folder.ProjectId != projectId)
					{
						_logger.LogWarning("Folder {FolderId} not found or does not belong to project {ProjectId}", folderId.Value, projectId);
						return false;
					}

					// Use AddToFolder method
					_dbService.Database.Investigations.AddToFolder(investigationId, folderId.Value);
				}
				else
				{
					// Move to root (no folder)
					investigation.InvestigationFolderId = null;
					_dbService.Database.Investigations.Update(investigation);
				}

				_logger.LogInformation("Moved investigation {InvestigationId} to folder {FolderId} in project {ProjectId}",
					investigationId, folderId?.ToString() ?? "none", projectId);
				return true;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error moving investigation {InvestigationId} to folder {FolderId}", investigationId, folderId);
				return false;
			}
		}

		/// <summary>
		/// Clones an investigation to a target project and/or dataset using the repository CopyInvestigation method.
		/// </summary>
		public async Task<InvestigationCloneResult> CloneInvestigationAsync(
			Guid sourceProjectId,
			Guid investigationId,
			Guid targetProjectId,
			Guid? targetDatasetId,
			Guid? targetFolderId,
			Guid? userId)
		{
			try
			{
				// Get source investigation
				var source = _dbService.Database.Investigations.Find(sourceProjectId, investigationId);
				if (source == null)
				{
					return InvestigationCloneResult.Fail($"Source investigation not found: {investigationId}");
				}

				// Validate target folder if specified
				if (targetFolderId.HasValue)
				{
					var targetFolder = _dbService.Database.InvestigationFolders.GetById(targetFolderId.Value);
					if (targetFolder == null || targetFolder.ProjectId != targetProjectId)
					{
						return InvestigationCloneResult.Fail("Target folder not found or does not belong to target project");
					}
				}

				// Use target dataset if specified, otherwise use source dataset
				var datasetId = targetDatasetId ?? source.DatasetId;

				// Use the repository's CopyInvestigation method which handles all copying internally
				var guidMapList = new GuidMapList();
				var newInvestigation = _dbService.Database.Investigations.CopyInvestigation(
					source,
					targetProjectId,
					datasetId,
					userId,
					guidMapList,
					targetFolderId);

				if (newInvestigation == null)
				{
					return InvestigationCloneResult.Fail("Failed to clone investigation");
				}

				// Get the notebook count for the result
				var notebookCount = _dbService.Database.Notebooks.GetAll(newInvestigation.InvestigationId)?.Length ?? 0;

				_logger.LogInformation(
					"Cloned investigation '{InvestigationName}' (ID: {SourceId}) to new investigation (ID: {TargetId}) with {NotebookCount} notebooks",
					source.InvestigationName, investigationId, newInvestigation.InvestigationId, notebookCount);

				return InvestigationCloneResult.Ok(newInvestigation, notebookCount);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error cloning investigation {InvestigationId}", investigationId);
				return InvestigationCloneResult.Fail("An error occurred while cloning the investigation");
			}
		}

		#endregion

		#region Base Knowledge Investigation Methods

		/// <summary>
		/// Gets the Base Knowledge investigation for a dataset
		/// </summary>
		public async Task<TblInvestigation?> GetBaseKnowledgeInvestigationAsync(Guid datasetId)
		{
			try
			{
				return _dbService.Database.Investigations.GetBaseKnowledgeInvestigation(datasetId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error getting base knowledge investigation for dataset {DatasetId}", datasetId);
				return null;
			}
		}

		/// <summary>
		/// Checks if a Base Knowledge investigation exists for a dataset
		/// </summary>
		public async Task<bool> HasBaseKnowledgeInvestigationAsync(Guid datasetId)
		{
			try
			{
				return _dbService.Database.Investigations.HasBaseKnowledgeInvestigation(datasetId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error checking base knowledge investigation for dataset {DatasetId}", datasetId);
				return false;
			}
		}

		#endregion

		#region Notebook Creation from Template Methods

		/// <summary>
		/// Result of a notebook creation operation
		/// </summary>
		public class NotebookCreationResult
		{
			public bool Success { get; set; }
			public ValdetorNotebook? Notebook { get; set; }
			public string? TemplateName { get; set; }
			public string? ErrorMessage { get; set; }

			public static NotebookCreationResult CreateSuccess(ValdetorNotebook notebook, string templateName)
			{
				return new NotebookCreationResult
				{
					Success = true,
					Notebook = notebook,
					TemplateName = templateName
				};
			}

			public static NotebookCreationResult CreateFailure(string errorMessage)
			{
				return new NotebookCreationResult
				{
					Success = false,
					ErrorMessage = errorMessage
				};
			}
		}

		/// <summary>
		/// Adds a notebook to an investigation from a template ID.
		/// Generates a new unique notebook name and loads the notebook with its dashboard.
		/// </summary>
		/// <param name="investigation">The investigation to add the notebook to</param>
		/// <param name="templateId">The ID of the notebook template to use</param>
		/// <param name="userId">The user creating the notebook</param>
		/// <param name="projectId">The project ID for loading the dashboard and panels</param>
		/// <returns>Result containing the created notebook or an error message</returns>
		public async Task<NotebookCreationResult> AddNotebookFromTemplate(
			ValdetorInvestigation investigation,
			Guid templateId,
			Guid userId,
			Guid projectId)
		{
			try
			{
				// Get the template from database
				var template = _dbService.Database.NotebookTemplates.GetTemplateById(templateId);
				if (template == null)
				{
					return NotebookCreationResult.CreateFailure($"Template with ID {templateId} not found in database");
				}

				if (string.IsNullOrEmpty(template.MclText))
				{
					return NotebookCreationResult.CreateFailure($"Template '{template.Name}' has no MCL definition");
				}

				var guidMapList = new ReplaceGuidsList();
				// The order is taken before the MCL is read, so the new notebook lands after all
				// existing ones.
				var order = investigation.GenerateNewNotebookOrderAtEnd();

				// Read the notebook from MCL
				var mclReader = new MclNotebookReader(
					guidMapList,
					_dbService.Database,
					userId);

				var dbNotebook = mclReader.CreateNotebookFromMcl(
					template.MclText,
					investigation.InvestigationId,
					investigation.OutputBlock.BlockId,
					order);

				// Ensure unique name
				var uniqueName = investigation.CreateNewUniqueNotebookName(dbNotebook.Name);
				if (uniqueName != dbNotebook.Name)
				{
					_dbService.Database.Notebooks.UpdateNotebookName(dbNotebook.NotebookId, uniqueName);
				}

				// Create NotebookIO for dashboard operations
				var notebookIO = new NotebookIO(projectId, _dbService.Database);

				// Load the notebook with its dashboard
				var notebook = notebookIO.LoadNotebookWithDashboard(
					dbNotebook.NotebookId,
					investigation.OutputBlock,
					investigation);

				_logger.LogInformation("Successfully created notebook '{NotebookName}' from template '{TemplateName}' (ID: {TemplateId})",
					notebook.Name, template.Name, templateId);

				return NotebookCreationResult.CreateSuccess(notebook, template.Name);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error creating notebook from template {TemplateId}", templateId);
				// Unlike the other methods, the exception message is passed back to the caller.
				return NotebookCreationResult.CreateFailure($"Error creating notebook: {ex.Message}");
			}
		}

		/// <summary>
		/// Result of a bulk notebook creation operation
		/// </summary>
		public class AddMultipleNotebooksResult
		{
			public bool Success { get; set; }
			public string Category { get; set; } = string.Empty;
			public List<ValdetorNotebook> CreatedNotebooks { get; set; } = new List<ValdetorNotebook>();
			public List<string> SuccessfulTemplates { get; set; } = new List<string>();
			public List<(string templateName, string error)> FailedTemplates { get; set; } = new List<(string, string)>();
			public TimeSpan Duration { get; set; }

			public int SuccessCount => SuccessfulTemplates.Count;
			public int FailCount => FailedTemplates.Count;
			public int TotalCount => SuccessCount + FailCount;

			/// <summary>
			/// One second or more is shown as seconds with one decimal, otherwise as whole
			/// milliseconds. For example, 1.25 s gives "1.3s" and 0.4 s gives "400ms".
			/// </summary>
			public string FormattedDuration => Duration.TotalSeconds >= 1
				? $"{Duration.TotalSeconds:F1}s"
				: $"{Duration.TotalMilliseconds:F0}ms";
		}

		/// <summary>
		/// Adds all notebooks from a specified category to an investigation.
		/// </summary>
		/// <param name="investigation">The investigation to add notebooks to</param>
		/// <param name="category">The category to load notebooks from</param>
		/// <param name="tenantId">Optional tenant ID for template filtering</param>
		/// <param name="userId">The user creating the notebooks</param>
		/// <param name="projectId">The project ID for context</param>
		/// <returns>Result containing all created notebooks and error messages</returns>
		public async Task<AddMultipleNotebooksResult> AddNotebooksFromCategory(
			ValdetorInvestigation investigation,
			string category,
			Guid? tenantId,
			Guid userId,
			Guid projectId)
		{
			var result = new AddMultipleNotebooksResult
			{
				Category = category
			};

			var startTime = DateTime.UtcNow;

			try
			{
				// Get templates by category
				var templates = _dbService.Database.NotebookTemplates.GetTemplatesByCategory(category, tenantId);

				_logger.LogInformation("Starting bulk notebook creation for {Count} templates in category '{Category}'",
					templates.Count, category);

				// Create all notebooks first (batch create in database)
				var createdDbNotebooks = new List<Guid>();

				foreach (var template in templates)
				{
					try
					{
						// Get the full template with MCL text
						var fullTemplate = _dbService.Database.NotebookTemplates.GetTemplateById(template.NotebookTemplateId);
						if (fullTemplate == null)
						{
							result.FailedTemplates.Add((template.Name, "Template not found in database"));
							continue;
						}

						if (string.IsNullOrEmpty(fullTemplate.MclText))
						{
							result.FailedTemplates.Add((template.Name, "Template has no MCL definition"));
							continue;
						}

						var guidMapList = new ReplaceGuidsList();
						// A new order and guid map are made per template, so notebooks follow one
						// another in template order.
						var order = investigation.GenerateNewNotebookOrderAtEnd();

						// Read the notebook from MCL
						var mclReader = new MclNotebookReader(
							guidMapList,
							_dbService.Database,
							userId);

						var dbNotebook = mclReader.CreateNotebookFromMcl(
							fullTemplate.MclText,
							investigation.InvestigationId,
							investigation.OutputBlock.BlockId,
							order);

						// Ensure unique name
						var uniqueName = investigation.CreateNewUniqueNotebookName(dbNotebook.Name);
						if (uniqueName != dbNotebook.Name)
						{
							_dbService.Database.Notebooks.UpdateNotebookName(dbNotebook.NotebookId, uniqueName);
						}

						createdDbNotebooks.Add(dbNotebook.NotebookId);
						result.SuccessfulTemplates.Add(template.Name);
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Error creating notebook from template {TemplateName}", template.Name);
						// A failing template is recorded and skipped, and the remaining templates
						// still run.
						result.FailedTemplates.Add((template.Name, ex.Message));
					}
				}

				// Now load all notebooks through NotebookIO
				var notebookIO = new NotebookIO(projectId, _dbService.Database);
				notebookIO.LoadDashboardPanels = true;

				foreach (var notebookId in createdDbNotebooks)
				{
					try
					{
						var notebook = notebookIO.LoadNotebook(
							notebookId,
							investigation.OutputBlock,
							investigation);

						if (notebook != null)
						{
							result.CreatedNotebooks.Add(notebook);
						}
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Error loading notebook {NotebookId}", notebookId);
					}
				}

				result.Duration = DateTime.UtcNow - startTime;
				// Success means the batch ran through, even if every template failed. Callers read
				// FailCount for per-template outcomes.
				result.Success = true;

				_logger.LogInformation(
					"Completed bulk notebook creation: {SuccessCount} successful, {FailCount} failed in {Duration}ms",
					result.SuccessCount, result.FailCount, result.Duration.TotalMilliseconds);

				return result;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in bulk notebook creation for category {Category}", category);
				// On an outer failure the lists hold whatever was completed before the exception.
				result.Success = false;
				result.Duration = DateTime.UtcNow - startTime;
				return result;
			}
		}

		#endregion

		#region AI Teammate Methods

		/// <summary>
		/// Result of getting or creating an AI Teammate investigation
		/// </summary>
		public class AiTeammateInvestigationResult
		{
			public bool Success { get; set; }
			public TblInvestigation? Investigation { get; set; }
			public TblNotebook? AnalysisNotebook { get; set; }
			public string? ErrorMessage { get; set; }

			public static AiTeammateInvestigationResult Ok(TblInvestigation investigation, TblNotebook analysisNotebook)
			{
				return new AiTeammateInvestigationResult
				{
					Success = true,
					Investigation = investigation,
					AnalysisNotebook = analysisNotebook
				};
			}

			public static AiTeammateInvestigationResult Fail(string error)
			{
				return new AiTeammateInvestigationResult
				{
					Success = false,
					ErrorMessage = error
				};
			}
		}

		/// <summary>
		/// Gets an existing AI Teammate investigation for a dataset, or null if none exists
		/// </summary>
		public async Task<TblInvestigation?> GetAiTeammateInvestigationForDataset(Guid projectId, Guid datasetId)
		{
			try
			{
				var investigations = await _dbService.Database.Investigations.GetInvestigationsForProjectAsync(projectId);
				// Returns the first match only. If several prefixed investigations exist for one
				// dataset, the repository's ordering decides which one is used.
				return investigations.FirstOrDefault(i =>
					i.DatasetId == datasetId &&
					IsAiTeammateInvestigation(i.InvestigationName));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error getting AI Teammate investigation for dataset {DatasetId}", datasetId);
				return null;
			}
		}

		/// <summary>
		/// Gets or creates an AI Teammate investigation for a dataset.
		/// If an AI Teammate investigation already exists for this dataset, returns it.
		/// Otherwise creates a new one with an "Analysis" notebook.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <param name="datasetId">The dataset ID</param>
		/// <param name="datasetName">The dataset name (used to generate investigation name)</param>
		/// <param name="userId">The user creating the investigation</param>
		/// <returns>Result containing the investigation and Analysis notebook</returns>
		public async Task<AiTeammateInvestigationResult> GetOrCreateAiTeammateInvestigationAsync(
			Guid projectId,
			Guid datasetId,
			string datasetName,
			Guid? userId)
		{
			try
			{
				// Check if AI Teammate investigation already exists for this dataset
				var existingInvestigation = await GetAiTeammateInvestigationForDataset(projectId, datasetId);

				if (existingInvestigation != null)
				{
					// Get the Analysis notebook
					var notebook = _dbService.Database.Notebooks.GetAll(existingInvestigation.InvestigationId)
						?.FirstOrDefault(n => n.Name == "Analysis");

					// Runs only when the investigation holds no notebook named Analysis (or no
					// notebooks at all). The Analysis notebook is then created on this call, so
					// repeated calls return the same investigation.
					notebook ??= CreateAnalysisNotebook(existingInvestigation.InvestigationId, userId);

					_logger.LogInformation("Found existing AI Teammate investigation for dataset {DatasetName}: {InvestigationId}",
						datasetName, existingInvestigation.InvestigationId);

					return AiTeammateInvestigationResult.Ok(existingInvestigation, notebook);
				}

				// Create new AI Teammate investigation
				var investigationName = $"{AI_TEAMMATE_PREFIX}{datasetName}";

				var createResult = await CreateInvestigationAsync(
					projectId,
					investigationName,
					"Auto-generated investigation for AI Teammate",
					datasetId,
					folderId: null,
					isUsedForOperationCenter: false,
					userId);

				// Investigation is also checked because Success alone is not treated as proof that
				// an investigation was returned.
				if (!createResult.Success || createResult.Investigation == null)
				{
					return AiTeammateInvestigationResult.Fail(createResult.ErrorMessage ?? "Failed to create investigation");
				}

				// Create the "Analysis" notebook
				var analysisNotebook = CreateAnalysisNotebook(createResult.Investigation.InvestigationId, userId);
				// When this step fails, the investigation created just above stays in place. The
				// next call finds it by prefix, and the notebook is created at line 1023.
				if (analysisNotebook == null)
				{
					return AiTeammateInvestigationResult.Fail("Failed to create Analysis notebook");
				}

				_logger.LogInformation("Created new AI Teammate investigation for dataset {DatasetName}: {InvestigationId}",
					datasetName, createResult.Investigation.InvestigationId);

				return AiTeammateInvestigationResult.Ok(createResult.Investigation, analysisNotebook);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error getting or creating AI Teammate investigation for dataset {DatasetId}", datasetId);
				return AiTeammateInvestigationResult.Fail($"Error: {ex.Message}");
			}
		}

		/// <summary>
		/// Creates an Analysis notebook in an investigation
		/// Includes a dashboard for AI analysis results
		/// </summary>
		private TblNotebook? CreateAnalysisNotebook(Guid investigationId, Guid? userId)
		{
			try
			{
				var investigation = _dbService.Database.Investigations.Find(investigationId);
				if (investigation == null) return null;

				var notebookId = Guid.NewGuid();
				// The count includes the main notebook. For example, a main notebook plus one
				// other gives 2 + 1 = 3. An investigation with no notebooks gives 1.
				var order = (_dbService.Database.Notebooks.GetAll(investigationId)?.Length ?? 0) + 1;

				var notebook = new TblNotebook
				{
					NotebookId = notebookId,
					InvestigationId = investigationId,
					Name = "Analysis",
					Description = "AI Teammate analysis notebook",
					NotebookOrder = order,
					CreatedBy = userId,
					DateCreated = DateTime.UtcNow
				};

				var created = _dbService.Database.Notebooks.Add(notebook);
				if (created != null)
				{
					// Create associated dashboard for analysis results
					var dashboard = new TblDashboard
					{
						DashboardId = notebookId,  // Dashboard ID must match notebook ID
						ProjectId = investigation.ProjectId,
						Name = notebookId.ToString(),
						IsNotebookDashboard = true,
						IsOperationCenter = false,
						DashboardOrder = 0,
						CreatedBy = userId ?? Guid.Empty,
						DateCreated = DateTime.UtcNow,
						LastViewTime = DateTime.UtcNow
					};

					_dbService.Database.Dashboards.Add(dashboard);
				}

				return created;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error creating Analysis notebook for investigation {InvestigationId}", investigationId);
				return null;
			}
		}

		#endregion
	}
}
