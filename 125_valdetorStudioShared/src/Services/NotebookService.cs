using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.SolutionIO.MCL;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Result of creating a notebook from a template: Notebook and TemplateName on success,
    /// ErrorMessage (containing "not found" when the template or investigation is missing) on
    /// failure.
    /// </summary>
    public class NotebookTemplateCreationResult
    {
        public bool IsSuccess { get; set; }
        public TblNotebook? Notebook { get; set; }
        public string? TemplateName { get; set; }
        public string? ErrorMessage { get; set; }

        public static NotebookTemplateCreationResult Failure(string error) => new() { IsSuccess = false, ErrorMessage = error };
    }

    /// <summary>
    /// Notebook and block management on the database: notebooks of an investigation, created
    /// empty, from templates, copied or as cohorts, and the blocks in a notebook's chain. Blocks
    /// form one chain: the first block's parent is the investigation (its output block has the
    /// investigation's id) and every later block's parent is the block before it.
    /// </summary>
    public class NotebookService
    {
        private readonly ValdetorDbService _dbService;
        private readonly ILogger<NotebookService> _logger;

        private ValdetorDatabase Database => _dbService.Database;

        public NotebookService(ValdetorDbService dbService, ILogger<NotebookService> logger)
        {
            _dbService = dbService;
            _logger = logger;
        }

        public TblNotebook? FindNotebookById(Guid notebookId) => Database.Notebooks.Find(notebookId);

        public TblNotebook[] GetNotebooksForInvestigation(Guid investigationId) =>
            Database.Notebooks.GetNotebooksFromInvestigation(investigationId).OrderBy(n => n.NotebookOrder).ToArray();

        public TblBlock[] GetNotebookBlocks(Guid notebookId) => Database.Blocks.GetNotebookBlocks(notebookId);

        public string GenerateNotebookUrl(Guid tenantId, Guid projectId, Guid investigationId, Guid notebookId, string baseUrl) =>
            $"{baseUrl.TrimEnd('/')}/investigation/{tenantId}/{projectId}/{investigationId}/notebook/{notebookId}";

        /// <summary>
        /// Adds an empty notebook at the end of the investigation; null when the name is blank or
        /// already used there, or the investigation does not exist. The type is a NotebookTypeEnum
        /// name (Normal when missing or unknown).
        /// </summary>
        public TblNotebook? CreateNotebook(Guid investigationId, string name, string? description, string? notebookType, Guid? createdBy)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(name) || Database.Investigations.Find(investigationId) == null
                    || Database.Notebooks.Find(investigationId, name.Trim()) != null)
                    return null;

                var type = Enum.TryParse<NotebookTypeEnum>(notebookType, true, out var parsed) ? parsed : NotebookTypeEnum.Normal;
                return Database.Notebooks.Add(new TblNotebook
                {
                    NotebookId = Guid.NewGuid(),
                    InvestigationId = investigationId,
                    Name = name.Trim(),
                    Description = description ?? string.Empty,
                    NotebookType = (int)type,
                    NotebookOrder = NextOrder(investigationId),
                    CreatedBy = createdBy
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create notebook {Name} in investigation {InvestigationId}", name, investigationId);
                return null;
            }
        }

        public NotebookTemplateCreationResult CreateNotebookFromTemplate(Guid investigationId, Guid templateId, string? name, string? description, Guid? createdBy)
        {
            var template = Database.NotebookTemplates.GetTemplateById(templateId);
            if (template == null)
                return NotebookTemplateCreationResult.Failure($"Template with ID {templateId} not found");
            return CreateFromTemplate(investigationId, template, name, description, createdBy);
        }

        public NotebookTemplateCreationResult CreateNotebookFromTemplateByName(Guid investigationId, string templateName, Guid? tenantId, bool isGlobal,
            string? name, string? description, Guid? createdBy)
        {
            var template = Database.NotebookTemplates.FindTemplate(templateName, tenantId, isGlobal);
            if (template == null)
                return NotebookTemplateCreationResult.Failure($"Template '{templateName}' not found");
            return CreateFromTemplate(investigationId, template, name, description, createdBy);
        }

        private NotebookTemplateCreationResult CreateFromTemplate(Guid investigationId, TblNotebookTemplate template, string? name, string? description, Guid? createdBy)
        {
            try
            {
                if (Database.Investigations.Find(investigationId) == null)
                    return NotebookTemplateCreationResult.Failure($"Investigation {investigationId} not found");
                if (string.IsNullOrEmpty(template.MclText))
                    return NotebookTemplateCreationResult.Failure($"Template '{template.Name}' has no MCL definition");

                var reader = new MclNotebookReader(new ReplaceGuidsList(), Database, createdBy);
                var created = reader.CreateNotebookFromMcl(template.MclText, investigationId, investigationId, NextOrder(investigationId));

                var notebook = Database.Notebooks.Find(created.NotebookId);
                notebook.Name = UniqueName(investigationId, string.IsNullOrWhiteSpace(name) ? created.Name : name.Trim(), notebook.NotebookId);
                notebook.Description = description ?? template.Description ?? notebook.Description;
                Database.Notebooks.Update(notebook);

                return new NotebookTemplateCreationResult { IsSuccess = true, Notebook = notebook, TemplateName = template.Name };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create notebook from template {Template}", template.Name);
                return NotebookTemplateCreationResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Saves the notebook's fields; false when another notebook of its investigation has the
        /// same name.
        /// </summary>
        public bool UpdateNotebook(TblNotebook notebook)
        {
            try
            {
                var clash = Database.Notebooks.Find(notebook.InvestigationId, notebook.Name);
                if (string.IsNullOrWhiteSpace(notebook.Name) || (clash != null && clash.NotebookId != notebook.NotebookId))
                    return false;

                notebook.DateModified = DateTime.UtcNow;
                Database.Notebooks.Update(notebook);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update notebook {NotebookId}", notebook.NotebookId);
                return false;
            }
        }

        /// <summary>Deletes the notebook with its blocks and dashboard; false if it does not exist.</summary>
        public bool DeleteNotebook(Guid notebookId)
        {
            try
            {
                if (Database.Notebooks.Find(notebookId) == null)
                    return false;
                Database.Notebooks.Delete(notebookId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete notebook {NotebookId}", notebookId);
                return false;
            }
        }

        /// <summary>Copies the notebook, its blocks and dashboard into another investigation.</summary>
        public TblNotebook? CopyNotebook(Guid sourceNotebookId, Guid destinationInvestigationId, string? newName, Guid? createdBy)
        {
            try
            {
                var destination = Database.Investigations.Find(destinationInvestigationId);
                if (destination == null || Database.Notebooks.Find(sourceNotebookId) == null)
                    return null;

                var copy = Database.Notebooks.CopyNoteBook(sourceNotebookId, destinationInvestigationId, createdBy, destination.ProjectId, new GuidMapList());
                if (!string.IsNullOrWhiteSpace(newName))
                {
                    copy.Name = UniqueName(destinationInvestigationId, newName.Trim(), copy.NotebookId);
                    Database.Notebooks.UpdateNotebookName(copy.NotebookId, copy.Name);
                }
                return copy;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to copy notebook {NotebookId}", sourceNotebookId);
                return null;
            }
        }

        /// <summary>Copies the notebook within its own investigation.</summary>
        public TblNotebook? CloneNotebook(Guid sourceNotebookId, string? newName, Guid? createdBy)
        {
            var source = Database.Notebooks.Find(sourceNotebookId);
            return source == null ? null : CopyNotebook(sourceNotebookId, source.InvestigationId, newName, createdBy);
        }

        /// <summary>
        /// Adds a block after insertAfterBlockId (at the start of the chain when null); the block
        /// that followed it now follows the new block. Null when the notebook or the block to
        /// insert after is not found.
        /// </summary>
        public TblBlock? CreateBlock(Guid notebookId, int blockTypeId, string? blockOperatorName, string? title, string? description,
            string? configuration, Guid? insertAfterBlockId, Guid? createdBy)
        {
            try
            {
                var notebook = Database.Notebooks.Find(notebookId);
                if (notebook == null)
                    return null;

                var blocks = Database.Blocks.GetNotebookBlocks(notebookId);
                if (insertAfterBlockId.HasValue && blocks.All(b => b.BlockId != insertAfterBlockId.Value))
                    return null;

                var parentId = insertAfterBlockId ?? notebook.InvestigationId;
                var follower = blocks.FirstOrDefault(b => b.ParentId == parentId);
                var block = Database.Blocks.Add(new TblBlock
                {
                    BlockId = Guid.NewGuid(),
                    NotebookId = notebookId,
                    ParentId = parentId,
                    BlocktypeId = blockTypeId,
                    BlockOperatorName = blockOperatorName,
                    BlockTitle = title ?? string.Empty,
                    BlockDescription = description ?? string.Empty,
                    BlockSettings = configuration,
                    CreatedBy = createdBy
                });

                if (follower != null)
                {
                    follower.ParentId = block!.BlockId;
                    Database.Blocks.Update(follower);
                }
                return block;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create block in notebook {NotebookId}", notebookId);
                return null;
            }
        }

        /// <summary>
        /// Copies the source notebook as cohortName and puts the cohort's filter block at the
        /// start of its chain, so every block of the copy works on the cohort's cases only.
        /// </summary>
        public TblNotebook? CreateCohortNotebookFromFilter(Guid sourceNotebookId, string cohortName, string filterOperatorName, string filterConfiguration, Guid? createdBy)
        {
            var cohort = CloneNotebook(sourceNotebookId, cohortName, createdBy);
            if (cohort == null)
                return null;

            var filter = CreateBlock(cohort.NotebookId, BlockRepository.TypeFilterBlock, filterOperatorName, cohortName,
                $"Cohort filter: {cohortName}", filterConfiguration, null, createdBy);
            if (filter == null)
            {
                DeleteNotebook(cohort.NotebookId);
                return null;
            }
            return Database.Notebooks.Find(cohort.NotebookId);
        }

        private decimal NextOrder(Guid investigationId) =>
            QueryHelper.GenerateNewOrderAtEnd(Database.Notebooks.GetNotebooksFromInvestigation(investigationId).Select(n => n.NotebookOrder).AsQueryable());

        private string UniqueName(Guid investigationId, string name, Guid notebookId)
        {
            var taken = Database.Notebooks.GetNotebooksFromInvestigation(investigationId)
                .Where(n => n.NotebookId != notebookId).Select(n => n.Name).ToHashSet();
            var candidate = name;
            for (int i = 1; taken.Contains(candidate); i++)
                candidate = $"{name} ({i})";
            return candidate;
        }
    }
}
