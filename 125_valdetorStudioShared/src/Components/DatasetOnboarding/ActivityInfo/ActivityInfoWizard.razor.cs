/*
 * Shows a dialog for reviewing a case view's activities, each with a color, and editing the
 * description and color of the one selected. OnInitialized must run before the first render: it
 * fills DraggableItemList, which RenderBody loops over without a null check, and it finds or
 * creates the "Engine Controlled" notebook. On Save, HandleOnSubmit adds activities that are not
 * yet in the log's ActivityInfoList and passes every item to SaveToEnrichmentBlockAsync. That
 * method merges the items into an OperatorSetActivityInformation block, saves the notebook and
 * calls ExecuteEnrichmentAsync. ExecuteEnrichmentAsync queues and runs the enrichment's dataset
 * pipeline, then reloads the dataset in the tenant cache.
 */
namespace valdetor.Studio.Shared.Components.DatasetOnboarding.ActivityInfo
{
	using valdetor.Blazor.Configuration;
	using valdetor.DatabaseRepository;
	using valdetor.DatabaseRepository.Models;
	using valdetor.Engine.Enrichment.Operators.Activity;
	using valdetor.Engine.EnrichmentAPI;
	using valdetor.Engine.Model.Super;
	using valdetor.Studio.ApplicationState;
	using valdetor.Studio.DatasetPipelines;
	using valdetor.Studio.Shared.Services;
	using valdetor.Studio.TenantCache;
	using valdetor.Super.Components.Button;
	using valdetor.Super.Components.Dialog;
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Components.Rendering;
	using Microsoft.AspNetCore.Components.Web;
	using Microsoft.Extensions.Localization;
	using Microsoft.Extensions.Logging;
	using SolutionIO.Helpers;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Linq;
	using System.Threading.Tasks;

	/// <summary>
	/// Wizard dialog for editing activity information while onboarding a dataset.
	/// </summary>
	public class ActivityInfoWizard : ComponentBase
	{
		#region Properties

		/// <summary>
		/// Gets or sets Application state.
		/// </summary>
		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		/// <summary>
		/// Gets or sets the enrichment to be configured.
		/// </summary>
		[Parameter]
		public required ValdetorEnrichment Enrichment { get; set; }

		/// <summary>
		/// Gets or sets the case view whose activities are configured.
		/// </summary>
		[Parameter]
		public required SuperCaseView CaseView { get; set; }

		/// <summary>
		/// Gets or sets OnClose.
		/// </summary>
		[Parameter]
		public required EventCallback OnClose { get; set; }

		/// <summary>
		/// Gets or sets OnCreate.
		/// </summary>
		[Parameter]
		public required EventCallback OnCreate { get; set; }

		/// <summary>
		/// Gets or sets Message service.
		/// </summary>
		[Inject]
		public required valdetor.Shared.Services.MessageService MessageService { get; set; }

		/// <summary>
		/// Gets or sets Logger.
		/// </summary>
		[Inject]
		public required ILogger<ActivityInfoWizard> Logger { get; set; }

		/// <summary>
		/// Gets or sets dataset service.
		/// </summary>
		[Inject]
		public required DatasetService DatasetService { get; set; }

		/// <summary>
		/// Gets or sets session bus.
		/// </summary>
		[Inject]
		public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

		/// <summary>
		/// Gets or sets drag reorder service.
		/// </summary>
		[Inject]
		public required valdetor.Shared.Services.DragReorderService ReorderService { get; set; }

		/// <summary>
		/// Gets or sets database service.
		/// </summary>
		[Inject]
		public required ValdetorDbService DbService { get; set; }

		/// <summary>
		/// Gets or sets L.
		/// </summary>
		[Inject]
		public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }
		/// <summary>
		/// The item whose details panel is shown. OnInitialized sets it to the first item, and
		/// clicking a row changes it; IsSelectedActivity compares it to other items by Id.
		/// </summary>
		private DraggableItem<SuperActivityInfo>? SelectedItem { get; set; }
		/// <summary>
		/// Holds one wrapper per activity, in the order GetAllActivities returns them.
		/// OnInitialized creates it empty before anything else, so it exists even when CaseView is
		/// null.
		/// </summary>
		private List<DraggableItem<SuperActivityInfo>>? DraggableItemList { get; set; }
		/// <summary>
		/// Maps each activity name to the color chosen in SetInitialActivities. Because it is keyed
		/// by name, a repeated name keeps only the last color.
		/// </summary>
		private Dictionary<string, Color>? ActivityDictionary { get; set; }
		/// <summary>
		/// Set to true while HandleOnSubmit runs and passed as Loading to both footer buttons.
		/// </summary>
		private bool Creating { get; set; }

		/// <summary>
		/// Gets or sets the engine controlled notebook (where we save the settings block).
		/// </summary>
		private ValdetorEnrichmentNotebook? EngineSettingsNotebook { get; set; }
		/// <summary>
		/// The case view's log, taken in OnInitialized and again in SetDefaultValues.
		/// </summary>
		private SuperLog? Log { get; set; }
		/// <summary>
		/// Gets the activity info list being edited.
		/// </summary>
		public SuperActivityInfoList? ActivityInfoList { get; private set; }
		/// <summary>
		/// Taken from the log. If it is Guid.Empty, ExecuteEnrichmentAsync returns without running
		/// the pipeline or reloading the cache.
		/// </summary>
		private Guid DatasetId { get; set; }

		#endregion

		/// <summary>
		/// Gets the on initialized.
		/// </summary>
		protected override void OnInitialized()
		{
			// The list is created before the CaseView check so that RenderBody's null-forgiving
			// loop always has a list to enumerate.
			this.DraggableItemList = new List<DraggableItem<SuperActivityInfo>>();
			if (this.CaseView != null)
			{
				this.Log = this.CaseView.Log;
				// This list is read by SetInitialActivities on the next lines and by
				// HandleOnSubmit, so it must be assigned before SetInitialActivities is called.
				this.ActivityInfoList = this.CaseView.Log.ActivityInfoList;
				this.DatasetId = this.CaseView.Log.DatasetId;
				// Builds the items only after Log, ActivityInfoList and DatasetId are set from the
				// same log.
				this.SetInitialActivities();

				// Find Engine Controlled notebook for saving activity info
				if (this.Enrichment != null)
				{
					// Looks up the notebook by the name "Engine Controlled". If none exists, a new
					// one (type 1, order 50) is attached to the enrichment. It is saved through
					// ApplicationState.SaveDatasetNotebook only when a submit has at least one
					// activity to write.
					this.EngineSettingsNotebook = this.Enrichment.FindNotebook("Engine Controlled");
					if (this.EngineSettingsNotebook == null)
					{
						this.EngineSettingsNotebook = new ValdetorEnrichmentNotebook
						{
							EnrichmentNotebookId = Guid.NewGuid(),
							Name = "Engine Controlled",
							NotebookType = 1,
							NotebookOrder = 50,
							Enrichment = this.Enrichment,
							EngineGenerated = false,
							DateCreated = DateTime.UtcNow,
						};
						// After this, FindNotebook on the same enrichment can return this
						// instance, so later opens of the wizard reuse it.
						this.Enrichment.AddNotebook(this.EngineSettingsNotebook);
					}
				}
			}
		}

		/// <summary>
		/// Initializes the after render async.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
		}

		/// <summary>
		/// Sets the default values.
		/// </summary>
		private void SetDefaultValues()
		{

			// Refreshes Log from the case view and builds the items again. SetInitialActivities
			// appends to DraggableItemList and does not clear it.
			if (this.CaseView != null)
			{
				this.Log = this.CaseView.Log;
			}
			this.SetInitialActivities();

		}
		private void SetInitialActivities()
		{
			if (this.CaseView == null)
				return;

			// When the case view returns no activity list, the method returns early:
			// ActivityDictionary stays unset and no item is selected.
			var activities = this.CaseView.GetAllActivities(false)?.ToList();
			if (activities == null)
				return;

			// Palette colors are given out in a cycle by index modulo palette length. With 10
			// colors, for example, the activity at index 11 gets palette color 1.
			var colorCount = ColorHelper.VisuallyDistinctColors.Length;
			this.ActivityDictionary = new Dictionary<string, Color>();

			for (int index = 0; index < activities.Count; index++)
			{
				var activity = activities[index];
				var colorIndex = index % colorCount;
				var color = ColorTranslator.FromHtml(ColorHelper.VisuallyDistinctColors[colorIndex]);

				// Check if activity info exists and use its color
				var existingInfo = this.ActivityInfoList.FindInfo(activity);
				// A color already stored for the activity overrides the palette color. The stored
				// string is parsed as an HTML color, such as "#FF0000".
				if (existingInfo != null && existingInfo.Color != null)
				{
					color = ColorTranslator.FromHtml(existingInfo.Color);
				}

				// Assigning by indexer means a repeated activity name replaces the earlier entry
				// instead of throwing.
				this.ActivityDictionary[activity] = color;

				// Add draggable item for each activity
				var draggableItem = new DraggableItem<SuperActivityInfo>(new SuperActivityInfo
				{
					ActivityName = activity,
					Color = ColorTranslator.ToHtml(color)
				});
				// Every stored field except ActivityName and Color is copied, so the save later
				// writes these values unchanged unless the user edits them.
				if (existingInfo != null)
				{
					draggableItem.ActivityInfo.DisplayName = existingInfo.DisplayName;
					draggableItem.ActivityInfo.Description = existingInfo.Description;
					draggableItem.ActivityInfo.EstimatedCost = existingInfo.EstimatedCost;
					draggableItem.ActivityInfo.EstimatedTime = existingInfo.EstimatedTime;
					draggableItem.ActivityInfo.IsDerived = existingInfo.IsDerived;
					draggableItem.ActivityInfo.ExpectedOrder = existingInfo.ExpectedOrder;
					draggableItem.ActivityInfo.ConformanceIssueSeverity = existingInfo.ConformanceIssueSeverity;
					draggableItem.ActivityInfo.ConformanceSource = existingInfo.ConformanceSource;
				}
				this.DraggableItemList.Add(draggableItem);
			}

			// Selects the first activity so the details panel has content when the dialog first
			// opens.
			if (this.DraggableItemList?.Any() == true)
			{
				this.SelectedItem = this.DraggableItemList.First();
			}
		}
		/// <summary>
		/// Saves all items. Creating is set first and the method yields for one millisecond, so the
		/// buttons can render as loading before the slower save and pipeline run begin.
		/// </summary>
		private async Task HandleOnSubmit()
		{
			this.Creating = true;
			await Task.Delay(1);
			await this.InvokeAsync(this.StateHasChanged);

			try
			{
				// First, add new activity infos to the ActivityInfoList
				var activitiesForEnrichment = new List<SuperActivityInfo>();

				// A null list is treated as empty. Only the enrichment save below depends on the
				// item count.
				foreach (var item in this.DraggableItemList ?? Enumerable.Empty<DraggableItem<SuperActivityInfo>>())
				{
					var activityName = item.ActivityInfo.ActivityName;

					// Add to ActivityInfoList if not already present
					if (this.ActivityInfoList?.FindInfo(activityName) == null)
					{
						this.ActivityInfoList?.AddInfo(item.ActivityInfo);
					}

					// Every item goes to the enrichment block, whether or not it was already in
					// ActivityInfoList.
					activitiesForEnrichment.Add(item.ActivityInfo);
				}

				// Save to EnrichmentBlock if notebook is available
				if (activitiesForEnrichment.Count > 0 && this.EngineSettingsNotebook != null)
				{
					await this.SaveToEnrichmentBlockAsync(activitiesForEnrichment);
				}
				// OnCreate and then OnClose are raised only when saving did not throw. On an
				// exception the dialog stays open and shows the error message instead.
				await this.OnCreate.InvokeAsync(EventCallback.Empty);
				await this.OnClose.InvokeAsync();
			}
			catch (Exception ex)
			{
				this.Logger.LogError(ex, "Error saving activity info in onboarding wizard");
				this.MessageService.ShowError("Error saving: " + ex.Message);
			}
			finally
			{
				// Runs on success and on failure, so the buttons always leave the loading state.
				this.Creating = false;
				await Task.Delay(1);
				await this.InvokeAsync(this.StateHasChanged);
			}
		}

		/// <summary>
		/// Saves the activity info entries to the enrichment block and executes the enrichment.
		/// </summary>
		/// <param name="activities">The activity info entries to save.</param>
		private async Task SaveToEnrichmentBlockAsync(List<SuperActivityInfo> activities)
		{
			// Logs a warning and returns when there is nothing to save or nowhere to save it. This
			// repeats part of the caller's check.
			if (this.Enrichment == null || this.EngineSettingsNotebook == null || activities.Count == 0)
			{
				this.Logger.LogWarning("ActivityInfoWizard (Onboarding): No enrichment/notebook available or no activities to save");
				return;
			}

			// Convert SuperActivityInfo to ActivityInfoEntry
			var activityEntries = activities.Select((SuperActivityInfo info) =>
			{
				var entry = new ActivityInfoEntry
				{
					ActivityName = info.ActivityName,
					Color = info.Color,
					DisplayName = info.DisplayName,
					Description = info.Description,
					EstimatedCost = info.EstimatedCost,
					EstimatedTimeTicks = info.EstimatedTime?.Ticks,
					IsDerived = info.IsDerived,
					ExpectedOrder = info.ExpectedOrder,
					ConformanceIssueSeverity = (int?)info.ConformanceIssueSeverity,
					ConformanceSource = (int?)info.ConformanceSource
				};
				return entry;
			}).ToList();

			// Find existing OperatorSetActivityInformation block in notebook
			var existingBlock = this.EngineSettingsNotebook.Blocks?.FirstOrDefault((EnrichmentBlock b) => b.Operator is OperatorSetActivityInformation);

			// Merge by name: for each new entry, the first old entry with the same ActivityName is
			// removed and the new one is appended. Given old [A, B] and saving [A], the result is
			// [B, A]. Old entries with names not being saved are kept.
			if (existingBlock?.Operator is OperatorSetActivityInformation activityInfoOperator)
			{
				// Update existing block - merge entries
				foreach (var entry in activityEntries)
				{
					var existingEntry = activityInfoOperator.Entries.FirstOrDefault(e => e.ActivityName == entry.ActivityName);
					if (existingEntry != null)
					{
						activityInfoOperator.Entries.Remove(existingEntry);
					}
					activityInfoOperator.Entries.Add(entry);
				}
			}
			else
			{
				// Create new block
				var newOperator = new OperatorSetActivityInformation
				{
					Entries = activityEntries
				};

				// With no existing block, a new one titled "Activity Information" holding all the
				// entries is added at the end of the notebook.
				var newBlock = new EnrichmentBlock(newOperator)
				{
					Title = "Activity Information",
					DateCreated = DateTime.UtcNow
				};
				this.EngineSettingsNotebook.AddLast(newBlock);
			}

			// Save the notebook
			this.ApplicationState.SaveDatasetNotebook(this.EngineSettingsNotebook);

			// Execute the enrichment pipeline
			await this.ExecuteEnrichmentAsync();

			// Reached only after the notebook save and the pipeline run, so the count logged is
			// the number of entries just written.
			this.Logger.LogInformation("ActivityInfoWizard (Onboarding): Saved {Count} activity infos to enrichment block", activityEntries.Count);
		}

		/// <summary>
		/// Executes the enrichment pipeline after saving activity info changes.
		/// </summary>
		private async Task ExecuteEnrichmentAsync()
		{
			// Without an enrichment or a dataset id there is nothing to run or reload.
			if (this.Enrichment == null || this.DatasetId == Guid.Empty)
			{
				return;
			}

			// The pipeline is found by enrichment id. When none is found, the method warns and
			// returns without reloading the cache.
			var pipeline = this.DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(this.Enrichment.EnrichmentId);
			if (pipeline == null)
			{
				this.Logger.LogWarning("ActivityInfoWizard (Onboarding): No pipeline found for enrichment {EnrichmentId}", this.Enrichment.EnrichmentId);
				return;
			}

			// Queues an execution tagged with the current user and machine name. Its ExecutionId
			// is what RunPipeLine runs.
			var pipelineExecution = this.DbService.Database.DatasetPipelineQueue.AddPipelineToQueue(pipeline.DatasetPipelineId, this.ApplicationState.GetCurrentUserId(), Environment.MachineName);

			var runResult = await DatasetPipelineHelper.RunPipeLine(this.DbService.Database, pipeline.DatasetPipelineId, pipelineExecution.ExecutionId);

			// A failed run is only logged. The cache is still reloaded and HandleOnSubmit still
			// treats the save as successful.
			if (!runResult.Success)
			{
				this.Logger.LogWarning("ActivityInfoWizard (Onboarding): Pipeline execution completed with error: {Error}", runResult.ErrorMessage);
			}

			// Reload the dataset in cache to reflect the enrichment changes
			var userId = this.ApplicationState.GetCurrentUserId();
			var roleName = this.ApplicationState.GetCurrentRoleName();
			// Reloads the dataset for the current user and role so that cached views pick up what
			// the pipeline produced.
			await ValdetorCache.ReloadDataset(userId, roleName, this.DatasetId);
			this.Logger.LogDebug("ActivityInfoWizard (Onboarding): Reloaded dataset {DatasetId} in cache", this.DatasetId);
		}

		private async Task HandleOnItemSelected(DraggableItem<SuperActivityInfo> item)
		{
			try
			{
				// Changing the selection and then re-rendering moves the highlight and swaps the
				// details panel to this item.
				this.SelectedItem = item;
				await Task.Delay(1);
				await this.InvokeAsync(this.StateHasChanged);
			}
			catch (Exception ex)
			{
				this.Logger.LogError(ex, "Error in {Class}::{Method}", "ActivityInfoWizard", "HandleOnItemSelected");
				this.MessageService.ShowError(ex.Message);
			}
		}


		/// <summary>
		/// Like the other field handlers, it ignores a null event or value and writes the value's
		/// string form, so a non-string value is stored as its text. Exceptions are logged and
		/// shown to the user.
		/// </summary>
		private void HandleOnActivityNameChanged(SuperActivityInfo activityObject, ChangeEventArgs? args)
		{
			try
			{
				if (args != null && args.Value != null)
				{
					// ActivityName is the key that HandleOnSubmit and the block merge match on, so
					// renaming makes the item count as a different activity.
					activityObject.ActivityName = $"{args.Value}";
				}
			}
			catch (Exception ex)
			{
				this.Logger.LogError(ex, "Error in {Class}::{Method}", "ActivityInfoWizard", "HandleOnActivityNameChanged");
				this.MessageService.ShowError(ex.Message);
			}
		}

		private void HandleOnDisplayNameChanged(SuperActivityInfo activityObject, ChangeEventArgs? args)
		{
			try
			{
				if (args != null && args.Value != null)
				{
					// Updates only the wrapper's copy. The value is written out when the user
					// saves.
					activityObject.DisplayName = $"{args.Value}";
				}
			}
			catch (Exception ex)
			{
				this.Logger.LogError(ex, "Error in {Class}::{Method}", "ActivityInfoWizard", "HandleOnDisplayNameChanged");
				this.MessageService.ShowError(ex.Message);
			}
		}

		private void HandleOnDescriptionChanged(SuperActivityInfo activityObject, ChangeEventArgs? args)
		{
			try
			{
				if (args != null && args.Value != null)
				{
					// Called from the details panel's description input with the item that is
					// selected when the change fires.
					activityObject.Description = $"{args.Value}";
				}
			}
			catch (Exception ex)
			{
				this.Logger.LogError(ex, "Error in {Class}::{Method}", "ActivityInfoWizard", "HandleOnDescriptionChanged");
				this.MessageService.ShowError(ex.Message);
			}
		}

		private void HandleOnColorChanged(SuperActivityInfo activityObject, ChangeEventArgs? args)
		{
			try
			{
				if (args != null && args.Value != null)
				{
					// Stores the string the color input sends. The list swatch shows it after the
					// next render.
					activityObject.Color = $"{args.Value}";
				}
			}
			catch (Exception ex)
			{
				this.Logger.LogError(ex, "Error in {Class}::{Method}", "ActivityInfoWizard", "HandleOnColorChanged");
				this.MessageService.ShowError(ex.Message);
			}
		}

		private bool IsSelectedActivity(DraggableItem<SuperActivityInfo> item)
		{
			// Compares by the wrapper's Guid rather than by reference. Each wrapper gets a new
			// Guid, so at most one row matches.
			return this.SelectedItem != null && item != null && this.SelectedItem.Id == item.Id;
		}

		private async Task HandleOnClose()
		{
			// Closes without saving: nothing is added to ActivityInfoList or the notebook, and
			// edits made on the item copies are not written anywhere.
			await this.OnClose.InvokeAsync();
		}

		/// <summary>
		/// Builds the dialog with its header, body and footer.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The dialog is always shown at 80% by 90%. Closing it from its own control goes
			// through HandleOnClose, the same as the Cancel button.
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "Width", "80%");
			builder.AddComponentParameter(2, "Height", "90%");
			builder.AddComponentParameter(3, "IsDialogShown", true);
			builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, this.HandleOnClose));
			// Header, body and footer are passed as RenderFragments, so each is rebuilt from the
			// current component state whenever the dialog renders.
			builder.AddComponentParameter(5, "Header", new RenderFragment(this.RenderHeader));
			builder.AddComponentParameter(6, "Body", new RenderFragment(this.RenderBody));
			builder.AddComponentParameter(7, "Footer", new RenderFragment(this.RenderFooter));
			builder.CloseComponent();
		}

		private void RenderHeader(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-pt-4 tw-font-Poppins tw-font-semibold tw-text-xl");
			// The title comes from the shared resource localizer by key.
			builder.AddContent(2, this.L["Wizard.ActivityInfo.Title"].Value);
			builder.CloseElement();
		}

		private void RenderBody(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-space-x-4 tw-h-full");

			// Activity list
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "tw-h-full tw-flex tw-flex-col tw-w-1/4 tw-space-y-2");
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "tw-flex tw-items-end tw-justify-start");
			builder.OpenElement(6, "span");
			builder.AddAttribute(7, "class", "tw-text-lg");
			builder.AddContent(8, this.L["Wizard.ActivityInfo.Activities"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "tw-w-full tw-flex-1 tw-overflow-y-auto tw-divide-y");
			// Relies on OnInitialized having created the list.
			foreach (var item in this.DraggableItemList!)
			{
				builder.OpenElement(11, "div");
				// The selected row gets a lighter background on top of the hover style that every
				// row has.
				builder.AddAttribute(12, "class", "tw-px-2 tw-py-4 tw-flex tw-items-center tw-justify-between hover:tw-bg-containerwrapper hover:tw-bg-opacity-50 " + (this.IsSelectedActivity(item) ? "tw-bg-containerwrapper tw-bg-opacity-30" : ""));
				// The lambda captures this iteration's item, so each row selects its own activity.
				builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.HandleOnItemSelected(item)));
				// Each row gets a DOM id and a data-id built from the wrapper's Guid, which stays
				// the same across re-renders.
				builder.AddAttribute(14, "id", $"row-{item.Id}");
				builder.AddAttribute(15, "data-id", item.Id);

				builder.OpenElement(16, "div");
				builder.AddAttribute(17, "class", "tw-flex-1 tw-flex tw-items-center tw-space-x-2 tw-cursor-pointer");
				builder.OpenElement(18, "div");
				builder.AddAttribute(19, "class", "tw-w-8 tw-p-1 tw-h-10");
				builder.AddAttribute(20, "draggable", "false");
				builder.CloseElement();
				builder.OpenElement(21, "div");
				builder.AddAttribute(22, "class", "tw-flex-1 tw-overflow-hidden");
				builder.OpenElement(23, "p");
				builder.AddAttribute(24, "class", "tw-truncate tw-text-secondary tw-font-medium tw-text-base");
				builder.AddContent(25, item.ActivityInfo.ActivityName);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				// A disabled color input used only as a swatch, showing the item's current color.
				builder.OpenElement(26, "input");
				builder.AddAttribute(27, "type", "color");
				builder.AddAttribute(28, "disabled", true);
				builder.AddAttribute(29, "value", item.ActivityInfo.Color);
				builder.AddAttribute(30, "class", "tw-w-6 tw-h-6");
				builder.CloseElement();

				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			// Details of the selected activity
			if (this.SelectedItem != null)
			{
				// The details panel is rendered only when an item is selected. With no activities,
				// only the empty list is shown.
				builder.OpenElement(31, "div");
				builder.AddAttribute(32, "class", "tw-flex tw-flex-col tw-flex-1 tw-h-full tw-pt-8");

				builder.OpenElement(33, "div");
				builder.OpenElement(34, "label");
				builder.AddAttribute(35, "for", "description");
				builder.AddContent(36, this.L["Label.Description"].Value);
				builder.CloseElement();
				builder.OpenElement(37, "input");
				builder.AddAttribute(38, "type", "text");
				builder.AddAttribute(39, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
				// The value is rendered from the model, and the onchange handler writes edits back
				// to it.
				builder.AddAttribute(40, "value", this.SelectedItem.ActivityInfo.Description);
				// SelectedItem is read when the event fires, not when the row was rendered.
				builder.AddAttribute(41, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => this.HandleOnDescriptionChanged(this.SelectedItem!.ActivityInfo, args)));
				builder.AddAttribute(42, "id", "description");
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(43, "div");
				builder.AddAttribute(44, "class", "tw-flex tw-space-x-2 tw-w-full");
				builder.OpenElement(45, "div");
				builder.AddAttribute(46, "class", "form-group tw-w-1/2");
				builder.OpenElement(47, "label");
				builder.AddAttribute(48, "for", "color");
				builder.AddContent(49, this.L["Wizard.ActivityInfo.ActivityColor"].Value);
				builder.CloseElement();
				builder.OpenElement(50, "input");
				builder.AddAttribute(51, "type", "color");
				builder.AddAttribute(52, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
				// The color picker starts from the item's HTML color string, which
				// SetInitialActivities set through ColorTranslator.ToHtml.
				builder.AddAttribute(53, "value", this.SelectedItem.ActivityInfo.Color);
				builder.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => this.HandleOnColorChanged(this.SelectedItem!.ActivityInfo, args)));
				builder.AddAttribute(55, "id", "color");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				builder.CloseElement();
			}

			builder.CloseElement();
		}

		private void RenderFooter(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");

			// Cancel calls HandleOnClose. Both buttons receive the Creating flag as Loading while
			// a save runs.
			builder.OpenComponent<SuperButton>(2);
			builder.AddComponentParameter(3, "ButtonType", ButtonType.Secondary);
			builder.AddComponentParameter(4, "Loading", this.Creating);
			builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.HandleOnClose));
			builder.AddComponentParameter(6, "ChildContent", new RenderFragment(content => content.AddContent(0, this.L["Action.Cancel"].Value)));
			builder.CloseComponent();

			builder.OpenComponent<SuperButton>(7);
			builder.AddComponentParameter(8, "ButtonType", ButtonType.Primary);
			builder.AddComponentParameter(9, "Loading", this.Creating);
			// Save starts HandleOnSubmit, which closes the dialog through OnClose only when it
			// succeeds.
			builder.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.HandleOnSubmit));
			builder.AddComponentParameter(11, "ChildContent", new RenderFragment(content => content.AddContent(0, this.L["Action.Save"].Value)));
			builder.CloseComponent();

			builder.CloseElement();
		}

		/// <summary>
		/// Wraps an item shown in the activity list with a unique id.
		/// </summary>
		public class DraggableItem<T>
		{
			/// <summary>
			/// Gets or sets Id.
			/// </summary>
			public Guid Id { get; set; }
			/// <summary>
			/// Gets or sets Activity info.
			/// </summary>
			public T ActivityInfo { get; set; }

			/// <summary>
			/// Initializes a new instance of the <see cref="DraggableItem{T}"/> class.
			/// </summary>
			public DraggableItem(T itemObject)
			{
				// Gives each wrapper a new identity, which row ids and selection checks rely on,
				// independent of the wrapped value.
				this.Id = Guid.NewGuid();
				this.ActivityInfo = itemObject;
			}
		}
	}
}
