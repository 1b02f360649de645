using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst;

namespace valdetor.ActionViews.Steps.ProcessAnalystReport;

/// <summary>
/// Editor for the Process Analyst Report action step.
/// Allows configuration of dataset selection and email notification.
/// </summary>
public partial class ActionStepProcessAnalystReportEditor : ActionStepsEditorBase
{
    /// <summary>
    /// Gets or sets the Process Analyst Report action step being edited.
    /// </summary>
    public ActionStepProcessAnalystReport ActionStep { get; set; } = null!;

    /// <summary>
    /// Gets or sets the selected dataset name for display.
    /// </summary>
    public string? SelectedDatasetName { get; set; }

    /// <summary>
    /// Gets or sets the list of display names for datasets in the dropdown.
    /// </summary>
    public List<string> DatasetDisplayNames { get; set; } = new();

    /// <summary>
    /// Mapping of display names to dataset objects for easy lookup.
    /// </summary>
    private Dictionary<string, TblDataset> _datasetLookup = new();

    /// <summary>
    /// List of valid users for email selection.
    /// </summary>
    public List<TblUser> ValidUsers { get; set; } = null!;

    /// <summary>
    /// List of valid user emails for dropdown display.
    /// </summary>
    public List<string> ValidUserEmails { get; set; } = null!;

    /// <summary>
    /// List of selected user emails for email dispatch.
    /// </summary>
    public string[] SelectedUsers { get; set; } = null!;

    /// <summary>
    /// Language options for the report.
    /// </summary>
    public List<string> LanguageOptions { get; set; } = new() { "English", "German", "French", "Spanish", "Italian", "Portuguese", "Dutch" };

    /// <summary>
    /// The selected language.
    /// </summary>
    public string SelectedLanguage { get; set; } = "English";

    /// <summary>
    /// Mapping of display names to language codes.
    /// </summary>
    private static readonly Dictionary<string, string> LanguageCodes = new()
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
    /// Gets or sets the selected user IDs for email dispatch.
    /// </summary>
    public HashSet<Guid> UserIds { get; set; } = new();

    /// <summary>
    /// The service which will allow us to access the database.
    /// </summary>
    [Inject]
    public required ValdetorDbService DbService { get; set; }

    protected override void OnInitialized()
    {
        // Edits go to a fresh instance that receives a copy of the stored settings, so the
        // existing step is not changed until the result is saved.
        ActionStep = new ActionStepProcessAnalystReport();
        if (EditorWrapper.ExistingActionStep != null)
            ActionStep.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());

        // Load datasets from the current project
        LoadDatasets();
        // Both loads must run before the restore steps below, which look up the selected dataset
        // and recipients in these lists.
        LoadUsers();

        // Set selected dataset if already configured
        if (ActionStep.DatasetId != Guid.Empty)
        {
            // Only datasets returned for this project are searched, so a stored DatasetId that is
            // no longer listed leaves the selection empty.
            var selectedDataset = _datasetLookup.Values.FirstOrDefault(d => d.DatasetId == ActionStep.DatasetId);
            if (selectedDataset != null)
            {
                SelectedDatasetName = GetDatasetDisplayName(selectedDataset);
            }
        }

        // Auto-select if only one dataset available
        if (string.IsNullOrEmpty(SelectedDatasetName) && DatasetDisplayNames.Count == 1)
        {
            SelectedDatasetName = DatasetDisplayNames[0];
            Logger.LogInformation("Auto-selected the only available dataset: {DatasetName}", SelectedDatasetName);
        }

        // Set selected language if already configured
        if (!string.IsNullOrEmpty(ActionStep.Language))
        {
            // A code with no matching entry yields a default pair with a null Key, so
            // SelectedLanguage stays "English".
            var langKey = LanguageCodes.FirstOrDefault(kvp => kvp.Value == ActionStep.Language).Key;
            if (!string.IsNullOrEmpty(langKey))
            {
                SelectedLanguage = langKey;
            }
        }

        // Set selected users if already configured (convert UserIds to emails for display)
        if (ActionStep.EmailUserIds != null && ActionStep.EmailUserIds.Count > 0)
        {
            var selectedEmails = new HashSet<string>();
            foreach (var userId in ActionStep.EmailUserIds)
            {
                // Every stored id is kept here, but ValidateInputSettings rebuilds UserIds from
                // SelectedUsers, so ids with no listed user or no email are dropped on the next
                // save.
                UserIds.Add(userId);
                // Convert UserId back to email for display
                var user = ValidUsers?.FirstOrDefault(u => u.UserId == userId);
                if (user != null && !string.IsNullOrEmpty(user.Emails))
                {
                    // The set keeps one entry when several ids resolve to the same email.
                    selectedEmails.Add(user.Emails);
                }
            }
            SelectedUsers = selectedEmails.ToArray();
        }

        // Auto-select if only one user email available and none currently selected
        if ((SelectedUsers == null || SelectedUsers.Length == 0) && ValidUserEmails?.Count == 1)
        {
            // Runs only after restoring, so a stored recipient list is never replaced.
            SelectedUsers = [ValidUserEmails[0]];
            Logger.LogInformation("Auto-selected the only available email: {Email}", ValidUserEmails[0]);
        }
    }

    /// <summary>
    /// Loads enriched datasets for the current project.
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

        // Only show enriched datasets - use GetUserOperableDatasetsForProject which filters by user permissions
        var datasets = DbService.Database.Datasets.GetUserOperableDatasetsForProject(projectId)?.ToList();

        if (datasets == null || datasets.Count == 0)
        {
            Logger.LogWarning("No enriched datasets found for project {ProjectId}", projectId);
            return;
        }

        foreach (var dataset in datasets.OrderBy(d => d.DatasetName))
        {
            var displayName = dataset.DatasetName ?? "Unknown";
            // A name already taken gets the dataset id appended, so each entry maps to its own
            // dataset.
            if (_datasetLookup.ContainsKey(displayName))
            {
                displayName = $"{displayName} ({dataset.DatasetId})";
            }
            DatasetDisplayNames.Add(displayName);
            _datasetLookup[displayName] = dataset;
        }

        Logger.LogInformation("Loaded {Count} enriched datasets from project {ProjectId}", DatasetDisplayNames.Count, projectId);
    }

    /// <summary>
    /// Loads valid users for email selection.
    /// </summary>
    private void LoadUsers()
    {
        ValidUsers = new List<TblUser>();
        ValidUserEmails = new List<string>();
        // Reset first so a null user result still leaves empty, non-null collections for the
        // markup to check.
        SelectedUsers = new string[0];

        var users = DbService.Database.Users.GetUsersFromTenant(EditorWrapper.CurrentTenantId)?.ToList();
        if (users != null)
        {
            // Filter out disabled users
            users.RemoveAll(x => x.Disabled);
            ValidUsers = users;
            // Users without an email are left out, so they can never be chosen as recipients.
            ValidUserEmails = ValidUsers.Where(u => !string.IsNullOrEmpty(u.Emails)).Select(x => x.Emails).ToList();
        }
    }

    /// <summary>
    /// Gets the display name for a dataset for dropdown selection.
    /// </summary>
    private string GetDatasetDisplayName(TblDataset dataset)
    {
        // The dataset's key in the lookup, which may carry its id when its name was taken.
        return _datasetLookup.FirstOrDefault(kvp => kvp.Value == dataset).Key ?? dataset.DatasetName ?? "Unknown";
    }

    /// <summary>
    /// Validates and saves the settings entered in the user interface.
    /// Does NOT execute the action step - just saves the configuration.
    /// </summary>
    public override void ValidateInputSettings()
    {
        // Cleared so messages from an earlier run do not remain.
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

        // A non-empty name that is not a key, for example when no datasets were loaded, is
        // rejected here.
        if (!_datasetLookup.TryGetValue(SelectedDatasetName, out var selectedDataset))
        {
            ValidationErrorMessages.Add("Selected dataset is not valid.");
            NotifyParent(false);
            return;
        }

        // Save the settings only - do not execute the action step
        ActionStep.DatasetId = selectedDataset.DatasetId;

        // Save language code
        if (SelectedLanguage != null && LanguageCodes.TryGetValue(SelectedLanguage, out var languageCode))
        {
            ActionStep.Language = languageCode;
        }
        else
        {
            // Used when SelectedLanguage is not a key of LanguageCodes.
            ActionStep.Language = "en"; // Default to English
        }

        // Save selected users as UserIds for dispatch
        UserIds = new HashSet<Guid>();
        if (SelectedUsers != null)
        {
            foreach (var email in SelectedUsers)
            {
                // Matches the exact email string; when several users share an email, the first in
                // ValidUsers is used.
                var user = ValidUsers?.FirstOrDefault(x => x.Emails == email);
                if (user != null)
                {
                    UserIds.Add(user.UserId);
                }
            }
        }

        // No recipients is stored as null rather than an empty list; OnInitialized treats both as
        // nothing selected.
        ActionStep.EmailUserIds = UserIds.Count > 0 ? UserIds.ToList() : null;

        // Reported valid only after the dataset, language and recipients have all been written to
        // ActionStep.
        NotifyParent(true);
    }

    /// <summary>
    /// Gets the action step for serialization back to the parent.
    /// </summary>
    protected override ActionStepBase GetActionStep()
    {
        return ActionStep;
    }
}
