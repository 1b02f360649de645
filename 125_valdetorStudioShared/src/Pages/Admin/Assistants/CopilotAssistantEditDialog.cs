/*
 * A Blazor component that shows a modal form for creating or editing a copilot assistant record,
 * with the whole UI built by hand through RenderTreeBuilder instead of Razor markup. On
 * initialization it copies the passed entity into a private form model, or fills in defaults when
 * none is passed. The inputs bind to that model. Save checks it, maps it back to a new
 * TblCopilotAssistant and hands it to the parent through OnSave, so the parent does the storing
 * and decides when to close the dialog. The render methods read shared state (error text,
 * initialized, saving and full-screen flags), so any change to it shows on the next render. Nested
 * ErrorBoundary components wrap the whole tree, the dialog, each field and the footer, so a render
 * exception replaces only the smallest enclosing section with an error panel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Helpers;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Admin.Assistants
{
    /// <summary>
    /// Dialog component for editing copilot assistant details
    /// </summary>
    public partial class CopilotAssistantEditDialog : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// The assistant being edited. If null, creates a new assistant.
        /// </summary>
        [Parameter]
        public TblCopilotAssistant? Assistant { get; set; }

        /// <summary>
        /// List of existing assistants
        /// </summary>
        [Parameter]
        public List<TblCopilotAssistant> Assistants { get; set; } = new List<TblCopilotAssistant>();

        /// <summary>
        /// Event callback when the assistant is saved
        /// </summary>
        [Parameter]
        public EventCallback<TblCopilotAssistant> OnSave { get; set; }

        /// <summary>
        /// Event callback when editing is cancelled
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }

        #endregion

        #region Services

        /// <summary>
        /// Logger for this component
        /// </summary>
        [Inject]
        public required ILogger<CopilotAssistantEditDialog> Logger { get; set; }

        /// <summary>
        /// Localization service for UI text
        /// </summary>
        [Inject]
        public required IStringLocalizer<Resources.SharedResources> L { get; set; }

        /// <summary>
        /// Application state for tenant context
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        #endregion

        #region State

        /// <summary>
        /// User-facing error text; when it is non-empty, RenderContent shows the banner above
        /// whatever else is rendered.
        /// </summary>
        private string? ErrorMessage;
        /// <summary>
        /// Full exception text, shown in a collapsible block of the banner only when set;
        /// validation failures set only ErrorMessage, so they show no details block.
        /// </summary>
        private string? ErrorStack;
        /// <summary>
        /// Set only after the form model was built; while false, RenderContent shows a spinner
        /// instead of the dialog, and Save refuses to run.
        /// </summary>
        private bool IsInitialized = false;
        /// <summary>
        /// True while a save is under way; it disables every input and both footer buttons, and it
        /// makes a second Save call return at once.
        /// </summary>
        private bool IsSaving = false;
        /// <summary>
        /// Switches the dialog between a fixed max size and a near-viewport size, and changes the
        /// layout of the form grid and the system message box.
        /// </summary>
        private bool IsFullScreen = false;

        /// <summary>
        /// Model class for editing assistant properties
        /// </summary>
        private AssistantFormModel EditingAssistant = new AssistantFormModel();

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Builds EditingAssistant as a copy, so typing never changes the parent's entity; the
        /// parent only sees changes when Save passes a new object to OnSave, and Cancel simply
        /// drops the copy.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Logger.LogDebug("Initializing CopilotAssistantEditDialog with Assistant: {HasAssistant}", Assistant != null);

                // Initialize editing assistant with copy of the assistant or create new one
                if (Assistant != null)
                {
                    // Any failure inside the two inner blocks is wrapped and rethrown, and the
                    // outer catch turns it into banner text and leaves IsInitialized false.
                    Logger.LogDebug("Creating form model from existing assistant: {AssistantName}", Assistant.AssistantName);

                    // Null name and type become empty strings, so the later IsNullOrWhiteSpace
                    // checks and Trim never see null. A missing temperature falls back to 0.7, the
                    // same default as the form model.
                    try
                    {
                        // Copy existing assistant values
                        EditingAssistant = new AssistantFormModel
                        {
                            CopilotAssistantId = Assistant.CopilotAssistantId,
                            AssistantName = Assistant.AssistantName ?? string.Empty,
                            Description = Assistant.Description,
                            Model = Assistant.Model,
                            Temperature = Assistant.Temperature ?? 0.7,
                            SystemMessage = Assistant.SystemMessage,
                            IsGlobal = Assistant.IsGlobal,
                            ProjectId = Assistant.ProjectId,
                            CreatedBy = Assistant.CreatedBy,
                            DateCreated = Assistant.DateCreated,
                            DateModified = Assistant.DateModified,
                            ValdetorControlled = Assistant.ValdetorControlled,
                            AssistantTypename = Assistant.AssistantTypename ?? string.Empty,
                            ParentId = Assistant.ParentId
                        };
                    }
                    catch (Exception mappingEx)
                    {
                        Logger.LogError(mappingEx, "Error creating form model from existing assistant");
                        throw new InvalidOperationException("Failed to initialize form with existing assistant data", mappingEx);
                    }
                }
                else
                {
                    // A new assistant is marked by Guid.Empty as its id. IsNewAssistant and the
                    // metadata panel both test for that value to choose the titles, the button
                    // text and whether metadata is shown.
                    Logger.LogDebug("Creating new assistant form model");

                    try
                    {
                        // Create new assistant with defaults
                        EditingAssistant = new AssistantFormModel
                        {
                            CopilotAssistantId = Guid.Empty, // Guid.Empty marks a new assistant
                            Temperature = 0.7,
                            AssistantName = string.Empty,
                            IsGlobal = false,
                            DateCreated = DateTime.UtcNow,
                            CreatedBy = "Current User"
                        };
                    }
                    catch (Exception newEx)
                    {
                        Logger.LogError(newEx, "Error creating new assistant form model");
                        throw new InvalidOperationException("Failed to initialize form for new assistant", newEx);
                    }
                }

                // IsInitialized is set only after EditingAssistant was assigned, so a true flag
                // always means the form model matches the Assistant parameter as it was when first
                // copied.
                IsInitialized = true;
                // Clears any error left over from an earlier failed attempt, which OnParametersSet
                // may have retried.
                ClearErrors();

                Logger.LogDebug("Successfully initialized assistant edit dialog for assistant {AssistantId}", EditingAssistant.CopilotAssistantId);
            }
            catch (Exception ex)
            {
                // Leaving IsInitialized false keeps the spinner on screen with this message in the
                // banner, and Save stays blocked.
                ErrorMessage = $"Error initializing assistant dialog: {ex.Message}";
                ErrorStack = ex.ToString();
                Logger.LogError(ex, "Error initializing assistant dialog");
                IsInitialized = false;
            }
        }

        /// <summary>
        /// Blazor calls OnInitialized once, then OnParametersSet on every parameter update.
        /// Retrying here gives a failed initialization another try when the parent passes new
        /// parameters. Once initialization has worked, later changes to Assistant are not copied,
        /// so the form keeps its first copy.
        /// </summary>
        protected override void OnParametersSet()
        {
            try
            {
                if (!IsInitialized)
                {
                    Logger.LogDebug("Parameters set but not initialized - calling OnInitialized");
                    OnInitialized();
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Error setting parameters: {ex.Message}";
                ErrorStack = ex.ToString();
                Logger.LogError(ex, "Error in OnParametersSet");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called both from the EditForm valid-submit handler and from the footer Save button. It
        /// checks the form model again, maps it to an entity and awaits OnSave. Each failure ends
        /// with ErrorMessage set and the dialog left open.
        /// </summary>
        private async Task Save()
        {
            // Early validation
            if (!IsInitialized)
            {
                var notInitializedMessage = L["Admin.Assistants.DialogNotInitialized"];
                ErrorMessage = notInitializedMessage;
                Logger.LogWarning(notInitializedMessage);
                return;
            }

            // Ignores a second call while the first is still awaiting OnSave, for example a double
            // click on the footer button. The flag is reset only in the finally block.
            if (IsSaving)
            {
                Logger.LogDebug("Save already in progress, ignoring duplicate call");
                return;
            }

            try
            {
                // Setting the flag and rendering before any await makes the disabled inputs and
                // the saving label appear while the callback runs.
                IsSaving = true;
                ClearErrors();
                StateHasChanged();

                Logger.LogDebug("Attempting to save assistant: {AssistantName}", EditingAssistant.AssistantName);

                // Client-side validation
                try
                {
                    // These checks repeat the form model's annotations because the footer button
                    // calls Save without going through EditForm validation. A return here still
                    // runs the finally block, which clears IsSaving.
                    if (string.IsNullOrWhiteSpace(EditingAssistant.AssistantName))
                    {
                        ErrorMessage = L["Admin.Assistants.NameRequired"];
                        Logger.LogWarning("Save failed: Assistant name is required");
                        return;
                    }

                    // The length is measured before trimming, so a name padded with spaces can
                    // fail at 200 even though the saved value is shorter. For example, "  Bot  "
                    // counts 7 characters and is saved as "Bot".
                    if (EditingAssistant.AssistantName.Length > 200)
                    {
                        ErrorMessage = L["Admin.Assistants.NameTooLong"];
                        Logger.LogWarning("Save failed: Assistant name too long ({Length} chars)", EditingAssistant.AssistantName.Length);
                        return;
                    }

                    // Both ends are allowed: 0.0 and 2.0 pass, while 2.1 or -0.1 set the
                    // out-of-range message.
                    if (EditingAssistant.Temperature < 0.0 || EditingAssistant.Temperature > 2.0)
                    {
                        ErrorMessage = L["Admin.Assistants.TemperatureOutOfRange"];
                        Logger.LogWarning("Save failed: Temperature {Temperature} is out of range", EditingAssistant.Temperature);
                        return;
                    }

                    // A null or empty description skips the check; otherwise more than 1000
                    // characters fails, the same limit as the StringLength annotation.
                    if (!string.IsNullOrEmpty(EditingAssistant.Description) && EditingAssistant.Description.Length > 1000)
                    {
                        ErrorMessage = L["Admin.Assistants.DescriptionTooLong"];
                        Logger.LogWarning("Save failed: Description too long ({Length} chars)", EditingAssistant.Description.Length);
                        return;
                    }
                }
                catch (Exception validationEx)
                {
                    Logger.LogError(validationEx, "Error during client-side validation");
                    ErrorMessage = L["Admin.Assistants.ValidationError"];
                    return;
                }

                // Convert form model back to TblCopilotAssistant
                TblCopilotAssistant assistant;
                try
                {
                    // Builds a new entity rather than changing the Assistant parameter.
                    // Whitespace-only description, model and system message become null. Name,
                    // description and system message are trimmed, while model and type name are
                    // passed through as typed.
                    assistant = new TblCopilotAssistant
                    {
                        CopilotAssistantId = EditingAssistant.CopilotAssistantId,
                        AssistantName = EditingAssistant.AssistantName.Trim(),
                        Description = string.IsNullOrWhiteSpace(EditingAssistant.Description) ? null : EditingAssistant.Description.Trim(),
                        Model = string.IsNullOrWhiteSpace(EditingAssistant.Model) ? null : EditingAssistant.Model,
                        Temperature = EditingAssistant.Temperature,
                        SystemMessage = string.IsNullOrWhiteSpace(EditingAssistant.SystemMessage) ? null : EditingAssistant.SystemMessage.Trim(),
                        IsGlobal = EditingAssistant.IsGlobal,
                        ProjectId = EditingAssistant.ProjectId,
                        CreatedBy = EditingAssistant.CreatedBy,
                        DateCreated = EditingAssistant.DateCreated,
                        DateModified = EditingAssistant.DateModified,
                        ValdetorControlled = EditingAssistant.ValdetorControlled,
                        AssistantTypename = EditingAssistant.AssistantTypename,
                        ParentId = EditingAssistant.ParentId
                    };
                }
                catch (Exception conversionEx)
                {
                    Logger.LogError(conversionEx, "Error converting form model to entity");
                    ErrorMessage = L["Admin.Assistants.ErrorPreparingSave"];
                    return;
                }

                // The id is still Guid.Empty for a new assistant; whatever the parent stores, the
                // id is not written back into this form.
                Logger.LogDebug("Invoking OnSave callback for assistant: {AssistantName}", assistant.AssistantName);

                // Call the callback
                try
                {
                    // Success only logs. Nothing here closes the dialog, so the parent's OnSave
                    // handler must close or remove it.
                    await OnSave.InvokeAsync(assistant);
                    Logger.LogInformation("Successfully saved assistant: {AssistantName} with ID {AssistantId}",
                        assistant.AssistantName, assistant.CopilotAssistantId);
                }
                catch (Exception callbackEx)
                {
                    // A callback exception keeps the dialog open with both the message and the
                    // full stack, so the user can retry without losing edits.
                    Logger.LogError(callbackEx, "Error in OnSave callback");
                    ErrorMessage = $"Error saving assistant: {callbackEx.Message}";
                    ErrorStack = callbackEx.ToString();
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Unexpected error saving assistant: {ex.Message}";
                ErrorStack = ex.ToString();
                Logger.LogError(ex, "Unexpected error saving assistant in dialog");
            }
            finally
            {
                // Runs on every exit path, including the early validation returns, so the inputs
                // and buttons are always enabled again and the result is rendered.
                try
                {
                    IsSaving = false;
                    StateHasChanged();
                }
                catch (Exception stateEx)
                {
                    Logger.LogError(stateEx, "Error in Save finally block");
                }
            }
        }

        /// <summary>
        /// Clears errors first so a banner does not stay on screen if the parent keeps the
        /// component alive. Errors thrown by the parent's handler are only logged.
        /// </summary>
        private async Task Cancel()
        {
            try
            {
                Logger.LogDebug("Cancelling assistant dialog");
                ClearErrors();
                
                try
                {
                    await OnCancel.InvokeAsync();
                }
                catch (Exception cancelEx)
                {
                    Logger.LogError(cancelEx, "Error in OnCancel callback");
                    // Don't show error to user for cancel callback issues - just log it
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Error cancelling dialog: {ex.Message}";
                ErrorStack = ex.ToString();
                Logger.LogError(ex, "Error cancelling dialog");
            }
        }

        /// <summary>
        /// Resets both error fields together, since the banner reads ErrorMessage and its details
        /// block reads ErrorStack.
        /// </summary>
        private void ClearErrors()
        {
            try
            {
                ErrorMessage = null;
                ErrorStack = null;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error clearing errors");
                // Don't propagate this error
            }
        }

        /// <summary>
        /// Flips the flag and forces a render; RenderDialog, the form and the system message field
        /// all read IsFullScreen for their sizes.
        /// </summary>
        private void ToggleFullScreen()
        {
            try
            {
                IsFullScreen = !IsFullScreen;
                StateHasChanged();
                Logger.LogDebug("Toggled full screen mode to: {IsFullScreen}", IsFullScreen);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error toggling full screen");
            }
        }

        /// <summary>
        /// Formats a timestamp for the metadata panel using the current tenant's culture code when
        /// there is a tenant, otherwise "en-US".
        /// </summary>
        private string FormatDateTime(DateTime dateTime)
        {
            // With no cascaded application state, or no current tenant, tenantId is null and the
            // "en-US" fallback is used.
            var tenantId = ApplicationState?.GetCurrentTenantId();
            var formatCode = tenantId.HasValue
                ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
                : "en-US";
            // "g" is the general short date plus short time pattern of the chosen culture; for
            // en-US that is month/day/year followed by hour:minute with AM or PM. An unknown
            // culture name makes GetCultureInfo throw, which the metadata field's ErrorBoundary
            // then shows.
            return dateTime.ToString("g", CultureInfo.GetCultureInfo(formatCode));
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Shared style for the name, description and system message inputs; the system message
        /// field appends more classes to it.
        /// </summary>
        private const string InputClass = "tw-w-full tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-md tw-shadow-sm focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-primary";
        /// <summary>
        /// Style for the two checkboxes drawn by RenderCheckbox.
        /// </summary>
        private const string CheckboxClass = "tw-w-4 tw-h-4 tw-mt-0.5 tw-text-blue-600 tw-bg-gray-100 tw-border-gray-300 tw-rounded focus:tw-ring-blue-500 focus:tw-ring-2";
        /// <summary>
        /// Label style used above each text input.
        /// </summary>
        private const string LabelClass = "tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1";
        /// <summary>
        /// Style passed to each ValidationMessage by RenderValidationMessage.
        /// </summary>
        private const string ValidationClass = "tw-text-red-600 tw-text-sm tw-mt-1";
        /// <summary>
        /// Summary style for the collapsible stack blocks in the banner and in
        /// RenderTechnicalDetails.
        /// </summary>
        private const string SummaryClass = "tw-cursor-pointer tw-text-sm tw-font-medium tw-hover:underline";
        /// <summary>
        /// Full-viewport dim overlay shared by the dialog-level and the top-level error panels.
        /// </summary>
        private const string OverlayClass = "tw-fixed tw-inset-0 tw-bg-black tw-bg-opacity-50 tw-flex tw-items-center tw-justify-center tw-z-50";
        /// <summary>
        /// Path data inserted into the SVG that AlertIcon builds.
        /// </summary>
        private const string AlertIconPath = "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z";
        /// <summary>
        /// Raw SVG markup written through AddMarkupContent for the banner's close button.
        /// </summary>
        private const string CloseIcon = "<svg class=\"tw-w-5 tw-h-5\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M4.293 4.293a1 1 0 011.414 0L10 8.586l4.293-4.293a1 1 0 111.414 1.414L11.414 10l4.293 4.293a1 1 0 01-1.414 1.414L10 11.414l-4.293 4.293a1 1 0 01-1.414-1.414L8.586 10 4.293 5.707a1 1 0 010-1.414z\" clip-rule=\"evenodd\"></path></svg>";
        /// <summary>
        /// Icon shown next to the exit label while in full-screen mode.
        /// </summary>
        private const string ExitFullScreenIcon = "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 9V4.5M9 9H4.5M9 9L3.75 3.75M9 15v4.5M9 15H4.5M9 15l-5.25 5.25M15 9h4.5M15 9V4.5M15 9l5.25-5.25M15 15h4.5M15 15v4.5m0-4.5l5.25 5.25\"></path></svg>";
        /// <summary>
        /// Icon shown next to the full-screen label in normal mode.
        /// </summary>
        private const string EnterFullScreenIcon = "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 8V4m0 0h4M4 4l5 5m11-1V4m0 0h-4m4 0l-5 5M4 16v4m0 0h4m-4 0l5-5m11 5l-5-5m5 5v-4m0 4h-4\"></path></svg>";
        /// <summary>
        /// Spinner markup shown while the dialog is not yet initialized.
        /// </summary>
        private const string SpinnerMarkup = "<div class=\"tw-animate-spin tw-rounded-full tw-h-8 tw-w-8 tw-border-b-2 tw-border-primary tw-mx-auto tw-mb-4\"></div>";
        /// <summary>
        /// Link markup added as raw HTML at the end of the top-level error panel.
        /// </summary>
        private const string SupportContactMarkup = "<a href=\"mailto:support@helpdesk.example\" class=\"tw-text-blue-600 tw-hover:tw-underline\">support@helpdesk.example</a>";

        /// <summary>
        /// Builds an SVG string with the given class inserted as it is; it is added as markup, so
        /// callers pass only fixed class strings.
        /// </summary>
        private static string AlertIcon(string cssClass)
        {
            return $"<svg class=\"{cssClass}\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"{AlertIconPath}\"></path></svg>";
        }

        /// <summary>
        /// True when the form model's id is Guid.Empty, which OnInitialized sets only when no
        /// Assistant was passed.
        /// </summary>
        private bool IsNewAssistant => EditingAssistant?.CopilotAssistantId == Guid.Empty;

        /// <summary>
        /// The outermost boundary: if anything below throws while rendering, RenderFatalError
        /// replaces the whole dialog.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorBoundary>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderContent);
            builder.AddAttribute(2, "ErrorContent", (RenderFragment<Exception>)RenderFatalError);
            builder.CloseComponent();
        }

        /// <summary>
        /// Order matters: the error banner comes first, so a failed initialization shows the
        /// message above the spinner instead of replacing it.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                // The banner has its own boundary so an exception while drawing the error does not
                // lose the rest of the content. Its fallback shows only a fixed heading and the
                // exception message.
                builder.OpenComponent<ErrorBoundary>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderErrorBanner);
                builder.AddAttribute(2, "ErrorContent", (RenderFragment<Exception>)(ex => content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "tw-bg-red-100 tw-border tw-border-red-400 tw-text-red-700 tw-px-4 tw-py-3 tw-rounded tw-mb-4");
                    content.OpenElement(2, "strong");
                    content.AddContent(3, L["Admin.Assistants.ErrorDisplayingError"].Value);
                    content.CloseElement();
                    content.AddContent(4, " ");
                    content.AddContent(5, ex.Message);
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Returning here means no dialog, form or buttons are rendered until OnInitialized
            // succeeds, so Save cannot be reached from the UI in this state.
            if (!IsInitialized)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-center tw-p-8");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-text-center");
                builder.AddMarkupContent(14, SpinnerMarkup);
                builder.OpenElement(15, "p");
                builder.AddAttribute(16, "class", "tw-text-gray-600");
                builder.AddContent(17, L["Admin.Assistants.InitializingDialog"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // Separate boundary for the dialog so a failure inside it shows RenderDialogError in
            // place of the dialog, while the banner above stays visible.
            builder.OpenComponent<ErrorBoundary>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)RenderDialog);
            builder.AddAttribute(22, "ErrorContent", (RenderFragment<Exception>)RenderDialogError);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers here are fixed per element and must not be reused or reordered, because
        /// Blazor compares them between renders to match old and new nodes.
        /// </summary>
        private void RenderErrorBanner(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-danger tw-text-white tw-p-4 tw-rounded-lg tw-mb-4 tw-shadow-md");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-start tw-space-x-2");
            builder.AddMarkupContent(4, AlertIcon("tw-w-6 tw-h-6 tw-fill-current tw-flex-shrink-0 tw-mt-0.5"));

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex-1");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-font-medium tw-mb-1");
            builder.AddContent(9, L["Common.Error"].Value);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-text-sm");
            builder.AddContent(12, ErrorMessage);
            builder.CloseElement();
            // The details block is emitted only when a stack was captured, which happens on
            // initialization, callback and unexpected errors but not on validation failures.
            if (!string.IsNullOrEmpty(ErrorStack))
            {
                builder.OpenElement(13, "details");
                builder.AddAttribute(14, "class", "tw-mt-2");
                builder.OpenElement(15, "summary");
                builder.AddAttribute(16, "class", SummaryClass);
                builder.AddContent(17, L["Common.ViewDetails"].Value);
                builder.CloseElement();
                builder.OpenElement(18, "pre");
                builder.AddAttribute(19, "class", "tw-bg-black tw-text-white tw-rounded tw-p-2 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-40");
                builder.AddAttribute(20, "style", "white-space: pre-wrap;");
                builder.AddContent(21, ErrorStack);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Dismiss button for the banner: it clears both error fields and re-renders, which
            // removes the banner on the next render.
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                try
                {
                    ClearErrors();
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error clearing errors");
                }
            }));
            builder.AddAttribute(24, "class", "tw-text-white tw-hover:text-gray-200");
            builder.AddMarkupContent(25, CloseIcon);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Passes IsDialogShown as always true, so the dialog is visible for as long as the parent
        /// keeps this component rendered.
        /// </summary>
        private void RenderDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddAttribute(1, "IsDialogShown", true);
            // The dialog's own close control is hidden, but OnCloseDialog below is still wired, so
            // any close raised by SuperDialog goes through Cancel.
            builder.AddAttribute(2, "HideCloseButton", true);
            // In normal mode the width and height are left as empty strings and only the max sizes
            // (1200px wide, 90vh high) apply; full-screen mode sets explicit viewport sizes.
            builder.AddAttribute(3, "Width", IsFullScreen ? "95vw" : "");
            builder.AddAttribute(4, "Height", IsFullScreen ? "95vh" : "");
            builder.AddAttribute(5, "MaxWidth", IsFullScreen ? "98vw" : "1200px");
            builder.AddAttribute(6, "MaxHeight", IsFullScreen ? "95vh" : "90vh");
            builder.AddAttribute(7, "OnCloseDialog", EventCallback.Factory.Create(this, () =>
            {
                try
                {
                    // Cancel is started without awaiting it, so this catch sees only exceptions
                    // thrown before its first await; Cancel logs its own failures.
                    Cancel();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error in dialog close");
                }
            }));
            // Header, body and footer are passed as separate fragments, so each one re-renders
            // from the current fields whenever the dialog renders.
            builder.AddAttribute(8, "Header", (RenderFragment)RenderDialogHeader);
            builder.AddAttribute(9, "Body", (RenderFragment)RenderDialogBody);
            builder.AddAttribute(10, "Footer", (RenderFragment)RenderDialogFooter);
            builder.CloseComponent();
        }

        private void RenderDialogHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-w-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
            // The title reads Add for a new assistant (Guid.Empty id) and Edit otherwise.
            builder.AddContent(4, IsNewAssistant ? L["Admin.Assistants.AddNewAssistant"].Value : L["Admin.Assistants.EditAssistant"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullScreen));
            builder.AddAttribute(8, "class", "tw-flex tw-items-center tw-space-x-1 tw-text-sm tw-text-blue-600 hover:tw-text-blue-800 tw-px-3 tw-py-1 tw-rounded hover:tw-bg-blue-50");
            // Toggling the layout is disabled during a save, as are all the inputs.
            builder.AddAttribute(9, "disabled", IsSaving);
            if (IsFullScreen)
            {
                builder.AddMarkupContent(10, ExitFullScreenIcon);
                builder.OpenElement(11, "span");
                builder.AddContent(12, L["Admin.Assistants.ExitFullScreen"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(13, EnterFullScreenIcon);
                builder.OpenElement(14, "span");
                builder.AddContent(15, L["Admin.Assistants.FullScreen"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Full-screen mode makes the body a full-height flex column so the system message box can
        /// stretch; normal mode lets it scroll instead.
        /// </summary>
        private void RenderDialogBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", IsFullScreen ? "tw-p-4 tw-flex tw-flex-col tw-h-full" : "tw-p-6 tw-overflow-y-auto tw-flex-1");
            // When EditingAssistant is null, a failure heading and close button are rendered in
            // place of the form.
            if (EditingAssistant != null)
            {
                builder.OpenComponent<ErrorBoundary>(2);
                builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderForm);
                builder.AddAttribute(4, "ErrorContent", (RenderFragment<Exception>)RenderFormError);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tw-text-center tw-p-8");
                // The title is given as a resource key, while the message is already-translated
                // text, which is the split RenderErrorHeading expects.
                RenderErrorHeading(builder, 7, "Admin.Assistants.FailedToInitialize", L["Admin.Assistants.ErrorLoadingDialog"].Value);
                RenderCloseDialogButton(builder, 20);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// EditForm creates an EditContext over EditingAssistant. OnValidSubmit fires only when the
        /// annotations on AssistantFormModel pass, and then starts Save without awaiting it.
        /// </summary>
        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", EditingAssistant);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, () =>
            {
                try
                {
                    Save();
                }
                catch (Exception ex)
                {
                    ErrorMessage = $"Error submitting form: {ex.Message}";
                    Logger.LogError(ex, "Error in form submit");
                }
            }));
            builder.AddAttribute(3, "class", IsFullScreen ? "tw-flex tw-flex-col tw-h-full" : "");
            // The EditContext passed to the child content is not used; the fields bind directly to
            // EditingAssistant.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
            builder.CloseComponent();
        }

        /// <summary>
        /// DataAnnotationsValidator links the attribute rules on AssistantFormModel to the
        /// EditContext, so ValidationMessage components can show their messages.
        /// </summary>
        private void RenderFormFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            // Two grid columns: general settings at 300–400px, and the system message taking the
            // rest of the width. Full-screen adds one row that fills the height.
            builder.AddAttribute(2, "class", "tw-grid tw-gap-6 " + (IsFullScreen ? "tw-flex-1" : ""));
            builder.AddAttribute(3, "style", "grid-template-columns: minmax(300px, 400px) 1fr; " + (IsFullScreen ? "grid-template-rows: 1fr;" : ""));

            // Left column: general settings
            builder.OpenElement(4, "div");
            // Each field goes through RenderGuarded with base sequences 10 apart, leaving room for
            // the helper's offsets of 0 to 2.
            builder.AddAttribute(5, "class", "tw-space-y-4");
            RenderGuarded(builder, 10, RenderNameField, "Admin.Assistants.ErrorInNameField");
            RenderGuarded(builder, 20, RenderDescriptionField, "Admin.Assistants.ErrorInDescriptionField");
            // Each checkbox gets the current value, a setter and an expression for the same
            // property; the expression tells InputCheckbox which model field it validates.
            RenderGuarded(builder, 30, content => RenderCheckbox(content,
                EditingAssistant.IsGlobal,
                value => EditingAssistant.IsGlobal = value,
                () => EditingAssistant.IsGlobal,
                "Admin.Assistants.GlobalAssistant",
                "Admin.Assistants.GlobalAssistantDescription"), "Admin.Assistants.ErrorInGlobalToggle");
            RenderGuarded(builder, 40, content => RenderCheckbox(content,
                EditingAssistant.ValdetorControlled,
                value => EditingAssistant.ValdetorControlled = value,
                () => EditingAssistant.ValdetorControlled,
                "Admin.Assistants.ValdetorControlled",
                "Admin.Assistants.ValdetorControlledDescription"), "Admin.Assistants.ErrorInValdetorControlledToggle");
            // Metadata is shown only for an existing assistant; a new one has no stored id or
            // dates to show yet.
            if (EditingAssistant.CopilotAssistantId != Guid.Empty)
            {
                RenderGuarded(builder, 50, RenderAssistantInformation, "Admin.Assistants.ErrorDisplayingMetadata");
            }
            builder.CloseElement();

            // Right column: system message
            builder.OpenElement(60, "div");
            // In full-screen mode this column takes the full height so the system message box can
            // fill it.
            builder.AddAttribute(61, "class", "tw-flex tw-flex-col " + (IsFullScreen ? "tw-h-full" : ""));
            RenderGuarded(builder, 62, RenderSystemMessageField, "Admin.Assistants.ErrorInSystemMessageField");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps one field in its own ErrorBoundary so a failing field shows a localized notice
        /// plus the exception message, and the other fields still render. It uses sequence,
        /// sequence+1 and sequence+2, so callers must leave at least 3 numbers between calls.
        /// </summary>
        private void RenderGuarded(RenderTreeBuilder builder, int sequence, RenderFragment content, string errorKey)
        {
            builder.OpenComponent<ErrorBoundary>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", content);
            builder.AddAttribute(sequence + 2, "ErrorContent", (RenderFragment<Exception>)(ex => errorContent =>
            {
                errorContent.OpenElement(0, "div");
                errorContent.AddAttribute(1, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-p-3 tw-rounded");
                errorContent.OpenElement(2, "p");
                errorContent.AddAttribute(3, "class", "tw-text-red-800 tw-text-sm");
                errorContent.AddContent(4, L[errorKey].Value);
                errorContent.AddContent(5, " ");
                errorContent.AddContent(6, ex.Message);
                errorContent.CloseElement();
                errorContent.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the annotation errors for one model property; the expression must point at the
        /// same property as the input's ValueExpression, or the messages will not match.
        /// </summary>
        private void RenderValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
        {
            builder.OpenComponent<ValidationMessage<TValue>>(sequence);
            builder.AddAttribute(sequence + 1, "For", field);
            builder.AddAttribute(sequence + 2, "class", ValidationClass);
            builder.CloseComponent();
        }

        /// <summary>
        /// Required name input; the red asterisk is static markup, and the actual rules come from
        /// the annotations and the checks in Save.
        /// </summary>
        private void RenderNameField(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "class", LabelClass);
            builder.AddContent(3, L["Admin.Assistants.AssistantName"].Value);
            builder.AddContent(4, " ");
            builder.AddMarkupContent(5, "<span class=\"tw-text-red-500\">*</span>");
            builder.CloseElement();

            // InputText needs Value, ValueChanged and ValueExpression set together; without
            // ValueExpression the input component throws when it renders.
            builder.OpenComponent<InputText>(6);
            builder.AddAttribute(7, "class", InputClass);
            builder.AddAttribute(8, "placeholder", L["Admin.Assistants.NamePlaceholder"].Value);
            builder.AddAttribute(9, "disabled", IsSaving);
            builder.AddAttribute(10, "Value", EditingAssistant.AssistantName);
            // Each keystroke commit writes straight into the form model, not into the parent's
            // entity.
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingAssistant.AssistantName = value));
            builder.AddAttribute(12, "ValueExpression", (Expression<Func<string>>)(() => EditingAssistant.AssistantName));
            builder.CloseComponent();

            RenderValidationMessage(builder, 13, () => EditingAssistant.AssistantName);
            builder.CloseElement();
        }

        private void RenderDescriptionField(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "class", LabelClass);
            builder.AddContent(3, L["Label.Description"].Value);
            builder.CloseElement();

            // The description input follows the same Value, ValueChanged and ValueExpression
            // pattern as the name input, bound to a nullable property.
            builder.OpenComponent<InputTextArea>(4);
            builder.AddAttribute(5, "rows", "4");
            builder.AddAttribute(6, "class", InputClass);
            builder.AddAttribute(7, "placeholder", L["Admin.Assistants.DescriptionPlaceholder"].Value);
            builder.AddAttribute(8, "disabled", IsSaving);
            builder.AddAttribute(9, "Value", EditingAssistant.Description);
            builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingAssistant.Description = value));
            builder.AddAttribute(11, "ValueExpression", (Expression<Func<string?>>)(() => EditingAssistant.Description));
            builder.CloseComponent();

            RenderValidationMessage(builder, 12, () => EditingAssistant.Description);
            builder.CloseElement();
        }

        /// <summary>
        /// The label element wraps both the checkbox and its text, so clicking the text also
        /// toggles the box.
        /// </summary>
        private void RenderCheckbox(RenderTreeBuilder builder, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, string labelKey, string descriptionKey)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "class", "tw-flex tw-items-start tw-space-x-3");

            builder.OpenComponent<InputCheckbox>(3);
            builder.AddAttribute(4, "class", CheckboxClass);
            builder.AddAttribute(5, "disabled", IsSaving);
            builder.AddAttribute(6, "Value", value);
            // The setter given by the caller writes the chosen form model property; the Value
            // passed at render time is only the starting state for this render.
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(8, "ValueExpression", valueExpression);
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
            builder.AddContent(12, L[labelKey].Value);
            builder.CloseElement();
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "tw-text-xs tw-text-gray-500");
            builder.AddContent(15, L[descriptionKey].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Read-only panel with the id, created and modified times and creator; it is rendered only
        /// when the id is not Guid.Empty.
        /// </summary>
        private void RenderAssistantInformation(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-gray-50 tw-p-4 tw-rounded-lg tw-border tw-border-gray-200");
            builder.OpenElement(2, "h4");
            builder.AddAttribute(3, "class", "tw-text-sm tw-font-semibold tw-text-gray-900 tw-mb-3");
            builder.AddContent(4, L["Admin.Assistants.AssistantInformation"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-space-y-2 tw-text-xs tw-text-gray-600");
            // Row bases are 10 apart because RenderInformationRow uses offsets 0 to 6.
            RenderInformationRow(builder, 10, "Admin.Assistants.ID", EditingAssistant.CopilotAssistantId.ToString(), "tw-font-mono tw-text-xs tw-mt-1 tw-break-all");
            RenderInformationRow(builder, 20, "Admin.Assistants.Created", FormatDateTime(EditingAssistant.DateCreated), "tw-mt-1");
            // The modified time is optional on the model, so that row is left out when it has no
            // value.
            if (EditingAssistant.DateModified.HasValue)
            {
                RenderInformationRow(builder, 30, "Admin.Assistants.Modified", FormatDateTime(EditingAssistant.DateModified.Value), "tw-mt-1");
            }
            // The creator row is skipped for a null or empty value.
            if (!string.IsNullOrEmpty(EditingAssistant.CreatedBy))
            {
                RenderInformationRow(builder, 40, "Admin.Assistants.CreatedBy", EditingAssistant.CreatedBy, "tw-mt-1");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws one label and value pair, using sequence through sequence+6.
        /// </summary>
        private void RenderInformationRow(RenderTreeBuilder builder, int sequence, string labelKey, string value, string valueClass)
        {
            builder.OpenElement(sequence, "div");
            builder.OpenElement(sequence + 1, "span");
            builder.AddAttribute(sequence + 2, "class", "tw-font-medium tw-text-gray-700");
            builder.AddContent(sequence + 3, L[labelKey].Value);
            builder.CloseElement();
            builder.OpenElement(sequence + 4, "div");
            builder.AddAttribute(sequence + 5, "class", valueClass);
            builder.AddContent(sequence + 6, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Large monospace input for the system message. Whitespace-only text is saved as null, and
        /// other text is trimmed by Save.
        /// </summary>
        private void RenderSystemMessageField(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col " + (IsFullScreen ? "tw-h-full" : ""));
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", LabelClass);
            builder.AddContent(4, L["Admin.Assistants.SystemMessage"].Value);
            builder.CloseElement();

            builder.OpenComponent<InputTextArea>(5);
            builder.AddAttribute(6, "class", InputClass + " tw-font-mono tw-text-sm tw-flex-1 tw-resize-none");
            // Normal mode gives the text area a 500px minimum height; full-screen mode drops it
            // and lets flex-1 fill the column instead.
            builder.AddAttribute(7, "style", IsFullScreen ? "" : "min-height: 500px;");
            builder.AddAttribute(8, "placeholder", L["Admin.Assistants.SystemMessagePlaceholder"].Value);
            builder.AddAttribute(9, "disabled", IsSaving);
            builder.AddAttribute(10, "Value", EditingAssistant.SystemMessage);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingAssistant.SystemMessage = value));
            builder.AddAttribute(12, "ValueExpression", (Expression<Func<string?>>)(() => EditingAssistant.SystemMessage));
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
            builder.AddContent(15, L["Admin.Assistants.SystemMessageHint"].Value);
            builder.CloseElement();

            // No annotation is set on SystemMessage, so this message shows only errors that other
            // code adds to the EditContext.
            RenderValidationMessage(builder, 16, () => EditingAssistant.SystemMessage);
            builder.CloseElement();
        }

        /// <summary>
        /// Renders an alert icon, a localized title from titleKey and the given message, using
        /// sequence through sequence+6.
        /// </summary>
        private void RenderErrorHeading(RenderTreeBuilder builder, int sequence, string titleKey, string message)
        {
            builder.AddMarkupContent(sequence, "<div class=\"tw-text-red-600 tw-mb-4\">" + AlertIcon("tw-w-12 tw-h-12 tw-mx-auto tw-mb-2") + "</div>");
            builder.OpenElement(sequence + 1, "h3");
            builder.AddAttribute(sequence + 2, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-2");
            builder.AddContent(sequence + 3, L[titleKey].Value);
            builder.CloseElement();
            builder.OpenElement(sequence + 4, "p");
            builder.AddAttribute(sequence + 5, "class", "tw-text-gray-600 tw-mb-4");
            builder.AddContent(sequence + 6, message);
            builder.CloseElement();
        }

        /// <summary>
        /// Button that starts Cancel and swallows any exception thrown before Cancel's first await;
        /// it uses sequence through sequence+3.
        /// </summary>
        private void RenderCloseDialogButton(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenComponent<SuperButton>(sequence);
            builder.AddAttribute(sequence + 1, "ButtonSize", ButtonSize.Medium);
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                try
                {
                    Cancel();
                }
                catch
                {
                }
            }));
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Admin.Assistants.CloseDialog"].Value)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Collapsible block with the full exception text, including its stack; it uses sequence
        /// through sequence+7.
        /// </summary>
        private void RenderTechnicalDetails(RenderTreeBuilder builder, int sequence, Exception ex)
        {
            builder.OpenElement(sequence, "details");
            builder.AddAttribute(sequence + 1, "class", "tw-mt-4");
            builder.OpenElement(sequence + 2, "summary");
            builder.AddAttribute(sequence + 3, "class", SummaryClass);
            builder.AddContent(sequence + 4, L["Common.TechnicalDetails"].Value);
            builder.CloseElement();
            builder.OpenElement(sequence + 5, "pre");
            builder.AddAttribute(sequence + 6, "class", "tw-bg-black tw-text-white tw-rounded tw-p-2 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-20");
            builder.AddContent(sequence + 7, ex.ToString());
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Fallback for the form's ErrorBoundary. The form-error message resource takes the
        /// exception message as its format argument.
        /// </summary>
        private RenderFragment RenderFormError(Exception ex) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-text-center tw-p-8");
            // The bases 2, 10 and 20 leave room for the 7, 4 and 8 sequence numbers the three
            // helpers use.
            RenderErrorHeading(builder, 2, "Admin.Assistants.FormError", L["Admin.Assistants.FormErrorMessage", ex.Message].Value);
            RenderCloseDialogButton(builder, 10);
            RenderTechnicalDetails(builder, 20, ex);
            builder.CloseElement();
        };

        /// <summary>
        /// The footer has its own boundary whose fallback still offers a close button, so the user
        /// can leave the dialog even when the action buttons fail to render.
        /// </summary>
        private void RenderDialogFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorBoundary>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderFooterButtons);
            builder.AddAttribute(2, "ErrorContent", (RenderFragment<Exception>)(ex => content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-p-3 tw-rounded");
                content.OpenElement(2, "p");
                content.AddAttribute(3, "class", "tw-text-red-800 tw-text-sm");
                content.AddContent(4, L["Admin.Assistants.ErrorInFormActions"].Value);
                content.AddContent(5, " ");
                content.AddContent(6, ex.Message);
                content.CloseElement();
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "tw-mt-2");
                content.OpenElement(9, "button");
                content.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    try
                    {
                        Cancel();
                    }
                    catch
                    {
                    }
                }));
                content.AddAttribute(11, "class", "tw-bg-gray-500 tw-text-white tw-px-3 tw-py-1 tw-rounded tw-text-sm");
                content.AddContent(12, L["Admin.Assistants.CloseDialog"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Cancel and Save buttons, both disabled while IsSaving is true.
        /// </summary>
        private void RenderFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2 tw-border-t tw-border-gray-200 tw-pt-4");

            builder.OpenComponent<SuperButton>(2);
            builder.AddAttribute(3, "ButtonStyle", ButtonStyle.Outline);
            builder.AddAttribute(4, "ButtonClassColor", "danger");
            builder.AddAttribute(5, "ButtonSize", ButtonSize.Medium);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                try
                {
                    Cancel();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error in cancel button");
                }
            }));
            builder.AddAttribute(7, "Disabled", IsSaving);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(9);
            builder.AddAttribute(10, "ButtonStyle", ButtonStyle.Solid);
            builder.AddAttribute(11, "ButtonSize", ButtonSize.Medium);
            // Calls Save directly, without EditForm validation, so Save's own checks on name,
            // temperature and description are the ones that apply on this path.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                try
                {
                    Save();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error in save button");
                }
            }));
            builder.AddAttribute(13, "Disabled", IsSaving);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
            {
                // While a save runs, the label switches to the saving text; otherwise it reads
                // Create for a new assistant and Save Changes for an existing one.
                if (IsSaving)
                {
                    content.OpenElement(0, "span");
                    content.AddContent(1, L["Admin.Assistants.Saving"].Value);
                    content.CloseElement();
                    return;
                }

                content.OpenElement(2, "span");
                content.AddContent(3, IsNewAssistant ? L["Admin.Assistants.CreateAssistant"].Value : L["Admin.Assistants.SaveChanges"].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Fallback for the dialog-level boundary: an overlay with a localized message built from
        /// the exception message, a close button that calls Cancel, and the technical details.
        /// </summary>
        private RenderFragment RenderDialogError(Exception ex) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", OverlayClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-bg-white tw-p-6 tw-rounded-lg tw-shadow-xl tw-max-w-md");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-center");
            builder.AddMarkupContent(6, AlertIcon("tw-w-12 tw-h-12 tw-text-red-500 tw-mx-auto tw-mb-4"));

            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-2");
            builder.AddContent(9, L["Admin.Assistants.DialogError"].Value);
            builder.CloseElement();

            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "tw-text-gray-600 tw-mb-4");
            builder.AddContent(12, L["Admin.Assistants.CriticalDialogError", ex.Message].Value);
            builder.CloseElement();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                try
                {
                    Cancel();
                }
                catch
                {
                }
            }));
            builder.AddAttribute(15, "class", "tw-bg-blue-500 tw-text-white tw-px-4 tw-py-2 tw-rounded");
            builder.AddContent(16, L["Action.Close"].Value);
            builder.CloseElement();

            // The base of 20 is past the last fixed number used above (16), leaving room for the
            // helper's 8 numbers.
            RenderTechnicalDetails(builder, 20, ex);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Fallback for the outermost boundary in BuildRenderTree: a full-screen overlay with an
        /// apology, a close button wired to Cancel, the exception message, the collapsible full
        /// text and a support link.
        /// </summary>
        private RenderFragment RenderFatalError(Exception ex) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", OverlayClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-bg-white tw-p-8 tw-rounded-lg tw-shadow-xl tw-max-w-2xl tw-w-full");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-center");
            builder.AddMarkupContent(6, AlertIcon("tw-w-20 tw-h-20 tw-text-red-500 tw-mx-auto tw-mb-6"));

            builder.OpenElement(7, "h1");
            builder.AddAttribute(8, "class", "tw-text-3xl tw-font-bold tw-text-gray-900 tw-mb-4");
            builder.AddContent(9, L["Common.WereSorry"].Value);
            builder.CloseElement();

            builder.OpenElement(10, "h2");
            builder.AddAttribute(11, "class", "tw-text-xl tw-font-semibold tw-text-gray-700 tw-mb-6");
            builder.AddContent(12, L["Admin.Assistants.DialogIssue"].Value);
            builder.CloseElement();

            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "tw-text-gray-600 tw-mb-8");
            builder.AddContent(15, L["Admin.Assistants.DialogIssueDescription"].Value);
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-space-y-4 tw-mb-8");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                try
                {
                    Cancel();
                }
                catch
                {
                }
            }));
            builder.AddAttribute(20, "class", "tw-w-full tw-bg-blue-600 tw-text-white tw-px-6 tw-py-3 tw-rounded-lg tw-font-semibold tw-hover:tw-bg-blue-700 tw-transition-colors");
            builder.AddContent(21, L["Admin.Assistants.CloseDialog"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-text-left tw-bg-gray-50 tw-p-4 tw-rounded-lg");
            builder.OpenElement(24, "h3");
            builder.AddAttribute(25, "class", "tw-text-lg tw-font-semibold tw-text-gray-800 tw-mb-2");
            builder.AddContent(26, L["Common.ErrorDetails"].Value);
            builder.CloseElement();
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "tw-text-red-600 tw-font-mono tw-text-sm tw-mb-2");
            builder.AddContent(29, ex.Message);
            builder.CloseElement();
            builder.OpenElement(30, "details");
            builder.AddAttribute(31, "class", "tw-mt-4");
            builder.OpenElement(32, "summary");
            builder.AddAttribute(33, "class", "tw-cursor-pointer tw-text-sm tw-font-medium tw-hover:tw-underline tw-text-gray-600");
            builder.AddContent(34, L["Common.TechnicalDetails"].Value);
            builder.CloseElement();
            builder.OpenElement(35, "pre");
            builder.AddAttribute(36, "class", "tw-bg-black tw-text-white tw-rounded tw-p-3 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-40 tw-whitespace-pre-wrap");
            builder.AddContent(37, ex.ToString());
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-mt-6 tw-text-sm tw-text-gray-500");
            builder.OpenElement(40, "p");
            builder.AddContent(41, L["Common.Contact"].Value);
            builder.AddContent(42, " ");
            // The contact link is added as raw markup, so it renders as a real anchor rather than
            // escaped text.
            builder.AddMarkupContent(43, SupportContactMarkup);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };

        #endregion

        /// <summary>
        /// View model for editing assistant properties
        /// </summary>
        private class AssistantFormModel
        {
            /// <summary>
            /// Guid.Empty here marks a new assistant for IsNewAssistant and the metadata panel;
            /// Save passes the value to the entity unchanged.
            /// </summary>
            public Guid CopilotAssistantId { get; set; }

            /// <summary>
            /// The Required check rejects null, empty and whitespace-only names, and 200 matches
            /// the limit that Save checks again.
            /// </summary>
            [Required(ErrorMessage = "Assistant name is required")]
            [StringLength(200, ErrorMessage = "Assistant name cannot exceed 200 characters")]
            public string AssistantName { get; set; } = string.Empty;

            /// <summary>
            /// The same 1000-character limit that Save checks for descriptions.
            /// </summary>
            [StringLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
            public string? Description { get; set; }

            public string? Model { get; set; }

            /// <summary>
            /// Inclusive range, matching the manual check in Save; the default of 0.7 matches the
            /// fallback used in OnInitialized.
            /// </summary>
            [Range(0.0, 2.0, ErrorMessage = "Temperature must be between 0.0 and 2.0")]
            public double Temperature { get; set; } = 0.7;

            public string? SystemMessage { get; set; }

            public bool IsGlobal { get; set; }

            public Guid? ProjectId { get; set; }

            /// <summary>
            /// Required, so the EditForm valid-submit path is blocked while it is empty; the footer
            /// Save button does not check it, and Save maps it unchanged.
            /// </summary>
            [Required(ErrorMessage = "Assistant type is required")]
            public string AssistantTypename { get; set; } = string.Empty;

            public string? CreatedBy { get; set; }

            /// <summary>
            /// Non-nullable and always shown in the metadata panel; a new assistant gets the UTC
            /// time at which the dialog was initialized.
            /// </summary>
            public DateTime DateCreated { get; set; }

            public DateTime? DateModified { get; set; }

            public bool ValdetorControlled { get; set; }

            /// <summary>
            /// Carried from the entity to the saved copy without any input editing it.
            /// </summary>
            public Guid? ParentId { get; set; }
        }
    }
}
