/*
 * Provides the editor for an AI auto-report action step: it builds an ActionStepAIAutoReport,
 * fills bindable lists for language, extra section instructions, email recipients and AI model,
 * and writes them back into the step on validation. Recipients are shown and picked by email but
 * stored as user IDs. The model is shown by display name but stored as a model ID, with "Use
 * default model" stored as null. The instruction dialog methods share three fields (visibility,
 * current instruction, edit mode), which CloseAddInstructionDialog resets together.
 */
using System;
using valdetor.Engine.Actions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Email.ActionSteps;
using valdetor.Engine.Actions.Steps;
using valdetor.Studio.CoPilot.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Helpers;

namespace valdetor.ActionViews.Steps.Report
{
    public partial class ActionStepAIAutoReportEditor : ActionStepsEditorBase
    {
        [Inject]
        public required ValdetorDbService DbService {get; set;}

        [Inject]
        public ServerSettingsHelper ServerSettingsHelper {get; set;}

        [Inject]
        public ICopilotModelService CopilotModelService { get; set; }

        public ActionStepAIAutoReport AIReport { get; set; }

        public List<string> Languages { get; private set; }

        public List<string> AvailableModels { get; private set; }

        public string SelectedModelDisplayName { get; set; }

        private List<ModelInfo> _modelInfoList;

        public HashSet<SectionInstruction> ExtraSectionInstructions { get; set; }

        public HashSet<Guid> UserIds {get; private set;}

        public bool InstructionDialogVisible { get; private set; }

        public SectionInstruction InstructionToAdd { get; private set; }

        public bool EditMode { get; private set; }

        public List<string> ValidUserEmails { get; set; }

        public List<TblUser> ValidUsers {get; private set;}

        public string[] SelectedUsers { get; set; }

        public bool HideNotebookSections { get; set; }

        public bool HideTableOfContents { get; set; }

        /// <summary>
        /// Starts with "English" as the language, then either loads the existing step's settings or
        /// picks a tenant or server default. The loaded settings go through SaveSettings and
        /// LoadSettings into a new ActionStepAIAutoReport, so the editor works on its own instance
        /// rather than the existing step object. Model loading runs last because it reads
        /// AIReport.SelectedModelId, which is only set after the settings are loaded.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            AIReport = new ActionStepAIAutoReport();
            AIReport.Language = "English";
            Languages = ActionStepAIAutoReport.GetValidLanguages()?.ToList();

            if (EditorWrapper?.ExistingActionStep != null)
            {
                AIReport.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
                ExtraSectionInstructions = AIReport.ExtraSectionInstructions?.ToHashSet();
                HideNotebookSections = AIReport.HideNotebookSections;
                HideTableOfContents = AIReport.HideTableOfContents;
                UserIds = new HashSet<Guid>();
                if (AIReport?.EmailUserIds != null)
                {
                    foreach (var userId in AIReport.EmailUserIds)
                    {
                        UserIds.Add(userId);
                    }
                }

                // A saved language takes priority; the tenant or server default is only used when
                // the loaded settings have a blank language.
                if (string.IsNullOrWhiteSpace(AIReport?.Language))
                {
                    AIReport.Language = await GetEffectiveLanguageAsync();
                }
            }
            else
            {
                AIReport.Language = await GetEffectiveLanguageAsync();
                UserIds = new HashSet<Guid>();
            }

            // These are reset before the tenant lookup, so the bindings are never null even when
            // no users are returned.
            ValidUsers = new List<TblUser>();
            SelectedUsers = Array.Empty<string>();
            var selectedUserEmails = new HashSet<string>();
            var users = DbService?.Database.Users.GetUsersFromTenant(EditorWrapper.CurrentTenantId)?.ToList();
            if (users != null)
            {
                // Disabled users are removed before the saved IDs are matched. A saved recipient
                // who is disabled or no longer in the tenant therefore disappears from
                // SelectedUsers, and is dropped from EmailUserIds the next time
                // ValidateInputSettings rebuilds them.
                users.RemoveAll(x => x.Disabled);
                ValidUsers = users;
                ValidUserEmails = ValidUsers.Select(x => x.Emails).ToList();
                foreach (var userId in UserIds)
                {
                    var user = ValidUsers.FirstOrDefault(x => x.UserId == userId);
                    if (user != null)
                    {
                        selectedUserEmails.Add(user.Emails);
                        // The array is rebuilt after every match so it always mirrors the set. The
                        // set also collapses users whose email strings are equal into one entry.
                        SelectedUsers = selectedUserEmails.ToArray();
                    }
                }
            }

            // Covers a new step, and saved settings that had no instruction list, so the dialog
            // methods can add to the set.
            if (ExtraSectionInstructions == null)
            {
                ExtraSectionInstructions = new HashSet<SectionInstruction>();
            }

            // Last guard in case the effective language lookup still left the value blank.
            if (string.IsNullOrWhiteSpace(AIReport?.Language))
            {
                AIReport.Language = "English";
            }

            await LoadAvailableModelsAsync();
        }

        /// <summary>
        /// Builds the dropdown with "Use default model" first, then the tenant's models sorted by
        /// display name. For example, models named "Beta" and "Alpha" give ["Use default model",
        /// "Alpha", "Beta"]. In both fallback branches _modelInfoList stays unset, which
        /// ValidateInputSettings tolerates through its null-conditional lookup.
        /// </summary>
        private async Task LoadAvailableModelsAsync()
        {
            // If CopilotModelService is null, just use defaults
            if (CopilotModelService == null || EditorWrapper?.CurrentTenantId == null || EditorWrapper.CurrentTenantId == Guid.Empty)
            {
                AvailableModels = new List<string> { "Use default model" };
                SelectedModelDisplayName = "Use default model";
                return;
            }

            var modelsResult = await CopilotModelService.GetAvailableModelsAsync(EditorWrapper.CurrentTenantId);
            if (!modelsResult.Success || modelsResult.Models.Count == 0)
            {
                // Fallback: always show "Use default model"
                AvailableModels = new List<string> { "Use default model" };
                SelectedModelDisplayName = "Use default model";
                return;
            }

            _modelInfoList = modelsResult.Models;

            // Always add "Use default model" as first option
            AvailableModels = new List<string> { "Use default model" };

            // Add display names sorted alphabetically
            foreach (var model in modelsResult.Models.OrderBy(m => m.DisplayName))
            {
                AvailableModels.Add(model.DisplayName);
            }

            // Resolve selected display name
            if (AIReport != null && !string.IsNullOrWhiteSpace(AIReport.SelectedModelId))
            {
                var selectedModel = _modelInfoList.FirstOrDefault(m => m.ModelId == AIReport.SelectedModelId);
                if (selectedModel != null)
                {
                    SelectedModelDisplayName = selectedModel.DisplayName;
                }
                else
                {
                    // A stored model ID that the tenant no longer offers is kept visible with this
                    // prefix rather than silently replaced. For example, an ID "abc" becomes "[NOT
                    // FOUND] abc", and ValidateInputSettings then refuses to save until another
                    // entry is chosen.
                    SelectedModelDisplayName = "[NOT FOUND] " + AIReport.SelectedModelId;
                }
            }
            else
            {
                SelectedModelDisplayName = "Use default model";
            }
        }

        /// <summary>
        /// Resolves the language in three steps: the tenant's "CopilotLanguage" setting, then the
        /// server default, then "English". A value of "Default", in any letter case, counts as
        /// unset. For example, tenant "default" with server "German" returns "German".
        /// </summary>
        private async Task<string> GetEffectiveLanguageAsync()
        {
            // First try per-tenant setting
            var tenantId = EditorWrapper?.CurrentTenantId;
            if (tenantId != null && tenantId != Guid.Empty)
            {
                var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId.Value, "CopilotLanguage");
                var tenantLang = tenantSetting?.GetValueAsString();
                if (!string.IsNullOrWhiteSpace(tenantLang) && !tenantLang.Equals("Default", StringComparison.OrdinalIgnoreCase))
                {
                    return tenantLang;
                }
            }

            // Then fall back to server default
            var serverLang = ServerSettingsHelper?.GetServerDefaultCopilotLanguage();
            if (!string.IsNullOrWhiteSpace(serverLang) && !serverLang.Equals("Default", StringComparison.OrdinalIgnoreCase))
            {
                return serverLang;
            }

            return "English";
        }

        /// <summary>
        /// Section instructions are copied into the step before any check, so they are updated even
        /// when validation fails. The model display name is mapped back to an ID. If two models
        /// share a display name, the first in the service's list wins, and a name with no match
        /// saves null, which means the default model.
        /// </summary>
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages = new List<string>();
            AIReport.ExtraSectionInstructions = ExtraSectionInstructions?.ToArray();

            if (string.IsNullOrWhiteSpace(SelectedModelDisplayName)
                || SelectedModelDisplayName == "Use default model")
            {
                AIReport.SelectedModelId = null;
            }
            else if (SelectedModelDisplayName.StartsWith("[NOT FOUND]"))
            {
                ValidationErrorMessages.Add("The selected model is no longer available. Please select a valid model.");
            }
            else
            {
                var selectedModel = _modelInfoList?.FirstOrDefault(m => m.DisplayName == SelectedModelDisplayName);
                if (selectedModel != null)
                {
                    AIReport.SelectedModelId = selectedModel.ModelId;
                }
                else
                {
                    AIReport.SelectedModelId = null;
                }
            }

            // Check for validation errors before proceeding
            if (ValidationErrorMessages.Any())
            {
                // Returning here skips the recipient and visibility updates below, so those step
                // values keep what they held before.
                NotifyParent(false);
                return;
            }

            // Recipients are rebuilt from scratch from the selected emails. An email that matches
            // no enabled tenant user is skipped.
            UserIds = new HashSet<Guid>();
            if (SelectedUsers != null)
            {
                foreach (var item in SelectedUsers)
                {
                    var user = ValidUsers?.FirstOrDefault(x => x.Emails == item);
                    if (user != null)
                    {
                        UserIds.Add(user.UserId);
                    }
                }
            }

            AIReport.EmailUserIds = UserIds.ToList();
            AIReport.HideTableOfContents = HideTableOfContents;
            AIReport.HideNotebookSections = HideNotebookSections;
            NotifyParent(true);
        }

        protected override ActionStepBase GetActionStep()
        {
            // Returns the editor's working instance, so it only reflects UI changes after
            // ValidateInputSettings has copied them in.
            return AIReport;
        }

        /// <summary>
        /// Opens the dialog with a blank instruction for adding. The one-millisecond delay yields
        /// before requesting a re-render.
        /// </summary>
        private async Task ShowAddInstructionDialog()
        {
            InstructionDialogVisible = true;
            InstructionToAdd = new SectionInstruction();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task AddInstruction()
        {
            // In edit mode the dialog has been changing the set's own object, so the change is
            // already in place and only the dialog needs closing.
            if (EditMode)
            {
                await CloseAddInstructionDialog();
                return;
            }
            if (InstructionToAdd != null)
            {
                ExtraSectionInstructions?.Add(InstructionToAdd);
                await CloseAddInstructionDialog();
            }
            else
            {
                // This branch is reached only when InstructionToAdd is null, for example when the
                // dialog was already closed.
                MessageService?.ShowError("Text cannot be empty");
            }
        }

        private async Task RemoveInstruction(SectionInstruction instruction)
        {
            // Matches by Title rather than by reference, so the first instruction whose title
            // equals the given one is removed.
            var item = ExtraSectionInstructions?.FirstOrDefault(x => x.Title == instruction.Title);
            if (item != null)
            {
                ExtraSectionInstructions?.Remove(item);
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task EditInstruction(SectionInstruction instruction)
        {
            // The set's own instance is handed to the dialog without a copy, so edits apply
            // immediately. Closing the dialog keeps those edits.
            InstructionToAdd = instruction;
            EditMode = true;
            InstructionDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears all three dialog fields, so the next ShowAddInstructionDialog starts in add mode
        /// with a fresh instruction.
        /// </summary>
        private async Task CloseAddInstructionDialog()
        {
            InstructionDialogVisible = false;
            InstructionToAdd = null;
            EditMode = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }
}
