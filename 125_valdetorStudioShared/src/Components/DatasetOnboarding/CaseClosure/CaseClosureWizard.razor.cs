/*
 * Lets the user choose which final activities mark a case as closed, and stores that choice as a
 * case-closure filter block in the enrichment's "Case Closure" notebook. After the first render it
 * loads the event log through the dataset cache, counts the last activity of every case, and seeds
 * the selection from an existing closure block or from keyword suggestions. Toggles and bulk
 * buttons change one shared selection set, which drives the derived closed and open counts and the
 * hand-built render tree. Saving builds a new OperatorCaseClosed, puts it into the notebook,
 * attaches a new notebook to the enrichment, persists it through the application state and then
 * invokes OnSave.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.CaseClosure
{
	public class CaseClosureWizard : ComponentBase
	{
		/// <summary>
		/// Starts true so the body shows a spinner during the first render. It is cleared only
		/// after both LoadDataAsync and InitializeNotebook succeed.
		/// </summary>
		private bool Loading { get; set; } = true;

		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		[Parameter]
		public required ValdetorEnrichment Enrichment { get; set; }

		[Parameter]
		public required EventCallback OnClose { get; set; }

		[Parameter]
		public required EventCallback OnSave { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		public required ILogger<CaseClosureWizard> Logger { get; set; }

		[Inject]
		public required DatasetService DatasetService { get; set; }

		[Inject]
		public required IStringLocalizer<Resources.SharedResources> L { get; set; }

		private bool Saving { get; set; }
		/// <summary>
		/// Set when no "Case Closure" notebook exists yet. HandleOnSubmit reads it to decide
		/// whether the notebook must be attached to the enrichment.
		/// </summary>
		private bool IsNew { get; set; }
		private ValdetorEnrichmentNotebook? Notebook { get; set; }
		/// <summary>
		/// The first notebook block whose operator is OperatorCaseClosed. When it is set, saving
		/// replaces that block's operator instead of inserting a new block.
		/// </summary>
		private EnrichmentBlock? ExistingBlock { get; set; }
		/// <summary>
		/// Stays null when no dataset is found for the enrichment. All counts then stay at zero and
		/// the activity list stays empty.
		/// </summary>
		private Engine.Model.Super.SuperLog? EventLog { get; set; }
		/// <summary>
		/// One entry per distinct final activity, sorted by descending case count.
		/// </summary>
		private List<EndingActivityInfo> EndingActivities { get; set; } = new List<EndingActivityInfo>();
		/// <summary>
		/// Names read back from a stored operator can be absent from EndingActivities. They still
		/// count toward SelectedActivities.Count but add nothing to ClosedCaseCount.
		/// </summary>
		private HashSet<string> SelectedActivities { get; set; } = new HashSet<string>();
		private int TotalCaseCount { get; set; }
		/// <summary>
		/// Each case has at most one last activity, so summing the per-activity counts never counts
		/// a case twice. Example: counts Paid=70, Cancelled=20, Review=10 with Paid and Cancelled
		/// selected gives 70 + 20 = 90.
		/// </summary>
		private int ClosedCaseCount => SelectedActivities.Sum(a => EndingActivities.FirstOrDefault(e => e.ActivityName == a)?.CaseCount ?? 0);
		/// <summary>
		/// Continuing the example with 100 cases: 100 - 90 = 10 open. Cases with no events or an
		/// empty activity never reach EndingActivities, so they always count as open.
		/// </summary>
		private int OpenCaseCount => TotalCaseCount - ClosedCaseCount;
		/// <summary>
		/// Example: 90 * 100.0 / 100 = 90.0. The guard returns 0 instead of dividing by zero when
		/// the log has no cases.
		/// </summary>
		private double ClosedPercentage => TotalCaseCount > 0 ? (ClosedCaseCount * 100.0 / TotalCaseCount) : 0;

		// Common closing activity keywords for auto-suggestion
		private static readonly string[] ClosingActivityKeywords = { "complete", "completed", "close", "closed", "end", "ended", "finish", "finished", "done", "approve", "approved", "paid", "payment", "settled", "resolved", "final" };

		/// <summary>
		/// Runs the load only once, after the first render has shown the spinner. LoadDataAsync
		/// must run before InitializeNotebook, because auto-selection reads EndingActivities. The
		/// explicit StateHasChanged is needed because finishing this method does not trigger
		/// another render.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				try
				{
					await LoadDataAsync();
					InitializeNotebook();
					Loading = false;
					await InvokeAsync(StateHasChanged);
				}
				catch (Exception error)
				{
					// The log entry records the component type and method name; the user sees only
					// the exception message.
					Logger.LogError(error, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
					MessageService.ShowError(error.Message);
				}
			}
		}

		private async Task LoadDataAsync()
		{
			EventLog = await GenerateLogAsync();
			// With no log, TotalCaseCount and EndingActivities keep their defaults, so the body
			// shows the empty-activity message.
			if (EventLog == null)
			{
				return;
			}

			// Must be set before GetEndingActivities runs, because that method divides by
			// TotalCaseCount to compute each percentage.
			TotalCaseCount = EventLog.CaseView?.Rows?.Count ?? 0;
			EndingActivities = GetEndingActivities(EventLog);

			Logger.LogInformation("Found {Count} unique ending activities across {TotalCases} cases", EndingActivities.Count, TotalCaseCount);
		}

		/// <summary>
		/// Groups cases by the activity value of their final event and counts them. Each count's
		/// percentage is taken against all cases, including those skipped here.
		/// </summary>
		private List<EndingActivityInfo> GetEndingActivities(Engine.Model.Super.SuperLog log)
		{
			var endingActivityCounts = new Dictionary<string, int>();

			if (log.CaseView?.Rows == null)
			{
				return new List<EndingActivityInfo>();
			}

			// The activity column name comes from the event table, so this lookup works whatever
			// the dataset calls that column.
			var activityColumn = log.EventTable.ActivityColumnName;

			foreach (var caseRow in log.CaseView.Rows)
			{
				var events = caseRow.Events;
				// Cases without events are skipped but remain in TotalCaseCount, so they lower
				// every percentage.
				if (events == null || events.Length == 0)
				{
					continue;
				}

				// Get the last event (ending activity) for this case
				var lastEvent = events[events.Length - 1];
				// The cell value is compared in string form. Null or empty activity values are
				// left out of the counts.
				var endingActivity = lastEvent.GetValue(activityColumn)?.ToString();

				if (!string.IsNullOrEmpty(endingActivity))
				{
					// The key match is case-sensitive, so "Paid" and "paid" are counted as two
					// separate ending activities.
					if (endingActivityCounts.ContainsKey(endingActivity))
					{
						endingActivityCounts[endingActivity]++;
					}
					else
					{
						endingActivityCounts[endingActivity] = 1;
					}
				}
			}

			// Convert to EndingActivityInfo and sort by count descending
			return endingActivityCounts
				.Select(kvp => new EndingActivityInfo
				{
					ActivityName = kvp.Key,
					CaseCount = kvp.Value,
					Percentage = TotalCaseCount > 0 ? (kvp.Value * 100.0 / TotalCaseCount) : 0,
					IsLikelyClosing = IsLikelyClosingActivity(kvp.Key)
				})
				.OrderByDescending(a => a.CaseCount)
				.ToList();
		}

		/// <summary>
		/// Matching is a case-insensitive substring test, not a whole-word test. For example, "Send
		/// Reminder" lowercases to "send reminder", which contains "end", so it is flagged as a
		/// likely closing activity.
		/// </summary>
		private static bool IsLikelyClosingActivity(string activityName)
		{
			var lowerName = activityName.ToLowerInvariant();
			return ClosingActivityKeywords.Any(keyword => lowerName.Contains(keyword));
		}

		/// <summary>
		/// Resolves the dataset from the enrichment id and returns the log from the tenant cache,
		/// which may load it. Returns null when no dataset is found.
		/// </summary>
		private async Task<Engine.Model.Super.SuperLog?> GenerateLogAsync()
		{
			var dataset = DatasetService.GetDatasetFromEnrichment(Enrichment.EnrichmentId);

			if (dataset == null)
			{
				Logger.LogError("No dataset found for enrichment {EnrichmentId}", Enrichment.EnrichmentId);
				return null;
			}

			return await valdetor.Studio.TenantCache.ValdetorCache.GetOrLoadLogAsync(dataset);
		}

		/// <summary>
		/// The notebook is found by the literal name "Case Closure", the same name that new
		/// notebooks are given.
		/// </summary>
		private void InitializeNotebook()
		{
			var existingNotebook = Enrichment.FindNotebook("Case Closure");

			if (existingNotebook == null)
			{
				IsNew = true;
				// The new notebook is not attached to the enrichment here. It is attached only in
				// HandleOnSubmit, so cancelling leaves the enrichment untouched.
				Notebook = new ValdetorEnrichmentNotebook()
				{
					EnrichmentNotebookId = Guid.NewGuid(),
					Name = "Case Closure",
					Enrichment = Enrichment,
					EngineGenerated = false,
					DateCreated = DateTime.Now
				};

				// Auto-select suggested closing activities for new setup
				AutoSelectClosingActivities();
			}
			else
			{
				Notebook = existingNotebook;

				// Find existing case closure block
				if (Notebook.Blocks != null)
				{
					// Only the first closure block is used; any later ones are neither loaded nor
					// updated.
					ExistingBlock = Notebook.Blocks.FirstOrDefault(b => b.Operator is OperatorCaseClosed);

					if (ExistingBlock?.Operator is OperatorCaseClosed existingOps)
					{
						LoadSelectedActivitiesFromOperator(existingOps);
					}
				}

				// If nothing is selected yet, auto-select suggestions
				if (!SelectedActivities.Any())
				{
					// Also covers a stored operator whose filters held no values, so an existing
					// notebook still opens with suggestions.
					AutoSelectClosingActivities();
				}
			}
		}

		/// <summary>
		/// Adds to the current selection without clearing it. SelectSuggested clears first so that
		/// only the suggestions remain.
		/// </summary>
		private void AutoSelectClosingActivities()
		{
			var suggestedActivities = EndingActivities.Where(a => a.IsLikelyClosing);
			foreach (var activity in suggestedActivities)
			{
				SelectedActivities.Add(activity.ActivityName);
			}
		}

		/// <summary>
		/// Reads back both filter shapes that HandleOnSubmit writes. Only one level of FilterOr
		/// nesting is handled, any other filter type is ignored, and duplicate values collapse in
		/// the set.
		/// </summary>
		private void LoadSelectedActivitiesFromOperator(OperatorCaseClosed ops)
		{
			// The operator has a FilterList with filters
			// Each filter may be FilterEndsWith (OR between multiple values) or FilterOr (combining multiple filters)
			foreach (var filter in ops.FilterList.List)
			{
				if (filter is FilterOr orFilter)
				{
					// FilterOr contains multiple FilterEndsWith - extract all values
					foreach (var innerFilter in orFilter.FilterList)
					{
						if (innerFilter is FilterEndsWith endsWithFilter && endsWithFilter.ColumnValues != null)
						{
							foreach (var value in endsWithFilter.ColumnValues)
							{
								SelectedActivities.Add(value);
							}
						}
					}
				}
				else if (filter is FilterEndsWith endsWithFilter && endsWithFilter.ColumnValues != null)
				{
					// Direct FilterEndsWith - this has multiple values in ColumnValues
					foreach (var value in endsWithFilter.ColumnValues)
					{
						SelectedActivities.Add(value);
					}
				}
			}
		}

		private bool IsActivitySelected(string activityName)
		{
			return SelectedActivities.Contains(activityName);
		}

		/// <summary>
		/// Both the row click and the checkbox change call this method. The checkbox stops its
		/// click from propagating, so one click toggles only once.
		/// </summary>
		private void ToggleActivity(string activityName)
		{
			if (SelectedActivities.Contains(activityName))
			{
				SelectedActivities.Remove(activityName);
			}
			else
			{
				SelectedActivities.Add(activityName);
			}
			StateHasChanged();
		}

		/// <summary>
		/// Adds every listed activity. Names loaded from a stored operator that are not in the list
		/// stay selected.
		/// </summary>
		private void SelectAll()
		{
			foreach (var activity in EndingActivities)
			{
				SelectedActivities.Add(activity.ActivityName);
			}
			StateHasChanged();
		}

		/// <summary>
		/// Clearing the selection also disables the Save button, because RenderFooter binds
		/// Disabled to an empty selection.
		/// </summary>
		private void SelectNone()
		{
			SelectedActivities.Clear();
			StateHasChanged();
		}

		private void SelectSuggested()
		{
			SelectedActivities.Clear();
			AutoSelectClosingActivities();
			StateHasChanged();
		}

		private async Task HandleOnClose()
		{
			await OnClose.InvokeAsync();
		}

		/// <summary>
		/// With no notebook or no selection it only closes the dialog and saves nothing.
		/// Task.Delay(1) yields so the Saving spinner can render before the filters are built.
		/// </summary>
		private async Task HandleOnSubmit()
		{
			if (Notebook == null || !SelectedActivities.Any())
			{
				await OnClose.InvokeAsync();
				return;
			}

			Saving = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			try
			{
				// A new operator is built on every save. Filters from the previous operator are
				// replaced, not merged.
				var ops = new OperatorCaseClosed();

				// Build filter based on selection count
				if (SelectedActivities.Count == 1)
				{
					// Single activity - use FilterEndsWith directly
					var endsWithFilter = new FilterEndsWith
					{
						ColumnName = EventLog!.EventTable.ActivityColumnName,
						ColumnValues = SelectedActivities.ToArray()
					};
					// One ends-with filter holding the single selected name in ColumnValues.
					ops.FilterList.Add(endsWithFilter);
				}
				else
				{
					// Multiple activities - use FilterOr with separate FilterEndsWith for each
					var orFilter = new FilterOr();
					// Example: selecting Paid and Closed gives FilterOr[EndsWith(Paid),
					// EndsWith(Closed)], one filter per name, which
					// LoadSelectedActivitiesFromOperator reads back through its FilterOr branch.
					foreach (var activity in SelectedActivities)
					{
						var endsWithFilter = new FilterEndsWith
						{
							ColumnName = EventLog!.EventTable.ActivityColumnName,
							ColumnValues = new[] { activity }
						};
						orFilter.FilterList.Add(endsWithFilter);
					}
					ops.FilterList.Add(orFilter);
				}

				// Updating in place keeps the block's position and object identity inside the
				// notebook.
				if (ExistingBlock != null)
				{
					// Update existing block
					ExistingBlock.Operator = ops;
					ExistingBlock.Title = "Case Closure";
				}
				else
				{
					// Create new block and insert at beginning
					var newBlock = new EnrichmentBlock(ops)
					{
						Title = "Case Closure",
						DateCreated = DateTime.UtcNow
					};
					Notebook.AddFirst(newBlock);
				}

				// A new notebook is attached only at this point, after its block has been added.
				if (IsNew)
				{
					Enrichment.AddNotebook(Notebook);
				}

				// Persists the notebook, which now holds the new or updated closure block.
				ApplicationState.SaveDatasetNotebook(Notebook);

				MessageService.ShowSuccess("Case closure rules saved successfully");
				// Saving is reset and the view re-rendered before OnSave runs, so the button
				// leaves its loading state even if the parent closes the dialog.
				Saving = false;
				await InvokeAsync(StateHasChanged);
				await OnSave.InvokeAsync();
			}
			catch (Exception error)
			{
				// On failure the dialog stays open with the user's selection intact, so they can
				// retry.
				Logger.LogError(error, "Error saving case closure rules");
				MessageService.ShowError($"Error saving: {error.Message}");
				Saving = false;
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// The render tree is built by hand. Each region uses its own range of sequence numbers:
		/// header 6–8, body 10–163 and footer 165–179. These numbers must stay unique and stable
		/// for Blazor's diffing to match elements correctly.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "Width", "60%");
			builder.AddComponentParameter(2, "Height", "80%");
			builder.AddComponentParameter(3, "IsDialogShown", true);
			builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
			// Header, Body and Footer are passed as RenderFragment attributes. Each fragment runs
			// against its own builder when the dialog renders it.
			builder.AddAttribute(5, "Header", new RenderFragment(RenderHeader));
			builder.AddAttribute(9, "Body", new RenderFragment(RenderBody));
			builder.AddAttribute(164, "Footer", new RenderFragment(RenderFooter));
			builder.CloseComponent();
		}

		private void RenderHeader(RenderTreeBuilder builder)
		{
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "tw-pt-4 tw-font-Poppins tw-font-semibold tw-text-xl");
			builder.AddContent(8, L["Wizard.CaseClosure.Title"].Value);
			builder.CloseElement();
		}

		/// <summary>
		/// While loading, only the spinner is rendered and the method returns early. Afterwards it
		/// lays out the selection column on the left and the preview on the right.
		/// </summary>
		private void RenderBody(RenderTreeBuilder builder)
		{
			if (Loading)
			{
				builder.OpenElement(161, "div");
				builder.AddAttribute(162, "class", "tw-flex tw-items-center tw-justify-center tw-w-full tw-h-full");
				builder.OpenComponent<SuperLoadingComponent>(163);
				builder.CloseComponent();
				builder.CloseElement();
				return;
			}

			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "tw-flex tw-w-full tw-h-full tw-space-x-4");

			// Left side: ending activity selection
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "tw-h-full tw-flex tw-flex-col tw-w-2/3 tw-space-y-3");
			RenderSelectionToolbar(builder);

			builder.OpenElement(44, "div");
			builder.AddAttribute(45, "class", "tw-w-full tw-flex-1 tw-overflow-y-auto tw-border tw-rounded-lg");
			// When no ending activities are found, for example because there is no log or every
			// case is empty, an empty-state message replaces the list.
			if (EndingActivities.Any())
			{
				foreach (var activity in EndingActivities)
				{
					RenderActivityRow(builder, activity);
				}
			}
			else
			{
				builder.OpenElement(86, "div");
				builder.AddAttribute(87, "class", "tw-flex tw-items-center tw-justify-center tw-h-full tw-text-gray-500 tw-p-8");
				builder.OpenElement(88, "div");
				builder.AddAttribute(89, "class", "tw-text-center");
				builder.AddMarkupContent(90, "<i class=\"fas fa-inbox tw-text-4xl tw-mb-2 tw-text-gray-300\"></i>");
				builder.OpenElement(91, "p");
				builder.AddContent(92, L["Wizard.CaseClosure.NoEndingActivities"].Value);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			RenderSelectionSummary(builder);
			builder.CloseElement();

			// Right side: preview
			RenderPreview(builder);

			builder.CloseElement();
		}

		private void RenderSelectionToolbar(RenderTreeBuilder builder)
		{
			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "tw-flex tw-items-center tw-justify-between");

			builder.OpenElement(16, "div");
			builder.OpenElement(17, "span");
			builder.AddAttribute(18, "class", "tw-text-lg tw-font-semibold");
			builder.AddContent(19, L["Wizard.CaseClosure.EndingActivities"].Value);
			builder.CloseElement();
			builder.OpenElement(21, "p");
			builder.AddAttribute(22, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
			builder.AddContent(23, L["Wizard.CaseClosure.EndingActivitiesDescription"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "class", "tw-flex tw-space-x-2 tw-text-xs");
			builder.OpenElement(27, "button");
			builder.AddAttribute(28, "class", "tw-text-blue-600 hover:tw-text-blue-800 tw-underline");
			builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAll));
			builder.AddContent(30, L["Wizard.CaseClosure.All"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(32, "<span class=\"tw-text-gray-300\">|</span>");
			builder.OpenElement(33, "button");
			builder.AddAttribute(34, "class", "tw-text-blue-600 hover:tw-text-blue-800 tw-underline");
			builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectNone));
			builder.AddContent(36, L["Wizard.CaseClosure.None"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(38, "<span class=\"tw-text-gray-300\">|</span>");
			builder.OpenElement(39, "button");
			builder.AddAttribute(40, "class", "tw-text-blue-600 hover:tw-text-blue-800 tw-underline");
			builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectSuggested));
			builder.AddContent(42, L["Wizard.CaseClosure.Suggested"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}

		/// <summary>
		/// Each row shows a checkbox, the activity name, a suggestion badge, the case count, the
		/// share of all cases and a bar whose width is that share.
		/// </summary>
		private void RenderActivityRow(RenderTreeBuilder builder, EndingActivityInfo activity)
		{
			var isSelected = IsActivitySelected(activity.ActivityName);

			builder.OpenElement(46, "div");
			// A green background marks a selected row, alongside the checkbox state.
			builder.AddAttribute(47, "class", "tw-px-3 tw-py-2 tw-flex tw-items-center tw-space-x-3 hover:tw-bg-gray-50 tw-border-b tw-cursor-pointer " + (isSelected ? "tw-bg-green-50" : ""));
			builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleActivity(activity.ActivityName)));

			builder.OpenElement(49, "input");
			builder.AddAttribute(50, "type", "checkbox");
			builder.AddAttribute(51, "checked", isSelected);
			builder.AddAttribute(52, "class", "tw-h-4 tw-w-4 tw-rounded tw-border-gray-300 tw-text-green-600 focus:tw-ring-green-500");
			// Stops the checkbox click from bubbling to the row's onclick. Otherwise a single
			// click would toggle the activity twice and leave it unchanged.
			builder.AddEventStopPropagationAttribute(53, "onclick", true);
			builder.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleActivity(activity.ActivityName)));
			builder.CloseElement();

			builder.OpenElement(56, "div");
			builder.AddAttribute(57, "class", "tw-flex-1");

			builder.OpenElement(58, "div");
			builder.AddAttribute(59, "class", "tw-flex tw-items-center tw-justify-between");
			builder.OpenElement(60, "div");
			builder.AddAttribute(61, "class", "tw-flex tw-items-center tw-space-x-2");
			builder.OpenElement(62, "span");
			builder.AddAttribute(63, "class", "tw-font-medium tw-text-sm");
			builder.AddContent(64, activity.ActivityName);
			builder.CloseElement();
			if (activity.IsLikelyClosing)
			{
				builder.OpenElement(65, "span");
				builder.AddAttribute(66, "class", "tw-text-xs tw-bg-green-100 tw-text-green-700 tw-px-2 tw-py-0.5 tw-rounded");
				builder.AddContent(67, L["Wizard.CaseClosure.Suggested"].Value);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.OpenElement(69, "div");
			builder.AddAttribute(70, "class", "tw-text-right");
			builder.OpenElement(71, "span");
			builder.AddAttribute(72, "class", "tw-text-sm tw-font-medium");
			// N0 formats with the current culture's digit grouping, for example 12345 becomes
			// "12,345" under en-US.
			builder.AddContent(73, activity.CaseCount.ToString("N0"));
			builder.CloseElement();
			builder.OpenElement(75, "span");
			builder.AddAttribute(76, "class", "tw-text-xs tw-text-gray-500 tw-ml-1");
			builder.AddContent(77, "(");
			// F1 shows one decimal place in the current culture, for example 12.345 becomes
			// "12.3".
			builder.AddContent(78, activity.Percentage.ToString("F1"));
			builder.AddContent(79, "%)");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			// Share of cases bar
			builder.OpenElement(81, "div");
			builder.AddAttribute(82, "class", "tw-w-full tw-bg-gray-200 tw-rounded-full tw-h-1 tw-mt-1");
			builder.OpenElement(83, "div");
			builder.AddAttribute(84, "class", (isSelected ? "tw-bg-green-500" : "tw-bg-gray-400") + " tw-h-1 tw-rounded-full");
			// Uses the invariant culture so the CSS width always has a "." decimal separator. For
			// example, 12.5 gives "width: 12.5%" even under cultures that would write "12,5".
			builder.AddAttribute(85, "style", "width: " + activity.Percentage.ToString(CultureInfo.InvariantCulture) + "%");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		private void RenderSelectionSummary(RenderTreeBuilder builder)
		{
			builder.OpenElement(94, "div");
			builder.AddAttribute(95, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-3");
			builder.OpenElement(96, "div");
			builder.AddAttribute(97, "class", "tw-flex tw-justify-between tw-text-sm");
			builder.OpenElement(98, "span");
			builder.AddAttribute(99, "class", "tw-text-gray-600");
			// The localized format takes two arguments: the number of selected names and the
			// number of distinct ending activities.
			builder.AddContent(100, L["Wizard.CaseClosure.ActivitiesSelected", SelectedActivities.Count, EndingActivities.Count].Value);
			builder.CloseElement();
			if (SelectedActivities.Any())
			{
				builder.OpenElement(101, "span");
				builder.AddAttribute(102, "class", "tw-text-green-600 tw-font-medium");
				builder.AddContent(103, L["Wizard.CaseClosure.CasesMarkedClosed", ClosedCaseCount.ToString("N0")].Value);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Shows total, closed and open case counts from the derived properties, so the preview
		/// changes with every toggle.
		/// </summary>
		private void RenderPreview(RenderTreeBuilder builder)
		{
			builder.OpenElement(105, "div");
			builder.AddAttribute(106, "class", "tw-flex tw-flex-col tw-w-1/3 tw-h-full");
			builder.OpenElement(107, "div");
			builder.AddAttribute(108, "class", "tw-border tw-rounded-lg tw-border-green-200 tw-px-4 tw-py-3 tw-h-full tw-flex tw-flex-col");
			builder.OpenElement(109, "h2");
			builder.AddAttribute(110, "class", "tw--mt-5 tw-w-20 tw-text-center tw-bg-background tw-font-semibold");
			builder.AddContent(111, L["Wizard.CaseClosure.Preview"].Value);
			builder.CloseElement();

			builder.OpenElement(113, "div");
			builder.AddAttribute(114, "class", "tw-flex-1 tw-flex tw-flex-col tw-justify-center tw-space-y-4");

			builder.OpenElement(115, "div");
			builder.AddAttribute(116, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-gray-50 tw-rounded");
			builder.OpenElement(117, "span");
			builder.AddAttribute(118, "class", "tw-font-medium");
			builder.AddContent(119, L["Wizard.CaseClosure.TotalCases"].Value);
			builder.CloseElement();
			builder.OpenElement(121, "span");
			builder.AddAttribute(122, "class", "tw-text-lg tw-font-bold");
			builder.AddContent(123, TotalCaseCount.ToString("N0"));
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(125, "div");
			builder.AddAttribute(126, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-green-50 tw-rounded");
			builder.OpenElement(127, "span");
			builder.AddAttribute(128, "class", "tw-font-medium tw-text-green-700");
			builder.AddContent(129, L["Wizard.CaseClosure.ClosedCases"].Value);
			builder.CloseElement();
			builder.OpenElement(131, "span");
			builder.AddAttribute(132, "class", "tw-text-lg tw-font-bold tw-text-green-700");
			builder.AddContent(133, ClosedCaseCount.ToString("N0"));
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(135, "div");
			builder.AddAttribute(136, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-blue-50 tw-rounded");
			builder.OpenElement(137, "span");
			builder.AddAttribute(138, "class", "tw-font-medium tw-text-blue-700");
			builder.AddContent(139, L["Wizard.CaseClosure.OpenCases"].Value);
			builder.CloseElement();
			builder.OpenElement(141, "span");
			builder.AddAttribute(142, "class", "tw-text-lg tw-font-bold tw-text-blue-700");
			builder.AddContent(143, OpenCaseCount.ToString("N0"));
			builder.CloseElement();
			builder.CloseElement();

			// The progress bar and percentage text are shown only when there are cases, matching
			// the zero guard in ClosedPercentage.
			if (TotalCaseCount > 0)
			{
				builder.OpenElement(144, "div");
				builder.AddAttribute(145, "class", "tw-mt-4");
				builder.OpenElement(146, "div");
				builder.AddAttribute(147, "class", "tw-w-full tw-bg-gray-200 tw-rounded-full tw-h-4");
				builder.OpenElement(148, "div");
				builder.AddAttribute(149, "class", "tw-bg-green-600 tw-h-4 tw-rounded-full tw-transition-all tw-duration-300");
				builder.AddAttribute(150, "style", "width: " + ClosedPercentage.ToString(CultureInfo.InvariantCulture) + "%");
				builder.CloseElement();
				builder.CloseElement();
				builder.OpenElement(152, "p");
				builder.AddAttribute(153, "class", "tw-text-center tw-text-sm tw-text-gray-600 tw-mt-2");
				builder.AddContent(154, L["Wizard.CaseClosure.PercentageClosed", ClosedPercentage.ToString("F1")].Value);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			// A hint is shown while nothing is selected, since Save is disabled in that state.
			if (!SelectedActivities.Any())
			{
				builder.OpenElement(155, "div");
				builder.AddAttribute(156, "class", "tw-mt-4 tw-p-3 tw-bg-yellow-50 tw-rounded tw-border tw-border-yellow-200");
				builder.OpenElement(157, "p");
				builder.AddAttribute(158, "class", "tw-text-sm tw-text-yellow-700");
				builder.AddMarkupContent(159, "<i class=\"fas fa-info-circle tw-mr-1\"></i>");
				builder.AddContent(160, L["Wizard.CaseClosure.SelectAtLeastOne"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Cancel goes through HandleOnClose, the same path as the dialog's own close. Save shows a
		/// spinner while Saving is true and is disabled while the selection is empty.
		/// </summary>
		private void RenderFooter(RenderTreeBuilder builder)
		{
			// The button content fragments write into the child builder with their own sequence
			// numbers, 171 and 179.
			RenderFragment cancelContent = childBuilder => childBuilder.AddContent(171, L["Action.Cancel"].Value);
			RenderFragment saveContent = childBuilder => childBuilder.AddContent(179, L["Action.Save"].Value);

			builder.OpenElement(165, "div");
			builder.AddAttribute(166, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

			builder.OpenComponent<SuperButton>(167);
			builder.AddComponentParameter(168, "ButtonType", ButtonType.Default);
			builder.AddComponentParameter(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
			builder.AddAttribute(170, "ChildContent", cancelContent);
			builder.CloseComponent();

			builder.OpenComponent<SuperButton>(173);
			builder.AddComponentParameter(174, "ButtonType", ButtonType.Primary);
			builder.AddComponentParameter(175, "Loading", Saving);
			builder.AddComponentParameter(176, "Disabled", !SelectedActivities.Any());
			builder.AddComponentParameter(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSubmit));
			builder.AddAttribute(178, "ChildContent", saveContent);
			builder.CloseComponent();

			builder.CloseElement();
		}

		/// <summary>
		/// One row per distinct final activity. Percentage is the share of TotalCaseCount, and
		/// IsLikelyClosing comes from the keyword test.
		/// </summary>
		private class EndingActivityInfo
		{
			public required string ActivityName { get; set; }
			public int CaseCount { get; set; }
			public double Percentage { get; set; }
			public bool IsLikelyClosing { get; set; }
		}
	}
}
