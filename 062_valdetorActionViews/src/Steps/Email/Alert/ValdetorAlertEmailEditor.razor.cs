/*
 * Edits an alert email step, letting the user choose recipients from the enabled users of the
 * current tenant. Initialization creates the step, copies any existing step's settings, builds a
 * unique label for each user, and turns saved user IDs into selected labels. ValidateInputSettings
 * maps the chosen labels back to IDs, stores them on the step, validates it and reports the result
 * to the parent. Both mappings use the two dictionaries that BuildUserPickerOptions fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Email.ActionSteps;
using valdetor.Engine.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;

namespace valdetor.ActionViews.Steps.Email.Alert
{
    public partial class ValdetorAlertEmailEditor : ActionStepsEditorBase
    {
        [Inject] required public ValdetorDbService DbService { get; set; }

        public AlertEmailActionStep ValdetorAlertEmail { get; set; }
        public ValdetorAlertEmailValidator Validator { get; private set; }

        /// <summary>
        /// Selected target user IDs.
        /// </summary>
        public HashSet<Guid> UserIds { get; set; } = new HashSet<Guid>();

        /// <summary>
        /// Display labels shown in the Users picker (email + display name).
        /// </summary>
        public List<string> UserPickerOptions { get; set; } = new List<string>();

        /// <summary>
        /// Selected labels currently chosen in the Users picker.
        /// </summary>
        public string[] SelectedUserKeys { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Users of the current tenant (non-disabled only).
        /// </summary>
        public List<TblUser> ValidUsers { get; set; }

        /// <summary>
        /// Maps each picker label to its user ID. Labels are made unique when built, and the
        /// ordinal comparer treats labels that differ only in case as distinct.
        /// </summary>
        private readonly Dictionary<string, Guid> _userKeyToId = new Dictionary<string, Guid>(StringComparer.Ordinal);
        /// <summary>
        /// Reverse lookup used to turn saved user IDs back into labels.
        /// </summary>
        private readonly Dictionary<Guid, string> _userIdToKey = new Dictionary<Guid, string>();

        /// <summary>
        /// Any exception is shown through MessageService rather than thrown; validation messages go
        /// into ValidationErrorMessages only when the step is invalid.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                if (ValdetorAlertEmail == null)
                {
                    MessageService?.ShowError("A valid object is required.");
                    return;
                }

                // Starting from an empty set drops deselected users; unknown labels are skipped,
                // and the set removes duplicate IDs.
                UserIds = new HashSet<Guid>();
                if (SelectedUserKeys != null)
                {
                    foreach (var key in SelectedUserKeys)
                    {
                        if (_userKeyToId.TryGetValue(key, out var userId))
                        {
                            UserIds.Add(userId);
                        }
                    }
                }

                ValdetorAlertEmail.EmailUserIds = UserIds.ToList();

                // Creates the validator here if initialization stopped before making one.
                Validator ??= new ValdetorAlertEmailValidator();
                var result = Validator.Validate(ValdetorAlertEmail);

                if (!result.IsValid)
                {
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                NotifyParent(result.IsValid);
            }
            catch (Exception error)
            {
                MessageService?.ShowError(error);
            }
        }

        protected override ActionStepBase GetActionStep()
        {
            return ValdetorAlertEmail;
        }

        /// <summary>
        /// Initializes the editor.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // A missing tenant throws, and the catch below shows the error and skips the rest
                // of initialization.
                var tenant = DbService.Database.Tenants.GetTenantById(EditorWrapper.CurrentTenantId)
                    ?? throw new ArgumentException($"couldn't find tenant by id '{EditorWrapper.CurrentTenantId}'");

                ValdetorAlertEmail = new AlertEmailActionStep
                {
                    ImportanceScore = 1
                };

                // When editing, settings are copied by passing the existing step's SaveSettings
                // output to LoadSettings, and its saved recipients seed UserIds.
                if (EditorWrapper.ExistingActionStep != null)
                {
                    ValdetorAlertEmail.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());

                    UserIds = new HashSet<Guid>();
                    if (ValdetorAlertEmail.EmailUserIds != null)
                    {
                        foreach (var userId in ValdetorAlertEmail.EmailUserIds)
                        {
                            UserIds.Add(userId);
                        }
                    }
                }

                Validator = new ValdetorAlertEmailValidator();

                ValidUsers = new List<TblUser>();
                // A null result leaves ValidUsers empty, with no picker options and no selection.
                var tenantUsers = DbService.Database.Users.GetUsersFromTenant(tenant.TenantId)?.ToList();
                if (tenantUsers != null)
                {
                    // A saved recipient who is now disabled gets no label, so it is left out of
                    // the selection and dropped from EmailUserIds on the next validation.
                    tenantUsers.RemoveAll(x => x.Disabled);
                    ValidUsers = tenantUsers;
                    BuildUserPickerOptions(tenantUsers);
                    SyncSelectedUserKeysFromUserIds();
                }
            }
            catch (Exception error)
            {
                MessageService?.ShowError(error);
            }
            await Task.CompletedTask;
        }

        private void BuildUserPickerOptions(List<TblUser> tenantUsers)
        {
            _userKeyToId.Clear();
            _userIdToKey.Clear();
            UserPickerOptions = new List<string>();

            foreach (var user in tenantUsers)
            {
                var baseKey = BuildUserKey(user);
                var key = baseKey;
                var suffix = 2;
                // Repeated labels get a numbered suffix: three users with no email or name become
                // "(no email) (no name)", then "... #2" and "... #3".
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

        /// <summary>
        /// IDs with no label, such as disabled or unknown users, are left out.
        /// </summary>
        private void SyncSelectedUserKeysFromUserIds()
        {
            var selected = new List<string>();
            foreach (var id in UserIds)
            {
                if (_userIdToKey.TryGetValue(id, out var key))
                {
                    selected.Add(key);
                }
            }

            SelectedUserKeys = selected.ToArray();
        }

        /// <summary>
        /// Uses "(no email)" or "(no name)" in place of a null or whitespace value.
        /// </summary>
        private static string BuildUserKey(TblUser user)
        {
            var displayName = string.IsNullOrWhiteSpace(user.DisplayName) ? "(no name)" : user.DisplayName;
            var email = string.IsNullOrWhiteSpace(user.Emails) ? "(no email)" : user.Emails;
            return $"{email} ({displayName})";
        }
    }
}
