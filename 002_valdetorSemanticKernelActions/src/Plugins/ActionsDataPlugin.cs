/*
 * Exposes project data to a Semantic Kernel agent as kernel functions that each read from one
 * shared ActionsContext and render the result as Markdown-style text for the model to read. Most
 * functions turn a null or empty result from the context into a plain sentence, often naming
 * another function the model can call next, so missing data reaches the model as text. Lookups
 * that take a name or an ID parse a GUID first and then fall back to a case-insensitive name
 * search, exact before partial. The class keeps no state besides the context reference, so the
 * functions can be called in any order; only get_current_user_email checks whether the context is
 * initialized.
 */
using System;
using System.ComponentModel;
using System.Linq;
using valdetor.SemanticKernel.Actions.Context;
using Microsoft.SemanticKernel;

namespace valdetor.SemanticKernel.Actions.Plugins
{
    /// <summary>
    /// Data plugin for Actions Agent to query project data.
    /// </summary>
    public class ActionsDataPlugin
    {
        /// <summary>
        /// Every function reads through this context, so each call reflects the context's data at
        /// that moment and nothing is cached here.
        /// </summary>
        private readonly ActionsContext _context;

        /// <summary>
        /// A null context is rejected here, which lets every function dereference _context without
        /// its own null check.
        /// </summary>
        public ActionsDataPlugin(ActionsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Builds a bulleted list with one line per dataset, plus an indented description line only
        /// when the description is non-empty.
        /// </summary>
        [KernelFunction("get_available_datasets")]
        [Description("Gets all enriched datasets available in the current project for action configuration.")]
        public string GetAvailableDatasets()
        {
            var datasets = _context.GetDatasets();
            // A null list and an empty list get the same reply, so the model cannot tell a failed
            // lookup from a project with no datasets.
            if (datasets == null || datasets.Count == 0)
            {
                return "No enriched datasets found in this project. You need at least one enriched dataset to create most action types.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine("# Available Datasets");
            result.AppendLine();

            foreach (var dataset in datasets)
            {
                result.AppendLine($"- **{dataset.DatasetName}** (ID: {dataset.DatasetId})");
                if (!string.IsNullOrEmpty(dataset.DatasetDescription))
                {
                    result.AppendLine($"  Description: {dataset.DatasetDescription}");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns only the name and ID of the dataset it finds. A well-formed GUID that matches no
        /// dataset is not an error: the lookup falls through to the name search, which compares the
        /// GUID text against dataset names.
        /// </summary>
        [KernelFunction("get_dataset")]
        [Description("Gets information about a specific dataset by name or ID.")]
        public string GetDataset(
            [Description("The dataset name or ID")] string datasetNameOrId)
        {
            var datasets = _context.GetDatasets();
            // Only null is handled here; an empty list passes through and ends in the not-found
            // reply below.
            if (datasets == null)
            {
                return "Unable to access datasets.";
            }

            // Try to parse as GUID first
            if (Guid.TryParse(datasetNameOrId, out var datasetId))
            {
                var byId = datasets.FirstOrDefault(d => d.DatasetId == datasetId);
                if (byId != null)
                {
                    return $"Dataset: {byId.DatasetName} (ID: {byId.DatasetId})";
                }
            }

            // Try by name
            var byName = datasets.FirstOrDefault(d =>
                (d.DatasetName?.Equals(datasetNameOrId, StringComparison.OrdinalIgnoreCase) ?? false)) ??
                datasets.FirstOrDefault(d =>
                (d.DatasetName?.Contains(datasetNameOrId, StringComparison.OrdinalIgnoreCase) ?? false));

            // An exact name match is preferred; otherwise the first dataset in list order whose
            // name contains the term wins. For example, "Sales" against ["Sales 2023", "Sales"]
            // returns "Sales". An empty term matches the first named dataset.
            if (byName != null)
            {
                return $"Dataset: {byName.DatasetName} (ID: {byName.DatasetId})";
            }

            // The reply points the model at get_available_datasets so it can retry with a listed
            // name or ID.
            return $"Dataset '{datasetNameOrId}' not found. Use get_available_datasets to see available datasets.";
        }

        /// <summary>
        /// Each line shows the name, the raw email value in parentheses and the user ID, so the
        /// model can pick recipients by either name or ID.
        /// </summary>
        [KernelFunction("get_project_users")]
        [Description("Gets all users who have access to the current project and can receive email reports.")]
        public string GetProjectUsers()
        {
            var users = _context.GetProjectUsers();
            if (users == null || users.Count == 0)
            {
                return "No users found with access to this project.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine("# Project Users");
            result.AppendLine();

            foreach (var user in users)
            {
                // The shown name falls back from DisplayName to Emails to "Unnamed User". For
                // example, a user with an empty DisplayName and Emails "a@x" appears as "**a@x**
                // (a@x)".
                var displayName = !string.IsNullOrEmpty(user.DisplayName) ? user.DisplayName : (!string.IsNullOrEmpty(user.Emails) ? user.Emails : "Unnamed User");
                result.AppendLine($"- **{displayName}** ({user.Emails}) - ID: {user.UserId}");
            }

            return result.ToString();
        }

        /// <summary>
        /// Reads the current user straight from the context, unlike get_current_user_email, which
        /// resolves the user ID through GetUser.
        /// </summary>
        [KernelFunction("get_current_user")]
        [Description("Gets the current logged-in user's information including their name and email address. Use this to auto-fill the user as a recipient.")]
        public string GetCurrentUser()
        {
            var currentUser = _context.GetCurrentUser();
            if (currentUser == null)
            {
                return "Unable to retrieve current user information.";
            }

            // Uses the same fallback as get_project_users but ends in "Unknown User".
            var displayName = !string.IsNullOrEmpty(currentUser.DisplayName) ? currentUser.DisplayName : (!string.IsNullOrEmpty(currentUser.Emails) ? currentUser.Emails : "Unknown User");
            var result = new System.Text.StringBuilder();
            result.AppendLine("# Current User");
            result.AppendLine();
            result.AppendLine($"- **Name:** {displayName}");
            // Only null becomes "Not available"; an empty email string prints as an empty value.
            result.AppendLine($"- **Email:** {currentUser.Emails ?? "Not available"}");
            result.AppendLine($"- **User ID:** {currentUser.UserId}");

            return result.ToString();
        }

        /// <summary>
        /// Every user whose display name or email contains the term is returned, not just the first
        /// one.
        /// </summary>
        [KernelFunction("find_user")]
        [Description("Finds a user by name or email address.")]
        public string FindUser(
            [Description("The user's name or email to search for")] string nameOrEmail)
        {
            var users = _context.GetProjectUsers();
            if (users == null)
            {
                return "Unable to access users.";
            }

            // Contains with an empty term is true for any non-null string, so an empty search
            // matches every user who has a display name or an email.
            var matches = users.Where(u =>
                (u.DisplayName?.Contains(nameOrEmail, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.Emails?.Contains(nameOrEmail, StringComparison.OrdinalIgnoreCase) ?? false))
                .ToList();

            if (matches.Count == 0)
            {
                return $"No users found matching '{nameOrEmail}'. Use get_project_users to see all users.";
            }

            var result = new System.Text.StringBuilder();
            // The count line lets the model see when a term is ambiguous and ask the user to
            // narrow it down.
            result.AppendLine($"Found {matches.Count} user(s):");
            foreach (var match in matches)
            {
                var displayName = !string.IsNullOrEmpty(match.DisplayName) ? match.DisplayName : "Unnamed";
                result.AppendLine($"- **{displayName}** ({match.Emails}) - ID: {match.UserId}");
            }

            return result.ToString();
        }

        /// <summary>
        /// Resolves the user in three steps (initialized context, known user ID, user record), and
        /// each step that fails returns its own error text so the model can tell which one broke.
        /// </summary>
        [KernelFunction("get_current_user_email")]
        [Description("Gets the email address of the currently logged-in user.")]
        public string GetCurrentUserEmail()
        {
            // IsInitialized is checked before UserId is read.
            if (!_context.IsInitialized)
            {
                return "Error: Context not initialized.";
            }

            var userId = _context.UserId;
            if (!userId.HasValue)
            {
                return "Error: Current user ID not available.";
            }

            // The user comes from GetUser by ID rather than from GetCurrentUser.
            var user = _context.GetUser(userId.Value);
            if (user == null)
            {
                return "Error: Could not find current user information.";
            }

            var email = user.Emails;
            if (string.IsNullOrEmpty(email))
            {
                return $"Current user (ID: {userId.Value}) has no email address configured.";
            }

            var displayName = !string.IsNullOrEmpty(user.DisplayName) ? user.DisplayName : "Unknown";
            return $"Current user: **{displayName}** ({email})";
        }

        /// <summary>
        /// Each action gets a line with its enabled or disabled state, followed by optional
        /// description and last-run lines.
        /// </summary>
        [KernelFunction("get_existing_actions")]
        [Description("Gets all existing actions configured in the current project.")]
        public string GetExistingActions()
        {
            var actions = _context.GetExistingActions();
            if (actions == null || actions.Count == 0)
            {
                return "No actions have been created in this project yet.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine("# Existing Actions");
            result.AppendLine();

            foreach (var action in actions)
            {
                // The state is taken from the Disabled flag alone.
                var status = action.Disabled ? "(Disabled)" : "(Enabled)";
                result.AppendLine($"- **{action.ActionName}** {status}");
                if (!string.IsNullOrEmpty(action.Description))
                {
                    result.AppendLine($"  Description: {action.Description}");
                }
                // Actions that have never run print no last-run line, since LastRunTime has no
                // value; the time uses a 24-hour clock with minute precision.
                if (action.LastRunTime.HasValue)
                {
                    result.AppendLine($"  Last run: {action.LastRunTime.Value:yyyy-MM-dd HH:mm}");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Lists the investigation IDs that get_notebooks expects as its argument.
        /// </summary>
        [KernelFunction("get_investigations")]
        [Description("Gets all investigations in the project, which contain notebooks with calculator blocks.")]
        public string GetInvestigations()
        {
            var investigations = _context.GetInvestigations();
            if (investigations == null || investigations.Count == 0)
            {
                return "No investigations found in this project.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine("# Investigations");
            result.AppendLine();

            // Investigations flagged as base knowledge are skipped. The empty check above runs on
            // the unfiltered list, so a project whose only investigations are base-knowledge ones
            // gets the heading with no entries.
            foreach (var inv in investigations.Where(i => !i.IsBaseKnowledge))
            {
                result.AppendLine($"- **{inv.InvestigationName}** (ID: {inv.InvestigationId})");
            }

            return result.ToString();
        }

        /// <summary>
        /// Takes an investigation ID only, not a name, so the model has to get the ID from
        /// get_investigations first.
        /// </summary>
        [KernelFunction("get_notebooks")]
        [Description("Gets notebooks in an investigation for selecting calculator blocks.")]
        public string GetNotebooks(
            [Description("The investigation ID")] string investigationId)
        {
            // An unparsable ID is answered before the context is called.
            if (!Guid.TryParse(investigationId, out var invId))
            {
                return "Invalid investigation ID format.";
            }

            var notebooks = _context.GetNotebooks(invId);
            if (notebooks == null || notebooks.Count == 0)
            {
                return "No notebooks found in this investigation.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine("# Notebooks");
            result.AppendLine();

            // A notebook named exactly "~~MAIN~~" is left out of the list; as with investigations,
            // this filter runs after the empty check.
            foreach (var notebook in notebooks.Where(n => n.Name != "~~MAIN~~"))
            {
                result.AppendLine($"- **{notebook.Name}** (ID: {notebook.NotebookId})");
            }

            return result.ToString();
        }

        /// <summary>
        /// Gives counts only, not the items, so the model can decide which detail function to call.
        /// </summary>
        [KernelFunction("get_data_summary")]
        [Description("Gets a summary of all available data for action configuration.")]
        public string GetDataSummary()
        {
            // The three lists are fetched independently, and none of them causes an early return.
            var datasets = _context.GetDatasets();
            var users = _context.GetProjectUsers();
            var actions = _context.GetExistingActions();

            var result = new System.Text.StringBuilder();
            result.AppendLine("# Data Summary");
            result.AppendLine();
            result.AppendLine($"**Project:** {_context.ProjectName}");
            result.AppendLine();
            // A null list counts as zero, so a failed fetch and an empty project look the same in
            // the summary.
            result.AppendLine($"- **Datasets:** {datasets?.Count ?? 0} enriched dataset(s) available");
            result.AppendLine($"- **Users:** {users?.Count ?? 0} user(s) can receive emails");
            result.AppendLine($"- **Existing Actions:** {actions?.Count ?? 0} action(s) configured");

            return result.ToString();
        }

        /// <summary>
        /// The search itself is done by the context; this function only formats what the context
        /// returns.
        /// </summary>
        [KernelFunction("search_notebooks")]
        [Description("Searches for notebooks by name to find calculators that can be attached to Grid Email actions.")]
        public string SearchNotebooks(
            [Description("The search term to look for in notebook and investigation names")] string searchTerm)
        {
            // The reply repeats the search term so the model can see what was searched for when
            // nothing matches.
            var notebooks = _context.SearchNotebooks(searchTerm);
            if (notebooks == null || notebooks.Count == 0)
            {
                return $"No notebooks found matching '{searchTerm}'.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine($"# Notebooks matching '{searchTerm}'");
            result.AppendLine();

            // Group by investigation
            var grouped = notebooks.GroupBy(n => n.InvestigationName);
            // GroupBy keeps groups in order of first appearance, so investigations appear in the
            // order the context returned their first notebook.
            foreach (var group in grouped)
            {
                result.AppendLine($"## {group.Key}");
                foreach (var notebook in group)
                {
                    result.AppendLine($"- **{notebook.NotebookName}** (ID: {notebook.NotebookId})");
                }
                result.AppendLine();
            }

            return result.ToString();
        }

        /// <summary>
        /// Output has the same layout as search_notebooks, with a total line added before the
        /// groups.
        /// </summary>
        [KernelFunction("get_all_notebooks")]
        [Description("Lists all notebooks in the project that can be used for Grid Email attachments.")]
        public string GetAllNotebooks()
        {
            var notebooks = _context.GetAllNotebooksInProject();
            if (notebooks == null || notebooks.Count == 0)
            {
                return "No notebooks found in this project.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine("# All Notebooks");
            result.AppendLine();
            // The investigation count uses distinct IDs while the sections below group by name.
            // For example, two investigations both named "Q1" count as 2 but share one "## Q1"
            // section.
            result.AppendLine($"Found {notebooks.Count} notebook(s) across {notebooks.Select(n => n.InvestigationId).Distinct().Count()} investigation(s).");
            result.AppendLine();

            // Group by investigation
            var grouped = notebooks.GroupBy(n => n.InvestigationName);
            // Grouping by name means notebooks from investigations with the same name are listed
            // together under one heading.
            foreach (var group in grouped)
            {
                result.AppendLine($"## {group.Key}");
                foreach (var notebook in group)
                {
                    result.AppendLine($"- **{notebook.NotebookName}** (ID: {notebook.NotebookId})");
                }
                result.AppendLine();
            }

            return result.ToString();
        }

        /// <summary>
        /// Accepts a notebook ID or name and resolves a name to an ID before asking the context for
        /// that notebook's calculator blocks.
        /// </summary>
        [KernelFunction("get_calculator_blocks")]
        [Description("Gets calculator blocks in a notebook that can be attached as data tables in Grid Email actions.")]
        public string GetCalculatorBlocks(
            [Description("The notebook name or ID")] string notebookNameOrId)
        {
            // Either TryParse or the name search below assigns this before it is used.
            Guid notebookId;

            // Try to parse as GUID first
            if (Guid.TryParse(notebookNameOrId, out notebookId))
            {
                // It's already an ID
            }
            else
            {
                // Search by name
                var notebooks = _context.GetAllNotebooksInProject();
                // This uses the same rule as GetDataset: an exact match is preferred over a
                // partial match earlier in the list.
                var notebook = notebooks?.FirstOrDefault(n =>
                    n.NotebookName.Equals(notebookNameOrId, StringComparison.OrdinalIgnoreCase)) ??
                    notebooks?.FirstOrDefault(n =>
                    n.NotebookName.Contains(notebookNameOrId, StringComparison.OrdinalIgnoreCase));

                // This is reached when no name matches or when the context returned no notebook
                // list.
                if (notebook == null)
                {
                    return $"Notebook '{notebookNameOrId}' not found. Use get_all_notebooks to see available notebooks.";
                }
                notebookId = notebook.NotebookId;
            }

            // A parsed GUID is passed here without checking that it belongs to a notebook in the
            // project, so an unknown ID gets the "no calculator blocks" reply below.
            var blocks = _context.GetCalculatorBlocks(notebookId);
            if (blocks == null || blocks.Count == 0)
            {
                return "No calculator blocks found in this notebook.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine("# Calculator Blocks");
            result.AppendLine();
            result.AppendLine($"Found {blocks.Count} calculator block(s) that can be attached to Grid Email:");
            result.AppendLine();

            // The block ID is printed on its own line because it is the value the model needs when
            // attaching a block to a Grid Email action.
            foreach (var block in blocks)
            {
                result.AppendLine($"- **{block.BlockTitle}** ({block.OperatorName})");
                result.AppendLine($"  ID: {block.BlockId}");
            }

            return result.ToString();
        }
    }
}
