/*
 * Renders a process-follows calculator block's output as a process map, either inside a notebook
 * or on a dashboard. Initialization subscribes to UpdateBlockEvent on the session bus and hooks
 * the block's ExecutedEvent. Those paths reach RefreshProcessMap, directly or through SetData,
 * which reloads the calculator, the output case view and the display settings. RefreshProcessMap
 * briefly sets RefreshMap so the map component is dropped and rebuilt. Display settings are held
 * in one CalculatorProcessFollowsDisplaySettings object, serialised to JSON into
 * ExistingBlock.DisplaySettings when the map reports changes. Filters chosen on the map are
 * inserted into or removed from the notebook, which is then saved and asked to execute; Dispose
 * undoes the subscription and the event hook.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.Shared.Events;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.Process.ProcessFollows
{
	/// <summary>
	/// Implements ICalculatorDashboardPanel through the methods in the dashboard region, which
	/// expose the current settings as JSON or as a map settings object.
	/// </summary>
	public class CalculatorProcessFollowsDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
	{
		[Inject]
		public ILogger<CalculatorProcessFollowsDisplay> Log { get; set; }

		/// <summary>
		/// Replaced only when the block's output is a DirectFollowProcessOutput; while it is null
		/// BuildRenderTree emits nothing.
		/// </summary>
		public SuperCaseView CaseView { get; set; }

		/// <summary>
		/// Set to true by OpenProcessDiagram; nothing in this class sets it back to false.
		/// </summary>
		public bool ShowProcessDialogVisiblity { get; set; }

		/// <summary>
		/// Starts as an empty settings object in OnInitializedAsync, so handlers that check for
		/// null still run before SetData has loaded anything; later replaced wholesale by
		/// SetDisplaySettings or SetDefaultDisplaySettings.
		/// </summary>
		private CalculatorProcessFollowsDisplaySettings DisplaySettings { get; set; }

		/// <summary>
		/// While true, BuildRenderTree renders nothing, which removes the map component from the
		/// tree for one render.
		/// </summary>
		public bool RefreshMap { get; private set; } = false;

		/// <summary>
		/// Holds the bus subscription ids so Dispose can unsubscribe each one.
		/// </summary>
		public List<Guid> Subscriptions { get; private set; }

		/// <summary>
		/// Null when the block's calculator is not a CalculatorProcessFollows, in which case
		/// UseLegacyMap and DefaultTopVariantCount keep their current values.
		/// </summary>
		public CalculatorProcessFollows ProcessFollowsCalculator { get; private set; }

		/// <summary>
		/// Flag to indicate whether the calculator is using the legacy valdetor map or the new AM charts process map
		/// </summary>
		public bool UseLegacyMap { get; set; } = false;

		/// <summary>
		/// Gets or sets the top variant selection count extracted from the calculator
		/// </summary>
		public int DefaultTopVariantCount { get; set; } = 5;

		/// <summary>
		/// Subtitle string to display below the "Variants:" label when in variant selection mode
		/// </summary>
		public string VariantModeSubtitle { get; private set; } = null;

		/// <summary>
		/// Only captured by the notebook branch of BuildRenderTree, so on the dashboard it stays
		/// null.
		/// </summary>
		public ValdetorProcessMap ValdetorProcessMapRef { get; set; }

		protected override async Task OnInitializedAsync()
		{
			DisplaySettings = new CalculatorProcessFollowsDisplaySettings();
			// The handler ignores the event payload, so every UpdateBlockEvent on the session bus
			// rebuilds this map, whichever block it concerns.
			Subscriptions = new List<Guid>
			{
				SessionBus.Subscribe<UpdateBlockEvent>(async x =>
				{
					await RefreshProcessMap();
				})
			};
			try
			{
				// Without a block no data is loaded, CaseView stays null and the component renders
				// nothing.
				if (ExistingBlock != null)
				{
					// Removed again in Dispose; each later execution of the block reloads the data
					// through OnBlockExecuted.
					ExistingBlock.ExecutedEvent += OnBlockExecuted;
					await SetData();
				}
			}
			catch (Exception ex)
			{
				RaiseException(exception: ex);
			}
		}

		/// <summary>
		/// Declared async void to match the event's signature; SetData catches its own exceptions,
		/// so none escape here.
		/// </summary>
		private async void OnBlockExecuted(BaseBlock block)
		{
			await SetData();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// Rebuilds the map once after the first render, so the map is built again now that the
			// component has rendered.
			if (firstRender)
			{
				await RefreshProcessMap();
			}
		}

		/// <summary>
		/// Two renders in a row: the first, with RefreshMap true, removes the ValdetorProcessMap,
		/// and the second adds it back, so the map is rebuilt from scratch rather than just
		/// receiving new parameters. The one-millisecond delays yield so each render can run before
		/// the flag flips.
		/// </summary>
		public async Task RefreshProcessMap()
		{
				RefreshMap = true;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				RefreshMap = false;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
		}


		private void HandleOnBeforeTakeAction()
		{
			// Publishes Guid.Empty as the investigation id when InvestigationId is null.
			SessionBus.Publish(new CreateAnalysisTakeActionEvent() { InvestigationId = InvestigationId ?? Guid.Empty });
		}

		private void HandleAddFilter( FilterBlock filter )
		{
			if ( ExistingBlock?.Notebook != null )
			{
				ExistingBlock?.Notebook.AddBlock(filter, true);
			}
		}

		/// <summary>
		/// Receives the label type and event attribute chosen on the map and copies them into
		/// DisplaySettings.
		/// </summary>
		private void HandleOnDisplayChanged((string labelType, string eventAttribute) settings)
		{
			try
			{
				if (DisplaySettings != null)
				{
					DisplaySettings.LabelDisplayType = settings.labelType;
					DisplaySettings.EventAttribute = settings.eventAttribute;

					var serializeSettings = JsonSerializer.Serialize(DisplaySettings);
					// Writes and publishes only when nothing is stored yet or the new JSON differs
					// from what is stored, so repeating the same choice publishes nothing.
					if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) || ( ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(serializeSettings) ) )
					{
						ExistingBlock.DisplaySettings = serializeSettings;
						PublishDisplaySettings();
					}
				}
			}
			catch (Exception ex)
			{
				RaiseException(exception: ex );
			}
		}

		private async Task HandleValdetorMapSettingsChanged(ValdetorProcessMapSettings settings)
		{
			try
			{
				// On the dashboard map changes are ignored, so dashboard-only overrides such as
				// HideControls never get written back to the block.
				if (DisplaySettings != null && !IsDisplayingOnDashboard)
				{
					DisplaySettings.ProcessMapSettings.HideControls = false;
					DisplaySettings.ProcessMapSettings = settings;
					var serializeSettings = JsonSerializer.Serialize(DisplaySettings);
					if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) || (ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(serializeSettings)))
					{
						ExistingBlock.DisplaySettings = serializeSettings;
						PublishDisplaySettings();
					}
				}
			}
			catch (Exception ex)
			{
				RaiseException(exception: ex, file: nameof(CalculatorProcessFollowsDisplay), method: nameof(HandleValdetorMapSettingsChanged));
			}
		}

		private void OpenProcessDiagram()
		{
			ShowProcessDialogVisiblity = true;
		}

		/// <summary>
		/// Loads everything the render needs from ExistingBlock: calculator flags, display settings
		/// and the case view, then rebuilds the map; any exception is logged and raised instead of
		/// thrown.
		/// </summary>
		public async Task SetData()
		{
			try
			{
				Log?.LogInformation("SetData: Starting. ExistingBlock is {BlockStatus}, HasExecuted: {HasExecuted}",
					ExistingBlock == null ? "null" : "valid", ExistingBlock?.HasExecuted ?? false);

				var calculatorBlock = ExistingBlock as CalculatorBlock;
				ProcessFollowsCalculator = calculatorBlock.Calculator as CalculatorProcessFollows;
				if (ProcessFollowsCalculator != null)
				{
					UseLegacyMap = ProcessFollowsCalculator.IsLegacyMap;
					// Extract the default top variant count from the calculator for variant selection default mode
					DefaultTopVariantCount = ProcessFollowsCalculator.DefaultTopNVariants;
				}

				// The dashboard takes its settings from FullCalculatorSelector.JsonText rather
				// than from the block's stored settings.
				if (IsDisplayingOnDashboard)
				{
					SetDisplaySettings(FullCalculatorSelector.JsonText);
				}
				else
				{
					SetDisplaySettings(ExistingBlock.DisplaySettings);
				}

				var output = calculatorBlock.OutputData as DirectFollowProcessOutput;
				Log?.LogInformation("SetData: OutputData is {OutputStatus}, CaseView is {CaseViewStatus}",
					output == null ? "null" : "valid",
					output?.CaseView != null ? $"valid with {output.CaseView?.Rows?.Count ?? 0} rows" : "null");

				// A missing output keeps the previous CaseView, so a block whose output is not a
				// DirectFollowProcessOutput shows its last map, or nothing if none was ever
				// loaded.
				if (output != null)
				{
					CaseView = output.CaseView;
				}
				await RefreshProcessMap();
			}
			catch (Exception ex)
			{
				Log?.LogError(ex, "SetData: Exception occurred");
				RaiseException(exception: ex);
			}
		}

		/// <summary>
		/// Three cases: empty JSON gives defaults; in the notebook, settings without map settings
		/// get a map with no variant panel and no sliders; on the dashboard, controls are always
		/// hidden. For example, saved map settings with HideControls false and ShowVariantPanel
		/// true display on the dashboard as true and false.
		/// </summary>
		private void SetDisplaySettings(string jsonSettings)
		{
			try
			{
				if (String.IsNullOrEmpty(jsonSettings))
				{
					SetDefaultDisplaySettings();
				}
				else if (!IsDisplayingOnDashboard)
				{
					DisplaySettings = JsonSerializer.Deserialize<CalculatorProcessFollowsDisplaySettings>(jsonSettings);
					if (DisplaySettings?.ProcessMapSettings == null)
					{
						DisplaySettings.ProcessMapSettings = new ValdetorProcessMapSettings
						{
							ShowVariantPanel = false,
							UseSliders = false,
						};
					}
				}
				else
				{
					DisplaySettings = JsonSerializer.Deserialize<CalculatorProcessFollowsDisplaySettings>(jsonSettings);
					if (DisplaySettings?.ProcessMapSettings == null)
					{
						DisplaySettings.ProcessMapSettings = new ValdetorProcessMapSettings
						{
							HideControls = true,
							ShowVariantPanel = true,
							UseSliders = false,
						};
					}
					else
					{
						DisplaySettings.ProcessMapSettings.HideControls = true;
						DisplaySettings.ProcessMapSettings.ShowVariantPanel = false;
					}
				}
			}
			catch (Exception ex)
			{
				RaiseException(exception: ex);
			}
		}

		/// <summary>
		/// The two default sets differ only in HideControls, which is true on the dashboard and
		/// false in the notebook; both count-labelled with an empty event attribute.
		/// </summary>
		private void SetDefaultDisplaySettings()
		{
			if (IsDisplayingOnDashboard)
			{
				DisplaySettings = new CalculatorProcessFollowsDisplaySettings
				{
					LabelDisplayType = "Count",
					EventAttribute = "",
					ProcessMapSettings = new ValdetorProcessMapSettings()
					{
						HideControls = true,
						ShowVariantPanel = true,
						UseSliders = false,
					}
				};
				return;
			};
			DisplaySettings = new CalculatorProcessFollowsDisplaySettings
			{
				LabelDisplayType = "Count",
				EventAttribute = "",
				ProcessMapSettings = new ValdetorProcessMapSettings()
				{
					ShowVariantPanel = true,
					HideControls = false,
					UseSliders = false,
				}
			};
		}

		/// <summary>
		/// Export and dashboard views fill their container; the notebook view uses a fixed 700px
		/// height.
		/// </summary>
		private string GetMapHeight()
		{
			if (IsExportMode)
			{
				return "100%";
			}
			if (IsDisplayingOnDashboard)
			{
				return "100%";
			}
			return "700px";
		}

		/// <summary>
		/// Unlike the change handlers, this writes and publishes even when the JSON has not
		/// changed.
		/// </summary>
		private void UpdateDisplaySettings()
		{
			try
			{
				var serializeSettings = JsonSerializer.Serialize(DisplaySettings);
				ExistingBlock.DisplaySettings = serializeSettings;
				PublishDisplaySettings();
			}
			catch (Exception ex)
			{
				RaiseException(exception: ex);
			}
		}

		#region Dashboard Display Properties and Methods
		/// <summary>
		/// Offers no alternative display types, so the list is always empty.
		/// </summary>
		public List<string> GetDashboardPanelDisplayTypes()
		{
			return new List<string> { };
		}

		public string GetCurrentDisplayType()
		{
			return DisplaySettings.ProcessMapType ?? "";
		}

		/// <summary>
		/// Returns null when there are no settings; otherwise the serialised settings, possibly
		/// with the explicit variant selection removed first.
		/// </summary>
		public string GetCurrentDisplaySettings()
		{
			if (DisplaySettings != null)
			{
                if (ValdetorProcessMapRef is not null)
                {
                    // In default mode the variant panel picks the top variants itself, so any
                    // explicit selection is removed from DisplaySettings before it is serialised.
                    // ValdetorProcessMapRef is only captured by the notebook map, so this never
                    // applies on the dashboard.
                    if (ValdetorProcessMapRef?.ValdetorProcessMapVariantSelectionPanelRef != null && ValdetorProcessMapRef.ValdetorProcessMapVariantSelectionPanelRef.DefaultMode)
                    {
                        if (DisplaySettings?.ProcessMapSettings?.SelectedVariants is not null)
                        {
                            DisplaySettings.ProcessMapSettings.SelectedVariants = null;
                        }
                    }
                }      
				string jsonSettings = null;
				jsonSettings = JsonSerializer.Serialize(DisplaySettings);
				return jsonSettings;
			}
			return null;
		}

		/// <summary>
		/// Gets the current ValdetorProcessMapSettings for the legacy Caller.
		/// </summary>
		/// <returns></returns>
		public ValdetorProcessMapSettings GetDashboardMapSettings()
		{
			// The with expression returns a copy with HideControls forced on, leaving the stored
			// settings unchanged.
			if (DisplaySettings?.ProcessMapSettings is not null)
			{
				return DisplaySettings.ProcessMapSettings with { HideControls = true };
			}
			return new ValdetorProcessMapSettings() { HideControls = true };
		}
		#endregion

		/// <summary>
		/// Handles adds a process filter from the process map filter component.
		/// </summary>
		/// <param name="filterBlock"></param>
		public async Task HandleAddProcessMapFilter(FilterBlock filterBlock)
		{
			if ( ExistingBlock?.Notebook != null )
			{
				// Clear selected variants when adding a filter (SSP and others can remove variants)
				if (DisplaySettings?.ProcessMapSettings is not null)
				{
					DisplaySettings.ProcessMapSettings.SelectedVariants = null;
					var jsonSettings = JsonSerializer.Serialize(DisplaySettings);
					ExistingBlock.DisplaySettings = jsonSettings;
				}

				ExistingBlock?.Notebook.InsertBlockBefore(filterBlock, ExistingBlock, false);
				SessionBus?.Publish(new SaveNotebookEvent() { NotebookId = ExistingBlock.Notebook.NotebookId });
				ExistingBlock?.Notebook?.ExecuteNeeded();
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Handles removal of a process filter from the process map filter component.
		/// </summary>
		/// <param name="filterBlock"></param>
		public async Task HandleRemoveProcessMapFilter(FilterBlock filterBlock)
		{
			if ( ExistingBlock?.Notebook != null )
			{
				// Clear selected variants when removing a filter (SSP and others can remove variants)
				if (DisplaySettings?.ProcessMapSettings is not null)
				{
					DisplaySettings.ProcessMapSettings.SelectedVariants = null;
					var jsonSettings = JsonSerializer.Serialize(DisplaySettings);
					ExistingBlock.DisplaySettings = jsonSettings;
				}

				ExistingBlock?.Notebook.RemoveBlock(filterBlock, false);
				SessionBus?.Publish(new SaveNotebookEvent() { NotebookId = ExistingBlock.Notebook.NotebookId });
				ExistingBlock?.Notebook?.ExecuteNeeded();
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Updates the subtitle displayed when in variant selection mode
		/// </summary>
		/// <param name="message">The subtitle message to display, null to clear</param>
		public async Task UpdateVariantModeUI(string message)
		{
			VariantModeSubtitle = message;
			await InvokeAsync(StateHasChanged);
		}

		#region Build the UI

		/// <summary>
		/// Unsubscribes only when SessionBus is set, then detaches the execution handler so the
		/// block no longer calls into a disposed component.
		/// </summary>
		public void Dispose()
		{
			if (SessionBus != null)
			{
				Subscriptions.ForEach(x =>
				{
					SessionBus.Unsubscribe(x);
				});
			}
			if (ExistingBlock != null)
				ExistingBlock.ExecutedEvent -= OnBlockExecuted;
		}

		/// <summary>
		/// Nothing is emitted until a block and a case view exist and no refresh is in progress.
		/// The notebook and dashboard branches use different sequence numbers, so switching branch
		/// creates a new map component.
		/// </summary>
		protected override void BuildRenderTree( Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder )
		{
			if (ExistingBlock != null && CaseView != null && !RefreshMap)
			{
				// The block description appears only in the interactive notebook view, not on the
				// dashboard or in export.
				if (!IsDisplayingOnDashboard && !IsExportMode)
				{
					__builder.OpenComponent<valdetor.BlockViews.BlockDescription>(0);
					__builder.AddComponentParameter(1, "Description", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>( (string)ExistingBlock.Description));
					__builder.CloseComponent();
				}
				__builder.OpenElement(2, "div");
				__builder.AddAttribute(3, "class", "tw-w-full tw-flex tw-flex-col tw-p-4");
				__builder.AddAttribute(4, "style", "height: " + ( GetMapHeight() ) + ";");

				if (!string.IsNullOrEmpty(VariantModeSubtitle))
				{
					__builder.OpenElement(5, "div");
					__builder.AddAttribute(6, "class", "tw-text-xs tw-font-Poppins tw-text-secondary tw-font-medium tw-pb-2");
					__builder.AddContent(7, VariantModeSubtitle);
					__builder.CloseElement();
				}

				__builder.OpenElement(8, "div");
				// The container id includes the BlockId, so each block's map has its own element
				// id.
				__builder.AddAttribute(9, "id", $"block-display-{ExistingBlock.BlockId}");
				__builder.AddAttribute(10, "class", "tw-w-full tw-flex tw-flex-1 tw-items-center tw-space-y-4 tw-justify-center");
				if (!IsDisplayingOnDashboard)
				{
					// The notebook map receives filter callbacks, the top-variant count and a
					// captured reference; the dashboard map receives the subtitle callback
					// instead.
					__builder.OpenComponent<valdetor.BlockViews.CommonViews.Process.ValdetorProcessMap>(11);
					__builder.AddComponentParameter(12, "InputCaseView", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<valdetor.Engine.Model.Super.SuperCaseView>((valdetor.Engine.Model.Super.SuperCaseView)CaseView));
					__builder.AddComponentParameter(13, "DebugMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((bool)(false)));
					__builder.AddComponentParameter(14, "IsExportMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((bool)(IsExportMode)));
					__builder.AddComponentParameter(15, "CurrentNotebook", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<valdetor.Engine.Blocks.ValdetorNotebook>((valdetor.Engine.Blocks.ValdetorNotebook)(ExistingBlock?.Notebook)));
					__builder.AddComponentParameter(16, "OnMapSettingsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<ValdetorProcessMapSettings>>(EventCallback.Factory.Create<ValdetorProcessMapSettings>(this, HandleValdetorMapSettingsChanged)));
					__builder.AddComponentParameter(17, "HideFilters", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((bool)(false)));
					__builder.AddComponentParameter(18, "OnFilterAdded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<FilterBlock>>(EventCallback.Factory.Create<FilterBlock>(this, HandleAddProcessMapFilter)));
					__builder.AddComponentParameter(19, "OnFilterRemoved", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<FilterBlock>>(EventCallback.Factory.Create<FilterBlock>(this, HandleRemoveProcessMapFilter)));
					__builder.AddComponentParameter(20, "TopVariantSelectionCount", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>((int?)(DefaultTopVariantCount)));
					__builder.AddComponentParameter(21, "ProcessMapSettings", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<valdetor.BlockViews.CommonViews.Process.ValdetorProcessMapSettings>((valdetor.BlockViews.CommonViews.Process.ValdetorProcessMapSettings)(DisplaySettings?.ProcessMapSettings)));
					// The captured reference lets GetCurrentDisplaySettings check whether the
					// variant panel is in default mode.
					__builder.AddComponentReferenceCapture(22, __value => ValdetorProcessMapRef = (valdetor.BlockViews.CommonViews.Process.ValdetorProcessMap)__value);
					__builder.CloseComponent();
				}
				else
				{
					// Executed when showing on the dashboard.
					__builder.OpenComponent<valdetor.BlockViews.CommonViews.Process.ValdetorProcessMap>(23);
					__builder.AddComponentParameter(24, "InputCaseView", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<valdetor.Engine.Model.Super.SuperCaseView>((valdetor.Engine.Model.Super.SuperCaseView)CaseView));
					__builder.AddComponentParameter(25, "DebugMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((bool)(false)));
					__builder.AddComponentParameter(26, "IsExportMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((bool)(IsExportMode)));
					// Lets the dashboard map push the variant-mode subtitle shown above it through
					// UpdateVariantModeUI.
					__builder.AddComponentParameter(27, "OnUpdateVariantModeSelectionUI", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, UpdateVariantModeUI)));
					__builder.AddComponentParameter(28, "CurrentNotebook", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<valdetor.Engine.Blocks.ValdetorNotebook>((valdetor.Engine.Blocks.ValdetorNotebook)(ExistingBlock?.Notebook)));
					__builder.AddComponentParameter(29, "OnMapSettingsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<ValdetorProcessMapSettings>>(EventCallback.Factory.Create<ValdetorProcessMapSettings>(this, HandleValdetorMapSettingsChanged)));
					__builder.AddComponentParameter(30, "ProcessMapSettings", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<valdetor.BlockViews.CommonViews.Process.ValdetorProcessMapSettings>((valdetor.BlockViews.CommonViews.Process.ValdetorProcessMapSettings)(DisplaySettings?.ProcessMapSettings)));
					__builder.CloseComponent();
				}
				__builder.CloseElement();
				__builder.CloseElement();
			}
		}
		#endregion

	}
}
