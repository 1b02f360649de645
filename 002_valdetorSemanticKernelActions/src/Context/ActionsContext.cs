using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;

namespace valdetor.SemanticKernel.Actions.Context
{
    /// <summary>
    /// Lightweight information about a notebook for search results
    /// </summary>
    public class NotebookInfo
    {
        /// <summary>
        /// The notebook's unique identifier
        /// </summary>
        public Guid NotebookId { get; set; }

        /// <summary>
        /// The notebook's name
        /// </summary>
        public string NotebookName { get; set; } = string.Empty;

        /// <summary>
        /// The investigation this notebook belongs to
        /// </summary>
        public Guid InvestigationId { get; set; }

        /// <summary>
        /// The name of the investigation
        /// </summary>
        public string InvestigationName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Lightweight information about a calculator block for search results
    /// </summary>
    public class BlockInfo
    {
        /// <summary>
        /// The block's unique identifier
        /// </summary>
        public Guid BlockId { get; set; }

        /// <summary>
        /// The block's title
        /// </summary>
        public string BlockTitle { get; set; } = string.Empty;

        /// <summary>
        /// The calculator operator name
        /// </summary>
        public string OperatorName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Context object for Actions operations providing database access and project information
    /// </summary>
    public class ActionsContext : IActionsContext
    {
        /// <summary>
        /// This stays null until Initialize runs, and every data getter returns null while it is.
        /// </summary>
        private ValdetorDbService? _dbService;
        private Guid _tenantId;
        private Guid _projectId;
        private string _projectName = string.Empty;
        private Guid? _userId;

        /// <inheritdoc />
        public Guid TenantId => _tenantId;

        /// <inheritdoc />
        public Guid ProjectId => _projectId;

        /// <inheritdoc />
        public string ProjectName => _projectName;

        /// <inheritdoc />
        public Guid? UserId => _userId;

        /// <inheritdoc />
        public bool IsInitialized => _dbService != null && _projectId != Guid.Empty;

        /// <inheritdoc />
        public ActionConfigurationState CurrentActionState { get; } = new ActionConfigurationState();

        /// <inheritdoc />
        public ValdetorDbService? DbService => _dbService;

        /// <inheritdoc />
        public void Initialize(
            ValdetorDbService dbService,
            Guid tenantId,
            Guid projectId,
            string projectName,
            Guid? userId)
        {
            // A null service is rejected before any field is assigned, so a failed call leaves the
            // earlier project and user values unchanged.
            _dbService = dbService ?? throw new ArgumentNullException(nameof(dbService));
            _tenantId = tenantId;
            _projectId = projectId;
            _projectName = projectName;
            _userId = userId;

            // Reset action state when context is initialized
            CurrentActionState.Reset();
        }

        /// <inheritdoc />
        public string GetStateSummary()
        {
            // Initialized requires both a service and a non-empty project ID. A project ID of
            // Guid.Empty reports "not initialized" even after Initialize has run.
            if (!IsInitialized)
                return "Context not initialized.";

            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Project: {_projectName}");

            // Each of these three calls queries the database on every summary request.
            var datasets = GetDatasets();
            var actions = GetExistingActions();
            var users = GetProjectUsers();

            // A null result from the repository is shown as zero, the same as an empty project.
            sb.AppendLine($"Datasets: {datasets?.Count ?? 0}");
            sb.AppendLine($"Existing Actions: {actions?.Count ?? 0}");
            sb.AppendLine($"Project Users: {users?.Count ?? 0}");

            if (CurrentActionState.IsStarted)
            {
                sb.AppendLine();
                sb.AppendLine("--- Current Action Configuration ---");
                sb.AppendLine(CurrentActionState.GetSummary());
            }

            return sb.ToString();
        }

        /// <inheritdoc />
        public List<TblDataset>? GetDatasets()
        {
            if (_dbService == null)
                return null;

            var datasets = _dbService.Database.Datasets.GetAllEnrichedDatasetsForProject(_projectId);
            return datasets?.ToList();
        }

        /// <inheritdoc />
        public TblDataset? GetDataset(Guid datasetId)
        {
            if (_dbService == null)
                return null;

            return _dbService.Database.Datasets.FindById(datasetId);
        }

        /// <inheritdoc />
        public List<TblUser>? GetProjectUsers()
        {
            if (_dbService == null)
                return null;

            var users = _dbService.Database.Users.GetAllUsersWithProject(_projectId);
            return users?.ToList();
        }

        /// <inheritdoc />
        public TblUser? GetUser(Guid userId)
        {
            if (_dbService == null)
                return null;

            return _dbService.Database.Users.GetUserById(userId);
        }

        /// <inheritdoc />
        public TblUser? GetCurrentUser()
        {
            // With no user ID this returns null without querying, the same as when there is no
            // service.
            if (_dbService == null || !_userId.HasValue)
                return null;

            return _dbService.Database.Users.GetUserById(_userId.Value);
        }

        /// <inheritdoc />
        public List<TblAction>? GetExistingActions()
        {
            if (_dbService == null)
                return null;

            // The true argument is passed straight to the repository, which decides what it
            // controls.
            var actions = _dbService.Database.Actions.GetForProject(_projectId, true);
            return actions?.ToList();
        }

        /// <inheritdoc />
        public List<TblInvestigation>? GetInvestigations()
        {
            if (_dbService == null)
                return null;

            var investigations = _dbService.Database.Investigations.GetAllInvestigations(_projectId);
            return investigations?.ToList();
        }

        /// <inheritdoc />
        public List<TblNotebook>? GetNotebooks(Guid investigationId)
        {
            if (_dbService == null)
                return null;

            var notebooks = _dbService.Database.Notebooks.GetAll(investigationId);
            return notebooks?.ToList();
        }

        /// <summary>
        /// Gets all notebooks in the project (across all investigations)
        /// </summary>
        /// <returns>List of notebook info, or null if not initialized</returns>
        public List<NotebookInfo>? GetAllNotebooksInProject()
        {
            if (_dbService == null)
                return null;

            var investigations = _dbService.Database.Investigations.GetAllInvestigations(_projectId);
            // A null list of investigations gives null rather than an empty list, so callers
            // cannot tell this apart from a context that was never initialized.
            if (investigations == null)
                return null;

            var result = new List<NotebookInfo>();

            // Investigations marked as base knowledge are skipped, so their notebooks never show
            // up in results or searches.
            foreach (var investigation in investigations.Where(i => !i.IsBaseKnowledge))
            {
                var notebooks = _dbService.Database.Notebooks.GetAll(investigation.InvestigationId);
                if (notebooks != null)
                {
                    // Notebooks with this exact name are excluded from the listing.
                    foreach (var notebook in notebooks.Where(n => n.Name != "~~MAIN~~"))
                    {
                        // Missing names are replaced with placeholders, so the search below always
                        // works on non-null strings.
                        result.Add(new NotebookInfo
                        {
                            NotebookId = notebook.NotebookId,
                            NotebookName = notebook.Name ?? "Unnamed",
                            InvestigationId = investigation.InvestigationId,
                            InvestigationName = investigation.InvestigationName ?? "Unnamed Investigation"
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Searches for notebooks by name
        /// </summary>
        /// <param name="searchTerm">The search term to match against notebook names</param>
        /// <returns>List of matching notebook info</returns>
        public List<NotebookInfo>? SearchNotebooks(string searchTerm)
        {
            var allNotebooks = GetAllNotebooksInProject();
            // A blank or whitespace-only term returns every notebook unfiltered, and null still
            // means the context is not initialized.
            if (allNotebooks == null || string.IsNullOrWhiteSpace(searchTerm))
                return allNotebooks;

            // A match on the investigation name returns every notebook in that investigation, and
            // the comparison ignores case.
            return allNotebooks
                .Where(n => n.NotebookName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                           n.InvestigationName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Gets calculator blocks (type 2) from a notebook
        /// </summary>
        /// <param name="notebookId">The notebook to get blocks from</param>
        /// <returns>List of calculator block info, or null if not initialized</returns>
        public List<BlockInfo>? GetCalculatorBlocks(Guid notebookId)
        {
            if (_dbService == null)
                return null;

            // The notebook ID is not checked against this project, so any notebook the repository
            // can find is returned.
            var blocks = _dbService.Database.Blocks.GetNotebookBlocks(notebookId);
            if (blocks == null)
                return null;

            // BlocktypeId = 2 is the calculator block type
            return blocks
                .Where(b => b.BlocktypeId == 2)
                .Select(b => new BlockInfo
                {
                    BlockId = b.BlockId,
                    BlockTitle = b.BlockTitle ?? "Unnamed Block",
                    OperatorName = b.BlockOperatorName ?? "Unknown"
                })
                .ToList();
        }
    }
}
