/*
 * Loads a compressed binary log from FilePath, picks and checks a dataset name and a description,
 * and hands the result to the parent through OnLogCreated. OnInitialized sets the starting name
 * and its validity. On first render, OnAfterRenderAsync loads the log, fills the description, sets
 * Ready and calls HandleNext at once. When the name passes, the parent gets the result without the
 * user doing anything. When it fails, the name-check dialog stays open so the user can edit the
 * name and description and save again. The handlers rewrite ValidName, DatasetDisplayName and
 * DatasetDescription, and rendering reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Azure.Storage;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Utils;
using valdetor.IO.Binary;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Dataset
{
	/// <summary>
	/// The render tree is built by hand, and every builder call has a fixed sequence number that
	/// the renderer uses to diff one render against the next.
	/// </summary>
	public class BinaryLogUploaderDialog : ComponentBase
	{
		/// <summary>
		/// Supplies the current project id, which the duplicate-name lookup and the result sent in
		/// HandleNext both use.
		/// </summary>
		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }
		public string DatasetDisplayName { get; private set; } = string.Empty;
		/// <summary>
		/// On a reupload this is always true, because HasValidName returns true before doing any
		/// check.
		/// </summary>
		public bool ValidName { get; private set; } = false;
		public string DatasetDescription { get; private set; } = string.Empty;
		public bool DatasetEditorVisible { get; set; } = false;
		[Parameter]
		public required string FilePath { get; set; } = string.Empty;
		/// <summary>
		/// Set by HasValidName: empty when the name passes, otherwise the main error of the failed
		/// validation.
		/// </summary>
		public string HasValidNameErrorMessage { get; private set; } = string.Empty;
		public bool ShowLoadingBinary { get; private set; } = false;
		public string CurrentLoadingStatus { get; private set; } = string.Empty;
		public SuperLog? LoadedSuperLog { get; private set; }
		/// <summary>
		/// Becomes true only after the log is loaded and the description is filled. It gates the
		/// ErrorBoundary that holds the name-check dialog.
		/// </summary>
		public bool Ready { get; private set; } = false;
		public bool ShowLoadingLog { get; private set; } = false;
		[Parameter]
		public string OriginalFileName { get; set; } = string.Empty;
		[Parameter]
		public EventCallback<bool> OnSaved { get; set; }
		[Parameter]
		public EventCallback<bool> OnCancel { get; set; }
		[Parameter]
		public EventCallback<LogCreationResult> OnLogCreated { get; set; }
		[Inject]
		public required MessageService MessageService { get; set; }
		[Inject]
		public required ILogger<BinaryLogUploaderDialog> Log { get; set; }
		[Inject]
		public required ValdetorDbService DbService { get; set; }
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }
		[Parameter]
		public bool IsReupload { get; set; } = false;
		[Parameter]
		public SuperLog? ExistingLog { get; set; }
		[Parameter]
		public TblDataset? ExistingDataset { get; set; }

		/// <summary>
		/// An empty FilePath only shows an error and returns. The name then stays empty and
		/// ValidName stays false.
		/// </summary>
		protected override void OnInitialized()
		{
			try
			{
				if (string.IsNullOrEmpty(this.FilePath))
				{
					this.MessageService.ShowError(this.L["Dataset.Upload.ValidFileRequired"]);
					return;
				}
				if (this.IsReupload)
				{
					// A reupload needs ExistingDataset. If it is null the throw is caught below
					// and shown as an error message.
					ArgumentNullException.ThrowIfNull(this.ExistingDataset);
					this.DatasetDisplayName = this.ExistingDataset.DatasetName;
				}
				else
				{
					// A new upload uses the original file name without its extension, so
					// "sales.bin" becomes "sales".
					this.DatasetDisplayName = Path.GetFileNameWithoutExtension(this.OriginalFileName);
				}
				this.ValidName = this.HasValidName();
			}
			catch (Exception ex)
			{
				this.MessageService.ShowError(ex);
			}
		}

		/// <summary>
		/// Runs once. The log is loaded here rather than in OnInitialized, so the first render can
		/// show the progress overlay.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				try
				{
					this.ShowLoadingBinary = true;
					this.CurrentLoadingStatus = this.L["Dataset.Upload.LoadingFile"];
					// The short delay and the render request let the progress overlay with its
					// status text appear before the load below runs synchronously.
					await Task.Delay(1);
					await this.InvokeAsync(new Action(this.StateHasChanged));
					var log = BinaryHelper.LoadFromCompressedFile(this.FilePath);
					// A null log throws, and the catch turns that into a message and hides the
					// overlay.
					ArgumentNullException.ThrowIfNull(log);
					this.LoadedSuperLog = log;

					// A reupload keeps the stored description. A new upload builds one from the
					// log's column mapping.
					if (this.IsReupload)
					{
						ArgumentNullException.ThrowIfNull(this.ExistingDataset);
						this.DatasetDescription = this.ExistingDataset.DatasetDescription;
					}
					else
					{
						this.DatasetDescription = this.GenerateDescription(this.LoadedSuperLog);
					}
					this.ShowLoadingBinary = false;
					this.Ready = true;
					await Task.Delay(1);
					await this.InvokeAsync(new Action(this.StateHasChanged));
					// This call happens straight away. If the name is valid, the result goes to
					// the parent with no dialog. If not, HandleNext returns and the name-check
					// dialog, shown because Ready is true and ValidName is false, waits for the
					// user.
					await this.HandleNext();

				}
				catch (Exception ex)
				{
					// Ready stays false, so neither the ErrorBoundary nor the name-check dialog is
					// rendered after a failed load.
					this.MessageService.ShowError(ex.Message);
					this.ShowLoadingBinary = false;
					this.StateHasChanged();
				}
			}
		}

		/// <summary>
		/// Shared by the automatic first pass, the Save button of the name-check dialog and the
		/// editor footer. It sends a result only when the name passes.
		/// </summary>
		private async Task HandleNext()
		{
			try
			{
				// Checks the name again, because the editor may have changed it. A failure returns
				// quietly, and the reason shows through HasValidNameErrorMessage.
				this.ValidName = this.HasValidName();
				if (!this.ValidName)
				{
					return;
				}
				await Task.Delay(1);
				await this.InvokeAsync(new Action(this.StateHasChanged));

				// OriginalFileName here is the file-name part of FilePath, not the
				// OriginalFileName parameter.
				var result = new LogCreationResult
				{
					Success = true,
					EventLog = this.LoadedSuperLog,
					OriginalFileName = Path.GetFileName(this.FilePath),
					DatasetName = this.DatasetDisplayName,
					DatasetDescription = this.DatasetDescription,
					ProjectId = this.ApplicationState.GetCurrentProjectId()
				};

				// When an existing dataset is given, its column and time settings are carried over
				// to the result.
				if (this.ExistingDataset != null)
				{
					result.UseOnlyEventColumns = this.ExistingDataset.UseOnlyEventColumns;
					result.IsLocalTime = this.ExistingDataset.IsLocalTime;
				}

				await this.OnLogCreated.InvokeAsync(result);
			}
			catch (Exception ex)
			{
				this.MessageService.ShowError(ex.Message);
			}
		}
		/// <summary>
		/// Builds the description again before showing the editor. Because DatasetDescription is
		/// already set, GenerateDescription keeps it if it equals the mapping text. If the user
		/// changed it to "My notes", it becomes "My notes", a space, a newline, then the mapping
		/// lines.
		/// </summary>
		private void OpenDatasetEditor()
		{
			this.DatasetDescription = this.GenerateDescription(this.LoadedSuperLog!);
			this.DatasetEditorVisible = true;
			this.StateHasChanged();
		}

		/// <summary>
		/// Validates DatasetDisplayName and stores the error text as a side effect. On a reupload
		/// it returns true and leaves the message as it was.
		/// </summary>
		private bool HasValidName()
		{
			if (this.IsReupload)
			{
				return true;
			}

			var nameResult = this.ValidateDatasetName(this.DatasetDisplayName);
			if (nameResult.IsSuccess)
			{
				this.HasValidNameErrorMessage = string.Empty;
			}
			else
			{
				this.HasValidNameErrorMessage = nameResult.GetMainError();
			}
			return nameResult.IsSuccess;
		}
		/// <summary>
		/// Makes one "Key = Column" line for each mapped column that is not empty, in the fixed
		/// order CaseId, Activity, Activity Time, Start Time, Resource. For example, case column
		/// "OrderId" and activity "Step" give "CaseId = OrderId" and "Activity = Step", each ended
		/// by Environment.NewLine.
		/// </summary>
		private string GenerateDescription(SuperLog log)
		{
			ArgumentNullException.ThrowIfNull(log);

			Dictionary<string, string> fields = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(log.CaseTable.CaseIdColumnName))
			{
				fields.Add("CaseId", log.CaseTable.CaseIdColumnName);
			}
			if (!string.IsNullOrEmpty(log.EventTable.ActivityColumnName))
			{
				fields.Add("Activity", log.EventTable.ActivityColumnName);
			}
			if (!string.IsNullOrEmpty(log.EventTable.TimeColumnName))
			{
				fields.Add("Activity Time", log.EventTable.TimeColumnName);
			}
			if (!string.IsNullOrEmpty(log.EventTable.StartTimeColumnName))
			{
				fields.Add("Start Time", log.EventTable.StartTimeColumnName);
			}
			if (!string.IsNullOrEmpty(log.EventTable.ResourceColumnName))
			{
				fields.Add("Resource", log.EventTable.ResourceColumnName);
			}

			StringBuilder sb = new StringBuilder();

			foreach (var item in fields)
			{
				sb.AppendLine($"{item.Key} = {item.Value}");
			}
			// With no current description, the result is only the mapping lines.
			if (string.IsNullOrEmpty(this.DatasetDescription))
			{
				return sb.ToString();
			}
			// If the current description is exactly the mapping text, it is returned unchanged, so
			// the lines are not doubled.
			if (string.Equals(this.DatasetDescription, sb.ToString()))
			{
				return sb.ToString();
			}
			// Otherwise the current text comes first, then a space, a newline and the mapping
			// lines.
			return $"{this.DatasetDescription} {Environment.NewLine}{sb}";

		}
		
		/// <summary>
		/// Called on the input's change event, which fires when the edit is committed. A null value
		/// becomes an empty string through interpolation, and each change runs validation again,
		/// including the database lookup.
		/// </summary>
		private void HandleSetDatasetDisplayName(ChangeEventArgs args)
		{
			this.DatasetDisplayName = $"{args.Value}";
			this.ValidName = this.HasValidName();
			this.InvokeAsync(new Action(this.StateHasChanged));
		}
		
		/// <summary>
		/// An ArgumentException from any check, including the ArgumentNullException for a blank
		/// name, maps to the invalid-name message. A DuplicateNameException maps to the
		/// duplicate-name message. Any other exception goes up to the caller.
		/// </summary>
		private ValdetorGenericResult<object> ValidateDatasetName(string datasetName)
		{
			try
			{
                if (string.IsNullOrWhiteSpace(datasetName))
                {
                    throw new ArgumentNullException("Dataset name is null");
                }

				// A reupload skips the format and duplicate checks.
				if (this.IsReupload)
				{
					return new ValdetorGenericResult<object>(true);
				}

				// The format check runs first, so a name with a bad format never reaches the
				// database lookup.
				this.CheckDatasetName(datasetName);
				this.CheckForDuplicateDatasetName(datasetName);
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
		/// Searches for the name within the current project only. Any match throws
		/// DuplicateNameException, which ValidateDatasetName turns into the duplicate message.
		/// </summary>
		private void CheckForDuplicateDatasetName(string name)
		{
			var projectId = this.ApplicationState.GetCurrentProjectId();
			var dataset = this.DbService.Database.Datasets.FindByName(projectId, name);
			if (dataset != null)
			{
				throw new DuplicateNameException("Dataset named: " + name + ", already exist in project");
			}
		}

		private void CheckDatasetName(string name)
		{
			NameValidator.ValidateFileName(name);
		}

		/// <summary>
		/// Three independent blocks: the boundary with the name-check dialog once Ready, the
		/// progress overlay while loading, and the editor dialog while DatasetEditorVisible is set.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (this.Ready)
			{
				// If rendering the child content throws, ErrorBoundary shows RenderErrorContent in
				// its place.
				builder.OpenComponent<ErrorBoundary>(0);
				builder.AddAttribute(1, "ChildContent", (RenderFragment)this.RenderCascadedContent);
				builder.AddAttribute(2, "ErrorContent", (RenderFragment<Exception>)this.RenderErrorContent);
				builder.CloseComponent();
			}
			if (this.ShowLoadingBinary || this.ShowLoadingLog)
			{
				builder.OpenComponent<SuperProgressComponent>(3);
				builder.AddComponentParameter(4, "CurrentLoadingStatus", this.CurrentLoadingStatus);
				builder.CloseComponent();
			}
			if (this.DatasetEditorVisible)
			{
				builder.OpenComponent<SuperDialog>(5);
				builder.AddComponentParameter(6, "Width", "75%");
				builder.AddComponentParameter(7, "IsDialogShown", true);
				// Closing the editor only hides it. Because the callback is created with this
				// component as receiver, the component renders again after it runs.
				builder.AddComponentParameter(8, "OnCloseDialog", EventCallback.Factory.Create(this, () =>
				{
					this.DatasetEditorVisible = false;
				}));
				builder.AddAttribute(9, "Header", (RenderFragment)this.RenderEditorHeader);
				builder.AddAttribute(10, "Body", (RenderFragment)this.RenderEditorBody);
				builder.AddAttribute(11, "Footer", (RenderFragment)this.RenderEditorFooter);
				builder.CloseComponent();
			}
		}

		private void RenderCascadedContent(RenderTreeBuilder builder)
		{
			// Cascades this component to its descendants. IsFixed means they are not told when its
			// state changes.
			builder.OpenComponent<CascadingValue<BinaryLogUploaderDialog>>(0);
			builder.AddComponentParameter(1, "IsFixed", true);
			builder.AddComponentParameter(2, "Value", this);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)this.RenderNameCheckDialog);
			builder.CloseComponent();
		}

		/// <summary>
		/// Shows only the localized generic error text and does not use the exception's details.
		/// </summary>
		private RenderFragment RenderErrorContent(Exception context)
		{
			return builder =>
			{
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-1 tw-h-full tw-bg-background tw-text-danger");
				builder.OpenElement(2, "div");
				builder.AddAttribute(3, "class", "tw-font-Poppins tw-font-semibold tw-text-danger");
				builder.AddContent(4, this.L["Common.Error"].Value);
				builder.CloseElement();
				builder.CloseElement();
			};
		}

		/// <summary>
		/// Shown only while the name is invalid. Closing it raises OnCancel with true instead of
		/// sending a result.
		/// </summary>
		private void RenderNameCheckDialog(RenderTreeBuilder builder)
		{
			if (this.ValidName)
			{
				return;
			}
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "Width", "35%");
			builder.AddComponentParameter(2, "Height", "35%");
			builder.AddComponentParameter(3, "IsDialogShown", true);
			builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, async () =>
			{
				await this.OnCancel.InvokeAsync(true);
			}));
			builder.AddAttribute(5, "Body", (RenderFragment)this.RenderNameCheckBody);
			builder.CloseComponent();
		}

		private void RenderNameCheckBody(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-overflow-hidden tw-h-full tw-w-full tw-flex tw-flex-col tw-justify-between");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-2 tw-flex-1 tw-items-center tw-justify-center");
			// On a reupload the error text and the edit icon are left out. The name there is
			// always treated as valid anyway.
			if (!this.IsReupload)
			{
				builder.OpenElement(4, "div");
				builder.AddAttribute(5, "class", "tw-text-xs tw-font-medium tw-text-red-700");
				builder.AddContent(6, this.HasValidNameErrorMessage);
				builder.CloseElement();
			}
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "tw-flex tw-space-x-3 tw-items-center tw-font-Poppins tw-text-headertext tw-text-lg tw-font-bold");
			builder.OpenElement(9, "div");
			builder.AddContent(10, this.DatasetDisplayName);
			builder.CloseElement();
			if (!this.IsReupload)
			{
				builder.OpenElement(11, "i");
				builder.AddAttribute(12, "class", "fas fa-edit tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
				builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OpenDatasetEditor));
				builder.CloseElement();
				if (this.ValidName)
				{
					builder.AddMarkupContent(14, "<i class=\"fas fa-check-circle tw-text-green-600\"></i>");
				}
				else
				{
					builder.AddMarkupContent(15, "<i class=\"fas fa-exclamation-circle tw-text-red-600\"></i>");
				}
			}
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "tw-w-full tw-flex tw-justify-end");
			builder.OpenComponent<SuperButton>(18);
			// Save stays disabled while the name fails, and HandleNext checks it again when
			// clicked.
			builder.AddComponentParameter(19, "Disabled", !this.ValidName);
			builder.AddComponentParameter(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.HandleNext));
			builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(0, this.L["Action.Save"].Value)));
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();
		}

		private void RenderEditorHeader(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext");
			builder.AddContent(2, this.L["Dataset.EditDataset"].Value);
			builder.CloseElement();
		}

		/// <summary>
		/// The name input commits through HandleSetDatasetDisplayName. The description textarea
		/// writes straight into DatasetDescription through a binder.
		/// </summary>
		private void RenderEditorBody(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-8");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "tw-w-full");
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-2");
			builder.OpenElement(6, "label");
			builder.AddAttribute(7, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-m-0");
			builder.AddAttribute(8, "for", "datasetName");
			builder.AddContent(9, this.L["Label.Name"].Value);
			builder.CloseElement();
			if (this.ValidName)
			{
				builder.AddMarkupContent(10, "<i class=\"fas fa-check-circle tw-text-green-600 tw-text-sm\"></i>");
			}
			else
			{
				builder.AddMarkupContent(11, "<i class=\"fas fa-exclamation-circle tw-text-red-600 tw-text-sm\"></i>");
			}
			if (!this.IsReupload)
			{
				builder.OpenElement(12, "div");
				builder.AddAttribute(13, "class", "tw-text-xs tw-font-medium tw-text-red-700");
				builder.AddContent(14, this.HasValidNameErrorMessage);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.OpenElement(15, "input");
			builder.AddAttribute(16, "id", "datasetName");
			builder.AddAttribute(17, "value", this.DatasetDisplayName);
			builder.AddAttribute(18, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
			builder.AddAttribute(19, "type", "text");
			builder.AddAttribute(20, "placeholder", this.L["Dataset.Upload.EnterDatasetName"].Value);
			builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, this.HandleSetDatasetDisplayName));
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "tw-w-full");
			builder.OpenElement(24, "label");
			builder.AddAttribute(25, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext");
			builder.AddAttribute(26, "for", "datasetDescription");
			builder.AddContent(27, this.L["Label.Description"].Value);
			builder.CloseElement();
			builder.OpenElement(28, "textarea");
			builder.AddAttribute(29, "type", "text");
			builder.AddAttribute(30, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
			builder.AddAttribute(31, "id", "datasetDescription");
			builder.AddAttribute(32, "placeholder", this.L["Dataset.Upload.EnterDatasetDescription"].Value);
			builder.AddAttribute(33, "rows", "6");
			builder.AddAttribute(34, "value", BindConverter.FormatValue(this.DatasetDescription));
			builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) =>
			{
				this.DatasetDescription = value!;
			}, this.DatasetDescription));
			// Marks "value" as the attribute this handler updates, so the renderer keeps the
			// textarea's value in step with what the user types.
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}

		private void RenderEditorFooter(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-justify-end");
			builder.OpenComponent<SuperButton>(2);
			// Hides the editor and then tries HandleNext. If the name still fails, the name-check
			// dialog stays in view.
			builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
			{
				this.DatasetEditorVisible = false;
				await this.HandleNext();
			}));
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, this.L["Action.Save"].Value)));
			builder.CloseComponent();
			builder.CloseElement();
		}
	}
}
