/*
 * Renders the conformance step of the wizard by handing localized texts, button flags and the
 * parent's Back and Skip callbacks to a WizardStepWrapper, with BuildStepContent supplied as its
 * inner content. The content is either a prompt to pick a dataset first, or a card naming the
 * current dataset followed by an informational message. Pressing Next runs HandleSave, which
 * raises the Saving flag so the wrapper shows its loading state, waits, then clears the flag and
 * reports completion to the parent with true.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components
{
	/// <summary>
	/// Conformance step - Placeholder for now
	/// </summary>
	public class ConformanceStep : ComponentBase
	{
		[Inject]
		private IStringLocalizer<SharedResources> L { get; set; }

		[Parameter]
		public TblDataset Dataset { get; set; }

		[Parameter]
		public EventCallback<bool> OnComplete { get; set; }

		[Parameter]
		public EventCallback OnSkip { get; set; }

		[Parameter]
		public EventCallback OnBack { get; set; }

		/// <summary>
		/// Used only by the catch branch of HandleSave to show an error.
		/// </summary>
		[Inject]
		public required MessageService MessageService { get; set; }

		/// <summary>
		/// Bound to the wrapper's IsLoading parameter. It is true only between the start of
		/// HandleSave and the point where that method finishes or fails.
		/// </summary>
		private bool Saving { get; set; }

		/// <summary>
		/// Sequence numbers are fixed literals so Blazor's diff can match frames between renders.
		/// They continue into BuildStepContent, so a new frame needs a number that is not used
		/// elsewhere in this component.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<WizardStepWrapper>(0);
			builder.AddComponentParameter(1, "Title", L["EasyValdetor.Conformance.Title"].Value);
			builder.AddComponentParameter(2, "Subtitle", L["EasyValdetor.Conformance.Subtitle"].Value);
			builder.AddComponentParameter(3, "WhyItMatters", L["EasyValdetor.Conformance.WhyItMatters"].Value);
			builder.AddComponentParameter(4, "ShowBack", true);
			builder.AddComponentParameter(5, "ShowSkip", true);
			builder.AddComponentParameter(6, "ShowNext", true);
			builder.AddComponentParameter(7, "NextButtonText", L["EasyValdetor.Common.SaveAndContinue"].Value);
			builder.AddComponentParameter(8, "IsLoading", Saving);
			// Back and Skip go straight to the parent's callbacks, while Next is routed through
			// HandleSave so the loading state can be shown first.
			builder.AddComponentParameter(9, "OnBack", EventCallback.Factory.Create(this, OnBack));
			builder.AddComponentParameter(10, "OnSkip", EventCallback.Factory.Create(this, OnSkip));
			builder.AddComponentParameter(11, "OnNext", EventCallback.Factory.Create(this, new Func<Task>(HandleSave)));
			// The wrapper receives BuildStepContent as its ChildContent, so the step body is
			// rebuilt whenever the wrapper renders.
			builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildStepContent);
			builder.CloseComponent();
		}

		private void BuildStepContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "tw-space-y-6");

			// With no dataset only a prompt is shown, but ShowNext stays true, so Next can still
			// be pressed and complete the step.
			if (Dataset == null)
			{
				builder.OpenElement(15, "div");
				builder.AddAttribute(16, "class", "tw-text-center tw-py-12");
				builder.OpenElement(17, "div");
				builder.AddAttribute(18, "class", "tw-text-bodytext");
				builder.AddMarkupContent(19, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4\"></i>\r\n                    ");
				builder.OpenElement(20, "p");
				builder.AddContent(21, L["EasyValdetor.Common.SelectDatasetFirst"].Value);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(22, "div");
				builder.AddAttribute(23, "class", "tw-p-6 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate");
				builder.OpenElement(24, "div");
				builder.AddAttribute(25, "class", "tw-flex tw-items-center tw-space-x-4");
				builder.AddMarkupContent(26, "<div class=\"tw-w-12 tw-h-12 tw-rounded-full tw-bg-orange-100 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-clipboard-check tw-text-orange-600 tw-text-xl\"></i></div>\r\n                    ");
				builder.OpenElement(27, "div");
				builder.OpenElement(28, "h3");
				builder.AddAttribute(29, "class", "tw-font-semibold tw-text-headertext");
				builder.AddContent(30, L["EasyValdetor.Conformance.Configuration"].Value);
				builder.CloseElement();
				builder.AddMarkupContent(31, "\r\n                        ");
				builder.OpenElement(32, "p");
				builder.AddAttribute(33, "class", "tw-text-sm tw-text-bodytext tw-mt-1");
				builder.AddContent(34, L["EasyValdetor.Common.Dataset"].Value);
				builder.AddContent(35, ": ");
				builder.OpenElement(36, "span");
				builder.AddAttribute(37, "class", "tw-font-medium");
				builder.AddContent(38, Dataset.DatasetName);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(39, "div");
				builder.AddAttribute(40, "class", "tw-p-4 tw-rounded-lg tw-bg-blue-50 tw-border tw-border-blue-200");
				builder.OpenElement(41, "div");
				builder.AddAttribute(42, "class", "tw-flex tw-items-start tw-space-x-3");
				builder.AddMarkupContent(43, "<div class=\"tw-text-blue-600 tw-mt-0.5\"><i class=\"fas fa-info-circle\"></i></div>\r\n                    ");
				builder.OpenElement(44, "div");
				builder.AddAttribute(45, "class", "tw-text-sm tw-text-blue-800");
				builder.AddContent(46, L["EasyValdetor.Conformance.PlaceholderMessage"].Value);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		/// <summary>
		/// The order matters: Saving is raised and a render is forced before any await, so the
		/// spinner is visible while the wait runs.
		/// </summary>
		private async Task HandleSave()
		{
			Saving = true;
			await InvokeAsync(StateHasChanged);

			try
			{
				await Task.Delay(500); // Simulate save

				// Saving is cleared before the parent is notified. The re-render that follows the
				// event handler then shows the button as idle again.
				Saving = false;
				await OnComplete.InvokeAsync(true);
			}
			catch (Exception ex)
			{
				// The localizer formats the ErrorSaving text with the exception message as its
				// argument. The flag is reset and a render is forced so the button is usable
				// again.
				MessageService.ShowError(L["EasyValdetor.Conformance.ErrorSaving", ex.Message], null);
				Saving = false;
				await InvokeAsync(StateHasChanged);
			}
		}
	}
}
