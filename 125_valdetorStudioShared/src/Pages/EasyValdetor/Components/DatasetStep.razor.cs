/*
 * Implements the first wizard step, where the user picks a dataset of the current project, but
 * only from datasets that already have a pipeline. The first render shows a spinner.
 * OnAfterRenderAsync then loads and filters the datasets, clears Loading and renders again.
 * BuildStepContent chooses one of four views: loading, a locked read-only card, a selectable grid,
 * or an empty state. Clicking a card does not change Dataset locally. It raises OnDatasetSelected,
 * so the highlight, the summary card and the Next button change only when the Dataset parameter
 * comes back with the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components
{
	/// <summary>
	/// Step 1: Dataset Selection
	/// </summary>
	public class DatasetStep : ComponentBase
	{
		[Inject]
		private IStringLocalizer<SharedResources> L { get; set; }
		/// <summary>
		/// May be absent. LoadDatasets and FormatDate both use null propagation on it and fall back
		/// instead of throwing.
		/// </summary>
		[CascadingParameter]
		public ValdetorApplicationState ApplicationState { get; set; }

		[Parameter]
		public TblDataset Dataset { get; set; }

		/// <summary>
		/// When true and a dataset is set, the grid is replaced by a read-only card, and
		/// SelectDataset ignores any other dataset.
		/// </summary>
		[Parameter]
		public bool IsLocked { get; set; }

		/// <summary>
		/// This is the only way selection leaves this component. Dataset itself is expected to be
		/// updated from outside.
		/// </summary>
		[Parameter]
		public EventCallback<TblDataset> OnDatasetSelected { get; set; }

		[Parameter]
		public EventCallback OnNext { get; set; }

		[Parameter]
		public EventCallback OnSkip { get; set; }

		[Inject]
		public NavigationManager NavigationManager { get; set; }

		[Inject]
		public DatasetService DatasetService { get; set; }

		[Inject]
		public ValdetorDbService DbService { get; set; }

		/// <summary>
		/// Starts as true so the first render, which happens before any data exists, shows the
		/// spinner.
		/// </summary>
		private bool Loading { get; set; } = true;
		/// <summary>
		/// Stays null if the project id or a service is missing. BuildStepContent treats null the
		/// same as an empty list.
		/// </summary>
		private List<TblDataset> AvailableDatasets { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<WizardStepWrapper>(0);
			builder.AddComponentParameter(1, "Title", L["EasyValdetor.Dataset.Title"].Value);
			builder.AddComponentParameter(2, "Subtitle", L["EasyValdetor.Dataset.Subtitle"].Value);
			builder.AddComponentParameter(3, "WhyItMatters", L["EasyValdetor.Dataset.WhyItMatters"].Value);
			builder.AddComponentParameter(4, "ShowBack", false);
			builder.AddComponentParameter(5, "ShowSkip", false);
			// Next appears only once a dataset is set. There are no Back or Skip buttons on this
			// first step.
			builder.AddComponentParameter(6, "ShowNext", Dataset != null);
			builder.AddComponentParameter(7, "NextButtonText", L["EasyValdetor.Dataset.Continue"].Value);
			builder.AddComponentParameter(8, "OnNext", EventCallback.Factory.Create(this, new Func<Task>(HandleNext)));
			builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildStepContent);
			builder.CloseComponent();
		}

		private void BuildStepContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "tw-space-y-6");

			// The order of the checks matters. Loading wins over everything, and the locked card
			// needs a dataset. A locked step without a dataset falls through to the grid or the
			// empty state.
			if (Loading)
			{
				builder.OpenElement(12, "div");
				builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-justify-center tw-py-12");
				builder.OpenComponent<SuperLoadingComponent>(14);
				builder.AddComponentParameter(15, "Text", L["EasyValdetor.Dataset.LoadingDatasets"].Value);
				builder.CloseComponent();
				builder.CloseElement();
			}
			else if (IsLocked && Dataset != null)
			{
				BuildLockedDataset(builder);
			}
			else if (AvailableDatasets?.Any() == true)
			{
				BuildDatasetList(builder);
			}
			else
			{
				BuildNoDatasets(builder);
			}

			builder.CloseElement();
		}

		/// <summary>
		/// Shows a lock notice above a card for the current Dataset. It has no click handler, so
		/// the choice cannot be changed from this view.
		/// </summary>
		private void BuildLockedDataset(RenderTreeBuilder builder)
		{
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "tw-space-y-4");

			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-yellow-200 tw-bg-yellow-50");
			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "tw-flex tw-items-start tw-space-x-3");
			builder.AddMarkupContent(22, "<div class=\"tw-text-yellow-600\"><i class=\"fas fa-lock tw-text-xl\"></i></div>\r\n                        ");
			builder.OpenElement(23, "div");
			builder.OpenElement(24, "div");
			builder.AddAttribute(25, "class", "tw-font-semibold tw-text-yellow-800");
			builder.AddContent(26, L["EasyValdetor.Dataset.Locked"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(27, "\r\n                            ");
			builder.OpenElement(28, "div");
			builder.AddAttribute(29, "class", "tw-text-sm tw-text-yellow-700 tw-mt-1");
			builder.AddContent(30, L["EasyValdetor.Dataset.LockedDescription"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(31, "\r\n\r\n                ");

			builder.OpenElement(32, "div");
			builder.AddAttribute(33, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-primary tw-bg-primary/5");
			builder.OpenElement(34, "div");
			builder.AddAttribute(35, "class", "tw-flex tw-items-start tw-space-x-3");
			builder.AddMarkupContent(36, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-database tw-text-primary\"></i></div>\r\n                        ");
			builder.OpenElement(37, "div");
			builder.AddAttribute(38, "class", "tw-flex-1 tw-min-w-0");
			builder.OpenElement(39, "div");
			builder.AddAttribute(40, "class", "tw-font-semibold tw-text-headertext tw-truncate");
			builder.AddContent(41, Dataset.DatasetName);
			builder.CloseElement();
			builder.AddMarkupContent(42, "\r\n                            ");
			builder.OpenElement(43, "div");
			builder.AddAttribute(44, "class", "tw-text-xs tw-text-bodytext tw-mt-1");
			builder.OpenElement(45, "span");
			builder.AddContent(46, L["EasyValdetor.Dataset.Created"].Value);
			builder.AddContent(47, " ");
			builder.AddContent(48, FormatDate(Dataset.DateCreated));
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(49, "\r\n                        ");
			builder.AddMarkupContent(50, "<div class=\"tw-text-primary\"><i class=\"fas fa-check-circle\"></i></div>");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}

		/// <summary>
		/// Renders the selectable grid, a confirmation box when a dataset is set, and a link to the
		/// data designer.
		/// </summary>
		private void BuildDatasetList(RenderTreeBuilder builder)
		{
			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "class", "tw-space-y-4");
			builder.OpenElement(53, "h3");
			builder.AddAttribute(54, "class", "tw-font-semibold tw-text-headertext");
			builder.AddContent(55, L["EasyValdetor.Dataset.AvailableDatasets"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(56, "\r\n                ");
			builder.OpenElement(57, "p");
			builder.AddAttribute(58, "class", "tw-text-sm tw-text-bodytext");
			builder.AddContent(59, L["EasyValdetor.Dataset.SelectEnrichedDataset"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(60, "\r\n\r\n                ");

			builder.OpenElement(61, "div");
			builder.AddAttribute(62, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 lg:tw-grid-cols-3 tw-gap-4");
			foreach (var ds in AvailableDatasets)
			{
				// If Dataset is null, this is false for every card, so no card is highlighted.
				var isSelected = Dataset?.DatasetId == ds.DatasetId;

				builder.OpenElement(63, "button");
				// The lambda captures this iteration's ds, because a foreach variable is fresh per
				// iteration, so each button selects its own dataset.
				builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDataset(ds)));
				builder.AddAttribute(65, "class", "tw-p-4 tw-rounded-lg tw-border tw-text-left tw-transition-all\r\n                                   "
					+ (isSelected ? "tw-border-primary tw-bg-primary/5 tw-ring-2 tw-ring-primary" : "tw-border-containerwrapper hover:tw-border-primary/50"));
				builder.OpenElement(66, "div");
				builder.AddAttribute(67, "class", "tw-flex tw-items-start tw-space-x-3");
				builder.AddMarkupContent(68, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-database tw-text-primary\"></i></div>\r\n                                ");
				builder.OpenElement(69, "div");
				builder.AddAttribute(70, "class", "tw-flex-1 tw-min-w-0");
				builder.OpenElement(71, "div");
				builder.AddAttribute(72, "class", "tw-font-semibold tw-text-headertext tw-truncate");
				builder.AddContent(73, ds.DatasetName);
				builder.CloseElement();
				builder.AddMarkupContent(74, "\r\n                                    ");
				builder.OpenElement(75, "div");
				builder.AddAttribute(76, "class", "tw-text-xs tw-text-bodytext tw-mt-1");
				builder.OpenElement(77, "span");
				builder.AddContent(78, L["EasyValdetor.Dataset.Created"].Value);
				builder.AddContent(79, " ");
				builder.AddContent(80, FormatDate(ds.DateCreated));
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
				if (isSelected)
				{
					builder.AddMarkupContent(81, "<div class=\"tw-text-primary\"><i class=\"fas fa-check-circle\"></i></div>");
				}
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			// Repeats the chosen dataset's name as confirmation. It uses the Dataset parameter, so
			// it may name a dataset that is not in the filtered list.
			if (Dataset != null)
			{
				builder.OpenElement(82, "div");
				builder.AddAttribute(83, "class", "tw-mt-6 tw-p-4 tw-rounded-lg tw-border tw-border-green-200 tw-bg-green-50");
				builder.OpenElement(84, "div");
				builder.AddAttribute(85, "class", "tw-flex tw-items-center tw-space-x-3");
				builder.AddMarkupContent(86, "<div class=\"tw-text-green-600\"><i class=\"fas fa-check-circle tw-text-xl\"></i></div>\r\n                        ");
				builder.OpenElement(87, "div");
				builder.OpenElement(88, "div");
				builder.AddAttribute(89, "class", "tw-font-semibold tw-text-green-800");
				builder.AddContent(90, L["EasyValdetor.Dataset.Selected"].Value);
				builder.CloseElement();
				builder.AddMarkupContent(91, "\r\n                            ");
				builder.OpenElement(92, "div");
				builder.AddAttribute(93, "class", "tw-text-sm tw-text-green-700");
				builder.AddContent(94, Dataset.DatasetName);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			// Always shown below the grid so a new dataset can be created in the data designer
			// even when some already exist.
			builder.OpenElement(95, "div");
			builder.AddAttribute(96, "class", "tw-border-t tw-border-containerwrapper tw-pt-6");
			builder.OpenElement(97, "p");
			builder.AddAttribute(98, "class", "tw-text-sm tw-text-bodytext tw-mb-3");
			builder.AddContent(99, L["EasyValdetor.Dataset.NeedNewDataset"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(100, "\r\n                ");
			builder.OpenComponent<SuperButton>(101);
			builder.AddComponentParameter(102, "ButtonStyle", ButtonStyle.Secondary);
			builder.AddComponentParameter(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleGoToDataDesigner));
			builder.AddAttribute(104, "ChildContent", (RenderFragment)(content =>
			{
				content.AddMarkupContent(105, "<i class=\"fas fa-external-link-alt tw-mr-2\"></i>\r\n                    ");
				content.AddContent(106, L["EasyValdetor.Dataset.OpenDataDesigner"].Value);
			}));
			builder.CloseComponent();
			builder.CloseElement();
		}

		/// <summary>
		/// Shown when loading is finished and there is nothing to list, which includes the case
		/// where loading was skipped for lack of a project id or services.
		/// </summary>
		private void BuildNoDatasets(RenderTreeBuilder builder)
		{
			builder.OpenElement(107, "div");
			builder.AddAttribute(108, "class", "tw-text-center tw-py-12");
			builder.AddMarkupContent(109, "<div class=\"tw-w-20 tw-h-20 tw-mx-auto tw-mb-6 tw-rounded-full tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-database tw-text-3xl tw-text-primary\"></i></div>\r\n                ");
			builder.OpenElement(110, "h3");
			builder.AddAttribute(111, "class", "tw-text-xl tw-font-semibold tw-text-headertext tw-mb-2");
			builder.AddContent(112, L["EasyValdetor.Dataset.NoDatasets"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(113, "\r\n                ");
			builder.OpenElement(114, "p");
			builder.AddAttribute(115, "class", "tw-text-bodytext tw-mb-6 tw-max-w-md tw-mx-auto");
			builder.AddContent(116, L["EasyValdetor.Dataset.NoDatasetsDescription"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(117, "\r\n                ");
			builder.OpenComponent<SuperButton>(118);
			builder.AddComponentParameter(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleGoToDataDesigner));
			builder.AddAttribute(120, "ChildContent", (RenderFragment)(content =>
			{
				content.AddMarkupContent(121, "<i class=\"fas fa-external-link-alt tw-mr-2\"></i>\r\n                    ");
				content.AddContent(122, L["EasyValdetor.Dataset.OpenDataDesigner"].Value);
			}));
			builder.CloseComponent();
			builder.CloseElement();
		}

		/// <summary>
		/// Loading happens here, not in OnInitialized, so the spinner markup is rendered first. The
		/// explicit StateHasChanged is needed because nothing else re-renders after
		/// OnAfterRenderAsync.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				await LoadDatasets();
				Loading = false;
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Runs synchronously and returns a completed task. It makes one GetPipelineFromDataset
		/// lookup per dataset of the project and keeps only those with a non-null result.
		/// </summary>
		private Task LoadDatasets()
		{
			var projectId = ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId;

			// If any of these is missing, AvailableDatasets is left unchanged, so on the first
			// load it stays null.
			if (projectId != null && DatasetService != null && DbService != null)
			{
				var datasets = DatasetService.GetAllDatasetsByProjectId(projectId.Value);

				// Only show datasets that have been enriched (i.e., have a DatasetPipeline)
				AvailableDatasets = datasets
					.Where(ds => DbService.Database.DatasetPipelines.GetPipelineFromDataset(ds.DatasetId) != null)
					.ToList();
			}

			return Task.CompletedTask;
		}

		private async Task SelectDataset(TblDataset dataset)
		{
			// Example: with the step locked to dataset 5, clicking 5 passes and clicking 7
			// returns. With the step locked and Dataset null, the id comparison against null is
			// always unequal, so every click is ignored.
			if (IsLocked && dataset.DatasetId != Dataset?.DatasetId)
			{
				return; // Cannot select different dataset when locked
			}

			await OnDatasetSelected.InvokeAsync(dataset);
		}

		private void HandleGoToDataDesigner()
		{
			// The data designer is the /mdd page. forceLoad false keeps navigation inside the running app.
			NavigationManager?.NavigateTo("/mdd", forceLoad: false, replace: false);
		}

		/// <summary>
		/// Only forwards to the parent. This step saves nothing itself.
		/// </summary>
		private async Task HandleNext()
		{
			await OnNext.InvokeAsync();
		}

		/// <summary>
		/// Formats the date as the short date pattern ("d") of a culture name. The name comes from
		/// the tenant's configured format, or "en-US" when no tenant id is available, which gives
		/// month/day/year.
		/// </summary>
		private string FormatDate(DateTime dateTime)
		{
			var tenantId = ApplicationState?.GetCurrentTenantId();
			var dateFormat = tenantId.HasValue ? valdetor.Shared.Helpers.GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US";
			// GetCultureInfo throws CultureNotFoundException if the tenant's format code is not a
			// known culture name, and that would break rendering of the card.
			var cultureInfo = CultureInfo.GetCultureInfo(dateFormat);
			return dateTime.ToString("d", cultureInfo);
		}
	}
}
