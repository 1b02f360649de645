/*
 * Shows a read-only notebook in a dialog, driven by a parameter object that the dialog also
 * rewrites in place. Previous and Next step through a list of related notebooks, and a row of
 * buttons switches among notebooks whose ids are resolved in the current project. OnInitialized
 * builds that button list and picks the starting tab. Each page change replaces the notebook,
 * title and links, then rebuilds the list and the tab. The markup is built by hand, and the
 * notebook view is held back until after the first render. Closing and going to a notebook's page
 * both raise OnCancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Pages.Notebook.Views;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Error;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Notebook
{
	public class NotebookDialog : ComponentBase
	{
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		[CascadingParameter]
		public ValdetorApplicationState? ApplicationState { get; set; }

		[Parameter]
		public EventCallback OnCancel { get; set; }

		/// <summary>
		/// This object is a class instance that the dialog mutates (Page, Notebook,
		/// NavigateFromTitle, EntityLinks), so the instance passed in sees every change.
		/// </summary>
		[Parameter]
		public OpenReadOnlyNotebookDialogEvent? NotebookDialogParameters { get; set; }

		[Inject]
		public NavigationManager? Navigator { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		/// <summary>
		/// Rebuilt from EntityLinks on each notebook change; it is null only before OnInitialized
		/// runs.
		/// </summary>
		private List<ValdetorNotebook>? NavigationNotebooks { get; set; }

		public ENotebookViewType CurrentTab { get; private set; }

		public ValdetorProcessMapSettings CurrentProcessMapSettings { get; private set; }

		public bool Ready { get; private set; } = false;

		protected override void OnInitialized()
		{
			// Created once and passed to ExploreView on every render, so the same settings
			// instance persists while paging.
			CurrentProcessMapSettings = new ValdetorProcessMapSettings();
			SetNavigationNotebooks();
			SetInitialTab();
		}

		protected override void OnAfterRender(bool firstRender)
		{
			if (firstRender)
			{
				// The first render leaves the view container empty. Flipping Ready and calling
				// StateHasChanged forces a second render that adds ExploreView; without the call,
				// the view would wait for some other re-render.
				Ready = true;
				StateHasChanged();
			}
		}

		private void HandleOnPreviousClicked()
		{
			if (NotebookDialogParameters?.Notebooks != null && NotebookDialogParameters.Notebooks.Any())
			{
				// Relies on Previous being rendered only when Page > 0, so Page stays at or above
				// 0. For example, Page 2 becomes 1 and the notebook at index 1 becomes current.
				NotebookDialogParameters.Page = NotebookDialogParameters.Page - 1;
				SetCurrentNotebook(NotebookDialogParameters.Notebooks.ElementAt(NotebookDialogParameters.Page));
			}
		}

		/// <summary>
		/// Walks the parameters, then the notebook, then its dashboard. If any link in that chain
		/// is null, it shows a localized error and returns null.
		/// </summary>
		private ValdetorDashboard? GetDashboard()
		{
			if (NotebookDialogParameters?.Notebook?.NotebookDashboard == null)
			{
				MessageService.ShowError(L["Notebook.UnableToLocate"], null);
				return null;
			}
			return NotebookDialogParameters.Notebook.NotebookDashboard;
		}

		private void HandleOnNextClicked()
		{
			if (NotebookDialogParameters?.Notebooks != null && NotebookDialogParameters.Notebooks.Any())
			{
				// Relies on Next being rendered only when Page + 1 < Count. With 3 notebooks, Next
				// from Page 1 goes to 2, and at Page 2 Next is hidden because 3 < 3 is false.
				NotebookDialogParameters.Page = NotebookDialogParameters.Page + 1;
				SetCurrentNotebook(NotebookDialogParameters.Notebooks.ElementAt(NotebookDialogParameters.Page));
			}
		}

		/// <summary>
		/// A null item changes nothing except re-deriving the tab from the notebook that is already
		/// current.
		/// </summary>
		private void SetCurrentNotebook(BlockRelatedNotebook relatedItem)
		{
			if (relatedItem != null)
			{
				// Each field is replaced from the related item, whether or not it had a value
				// before.
				if (NotebookDialogParameters != null)
				{
					NotebookDialogParameters.Notebook = relatedItem.RelatedNotebook;
					NotebookDialogParameters.NavigateFromTitle = relatedItem.BlockTitle;
					NotebookDialogParameters.EntityLinks = relatedItem.NavigationLinks;
				}

				// EntityLinks were just replaced, so the link buttons are rebuilt from the new
				// set.
				SetNavigationNotebooks();
			}

			SetInitialTab();
		}

		private void SetNavigationNotebooks()
		{
			// A fresh list on each call keeps links from the previous notebook from lingering.
			NavigationNotebooks = new List<ValdetorNotebook>();
			if (NotebookDialogParameters?.EntityLinks != null)
			{
				foreach (var entityLink in NotebookDialogParameters.EntityLinks)
				{
					// Item2 of each link is used as the notebook id. Links with no matching
					// notebook, or with no current project, are dropped, so there can be fewer
					// buttons than links.
					var notebook = ApplicationState?.ApplicationStateContainer?.CurrentProject?.FindNotebookById(entityLink.Item2);
					if (notebook != null)
					{
						NavigationNotebooks.Add(notebook);
					}
				}
			}
		}

		/// <summary>
		/// Only Notebook changes here; title, links and tab stay as they were. The next render
		/// passes the new notebook to ExploreView, and GetActiveClass highlights its button.
		/// </summary>
		private void HandleNavigationLinkClicked(ValdetorNotebook notebook)
		{
			if (notebook != null && NotebookDialogParameters != null)
			{
				NotebookDialogParameters.Notebook = notebook;
			}
		}

		private void HandleOnClickCancel()
		{
			OnCancel.InvokeAsync(EventCallback.Empty);
		}

		private async Task NavigateToNotebook(ValdetorNotebook notebook)
		{
			// Navigates to the notebook's analysis route, then raises OnCancel, the same callback
			// the Close button uses.
			Navigator?.NavigateTo($"analysis/{notebook.NotebookId}", false, false);
			await OnCancel.InvokeAsync(EventCallback.Empty);
		}

		private string GetActiveClass(ValdetorNotebook notebook)
		{
			// Matching is by NotebookId, so the button whose notebook is currently shown gets the
			// primary colours.
			if (NotebookDialogParameters?.Notebook?.NotebookId == notebook.NotebookId)
			{
				return "tw-bg-primary tw-text-white";
			}
			return " tw-bg-background tw-text-primary";
		}

		/// <summary>
		/// The notebook type is cast by numeric value to ENotebookViewType. Disco and ProcessMap
		/// open on ProcessMap; Dashboard, TextAndBlocks and Shared open on TextAndBlocks; any other
		/// value is kept unchanged. With no notebook or no type, the tab defaults to Dashboard.
		/// </summary>
		private void SetInitialTab()
		{
			var notebookType = NotebookDialogParameters?.Notebook?.NotebookType;
			if (notebookType.HasValue)
			{
				var viewType = (ENotebookViewType)notebookType.Value;
				switch (viewType)
				{
					case ENotebookViewType.Disco:
					case ENotebookViewType.ProcessMap:
						viewType = ENotebookViewType.ProcessMap;
						break;
					case ENotebookViewType.Dashboard:
					case ENotebookViewType.TextAndBlocks:
					case ENotebookViewType.Shared:
						viewType = ENotebookViewType.TextAndBlocks;
						break;
				}
				CurrentTab = viewType;
				return;
			}

			CurrentTab = ENotebookViewType.Dashboard;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are fixed constants for Blazor's diffing, and each one appears at
			// only one place across this method and its two fragments.
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "IsDialogShown", true);
			builder.AddComponentParameter(2, "Width", "90%");
			builder.AddComponentParameter(3, "Height", "95%");
			builder.AddComponentParameter(4, "HideCloseButton", true);
			builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClickCancel));
			// Body and Footer are handed to SuperDialog as render fragments, so they run inside
			// the dialog's own rendering.
			builder.AddAttribute(6, "Body", new RenderFragment(RenderBody));
			builder.AddAttribute(58, "Footer", new RenderFragment(RenderFooter));
			builder.CloseComponent();
		}

		private void RenderBody(RenderTreeBuilder builder)
		{
			// Without parameters, a warning is shown in place of any notebook content.
			if (NotebookDialogParameters == null)
			{
				builder.OpenComponent<GeneralErrorComponent>(55);
				builder.AddComponentParameter(56, "IsWarning", true);
				builder.AddComponentParameter(57, "AdditionalMessage", L["Notebook.NoValidParameters"].Value);
				builder.CloseComponent();
				return;
			}

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "tw-flex tw-flex-col tw-space-y-3 tw-flex-1 tw-h-full tw-overflow-hidden");

			if (NotebookDialogParameters.Notebooks != null && NotebookDialogParameters.Notebooks.Any())
			{
				builder.OpenElement(9, "div");
				// At Page 0 only Next can appear, so justify-end pushes it right. Otherwise
				// justify-between spreads Previous and Next apart.
				builder.AddAttribute(10, "class", "tw-flex tw-items-center tw-space-x-2 " + (NotebookDialogParameters.Page == 0 ? "tw-justify-end" : "tw-justify-between"));

				if (NotebookDialogParameters.Page > 0)
				{
					builder.OpenElement(11, "button");
					builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-3 focus:tw-outline-none");
					builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnPreviousClicked));
					builder.AddMarkupContent(14, "<i class=\"fas fa-angle-left tw-text-sm\"></i>");
					builder.OpenElement(15, "span");
					builder.AddAttribute(16, "class", "tw-font-Roboto tw-text-xs");
					builder.AddContent(17, L["Action.Previous"].Value);
					builder.CloseElement();
					builder.CloseElement();
				}

				if (NotebookDialogParameters.Page + 1 < NotebookDialogParameters.Notebooks.Count)
				{
					builder.OpenElement(18, "button");
					builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-3 focus:tw-outline-none");
					builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnNextClicked));
					builder.OpenElement(21, "span");
					builder.AddAttribute(22, "class", "tw-font-Roboto tw-text-xs");
					builder.AddContent(23, L["Action.Next"].Value);
					builder.CloseElement();
					builder.AddMarkupContent(24, "<i class=\"fas fa-angle-right tw-text-sm\"></i>");
					builder.CloseElement();
				}

				builder.CloseElement();
			}

			if (!string.IsNullOrEmpty(NotebookDialogParameters.NavigateFromTitle))
			{
				builder.OpenElement(25, "div");
				builder.AddAttribute(26, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-secondary");
				builder.AddContent(27, NotebookDialogParameters.NavigateFromTitle);
				builder.CloseElement();
			}

			// This row depends on EntityLinks, not on the resolved notebooks. If no id resolves,
			// it shows the Findings label with no buttons.
			if (NotebookDialogParameters.EntityLinks != null && NotebookDialogParameters.EntityLinks.Any())
			{
				builder.OpenElement(28, "div");
				builder.AddAttribute(29, "class", "tw-flex tw-items-center tw-justify-between");

				if (NavigationNotebooks != null)
				{
					builder.OpenElement(30, "div");
					builder.AddAttribute(31, "class", "tw-flex tw-w-full tw-items-center tw-space-x-4 tw-flex-1");
					builder.OpenElement(32, "span");
					builder.AddAttribute(33, "class", "tw-font-Poppins tw-font-semibold tw-text-base tw-text-secondary");
					builder.AddContent(34, L["Notebook.Findings"].Value);
					builder.CloseElement();

					foreach (var notebook in NavigationNotebooks)
					{
						builder.OpenElement(35, "button");
						builder.AddAttribute(36, "class", "tw-flex tw-items-center tw-justify-center tw-rounded-lg tw-px-2 tw-py-1 tw-space-x-2 tw-border tw-border-primary focus:tw-outline-none " + GetActiveClass(notebook));
						// A C# foreach gives each iteration its own variable, so each button's
						// lambda passes its own notebook.
						builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => HandleNavigationLinkClicked(notebook)));
						builder.OpenElement(38, "span");
						builder.AddAttribute(39, "class", "tw-font-Roboto tw-text-xs");
						builder.AddContent(40, notebook.Name);
						builder.CloseElement();
						builder.CloseElement();
					}

					builder.CloseElement();
				}

				if (NotebookDialogParameters?.Notebook != null)
				{
					// The go-to link renders only for users who satisfy the AnalysisManagePolicy
					// authorization policy.
					builder.OpenComponent<AuthorizeView>(41);
					builder.AddComponentParameter(42, "Policy", "AnalysisManagePolicy");
					builder.AddAttribute(43, "Authorized", new RenderFragment<AuthenticationState>(context => authorizedBuilder =>
					{
						authorizedBuilder.OpenElement(44, "div");
						authorizedBuilder.AddAttribute(45, "class", "tw-font-Poppins tw-font-semibold tw-text-base tw-text-secondary tw-text-right tw-flex-shrink-0 tw-cursor-pointer hover:tw-text-primary");
						// The notebook is read when the click happens, so the link follows
						// whichever notebook is current at that moment.
						authorizedBuilder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToNotebook(NotebookDialogParameters.Notebook)));
						// The notebook name fills the placeholder in the localized format string.
						authorizedBuilder.AddContent(47, string.Format(L["Notebook.GoTo"].Value, NotebookDialogParameters?.Notebook?.Name));
						authorizedBuilder.CloseElement();
					}));
					builder.CloseComponent();
				}

				builder.CloseElement();
			}

			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "tw-flex-1 tw-overflow-hidden");
			if (Ready)
			{
				builder.OpenComponent<ExploreView>(50);
				builder.AddComponentParameter(51, "Notebook", NotebookDialogParameters?.Notebook);
				// CurrentTab is cast to a nullable value to match the InitialViewType parameter's
				// type.
				builder.AddComponentParameter(52, "InitialViewType", (ENotebookViewType?)CurrentTab);
				builder.AddComponentParameter(53, "ProcessMapSettings", CurrentProcessMapSettings);
				builder.AddComponentParameter(54, "ReadOnly", true);
				builder.CloseComponent();
			}
			builder.CloseElement();

			builder.CloseElement();
		}

		private void RenderFooter(RenderTreeBuilder builder)
		{
			builder.OpenElement(59, "div");
			builder.AddAttribute(60, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
			builder.OpenComponent<SuperButton>(61);
			// Uses the same handler as the dialog's own close event, so both routes raise
			// OnCancel.
			builder.AddComponentParameter(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClickCancel));
			builder.AddComponentParameter(63, "ButtonStyle", ButtonStyle.Outline);
			builder.AddComponentParameter(64, "ButtonClassColor", "danger");
			builder.AddAttribute(65, "ChildContent", new RenderFragment(contentBuilder => contentBuilder.AddContent(66, L["Action.Close"].Value)));
			builder.CloseComponent();
			builder.CloseElement();
		}
	}
}
