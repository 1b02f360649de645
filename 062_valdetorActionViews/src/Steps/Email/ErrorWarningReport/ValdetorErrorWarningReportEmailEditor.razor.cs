/*
 * Builds a Blazor form that edits an error and warning report email action step. OnInitialized
 * finds the current tenant, copies any existing step's settings into a new step object, and turns
 * the saved user ids into email addresses for the multi-select dropdown. BuildRenderTree binds the
 * title, description and three checkboxes straight onto that step object, while the chosen users
 * stay as email strings in SelectedUsers. ValidateInputSettings turns those emails back into user
 * ids, copies Title into Subject, runs the validator and reports the result through NotifyParent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using valdetor.Api.Client;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Email.ActionSteps;
using valdetor.Engine.Actions;
using valdetor.Studio.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using Serilog;

namespace valdetor.ActionViews.Steps.Email.ErrorWarningReport
{
    public class ValdetorErrorWarningReportEmailEditor : ActionStepsEditorBase
    {
        public ErrorWarningReportEmailActionStep ErrorWarningReportEmail { get; set; }
        public ValdetorErrorWarningReportEmailValidator Validator { get; private set; }
        public List<TblUser> ValidUsers { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }
        public List<string> ValidUserEmails { get; set; }
        /// <summary>
        /// Holds email addresses, not ids; ValidateInputSettings maps them back to TblUser ids.
        /// </summary>
        public string[] SelectedUsers { get; set; }
        public HashSet<Guid> UserIds { get; set; } = new();

        public override void ValidateInputSettings()
        {
            try
            {
                if (ErrorWarningReportEmail == null)
                {
                    MessageService?.ShowError("A valid object is required.");
                    return;
                }

                // UserIds is rebuilt from scratch so users removed from the dropdown drop out;
                // emails matching no valid user are skipped, and a user picked twice is stored
                // once.
                UserIds = new HashSet<Guid>();
                if (SelectedUsers != null)
                {
                    foreach (string item in SelectedUsers)
                    {
                        // Matching is by exact string equality on Emails, and the first matching
                        // user wins.
                        TblUser user = ValidUsers?.FirstOrDefault(x => x.Emails == item);
                        if (user is not null)
                        {
                            UserIds.Add(user.UserId);
                        }
                    }
                }

                ErrorWarningReportEmail.EmailUserIds = UserIds.ToList();
                // The validator checks Subject, not Title, so an empty title fails validation
                // through this copy.
                ErrorWarningReportEmail.Subject = ErrorWarningReportEmail.Title;
                Validator ??= new ValdetorErrorWarningReportEmailValidator();
                var results = Validator.Validate(ErrorWarningReportEmail);
                if (!results.IsValid)
                {
                    // Messages are assigned only when validation fails.
                    ValidationErrorMessages = results.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                // The parent is told the outcome whether valid or not, but not when the step is
                // null or an exception was caught.
                NotifyParent(results.IsValid);
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }
        }

        protected override ActionStepBase GetActionStep() => ErrorWarningReportEmail;

        protected override void OnInitialized()
        {
            // Throws before any step object is built if the tenant id resolves to no tenant.
            var tenant = DbService.Database.Tenants.GetTenantById(EditorWrapper.CurrentTenantId)
                         ?? throw new ArgumentException($"couldn't find tenant by id '{EditorWrapper.CurrentTenantId}'");

            ErrorWarningReportEmail = new ErrorWarningReportEmailActionStep();
            if (EditorWrapper?.ExistingActionStep != null)
            {
                // The editor works on a new step instance filled from the existing step's saved
                // settings.
                ErrorWarningReportEmail.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());

                // load existing shared users
                UserIds = new HashSet<Guid>();
                if (ErrorWarningReportEmail?.EmailUserIds != null)
                {
                    foreach (var user in ErrorWarningReportEmail.EmailUserIds)
                    {
                        UserIds.Add(user);
                    }
                }
            }

            Validator = new ValdetorErrorWarningReportEmailValidator();
            ValidUsers = new List<TblUser>();
            SelectedUsers = Array.Empty<string>();

            var selectedEmails = new HashSet<string>();
            var tenantUsers = DbService.Database.Users.GetUsersFromTenant(tenant.TenantId)?.ToList();
            if (tenantUsers != null)
            {
                // Disabled users are removed, so they are never offered in the dropdown, and their
                // saved ids get no selected email.
                tenantUsers.RemoveAll(x => x.Disabled);

                ValidUsers = tenantUsers;

                ValidUserEmails = ValidUsers.Select(x => x.Emails).ToList();
                // Saved ids with no enabled tenant user are skipped. For example, saved ids {A, B}
                // with B disabled give SelectedUsers = [email of A], and the next validation
                // stores only {A}.
                foreach (var userId in UserIds)
                {
                    var tblUser = ValidUsers.FirstOrDefault(x => x.UserId == userId);
                    if (tblUser is not null)
                    {
                        selectedEmails.Add(tblUser.Emails);
                        SelectedUsers = selectedEmails.ToArray();
                    }
                }

                // With exactly one enabled user and nothing selected yet, that user is
                // preselected. A tenant with one user and no saved step therefore starts with that
                // user chosen.
                if (ValidUserEmails.Count == 1)
                {
                    if (SelectedUsers == null || SelectedUsers.Length == 0)
                        SelectedUsers = ValidUserEmails.ToArray();
                }
            }
        }

        /// <summary>
        /// Renders nothing inside the outer div while the step object is null. Each ValueChanged
        /// callback writes straight onto the step, except the user dropdown, which only updates
        /// SelectedUsers until ValidateInputSettings runs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-3 tw-w-full");
            if (ErrorWarningReportEmail != null)
            {
                builder.OpenComponent<ValdetorSimpleInputText>(2);
                builder.AddComponentParameter(3, "LabelText", "Title");
                builder.AddComponentParameter(4, "PlaceHolderText", "Enter the email title");
                builder.AddComponentParameter(5, "Value", ErrorWarningReportEmail.Title);
                builder.AddComponentParameter(6, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => ErrorWarningReportEmail.Title = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputTextArea>(7);
                builder.AddComponentParameter(8, "Rows", (int?)2);
                builder.AddComponentParameter(9, "LabelText", "Description");
                builder.AddComponentParameter(10, "PlaceHolderText", "Enter a description for this action step.");
                builder.AddComponentParameter(11, "Value", ErrorWarningReportEmail.Description);
                builder.AddComponentParameter(12, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => ErrorWarningReportEmail.Description = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorDropdownTextMulti>(13);
                builder.AddComponentParameter(14, "LabelText", "Users");
                builder.AddComponentParameter(15, "Items", ValidUserEmails);
                builder.AddComponentParameter(16, "SelectedItems", SelectedUsers);
                builder.AddComponentParameter(17, "SelectedItemsChanged",
                    EventCallback.Factory.Create<string[]>(this, value => SelectedUsers = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputCheckbox>(18);
                builder.AddComponentParameter(19, "LabelText", "Include Errors");
                builder.AddComponentParameter(20, "Value", ErrorWarningReportEmail.IncludeErrors);
                builder.AddComponentParameter(21, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, value => ErrorWarningReportEmail.IncludeErrors = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputCheckbox>(22);
                builder.AddComponentParameter(23, "LabelText", "Include Warnings");
                builder.AddComponentParameter(24, "Value", ErrorWarningReportEmail.IncludeWarnings);
                builder.AddComponentParameter(25, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, value => ErrorWarningReportEmail.IncludeWarnings = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputCheckbox>(26);
                builder.AddComponentParameter(27, "LabelText", "Send email if no issues found");
                builder.AddComponentParameter(28, "Value", ErrorWarningReportEmail.SendIfNoIssues);
                builder.AddComponentParameter(29, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, value => ErrorWarningReportEmail.SendIfNoIssues = value));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Requires a non-empty Subject and at least one email user id. Subject comes from Title in
    /// ValidateInputSettings.
    /// </summary>
    public class ValdetorErrorWarningReportEmailValidator : AbstractValidator<ErrorWarningReportEmailActionStep>
    {
        public ValdetorErrorWarningReportEmailValidator()
        {
            RuleFor(x => x.Subject).NotEmpty();
            RuleFor(x => x.EmailUserIds).NotEmpty();
        }
    }
}
