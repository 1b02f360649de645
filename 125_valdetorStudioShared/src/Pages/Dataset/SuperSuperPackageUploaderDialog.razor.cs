/*
 * Imports a package file from disk and turns it into a dataset-creation request for the current
 * project, asking the user only when the dataset name fails validation. After the first render it
 * shows a progress overlay and calls PackageUploader.Upload on FilePath. On success it keeps the
 * SuperLog, sets fixed column names, builds a description from them and calls HandleNext.
 * HandleNext checks the name: it must not be blank, must pass the storage file-name rules and must
 * not already exist in the current project. If the name passes, OnLogCreated is raised; if not,
 * the render shows an error dialog and an editor where the name and description can be changed
 * before saving again. Disposing the component deletes the file at FilePath on a background task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.IO.Package;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Shared.Utils;
using valdetor.Studio.Shared.Models;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Dataset
{
    /// <summary>
    /// SuperPackageUploaderDialog - Uploads .superpackage files (PackagedLog format)
    /// </summary>
    public class SuperPackageUploaderDialog : ComponentBase, IDisposable
    {
        /// <summary>
        /// Supplies the current project id, used both for the duplicate-name lookup and for the
        /// ProjectId of the created result.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Path of the package on disk: it seeds the default dataset name, is passed to the
        /// uploader and is deleted when the component is disposed.
        /// </summary>
        [Parameter]
        public string? FilePath { get; set; }

        [Parameter]
        public EventCallback<bool> OnSaved { get; set; }

        /// <summary>
        /// Raised with true when the upload reports failure or when the name-error dialog is
        /// closed.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnCancel { get; set; }

        /// <summary>
        /// Receives the LogCreationResult once HandleNext finds a valid name; this is the
        /// component's success output.
        /// </summary>
        [Parameter]
        public EventCallback<LogCreationResult> OnLogCreated { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<SuperPackageUploaderDialog> Log { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Dataset display name (auto-filled from filename, editable)
        /// </summary>
        public string DatasetDisplayName { get; private set; } = string.Empty;

        /// <summary>
        /// Validation state of dataset name
        /// </summary>
        public bool ValidName { get; private set; } = false;

        /// <summary>
        /// Dataset description
        /// </summary>
        public string DatasetDescription { get; private set; } = string.Empty;

        /// <summary>
        /// Loaded packaged log
        /// </summary>
        public SuperLog? LoadedSuperLog { get; private set; }

        /// <summary>
        /// Indicates if the dataset editor dialog is shown
        /// </summary>
        public bool DatasetEditorVisible { get; set; } = false;

        /// <summary>
        /// Error message if user provided an invalid name
        /// </summary>
        public string HasValidNameErrorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// The column-name properties below are set only by AutoDetectColumns and are read only by
        /// GenerateDescription, so they affect the description text and nothing else here.
        /// </summary>
        public string? CaseIdColumnName { get; private set; }

        public string? ActivityColumnName { get; private set; }

        public string? TimeColumnName { get; private set; }

        public string? StartTimeColumnName { get; private set; }

        public string? ResourceColumnName { get; private set; }

        public string? ExpectedOrderColumnName { get; private set; }

        /// <summary>
        /// Current loading status message
        /// </summary>
        public string CurrentLoadingStatus { get; private set; } = "Loading Package";

        /// <summary>
        /// Indicates component has initialized and completed the first render
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// Indicates if the component should show a full screen loading log screen
        /// </summary>
        public bool ShowLoadingLog { get; private set; }

        /// <summary>
        /// Runs before the first render, so ValidName already holds a result when BuildRenderTree
        /// first decides whether to draw the name-error dialog. For example, FilePath
        /// "/data/orders.superpackage" gives the name "orders", which is then checked against the
        /// project's datasets.
        /// </summary>
        protected override void OnInitialized()
        {
            // A null FilePath gives a null name here, which ValidateDatasetName treats as blank
            // and so invalid.
            DatasetDisplayName = Path.GetFileNameWithoutExtension(FilePath);
            ValidName = HasValidName();
        }

        /// <summary>
        /// The upload is started after the first render rather than during initialization, so the
        /// progress overlay can be painted before the uploader call blocks.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // Returns before the overlay is shown and without raising OnCancel, so the
                    // caller gets only the error message.
                    if (string.IsNullOrWhiteSpace(FilePath))
                    {
                        MessageService.ShowError("A valid filename is required.");
                        return;
                    }

                    ShowLoadingLog = true;
                    CurrentLoadingStatus = "Loading Package";
                    // The short delay yields control so the re-render with the overlay can happen
                    // before the uploader call runs on this thread.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // Upload the .superpackage file
                    var result = PackageUploader.Upload(FilePath);

                    // On success the name, columns and description are all set before HandleNext
                    // runs, because HandleNext validates the name and copies these values into the
                    // result.
                    if (result.Success)
                    {
                        LoadedSuperLog = result.SuperLog;

                        // Extract filename without extension
                        DatasetDisplayName = Path.GetFileNameWithoutExtension(FilePath);

                        // Auto-detect columns
                        AutoDetectColumns();

                        // Generate description
                        DatasetDescription = GenerateDescription();

                        // Automatically proceed to create dataset (skip the editor dialog)
                        await HandleNext();
                    }
                    else
                    {
                        // Only the first error from the upload result is shown. The overlay is
                        // hidden here and the caller is told the upload was cancelled.
                        MessageService.ShowError($"Couldn't upload package. error: '{result.ErrorMessageList.FirstOrDefault()}'");
                        // The overlay is hidden before OnCancel fires, so it does not remain on
                        // screen if the parent keeps the component alive.
                        ShowLoadingLog = false;
                        await InvokeAsync(StateHasChanged);
                        await OnCancel.InvokeAsync(true);
                        return;
                    }

                    // By this point HandleNext has already raised OnLogCreated or left the name
                    // invalid; these lines only clear the overlay and mark the component ready.
                    ShowLoadingLog = false;
                    // This is inside the firstRender branch, so Ready is set to true.
                    Ready = firstRender;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    // Exceptions from the uploader, from HandleNext's callers or from the parent
                    // callbacks all end here as a message; ShowLoadingLog is not reset on this
                    // path.
                    MessageService.ShowError(e.Message);
                }
            }
        }

        /// <summary>
        /// Sets the standard column names of the packaged log
        /// </summary>
        private void AutoDetectColumns()
        {
            // Hard-coded column names for .superpackage files (PackagedLog format)
            // These are standard names in the Package format
            CaseIdColumnName = "CaseId";
            ActivityColumnName = "ActivityName";
            TimeColumnName = "ActivityTime";
            StartTimeColumnName = null; // Optional, only if provided
            ResourceColumnName = "Resource"; // Optional
            ExpectedOrderColumnName = null; // Optional
        }

        /// <summary>
        /// Shared by the automatic path after upload and by both Save buttons. It re-validates the
        /// name first, so edits made in the editor are checked again before anything is reported.
        /// </summary>
        private async Task HandleNext()
        {
            try
            {
                // Validate filename
                ValidName = HasValidName();
                // When the name is invalid the method does nothing else; the render then shows the
                // name-error dialog because ValidName is false.
                if (ValidName)
                {
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // The overlay is cleared before OnLogCreated fires, so the parent's handler
                    // runs with no progress screen showing.
                    ShowLoadingLog = false;
                    await Task.Delay(1);

                    await InvokeAsync(StateHasChanged);

                    // LoadedSuperLog is asserted non-null here; it is set in the success branch
                    // before the automatic call to HandleNext. When FilePath is empty, a
                    // GUID-based ".csv" name stands in as the original file name.
                    var result = new LogCreationResult
                    {
                        Success = true,
                        EventLog = LoadedSuperLog!,
                        OriginalFileName = string.IsNullOrEmpty(FilePath) ? $"{Guid.NewGuid()}.csv" : Path.GetFileName(FilePath),
                        DatasetName = DatasetDisplayName,
                        DatasetDescription = DatasetDescription,
                        ProjectId = ApplicationState.GetCurrentProjectId()
                    };

                    await OnLogCreated.InvokeAsync(result);
                    return;
                }
            }
            catch (Exception e)
            {
                // Validation can throw errors other than the two it catches, such as a failing
                // database lookup; those end up here as a message.
                MessageService?.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the description before the editor opens, so the textarea shows the column
        /// summary even if the description was cleared or edited.
        /// </summary>
        private void OpenDatasetEditor()
        {
            DatasetDescription = GenerateDescription();
            DatasetEditorVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Besides returning the verdict, it sets HasValidNameErrorMessage as a side effect. Both
        /// dialogs render that message, so it must be called after every change to
        /// DatasetDisplayName.
        /// </summary>
        private bool HasValidName()
        {
            var result = ValidateDatasetName(DatasetDisplayName);
            if (result.IsSuccess)
            {
                HasValidNameErrorMessage = string.Empty;
            }
            else
            {
                HasValidNameErrorMessage = result.GetMainError();
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Builds one "Label = column" line for each column name that is set, and only when a log
        /// is loaded. With the fixed names this gives four lines, "CaseId = CaseId", "Activity =
        /// ActivityName", "Activity Time = ActivityTime" and "Resource = Resource"; StartTime and
        /// Expected Order are skipped because they are null.
        /// </summary>
        private string GenerateDescription()
        {
            var properties = new Dictionary<string, string>();
            if (LoadedSuperLog != null)
            {
                if (!string.IsNullOrEmpty(CaseIdColumnName))
                {
                    properties.Add("CaseId", CaseIdColumnName);
                }

                if (!string.IsNullOrEmpty(ActivityColumnName))
                {
                    properties.Add("Activity", ActivityColumnName);
                }

                if (!string.IsNullOrEmpty(TimeColumnName))
                {
                    properties.Add("Activity Time", TimeColumnName);
                }

                if (!string.IsNullOrEmpty(StartTimeColumnName))
                {
                    properties.Add("Start Time", StartTimeColumnName);
                }

                if (!string.IsNullOrEmpty(ResourceColumnName))
                {
                    properties.Add("Resource", ResourceColumnName);
                }

                if (!string.IsNullOrEmpty(ExpectedOrderColumnName))
                {
                    properties.Add("Expected Order", ExpectedOrderColumnName);
                }
            }

            var builder = new StringBuilder();
            foreach (var pair in properties)
            {
                builder.AppendLine($"{pair.Key} = {pair.Value}");
            }

            // An empty description, as on the first call, becomes just the column block.
            if (string.IsNullOrEmpty(DatasetDescription))
            {
                return builder.ToString();
            }

            // If the description is exactly the block, as when the editor is reopened without
            // edits, it is returned unchanged instead of being doubled.
            if (string.Equals(DatasetDescription, builder.ToString()))
            {
                return builder.ToString();
            }

            // Any other text is kept and the block is appended after a space and a newline. For
            // example, "Orders" becomes "Orders \n" followed by the four lines.
            return $"{DatasetDescription} {Environment.NewLine}{builder}";
        }

        /// <summary>
        /// Bound to the name input's onchange, so it runs when the input commits rather than on
        /// each keystroke. A null value formats to an empty string, which then fails validation.
        /// </summary>
        private void HandleSetDatasetDisplayName(ChangeEventArgs args)
        {
            DatasetDisplayName = $"{args.Value}";
            ValidName = HasValidName();
            // The re-render is queued but not awaited.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Checks are ordered cheapest first: blank check, then the format rules, then the database
        /// lookup. A malformed name therefore never reaches the database. Exceptions other than the
        /// two caught types propagate to the caller.
        /// </summary>
        private ValdetorGenericResult<object?> ValidateDatasetName(string datasetName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(datasetName))
                {
                    // ArgumentNullException derives from ArgumentException, so a blank name is
                    // reported with the invalid-name message, not a separate one.
                    throw new ArgumentNullException("Dataset name is null");
                }

                CheckDatasetName(datasetName);
                CheckForDuplicateDatasetName(datasetName);
                return new ValdetorGenericResult<object?>(true, null);
            }
            catch (ArgumentException)
            {
                return new ValdetorGenericResult<object?>(false, ValdetorConstants.INVALID_DATASET_NAME_MESSAGE);
            }
            catch (DuplicateNameException)
            {
                return new ValdetorGenericResult<object?>(false, ValdetorConstants.DUPLICATE_DATASET_NAME_MESSAGE);
            }
        }

        /// <summary>
        /// The lookup is scoped to the current project, so the same name can exist in another
        /// project. Any match is turned into a DuplicateNameException for ValidateDatasetName to
        /// map to its message.
        /// </summary>
        private void CheckForDuplicateDatasetName(string name)
        {
            var projectId = ApplicationState.GetCurrentProjectId();
            var dataset = DbService.Database.Datasets.FindByName(projectId, name);
            if (dataset != null)
            {
                throw new DuplicateNameException("Dataset named: " + name + ", already exist in project");
            }
        }

        private void CheckDatasetName(string name)
        {
            // Any ArgumentException thrown by this validator is reported by ValidateDatasetName as
            // an invalid name.
            Microsoft.Azure.Storage.NameValidator.ValidateFileName(name);
        }

        /// <summary>
        /// Runs on a background task, so it logs errors and never throws; a missing file is skipped
        /// without an error.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FilePath))
                {
                    Log.LogError("Unable to clean up files. File path is null.");
                    return;
                }

                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
            catch (Exception exception)
            {
                Log.LogError(exception, "Unable to clean up file " + FilePath);
            }
        }

        /// <summary>
        /// Deletion is started but not awaited, so disposal finishes before the file is gone.
        /// </summary>
        public void Dispose()
        {
            Task.Run(Cleanup);
        }

        /// <summary>
        /// Builds three sibling parts: an error boundary holding the name-error dialog, the
        /// progress overlay and the dataset editor dialog, each shown according to its flag. The
        /// sequence numbers are fixed constants that the renderer uses to match elements across
        /// renders, so they must stay unique and stable when markup is changed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorBoundary>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(boundaryContent =>
            {
                // Passes this component instance down as a fixed cascading value, so descendants
                // receive it without change notifications.
                boundaryContent.OpenComponent<CascadingValue<SuperPackageUploaderDialog>>(2);
                boundaryContent.AddComponentParameter(3, "IsFixed", true);
                boundaryContent.AddComponentParameter(4, "Value", this);
                boundaryContent.AddComponentParameter(5, "ChildContent", (RenderFragment)(cascadeContent =>
                {
                    // The name-error dialog appears whenever the name is invalid, including on the
                    // initial render before any upload has finished.
                    if (!ValidName)
                    {
                        cascadeContent.OpenComponent<SuperDialog>(6);
                        cascadeContent.AddComponentParameter(7, "Width", "35%");
                        cascadeContent.AddComponentParameter(8, "Height", "35%");
                        cascadeContent.AddComponentParameter(9, "IsDialogShown", true);
                        // Closing this dialog abandons the import by telling the parent it was
                        // cancelled.
                        cascadeContent.AddComponentParameter(10, "OnCloseDialog", EventCallback.Factory.Create(this, async () =>
                        {
                            await OnCancel.InvokeAsync(true);
                        }));
                        cascadeContent.AddAttribute(11, "Body", (RenderFragment)(body =>
                        {
                            body.OpenElement(12, "div");
                            body.AddAttribute(13, "class", "tw-overflow-hidden tw-h-full tw-w-full tw-flex tw-flex-col tw-justify-between");
                            body.OpenElement(14, "div");
                            body.AddAttribute(15, "class", "tw-flex tw-flex-col tw-space-y-2 tw-flex-1 tw-items-center tw-justify-center");
                            body.OpenElement(16, "div");
                            body.AddAttribute(17, "class", "tw-text-xs tw-font-medium tw-text-red-700");
                            body.AddContent(18, HasValidNameErrorMessage);
                            body.CloseElement();
                            body.OpenElement(20, "div");
                            body.AddAttribute(21, "class", "tw-flex tw-space-x-3 tw-items-center tw-font-Poppins tw-text-headertext tw-text-lg tw-font-bold");
                            body.AddMarkupContent(22, "<div>Dataset Definition</div>");
                            body.AddMarkupContent(23, "<div>-</div>");
                            body.OpenElement(24, "div");
                            body.AddContent(25, DatasetDisplayName);
                            body.CloseElement();
                            body.OpenElement(27, "i");
                            body.AddAttribute(28, "class", "fas fa-edit tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-text-sm");
                            // The edit icon opens the full editor, where the name can be
                            // corrected.
                            body.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDatasetEditor()));
                            body.CloseElement();
                            if (ValidName)
                            {
                                body.AddMarkupContent(30, "<i class=\"fas fa-check-circle tw-text-green-600 tw-text-sm\"></i>");
                            }
                            else
                            {
                                body.AddMarkupContent(31, "<i class=\"fas fa-exclamation-circle tw-text-red-600 tw-text-sm\"></i>");
                            }
                            body.CloseElement();
                            body.CloseElement();
                            body.OpenElement(33, "div");
                            body.AddAttribute(34, "class", "tw-w-full tw-flex tw-justify-end");
                            body.OpenComponent<SuperButton>(35);
                            body.AddComponentParameter(36, "Disabled", !ValidName);
                            // Save reruns HandleNext, which re-validates the name and raises
                            // OnLogCreated if it passes.
                            body.AddComponentParameter(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNext));
                            body.AddAttribute(38, "ChildContent", (RenderFragment)(buttonContent =>
                            {
                                buttonContent.AddContent(39, "Save");
                            }));
                            body.CloseComponent();
                            body.CloseElement();
                            body.CloseElement();
                        }));
                        cascadeContent.CloseComponent();
                    }
                }));
                boundaryContent.CloseComponent();
            }));
            // Any exception inside the boundary replaces its content with a generic error panel;
            // the exception itself is not displayed.
            builder.AddAttribute(40, "ErrorContent", (RenderFragment<Exception>)(context => errorContent =>
            {
                errorContent.AddMarkupContent(41, "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-1 tw-h-full tw-bg-background tw-text-danger\"><div class=\"tw-font-Poppins tw-font-semibold tw-text-danger\">Error</div></div>");
            }));
            builder.CloseComponent();

            // Drawn outside the error boundary, so the overlay still shows if the boundary has
            // switched to its error content.
            if (ShowLoadingLog)
            {
                builder.OpenComponent<SuperProgressComponent>(42);
                builder.AddComponentParameter(43, "CurrentLoadingStatus", CurrentLoadingStatus);
                builder.CloseComponent();
            }

            if (DatasetEditorVisible)
            {
                builder.OpenComponent<SuperDialog>(44);
                builder.AddComponentParameter(45, "Width", "75%");
                builder.AddComponentParameter(46, "IsDialogShown", true);
                // Closing the editor only hides it: no callback is raised and edited values are
                // kept.
                builder.AddComponentParameter(47, "OnCloseDialog", EventCallback.Factory.Create(this, () =>
                {
                    DatasetEditorVisible = false;
                }));
                builder.AddAttribute(48, "Header", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(49, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext\">Dataset Definition</div>");
                }));
                builder.AddAttribute(50, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(51, "div");
                    body.AddAttribute(52, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-8");
                    body.OpenElement(53, "div");
                    body.AddAttribute(54, "class", "tw-w-full");
                    body.OpenElement(55, "div");
                    body.AddAttribute(56, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-2");
                    body.AddMarkupContent(57, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-m-0\" for=\"datasetName\">Dataset Name</label>");
                    if (ValidName)
                    {
                        body.AddMarkupContent(58, "<i class=\"fas fa-check-circle tw-text-green-600 tw-text-sm\"></i>");
                    }
                    else
                    {
                        body.AddMarkupContent(59, "<i class=\"fas fa-exclamation-circle tw-text-red-600 tw-text-sm\"></i>");
                    }
                    body.OpenElement(60, "div");
                    body.AddAttribute(61, "class", "tw-text-xs tw-font-medium tw-text-red-700");
                    body.AddContent(62, HasValidNameErrorMessage);
                    body.CloseElement();
                    body.CloseElement();
                    body.OpenElement(64, "input");
                    body.AddAttribute(65, "id", "datasetName");
                    body.AddAttribute(66, "value", DatasetDisplayName);
                    body.AddAttribute(67, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                    body.AddAttribute(68, "type", "text");
                    body.AddAttribute(69, "placeholder", "Enter  Dataset Name");
                    // A committed change revalidates immediately, so the icon and message next to
                    // the label update before Save is pressed.
                    body.AddAttribute(70, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSetDatasetDisplayName));
                    body.CloseElement();
                    body.CloseElement();
                    body.OpenElement(72, "div");
                    body.AddAttribute(73, "class", "tw-w-full");
                    body.AddMarkupContent(74, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext\" for=\"datasetDescription\">Dataset Description</label>");
                    body.OpenElement(75, "textarea");
                    body.AddAttribute(76, "type", "text");
                    body.AddAttribute(77, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
                    body.AddAttribute(78, "id", "datasetDescription");
                    body.AddAttribute(79, "placeholder", "Enter Dataset Description");
                    body.AddAttribute(80, "rows", "6");
                    // Two-way binding: the value is formatted into the textarea, and the binder
                    // writes edits back to DatasetDescription on change.
                    body.AddAttribute(81, "value", BindConverter.FormatValue(DatasetDescription));
                    body.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, value => DatasetDescription = value, DatasetDescription));
                    body.SetUpdatesAttributeName("value");
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                }));
                builder.AddAttribute(83, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(84, "div");
                    footer.AddAttribute(85, "class", "tw-w-full tw-flex tw-justify-end");
                    footer.OpenComponent<SuperButton>(86);
                    // The editor is hidden before HandleNext runs. If the name is still invalid,
                    // nothing is reported and the name-error dialog stays visible.
                    footer.AddComponentParameter(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        DatasetEditorVisible = false;
                        await HandleNext();
                    }));
                    footer.AddAttribute(88, "ChildContent", (RenderFragment)(buttonContent =>
                    {
                        buttonContent.AddContent(89, "Save");
                    }));
                    footer.CloseComponent();
                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }
        }
    }
}
