/*
 * Builds the settings screen for a GRC report step: one dataset from the current project, a report
 * language, whether an Excel case list is included, optional email recipients from the tenant and
 * an optional email subject. OnInitialized copies any existing step's settings into a fresh
 * ActionStepGrcReport, loads the dataset and user lists, then maps the stored dataset id, language
 * code and recipient ids back to the names and emails the dropdowns show. The dropdowns change
 * only the editor's own fields; ValidateInputSettings turns them back into the step's DatasetId,
 * Language and EmailUserIds and reports the outcome through NotifyParent. The checkbox and subject
 * input write straight into the step, which GetActionStep returns as is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.ActionSteps.AIReports.Grc;
using valdetor.Engine.Actions;

namespace valdetor.ActionViews.Steps.GrcReport
{
    /// <summary>
    /// Editor UI component for configuring the GRC Report action step
    /// </summary>
    public class ActionStepGrcReportEditor : ActionStepsEditorBase
    {
        /// <summary>
        /// The action step instance being edited
        /// </summary>
        public ActionStepGrcReport ActionStep { get; set; }

        /// <summary>
        /// List of available datasets for selection (display names)
        /// </summary>
        public List<string> DatasetDisplayNames { get; set; } = new List<string>();

        /// <summary>
        /// Selected dataset name for dropdown
        /// </summary>
        public string? SelectedDatasetName { get; set; }

        /// <summary>
        /// Dictionary mapping dataset display names to TblDataset objects
        /// </summary>
        private Dictionary<string, TblDataset> _datasetLookup = new Dictionary<string, TblDataset>();

        /// <summary>
        /// Available languages for the report
        /// </summary>
        public List<string> LanguageOptions { get; set; } = new List<string> { "English", "German", "French", "Spanish", "Italian", "Portuguese", "Dutch" };

        /// <summary>
        /// Selected language for the report
        /// </summary>
        public string SelectedLanguage { get; set; } = "English";

        /// <summary>
        /// Language code mapping
        /// </summary>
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

        /// <summary>
        /// Available users for email distribution
        /// </summary>
        public List<TblUser> ValidUsers { get; set; }

        /// <summary>
        /// Email addresses of valid users
        /// </summary>
        public List<string> ValidUserEmails { get; set; }

        /// <summary>
        /// Selected user emails for email distribution
        /// </summary>
        public string[] SelectedUsers { get; set; }

        /// <summary>
        /// User IDs of selected users
        /// </summary>
        public HashSet<Guid> UserIds { get; set; } = new HashSet<Guid>();

        /// <summary>
        /// Database service to access database
        /// </summary>
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Initializes the component
        /// </summary>
        protected override void OnInitialized()
        {
            // Initialize action step
            ActionStep = new ActionStepGrcReport();

            // Load existing settings if editing
            if (EditorWrapper.ExistingActionStep != null)
            {
                // Settings are copied through a SaveSettings and LoadSettings round trip, so the
                // editor works on its own new instance and the existing step object is not changed
                // by editing.
                ActionStep.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
            }

            // Load datasets for the dropdown
            LoadDatasets();

            // Load users for email distribution
            LoadUsers();

            // Set selected dataset name if editing and dataset is set
            if (ActionStep.DatasetId != Guid.Empty)
            {
                // Both lists must be loaded before this point. If the stored dataset is no longer
                // among the operable ones, no name is selected here, and the auto-select below can
                // then pick the single remaining dataset instead.
                var dataset = _datasetLookup.Values.FirstOrDefault(d => d.DatasetId == ActionStep.DatasetId);
                if (dataset != null)
                {
                    // Uses the lookup key rather than the raw name, so a dataset whose name was
                    // taken gets its suffixed key, which is what the dropdown items contain.
                    SelectedDatasetName = GetDatasetDisplayName(dataset);
                }
            }

            // Auto-select if only one dataset is available
            if (string.IsNullOrEmpty(SelectedDatasetName) && DatasetDisplayNames.Count == 1)
            {
                // With exactly one dataset and nothing selected, that dataset is chosen without
                // user input.
                SelectedDatasetName = DatasetDisplayNames[0];
                Logger.LogInformation("Auto-selected the only available dataset: {DatasetName}", SelectedDatasetName);
            }

            // Set selected language if editing
            if (!string.IsNullOrEmpty(ActionStep.Language))
            {
                // Reverse lookup from the stored code to a display name, e.g. "de" gives "German".
                // An unknown code yields a default pair whose Key is null, so "English" stays
                // selected and validation later saves "en".
                var langKey = LanguageCodes.FirstOrDefault(kvp => kvp.Value == ActionStep.Language).Key;
                if (!string.IsNullOrEmpty(langKey))
                {
                    SelectedLanguage = langKey;
                }
            }

            // Convert Guid email recipients to email addresses for the dropdown selection
            if (ActionStep.EmailUserIds != null && ActionStep.EmailUserIds.Count > 0)
            {
                // A set, so two stored ids whose users share one email give a single dropdown
                // entry.
                var list = new HashSet<string>();
                foreach (var userId in ActionStep.EmailUserIds)
                {
                    // Every stored id goes in here, but validation replaces UserIds with a set
                    // built from the selected emails, so ids of users who are disabled, gone or
                    // without an email are dropped on the next save.
                    UserIds.Add(userId);
                    // ValidUsers must already be loaded; LoadUsers also resets SelectedUsers,
                    // which is why this conversion has to run after it.
                    var user = this.ValidUsers?.FirstOrDefault(u => u.UserId == userId);
                    if (user != null && !string.IsNullOrEmpty(user.Emails))
                    {
                        list.Add(user.Emails);
                    }
                }
                // Replaces the empty array from LoadUsers, even when none of the stored ids
                // resolved to an email.
                this.SelectedUsers = list.ToArray();
            }

            // Auto-select the only user if none selected
            if (this.SelectedUsers == null || this.SelectedUsers.Length == 0)
            {
                // If no stored recipient resolved and the tenant has exactly one user with an
                // email, that user becomes a recipient. The null-conditional count compares as
                // false when the list is null.
                if (this.ValidUserEmails?.Count == 1)
                {
                    this.SelectedUsers = new string[] { this.ValidUserEmails[0] };
                    Logger.LogInformation("Auto-selected the only available email: {Email}", this.ValidUserEmails[0]);
                }
            }
        }

        /// <summary>
        /// Load available user-operable enriched datasets.
        /// </summary>
        private void LoadDatasets()
        {
            // Names and lookup are cleared together because every display name must be a key of
            // _datasetLookup for validation to resolve it.
            this.DatasetDisplayNames.Clear();
            _datasetLookup.Clear();

            // Without a project the lists stay empty, and the render shows the "No enriched
            // datasets found" notice.
            var projectId = EditorWrapper.CurrentProjectId;
            if (projectId == Guid.Empty)
            {
                Logger.LogWarning("No project ID available for loading datasets");
                return;
            }

            // A null result from the repository is treated the same as an empty list.
            var datasets = DbService.Database.Datasets.GetUserOperableDatasetsForProject(projectId)?.ToList();

            if (datasets == null || datasets.Count == 0)
            {
                Logger.LogWarning("No enriched datasets found for project {ProjectId}", projectId);
                return;
            }

            // Sorting by name means the first dataset with a given name keeps the plain name. For
            // example, names "Beta", null, "Alpha", "Alpha" sort as null, "Alpha", "Alpha", "Beta"
            // and are shown as "Unknown", "Alpha", "Alpha (id)", "Beta", since the default string
            // ordering puts null first.
            foreach (var dataset in datasets.OrderBy(d => d.DatasetName))
            {
                // A dataset without a name is listed as "Unknown".
                var displayName = dataset.DatasetName ?? "Unknown";
                // A name already taken, by a dataset with the same name or another unnamed one,
                // gets the dataset id appended, so each entry maps to its own dataset.
                if (_datasetLookup.ContainsKey(displayName))
                {
                    // The id in the suffix keeps entries apart when the plain name is already
                    // taken.
                    displayName = $"{displayName} ({dataset.DatasetId})";
                }
                this.DatasetDisplayNames.Add(displayName);
                // The indexer is used instead of Add, so a key that already exists is overwritten
                // rather than throwing.
                _datasetLookup[displayName] = dataset;
            }

            // The count is taken after filtering, so it equals the number of dropdown entries.
            Logger.LogInformation("Loaded {Count} enriched datasets from project {ProjectId}", this.DatasetDisplayNames.Count, projectId);
        }

        /// <summary>
        /// Load available users for email distribution
        /// </summary>
        private void LoadUsers()
        {
            // Resetting all three lists first leaves them empty, not null, when the tenant query
            // returns nothing.
            this.ValidUsers = new List<TblUser>();
            this.ValidUserEmails = new List<string>();
            this.SelectedUsers = Array.Empty<string>();

            // A null result from the query keeps the empty lists set just above.
            var users = DbService.Database.Users.GetUsersFromTenant(EditorWrapper.CurrentTenantId)?.ToList();
            if (users != null)
            {
                // Users whose Disabled flag is true are removed before both lists are built, so
                // they can neither be picked nor resolved back to ids.
                users.RemoveAll(x => x.Disabled == true);
                this.ValidUsers = users;
                // Only users with a non-empty email are offered. Two users sharing one email show
                // up twice, and validation maps that email to the first of them.
                this.ValidUserEmails = this.ValidUsers
                    .Where(u => !string.IsNullOrEmpty(u.Emails))
                    .Select(x => x.Emails)
                    .ToList();
            }
        }

        /// <summary>
        /// Get the display name for a dataset
        /// </summary>
        private string GetDatasetDisplayName(TblDataset dataset)
        {
            // The dataset's key in the lookup, which may carry its id when its name was taken.
            return _datasetLookup.FirstOrDefault(kvp => kvp.Value == dataset).Key ?? dataset.DatasetName ?? "Unknown";
        }

        /// <summary>
        /// Validates the input settings before saving
        /// </summary>
        public override void ValidateInputSettings()
        {
            // Clearing first means each run reports only the errors found in that run.
            ValidationErrorMessages.Clear();

            if (ActionStep == null)
            {
                ValidationErrorMessages.Add("Action step is null.");
                NotifyParent(false);
                return;
            }

            // The first failed check reports false and returns, so at most one message is added
            // per run.
            if (string.IsNullOrEmpty(SelectedDatasetName))
            {
                ValidationErrorMessages.Add("Please select a dataset to analyze.");
                NotifyParent(false);
                return;
            }

            // Get the actual dataset ID from the lookup
            if (!_datasetLookup.TryGetValue(SelectedDatasetName, out var selectedDataset))
            {
                // Catches a selected name that is not a current key, since the dataset id can be
                // taken only from the lookup.
                ValidationErrorMessages.Add("Selected dataset is not valid.");
                NotifyParent(false);
                return;
            }

            // Set the selected dataset
            ActionStep.DatasetId = selectedDataset.DatasetId;

            // Set language
            if (SelectedLanguage != null && LanguageCodes.TryGetValue(SelectedLanguage, out var langCode))
            {
                // Maps the display name to its stored code, e.g. "French" gives "fr".
                ActionStep.Language = langCode;
            }
            else
            {
                // A null or unknown display name falls back to English.
                ActionStep.Language = "en";
            }

            // Convert email addresses from dropdown to Guids for storage
            this.UserIds = new HashSet<Guid>();
            // Emails are turned back into user ids here because the step stores ids, not
            // addresses.
            if (SelectedUsers != null)
            {
                foreach (var email in SelectedUsers)
                {
                    // Exact, case-sensitive match on the email; an email with no matching user is
                    // skipped without an error.
                    var user = this.ValidUsers?.FirstOrDefault(x => x.Emails == email);
                    if (user != null)
                    {
                        this.UserIds.Add(user.UserId);
                    }
                }
            }

            // No recipients is stored as null rather than an empty list; on load, null and an
            // empty list are both read as no recipients.
            this.ActionStep.EmailUserIds = UserIds.Count > 0 ? UserIds.ToList() : null;

            // Reached only after every check has passed and the step's fields have been written.
            NotifyParent(true);
        }

        /// <summary>
        /// Get the action step for saving
        /// </summary>
        protected override ActionStepBase GetActionStep()
        {
            // The same instance the editor changes. Its dataset, language and recipients reflect
            // only the latest ValidateInputSettings run, while IncludeCaseList and EmailSubject
            // change as the user edits.
            return this.ActionStep;
        }

        /// <summary>
        /// Renders the editor
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered while there is no step to bind the checkbox and subject input
            // to.
            if (ActionStep == null)
            {
                return;
            }

            // Sequence numbers are fixed literals in source order, and the conditional blocks use
            // their own numbers (9, 30 to 35, 36) so the diff can match frames between renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-4");

            // Description of the report
            builder.AddMarkupContent(2, """
                <div class="tw-p-3 tw-bg-blue-50 tw-rounded-md tw-border tw-border-blue-200">
                    <div class="tw-font-semibold tw-text-blue-800 tw-mb-1">AI GRC Report</div>
                    <div class="tw-text-sm tw-text-blue-700">
                        Generates a Governance, Risk, and Compliance report by analyzing enrichment columns
                        that act as control definitions. Boolean columns where TRUE indicates a violation.
                        <ul class="tw-list-disc tw-ml-4 tw-mt-1">
                            <li>Compliance dashboard with heat map by category</li>
                            <li>Control-by-control violation analysis</li>
                            <li>Risk level assessment</li>
                            <li>Exportable case violation list (Excel)</li>
                        </ul>
                    </div>
                </div>
                """);

            // Dataset selection
            builder.OpenComponent<ValdetorDropdownTextSingle>(3);
            builder.AddComponentParameter(4, "LabelText", "Dataset to Analyze");
            // Passes the list object itself, which LoadDatasets clears and refills in place.
            builder.AddComponentParameter(5, "Items", DatasetDisplayNames);
            builder.AddComponentParameter(6, "PlaceholderText", "Please select a dataset");
            // Selection is by display name; it becomes a dataset id only during validation.
            builder.AddComponentParameter(7, "SelectedItem", SelectedDatasetName);
            // Updates only the editor's field, so ActionStep.DatasetId keeps its old value until
            // the next validation.
            builder.AddComponentParameter(8, "SelectedItemChanged",
                EventCallback.Factory.Create<string>(this, value => SelectedDatasetName = value));
            builder.CloseComponent();

            if (DatasetDisplayNames.Count == 0)
            {
                builder.AddMarkupContent(9, """
                    <div class="tw-text-sm tw-text-amber-600">
                        No enriched datasets found. Please run the enrichment pipeline on a dataset first.
                    </div>
                    """);
            }

            // Language selection
            builder.OpenComponent<ValdetorDropdownTextSingle>(10);
            builder.AddComponentParameter(11, "LabelText", "Report Language");
            builder.AddComponentParameter(12, "Items", LanguageOptions);
            builder.AddComponentParameter(13, "PlaceholderText", "Select language");
            // Holds a display name such as "Spanish"; validation converts it to its code.
            builder.AddComponentParameter(14, "SelectedItem", SelectedLanguage);
            builder.AddComponentParameter(15, "SelectedItemChanged",
                EventCallback.Factory.Create<string>(this, value => SelectedLanguage = value));
            builder.CloseComponent();

            // Case violation list option
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-mt-4");
            builder.OpenElement(18, "label");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-cursor-pointer");
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "type", "checkbox");
            builder.AddAttribute(22, "class", "tw-mr-2 tw-w-4 tw-h-4");
            // FormatValue turns the bool into the value used for the checked attribute, binding
            // this checkbox directly to the step rather than to an editor field.
            builder.AddAttribute(23, "checked", BindConverter.FormatValue(ActionStep.IncludeCaseList));
            // The binder converts the change event's value to a bool and writes it into the step
            // straight away, with no validation step in between.
            builder.AddAttribute(24, "onchange",
                EventCallback.Factory.CreateBinder(this, (bool value) => ActionStep.IncludeCaseList = value, ActionStep.IncludeCaseList));
            // Marks checked as the attribute this event updates, so the rendered box stays in step
            // with the user's click.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(25, "<span>Include Case Violation List (Excel)</span>");
            builder.CloseElement();
            builder.AddMarkupContent(26, """
                <div class="tw-text-xs tw-text-gray-500 tw-ml-6 tw-mt-1">
                    When checked, generates an Excel spreadsheet with all case violations for remediation tracking.
                </div>
                """);
            builder.CloseElement();

            // Email recipients
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-mt-4");
            builder.AddMarkupContent(29, "<div class=\"tw-font-semibold tw-text-gray-700 tw-mb-2\">Email Report (Optional)</div>");
            // The multi-select is shown only when at least one user has an email; otherwise a
            // notice takes its place.
            if (ValidUserEmails != null && ValidUserEmails.Count > 0)
            {
                builder.OpenComponent<ValdetorDropdownTextMulti>(30);
                builder.AddComponentParameter(31, "LabelText", "Send report to");
                builder.AddComponentParameter(32, "Items", ValidUserEmails);
                // SelectedUsers is never null after OnInitialized, because LoadUsers sets it to an
                // empty array.
                builder.AddComponentParameter(33, "SelectedItems", SelectedUsers);
                builder.AddComponentParameter(34, "SelectedItemsChanged",
                    EventCallback.Factory.Create<string[]>(this, value => SelectedUsers = value));
                builder.CloseComponent();
                builder.AddMarkupContent(35, """
                    <div class="tw-text-xs tw-text-gray-500 tw-mt-1">
                        Select users to receive the GRC Report via email after generation.
                        Leave empty to skip email.
                    </div>
                    """);
            }
            else
            {
                builder.AddMarkupContent(36, """
                    <div class="tw-text-sm tw-text-gray-500">
                        No users available for email. Users will be loaded from the tenant.
                    </div>
                    """);
            }
            builder.CloseElement();

            // Custom email subject
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-mt-4");
            builder.AddMarkupContent(39, """
                <label class="tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1">
                    Custom Email Subject (Optional)
                </label>
                """);
            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "type", "text");
            builder.AddAttribute(42, "placeholder", "GRC Compliance Report - [Dataset Name]");
            builder.AddAttribute(43, "class", "tw-w-full tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-md tw-text-sm");
            // Binds the subject text directly to the step; a null subject shows the placeholder.
            builder.AddAttribute(44, "value", BindConverter.FormatValue(ActionStep.EmailSubject));
            // Bound to onchange, so the subject is written when the input commits its value, for
            // example on losing focus, not on each keystroke.
            builder.AddAttribute(45, "onchange",
                EventCallback.Factory.CreateBinder(this, (string value) => ActionStep.EmailSubject = value, ActionStep.EmailSubject));
            // Marks value as updated by this event, so the text box keeps what the user typed
            // across re-renders.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Closes the outer container opened at the start of the render.
            builder.CloseElement();
        }
    }
}
