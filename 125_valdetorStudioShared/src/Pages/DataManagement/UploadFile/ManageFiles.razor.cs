/*
 * Blazor page that lists the files in the current tenant's "uploadfiles" storage folder and lets
 * the user upload, download and delete them. OnInitialized sets Loading so the first render shows
 * a spinner. The first OnAfterRenderAsync then resolves the local temp directory and tenant time
 * zone and calls LoadFileInfosFromStorage to fill UploadedFiles. The upload and delete handlers
 * call StorageService and then reload that list, and download reads bytes from StorageService and
 * hands them to ExportDataService. Each handler flips Loading, ProcessingFile, ExportingFile or
 * ShowDeleteWarning, yields with Task.Delay(1) and calls StateHasChanged, so BuildRenderTree shows
 * the matching spinner, overlay or dialog while the await runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.Components.CompressedFileUploader;
using valdetor.Blazor.SimpleComponents.Uploader;
using valdetor.DatabaseRepository;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.Storage;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Shared.Utils;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.DataManagement.UploadFile
{
	[Authorize(Policy = "FilesPolicy")]
	[Layout(typeof(ValdetorLayout))]
	[Route("/manage-files")]
	public class ManageFiles : ComponentBase
	{
		/// <summary>
		/// Falls back to "UTC" when the tenant has no main time zone set. GetLocalDateTime converts
		/// every listed timestamp from UTC into this zone.
		/// </summary>
		public string TenantTimeZone { get; private set; } = "UTC";

		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		public required ValdetorStorageService StorageService { get; set; }

		[Inject]
		public required ExportDataService ExportDataService { get; set; }

		[Inject]
		public required ValdetorDbService DbService { get; set; }

		/// <summary>
		/// Used both as a storage path prefix ("uploadfiles/" + file name) and as a subfolder name
		/// under the local tenant directory in HandleFileUploaded.
		/// </summary>
		private const String CONTAINER_DIRECTORY = "uploadfiles";

		private List<String> FilesToOverwrite { get; set; } = new List<String>();

		private bool ShowOverwriteWarning { get; set; }

		/// <summary>
		/// Replaced with a new set on every reload rather than updated in place. Rows render in the
		/// set's enumeration order, which is not sorted by name or date.
		/// </summary>
		private HashSet<FileDescriptor> UploadedFiles { get; set; } = new HashSet<FileDescriptor>();

		private bool Loading { get; set; }

		private bool ShowDeleteWarning { get; set; }

		/// <summary>
		/// Bare file name chosen in HandleOnFileDelete and read by HandleOnDeleteConfirmClicked and
		/// the dialog text. It is cleared to empty after a successful delete.
		/// </summary>
		private String FileToDelete { get; set; }

		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		private bool Ready { get; set; }
		/// <summary>
		/// Null until the first OnAfterRenderAsync resolves it. The first render therefore passes
		/// null as BasePath to SimpleFileInput, and later renders pass the tenant temp directory.
		/// </summary>
		public String BaseFilePath { get; private set; }

		public bool ExportingFile { get; private set; }
		public bool ProcessingFile { get; private set; }
		/// <summary>
		/// Loading starts true so the list area shows the spinner until the first storage listing
		/// finishes in OnAfterRenderAsync.
		/// </summary>
		protected override void OnInitialized()
		{
			Ready = true;
			ShowOverwriteWarning = false;
			ShowDeleteWarning = false;
			Loading = true;
			UploadedFiles = new HashSet<FileDescriptor>();
			FilesToOverwrite = new List<String>();
		}

		/// <summary>
		/// Runs its setup only once, after the first render. If anything before
		/// LoadFileInfosFromStorage throws, Loading stays true, so the spinner remains and the
		/// error is shown through MessageService.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				try
				{
					BaseFilePath = TenantStorageDirectory.GetTenantTempDirectory(ApplicationState.GetCurrentTenantName());
					// Turns a null temp directory into an exception, which the catch below reports
					// instead of letting Directory.Exists run on null.
					ArgumentNullException.ThrowIfNull(BaseFilePath, nameof(BaseFilePath));
					if (!Directory.Exists(BaseFilePath))
						Directory.CreateDirectory(BaseFilePath);

					// A null or whitespace setting leaves TenantTimeZone at its "UTC" default.
					var timeZone = DbService.Database.TenantSettings.GetTenantMainTimeZone(ApplicationState.GetCurrentTenantId());
					if (!String.IsNullOrWhiteSpace(timeZone))
						TenantTimeZone = timeZone;

					await LoadFileInfosFromStorage();
				}
				catch (Exception ex)
				{
					MessageService.ShowError(L["Dataset.Files.ErrorAfterRender"], ex);
				}
			}
		}

		/// <summary>
		/// Rebuilds UploadedFiles from tenant storage and brackets the work with Loading true and
		/// then false, re-rendering at each step. The upload and delete handlers call it after they
		/// change storage.
		/// </summary>
		private async Task LoadFileInfosFromStorage()
		{
			Loading = true;
			// Yields once so the Loading spinner can render before the storage calls begin.
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			UploadedFiles = new HashSet<FileDescriptor>();

			// The trailing slash makes the listing cover the folder's contents, for example
			// "uploadfiles/".
			var containerDirectory = CONTAINER_DIRECTORY + "/";
			// The listing reads through the tenant storage object from ValdetorStorageHelper,
			// while upload, download and delete go through the injected StorageService.
			var tenantStorage = ValdetorStorageHelper.GetTenantStorage();

			// A null result leaves UploadedFiles empty, and the page then shows the "no files
			// found" state.
			var files = tenantStorage.GetAllFiles(ApplicationState.GetCurrentTenantName(), containerDirectory);
			if (files != null)
			{
				foreach (String file in files)
				{
					// Entries whose file info comes back null are skipped rather than shown with
					// blank columns.
					var fileInfo = tenantStorage.GetFileInfo(ApplicationState.GetCurrentTenantName(), file);
					if (fileInfo != null)
					{
						// FileFullName is what download and delete later append to "uploadfiles/"
						// to rebuild the storage path.
						UploadedFiles.Add(new FileDescriptor
						{
							FileFullName = fileInfo.FileName,
							FileSizeInBytes = fileInfo.FileSize,
							UploadFinishDate = fileInfo.LastModified
						});
					}
				}
			}

			Loading = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// A missing timestamp gives an empty cell. Otherwise the UTC value is shifted into
		/// TenantTimeZone before formatting.
		/// </summary>
		private String GetLocalDateTime(DateTime? dateTime)
		{
			if (!dateTime.HasValue)
			{
				return String.Empty;
			}

			var localTime = TimeZoneHelper.ConvertFromUtcToLocalTime(dateTime.Value, TenantTimeZone);
			return FormatDateTime(localTime);
		}

		/// <summary>
		/// Uses the tenant's configured culture code, or "en-US" when ApplicationState is null and
		/// no tenant id is available.
		/// </summary>
		private String FormatDateTime(DateTime dateTime)
		{
			var tenantId = ApplicationState?.GetCurrentTenantId();
			var culture = CultureInfo.GetCultureInfo(tenantId.HasValue
				? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
				: "en-US");
			// "g" is the culture's short date plus short time, so minutes are shown but seconds
			// are not.
			const String shortDateTimePattern = "g";
			return dateTime.ToString(shortDateTimePattern, culture);
		}

		/// <summary>
		/// Callback from SimpleFileInput after it has written the chosen file to local disk. Item1
		/// is that local path, and the file is then pushed to storage under
		/// "uploadfiles/&lt;name&gt;" before the list reloads.
		/// </summary>
		private async Task HandleFileUploaded((String, String) args)
		{
			try
			{
				if (StorageService == null)
				{
					throw new ArgumentNullException(nameof(StorageService));
				}

				var tenantDirectory = TenantStorageDirectory.GetTenantDirectory(ApplicationState.GetCurrentTenantName());
				if (String.IsNullOrWhiteSpace(tenantDirectory))
				{
					throw new ArgumentNullException("Tenant directory does not exist.");
				}

				// Makes sure the local "uploadfiles" folder exists under the tenant directory
				// before the upload starts.
				var targetDir = Path.Combine(tenantDirectory, CONTAINER_DIRECTORY);

				if (!Directory.Exists(targetDir))
				{
					Directory.CreateDirectory(targetDir);
				}

				var tenantName = ApplicationState.GetCurrentTenantName();
				// Path.GetFileName drops the directory part, so a local path such as
				// "temp/report.csv" is stored as "uploadfiles/report.csv".
				var filename = Path.GetFileName(args.Item1);
				var localFilePath = args.Item1;
				// A missing local file raises an exception, which the catch turns into the upload
				// error message.
				if (!File.Exists(localFilePath))
				{
					throw new FileNotFoundException("Uploaded file not found: " + localFilePath);
				}

				// for tenant storage this would become "/CONTAINER_DIRECTORY/<filename>" for custom storage this would be whatever was configured
				var storageFilename = CONTAINER_DIRECTORY + "/" + filename;

				// Shows the "processing file" overlay for the whole storage upload.
				ProcessingFile = true;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				// this will upload the file to either custom storage or tenant storage - based upon configuration
				await StorageService.UploadFile(localFilePath, tenantName, storageFilename);

				ProcessingFile = false;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				// NOTE: there is no erasing the tenant storage from the local temp directory. originally it was left here intentionally for anything after this that might want to use it.
				await LoadFileInfosFromStorage();
			}
			catch (Exception ex)
			{
				// Clears the overlay on failure so it does not stay on screen after an error.
				ProcessingFile = false;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				// Handle the exception or log it
				MessageService.ShowError(L["Dataset.Files.ErrorUploadingFiles"], ex);
			}
		}

		/// <summary>
		/// Performs the deletion after the user confirms in the dialog. If FileToDelete is empty,
		/// nothing happens and the dialog stays open. Failures are logged, not shown, and the
		/// dialog is closed.
		/// </summary>
		private async Task HandleOnDeleteConfirmClicked()
		{
			try
			{
				if (StorageService == null)
				{
					throw new ArgumentNullException(nameof(StorageService));
				}

				if (!String.IsNullOrEmpty(FileToDelete))
				{
					var storageFilename = CONTAINER_DIRECTORY + "/" + FileToDelete;
					// Deletes through StorageService using the same "uploadfiles/" prefix that
					// download uses.
					StorageService.DeleteFile(ApplicationState.GetCurrentTenantName(), storageFilename);
					FileToDelete = String.Empty;
					ShowDeleteWarning = false;
					Loading = true;
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
					// LoadFileInfosFromStorage sets Loading back to false itself. The extra
					// toggles around it only trigger more renders.
					await LoadFileInfosFromStorage(); // Reload the uploaded files
					Loading = false;
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
			}
			catch (Exception e)
			{
				MessageService.LogError(nameof(HandleOnDeleteConfirmClicked), e);
				ShowDeleteWarning = false;
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Needs no explicit StateHasChanged, because an EventCallback created with this component
		/// as receiver re-renders it after the handler runs.
		/// </summary>
		private void HandleOnDeleteDialogClosed()
		{
			ShowDeleteWarning = false;
		}

		/// <summary>
		/// Only records the file name and opens the confirmation dialog. Nothing is deleted until
		/// Confirm calls HandleOnDeleteConfirmClicked.
		/// </summary>
		private async Task HandleOnFileDelete(FileDescriptor file)
		{
			if (file != null)
			{

				FileToDelete = file.FileFullName;
				ShowDeleteWarning = true;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Checks that the file exists, reads its bytes and passes them to
		/// ExportDataService.Download under the file's own name. The exporting overlay is cleared
		/// on every path once it has been shown.
		/// </summary>
		private async Task HandleOnFileDownload(FileDescriptor file)
		{
			try
			{
				if (file != null)
				{
					if (StorageService == null)
					{
						throw new ArgumentNullException(nameof(StorageService));
					}
					var fileName = file.FileFullName;
					var filePath = CONTAINER_DIRECTORY + "/" + fileName;

					// Check if the file exists.
					if (!StorageService.FileExists(ApplicationState.GetCurrentTenantName(), filePath))
					{
						MessageService.ShowError(L["Dataset.Files.FileNotFound", file.FileFullName], null);
						return;
					}

					//show progress bar
					ExportingFile = true;
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);

					var fileBytes = await StorageService.ReadAllBytes(ApplicationState.GetCurrentTenantName(), filePath);
					// Null bytes stop the download with their own message instead of passing null
					// to the export service.
					if (fileBytes == null)
					{
						ExportingFile = false;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
						MessageService.ShowError(L["Dataset.Files.FileIsNull", file.FileFullName], null);
						return;
					}
					// Reaches the else branch only when ExportDataService is null, since null
					// bytes have already returned above.
					if (ExportDataService != null && fileBytes != null)
					{
						await ExportDataService.Download(fileBytes, file.FileFullName, null);
						ExportingFile = false;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
					}
					else
					{
						ExportingFile = false;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
						MessageService.ShowError(L["Dataset.Files.UnableToExportData"], null);
					}
				}
			}
			catch (Exception ex)
			{
				ExportingFile = false;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				// Handle the exception or log it
				MessageService.ShowError(L["Dataset.Files.UnableToExportFile"], ex);
			}
		}

		/// <summary>
		/// Hand-written render tree. Sequence numbers are fixed per source position so Blazor can
		/// diff renders. File rows reuse the same numbers on each loop pass and have no key, so
		/// rows are matched by position between renders.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

			builder.OpenComponent<TitleBarHeader>(2);
			builder.AddComponentParameter(3, "Title", L["Dataset.Files.ManageTenantFiles"].Value);
			// Supplies the title bar icon as a render fragment.
			builder.AddAttribute(4, "TitleIconContent", (RenderFragment)(iconBuilder =>
			{
				iconBuilder.AddMarkupContent(5, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-5 tw-w-5 tw-fill-current\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M7 22v-16h14v7.543c0 4.107-6 2.457-6 2.457s1.518 6-2.638 6h-5.362zm16-7.614v-10.386h-18v20h8.189c3.163 0 9.811-7.223 9.811-9.614zm-10 1.614h-4v-1h4v1zm6-4h-10v1h10v-1zm0-3h-10v1h10v-1zm1-7h-17v19h-2v-21h19v2z\"></path></svg>");
			}));
			// Places the upload input inside the title bar's button slot.
			builder.AddAttribute(6, "ButtonContent", (RenderFragment)(buttonBuilder =>
			{
				buttonBuilder.OpenComponent<SimpleFileInput>(7);
				buttonBuilder.AddComponentParameter(8, "ButtonText", L["Dataset.Files.UploadFile"].Value);
				buttonBuilder.AddComponentParameter(9, "BasePath", BaseFilePath);
				buttonBuilder.AddComponentParameter(10, "FileInputReturnType", default(EFileInputReturnType));
				// Wires the input's completion event to HandleFileUploaded, whose tuple argument
				// carries the local file path.
				buttonBuilder.AddComponentParameter(11, "OnFileUploaded", EventCallback.Factory.Create<(String, String)>(this, HandleFileUploaded));
				buttonBuilder.CloseComponent();
			}));
			builder.CloseComponent();

			// While Loading is true the spinner replaces the whole list area, including the
			// empty-state message.
			if (Loading)
			{
				builder.OpenElement(12, "div");
				builder.AddAttribute(13, "class", "tw-flex tw-flex-1");
				builder.OpenElement(14, "div");
				builder.AddAttribute(15, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full tw-items-center tw-justify-center");
				builder.OpenComponent<SuperLoadingComponent>(16);
				builder.AddComponentParameter(17, "Text", L["Common.Loading"].Value);
				builder.CloseComponent();
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(18, "div");
				builder.AddAttribute(19, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-hidden");
				// If the set is null, only the outer container renders. If it is empty, the "no
				// files" panel renders. Otherwise the table renders.
				if (UploadedFiles != null)
				{
					if (UploadedFiles.Any())
					{
						builder.OpenElement(20, "div");
						builder.AddAttribute(21, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full");
						builder.OpenElement(22, "div");
						builder.AddAttribute(23, "class", "tw-w-full tw-h-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-lg tw-divide-y tw-overflow-hidden");
						builder.OpenElement(24, "div");
						builder.AddAttribute(25, "class", "tw-grow tw-w-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-b-lg tw-overflow-y-auto tw-divide-y");

						// header row
						builder.OpenElement(26, "div");
						builder.AddAttribute(27, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-bold tw-text-sm tw-bg-background tw-sticky tw-top-0");
						// Name and date columns each get twice the width of the size column and
						// the action column. Each row uses the same template so the columns line
						// up.
						builder.AddAttribute(28, "style", "grid-template-columns: 1fr 1fr 0.5fr  0.5fr;");
						builder.OpenElement(29, "div");
						builder.AddContent(30, L["Label.Name"].Value);
						builder.CloseElement();
						builder.OpenElement(32, "div");
						builder.AddContent(33, L["Dataset.Files.CreatedDate"].Value);
						builder.CloseElement();
						builder.OpenElement(35, "div");
						builder.AddContent(36, L["Dataset.Files.Size"].Value);
						builder.CloseElement();
						builder.AddMarkupContent(38, "<div>&nbsp;</div>");
						builder.CloseElement();

						foreach (var fileInfo in UploadedFiles)
						{
							// Null entries are skipped so one bad descriptor does not break the
							// table.
							if (fileInfo == null)
								continue;

							builder.OpenElement(39, "div");
							builder.AddAttribute(40, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-medium tw-text-xs tw-bg-background");
							builder.AddAttribute(41, "style", "grid-template-columns: 1fr 1fr 0.5fr 0.5fr;");
							builder.OpenElement(42, "div");
							builder.AddContent(43, fileInfo.FileFullName);
							builder.CloseElement();
							builder.OpenElement(45, "div");
							builder.AddContent(46, GetLocalDateTime(fileInfo.UploadFinishDate));
							builder.CloseElement();
							builder.OpenElement(48, "div");
							// Size is shown in megabytes from the helper's formatting of the byte
							// count.
							builder.AddContent(49, DatasetUtils.GetFormattedFileSizeInMB(fileInfo.FileSizeInBytes) + " MB");
							builder.CloseElement();

							builder.OpenElement(51, "div");
							builder.AddAttribute(52, "class", "tw-flex tw-px-4 tw-space-x-6 tw-items-center tw-justify-center tw-text-headertext");

							// download icon
							builder.OpenElement(53, "svg");
							// Each iteration has its own fileInfo variable, so the lambda
							// downloads the file from its own row.
							builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnFileDownload(fileInfo)));
							builder.AddAttribute(55, "class", "tw-w-4 tw-h-4 tw-cursor-pointer hover:tw-text-primary");
							builder.AddAttribute(56, "fill", "currentColor");
							builder.AddAttribute(57, "xmlns", "http://www.w3.org/2000/svg");
							builder.AddAttribute(58, "viewBox", "0 0 24 24");
							builder.OpenElement(59, "title");
							builder.AddContent(60, L["Dataset.Files.DownloadFile"].Value);
							builder.CloseElement();
							builder.AddMarkupContent(61, "<path d=\"M15 10h4l-7 8-7-8h4v-10h6v10zm6 9v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path>");
							builder.CloseElement();

							// delete icon
							builder.OpenElement(63, "svg");
							// Opens the delete dialog for this row's file rather than deleting it
							// immediately.
							builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnFileDelete(fileInfo)));
							builder.AddAttribute(65, "class", "tw-w-4 tw-h-4 tw-cursor-pointer hover:tw-text-danger");
							builder.AddAttribute(66, "fill", "currentColor");
							builder.AddAttribute(67, "clip-rule", "evenodd");
							builder.AddAttribute(68, "fill-rule", "evenodd");
							builder.AddAttribute(69, "stroke-linejoin", "round");
							builder.AddAttribute(70, "stroke-miterlimit", "2");
							builder.AddAttribute(71, "viewBox", "0 0 24 24");
							builder.AddAttribute(72, "xmlns", "http://www.w3.org/2000/svg");
							builder.OpenElement(73, "title");
							builder.AddContent(74, L["Dataset.Files.DeleteFile"].Value);
							builder.CloseElement();
							builder.AddMarkupContent(75, "<path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path>");
							builder.CloseElement();

							builder.CloseElement();
							builder.CloseElement();
						}

						builder.CloseElement();
						builder.CloseElement();
						builder.CloseElement();
					}
					else
					{
						// Empty state shown when the listing produced no files.
						builder.OpenElement(76, "div");
						builder.AddAttribute(77, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg tw-divide-y tw-bg-containerwrapper-alternate tw-overflow-y-auto tw-shadow-inner");
						builder.OpenElement(78, "div");
						builder.AddAttribute(79, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-items-center tw-justify-center");
						builder.AddMarkupContent(80, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-8 tw-w-8 tw-fill-current\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M7 22v-16h14v7.543c0 4.107-6 2.457-6 2.457s1.518 6-2.638 6h-5.362zm16-7.614v-10.386h-18v20h8.189c3.163 0 9.811-7.223 9.811-9.614zm-10 1.614h-4v-1h4v1zm6-4h-10v1h10v-1zm0-3h-10v1h10v-1zm1-7h-17v19h-2v-21h19v2z\"></path></svg>");
						builder.OpenElement(81, "div");
						builder.AddAttribute(82, "class", "tw-text-secondary tw-font-Poppins tw-font-semibold");
						builder.AddContent(83, L["Dataset.Files.NoFilesFound"].Value);
						builder.CloseElement();
						builder.CloseElement();
						builder.CloseElement();
					}
				}
				builder.CloseElement();
			}
			builder.CloseElement();

			// The dialog is added to the tree only while ShowDeleteWarning is true. Closing it
			// through either handler removes it on the next render.
			if (ShowDeleteWarning)
			{
				builder.OpenComponent<SuperDialog>(84);
				builder.AddComponentParameter(85, "IsDialogShown", ShowDeleteWarning);
				builder.AddComponentParameter(86, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnDeleteDialogClosed));
				builder.AddAttribute(87, "Header", (RenderFragment)(headerBuilder =>
				{
					headerBuilder.OpenElement(88, "p");
					headerBuilder.AddAttribute(89, "class", "tw-text-xl tw-font-semibold");
					headerBuilder.AddContent(90, L["Dataset.Files.DeleteFileTitle"].Value);
					headerBuilder.CloseElement();
				}));
				builder.AddAttribute(91, "Body", (RenderFragment)(bodyBuilder =>
				{
					bodyBuilder.OpenElement(92, "p");
					bodyBuilder.AddAttribute(93, "class", "tw-font-light");
					// Falls back to an empty name so the localized message still formats if
					// FileToDelete is null.
					bodyBuilder.AddContent(94, L["Dataset.Files.ConfirmDeleteFile", FileToDelete ?? ""].Value);
					bodyBuilder.CloseElement();
				}));
				builder.AddAttribute(95, "Footer", (RenderFragment)(footerBuilder =>
				{
					footerBuilder.OpenElement(96, "div");
					footerBuilder.AddAttribute(97, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

					footerBuilder.OpenComponent<SuperButton>(98);
					// Confirm runs the deletion. HandleOnDeleteConfirmClicked closes the dialog
					// itself on success and on failure.
					footerBuilder.AddComponentParameter(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDeleteConfirmClicked));
					footerBuilder.AddAttribute(100, "ChildContent", (RenderFragment)(contentBuilder =>
					{
						contentBuilder.AddContent(101, L["Action.Confirm"].Value);
					}));
					footerBuilder.CloseComponent();

					footerBuilder.OpenComponent<SuperButton>(103);
					// Cancel uses the same handler as the dialog's own close event.
					footerBuilder.AddComponentParameter(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDeleteDialogClosed));
					footerBuilder.AddComponentParameter(105, "ButtonStyle", ButtonStyle.Outline);
					footerBuilder.AddComponentParameter(106, "ButtonClassColor", "danger");
					footerBuilder.AddAttribute(107, "ChildContent", (RenderFragment)(contentBuilder =>
					{
						contentBuilder.AddContent(108, L["Action.Cancel"].Value);
					}));
					footerBuilder.CloseComponent();

					footerBuilder.CloseElement();
				}));
				builder.CloseComponent();
			}

			// ExportingFile is set only while a download is being read and handed to
			// ExportDataService.
			if (ExportingFile)
			{
				builder.OpenComponent<SuperProgressComponent>(109);
				builder.AddComponentParameter(110, "CurrentLoadingStatus", L["Dataset.Files.Exporting"].Value);
				builder.CloseComponent();
			}

			// ProcessingFile is set only during HandleFileUploaded's storage upload.
			if (ProcessingFile)
			{
				builder.OpenComponent<SuperProgressComponent>(111);
				builder.AddComponentParameter(112, "CurrentLoadingStatus", L["Dataset.Files.ProcessingFile"].Value);
				builder.CloseComponent();
			}
		}
	}
}
