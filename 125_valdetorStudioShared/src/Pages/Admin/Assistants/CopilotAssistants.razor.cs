/*
 * Provides an admin page that lists copilot assistant records as cards and lets the user create,
 * edit and delete them, with its whole UI built in code through BuildRenderTree.
 * OnInitializedAsync fills Assistants through LoadAssistantsAsync; the card and header buttons set
 * a dialog flag together with EditingAssistant or AssistantToDelete, and the dialogs then call
 * OnSaveAssistant or ConfirmDeleteAssistant, which write through a fresh ValdetorDatabase, reload
 * the list and clear the dialog state. Failures go through HandleError into ErrorMessage and
 * ErrorStack, which render as a dismissible banner, while IsLoading drives a blocking overlay and
 * disables most buttons. Nested ErrorBoundary components around the page, header, list, each card
 * and both dialogs keep a rendering exception local to the part that threw.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.JSInterop;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Components;
using valdetor.Shared.Helpers;

namespace valdetor.Studio.Shared.Pages.Admin.Assistants;

/// <summary>
/// Only users who satisfy the ManageUsersPolicy authorization policy can reach the page. The route
/// attribute maps it to the admin copilot-assistants path, and the layout attribute renders it
/// inside ValdetorLayout.
/// </summary>
[Authorize(Policy = "ManageUsersPolicy")]
[Microsoft.AspNetCore.Components.Route("/admin/copilot-assistants")]
[Microsoft.AspNetCore.Components.Layout(typeof(ValdetorLayout))]
public class CopilotAssistants : ComponentBase
{
    /// <summary>
    /// This is the CSS for the expandable summary line. It is used by the error banner and by the
    /// card, list and dialog technical-details blocks; RenderPageError passes its own class string
    /// instead.
    /// </summary>
    private const string SummaryClass = "tw-cursor-pointer tw-text-sm tw-font-medium tw-hover:underline";

    /// <summary>
    /// This SVG path data is shared by ErrorIcon and the error banner, so one icon shape is drawn
    /// at several sizes. The caller supplies only the classes.
    /// </summary>
    private const string ErrorCirclePath = "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z";

    /// <summary>
    /// These icon constants go into the page as raw markup through AddMarkupContent, so they are
    /// not encoded and must stay well-formed. The add icon is used by the header Add button and the
    /// empty-state Create button.
    /// </summary>
    private const string AddIconMarkup = "<svg class=\"tw-w-5 tw-h-5 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"></path></svg>";

    /// <summary>
    /// The refresh icon is used by the header Refresh button and by the Try Again button in the
    /// list error fallback.
    /// </summary>
    private const string RefreshIconMarkup = "<svg class=\"tw-w-5 tw-h-5 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 8 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"></path></svg>";

    /// <summary>
    /// The edit icon is used only by each card's Edit button.
    /// </summary>
    private const string EditIconMarkup = "<svg class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"></path></svg>";

    /// <summary>
    /// The delete icon is used by each card's Delete button and by the Delete button in the
    /// confirmation dialog footer.
    /// </summary>
    private const string DeleteIconMarkup = "<svg class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"></path></svg>";

    /// <summary>
    /// This close icon is used by the dismiss buttons of both the success banner and the error
    /// banner.
    /// </summary>
    private const string DismissIconMarkup = "<svg class=\"tw-w-5 tw-h-5\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M4.293 4.293a1 1 0 011.414 0L10 8.586l4.293-4.293a1 1 0 111.414 1.414L11.414 10l4.293 4.293a1 1 0 01-1.414 1.414L10 11.414l-4.293 4.293a1 1 0 01-1.414-1.414L8.586 10 4.293 5.707a1 1 0 010-1.414z\" clip-rule=\"evenodd\"></path></svg>";

    /// <summary>
    /// Every step writes debug, information or error entries through this logger, and HandleError
    /// also logs here.
    /// </summary>
    [Inject]
    private ILogger<CopilotAssistants> Logger { get; set; }

    /// <summary>
    /// The page itself never calls JSRuntime directly. It reaches JS only through the
    /// LocationReloader built by the Location property.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// This value cascades from an ancestor component and can be null. FormatDate reads it with a
    /// null-conditional call and falls back to en-US.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }


    /// <summary>
    /// Every visible label text goes through Text, which reads L by key.
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// The list has three display states. Null means not loaded yet, and RenderAssistantList shows
    /// a spinner; an empty list shows the empty state; otherwise one card is rendered per item.
    /// </summary>
    protected List<TblCopilotAssistant> Assistants { get; set; }
    /// <summary>
    /// The edit dialog renders only while this flag is true and EditingAssistant is not null. Both
    /// are set together and cleared together.
    /// </summary>
    protected bool ShowAddEditDialog { get; set; } = false;
    /// <summary>
    /// The delete dialog renders only while this flag is true and AssistantToDelete is not null.
    /// </summary>
    protected bool ShowDeleteConfirmDialog { get; set; } = false;
    /// <summary>
    /// While this is true, the full-screen overlay shows and most buttons are disabled. Each async
    /// operation sets it before its database work and resets it in a finally block.
    /// </summary>
    protected bool IsLoading { get; set; } = false;
    /// <summary>
    /// This is a detached copy that the dialog edits, not an item of Assistants. A
    /// CopilotAssistantId of Guid.Empty marks a record that has not been created yet.
    /// </summary>
    protected TblCopilotAssistant EditingAssistant { get; set; } = null;
    /// <summary>
    /// Unlike EditingAssistant, this is the list item itself, stored by reference. Only its id and
    /// name are read.
    /// </summary>
    protected TblCopilotAssistant AssistantToDelete { get; set; } = null;
    /// <summary>
    /// ClearMessages resets the three message fields together, and most actions call it before they
    /// start, so the banners reflect only the latest action.
    /// </summary>
    protected string ErrorMessage { get; set; } = null;
    /// <summary>
    /// HandleError fills this with the exception's full ToString() text. The error banner shows it
    /// in a collapsible details block.
    /// </summary>
    protected string ErrorStack { get; set; } = null;
    /// <summary>
    /// This is set after a successful save or delete. A failed list reload afterwards appends a
    /// note to it.
    /// </summary>
    protected string SuccessMessage { get; set; } = null;

    /// <summary>
    /// A reference capture during render stores the boundary here, so the dialog-error Close action
    /// can call Recover on the current instance.
    /// </summary>
    private ErrorBoundary editDialogBoundary;
    /// <summary>
    /// This field works the same way for the delete dialog's boundary, which its own Close action
    /// recovers.
    /// </summary>
    private ErrorBoundary deleteDialogBoundary;

    /// <summary>
    /// Each access builds a new LocationReloader around the injected runtime. The object holds
    /// nothing but that reference.
    /// </summary>
    private LocationReloader Location => new LocationReloader(JSRuntime);

    /// <summary>
    /// The initial load runs once, when the component is initialized. LoadAssistantsAsync handles
    /// its own failures, so the outer catch covers only exceptions thrown outside it, such as from
    /// logging.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            Logger.LogInformation("Initializing CopilotAssistants component");
            await LoadAssistantsAsync();
        }
        catch (Exception ex)
        {
            HandleError("Failed to initialize component", ex);
        }
    }

    private async Task LoadAssistantsAsync()
    {
        try
        {
            Logger.LogDebug("Starting to load assistants");
            // The loading flag is set and old banners are cleared before the first await. The
            // StateHasChanged call lets the overlay appear while the query is pending.
            IsLoading = true;
            ClearMessages();
            StateHasChanged();

            using var db = new ValdetorDatabase();
            // One ValdetorDatabase is created per operation and disposed by the using declaration
            // when the method ends.
            var assistants = await db.CopilotAssistants.GetAllAsync();

            // On success the whole list is replaced, so the cards are rebuilt from the returned
            // items in their returned order.
            Assistants = assistants;
            // The null-coalescing count keeps the log call from failing if GetAllAsync returned
            // null.
            Logger.LogInformation("Successfully loaded {Count} copilot assistants", Assistants?.Count ?? 0);
        }
        catch (Exception ex)
        {
            // After a failure, any list loaded earlier stays on screen. Only a still-null list is
            // replaced below, so a failed first load shows the empty state instead of an endless
            // spinner.
            HandleError("Failed to load assistants", ex);
            // Ensure Assistants is not null so the UI doesn't break
            Assistants ??= new List<TblCopilotAssistant>();
        }
        finally
        {
            // The overlay is turned off even after an error. The inner try keeps an exception from
            // StateHasChanged from escaping the finally block.
            try
            {
                IsLoading = false;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error in LoadAssistantsAsync finally block");
            }
        }
    }

    /// <summary>
    /// Opens the dialog with a blank template. The Guid.Empty id is what makes OnSaveAssistant take
    /// its create path. If the user saves without changing the defaults, CreateAsync receives
    /// temperature 0.7, isGlobal false, an empty type name, no parent and the literal CreatedBy
    /// string set here.
    /// </summary>
    protected void ShowAddDialog()
    {
        try
        {
            Logger.LogDebug("Showing add assistant dialog");
            ClearMessages();

            EditingAssistant = new TblCopilotAssistant
            {
                CopilotAssistantId = Guid.Empty,
                Temperature = 0.7,
                IsGlobal = false,
                CreatedBy = "Current User",
                DateCreated = DateTime.UtcNow,
                ValdetorControlled = false,
                AssistantTypename = "",
                ParentId = null
            };

            // The flag is set after EditingAssistant so that both conditions RenderEditDialog
            // checks are true in the same render.
            ShowAddEditDialog = true;
            StateHasChanged();

            Logger.LogDebug("Successfully opened add assistant dialog");
        }
        catch (Exception ex)
        {
            HandleError("Error showing add dialog", ex);
        }
    }

    /// <summary>
    /// Builds a field-by-field copy of the card's record. Changes made in the dialog therefore do
    /// not touch the list item until the save succeeds and the list is reloaded, and Cancel simply
    /// drops the copy. Any property of TblCopilotAssistant not listed here is left at its default
    /// in the copy.
    /// </summary>
    protected void EditAssistant(TblCopilotAssistant assistant)
    {
        try
        {
            // A null argument is reported through the error banner rather than thrown, so the
            // click handler that called this method keeps working.
            if (assistant == null)
            {
                HandleError("Cannot edit assistant", new ArgumentNullException(nameof(assistant)));
                return;
            }

            Logger.LogDebug("Editing assistant: {AssistantName} (ID: {AssistantId})", assistant.AssistantName, assistant.CopilotAssistantId);
            ClearMessages();

            EditingAssistant = new TblCopilotAssistant
            {
                CopilotAssistantId = assistant.CopilotAssistantId,
                AssistantName = assistant.AssistantName,
                Description = assistant.Description,
                Model = assistant.Model,
                Temperature = assistant.Temperature,
                SystemMessage = assistant.SystemMessage,
                IsGlobal = assistant.IsGlobal,
                ProjectId = assistant.ProjectId,
                CreatedBy = assistant.CreatedBy,
                DateCreated = assistant.DateCreated,
                DateModified = assistant.DateModified,
                ValdetorControlled = assistant.ValdetorControlled,
                AssistantTypename = assistant.AssistantTypename,
                ParentId = assistant.ParentId
            };
            ShowAddEditDialog = true;
            StateHasChanged();

            Logger.LogDebug("Successfully opened edit dialog for assistant {AssistantId}", assistant.CopilotAssistantId);
        }
        catch (Exception ex)
        {
            HandleError("Error opening edit dialog", ex);
        }
    }

    /// <summary>
    /// Saves the dialog's record. It creates a new record when the id is Guid.Empty and otherwise
    /// updates the existing one; both paths require a non-blank name and trim the name, description
    /// and system message. Database failures are logged by the inner catch and rethrown to the
    /// outer catch, which sets the banner, so one failure is logged twice. On any failure the
    /// dialog stays open with its values kept so the user can retry.
    /// </summary>
    protected async Task OnSaveAssistant(TblCopilotAssistant assistant)
    {
        try
        {
            if (assistant == null)
            {
                HandleError("Cannot save assistant", new ArgumentNullException(nameof(assistant)));
                return;
            }

            Logger.LogDebug("Saving assistant: {AssistantName} (ID: {AssistantId})", assistant.AssistantName, assistant.CopilotAssistantId);
            // These are the same three steps LoadAssistantsAsync uses: show the overlay, clear old
            // banners and render before awaiting.
            IsLoading = true;
            ClearMessages();
            StateHasChanged();

            try
            {
                // One connection is used for both the write and the list reload that follows it,
                // and it is disposed when the inner try block ends.
                using var db = new ValdetorDatabase();

                // Guid.Empty is the only marker of a new record, and ShowAddDialog is what sets
                // it.
                if (assistant.CopilotAssistantId == Guid.Empty)
                {
                    // Create new assistant
                    Logger.LogDebug("Creating new assistant: {AssistantName}", assistant.AssistantName);

                    // Whitespace-only names are rejected as well as empty ones. For example, a
                    // name of three spaces makes IsNullOrWhiteSpace return true, and the banner
                    // then reads "Error saving assistant: Assistant name cannot be null or empty".
                    if (string.IsNullOrWhiteSpace(assistant.AssistantName))
                    {
                        throw new InvalidOperationException("Assistant name cannot be null or empty");
                    }

                    // Only the create call passes projectId and createdBy. The update call below
                    // takes neither, so those two fields in an edited copy never reach the
                    // database.
                    var createResult = await db.CopilotAssistants.CreateAsync(
                        projectId: assistant.ProjectId,
                        assistantName: assistant.AssistantName.Trim(),
                        description: assistant.Description?.Trim(),
                        model: assistant.Model,
                        temperature: assistant.Temperature,
                        systemMessage: assistant.SystemMessage?.Trim(),
                        isGlobal: assistant.IsGlobal,
                        createdBy: assistant.CreatedBy,
                        valdetorControlled: assistant.ValdetorControlled,
                        assistantTypename: assistant.AssistantTypename,
                        parentId: assistant.ParentId
                    );

                    // A null result counts as a failure. The exception goes to the outer handler,
                    // and the dialog stays open.
                    if (createResult != null)
                    {
                        Logger.LogInformation("Created new assistant: {AssistantName} with ID {AssistantId}", createResult.AssistantName, createResult.CopilotAssistantId);
                        SuccessMessage = $"Successfully created assistant '{createResult.AssistantName}'";
                    }
                    else
                    {
                        throw new InvalidOperationException("Failed to create assistant - no result returned");
                    }
                }
                else
                {
                    // Update existing assistant
                    Logger.LogDebug("Updating existing assistant: {AssistantName} (ID: {AssistantId})", assistant.AssistantName, assistant.CopilotAssistantId);

                    // The update path applies the same name rule as the create path before any
                    // database call.
                    if (string.IsNullOrWhiteSpace(assistant.AssistantName))
                    {
                        throw new InvalidOperationException("Assistant name cannot be null or empty");
                    }

                    // The update sends the trimmed text fields and the flags by id. The copy's
                    // DateCreated and DateModified are not passed.
                    var updateResult = await db.CopilotAssistants.EditAsync(
                        copilotAssistantId: assistant.CopilotAssistantId,
                        assistantName: assistant.AssistantName.Trim(),
                        description: assistant.Description?.Trim(),
                        model: assistant.Model,
                        temperature: assistant.Temperature,
                        systemMessage: assistant.SystemMessage?.Trim(),
                        isGlobal: assistant.IsGlobal,
                        valdetorControlled: assistant.ValdetorControlled,
                        assistantTypename: assistant.AssistantTypename,
                        parentId: assistant.ParentId
                    );

                    // A null result from EditAsync is reported as a missing record, through the
                    // same exception path as a database error.
                    if (updateResult != null)
                    {
                        Logger.LogInformation("Updated assistant: {AssistantName} with ID {AssistantId}", updateResult.AssistantName, updateResult.CopilotAssistantId);
                        SuccessMessage = $"Successfully updated assistant '{updateResult.AssistantName}'";
                    }
                    else
                    {
                        throw new InvalidOperationException("Assistant not found for update");
                    }
                }

                // The write has already succeeded at this point, so a reload failure is not
                // treated as a save failure. For example, an update named Foo ends with the
                // message "Successfully updated assistant 'Foo' (Note: Please refresh the page to
                // see updated list)".
                try
                {
                    Assistants = await db.CopilotAssistants.GetAllAsync();
                    Logger.LogDebug("Successfully reloaded assistants list after save");
                }
                catch (Exception reloadEx)
                {
                    Logger.LogError(reloadEx, "Failed to reload assistants after save");
                    SuccessMessage += " (Note: Please refresh the page to see updated list)";
                }

                // This line is reached only after a successful write, whether or not the reload
                // worked, so a failed save leaves the dialog open.
                ShowAddEditDialog = false;
                EditingAssistant = null;
            }
            catch (Exception dbEx)
            {
                Logger.LogError(dbEx, "Database error while saving assistant");
                throw;
            }
        }
        catch (Exception ex)
        {
            // Every failure ends here, including validation errors and null results. The dialog
            // flags are not touched, so the edit dialog remains visible under the error banner.
            HandleError("Error saving assistant", ex);
        }
        finally
        {
            // The overlay is cleared whatever the outcome, and a StateHasChanged failure is logged
            // rather than propagated.
            try
            {
                IsLoading = false;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error in OnSaveAssistant finally block");
            }
        }
    }

    /// <summary>
    /// Stores the list item itself, which is used only to read its id and its name in the dialog
    /// body. A null item goes to the banner instead of opening the dialog.
    /// </summary>
    protected void ShowDeleteConfirmation(TblCopilotAssistant assistant)
    {
        try
        {
            if (assistant == null)
            {
                HandleError("Cannot delete assistant", new ArgumentNullException(nameof(assistant)));
                return;
            }

            Logger.LogDebug("Showing delete confirmation for assistant: {AssistantName} (ID: {AssistantId})", assistant.AssistantName, assistant.CopilotAssistantId);
            ClearMessages();

            AssistantToDelete = assistant;
            ShowDeleteConfirmDialog = true;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            HandleError("Error showing delete confirmation", ex);
        }
    }

    /// <summary>
    /// Deletes AssistantToDelete after confirmation. DeleteAsync returning false is treated as a
    /// failure, and the dialog then stays open. If AssistantToDelete is null, the method logs a
    /// warning and returns early, but the finally block still runs and triggers a render.
    /// </summary>
    protected async Task ConfirmDeleteAssistant()
    {
        try
        {
            if (AssistantToDelete == null)
            {
                Logger.LogWarning("ConfirmDeleteAssistant called but AssistantToDelete is null");
                return;
            }

            Logger.LogDebug("Confirming delete for assistant: {AssistantName} (ID: {AssistantId})", AssistantToDelete.AssistantName, AssistantToDelete.CopilotAssistantId);
            IsLoading = true;
            ClearMessages();
            StateHasChanged();

            try
            {
                using var db = new ValdetorDatabase();
                // The delete goes by id only, so a record that is already gone comes back as false
                // rather than throwing here.
                var success = await db.CopilotAssistants.DeleteAsync(AssistantToDelete.CopilotAssistantId);

                if (success)
                {
                    Logger.LogInformation("Deleted assistant: {AssistantName} with ID {AssistantId}", AssistantToDelete.AssistantName, AssistantToDelete.CopilotAssistantId);
                    // The name is read before AssistantToDelete is cleared below, so the message
                    // can still quote it.
                    SuccessMessage = $"Successfully deleted assistant '{AssistantToDelete.AssistantName}'";

                    // As on save, a reload failure after a successful delete only appends a
                    // refresh note. The deleted card may then stay visible until the next load.
                    try
                    {
                        Assistants = await db.CopilotAssistants.GetAllAsync();
                        Logger.LogDebug("Successfully reloaded assistants list after delete");
                    }
                    catch (Exception reloadEx)
                    {
                        Logger.LogError(reloadEx, "Failed to reload assistants after delete");
                        SuccessMessage += " (Note: Please refresh the page to see updated list)";
                    }
                }
                else
                {
                    throw new InvalidOperationException("Assistant not found for deletion or delete operation failed");
                }

                // This is reached only when the delete reported success, even if the reload
                // failed.
                ShowDeleteConfirmDialog = false;
                AssistantToDelete = null;
            }
            catch (Exception dbEx)
            {
                Logger.LogError(dbEx, "Database error while deleting assistant");
                throw;
            }
        }
        catch (Exception ex)
        {
            // A failed delete keeps ShowDeleteConfirmDialog and AssistantToDelete set, so the user
            // can retry or cancel.
            HandleError("Error deleting assistant", ex);
        }
        finally
        {
            try
            {
                IsLoading = false;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error in ConfirmDeleteAssistant finally block");
            }
        }
    }

    /// <summary>
    /// Closes the delete dialog without touching the message banners, unlike CloseAddEditDialog.
    /// The footer Cancel button, the dialog's own close callback and the delete-dialog error
    /// fallback all call it.
    /// </summary>
    protected void CancelDelete()
    {
        try
        {
            Logger.LogDebug("Cancelling delete operation");
            ShowDeleteConfirmDialog = false;
            AssistantToDelete = null;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            HandleError("Error cancelling delete", ex);
        }
    }

    /// <summary>
    /// Closing the edit dialog also clears the banners, so an error from a failed save is dismissed
    /// together with the dialog.
    /// </summary>
    protected void CloseAddEditDialog()
    {
        try
        {
            Logger.LogDebug("Closing add/edit dialog");
            ShowAddEditDialog = false;
            EditingAssistant = null;
            ClearMessages();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            HandleError("Error closing dialog", ex);
        }
    }

    /// <summary>
    /// Clear all messages
    /// </summary>
    private void ClearMessages()
    {
        try
        {
            // Only the fields are reset here; callers decide when to render.
            ErrorMessage = null;
            ErrorStack = null;
            SuccessMessage = null;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error clearing messages");
        }
    }

    /// <summary>
    /// Handle errors and log them consistently
    /// </summary>
    private void HandleError(string context, Exception ex)
    {
        // Shows an error on the banner and logs it. For example, a context of "Error saving
        // assistant" and an exception message of "Assistant not found for update" give the text
        // "Error saving assistant: Assistant not found for update", while ErrorStack keeps the
        // full exception text for the details block. The same message and the stack trace are also
        // written to the console.
        try
        {
            var errorMessage = $"{context}: {ex.Message}";
            ErrorMessage = errorMessage;
            ErrorStack = ex.ToString();
            Logger.LogError(ex, "{Context}", context);

            Console.WriteLine($"ERROR in CopilotAssistants: {errorMessage}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");

            try
            {
                // The message fields are already set before this call, so a failed render leaves
                // them in place for the next render to show.
                StateHasChanged();
            }
            catch (Exception stateEx)
            {
                Logger.LogError(stateEx, "Error updating state after handling error");
            }
        }
        catch (Exception handlerEx)
        {
            Logger.LogCritical(handlerEx, "Critical error in HandleError method");
            Console.WriteLine($"CRITICAL ERROR in HandleError: {handlerEx}");
        }
    }

    /// <summary>
    /// Format date for display using the user's localized culture settings
    /// </summary>
    private string FormatDate(DateTime dateTime)
    {
        // The current tenant's id decides the culture used to format card dates.
        var tenantId = this.ApplicationState?.GetCurrentTenantId();

        // Use tenant's configured culture
        var formatCode = tenantId.HasValue
            ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
            : "en-US";
        // An unrecognised format code makes GetCultureInfo throw. Since FormatDate runs inside the
        // card render, the card's ErrorBoundary then shows an error card for that assistant.
        var culture = System.Globalization.CultureInfo.GetCultureInfo(formatCode);

        // The "d" specifier gives the culture's short date pattern with no time, which for the
        // en-US fallback is month/day/year.
        return dateTime.ToString("d", culture);
    }

    /// <summary>
    /// Text returns the string L's indexer gives for the key, through the implicit conversion of
    /// LocalizedString to string.
    /// </summary>
    private string Text(string key) => L[key];

    /// <summary>
    /// The callback is created with this component as receiver, so the component re-renders after
    /// the handler finishes. This overload is for synchronous handlers.
    /// </summary>
    private EventCallback<MouseEventArgs> CreateClick(Action action) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// This overload awaits the returned task before the automatic re-render.
    /// ConfirmDeleteAssistant's button uses it.
    /// </summary>
    private EventCallback<MouseEventArgs> CreateClick(Func<Task> action) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// The cssClass value is placed into the markup without encoding, so callers pass only constant
    /// class strings.
    /// </summary>
    private static string ErrorIcon(string cssClass) =>
        $"<svg class=\"{cssClass}\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"{ErrorCirclePath}\"></path></svg>";

    /// <summary>
    /// The outermost boundary wraps the whole page. A rendering exception that no inner boundary
    /// catches replaces everything with RenderPageError, which offers a full browser reload.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ErrorBoundary>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderPageContent);
        builder.AddAttribute(2, "ErrorContent", (RenderFragment<Exception>)(ex => content => RenderPageError(content, ex)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The overlay and the two banners sit in regions 0 to 2, so each helper can number its own
    /// frames from 0 without clashing. All three are rendered before the main container in document
    /// order.
    /// </summary>
    private void RenderPageContent(RenderTreeBuilder builder)
    {
        if (IsLoading)
        {
            builder.OpenRegion(0);
            RenderLoadingOverlay(builder);
            builder.CloseRegion();
        }

        if (!string.IsNullOrEmpty(SuccessMessage))
        {
            builder.OpenRegion(1);
            RenderSuccessMessage(builder);
            builder.CloseRegion();
        }

        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenRegion(2);
            RenderErrorMessage(builder);
            builder.CloseRegion();
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tw-p-6 tw-space-y-6 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

        // A failing header is replaced by its own fallback, so the list below still renders.
        builder.OpenComponent<ErrorBoundary>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderHeader);
        builder.AddAttribute(7, "ErrorContent", (RenderFragment<Exception>)(ex => content => RenderHeaderError(content, ex)));
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tw-flex-1 tw-overflow-auto");
        // The list boundary sits inside the scrolling container, so its fallback fills the same
        // space as the cards.
        builder.OpenComponent<ErrorBoundary>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderAssistantList);
        builder.AddAttribute(12, "ErrorContent", (RenderFragment<Exception>)(ex => content => RenderListError(content, ex)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The edit dialog has its own boundary. A render exception inside
        // CopilotAssistantEditDialog then shows a modal error panel instead of taking down the
        // page.
        builder.OpenComponent<ErrorBoundary>(13);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)RenderEditDialog);
        // The Close action clears the dialog state first, swallowing any error, and then calls
        // Recover. By the time the boundary renders its child again, RenderEditDialog produces
        // nothing, so the failing dialog is not rebuilt.
        builder.AddAttribute(15, "ErrorContent", (RenderFragment<Exception>)(ex => content => RenderDialogError(
            content,
            ex,
            "Admin.Assistants.DialogError",
            "There was an error loading the assistant dialog: ",
            () => { try { CloseAddEditDialog(); } catch { } editDialogBoundary?.Recover(); })));
        // The reference capture runs on each render, so editDialogBoundary always points to the
        // current boundary instance.
        builder.AddComponentReferenceCapture(19, r => editDialogBoundary = (ErrorBoundary)r);
        builder.CloseComponent();

        builder.OpenComponent<ErrorBoundary>(16);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderDeleteDialog);
        // The delete fallback follows the same order: it cancels the delete first and then
        // recovers the boundary.
        builder.AddAttribute(18, "ErrorContent", (RenderFragment<Exception>)(ex => content => RenderDialogError(
            content,
            ex,
            "Admin.Assistants.DeleteDialogError",
            "There was an error with the delete confirmation: ",
            () => { try { CancelDelete(); } catch { } deleteDialogBoundary?.Recover(); })));
        builder.AddComponentReferenceCapture(20, r => deleteDialogBoundary = (ErrorBoundary)r);
        builder.CloseComponent();
    }

    /// <summary>
    /// The fixed, full-screen layer with a high z-index sits over the page and blocks clicks on it
    /// while IsLoading is true.
    /// </summary>
    private void RenderLoadingOverlay(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-bg-black tw-bg-opacity-50 tw-flex tw-items-center tw-justify-center tw-z-50");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-bg-white tw-p-6 tw-rounded-lg tw-shadow-xl tw-flex tw-items-center tw-space-x-3");
        builder.AddMarkupContent(4, "<div class=\"tw-animate-spin tw-rounded-full tw-h-8 tw-w-8 tw-border-b-2 tw-border-primary\"></div>");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "tw-text-lg tw-font-medium");
        builder.AddContent(7, Text("Status.Loading"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The banner shows only while SuccessMessage is non-empty. Its button clears just that field
    /// and leaves any error banner in place.
    /// </summary>
    private void RenderSuccessMessage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-bg-success tw-text-white tw-p-4 tw-rounded-lg tw-mb-4 tw-shadow-md tw-flex tw-items-center tw-space-x-2");
        builder.AddMarkupContent(2, "<svg class=\"tw-w-6 tw-h-6 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15l-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"></path></svg>");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "tw-font-medium");
        builder.AddContent(5, SuccessMessage);
        builder.CloseElement();
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "onclick", CreateClick(() =>
        {
            try
            {
                SuccessMessage = null;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                HandleError("Error dismissing success message", ex);
            }
        }));
        builder.AddAttribute(8, "class", "tw-ml-auto tw-text-white tw-hover:text-gray-200");
        builder.AddMarkupContent(9, DismissIconMarkup);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The details block appears only when ErrorStack is non-empty. HandleError always sets it
    /// together with ErrorMessage, so the two normally appear as a pair.
    /// </summary>
    private void RenderErrorMessage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-bg-danger tw-text-white tw-p-4 tw-rounded-lg tw-mb-4 tw-shadow-md");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-start tw-space-x-2");
        builder.AddMarkupContent(4, $"<svg class=\"tw-w-6 tw-h-6 tw-fill-current tw-flex-shrink-0 tw-mt-0.5\" viewBox=\"0 0 24 24\"><path d=\"{ErrorCirclePath}\"></path></svg>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-flex-1");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-font-medium tw-mb-1");
        builder.AddContent(9, Text("Common.Error"));
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-text-sm");
        builder.AddContent(12, ErrorMessage);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(ErrorStack))
        {
            builder.OpenElement(13, "details");
            builder.AddAttribute(14, "class", "tw-mt-2");
            builder.OpenElement(15, "summary");
            builder.AddAttribute(16, "class", SummaryClass);
            builder.AddContent(17, Text("Admin.Assistants.ViewTechnicalDetails"));
            builder.CloseElement();
            builder.OpenElement(18, "pre");
            builder.AddAttribute(19, "class", "tw-bg-black tw-text-white tw-rounded tw-p-2 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-40");
            builder.AddAttribute(20, "style", "white-space: pre-wrap;");
            builder.AddContent(21, ErrorStack);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(22, "button");
        // Dismissing clears both fields so that a later render shows neither the message nor its
        // stack.
        builder.AddAttribute(23, "onclick", CreateClick(() =>
        {
            try
            {
                ErrorMessage = null;
                ErrorStack = null;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error dismissing error message");
            }
        }));
        builder.AddAttribute(24, "class", "tw-text-white tw-hover:text-gray-200");
        builder.AddMarkupContent(25, DismissIconMarkup);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The page title comes from the resource key, and the two action buttons are handed to
    /// TitleBarHeader as a fragment.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TitleBarHeader>(0);
        builder.AddComponentParameter(1, "Title", Text("Admin.Assistants.Title"));
        builder.AddAttribute(2, "ButtonContent", (RenderFragment)RenderHeaderButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// Both header buttons are disabled while IsLoading is true, so a second load or dialog cannot
    /// be started during an operation.
    /// </summary>
    private void RenderHeaderButtons(RenderTreeBuilder builder)
    {
        RenderSuperButton(
            builder,
            0,
            ButtonSize.Small,
            CreateClick(() => { try { ShowAddDialog(); } catch (Exception ex) { HandleError("Error showing add dialog", ex); } }),
            IsLoading,
            content => RenderIconLabel(content, "tw-flex tw-items-center tw-space-x-2", AddIconMarkup, Text("Admin.Assistants.AddAssistant")));

        // Refresh starts LoadAssistantsAsync without awaiting it. The handler returns at once, and
        // the load renders its own progress through the StateHasChanged calls inside it.
        RenderSuperButton(
            builder,
            1,
            ButtonSize.Small,
            CreateClick(() => { try { _ = LoadAssistantsAsync(); } catch (Exception ex) { HandleError("Error refreshing assistants", ex); } }),
            IsLoading,
            content => RenderIconLabel(content, "tw-flex tw-items-center tw-space-x-2", RefreshIconMarkup, Text("Action.Refresh")));
    }

    /// <summary>
    /// This fallback replaces only the header. Its button starts the same unawaited reload as the
    /// Refresh button.
    /// </summary>
    private void RenderHeaderError(RenderTreeBuilder builder, Exception ex)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-bg-red-100 tw-border tw-border-red-400 tw-text-red-700 tw-px-4 tw-py-3 tw-rounded tw-mb-4");
        builder.AddMarkupContent(2, "<strong>Error in header:</strong> ");
        builder.AddContent(3, ex.Message);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-mt-2");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "onclick", CreateClick(() => { try { _ = LoadAssistantsAsync(); } catch { } }));
        builder.AddAttribute(8, "class", "tw-bg-blue-500 tw-text-white tw-px-3 tw-py-1 tw-rounded tw-text-sm");
        builder.AddContent(9, Text("Admin.Assistants.Retry"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The list renders in one of three states, chosen by Assistants being null, empty or
    /// populated. The sequence numbers differ per branch so the diff treats each state as different
    /// content.
    /// </summary>
    private void RenderAssistantList(RenderTreeBuilder builder)
    {
        if (Assistants == null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-center tw-h-64");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-text-center");
            builder.AddMarkupContent(4, "<div class=\"tw-animate-spin tw-rounded-full tw-h-12 tw-w-12 tw-border-b-2 tw-border-primary tw-mx-auto tw-mb-4\"></div>");
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "tw-text-gray-600");
            builder.AddContent(7, Text("Admin.Assistants.LoadingAssistants"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // This branch renders after a load returned no rows, or after a failed first load left an
        // empty list. It offers the same add action as the header.
        if (Assistants.Count == 0)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-justify-center tw-h-64");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-text-center");
            builder.AddMarkupContent(12, "<svg class=\"tw-w-16 tw-h-16 tw-text-gray-400 tw-mx-auto tw-mb-4\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M20 6h-2l-2-2H8L6 6H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm0 14H4V8h4.05l1.83-2h4.24l1.83 2H20v12zM12 9c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0 8c-1.65 0-3-1.35-3-3s1.35-3 3-3 3 1.35 3 3-1.35 3-3 3z\"></path></svg>");
            builder.OpenElement(13, "h3");
            builder.AddAttribute(14, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-2");
            builder.AddContent(15, Text("Admin.Assistants.NoAssistantsFound"));
            builder.CloseElement();
            builder.AddMarkupContent(16, "<p class=\"tw-text-gray-600 tw-mb-4\">Get started by creating your first Copilot assistant.</p>");
            RenderSuperButton(
                builder,
                17,
                ButtonSize.Small,
                CreateClick(() => { try { ShowAddDialog(); } catch (Exception ex) { HandleError("Error showing add dialog", ex); } }),
                IsLoading,
                content => RenderIconLabel(content, "tw-flex tw-items-center tw-space-x-2", AddIconMarkup, Text("Admin.Assistants.CreateFirstAssistant")));
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 lg:tw-grid-cols-3 tw-gap-6");
        // Each card gets its own boundary, so a record that fails to render becomes a small error
        // card while the others still show. No key is set, so cards are matched by position when
        // the list changes.
        foreach (var assistant in Assistants)
        {
            builder.OpenComponent<ErrorBoundary>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => RenderAssistantCard(content, assistant)));
            builder.AddAttribute(22, "ErrorContent", (RenderFragment<Exception>)(ex => content => RenderAssistantCardError(content, ex)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one card with the name, a Global or Project badge, the optional description, detail
    /// rows and the Edit and Delete buttons. Member reads use null-conditionals, so a null item
    /// renders with placeholder text instead of throwing.
    /// </summary>
    private void RenderAssistantCard(RenderTreeBuilder builder, TblCopilotAssistant assistant)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-md tw-border tw-border-gray-200 tw-hover:shadow-lg tw-transition-shadow tw-duration-200");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-p-6");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-start tw-justify-between tw-mb-4");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-flex-1");
        builder.OpenElement(8, "h3");
        builder.AddAttribute(9, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-1");
        builder.AddContent(10, assistant?.AssistantName ?? "Unnamed Assistant");
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-2 tw-mb-2");
        // A null assistant, or IsGlobal being false, falls into the Project badge branch.
        if (assistant?.IsGlobal ?? false)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "tw-inline-flex tw-items-center tw-px-2.5 tw-py-0.5 tw-rounded-full tw-text-xs tw-font-medium tw-bg-blue-100 tw-text-blue-800");
            builder.AddMarkupContent(15, "<svg class=\"tw-w-3 tw-h-3 tw-mr-1\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zM4.332 8.027a6.012 6.012 0 011.912-2.706C6.512 5.73 6.974 6 7.5 6A1.5 1.5 0 019 7.5V8a2 2 0 004 0 2 2 0 011.523-1.943A5.977 5.977 0 0116 10c0 .34-.028.675-.083 1H15a2 2 0 00-2 2v2.197A5.973 5.973 0 0110 16v-2a2 2 0 00-2-2 2 2 0 01-2-2 2 2 0 00-1.668-1.973z\" clip-rule=\"evenodd\"></path></svg>");
            builder.AddContent(16, Text("Admin.Assistants.Global"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "tw-inline-flex tw-items-center tw-px-2.5 tw-py-0.5 tw-rounded-full tw-text-xs tw-font-medium tw-bg-green-100 tw-text-green-800");
            builder.AddMarkupContent(19, "<svg class=\"tw-w-3 tw-h-3 tw-mr-1\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M4 4a2 2 0 00-2 2v8a2 2 0 002 2h12a2 2 0 002-2V6a2 2 0 00-2-2H4zm2 6a2 2 0 104 0 2 2 0 00-4 0zm6 0a2 2 0 104 0 2 2 0 00-4 0z\" clip-rule=\"evenodd\"></path></svg>");
            builder.AddContent(20, Text("Admin.Assistants.Project"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The description is clamped to three lines by CSS; the full text is still in the markup.
        if (!string.IsNullOrEmpty(assistant?.Description))
        {
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "tw-text-gray-600 tw-text-sm tw-mb-4 tw-line-clamp-3");
            builder.AddContent(23, assistant.Description);
            builder.CloseElement();
        }

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "tw-space-y-2 tw-mb-4 tw-text-sm tw-text-gray-500");
        // Each detail row sits in its own region, so RenderDetailRow can reuse sequence numbers 0
        // to 6 for every row.
        if (!string.IsNullOrEmpty(assistant?.Model))
        {
            builder.OpenRegion(26);
            RenderDetailRow(builder, Text("Admin.Assistants.Model"), assistant.Model);
            builder.CloseRegion();
        }
        if (assistant?.Temperature != null)
        {
            builder.OpenRegion(27);
            // F1 shows one decimal place, so a temperature of 0.7 shows as "0.7" and 1 shows as
            // "1.0".
            RenderDetailRow(builder, Text("Admin.Assistants.Temp"), assistant.Temperature.Value.ToString("F1"));
            builder.CloseRegion();
        }
        builder.OpenRegion(28);
        // The Created row is always present and shows an empty value only when the item is null.
        // The Modified row appears only when DateModified has a value.
        RenderDetailRow(builder, Text("Admin.Assistants.Created"), assistant != null ? FormatDate(assistant.DateCreated) : "");
        builder.CloseRegion();
        if (assistant?.DateModified != null)
        {
            builder.OpenRegion(29);
            RenderDetailRow(builder, Text("Admin.Assistants.Modified"), FormatDate(assistant.DateModified.Value));
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "tw-flex tw-space-x-2");
        // The click lambdas capture this card's assistant, so Edit copies the right record. Both
        // buttons are disabled while IsLoading is true.
        RenderSuperButton(
            builder,
            32,
            ButtonSize.XSmall,
            CreateClick(() => { try { EditAssistant(assistant); } catch (Exception ex) { HandleError("Error editing assistant", ex); } }),
            IsLoading,
            content => RenderIconLabel(content, "tw-flex tw-items-center tw-space-x-1", EditIconMarkup, Text("Action.Edit")));
        RenderSuperButton(
            builder,
            33,
            ButtonSize.XSmall,
            CreateClick(() => { try { ShowDeleteConfirmation(assistant); } catch (Exception ex) { HandleError("Error showing delete confirmation", ex); } }),
            IsLoading,
            content => RenderIconLabel(content, "tw-flex tw-items-center tw-space-x-1 tw-text-red-600", DeleteIconMarkup, Text("Action.Delete")));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The label gets a fixed-width column so values line up across rows. Both label and value are
    /// added as encoded text.
    /// </summary>
    private static void RenderDetailRow(RenderTreeBuilder builder, string label, string value)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "tw-font-medium tw-w-24");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddContent(6, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// This fallback shows the boundary's exception message and its full text for the failing card
    /// only.
    /// </summary>
    private void RenderAssistantCardError(RenderTreeBuilder builder, Exception ex)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-lg tw-p-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-red-800");
        builder.AddMarkupContent(4, "<svg class=\"tw-w-5 tw-h-5\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zM8.707 7.293a1 1 0 00-1.414 1.414L8.586 10l-1.293 1.293a1 1 0 101.414 1.414L10 11.414l1.293 1.293a1 1 0 001.414-1.414L11.414 10l1.293-1.293a1 1 0 00-1.414-1.414L10 8.586 8.707 7.293z\" clip-rule=\"evenodd\"></path></svg>");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "tw-font-medium");
        builder.AddContent(7, Text("Admin.Assistants.ErrorDisplayingAssistant"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "tw-text-red-600 tw-text-sm tw-mt-1");
        builder.AddContent(10, ex.Message);
        builder.CloseElement();
        RenderTechnicalDetails(builder, 11, ex, "tw-mt-2", SummaryClass, "tw-bg-black tw-text-white tw-rounded tw-p-2 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-20");
        builder.CloseElement();
    }

    /// <summary>
    /// This fallback replaces the whole list area. Its Try Again button starts a reload and passes
    /// no Disabled value, so the parameter is not set at all.
    /// </summary>
    private void RenderListError(RenderTreeBuilder builder, Exception ex)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-center tw-h-64");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-text-center tw-max-w-md");
        builder.AddMarkupContent(4, ErrorIcon("tw-w-16 tw-h-16 tw-text-red-500 tw-mx-auto tw-mb-4"));
        builder.OpenElement(5, "h3");
        builder.AddAttribute(6, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-2");
        builder.AddContent(7, Text("Admin.Assistants.FailedToLoadAssistants"));
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "tw-text-gray-600 tw-mb-4");
        builder.AddContent(10, "There was an error loading the assistants list: ");
        builder.AddContent(11, ex.Message);
        builder.CloseElement();
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-space-y-2");
        RenderSuperButton(
            builder,
            14,
            ButtonSize.Small,
            CreateClick(() => { try { _ = LoadAssistantsAsync(); } catch { } }),
            null,
            content => RenderIconLabel(content, "tw-flex tw-items-center tw-space-x-2", RefreshIconMarkup, Text("Admin.Assistants.TryAgain")));
        RenderTechnicalDetails(builder, 15, ex, "tw-mt-4", SummaryClass, "tw-bg-black tw-text-white tw-rounded tw-p-2 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-40");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The dialog renders only while both the flag and the copy are set. It gets the copy, the
    /// current list (an empty list when Assistants is null) and two callbacks. The save callback
    /// awaits OnSaveAssistant, so the dialog's save event completes only after the write and
    /// reload.
    /// </summary>
    private void RenderEditDialog(RenderTreeBuilder builder)
    {
        if (ShowAddEditDialog && EditingAssistant != null)
        {
            builder.OpenComponent<CopilotAssistantEditDialog>(0);
            builder.AddComponentParameter(1, "Assistant", EditingAssistant);
            builder.AddComponentParameter(2, "Assistants", Assistants ?? new List<TblCopilotAssistant>());
            builder.AddComponentParameter(3, "OnSave", EventCallback.Factory.Create<TblCopilotAssistant>(this, async (TblCopilotAssistant assistant) =>
            {
                try
                {
                    await OnSaveAssistant(assistant);
                }
                catch (Exception ex)
                {
                    HandleError("Error in save callback", ex);
                }
            }));
            // Cancel goes through CloseAddEditDialog, which clears both dialog fields and the
            // banners.
            builder.AddComponentParameter(4, "OnCancel", EventCallback.Factory.Create(this, () =>
            {
                try
                {
                    CloseAddEditDialog();
                }
                catch (Exception ex)
                {
                    HandleError("Error in cancel callback", ex);
                }
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// IsDialogShown is always passed as true because this method renders the dialog only while the
    /// delete flag and target are set. Hiding it means clearing those fields, which is what the
    /// close callback does through CancelDelete.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder builder)
    {
        if (ShowDeleteConfirmDialog && AssistantToDelete != null)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "OnCloseDialog", EventCallback.Factory.Create(this, () =>
            {
                try
                {
                    CancelDelete();
                }
                catch (Exception ex)
                {
                    HandleError("Error closing delete dialog", ex);
                }
            }));
            builder.AddAttribute(3, "Header", (RenderFragment)RenderDeleteDialogHeader);
            builder.AddAttribute(4, "Body", (RenderFragment)RenderDeleteDialogBody);
            builder.AddAttribute(5, "Footer", (RenderFragment)RenderDeleteDialogFooter);
            builder.CloseComponent();
        }
    }

    private void RenderDeleteDialogHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "tw-text-xl tw-font-semibold tw-text-primary");
        builder.AddContent(2, Text("Admin.Assistants.ConfirmDeletion"));
        builder.CloseElement();
    }

    private void RenderDeleteDialogBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-p-6");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-4");
        builder.AddMarkupContent(4, ErrorIcon("tw-w-12 tw-h-12 tw-text-red-600"));
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "h3");
        builder.AddAttribute(7, "class", "tw-text-lg tw-font-medium tw-text-gray-900");
        builder.AddContent(8, Text("Admin.Assistants.DeleteAssistant"));
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "tw-text-gray-600 tw-mt-1");
        // The surrounding sentence is fixed markup, while the assistant's name is added through
        // AddContent inside the strong element, so the name is encoded rather than read as markup.
        builder.AddMarkupContent(11, "Are you sure you want to delete \"");
        builder.OpenElement(12, "strong");
        builder.AddContent(13, AssistantToDelete?.AssistantName ?? "Unknown Assistant");
        builder.CloseElement();
        builder.AddMarkupContent(14, "\"? This action cannot be undone.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Both footer buttons are disabled while IsLoading is true, so Delete cannot be pressed again
    /// while a delete is still awaiting the database.
    /// </summary>
    private void RenderDeleteDialogFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-space-x-3");
        RenderSuperButton(
            builder,
            2,
            ButtonSize.Small,
            CreateClick(() => { try { CancelDelete(); } catch (Exception ex) { HandleError("Error cancelling delete", ex); } }),
            IsLoading,
            content => content.AddContent(0, Text("Action.Cancel")));
        RenderSuperButton(
            builder,
            3,
            ButtonSize.Small,
            CreateClick(async () => { try { await ConfirmDeleteAssistant(); } catch (Exception ex) { HandleError("Error confirming delete", ex); } }),
            IsLoading,
            content => RenderIconLabel(content, "tw-flex tw-items-center tw-space-x-2 tw-text-red-600", DeleteIconMarkup, Text("Action.Delete")));
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the modal fallback shared by both dialog boundaries. The caller supplies the title
    /// key, a fixed English prefix and the close action that resets state and recovers the
    /// boundary. The Close button passes no Disabled value, so it is not tied to IsLoading.
    /// </summary>
    private void RenderDialogError(RenderTreeBuilder builder, Exception ex, string titleKey, string messagePrefix, Action onClose)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-bg-black tw-bg-opacity-50 tw-flex tw-items-center tw-justify-center tw-z-50");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-bg-white tw-p-6 tw-rounded-lg tw-shadow-xl tw-max-w-md");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-text-center");
        builder.AddMarkupContent(6, ErrorIcon("tw-w-12 tw-h-12 tw-text-red-500 tw-mx-auto tw-mb-4"));
        builder.OpenElement(7, "h3");
        builder.AddAttribute(8, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-2");
        builder.AddContent(9, Text(titleKey));
        builder.CloseElement();
        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "class", "tw-text-gray-600 tw-mb-4");
        builder.AddContent(12, messagePrefix);
        builder.AddContent(13, ex.Message);
        builder.CloseElement();
        RenderSuperButton(
            builder,
            14,
            ButtonSize.Small,
            CreateClick(onClose),
            null,
            content => content.AddContent(0, Text("Action.Close")));
        RenderTechnicalDetails(builder, 15, ex, "tw-mt-4", SummaryClass, "tw-bg-black tw-text-white tw-rounded tw-p-2 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-20");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// This fallback replaces the whole page when an exception escapes every inner boundary. It
    /// offers a browser reload, a link to the site root, the exception message and its full text.
    /// </summary>
    private void RenderPageError(RenderTreeBuilder builder, Exception ex)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-min-h-screen tw-flex tw-items-center tw-justify-center tw-bg-gray-50 tw-p-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-bg-white tw-p-8 tw-rounded-lg tw-shadow-xl tw-max-w-2xl tw-w-full");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-text-center");
        builder.AddMarkupContent(6, ErrorIcon("tw-w-20 tw-h-20 tw-text-red-500 tw-mx-auto tw-mb-6"));
        builder.AddMarkupContent(7, "<h1 class=\"tw-text-3xl tw-font-bold tw-text-gray-900 tw-mb-4\">We're sorry.</h1>");
        builder.AddMarkupContent(8, "<h2 class=\"tw-text-xl tw-font-semibold tw-text-gray-700 tw-mb-6\">We've run into an issue.</h2>");
        builder.AddMarkupContent(9, "<p class=\"tw-text-gray-600 tw-mb-8\">Please try an option below or contact system admin for further assistance.</p>");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-space-y-4 tw-mb-8");
        builder.OpenElement(12, "button");
        // The reload task is discarded; LocationReloader.Reload catches its own exceptions, so
        // nothing is left unobserved.
        builder.AddAttribute(13, "onclick", CreateClick(() => { try { _ = Location.Reload(); } catch { } }));
        builder.AddAttribute(14, "class", "tw-w-full tw-bg-blue-600 tw-text-white tw-px-6 tw-py-3 tw-rounded-lg tw-font-semibold tw-hover:tw-bg-blue-700 tw-transition-colors");
        builder.AddContent(15, Text("Admin.Assistants.Retry"));
        builder.CloseElement();
        builder.OpenElement(16, "a");
        builder.AddAttribute(17, "href", "/");
        builder.AddAttribute(18, "class", "tw-block tw-w-full tw-bg-gray-600 tw-text-white tw-px-6 tw-py-3 tw-rounded-lg tw-font-semibold tw-hover:tw-bg-gray-700 tw-transition-colors tw-text-center tw-no-underline");
        builder.AddContent(19, Text("Admin.Assistants.GoHome"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "tw-text-left tw-bg-gray-50 tw-p-4 tw-rounded-lg");
        builder.OpenElement(22, "h3");
        builder.AddAttribute(23, "class", "tw-text-lg tw-font-semibold tw-text-gray-800 tw-mb-2");
        builder.AddContent(24, Text("Admin.Assistants.ErrorDetails"));
        builder.CloseElement();
        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "tw-text-red-600 tw-font-mono tw-text-sm tw-mb-2");
        builder.AddContent(27, ex.Message);
        builder.CloseElement();
        RenderTechnicalDetails(builder, 28, ex, "tw-mt-4", "tw-cursor-pointer tw-text-sm tw-font-medium tw-hover:tw-underline tw-text-gray-600", "tw-bg-black tw-text-white tw-rounded tw-p-3 tw-mt-2 tw-text-xs tw-overflow-auto tw-max-h-60 tw-whitespace-pre-wrap");
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "tw-mt-6 tw-text-sm tw-text-gray-500");
        builder.OpenElement(31, "p");
        builder.AddContent(32, Text("Admin.Assistants.Contact"));
        builder.AddContent(33, " ");
        builder.AddMarkupContent(34, "<a href=\"mailto:support@vendor.example\" class=\"tw-text-blue-600 tw-hover:tw-underline\">support@vendor.example</a>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps SuperButton in a region at the caller's sequence, so its internal numbers 0 to 4 never
    /// clash with the caller's frames. A null disabled value omits the Disabled parameter, leaving
    /// SuperButton's own default in effect.
    /// </summary>
    private static void RenderSuperButton(RenderTreeBuilder builder, int sequence, ButtonSize size, EventCallback<MouseEventArgs> onClick, bool? disabled, RenderFragment childContent)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SuperButton>(0);
        builder.AddComponentParameter(1, "ButtonSize", size);
        builder.AddComponentParameter(2, "onclick", onClick);
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(3, "Disabled", disabled.Value);
        }
        builder.AddAttribute(4, "ChildContent", childContent);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The icon markup is inserted raw, while the label is inserted as encoded text.
    /// </summary>
    private static void RenderIconLabel(RenderTreeBuilder builder, string cssClass, string iconMarkup, string label)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddMarkupContent(2, iconMarkup);
        builder.OpenElement(3, "span");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a collapsible block with ex.ToString(), which includes the exception type, message,
    /// stack trace and any inner exceptions. The summary label is fixed English markup with
    /// summaryClass interpolated unencoded, so only constant class strings belong there. The region
    /// lets several calls in one method use the same inner sequence numbers.
    /// </summary>
    private static void RenderTechnicalDetails(RenderTreeBuilder builder, int sequence, Exception ex, string detailsClass, string summaryClass, string preClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "details");
        builder.AddAttribute(1, "class", detailsClass);
        builder.AddMarkupContent(2, $"<summary class=\"{summaryClass}\">Technical Details</summary>");
        builder.OpenElement(3, "pre");
        builder.AddAttribute(4, "class", preClass);
        builder.AddContent(5, ex.ToString());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Helper for reloading the page through JS interop
    /// </summary>
    private class LocationReloader
    {
        /// <summary>
        /// This holds the runtime passed in by the Location property.
        /// </summary>
        private readonly IJSRuntime _jsRuntime;

        public LocationReloader(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        /// <summary>
        /// Invokes the browser's location.reload function by its global identifier. Failures are
        /// written to the console and not rethrown, so callers can discard the returned task.
        /// </summary>
        public async Task Reload()
        {
            try
            {
                await _jsRuntime.InvokeVoidAsync("location.reload");
            }
            catch (Exception ex)
            {
                // If JS interop fails, we can't reload the page
                Console.WriteLine($"Failed to reload page: {ex.Message}");
            }
        }
    }
}
