/*
 * Edits an email step that holds a subject, a description, a dashboard id, user ids and external
 * addresses. OnInitializedAsync builds the step, loads the dashboards and enabled tenant users
 * into lists of unique display strings with matching id lookups, and then maps the step's stored
 * ids back onto those strings. The dashboard and user loads must run before the sync methods,
 * which read what the loads build. The render tree binds the inputs to the display strings, not to
 * the step. ValidateInputSettings reverses the mapping, writes the ids and parsed addresses onto
 * the step, and checks the step with AiIntelligenceReportValidator.
 */
using valdetor.ActionViews.Steps;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Email.ActionSteps;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Actions;
using valdetor.Studio.Types;

namespace valdetor.ActionViews.Steps.Email.AiIntelligenceReport;

public class AiIntelligenceReportEditor : ActionStepsEditorBase
{
    /// <summary>
    /// Dashboards with exactly this name, compared ordinally, are left out of the pick list.
    /// </summary>
    private const string MainNotebookName = "~~MAIN~~";
    [Inject] public required ValdetorDbService DbService { get; set; }

    /// <summary>
    /// The two maps are filled together by LoadTenantUsers and stay inverse to each other; the keys
    /// are the strings shown in the user picker.
    /// </summary>
    private readonly Dictionary<string, Guid> _userKeyToId = new(StringComparer.Ordinal);
    private readonly Dictionary<Guid, string> _userIdToKey = new();

    public AiIntelligenceReportActionStep? Step { get; set; }
    public AiIntelligenceReportValidator? Validator { get; private set; }
    public List<TblDashboard> AvailableDashboards { get; set; } = new();
    public List<string> DashboardDisplayNames { get; set; } = new();
    public string? SelectedDashboardName { get; set; }

    public List<TblUser> ValidUsers { get; set; } = new();
    public List<string> UserPickerOptions { get; set; } = new();
    /// <summary>
    /// Holds picker strings, not ids; they become ids only in ValidateInputSettings.
    /// </summary>
    public string[] SelectedUserKeys { get; set; } = Array.Empty<string>();
    public string ExternalEmailsText { get; set; } = string.Empty;

    public override void ValidateInputSettings()
    {
        try
        {
            if (Step == null)
            {
                MessageService?.ShowError("A valid object is required.");
                return;
            }

            // The dashboard, user and email inputs reach the step only here, so the step lags the
            // form until validation runs.
            Step.DashboardId = ResolveSelectedDashboardId();
            Step.EmailUserIds = ResolveSelectedUserIds();
            Step.ExternalEmails = ParseExternalEmails(ExternalEmailsText);

            // Creates a validator if initialization did not get far enough to make one.
            Validator ??= new AiIntelligenceReportValidator();
            var result = Validator.Validate(Step);

            if (!result.IsValid)
            {
                ValidationErrorMessages = result.Errors
                    .Select(failure => failure.ErrorMessage)
                    .ToList();
            }

            // Reached for both outcomes and passes the validator's verdict.
            NotifyParent(result.IsValid);
        }
        catch (Exception exception)
        {
            // An exception from resolving, parsing or validating is shown to the user and stops
            // the method before NotifyParent is called.
            MessageService?.ShowError(exception);
        }
    }

    protected override ActionStepBase GetActionStep()
    {
        return Step;
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var tenant = DbService.Database.Tenants.GetTenantById(EditorWrapper.CurrentTenantId)
                ?? throw new ArgumentException($"Couldn't find tenant by id '{EditorWrapper.CurrentTenantId}'");

            // The default subject is set before any saved settings are loaded onto the step.
            Step = new AiIntelligenceReportActionStep
            {
                Subject = "AI Dashboard Report"
            };

            if (EditorWrapper.ExistingActionStep != null)
            {
                Step.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
            }

            Validator = new AiIntelligenceReportValidator();

            // The sync calls below look up stored ids in the lists and maps that these two loads
            // build, so the order matters.
            await LoadDashboardsAsync(EditorWrapper.CurrentProjectId);
            LoadTenantUsers(tenant.TenantId);
            SyncUserSelectionFromStep();
            SyncExternalEmailsFromStep();
            SyncDashboardSelectionFromStep();
        }
        catch (Exception exception)
        {
            MessageService?.ShowError(exception);
        }
    }

    private async Task LoadDashboardsAsync(Guid projectId)
    {
        var dashboards = await DbService.Database.Dashboards.GetAllDashboardsAsync(projectId);
        // A dashboard is kept only if its type equals AiDashboardType, with a null type read as 0,
        // and its name is not the excluded one; the survivors are sorted by name.
        AvailableDashboards = dashboards
            .Where(dashboard => dashboard.DashboardType.GetValueOrDefault() == AiDashboardType)
            .Where(dashboard => !string.Equals(dashboard.Name, MainNotebookName, StringComparison.Ordinal))
            .OrderBy(dashboard => dashboard.Name)
            .ToList();

        DashboardDisplayNames = new List<string>();
        // DashboardDisplayNames stays index-aligned with AvailableDashboards. Duplicate names get
        // suffixes, so three dashboards named "Sales" become "Sales", "Sales #2" and "Sales #3".
        foreach (var dashboard in AvailableDashboards)
        {
            var baseName = dashboard.Name ?? "(unnamed)";
            var name = baseName;
            var suffix = 2;
            while (DashboardDisplayNames.Contains(name, StringComparer.Ordinal))
            {
                name = $"{baseName} #{suffix}";
                suffix++;
            }

            DashboardDisplayNames.Add(name);
        }
    }

    private const int AiDashboardType = 2;

    private void LoadTenantUsers(Guid tenantId)
    {
        _userKeyToId.Clear();
        _userIdToKey.Clear();

        // When the query returns null, both maps stay empty, but ValidUsers and UserPickerOptions
        // keep their earlier values.
        var users = DbService.Database.Users.GetUsersFromTenant(tenantId)?.ToList();
        if (users == null)
        {
            return;
        }

        // Disabled users get no key, so SyncUserSelectionFromStep drops their stored ids, and the
        // next validation leaves them out of EmailUserIds.
        users.RemoveAll(user => user.Disabled);
        ValidUsers = users;

        UserPickerOptions = new List<string>();
        foreach (var user in users)
        {
            var baseKey = BuildUserKey(user);
            var key = baseKey;
            var suffix = 2;
            while (_userKeyToId.ContainsKey(key))
            {
                key = $"{baseKey} #{suffix}";
                suffix++;
            }

            _userKeyToId[key] = user.UserId;
            _userIdToKey[user.UserId] = key;
            UserPickerOptions.Add(key);
        }
    }

    private static string BuildUserKey(TblUser user)
    {
        // Blank fields become placeholders, so a key is never empty.
        var email = string.IsNullOrWhiteSpace(user.Emails) ? "(no email)" : user.Emails;
        var name = string.IsNullOrWhiteSpace(user.DisplayName) ? "(no name)" : user.DisplayName;
        return $"{email} ({name})";
    }

    private void SyncUserSelectionFromStep()
    {
        if (Step?.EmailUserIds == null)
        {
            SelectedUserKeys = Array.Empty<string>();
            return;
        }

        var keys = new List<string>();
        foreach (var id in Step.EmailUserIds)
        {
            // Ids with no key, such as unknown or disabled users, drop out of the selection.
            if (_userIdToKey.TryGetValue(id, out var key))
            {
                keys.Add(key);
            }
        }

        SelectedUserKeys = keys.ToArray();
    }

    private void SyncExternalEmailsFromStep()
    {
        if (Step?.ExternalEmails == null || Step.ExternalEmails.Count == 0)
        {
            ExternalEmailsText = string.Empty;
            return;
        }

        // Each address goes on its own line, which ParseExternalEmails splits back apart on \r and
        // \n.
        ExternalEmailsText = string.Join(Environment.NewLine, Step.ExternalEmails);
    }


    private void SyncDashboardSelectionFromStep()
    {
        if (Step == null || Step.DashboardId == Guid.Empty)
        {
            SelectedDashboardName = null;
            return;
        }

        // The matching index picks the display name. An id that is missing from the filtered list
        // leaves nothing selected, so the dashboard rule fails on the next validation.
        var index = AvailableDashboards.FindIndex(d => d.DashboardId == Step.DashboardId);
        SelectedDashboardName = index >= 0 ? DashboardDisplayNames[index] : null;
    }

    private Guid ResolveSelectedDashboardId()
    {
        if (string.IsNullOrWhiteSpace(SelectedDashboardName))
        {
            return Guid.Empty;
        }

        // The lookup is by display name, which is unique per dashboard and shares its position in
        // the list. A name that is no longer shown resolves to an empty Guid.
        var index = DashboardDisplayNames.IndexOf(SelectedDashboardName);
        return index >= 0 ? AvailableDashboards[index].DashboardId : Guid.Empty;
    }

    private List<Guid> ResolveSelectedUserIds()
    {
        // The HashSet collapses duplicate ids.
        var ids = new HashSet<Guid>();
        if (SelectedUserKeys == null)
        {
            return ids.ToList();
        }

        foreach (var key in SelectedUserKeys)
        {
            // Keys that are not in the map are skipped.
            if (_userKeyToId.TryGetValue(key, out var id))
            {
                ids.Add(id);
            }
        }

        return ids.ToList();
    }

    private static List<string> ParseExternalEmails(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return new List<string>();
        }

        return raw
            .Split(new[] { ',', ';', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The wrapper div renders even when Step is null, for example after initialization threw.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-3 tw-w-full");
        if (Step != null)
        {
            builder.OpenComponent<ValdetorSimpleInputText>(2);
            builder.AddComponentParameter(3, "LabelText", "Subject");
            builder.AddComponentParameter(4, "PlaceHolderText", "Enter the email subject");
            builder.AddComponentParameter(5, "Value", Step.Subject);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Step.Subject = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputTextArea>(7);
            builder.AddComponentParameter(8, "Rows", (int?)2);
            builder.AddComponentParameter(9, "LabelText", "Description");
            builder.AddComponentParameter(10, "PlaceHolderText", "Enter a description for this action step.");
            builder.AddComponentParameter(11, "Value", Step.Description);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Step.Description = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorDropdownTextSingle>(13);
            builder.AddComponentParameter(14, "LabelText", "AI Dashboard");
            builder.AddComponentParameter(15, "Items", DashboardDisplayNames);
            // The dropdowns bind to display strings; ids are resolved only in
            // ValidateInputSettings.
            builder.AddComponentParameter(16, "SelectedItem", SelectedDashboardName);
            builder.AddComponentParameter(17, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => SelectedDashboardName = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorDropdownTextMulti>(18);
            builder.AddComponentParameter(19, "LabelText", "Recipients (valdetor users)");
            builder.AddComponentParameter(20, "Items", UserPickerOptions);
            builder.AddComponentParameter(21, "SelectedItems", SelectedUserKeys);
            builder.AddComponentParameter(22, "SelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, value => SelectedUserKeys = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputTextArea>(23);
            builder.AddComponentParameter(24, "Rows", (int?)3);
            builder.AddComponentParameter(25, "LabelText", "Recipients (external emails)");
            builder.AddComponentParameter(26, "PlaceHolderText", "One email per line, or comma-separated");
            builder.AddComponentParameter(27, "Value", ExternalEmailsText);
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ExternalEmailsText = value));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
