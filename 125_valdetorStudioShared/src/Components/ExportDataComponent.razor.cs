/*
 * Shows a modal dialog that lets the user export one dataset as CSV, compressed binary or Parquet.
 * Clicking a format button calls ExportData, which sets Exporting and re-renders to show a
 * spinner. It then loads the dataset's SuperLog for the current tenant and passes it to
 * GenerateAndExportData, which writes the data and hands it to ExportDataService for download. On
 * success the dialog closes through OnClose; on any exception the busy state is reset and the
 * error goes to MessageService. The render tree is built by hand, and Exporting decides both what
 * the body shows and whether the footer Close button is enabled.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Helpers;
using valdetor.Engine.IO.Csv;
using valdetor.IO.Binary;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Studio.Types;
using valdetor.Engine.Parquet;

namespace valdetor.Studio.Shared.Components
{
    public class ExportDataComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Animated SVG that RenderBody injects as raw markup while Exporting is true.
        /// </summary>
        private const string SpinnerMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-primary tw-h-12 tw-w-12 tw-animate-spin\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg>";

        /// <summary>
        /// SVG path data for the CSV button icon; AddExportButton places it inside an svg element.
        /// </summary>
        private const string CsvIconPath = "M11.362 2c4.156 0 2.638 6 2.638 6s6-1.65 6 2.457v11.543h-16v-20h7.362zm.827-2h-10.189v24h20v-14.386c0-2.391-6.648-9.614-9.811-9.614zm4.811 13h-10v-1h10v1zm0 2h-10v1h10v-1zm0 3h-10v1h10v-1z";

        /// <summary>
        /// SVG path data for the binary button icon.
        /// </summary>
        private const string BinaryIconPath = "M10.999 6h-2.998v-1h2.998v1zm0 1h-2.998v1h2.998v-1zm0-4h-2.998v1h2.998v-1zm0 6h-2.998v1h2.998v-1zm0 2h-2.998v1h2.998v-1zm-1.499 9c-1.624 0-2.818-.922-2.425-2.5l.926-4.5h2.998l.926 4.5c.392 1.576-.799 2.5-2.425 2.5zm1.497-1.94c0-1.341-2.996-1.311-2.996.003 0 1.264 2.996 1.273 2.996-.003zm.365-16.06c4.156 0 2.638 6 2.638 6s6-1.65 6 2.457v11.543h-16v-20h7.362zm.827-2h-10.189v24h20v-14.386c0-2.391-6.648-9.614-9.811-9.614z";

        /// <summary>
        /// SVG path data for the Parquet button icon.
        /// </summary>
        private const string ParquetIconPath = "M11.362 2c4.156 0 2.638 6 2.638 6s6-1.65 6 2.457v11.543h-16v-20h7.362zm.827-2h-10.189v24h20v-14.386c0-2.391-6.648-9.614-9.811-9.614zm-1.519 13.694c-.379-.105-.661-.181-1.092-.314.359-1.219 1.359-1.602 1.756-2.404.235-.475.224-1.078.197-1.494-.022-.347.013-.561.116-.665.064-.064.166-.105.317-.105.302 0 .484.183.484.488 0 .272-.137.62-.295 1.069-.359 1.018-.851 2.413-1.483 3.425zm5.16 5.306h-7.006v-1h7.006v1zm0-2h-7.006v-1h7.006v1zm0-2h-7.006v-1h7.006v1z";

        /// <summary>
        /// Supplied by an ancestor component; GetLog reads the current tenant from it when loading
        /// the dataset.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Invoked by HandleOnClose, both from the footer Close button and after a successful
        /// export; the parent decides what closing does.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Dataset whose log is exported; its name is shown in the body and, after sanitizing,
        /// becomes the download file name.
        /// </summary>
        [Parameter]
        public required TblDataset TargetDataset { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Text shown under the spinner; set when an export starts and cleared on failure.
        /// </summary>
        public string CurrentLoadingStatus { get; private set; } = string.Empty;

        /// <summary>
        /// While true, RenderBody shows the spinner instead of the format buttons and the footer
        /// Close button is disabled, so neither a second export nor a close can start mid-export.
        /// </summary>
        public bool Exporting { get; private set; }

        public bool Cancelling { get; private set; }

        /// <summary>
        /// Replaced with a new source at the start of each GenerateAndExportData; its token goes to
        /// the CSV writer and the source to the download calls.
        /// </summary>
        public CancellationTokenSource ValdetorCancellationTokenSource { get; set; } = new CancellationTokenSource ();

        /// <summary>
        /// Click handler for every format button; the steps run in order: show busy state, load,
        /// export, clear busy state, close.
        /// </summary>
        private async Task ExportData (EDataSourceType fileType)
        {
            try
            {
                Exporting = true;
                CurrentLoadingStatus = L["Export.Data.ExportingData"];

                // The one-millisecond delay yields before the re-render so the spinner and status
                // appear before the load and export begin.
                await Task.Delay (1);
                await InvokeAsync (StateHasChanged);

                // Both the log and its CaseView must be present; CaseView is what the CSV branch
                // serializes, so a missing one throws here and is reported by the catch block.
                var log = await GetLog (TargetDataset);
                System.ArgumentNullException.ThrowIfNull(log, nameof(log));
                System.ArgumentNullException.ThrowIfNull(log.CaseView);
                await GenerateAndExportData (log, fileType);

                // Busy state is cleared and the dialog re-rendered before closing, so if the
                // parent keeps the dialog open it shows the buttons again.
                Exporting = false;
                await Task.Delay (1);
                await InvokeAsync (StateHasChanged);

                // Reached only when the export completed; a failure skips this and leaves the
                // dialog open.
                await HandleOnClose ();
            }
            catch (Exception ex)
            {
                // Any exception from loading, writing or downloading lands here: the busy state is
                // reset first so the buttons return, then the error is shown.
                Exporting = false;
                CurrentLoadingStatus = string.Empty;

                await Task.Delay (1);
                await InvokeAsync (StateHasChanged);

                MessageService.ShowError (ex);
            }
        }

        /// <summary>
        /// Loads the dataset's log for the current tenant; a null result throws, so callers never
        /// receive null.
        /// </summary>
        private async Task<SuperLog> GetLog (TblDataset dataset)
        {
            var log = await DatasetReadHelper.LoadSuperLogAsync (ApplicationState.GetCurrentTenant (), dataset);
            System.ArgumentNullException.ThrowIfNull (log);
            return log;
        }

        private string GetNewFileOutputPath (string datasetName, string extension)
        {
            var tempDirectory = CyraNexStaticInfo.GetValdetorTempDirectory ();
            System.ArgumentNullException.ThrowIfNull(tempDirectory, nameof(tempDirectory));
            var outputPath = System.IO.Path.Combine (tempDirectory, "exports", "datasets");

            if (!System.IO.Directory.Exists (outputPath))
            {
                System.IO.Directory.CreateDirectory (outputPath);
            }

            var fileName = FileNameHelper.SanitizeFileName (datasetName) + extension;
            var filePath = System.IO.Path.Combine (outputPath, fileName);

            if (File.Exists (filePath))
            {
                File.Delete (filePath);
            }

            return filePath;
        }

        /// <summary>
        /// Writes the log in the chosen format and hands it to ExportDataService. CSV is built in
        /// memory and downloaded as data; binary and Parquet are written to exports/datasets under
        /// the temp directory and downloaded from that file. A value other than these three cases
        /// does nothing.
        /// </summary>
        private async Task GenerateAndExportData (SuperLog log, EDataSourceType sourceType)
        {
            CsvHelper csvHelper = new CsvHelper ();
            // A fresh source per export means the token handed out below starts uncancelled even
            // if an earlier one was cancelled.
            ValdetorCancellationTokenSource = new CancellationTokenSource ();
            switch (sourceType)
            {
                case EDataSourceType.Csv: // CSV
                    var CSVFile = await csvHelper.WriteToCsvMemoryArrayAsync (log.CaseView, ValdetorCancellationTokenSource.Token, true);
                    // Only a file name is needed for the in-memory download: the sanitized dataset
                    // name plus .csv.
                    var csvExportPath = FileNameHelper.SanitizeFileName (TargetDataset.DatasetName) + ".csv";
                    await ExportDataService.Download (CSVFile, System.IO.Path.GetFileName (csvExportPath), ValdetorCancellationTokenSource);
                    break;

                case EDataSourceType.ValdetorBinary: // Compressed binary
                    // The temp directory must be known; the exports/datasets folder beneath it is
                    // created on first use.
                    var tempDirectory = CyraNexStaticInfo.GetValdetorTempDirectory ();
                    System.ArgumentNullException.ThrowIfNull(tempDirectory, nameof(tempDirectory));
                    var outputPath = System.IO.Path.Combine (tempDirectory, "exports", "datasets");

                    if (!System.IO.Directory.Exists (outputPath))
                    {
                        System.IO.Directory.CreateDirectory (outputPath);
                    }

                    // Each binary export of the same dataset uses the same path, named from the
                    // sanitized dataset name with .mzz.
                    var outputFileName = FileNameHelper.SanitizeFileName (TargetDataset.DatasetName) + ".mzz";
                    var outputFilePath = System.IO.Path.Combine (outputPath, outputFileName);

                    // Must complete before the FileInfo is built and the download starts, since
                    // the download reads the written file.
                    await BinaryHelper.SaveToCompressedFileAsync (log, outputFilePath);

                    var tempFileInfo = new FileInfo (outputFilePath);
                    System.ArgumentNullException.ThrowIfNull(tempFileInfo, nameof(tempFileInfo));

                    await ExportDataService.DownloadFileAsync (tempFileInfo, ValdetorCancellationTokenSource);
                    break;

                case EDataSourceType.Parquet: // Parquet
                    // Mirrors the binary branch: same folder, sanitized dataset name with
                    // .parquet, written fully before DownloadFileAsync.
                    var parquetTempDirectory = CyraNexStaticInfo.GetValdetorTempDirectory ();
                    System.ArgumentNullException.ThrowIfNull(parquetTempDirectory, nameof(parquetTempDirectory));
                    var parquetOutputPath = System.IO.Path.Combine (parquetTempDirectory, "exports", "datasets");

                    if (!System.IO.Directory.Exists (parquetOutputPath))
                    {
                        System.IO.Directory.CreateDirectory (parquetOutputPath);
                    }

                    var parquetFileName = FileNameHelper.SanitizeFileName (TargetDataset.DatasetName) + ".parquet";
                    var parquetFilePath = System.IO.Path.Combine (parquetOutputPath, parquetFileName);

                    await ValdetorParquetWriter.WriteAsync (log, parquetFilePath);

                    var parquetFileInfo = new FileInfo (parquetFilePath);
                    System.ArgumentNullException.ThrowIfNull(parquetFileInfo, nameof(parquetFileInfo));

                    await ExportDataService.DownloadFileAsync (parquetFileInfo, ValdetorCancellationTokenSource);
                    break;
            }
        }

        /// <summary>
        /// Shared by the footer Close button and the success path of ExportData.
        /// </summary>
        public async Task HandleOnClose ()
        {
            await OnClose.InvokeAsync ();
        }

        public void Dispose ()
        {
        }

        /// <summary>
        /// Wraps everything in a SuperDialog that is always shown with its own close button hidden,
        /// so leaving goes through the footer button; header, body and footer are passed as render
        /// fragments.
        /// </summary>
        protected override void BuildRenderTree (RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog> (0);
            builder.AddComponentParameter (1, "IsDialogShown", true);
            builder.AddComponentParameter (2, "Width", "25%");
            builder.AddComponentParameter (3, "HideCloseButton", true);
            builder.AddAttribute (4, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute (5, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute (6, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent ();
        }

        private void RenderHeader (RenderTreeBuilder builder)
        {
            builder.OpenElement (0, "div");
            builder.AddAttribute (1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent (2, L["Export.Data.Title"].Value);
            builder.CloseElement ();
        }

        /// <summary>
        /// Re-evaluated on each render, so toggling Exporting and calling StateHasChanged swaps
        /// between the spinner with status and the format chooser.
        /// </summary>
        private void RenderBody (RenderTreeBuilder builder)
        {
            builder.OpenElement (0, "div");
            builder.AddAttribute (1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-4");

            // The busy branch uses sequence numbers 2 to 7 and the chooser branch 8 to 17, so the
            // two branches never share a number when the renderer diffs them.
            if (Exporting)
            {
                builder.AddMarkupContent (2, SpinnerMarkup);
                builder.OpenElement (3, "div");
                builder.AddAttribute (4, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
                builder.OpenElement (5, "span");
                builder.AddAttribute (6, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-secondary tw-text-center");
                builder.AddContent (7, CurrentLoadingStatus);
                builder.CloseElement ();
                builder.CloseElement ();
            }
            else
            {
                builder.OpenElement (8, "div");
                builder.AddContent (9, L["Export.Data.SelectFormat"].Value);
                builder.CloseElement ();

                builder.OpenElement (10, "div");
                builder.AddAttribute (11, "class", "tw-font-semibold");
                builder.AddContent (12, TargetDataset.DatasetName);
                builder.CloseElement ();

                builder.OpenElement (13, "div");
                builder.AddAttribute (14, "class", "tw-flex tw-flex-col tw-w-full tw-items-center tw-justify-center tw-space-y-3");
                AddExportButton (builder, 15, EDataSourceType.Csv, "CSV", CsvIconPath);
                AddExportButton (builder, 16, EDataSourceType.ValdetorBinary, "Binary", BinaryIconPath);
                AddExportButton (builder, 17, EDataSourceType.Parquet, "Parquet", ParquetIconPath);
                builder.CloseElement ();
            }

            builder.CloseElement ();
        }

        /// <summary>
        /// OpenRegion gives each button its own sequence scope, so the inner numbers 0 to 3 can
        /// repeat for the three buttons placed at 15, 16 and 17.
        /// </summary>
        private void AddExportButton (RenderTreeBuilder builder, int sequence, EDataSourceType fileType, string label, string iconPath)
        {
            builder.OpenRegion (sequence);
            builder.OpenComponent<SuperButton> (0);
            builder.AddComponentParameter (1, "FullWidth", true);
            // fileType is captured per button, so the Parquet button calls ExportData with
            // EDataSourceType.Parquet.
            builder.AddComponentParameter (2, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, () => ExportData (fileType)));
            // The icon path and label are concatenated into raw markup; RenderBody passes only
            // fixed strings for both.
            builder.AddAttribute (3, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent (0,
                    "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg class=\"tw-w-3 tw-h-3\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\""
                    + iconPath
                    + "\"></path></svg><div>"
                    + label
                    + "</div></div>")));
            builder.CloseComponent ();
            builder.CloseRegion ();
        }

        /// <summary>
        /// The Close button is disabled while Exporting; with the dialog's own close button hidden,
        /// the dialog can be closed only when no export is running.
        /// </summary>
        private void RenderFooter (RenderTreeBuilder builder)
        {
            builder.OpenElement (0, "div");
            builder.AddAttribute (1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
            builder.OpenComponent<SuperButton> (2);
            builder.AddComponentParameter (3, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter (4, "ButtonClassColor", "danger");
            builder.AddComponentParameter (5, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, new Func<Task> (HandleOnClose)));
            builder.AddComponentParameter (6, "Disabled", Exporting);
            builder.AddAttribute (7, "ChildContent", (RenderFragment)(content => content.AddContent (0, L["Common.Close"].Value)));
            builder.CloseComponent ();
            builder.CloseElement ();
        }
    }
}
