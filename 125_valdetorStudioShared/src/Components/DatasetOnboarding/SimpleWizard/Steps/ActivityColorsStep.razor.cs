/*
 * Lets the user give each activity in a dataset's event log a color, then writes those colors back
 * into the log's activity info list. On first render it loads the log for DatasetId through
 * ValdetorCache and builds a working list of activities sorted by name, each with its stored color
 * or a color from the Default palette. If any activity already has a stored color, the step is
 * switched on. Choosing a palette, auto-assigning and per-activity edits only change that
 * in-memory list and set HasChanges; nothing reaches the log until SaveAsync runs. The markup is
 * built by hand in BuildRenderTree, which shows a spinner until loading has finished.
 */
using valdetor.DatabaseRepository;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps;

/// <summary>
/// Wizard step for configuring activity colors.
/// </summary>
public class ActivityColorsStep : ComponentBase, IWizardStep
{
	#region Parameters

	/// <summary>
	/// Application state for cascading parameters.
	/// </summary>
	[CascadingParameter]
	public required ValdetorApplicationState ApplicationState { get; set; }

	[Parameter]
	public required ValdetorEnrichment Enrichment { get; set; }

	/// <summary>
	/// The actual dataset ID to update.
	/// </summary>
	[Parameter]
	public Guid DatasetId { get; set; }

	/// <summary>
	/// Step information.
	/// </summary>
	[Parameter]
	public WizardStepInfo? StepInfo { get; set; }

	#endregion

	#region Injected Services

	[Inject]
	public required MessageService MessageService { get; set; }

	[Inject]
	public required ILogger<ActivityColorsStep> Logger { get; set; }

	[Inject]
	public required DatasetService DatasetService { get; set; }

	[Inject]
	public required ValdetorDbService DbService { get; set; }

	/// <summary>
	/// Localizer that supplies every heading, label and message text the step renders.
	/// </summary>
	[Inject]
	public required IStringLocalizer<Resources.SharedResources> L { get; set; }

	#endregion

	#region IWizardStep Implementation

	/// <summary>
	/// Bound to the enable checkbox, and also set to true by LoadExistingConfiguration. While it is
	/// false, SaveAsync writes nothing and returns false, and the palette and activity sections are
	/// not rendered.
	/// </summary>
	public bool IsEnabled { get; set; }

	/// <summary>
	/// Becomes true when stored colors are found on load, and again after SaveAsync gets past its
	/// early returns.
	/// </summary>
	public bool IsConfigured { get; private set; }

	/// <summary>
	/// The event log containing activities to configure.
	/// </summary>
	private SuperLog? EventLog { get; set; }

	/// <summary>
	/// False while loading, and stays false if the dataset or log could not be loaded or has no
	/// activities.
	/// </summary>
	public bool HasValidData => Activities.Any();

	/// <summary>
	/// Set by SelectPalette, AutoAssignColors and SetActivityColor. SaveAsync does not change it.
	/// </summary>
	public bool HasChanges { get; private set; }

	#endregion

	#region Private State

	/// <summary>
	/// Starts true so that the first render, which happens before any data is loaded, shows the
	/// loading spinner.
	/// </summary>
	private bool Loading { get; set; } = true;
	/// <summary>
	/// Working copy of the colors, in name order. AutoAssignColors uses each item's position to
	/// pick its palette color.
	/// </summary>
	private List<ActivityColorInfo> Activities { get; set; } = new();
	/// <summary>
	/// Starts as "Default" so the first palette card is highlighted. AutoAssignColors reads this
	/// name to choose its palette.
	/// </summary>
	private string SelectedPalette { get; set; } = "Default";

	/// <summary>
	/// UI-side pairing of an activity name with its hex color. The default color equals the first
	/// entry of the Default palette.
	/// </summary>
	private class ActivityColorInfo
	{
		public required string Name { get; set; }
		public string Color { get; set; } = "#3B82F6";
	}

	/// <summary>
	/// Predefined color palettes.
	/// </summary>
	private static readonly List<ColorPaletteInfo> ColorPalettes = new()
	{
		new ColorPaletteInfo
		{
			// LoadActivitiesAsync looks this palette up by the exact name "Default" with First(),
			// so renaming it would make that call throw.
			Name = "Default",
			Colors = new[] { "#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6", "#EC4899", "#14B8A6", "#F97316", "#6366F1", "#84CC16" }
		},
		new ColorPaletteInfo
		{
			Name = "Pastel",
			Colors = new[] { "#93C5FD", "#86EFAC", "#FCD34D", "#FCA5A5", "#C4B5FD", "#F9A8D4", "#5EEAD4", "#FDBA74", "#A5B4FC", "#BEF264" }
		},
		new ColorPaletteInfo
		{
			Name = "Bold",
			Colors = new[] { "#1D4ED8", "#047857", "#B45309", "#B91C1C", "#6D28D9", "#BE185D", "#0D9488", "#C2410C", "#4338CA", "#4D7C0F" }
		},
		new ColorPaletteInfo
		{
			Name = "Warm",
			Colors = new[] { "#F97316", "#EF4444", "#F59E0B", "#DC2626", "#EA580C", "#FBBF24", "#F472B6", "#FB7185", "#FDBA74", "#FCD34D" }
		},
		new ColorPaletteInfo
		{
			Name = "Cool",
			Colors = new[] { "#3B82F6", "#06B6D4", "#8B5CF6", "#14B8A6", "#6366F1", "#0EA5E9", "#A855F7", "#22D3EE", "#818CF8", "#2DD4BF" }
		}
	};

	/// <summary>
	/// Every palette defined here has ten colors. The palette grid shows only the first five as
	/// swatches.
	/// </summary>
	private class ColorPaletteInfo
	{
		public required string Name { get; set; }
		public required string[] Colors { get; set; }
	}

	#endregion

	#region Lifecycle

	/// <summary>
	/// Loading happens after the first render, so the spinner is drawn first. LoadActivitiesAsync
	/// must run before LoadExistingConfiguration because the latter checks the Activities list it
	/// fills. StateHasChanged then redraws with the data.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			await LoadActivitiesAsync();
			LoadExistingConfiguration();
			Loading = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// An unknown dataset makes it return with Activities left empty. Any exception is logged and
	/// swallowed, so the step renders its empty state instead of failing.
	/// </summary>
	private async Task LoadActivitiesAsync()
	{
		try
		{
			var dataset = DatasetService.GetDataset(DatasetId);
			if (dataset == null)
				return;

			// Load the actual event log from dataset cache
			EventLog = await ValdetorCache.GetOrLoadLogAsync(dataset);

			// Get activities from the event log
			var activityNames = EventLog?.CaseView?.GetAllActivities(false);

			if (activityNames != null)
			{
				// ActivityInfoList may be null. FindInfo is then called null-conditionally, so
				// every activity falls back to a palette color.
				var activityInfoList = EventLog!.ActivityInfoList;
				var palette = ColorPalettes.First(p => p.Name == "Default");

				var index = 0;
				foreach (var name in activityNames.OrderBy(a => a))
				{
					// Check if activity already has a color
					var existingInfo = activityInfoList?.FindInfo(name);
					// The index advances for every activity, including ones with a stored color,
					// so palette positions follow name order. With 12 uncolored activities, the
					// 11th (index 10) gets 10 % 10 = 0, which is the first Default color again.
					var color = existingInfo?.Color ?? palette.Colors[index % palette.Colors.Length];

					Activities.Add(new ActivityColorInfo
					{
						Name = name,
						Color = color
					});
					index++;
				}
			}
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error loading activities for color assignment");
		}
	}

	/// <summary>
	/// Only turns the step on; if no loaded activity has a non-empty stored color, IsEnabled and
	/// IsConfigured keep their current values.
	/// </summary>
	private void LoadExistingConfiguration()
	{
		// Check if any activities already have colors
		if (EventLog?.ActivityInfoList != null)
		{
			var hasColors = Activities.Any(a =>
			{
				var info = EventLog.ActivityInfoList.FindInfo(a.Name);
				return info != null && !string.IsNullOrEmpty(info.Color);
			});

			if (hasColors)
			{
				IsEnabled = true;
				IsConfigured = true;
			}
		}
	}

	#endregion

	#region Color Methods

	/// <summary>
	/// Only changes the highlight and the palette AutoAssignColors will use. Existing activity
	/// colors stay as they are until auto-assign is clicked.
	/// </summary>
	private void SelectPalette(ColorPaletteInfo palette)
	{
		SelectedPalette = palette.Name;
		HasChanges = true;
		StateHasChanged();
	}

	/// <summary>
	/// Overwrites every color in the list, including colors loaded from the log, cycling through
	/// the palette by position. For example, with 23 activities the last one (i = 22) gets color 22
	/// % 10 = 2, the third in the palette. An unknown SelectedPalette falls back to the first
	/// palette.
	/// </summary>
	private void AutoAssignColors()
	{
		var palette = ColorPalettes.FirstOrDefault(p => p.Name == SelectedPalette)
			?? ColorPalettes.First();

		for (int i = 0; i < Activities.Count; i++)
		{
			Activities[i].Color = palette.Colors[i % palette.Colors.Length];
		}

		HasChanges = true;
		StateHasChanged();
	}

	/// <summary>
	/// Called from the color input's change event. That EventCallback targets this component, so
	/// the UI redraws after the handler without an explicit StateHasChanged.
	/// </summary>
	private void SetActivityColor(ActivityColorInfo activity, string color)
	{
		activity.Color = color;
		HasChanges = true;
	}

	private void ToggleColorPicker(ActivityColorInfo activity)
	{
		// Toggle color picker visibility - browser handles this natively
	}

	#endregion

	#region Save Method

	/// <summary>
	/// Copies each working color onto the log's matching SuperActivityInfo, or adds a new entry
	/// when the name has none, then asks ValdetorCache to persist the log's metadata. Returns false
	/// when the step is disabled, when no log was loaded, or when an exception occurs; in the
	/// exception case the error is also shown to the user.
	/// </summary>
	public async Task<bool> SaveAsync()
	{
		try
		{
			if (!IsEnabled)
			{
				return false;
			}

			if (EventLog == null)
				return false;

			var activityInfoList = EventLog.ActivityInfoList;

			foreach (var activity in Activities)
			{
				var existingInfo = activityInfoList.FindInfo(activity.Name);
				if (existingInfo != null)
				{
					existingInfo.Color = activity.Color;
				}
				else
				{
					activityInfoList.AddInfo(new SuperActivityInfo
					{
						ActivityName = activity.Name,
						Color = activity.Color
					});
				}
			}

			// Update dataset with color settings (fast path)
			if (DatasetId != Guid.Empty && EventLog != null)
			{
				// Skipped when DatasetId is Guid.Empty. Its result is only logged: a failed update
				// still leads to IsConfigured being set and true being returned.
				var success = await ValdetorCache.UpdateDatasetMetadataAsync(DatasetId, EventLog);
				if (success)
				{
					Logger.LogInformation("ActivityColorsStep: Fast metadata update succeeded for dataset {DatasetId}", DatasetId);
				}
				else
				{
					Logger.LogWarning("ActivityColorsStep: Fast metadata update failed for dataset {DatasetId}", DatasetId);
				}
			}

			IsConfigured = true;
			Logger.LogInformation("Activity colors saved for {Count} activities", Activities.Count);
			return true;
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error saving activity colors");
			MessageService.ShowError($"Error saving: {ex.Message}");
			return false;
		}
	}

	#endregion

	#region Rendering

	/// <summary>
	/// Sequence numbers are fixed literals because Blazor diffs the tree by source position.
	/// Elements inside loops reuse the same numbers on each iteration, and gaps in the numbering
	/// are harmless. Layout: an outer div holding either the spinner or the intro panel with the
	/// toggle, followed, when enabled, by the palette grid, the activity list and a preview.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "tw-space-y-6");

		if (Loading)
		{
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-center tw-py-12");
			builder.OpenComponent<SuperLoadingComponent>(4);
			builder.CloseComponent();
			builder.CloseElement();
		}
		else
		{
			// Introduction panel
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "tw-bg-gradient-to-br tw-from-purple-50 tw-to-indigo-50 tw-border tw-border-purple-200 tw-rounded-xl tw-p-6");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "tw-flex tw-items-start tw-space-x-4");
			builder.AddMarkupContent(9, "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-purple-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-purple-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M7 21a4 4 0 01-4-4V5a2 2 0 012-2h4a2 2 0 012 2v12a4 4 0 01-4 4zm0 0h12a2 2 0 002-2v-4a2 2 0 00-2-2h-2.343M11 7.343l1.657-1.657a2 2 0 012.828 0l2.829 2.829a2 2 0 010 2.828l-8.486 8.485M7 17h.01\"></path></svg></div></div>");

			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "tw-flex-1");

			builder.OpenElement(12, "h3");
			builder.AddAttribute(13, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2");
			builder.AddContent(14, L["Wizard.ActivityColors.WhatIsThis"].Value);
			builder.CloseElement();

			builder.OpenElement(16, "p");
			builder.AddAttribute(17, "class", "tw-text-gray-700 tw-mb-4");
			// Both the description and the reasons list come from StepInfo; when it is null they
			// render empty.
			builder.AddContent(18, StepInfo?.WhatIsThis);
			builder.CloseElement();

			builder.OpenElement(20, "h4");
			builder.AddAttribute(21, "class", "tw-text-sm tw-font-semibold tw-text-gray-900 tw-mb-2");
			builder.AddContent(22, L["Wizard.Common.WhyUseIt"].Value);
			builder.CloseElement();

			builder.OpenElement(24, "ul");
			builder.AddAttribute(25, "class", "tw-space-y-1 tw-mb-6");
			if (StepInfo?.WhyUseIt != null)
			{
				foreach (var reason in StepInfo.WhyUseIt)
				{
					builder.OpenElement(26, "li");
					builder.AddAttribute(27, "class", "tw-flex tw-items-center tw-text-sm tw-text-gray-700");
					builder.AddMarkupContent(28, "<svg class=\"tw-w-4 tw-h-4 tw-text-green-500 tw-mr-2 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M16.707 5.293a1 1 0 010 1.414l-8 8a1 1 0 01-1.414 0l-4-4a1 1 0 011.414-1.414L8 12.586l7.293-7.293a1 1 0 011.414 0z\" clip-rule=\"evenodd\"></path></svg>");
					builder.AddContent(29, reason);
					builder.CloseElement();
				}
			}
			builder.CloseElement();

			// Enable toggle
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "tw-flex tw-items-center tw-p-4 tw-bg-white tw-rounded-lg tw-border tw-border-purple-200");
			builder.OpenElement(33, "label");
			builder.AddAttribute(34, "class", "tw-relative tw-inline-flex tw-items-center tw-cursor-pointer");
			builder.OpenElement(35, "input");
			builder.AddAttribute(36, "type", "checkbox");
			builder.AddAttribute(37, "class", "tw-sr-only tw-peer");
			// The checked state is rendered from IsEnabled, and the binder writes changes back to
			// it. SetUpdatesAttributeName tells the renderer that the browser itself changes
			// "checked", so the diff stays consistent. Switching the toggle off hides the colors
			// but does not clear them.
			builder.AddAttribute(38, "checked", BindConverter.FormatValue(IsEnabled));
			builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => IsEnabled = value, IsEnabled));
			builder.SetUpdatesAttributeName("checked");
			builder.CloseElement();
			builder.AddMarkupContent(40, "<div class=\"tw-w-11 tw-h-6 tw-bg-gray-200 tw-rounded-full tw-peer peer-checked:tw-bg-primary peer-focus:tw-ring-4 peer-focus:tw-ring-primary/20 after:tw-content-[''] after:tw-absolute after:tw-top-[2px] after:tw-left-[2px] after:tw-bg-white after:tw-rounded-full after:tw-h-5 after:tw-w-5 after:tw-transition-all peer-checked:after:tw-translate-x-full\"></div>");
			builder.CloseElement();

			builder.OpenElement(42, "span");
			builder.AddAttribute(43, "class", "tw-ml-3 tw-text-sm tw-font-medium tw-text-gray-900");
			builder.AddContent(44, L["Wizard.ActivityColors.Enable"].Value);
			builder.CloseElement();
			builder.CloseElement();

			// These three close the flex-1 column, the icon row and the intro panel, so the toggle
			// sits inside the intro panel's text column.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			if (IsEnabled)
			{
				builder.OpenElement(45, "div");
				builder.AddAttribute(46, "class", "tw-transition-all tw-duration-300 tw-ease-in-out");

				// Palette selection
				builder.OpenElement(47, "div");
				builder.AddAttribute(48, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-6 tw-mb-6");
				builder.OpenElement(49, "h3");
				builder.AddAttribute(50, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-4");
				builder.AddContent(51, L["Wizard.ActivityColors.ColorPalette"].Value);
				builder.CloseElement();

				builder.OpenElement(53, "div");
				builder.AddAttribute(54, "class", "tw-grid tw-grid-cols-5 tw-gap-3");
				foreach (var palette in ColorPalettes)
				{
					builder.OpenElement(55, "button");
					// foreach gives each iteration its own palette variable, so each button's
					// lambda selects its own palette.
					builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPalette(palette)));
					builder.AddAttribute(57, "class", "tw-p-3 tw-border tw-rounded-lg tw-transition-all " +
						(SelectedPalette == palette.Name ? "tw-border-primary tw-ring-2 tw-ring-primary" : "tw-border-gray-200 hover:tw-border-gray-300"));

					builder.OpenElement(58, "div");
					builder.AddAttribute(59, "class", "tw-flex tw-space-x-1 tw-mb-2 tw-justify-center");
					// Only the first five colors are previewed per palette. AutoAssignColors uses
					// all ten.
					foreach (var color in palette.Colors.Take(5))
					{
						builder.OpenElement(60, "div");
						builder.AddAttribute(61, "class", "tw-w-4 tw-h-4 tw-rounded-full");
						builder.AddAttribute(62, "style", "background-color: " + color);
						builder.CloseElement();
					}
					builder.CloseElement();

					builder.OpenElement(64, "div");
					builder.AddAttribute(65, "class", "tw-text-xs tw-text-center tw-text-gray-600");
					builder.AddContent(66, palette.Name);
					builder.CloseElement();

					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();

				// Activity color list
				builder.OpenElement(68, "div");
				builder.AddAttribute(69, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-6");

				builder.OpenElement(70, "div");
				builder.AddAttribute(71, "class", "tw-flex tw-items-center tw-justify-between tw-mb-4");
				builder.OpenElement(72, "h3");
				builder.AddAttribute(73, "class", "tw-text-lg tw-font-medium tw-text-gray-900");
				builder.AddContent(74, L["Wizard.ActivityColors.ActivityColors"].Value);
				builder.CloseElement();

				builder.OpenElement(76, "button");
				builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AutoAssignColors));
				builder.AddAttribute(78, "class", "tw-text-sm tw-text-primary hover:tw-underline");
				builder.AddContent(79, L["Wizard.ActivityColors.AutoAssign"].Value);
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(81, "div");
				builder.AddAttribute(82, "class", "tw-max-h-80 tw-overflow-y-auto tw-border tw-border-gray-200 tw-rounded-lg");
				foreach (var activity in Activities)
				{
					builder.OpenElement(83, "div");
					builder.AddAttribute(84, "class", "tw-flex tw-items-center tw-py-3 tw-px-4 tw-border-b tw-border-gray-100 last:tw-border-0 hover:tw-bg-gray-50");

					builder.OpenElement(85, "div");
					builder.AddAttribute(86, "class", "tw-flex-1 tw-font-medium tw-text-sm");
					builder.AddContent(87, activity.Name);
					builder.CloseElement();

					builder.OpenElement(89, "div");
					builder.AddAttribute(90, "class", "tw-flex tw-items-center tw-space-x-2");

					builder.OpenElement(91, "div");
					builder.AddAttribute(92, "class", "tw-w-8 tw-h-8 tw-rounded-lg tw-border tw-border-gray-300 tw-cursor-pointer");
					builder.AddAttribute(93, "style", "background-color: " + activity.Color);
					// Clicking the swatch calls ToggleColorPicker. The native color input next to
					// it is what actually changes the color.
					builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleColorPicker(activity)));
					builder.CloseElement();

					builder.OpenElement(96, "input");
					builder.AddAttribute(97, "type", "color");
					builder.AddAttribute(98, "value", activity.Color);
					// A null event value falls back to the same blue as the default color.
					builder.AddAttribute(99, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetActivityColor(activity, e.Value?.ToString() ?? "#3B82F6")));
					builder.AddAttribute(100, "class", "tw-w-8 tw-h-8 tw-rounded tw-border-0 tw-cursor-pointer");
					builder.CloseElement();

					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();

				// Rendered inside the activity card, below the empty scroll list, when no
				// activities were loaded.
				if (!Activities.Any())
				{
					builder.OpenElement(101, "div");
					builder.AddAttribute(102, "class", "tw-text-center tw-py-8 tw-text-gray-400");
					builder.OpenElement(103, "p");
					builder.AddContent(104, L["Wizard.Common.NoActivitiesInDataset"].Value);
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();

				// Preview
				if (Activities.Any())
				{
					builder.OpenElement(105, "div");
					builder.AddAttribute(106, "class", "tw-bg-gray-50 tw-border tw-border-gray-200 tw-rounded-lg tw-p-4 tw-mt-6");
					builder.OpenElement(107, "h4");
					builder.AddAttribute(108, "class", "tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-3");
					builder.AddContent(109, L["Wizard.ActivityColors.Preview"].Value);
					builder.CloseElement();

					builder.OpenElement(111, "div");
					builder.AddAttribute(112, "class", "tw-flex tw-flex-wrap tw-gap-2");
					// Shows at most ten chips. With 14 activities, the extra label receives 14 -
					// 10 = 4 as its format argument.
					foreach (var previewActivity in Activities.Take(10))
					{
						builder.OpenElement(113, "div");
						builder.AddAttribute(114, "class", "tw-flex tw-items-center tw-px-2 tw-py-1 tw-bg-white tw-rounded tw-border tw-border-gray-200");
						builder.OpenElement(115, "div");
						builder.AddAttribute(116, "class", "tw-w-3 tw-h-3 tw-rounded-full tw-mr-2");
						builder.AddAttribute(117, "style", "background-color: " + previewActivity.Color);
						builder.CloseElement();
						builder.OpenElement(119, "span");
						builder.AddAttribute(120, "class", "tw-text-xs");
						builder.AddContent(121, previewActivity.Name);
						builder.CloseElement();
						builder.CloseElement();
					}

					if (Activities.Count > 10)
					{
						builder.OpenElement(122, "div");
						builder.AddAttribute(123, "class", "tw-text-xs tw-text-gray-400 tw-self-center");
						builder.AddContent(124, L["Wizard.Common.MoreItems", Activities.Count - 10].Value);
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.CloseElement();
				}

				builder.CloseElement();
			}
		}

		// Closes the outer spacing div opened at the start, in both the loading and the loaded
		// branch.
		builder.CloseElement();
	}

	#endregion
}
