/*
 * Uploads an XES event-log file as a dataset through a Blazor dialog. Initialization derives a
 * display name from the uploaded file name and validates it. The first render then loads the file
 * through XesHelper, detects its columns, builds a description and calls HandleNext, which
 * converts the data to a SuperLog and passes a LogCreationResult to the parent through
 * OnLogCreated. If the name fails validation, HandleNext stops and the rendered name dialog lets
 * the user rename the dataset and retry. ValidName, the two loading flags and the editor flag are
 * the shared state that decides what BuildRenderTree shows.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Azure.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Shared.Utils;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System.Data;
using System.Text;
using valdetor.IO.Xes;

namespace valdetor.Studio.Shared.Pages.Dataset
{
    public class XESUploaderDialog : ComponentBase, IDisposable
    {
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<XESUploaderDialog> Log { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// When true, the dataset keeps the name of ExistingDataset and skips name validation, and
        /// ExistingDataset must be supplied or initialization throws.
        /// </summary>
        [Parameter]
        public bool IsReupload { get; set; }

        [Parameter]
        public SuperLog ExistingLog { get; set; }

        /// <summary>
        /// Required when IsReupload is set. When present, its description is reused and its
        /// UseOnlyEventColumns and IsLocalTime settings are copied into the result.
        /// </summary>
        [Parameter]
        public TblDataset? ExistingDataset { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Path of the uploaded file on disk, read by XesHelper.LoadFile. Its extension decides
        /// whether the display name is stripped once or twice.
        /// </summary>
        [Parameter]
        public required string FilePath { get; set; }

        [Parameter]
        public EventCallback<bool> OnSaved { get; set; }
        [Parameter]
        public EventCallback<bool> OnCancel { get; set; }
        /// <summary>
        /// Receives the converted log and dataset metadata once HandleNext succeeds. This is the
        /// dialog's only way of handing the result to the parent.
        /// </summary>
        [Parameter]
        public EventCallback<LogCreationResult> OnLogCreated { get; set; }


        public string DatasetDisplayName { get; private set; }

        /// <summary>
        /// Result of the last HasValidName call. BuildRenderTree shows the name dialog only while
        /// this is false, and it also enables the Save button.
        /// </summary>
        public bool ValidName { get; private set; }

        public string DatasetDescription { get; private set; }

        public SuperLog LoadedSuperLog { get; private set; }

        public bool DatasetEditorVisible { get; set; } = false;

        /// <summary>
        /// Holds the validation message shown under the name. It is reset to empty on success, but
        /// a reupload leaves it untouched because HasValidName returns early.
        /// </summary>
        public string HasValidNameErrorMessage { get; private set; }

        [Parameter]
        public string OriginalFileName { get; set; }

        /// <summary>
        /// Created on the first render, not at construction, so it is null before then.
        /// GenerateDescription and HandleNext throw ArgumentNullException if they run earlier.
        /// </summary>
        public XesHelper XesHelper { get; private set; }

        public bool ShowLoadingXES { get; private set; } = false;

        public string CurrentLoadingStatus { get; private set; }

        /// <summary>
        /// Set only after the file has loaded and its columns are detected. It gates the
        /// ErrorBoundary block, so nothing from the name dialog renders while loading or after a
        /// load failure.
        /// </summary>
        public bool Ready { get; private set; }

        public bool ShowLoadingLog { get; private set; } = false;

        protected override void OnInitialized()
        {
            try
            {
                // With no path, the error is shown and the display name stays null, which leaves
                // ValidName false.
                if (string.IsNullOrEmpty(FilePath))
                {
                    MessageService.ShowError(L["Dataset.Upload.ValidFileRequired"]);
                    return;
                }

                if (IsReupload)
                {
                    ArgumentNullException.ThrowIfNull(ExistingDataset, nameof(ExistingDataset));
                    DatasetDisplayName = ExistingDataset.DatasetName;
                }
                else if (FilePath.EndsWith("gz", StringComparison.OrdinalIgnoreCase))
                {
                    var gzFileName = Path.GetFileNameWithoutExtension(OriginalFileName);
                    DatasetDisplayName = Path.GetFileNameWithoutExtension(gzFileName);
                }
                else
                {
                    DatasetDisplayName = Path.GetFileNameWithoutExtension(OriginalFileName);
                }

                ValidName = HasValidName();
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
                return;
            }
        }

        /// <summary>
        /// The file is loaded after the first render, not in OnInitialized, so the progress
        /// component can appear before the blocking load starts.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    XesHelper = new XesHelper();
                    ShowLoadingXES = true;
                    CurrentLoadingStatus = L["Dataset.Upload.LoadingXES"];
                    // The short delay yields control so the renderer can draw the progress status
                    // before LoadFile and AutoDetectColumns run synchronously.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // Load the XML file
                    XesHelper.LoadFile(FilePath);

                    // Auto-detect columns
                    XesHelper.AutoDetectColumns();

                    // A reupload keeps the stored description. A new upload gets the detected
                    // column mapping, produced only after AutoDetectColumns has filled the column
                    // names.
                    if (IsReupload)
                    {
                        ArgumentNullException.ThrowIfNull(ExistingDataset, nameof(ExistingDataset));
                        DatasetDescription = ExistingDataset.DatasetDescription;
                    }
                    else
                    {
                        DatasetDescription = GenerateDescription();
                    }

                    ShowLoadingXES = false;
                    Ready = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // Runs without user input. With a valid name, the log is converted and handed
                    // over immediately, so the name dialog never appears.
                    await HandleNext();
                }
                catch (Exception e)
                {
                    MessageService.ShowError(e.Message);
                    ShowLoadingXES = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Called automatically after loading, from the name dialog's Save button and from the
        /// editor footer. Validation is repeated on each call, so a name the user has edited since
        /// is checked again before conversion.
        /// </summary>
        private async Task HandleNext()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(XesHelper, nameof(XesHelper));
                ValidName = HasValidName();
                // An invalid name ends the step silently. The caller's render then shows the name
                // dialog, with the Save button disabled, until the name passes.
                if (!ValidName)
                    return;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                CurrentLoadingStatus = L["Dataset.Upload.ConvertingLog"];
                // ShowLoadingLog is raised and lowered around the blocking conversion. Each change
                // is followed by a yield and a render so the progress component appears and then
                // disappears.
                ShowLoadingLog = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                LoadedSuperLog = XesHelper.ConvertLogDataToSuperLog();
                ShowLoadingLog = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                var logCreationResult = new LogCreationResult
                {
                    Success = true,
                    OriginalFileName = string.IsNullOrEmpty(FilePath) ? $"{Guid.NewGuid()}.csv" : Path.GetFileName(FilePath),
                    DatasetName = DatasetDisplayName,
                    DatasetDescription = DatasetDescription,
                    EventLog = LoadedSuperLog,
                    ProjectId = ApplicationState.GetCurrentProjectId()
                };
                // A dataset passed in, normally for a reupload, carries over its column and time
                // settings instead of leaving the result's defaults.
                if (ExistingDataset != null)
                {
                    logCreationResult.UseOnlyEventColumns = ExistingDataset.UseOnlyEventColumns;
                    logCreationResult.IsLocalTime = ExistingDataset.IsLocalTime;
                }

                await OnLogCreated.InvokeAsync(logCreationResult);
            }
            catch (Exception e)
            {
                MessageService.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the description each time the editor opens. Unless the current text equals the
        /// mapping block exactly, the block is added after the existing text again.
        /// </summary>
        private void OpenDatasetEditor()
        {
            DatasetDescription = GenerateDescription();
            DatasetEditorVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// On reupload, the name is accepted without checking, because it must match the existing
        /// dataset. Otherwise, the result of ValidateDatasetName sets both the return value and the
        /// message shown in the UI.
        /// </summary>
        private bool HasValidName()
        {
            if (IsReupload)
            {
                return true;
            }
            var nameValidResult = ValidateDatasetName(DatasetDisplayName);
            if (nameValidResult.IsSuccess)
                HasValidNameErrorMessage = string.Empty;
            else
                HasValidNameErrorMessage = nameValidResult.GetMainError();
            return nameValidResult.IsSuccess;
        }

        /// <summary>
        /// Builds one "Key = column" line for each detected column role that has a name, and merges
        /// these lines with the current DatasetDescription.
        /// </summary>
        private string GenerateDescription()
        {
            // Each key is a fixed label used once, so Add cannot meet a duplicate key.
            var parameters = new Dictionary<string, string>();

            ArgumentNullException.ThrowIfNull(XesHelper, nameof(XesHelper));

            // The detected column names are listed as soon as column detection has run, so the
            // first call from OnAfterRenderAsync already adds the detected column mapping.
            if (XesHelper != null)
            {
                if (!string.IsNullOrEmpty(XesHelper.CaseIdColumnName))
                {
                    parameters.Add("CaseId", XesHelper.CaseIdColumnName);
                }

                if (!string.IsNullOrEmpty(XesHelper.ActivityColumnName))
                {
                    parameters.Add("Activity", XesHelper.ActivityColumnName);
                }

                if (!string.IsNullOrEmpty(XesHelper.TimestampColumnName))
                {
                    parameters.Add("Activity Time", XesHelper.TimestampColumnName);
                }

                if (!string.IsNullOrEmpty(XesHelper.StartTimeColumnName))
                {
                    parameters.Add("Start Time", XesHelper.StartTimeColumnName);
                }

                if (!string.IsNullOrEmpty(XesHelper.ResourceColumnName))
                {
                    parameters.Add("Resource", XesHelper.ResourceColumnName);
                }

                if (!string.IsNullOrEmpty(XesHelper.ExpectedOrderColumnName))
                {
                    parameters.Add("Expected Order", XesHelper.ExpectedOrderColumnName);
                }
            }

            var builder = new StringBuilder();

            foreach (var p in parameters)
            {
                builder.AppendLine($"{p.Key} = {p.Value}");
            }

            // With no description yet, the mapping block alone is returned. If the text already
            // equals that block, the same block is returned instead of doubling it.
            if (string.IsNullOrEmpty(DatasetDescription))
                return builder.ToString();
            if (string.Equals(DatasetDescription, builder.ToString()))
                return builder.ToString();

            // Otherwise the old text is kept first. For example, "Orders" with the mapping "CaseId
            // = case\n" becomes "Orders " followed by a newline and then the mapping.
            return $"{DatasetDescription} {Environment.NewLine}{builder}";
        }

        /// <summary>
        /// Called from the name input's onchange event. The value is stored as text through
        /// interpolation, so a null value becomes an empty string, which validation then rejects.
        /// </summary>
        private void HandleSetDatasetDisplayName(ChangeEventArgs args)
        {
            DatasetDisplayName = $"{args.Value}";
            ValidName = HasValidName();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Turns the exceptions from the checks into a failure result carrying a fixed message.
        /// Exception types other than the two caught ones propagate to the caller.
        /// </summary>
        private ValdetorGenericResult<object> ValidateDatasetName(string datasetName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(datasetName))
                {
                    // ArgumentNullException derives from ArgumentException, so a blank or
                    // whitespace name lands in the first catch and gets the invalid-name message.
                    throw new ArgumentNullException("Dataset name is null");
                }

                // when we are reuploading a new dataset, the dataset name needs to remain the same
                if (IsReupload)
                {
                    return new ValdetorGenericResult<object>(true);
                }
                // Format is checked before uniqueness, so a malformed name reports the
                // invalid-name message even if it also exists.
                CheckDatasetName(datasetName);
                CheckForDuplicateDatasetName(datasetName);
                return new ValdetorGenericResult<object>(true);
            }
            catch (ArgumentException)
            {
                return new ValdetorGenericResult<object>(false, ValdetorConstants.INVALID_DATASET_NAME_MESSAGE);
            }
            catch (DuplicateNameException)
            {
                return new ValdetorGenericResult<object>(false, ValdetorConstants.DUPLICATE_DATASET_NAME_MESSAGE);
            }
        }

        /// <summary>
        /// Searches only the current project, so the same name in another project is allowed. Any
        /// non-null lookup result counts as a duplicate.
        /// </summary>
        private void CheckForDuplicateDatasetName(string name)
        {
            var projectId = ApplicationState.GetCurrentProjectId();
            var datasetList = DbService.Database.Datasets.FindByName(projectId, name);
            if (datasetList != null)
                throw new DuplicateNameException($"Dataset named: {name}, already exist in project");
        }

        private void CheckDatasetName(string name)
        {
            NameValidator.ValidateFileName(name);
        }

        /// <summary>
        /// Only logs. The file at FilePath is not deleted here and is left for the age-based
        /// process the message mentions.
        /// </summary>
        private void Cleanup()
        {
            Log.LogDebug($"Skipping immediate temp file cleanup for: {FilePath}. Files will be cleaned up by age-based process.");
        }

        /// <summary>
        /// Cleanup runs on the thread pool and is not awaited, so disposal returns at once.
        /// </summary>
        public void Dispose()
        {
            Task.Run(() => Cleanup());
        }

        /// <summary>
        /// Hand-written render tree. The sequence numbers are fixed constants that must stay unique
        /// and keep their order, so that Blazor's diffing matches elements between renders. New
        /// elements need new, unused numbers. The three top-level blocks are independent: a dialog,
        /// the progress component and the editor can each appear on their own.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Ready)
            {
                // The ErrorBoundary replaces its content with the localized error text if
                // rendering the name dialog throws.
                builder.OpenComponent<ErrorBoundary>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                {
                    // Shares this component instance with its descendants. IsFixed tells Blazor
                    // the value never changes, so no change tracking is set up for it.
                    content.OpenComponent<CascadingValue<XESUploaderDialog>>(2);
                    content.AddComponentParameter(3, "IsFixed", true);
                    content.AddComponentParameter(4, "Value", this);
                    content.AddAttribute(5, "ChildContent", (RenderFragment)(cascaded =>
                    {
                        // The name dialog appears only while the name is invalid. After the
                        // automatic HandleNext succeeds, this block renders nothing.
                        if (!ValidName)
                        {
                            cascaded.OpenComponent<SuperDialog>(6);
                            cascaded.AddComponentParameter(7, "Width", "35%");
                            cascaded.AddComponentParameter(8, "Height", "35%");
                            cascaded.AddComponentParameter(9, "IsDialogShown", true);
                            // Closing the dialog only notifies the parent through OnCancel; it
                            // does not reset any state here.
                            cascaded.AddComponentParameter(10, "OnCloseDialog", EventCallback.Factory.Create(this, async () =>
                            {
                                await OnCancel.InvokeAsync(true);
                            }));
                            cascaded.AddAttribute(11, "Body", (RenderFragment)(body =>
                            {
                                body.OpenElement(12, "div");
                                body.AddAttribute(13, "class", "tw-overflow-hidden tw-h-full tw-w-full tw-flex tw-flex-col tw-justify-between");
                                body.OpenElement(14, "div");
                                body.AddAttribute(15, "class", "tw-flex tw-flex-col tw-space-y-2 tw-flex-1 tw-items-center tw-justify-center");
                                if (!IsReupload)
                                {
                                    body.OpenElement(16, "div");
                                    body.AddAttribute(17, "class", "tw-text-xs tw-font-medium tw-text-red-700");
                                    body.AddContent(18, HasValidNameErrorMessage);
                                    body.CloseElement();
                                }
                                body.OpenElement(19, "div");
                                body.AddAttribute(20, "class", "tw-flex tw-space-x-3 tw-items-center tw-font-Poppins tw-text-headertext tw-text-xl tw-font-bold");
                                body.OpenElement(21, "div");
                                body.AddContent(22, DatasetDisplayName);
                                body.CloseElement();
                                if (!IsReupload)
                                {
                                    body.OpenElement(23, "i");
                                    body.AddAttribute(24, "class", "fas fa-edit tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
                                    // The edit icon opens the full editor, which regenerates the
                                    // description before it becomes visible.
                                    body.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDatasetEditor));
                                    body.CloseElement();
                                    if (ValidName)
                                    {
                                        body.AddMarkupContent(26, "<i class=\"fas fa-check-circle tw-text-green-600\"></i>");
                                    }
                                    else
                                    {
                                        body.AddMarkupContent(27, "<i class=\"fas fa-exclamation-circle tw-text-red-600\"></i>");
                                    }
                                }
                                body.CloseElement();
                                body.CloseElement();
                                body.AddMarkupContent(28, "\r\n                            ");
                                body.OpenElement(29, "div");
                                body.AddAttribute(30, "class", "tw-w-full tw-flex tw-justify-end");
                                body.OpenComponent<SuperButton>(31);
                                // Save stays disabled while the name is invalid. Once enabled, it
                                // reruns the whole HandleNext step, including a new conversion.
                                body.AddComponentParameter(32, "Disabled", !ValidName);
                                body.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNext));
                                body.AddAttribute(34, "ChildContent", (RenderFragment)(button =>
                                {
                                    button.AddContent(35, (string)L["Action.Save"]);
                                }));
                                body.CloseComponent();
                                body.CloseElement();
                                body.CloseElement();
                            }));
                            cascaded.CloseComponent();
                        }
                    }));
                    content.CloseComponent();
                }));
                builder.AddAttribute(36, "ErrorContent", (RenderFragment<Exception>)(context => error =>
                {
                    error.OpenElement(37, "div");
                    error.AddAttribute(38, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-1 tw-h-full tw-bg-background tw-text-danger");
                    error.OpenElement(39, "div");
                    error.AddAttribute(40, "class", "tw-font-Poppins tw-font-semibold tw-text-danger");
                    error.AddContent(41, (string)L["Common.Error"]);
                    error.CloseElement();
                    error.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Shown during either blocking phase, file load or log conversion, with the status
            // text set just before that phase.
            if (ShowLoadingXES || ShowLoadingLog)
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
                // Closing by the dialog's own control only hides the editor. Changes already made
                // to the name and description remain.
                builder.AddComponentParameter(47, "OnCloseDialog", EventCallback.Factory.Create(this, () =>
                {
                    DatasetEditorVisible = false;
                }));
                builder.AddAttribute(48, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(49, "div");
                    header.AddAttribute(50, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext");
                    header.AddContent(51, (string)L["Dataset.EditDataset"]);
                    header.CloseElement();
                }));
                builder.AddAttribute(52, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(53, "div");
                    body.AddAttribute(54, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-8");
                    body.OpenElement(55, "div");
                    body.AddAttribute(56, "class", "tw-w-full");
                    body.OpenElement(57, "div");
                    body.AddAttribute(58, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-2");
                    body.OpenElement(59, "label");
                    body.AddAttribute(60, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-m-0");
                    body.AddAttribute(61, "for", "datasetName");
                    body.AddContent(62, (string)L["Label.Name"]);
                    body.CloseElement();
                    // The icon reflects the last validation, which HandleSetDatasetDisplayName
                    // repeats each time the input changes.
                    if (ValidName)
                    {
                        body.AddMarkupContent(63, "<i class=\"fas fa-check-circle tw-text-green-600 tw-text-sm\"></i>");
                    }
                    else
                    {
                        body.AddMarkupContent(64, "<i class=\"fas fa-exclamation-circle tw-text-red-600 tw-text-sm\"></i>");
                    }
                    body.OpenElement(65, "div");
                    body.AddAttribute(66, "class", "tw-text-xs tw-font-medium tw-text-red-700");
                    body.AddContent(67, HasValidNameErrorMessage);
                    body.CloseElement();
                    body.CloseElement();
                    body.AddMarkupContent(68, "\r\n                    ");
                    body.OpenElement(69, "input");
                    body.AddAttribute(70, "id", "datasetName");
                    body.AddAttribute(71, "value", DatasetDisplayName);
                    body.AddAttribute(72, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                    body.AddAttribute(73, "type", "text");
                    body.AddAttribute(74, "placeholder", (string)L["Dataset.Upload.EnterDatasetName"]);
                    // onchange fires when the input loses focus, not on each keystroke, so
                    // validation and the icons update after editing ends.
                    body.AddAttribute(75, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSetDatasetDisplayName));
                    body.CloseElement();
                    body.CloseElement();
                    body.AddMarkupContent(76, "\r\n                ");
                    body.OpenElement(77, "div");
                    body.AddAttribute(78, "class", "tw-w-full");
                    body.OpenElement(79, "label");
                    body.AddAttribute(80, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext");
                    body.AddAttribute(81, "for", "datasetDescription");
                    body.AddContent(82, (string)L["Label.Description"]);
                    body.CloseElement();
                    body.AddMarkupContent(83, "\r\n                    ");
                    body.OpenElement(84, "textarea");
                    body.AddAttribute(85, "type", "text");
                    body.AddAttribute(86, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
                    body.AddAttribute(87, "id", "datasetDescription");
                    body.AddAttribute(88, "placeholder", (string)L["Dataset.Upload.EnterDatasetDescription"]);
                    body.AddAttribute(89, "rows", "6");
                    body.AddAttribute(90, "value", BindConverter.FormatValue(DatasetDescription));
                    // Two-way binding: CreateBinder writes the textarea value back to
                    // DatasetDescription, and SetUpdatesAttributeName tells the renderer that the
                    // browser changes "value", so the value is kept in sync across renders.
                    body.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder(this, value => DatasetDescription = value, DatasetDescription));
                    body.SetUpdatesAttributeName("value");
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                }));
                builder.AddAttribute(92, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(93, "div");
                    footer.AddAttribute(94, "class", "tw-w-full tw-flex tw-justify-end");
                    footer.OpenComponent<SuperButton>(95);
                    // The editor is hidden first, then HandleNext runs. If the name is still
                    // invalid, the name dialog remains as the visible prompt.
                    footer.AddComponentParameter(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        DatasetEditorVisible = false;
                        await HandleNext();
                    }));
                    footer.AddAttribute(97, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(98, (string)L["Action.Save"]);
                    }));
                    footer.CloseComponent();
                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }
        }
    }
}
