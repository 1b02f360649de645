/*
 * Blazor editor component that configures an SOP framework action step. On initialization it
 * copies any existing step's saved settings into a new ActionStepSopFramework, loads the project's
 * user-operable datasets and the tenant's enabled users, and maps the stored dataset id, language
 * code and user ids back to the display values the form shows. BuildRenderTree builds the form by
 * hand; its dropdowns write into component state, while its inputs and checkboxes write straight
 * onto ActionStep. ValidateInputSettings turns the display selections back into a dataset id, an
 * ISO language code and user ids on ActionStep, then reports the result through NotifyParent.
 * GetActionStep hands the configured step to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.ActionViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Studio.ActionSteps.AIReports.Sop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.ActionViews.Steps.SopFramework
{
    /// <summary>
    /// Keeps display-oriented state (dataset name, language name, email addresses) separate from
    /// the ids and codes stored on ActionStep, and converts between them only in OnInitialized and
    /// ValidateInputSettings.
    /// </summary>
    public class ActionStepSopFrameworkEditor : ActionStepsEditorBase
    {
        /// <summary>
        /// Source of the dataset and user queries made in LoadDatasets and LoadUsers.
        /// </summary>
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Working copy created in OnInitialized; BuildRenderTree renders nothing while it is null,
        /// and ValidateInputSettings fails at once if it is null.
        /// </summary>
        public ActionStepSopFramework ActionStep { get; set; }
        /// <summary>
        /// Filled in dataset-name order in the same loop that fills _datasetLookup, so every item
        /// offered in the dropdown is a key there.
        /// </summary>
        public List<string> DatasetDisplayNames { get; set; } = new();
        /// <summary>
        /// Keyed by display name. A name already taken, from two datasets with the same name or
        /// several without a name ("Unknown"), gets the dataset id appended, so each entry in
        /// DatasetDisplayNames maps to its own dataset.
        /// </summary>
        private Dictionary<string, TblDataset> _datasetLookup = new();
        /// <summary>
        /// Every entry must be a key of LanguageCodes; a name without a code is saved as "en" by
        /// ValidateInputSettings.
        /// </summary>
        public List<string> LanguageOptions { get; set; } = new List<string> { "English", "German", "French", "Spanish", "Italian", "Portuguese", "Dutch" };
        /// <summary>
        /// Stays "English" unless OnInitialized finds a stored code with a known name.
        /// </summary>
        public string SelectedLanguage { get; set; } = "English";
        public string SelectedDatasetName { get; set; }
        /// <summary>
        /// Recomputed only in OnInitialized and ValidateInputSettings; choosing another dataset in
        /// the dropdown does not update it, so the warning under the roles checkbox reflects the
        /// last computation.
        /// </summary>
        public bool HasResourceColumn { get; set; }

        // Language code mapping
        private static readonly Dictionary<string, string> LanguageCodes = new Dictionary<string, string>
        {
            { "English", "en" },
            { "German", "de" },
            { "French", "fr" },
            { "Spanish", "es" },
            { "Italian", "it" },
            { "Portuguese", "pt" },
            { "Dutch", "nl" }
        };

        // Email users properties
        public List<TblUser> ValidUsers { get; set; }
        /// <summary>
        /// One entry per enabled user with a non-empty Emails value; two users sharing an address
        /// give two identical entries.
        /// </summary>
        public List<string> ValidUserEmails { get; set; }
        /// <summary>
        /// Email addresses picked in the multi-select dropdown; ValidateInputSettings maps them
        /// back to user ids.
        /// </summary>
        public string[] SelectedUsers { get; set; }
        /// <summary>
        /// Filled from stored ids in OnInitialized, but rebuilt from SelectedUsers on every
        /// validation, so only the rebuilt set reaches ActionStep.
        /// </summary>
        public HashSet<Guid> UserIds { get; set; } = new();

        /// <summary>
        /// Settings are loaded before datasets and users, and both lookups are filled before the
        /// stored dataset id and user ids are mapped, because that mapping searches _datasetLookup
        /// and ValidUsers.
        /// </summary>
        protected override void OnInitialized()
        {
            ActionStep = new ActionStepSopFramework();
            if (EditorWrapper.ExistingActionStep != null)
            {
                // Filling a new instance from the existing step's saved settings means edits land
                // on this component's own ActionStepSopFramework object instead of the existing
                // step's instance.
                ActionStep.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
            }

            // Users are loaded right after datasets; both must exist before the mapping steps
            // below.
            LoadDatasets();
            LoadUsers();

            // Set selected dataset from existing settings
            if (ActionStep.DatasetId != Guid.Empty)
            {
                // Only datasets returned by the current query can match; if the stored dataset is
                // no longer among them, nothing is selected here and the single-dataset
                // auto-select below may still apply.
                var selectedDataset = _datasetLookup.Values.FirstOrDefault(d => d.DatasetId == ActionStep.DatasetId);
                if (selectedDataset != null)
                {
                    // Uses the lookup key, which may carry an appended id, so the dropdown's
                    // SelectedItem matches one of its Items.
                    SelectedDatasetName = GetDatasetDisplayName(selectedDataset);
                    HasResourceColumn = !string.IsNullOrWhiteSpace(selectedDataset.ResourceColumnName);
                }
            }

            // Auto-select if only one dataset and nothing currently selected
            if (string.IsNullOrEmpty(SelectedDatasetName) && DatasetDisplayNames.Count == 1)
            {
                // Applies when no stored dataset matched and exactly one dataset exists; with two
                // or more, the user must choose.
                SelectedDatasetName = DatasetDisplayNames[0];
                // The name came from DatasetDisplayNames, whose entries were added as keys
                // together, so this reads that dataset's resource column.
                if (_datasetLookup.TryGetValue(SelectedDatasetName, out var dataset))
                {
                    HasResourceColumn = !string.IsNullOrWhiteSpace(dataset.ResourceColumnName);
                }
                Logger.LogInformation("Auto-selected the only available dataset: {DatasetName}", SelectedDatasetName);
            }

            // Set selected language from existing settings
            if (!string.IsNullOrEmpty(ActionStep.Language))
            {
                // Reverse lookup from code to name; with no match, FirstOrDefault returns a
                // default pair whose Key is null, so a stored code such as "ja" leaves
                // SelectedLanguage at "English".
                var selectedLang = LanguageCodes.FirstOrDefault(kvp => kvp.Value == ActionStep.Language).Key;
                if (!string.IsNullOrEmpty(selectedLang))
                {
                    SelectedLanguage = selectedLang;
                }
            }

            // Set selected users from existing settings (email addresses for UI)
            if (ActionStep.EmailUserIds != null && ActionStep.EmailUserIds.Count > 0)
            {
                // Collect browsable email addresses for the UI
                var selectedEmails = new HashSet<string>();
                // Every stored id is kept in UserIds, but only ids of enabled users with an email
                // produce an address for the dropdown.
                foreach (var userId in ActionStep.EmailUserIds)
                {
                    UserIds.Add(userId);
                    // Find the user and get their email for UI display
                    var user = ValidUsers?.FirstOrDefault(u => u.UserId == userId);
                    if (user != null && !string.IsNullOrEmpty(user.Emails))
                    {
                        // The HashSet collapses users that share the same address into one
                        // selected entry.
                        selectedEmails.Add(user.Emails);
                    }
                }
                // If none of the stored ids matched, this is an empty array, which lets the
                // single-email auto-select below take over.
                SelectedUsers = selectedEmails.ToArray();
            }

            // If still no users selected and only one option exists, auto-select it
            if ((SelectedUsers == null || SelectedUsers.Length == 0) && ValidUserEmails?.Count == 1)
            {
                // Only a single available address is chosen automatically; with none or several,
                // the selection stays as loaded.
                SelectedUsers = new[] { ValidUserEmails[0] };
                Logger.LogInformation("Auto-selected the only available email: {Email}", ValidUserEmails[0]);
            }
        }

        /// <summary>
        /// Both collections are cleared first, so each early return leaves them empty and the form
        /// then shows the "No enriched datasets" notice.
        /// </summary>
        private void LoadDatasets()
        {
            DatasetDisplayNames.Clear();
            _datasetLookup.Clear();

            var projectId = EditorWrapper.CurrentProjectId;
            if (projectId == Guid.Empty)
            {
                Logger.LogWarning("No project ID available for loading datasets");
                return;
            }

            // Get user-operable datasets for the project
            var datasets = DbService.Database.Datasets.GetUserOperableDatasetsForProject(projectId)?.ToList();

            if (datasets == null || datasets.Count == 0)
            {
                Logger.LogWarning("No enriched datasets found for project {ProjectId}", projectId);
                return;
            }

            // Comparer<string>.Default sorts null names first, and OrderBy is stable, so among
            // equal names the query's order decides which one keeps the plain name; two datasets
            // named "Sales" give "Sales" and "Sales (<DatasetId>)".
            foreach (var dataset in datasets.OrderBy(d => d.DatasetName))
            {
                // A dataset actually named "Unknown" shares this key with unnamed datasets, and
                // whichever comes later gets its id appended.
                var displayName = dataset.DatasetName ?? "Unknown";
                if (_datasetLookup.ContainsKey(displayName))
                {
                    displayName = $"{displayName} ({dataset.DatasetId})";
                }
                DatasetDisplayNames.Add(displayName);
                // The indexer overwrites instead of throwing if a suffixed name is already a key,
                // while the list still gains a second entry.
                _datasetLookup[displayName] = dataset;
            }

            Logger.LogInformation("Loaded {Count} enriched datasets from project {ProjectId}", DatasetDisplayNames.Count, projectId);
        }

        /// <summary>
        /// The three lists are reset before the query, so they are empty rather than null when the
        /// tenant query returns null.
        /// </summary>
        private void LoadUsers()
        {
            ValidUsers = new List<TblUser>();
            ValidUserEmails = new List<string>();
            SelectedUsers = Array.Empty<string>();

            var users = DbService.Database.Users.GetUsersFromTenant(EditorWrapper.CurrentTenantId)?.ToList();
            if (users != null)
            {
                // Remove disabled users
                users.RemoveAll(x => x.Disabled);
                ValidUsers = users;

                // Populate email list for dropdown
                ValidUserEmails = ValidUsers.Where(u => !string.IsNullOrEmpty(u.Emails)).Select(x => x.Emails).ToList();
            }
        }

        /// <summary>
        /// Finds the key stored for this dataset object; the fallbacks yield the raw name or
        /// "Unknown" when the object is not in the lookup.
        /// </summary>
        private string GetDatasetDisplayName(TblDataset dataset)
        {
            return _datasetLookup.FirstOrDefault(kvp => kvp.Value == dataset).Key ?? dataset.DatasetName ?? "Unknown";
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each calling NotifyParent(false);
        /// DatasetId is written before the process name check, so it is already updated even when
        /// that check fails.
        /// </summary>
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages.Clear();

            if (ActionStep == null)
            {
                ValidationErrorMessages.Add("Action step is null.");
                NotifyParent(false);
                return;
            }

            // Validate dataset selection
            if (string.IsNullOrEmpty(SelectedDatasetName))
            {
                ValidationErrorMessages.Add("Please select a dataset to analyze.");
                NotifyParent(false);
                return;
            }

            // Catches a selected name that is not a current lookup key, so only a listed dataset's
            // id is stored.
            if (!_datasetLookup.TryGetValue(SelectedDatasetName, out var dataset))
            {
                ValidationErrorMessages.Add("Selected dataset is not valid.");
                NotifyParent(false);
                return;
            }

            // Set dataset ID
            ActionStep.DatasetId = dataset.DatasetId;

            // Validate process name
            if (string.IsNullOrWhiteSpace(ActionStep.ProcessName))
            {
                ValidationErrorMessages.Add("Please enter a process name for the SOP document.");
                NotifyParent(false);
                return;
            }

            // Set resource column flag
            HasResourceColumn = !string.IsNullOrWhiteSpace(dataset.ResourceColumnName);

            // Disable resource section if no resource column
            if (ActionStep.IncludeResourceSection && !HasResourceColumn)
            {
                // Unchecked silently instead of raising an error, so a step saved for a dataset
                // without a resource column never asks for the roles section.
                ActionStep.IncludeResourceSection = false;
            }

            // Convert display language to ISO code
            if (SelectedLanguage != null && LanguageCodes.TryGetValue(SelectedLanguage, out var langCode))
            {
                // "German" becomes "de"; the code, not the display name, is what OnInitialized
                // maps back later.
                ActionStep.Language = langCode;
            }
            else
            {
                // A null or unmapped language name is stored as English.
                ActionStep.Language = "en";
            }

            // Convert selected email addresses to user IDs
            UserIds = new HashSet<Guid>();
            // Built from a fresh set, so ids that were stored but no longer match an enabled
            // user's address are dropped on save.
            if (SelectedUsers != null)
            {
                foreach (var email in SelectedUsers)
                {
                    // Matches the exact Emails string; when two users share an address, only the
                    // first in ValidUsers is added.
                    var user = ValidUsers?.FirstOrDefault(x => x.Emails == email);
                    if (user != null)
                    {
                        UserIds.Add(user.UserId);
                    }
                }
            }

            // An empty selection is saved as null, which OnInitialized treats the same as an empty
            // list.
            ActionStep.EmailUserIds = UserIds.Count > 0 ? UserIds.ToList() : null;

            // Reached only after every check has passed and ActionStep holds the converted values.
            NotifyParent(true);
        }

        /// <summary>
        /// Returns the working copy edited by the form and filled in by ValidateInputSettings.
        /// </summary>
        protected override ActionStepBase GetActionStep()
        {
            return ActionStep;
        }

        /// <summary>
        /// Sequence numbers are fixed literals per source position, as Blazor's diffing expects;
        /// the conditional blocks use numbers of their own so their presence or absence does not
        /// shift the others.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ActionStep == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-4");

            // Header with description
            builder.AddMarkupContent(2,
                "<div class=\"tw-p-3 tw-bg-blue-50 tw-rounded-md tw-border tw-border-blue-200\">" +
                "<div class=\"tw-font-semibold tw-text-blue-800 tw-mb-1\">AI SOP Framework</div>" +
                "<div class=\"tw-text-sm tw-text-blue-700\">" +
                "Generates an editable Word document (DOCX) with a Standard Operating Procedure " +
                "structure based on the discovered process from your event log." +
                "<ul class=\"tw-list-disc tw-ml-4 tw-mt-1\">" +
                "<li>Document Control with version tracking</li>" +
                "<li>Purpose, Scope, and Definitions</li>" +
                "<li>Step-by-step Procedure from activities</li>" +
                "<li>Roles and Responsibilities (RACI matrix)</li>" +
                "<li>KPIs and Risk Controls</li>" +
                "</ul></div></div>");

            // Dataset selection
            builder.OpenComponent<ValdetorDropdownTextSingle>(3);
            builder.AddComponentParameter(4, "LabelText", "Dataset to Analyze");
            builder.AddComponentParameter(5, "Items", DatasetDisplayNames);
            builder.AddComponentParameter(6, "PlaceholderText", "Please select a dataset");
            builder.AddComponentParameter(7, "SelectedItem", SelectedDatasetName);
            // Only the name changes here; DatasetId and HasResourceColumn are derived from it in
            // ValidateInputSettings.
            builder.AddComponentParameter(8, "SelectedItemChanged",
                EventCallback.Factory.Create<string>(this, value => { SelectedDatasetName = value; }));
            builder.CloseComponent();

            // Shown when LoadDatasets left the list empty, whether from a missing project id or
            // from no datasets.
            if (DatasetDisplayNames.Count == 0)
            {
                builder.AddMarkupContent(9,
                    "<div class=\"tw-text-sm tw-text-amber-600\">" +
                    "No enriched datasets found. Please run the enrichment pipeline on a dataset first." +
                    "</div>");
            }

            // Process name
            builder.OpenElement(10, "div");
            builder.AddMarkupContent(11,
                "<label class=\"tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1\">" +
                "Process Name <span class=\"tw-text-red-500\">*</span></label>");
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "placeholder", "e.g., Order to Cash, Purchase to Pay");
            builder.AddAttribute(15, "class", "tw-w-full tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-md tw-text-sm");
            // BindConverter formats a null ProcessName as an empty value.
            builder.AddAttribute(16, "value", BindConverter.FormatValue(ActionStep.ProcessName));
            // The binder writes the typed text back on the change event, which fires when the
            // value is committed, not on each keystroke.
            builder.AddAttribute(17, "onchange",
                EventCallback.Factory.CreateBinder(this, value => { ActionStep.ProcessName = value; }, ActionStep.ProcessName));
            // Tells the renderer the browser updates "value" itself, so the rendered attribute is
            // kept in step with the typed text.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(18,
                "<div class=\"tw-text-xs tw-text-gray-500 tw-mt-1\">" +
                "This name will appear as the document title and throughout the SOP." +
                "</div>");
            builder.CloseElement();

            // Language selection
            builder.OpenComponent<ValdetorDropdownTextSingle>(19);
            builder.AddComponentParameter(20, "LabelText", "Document Language");
            builder.AddComponentParameter(21, "Items", LanguageOptions);
            builder.AddComponentParameter(22, "PlaceholderText", "Select language");
            builder.AddComponentParameter(23, "SelectedItem", SelectedLanguage);
            builder.AddComponentParameter(24, "SelectedItemChanged",
                EventCallback.Factory.Create<string>(this, value => { SelectedLanguage = value; }));
            builder.CloseComponent();

            // Roles & responsibilities option
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "tw-mt-4");
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "class", "tw-flex tw-items-center tw-cursor-pointer");
            builder.OpenElement(29, "input");
            builder.AddAttribute(30, "type", "checkbox");
            builder.AddAttribute(31, "class", "tw-mr-2 tw-w-4 tw-h-4");
            // The current flag is rendered as the checkbox's checked attribute;
            // ValidateInputSettings may clear it later when the dataset has no resource column.
            builder.AddAttribute(32, "checked", BindConverter.FormatValue(ActionStep.IncludeResourceSection));
            builder.AddAttribute(33, "onchange",
                EventCallback.Factory.CreateBinder(this, value => { ActionStep.IncludeResourceSection = value; }, ActionStep.IncludeResourceSection));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(34, "<span>Include Roles & Responsibilities Section</span>");
            builder.CloseElement();
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-text-xs tw-text-gray-500 tw-ml-6 tw-mt-1");
            builder.AddMarkupContent(37, "When checked, generates a RACI matrix based on Resource column data.\r\n");
            // Warning driven by HasResourceColumn, which is stale until the next validation after
            // the dataset changes.
            if (!HasResourceColumn)
            {
                builder.AddMarkupContent(38, "<span class=\"tw-text-amber-600\"> (Resource column not configured for selected dataset)</span>");
            }
            builder.CloseElement();
            builder.CloseElement();

            // Process diagram option
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "tw-mt-2");
            builder.OpenElement(41, "label");
            builder.AddAttribute(42, "class", "tw-flex tw-items-center tw-cursor-pointer");
            builder.OpenElement(43, "input");
            builder.AddAttribute(44, "type", "checkbox");
            builder.AddAttribute(45, "class", "tw-mr-2 tw-w-4 tw-h-4");
            // Stored directly on ActionStep; ValidateInputSettings neither checks nor alters this
            // flag.
            builder.AddAttribute(46, "checked", BindConverter.FormatValue(ActionStep.IncludeBpmnDiagram));
            builder.AddAttribute(47, "onchange",
                EventCallback.Factory.CreateBinder(this, value => { ActionStep.IncludeBpmnDiagram = value; }, ActionStep.IncludeBpmnDiagram));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(48, "<span>Include Process Diagram</span>");
            builder.CloseElement();
            builder.AddMarkupContent(49,
                "<div class=\"tw-text-xs tw-text-gray-500 tw-ml-6 tw-mt-1\">" +
                "When checked, embeds a process flow diagram in the document." +
                "</div>");
            builder.CloseElement();

            // Email recipients
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-mt-4");
            builder.AddMarkupContent(52, "<div class=\"tw-font-semibold tw-text-gray-700 tw-mb-2\">Email Document (Optional)</div>");
            // The multi-select is rendered only when at least one enabled user has an address;
            // otherwise an informational note takes its place.
            if (ValidUserEmails != null && ValidUserEmails.Count > 0)
            {
                builder.OpenComponent<ValdetorDropdownTextMulti>(53);
                builder.AddComponentParameter(54, "LabelText", "Send document to");
                builder.AddComponentParameter(55, "Items", ValidUserEmails);
                builder.AddComponentParameter(56, "SelectedItems", SelectedUsers);
                builder.AddComponentParameter(57, "SelectedItemsChanged",
                    EventCallback.Factory.Create<string[]>(this, value => { SelectedUsers = value; }));
                builder.CloseComponent();
                builder.AddMarkupContent(58,
                    "<div class=\"tw-text-xs tw-text-gray-500 tw-mt-1\">" +
                    "Select users to receive the SOP document via email after generation. " +
                    "Leave empty to skip email." +
                    "</div>");
            }
            else
            {
                builder.AddMarkupContent(59,
                    "<div class=\"tw-text-sm tw-text-gray-500\">" +
                    "No users available for email. Users will be loaded from the tenant." +
                    "</div>");
            }
            builder.CloseElement();

            // Custom email subject
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-mt-4");
            builder.AddMarkupContent(62,
                "<label class=\"tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1\">" +
                "Custom Email Subject (Optional)" +
                "</label>");
            builder.OpenElement(63, "input");
            builder.AddAttribute(64, "type", "text");
            builder.AddAttribute(65, "placeholder", "SOP Framework Document - [Process Name]");
            builder.AddAttribute(66, "class", "tw-w-full tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-md tw-text-sm");
            // Free text saved as typed; the placeholder is only a hint and is never written to
            // EmailSubject.
            builder.AddAttribute(67, "value", BindConverter.FormatValue(ActionStep.EmailSubject));
            builder.AddAttribute(68, "onchange",
                EventCallback.Factory.CreateBinder(this, value => { ActionStep.EmailSubject = value; }, ActionStep.EmailSubject));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Closes the outer container opened at the start of the render.
            builder.CloseElement();
        }
    }
}
