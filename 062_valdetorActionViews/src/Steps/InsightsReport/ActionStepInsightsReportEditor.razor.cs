/*
 * A Blazor editor that configures an insights-report action step: one dataset from the current
 * project, a force-regenerate flag, and optional email recipients chosen from the tenant's users.
 * OnInitialized builds a fresh step from any existing step's settings, loads datasets and users,
 * and pre-selects values from the saved configuration. The render tree binds dropdowns and a
 * checkbox to component state. ValidateInputSettings turns the chosen display name and emails back
 * into ids on the step and reports the outcome through NotifyParent. The display-name dictionary
 * and user lists are filled at initialization and read again at validation, so they must be loaded
 * before validation runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.ActionViews.Steps;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Studio.ActionSteps;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.ActionViews.Steps.InsightsReport
{
    public class ActionStepInsightsReportEditor : ActionStepsEditorBase
    {
        /// <summary>
        /// The step being edited; the checkbox writes to it directly, and validation writes the
        /// dataset id and recipient ids.
        /// </summary>
        public ActionStepInsightsReport ActionStep { get; set; }
        /// <summary>
        /// Holds a key of _datasetLookup, which can differ from the raw dataset name when an id
        /// suffix was added.
        /// </summary>
        public string SelectedDatasetName { get; set; }
        /// <summary>
        /// Holds the same keys as _datasetLookup, in dataset-name order, and is the dropdown's item
        /// list.
        /// </summary>
        public List<string> DatasetDisplayNames { get; set; } = new List<string>();

        /// <summary>
        /// Maps display name to dataset for saving the selection
        /// </summary>
        private Dictionary<string, TblDataset> _datasetLookup = new Dictionary<string, TblDataset>();

        /// <summary>
        /// Valid users that can receive email reports
        /// </summary>
        public List<TblUser> ValidUsers { get; set; }

        /// <summary>
        /// Valid user emails for display
        /// </summary>
        public List<string> ValidUserEmails { get; set; }

        /// <summary>
        /// Selected user emails to send reports to
        /// </summary>
        public string[] SelectedUsers { get; set; }

        /// <summary>
        /// User IDs to send email to
        /// </summary>
        public HashSet<Guid> UserIds { get; set; } = new HashSet<Guid>();

        /// <summary>
        /// Used only by LoadDatasets and LoadUsers.
        /// </summary>
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        protected override void OnInitialized()
        {
            // A new instance is always created, and an existing step only contributes its settings
            // through SaveSettings and LoadSettings, so the existing object is never the one
            // edited here.
            ActionStep = new ActionStepInsightsReport();

            // Load existing config if editing
            if (EditorWrapper.ExistingActionStep != null)
            {
                // Settings must be loaded before the DatasetId and EmailUserIds checks below read
                // them.
                ActionStep.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
            }

            // Load available datasets
            LoadDatasets();

            // Load all users for email selection
            LoadUsers();

            // Pre-select current dataset if available
            if (ActionStep.DatasetId != Guid.Empty)
            {
                // Needs LoadDatasets to have run first; if the saved dataset is no longer in the
                // operable list, nothing is selected here and the single-dataset fallback below
                // may apply.
                var currentDataset = _datasetLookup.Values.FirstOrDefault(d => d.DatasetId == ActionStep.DatasetId);
                if (currentDataset != null)
                {
                    SelectedDatasetName = GetDatasetDisplayName(currentDataset);
                }
            }

            // Auto-select the only available dataset when there's exactly one
            if (string.IsNullOrEmpty(SelectedDatasetName) && DatasetDisplayNames.Count == 1)
            {
                // Applies only when the saved configuration gave no selection, so a valid saved
                // choice is never replaced.
                SelectedDatasetName = DatasetDisplayNames[0];
                Logger.LogInformation("Auto-selected the only available dataset: {DatasetName}", SelectedDatasetName);
            }

            // Pre-select existing email users from saved config
            if (ActionStep.EmailUserIds != null && ActionStep.EmailUserIds.Count > 0)
            {
                // A set, so two saved users with the same email string give one dropdown entry.
                var selectedEmails = new HashSet<string>();
                foreach (var userId in ActionStep.EmailUserIds)
                {
                    // Every saved id is kept here, even for users that are disabled or gone, but
                    // validation rebuilds UserIds from the selected emails, so such ids are
                    // dropped on the next save.
                    UserIds.Add(userId);
                    var user = ValidUsers?.FirstOrDefault(u => u.UserId == userId);
                    if (user != null && !string.IsNullOrEmpty(user.Emails))
                    {
                        selectedEmails.Add(user.Emails);
                    }
                }
                SelectedUsers = selectedEmails.ToArray();
            }

            // Auto-select the only available email when there's exactly one
            if (SelectedUsers == null || SelectedUsers.Length == 0)
            {
                // LoadUsers always leaves this list non-null; with a null list the comparison
                // would be false rather than throwing.
                if (ValidUserEmails?.Count == 1)
                {
                    // Reached only when no saved recipient resolved to an email.
                    SelectedUsers = new[] { ValidUserEmails[0] };
                    Logger.LogInformation("Auto-selected the only available email: {Email}", ValidUserEmails[0]);
                }
            }
        }

        private void LoadDatasets()
        {
            // Both collections are cleared together so names and lookup keys stay in step.
            DatasetDisplayNames.Clear();
            _datasetLookup.Clear();

            var projectId = EditorWrapper.CurrentProjectId;
            // Without a project the lists stay empty, and the render shows the no-datasets
            // message.
            if (projectId == Guid.Empty)
            {
                Logger.LogWarning("No project ID available for loading datasets");
                return;
            }

            // Load the datasets the user can operate on
            var enrichedDatasets = DbService.Database.Datasets
                .GetUserOperableDatasetsForProject(projectId)?.ToList();

            if (enrichedDatasets == null || enrichedDatasets.Count == 0)
            {
                Logger.LogWarning("No enriched datasets found for project {ProjectId}", projectId);
                return;
            }

            // OrderBy keeps the query order among equal names. For example, two datasets named
            // Sales become Sales and then Sales followed by the second one's id in parentheses.
            foreach (var dataset in enrichedDatasets.OrderBy(d => d.DatasetName))
            {
                var displayName = dataset.DatasetName ?? "Unknown";
                // A name already taken, by a dataset with the same name or another unnamed one,
                // gets the dataset id appended, so each entry maps to its own dataset.
                if (_datasetLookup.ContainsKey(displayName))
                {
                    displayName = $"{displayName} ({dataset.DatasetId})";
                }
                DatasetDisplayNames.Add(displayName);
                // The indexer overwrites any existing entry instead of throwing as Add would.
                _datasetLookup[displayName] = dataset;
            }

            Logger.LogInformation("Loaded {Count} enriched datasets from project {ProjectId}",
                DatasetDisplayNames.Count, projectId);
        }

        private void LoadUsers()
        {
            ValidUsers = new List<TblUser>();
            ValidUserEmails = new List<string>();
            // Starts empty, and OnInitialized treats an empty array as nothing selected.
            SelectedUsers = Array.Empty<string>();

            // A null result leaves all three collections empty.
            var tenantUsers = DbService.Database.Users.GetUsersFromTenant(EditorWrapper.CurrentTenantId);
            var allUsers = tenantUsers?.ToList();
            if (allUsers != null)
            {
                // Remove disabled users
                allUsers.RemoveAll(x => x.Disabled);
                ValidUsers = allUsers;
                // Users without an email stay in ValidUsers but are not offered. Duplicate email
                // strings are not removed here.
                ValidUserEmails = ValidUsers
                    .Where(u => !string.IsNullOrEmpty(u.Emails))
                    .Select(x => x.Emails)
                    .ToList();
            }
        }

        /// <summary>
        /// The dataset's key in the lookup, which may carry its id when its name was taken.
        /// </summary>
        private string GetDatasetDisplayName(TblDataset dataset)
        {
            // Matches on the dataset reference, which works because callers pass values taken from
            // the lookup. When nothing matches, the default pair's null Key falls through to the
            // dataset name and then to Unknown.
            return _datasetLookup.FirstOrDefault(kvp => kvp.Value == dataset).Key ?? dataset.DatasetName ?? "Unknown";
        }

        public override void ValidateInputSettings()
        {
            // Cleared on every call, so only the messages from this check remain.
            ValidationErrorMessages.Clear();

            if (ActionStep == null)
            {
                ValidationErrorMessages.Add("Action step is null.");
                NotifyParent(false);
                return;
            }

            if (string.IsNullOrEmpty(SelectedDatasetName))
            {
                ValidationErrorMessages.Add("Please select a dataset to analyze.");
                NotifyParent(false);
                return;
            }

            // Look up the dataset by display name
            if (!_datasetLookup.TryGetValue(SelectedDatasetName, out var dataset))
            {
                ValidationErrorMessages.Add("Selected dataset is not valid.");
                NotifyParent(false);
                return;
            }

            // Written only after every check passes; a failed validation leaves the step's
            // previous DatasetId in place.
            ActionStep.DatasetId = dataset.DatasetId;

            // Update UserIds based on selected emails
            UserIds = new HashSet<Guid>();
            // Each email maps to the first user whose email string matches, so when two users
            // share an address only the first one's id is added.
            if (SelectedUsers != null)
            {
                foreach (var email in SelectedUsers)
                {
                    var user = ValidUsers?.FirstOrDefault(x => x.Emails == email);
                    if (user != null)
                    {
                        UserIds.Add(user.UserId);
                    }
                }
            }

            // Save selected user IDs to the action step for email report sending
            ActionStep.EmailUserIds = UserIds.Count > 0 ? UserIds.ToList() : null;

            // An empty recipient set has been stored as null rather than an empty list before the
            // parent is told the settings are valid.
            NotifyParent(true);
        }

        protected override ActionStepBase GetActionStep()
        {
            // Returns the same instance the UI and validation modify.
            return ActionStep;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until OnInitialized has created the step.
            if (ActionStep == null)
            {
                return;
            }

            // Sequence numbers are fixed literals, and each conditional branch uses its own
            // numbers so the Blazor diff can match elements between renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-4");
            builder.AddMarkupContent(2,
                "<div class=\"tw-p-3 tw-bg-blue-50 tw-rounded-md tw-border tw-border-blue-200\">" +
                "<div class=\"tw-font-semibold tw-text-blue-800 tw-mb-1\">AI Insights Report</div>" +
                "<div class=\"tw-text-sm tw-text-blue-700\">" +
                "Generates a comprehensive process analysis with 12 sections including: " +
                "Event Log Quality, Basic Statistics, Process Model, Bottleneck Analysis, " +
                "Case Duration, Variant Analysis, Root Cause Analysis, and more. " +
                "Results are cached in an \"Insights\" folder in the project." +
                "</div></div>");

            // Dataset selection
            builder.OpenComponent<ValdetorDropdownTextSingle>(3);
            builder.AddComponentParameter(4, "LabelText", "Dataset to Analyze");
            builder.AddComponentParameter(5, "Items", DatasetDisplayNames);
            builder.AddComponentParameter(6, "PlaceholderText", "Please select a dataset");
            builder.AddComponentParameter(7, "SelectedItem", SelectedDatasetName);
            // Only the display name is stored here; it is resolved to a dataset id during
            // validation.
            builder.AddComponentParameter(8, "SelectedItemChanged",
                EventCallback.Factory.Create<string>(this, value => { SelectedDatasetName = value; }));
            builder.CloseComponent();

            // Shown whenever the list is empty, including when no project id was available.
            if (DatasetDisplayNames.Count == 0)
            {
                builder.AddMarkupContent(9,
                    "<div class=\"tw-text-sm tw-text-amber-600\">" +
                    "No enriched datasets found. Please run the enrichment pipeline on a dataset first." +
                    "</div>");
            }

            // Force regenerate option
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-mt-4");
            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-cursor-pointer");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "type", "checkbox");
            builder.AddAttribute(16, "class", "tw-mr-2 tw-w-4 tw-h-4");
            // The manual equivalent of a checked binding: the value is formatted for the
            // attribute, and the binder below parses the change event back into a bool.
            builder.AddAttribute(17, "checked", BindConverter.FormatValue(ActionStep.ForceRegenerate));
            builder.AddAttribute(18, "onchange",
                EventCallback.Factory.CreateBinder(this, value => { ActionStep.ForceRegenerate = value; }, ActionStep.ForceRegenerate));
            // Tells the renderer that the browser can change checked, so it updates its recorded
            // attribute value after the event.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(19, "<span>Force Regenerate</span>");
            builder.CloseElement();
            builder.AddMarkupContent(20,
                "<div class=\"tw-text-xs tw-text-gray-500 tw-ml-6 tw-mt-1\">" +
                "When checked, regenerates all sections even if they already exist. " +
                "When unchecked, skips sections that have already been generated." +
                "</div>");
            builder.CloseElement();

            // Email recipients
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-mt-4");
            builder.AddMarkupContent(23, "<div class=\"tw-font-semibold tw-text-gray-700 tw-mb-2\">Email Report (Optional)</div>");
            // When no user has an email, explanatory text is shown instead, and SelectedUsers
            // keeps its current value.
            if (ValidUserEmails != null && ValidUserEmails.Count > 0)
            {
                builder.OpenComponent<ValdetorDropdownTextMulti>(24);
                builder.AddComponentParameter(25, "LabelText", "Send report to");
                builder.AddComponentParameter(26, "Items", ValidUserEmails);
                builder.AddComponentParameter(27, "SelectedItems", SelectedUsers);
                // Only the email strings are stored; validation looks up the user ids for them.
                builder.AddComponentParameter(28, "SelectedItemsChanged",
                    EventCallback.Factory.Create<string[]>(this, value => { SelectedUsers = value; }));
                builder.CloseComponent();
                builder.AddMarkupContent(29,
                    "<div class=\"tw-text-xs tw-text-gray-500 tw-mt-1\">" +
                    "Select users to receive the generated reports via email. " +
                    "Leave empty to skip email." +
                    "</div>");
            }
            else
            {
                builder.AddMarkupContent(30,
                    "<div class=\"tw-text-sm tw-text-gray-500\">" +
                    "No users available for email. Users will be loaded from the tenant." +
                    "</div>");
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
