/*
 * Shows a calculator block's view inside a dashboard panel, with the panel title above it and
 * status or error messages in its place when needed. On initialization and on each refresh, Update
 * takes the title from DashboardPanel, applies colors, and builds a RenderFragment that creates
 * the view type ValdetorViewHelper picks for the parent CalculatorBlock, passing it the block,
 * ids, user, theme colors, selector and panel. BuildRenderTree then picks one state: refreshing,
 * error, title plus calculator view, or pending execution, the last shown until HasExecuted is
 * true. Failures are caught and stored in ErrorMessage and ErrorState instead of being thrown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using valdetor.BlockViews;
using valdetor.Studio.Dashboard.Panels;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.ApplicationThemeManager;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard.Panels.Calculator
{
	public class CalculatorDashboardComponent : DashboardPanelComponentBase
	{
		[Inject]
		public required ILogger<CalculatorDashboardComponent> Log { get; set; }

		/// <summary>
		/// Holds the rendered child view, assigned by the reference capture each time the fragment
		/// renders; null before the first render.
		/// </summary>
		public object ChildView { get; private set; }

		/// <summary>
		/// Null until LoadDisplayView succeeds; if the parent block is not a CalculatorBlock, any
		/// fragment from an earlier Update is kept.
		/// </summary>
		public RenderFragment CalculatorDisplay { get; private set; }

		/// <summary>
		/// Unlike the other state properties, this has a public setter; BuildRenderTree reads it
		/// only once HasExecuted is true.
		/// </summary>
		public bool ErrorState
		{
			get;
			set;
		}

		public string ErrorMessage { get; private set; }

		/// <summary>Gets a value indicating whether the component has finished its first render.</summary>
		public bool IsReady { get; private set; } = false;

		/// <summary>
		/// Set while the fragment renders, not when the view type is chosen, so it reflects the
		/// last render.
		/// </summary>
		public bool IsBlankView { get; private set; } = false;

		/// <summary>
		/// Update already catches its own failures, so this catch mainly covers base.OnInitialized.
		/// </summary>
		protected override void OnInitialized()
		{

			try
			{
				Update();

				base.OnInitialized();
			}
			catch (Exception er)
			{
				ErrorMessage = er.Message;
				ErrorState = true;
			}
		}

		/// <summary>
		/// The steps run in this order: title, colors, then view. An exception escaping a step
		/// skips the later steps and becomes the error state.
		/// </summary>
		void Update()
		{
			try
			{
				LoadComponentParameters();
				SetColors();
				LoadDisplayView();
			}
			catch (Exception er)
			{
				ErrorMessage = er.Message;
				ErrorState = true;
			}
		}

		public override async Task UpdatePanel()
		{
			await RefreshPanel();
		}

		/// <summary>
		/// Puts the component into its error state with the given message.
		/// </summary>
		/// <param name="errorMessage">The error message from the failed load operation.</param>
		public void HandleLoadError(string errorMessage)
		{
			ErrorMessage = errorMessage;
			ErrorState = true;
		}

		/// <summary>
		/// Rendering once more after the first render lets markup that reads IsReady update.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				IsReady = true;
				await InvokeAsync(this.StateHasChanged);
			}
		}

		public override void LoadComponentParameters()
		{
			try
			{
				// A missing panel gives an empty title rather than an error.
				if (DashboardPanel != null)
					Title = DashboardPanel.Title;
				else
					Title = string.Empty;
			}
			catch (Exception er)
			{
				ErrorMessage = er.Message;
				ErrorState = true;
			}
		}

		/// <summary>
		/// Clearing the error first keeps a past failure from hiding the rebuilt view. Update runs
		/// synchronously before the flag is set, so "Refreshing..." shows only between the two
		/// renders.
		/// </summary>
		public override async Task RefreshPanel()
		{
			ErrorState = false;
			ErrorMessage = null;
			Update();
			RefreshingPanel = true;
			await InvokeAsync(() => StateHasChanged());
			RefreshingPanel = false;
			await InvokeAsync(() => StateHasChanged());

		}
		void LoadDisplayView()
		{
			try
			{
				// If there is no block or its parent is not a CalculatorBlock, nothing changes and
				// no error is set.
				if (DashboardBlock?.ParentBlock is CalculatorBlock block)
				{
					var viewType = ValdetorViewHelper.GetViewSafely(ViewFactory, block, false);
					if (viewType != null)
						CalculatorDisplay = CreateContentRenderFragment(block, viewType);
					else
					{
						ErrorMessage = "Unable to generate view.";
						ErrorState = true;
					}
				}
			}
			catch (Exception er)
			{
				// The log entry names the class and the current method.
				Log.LogError(er, this.GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod());
				ErrorMessage = "Unable to generate view.";
				ErrorState = true;
			}
			

		}
		/// <summary>
		/// The lambda runs at render time, not when the fragment is created, so errors set here
		/// only show on a later render.
		/// </summary>
		private RenderFragment CreateContentRenderFragment(CalculatorBlock block, Type viewType) => builder =>
		{
			try
			{
				if (viewType == typeof(BlankView))
				{
					IsBlankView = true;
				}
				else
				{
					IsBlankView = false;
				}

				builder.OpenComponent(0, viewType);
				builder.AddAttribute(1, "ExistingBlock", block);
				builder.AddAttribute(2, "IsDisplayingOnDashboard", true);
				builder.AddAttribute(3, "ViewMode", EBlockViewMode.DashboardView);
				// The null-conditional chain passes null when the notebook or investigation is
				// missing.
				builder.AddAttribute(4, "NotebookId", block?.Notebook?.NotebookId);
				builder.AddAttribute(5, "InvestigationId", block?.Notebook?.Investigation?.InvestigationId);
				builder.AddAttribute(6, "ProjectId", ProjectId);
				builder.AddAttribute(7, "CurrentUserId", this.UserId);
				builder.AddAttribute(8, "CurrentUserDisplayName", this.UserDisplayName);
				builder.AddAttribute(9, "TenantId", this.TenantId);
				builder.AddAttribute(10, "Colors", this.ThemeColors);
				// The as cast passes null when the selector is of another type.
				builder.AddAttribute(11, "FullCalculatorSelector", this.DashboardBlock?.DataSelector as valdetor.Engine.Blocks.Selectors.SelectorFullCalculator);
				builder.AddAttribute(12, "PanelReference", DashboardPanel);
				builder.AddComponentReferenceCapture(13, inst =>
				{
					// The instance is already of viewType, so ChangeType returns it as it is.
					this.ChildView = Convert.ChangeType(inst, viewType);
				});
				builder.CloseComponent();
			}
			catch (Exception er)
			{
				Log.LogError(er, this.GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod());
				ErrorMessage = "Unable to generate view.";
				ErrorState = true;
			}
		};

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "id", PanelInstanceId);
			builder.AddAttribute(2, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-2 " + DefaultCSS);
			builder.AddAttribute(3, "style", StyleText);
			// Refreshing takes precedence over both the error and content states.
			if (RefreshingPanel)
			{
				builder.OpenComponent<GeneralStatusComponent>(4);
				builder.AddComponentParameter(5, "StatusMessage", "Refreshing...");
				builder.CloseComponent();
			}
			else if (HasExecuted)
			{
				if (ErrorState)
				{
					builder.OpenComponent<GeneralErrorComponent>(6);
					builder.AddComponentParameter(7, "AdditionalMessage", "Panel:" + ErrorMessage);
					builder.CloseComponent();
				}
				else
				{
					if (!DisableTitle)
					{
						builder.OpenElement(8, "div");
						builder.AddAttribute(9, "class", "tw-font-Poppins tw-text-base tw-font-light tw-truncate tw-flex-shrink-0 tw-flex tw-space-x-2 tw-items-center tw-px-4 tw-pt-4");
						builder.AddAttribute(10, "style", "color:" + PanelTitleColor + ";");
						builder.OpenElement(11, "div");
						builder.AddAttribute(12, "class", "tw-text-lg tw-truncate");
						builder.AddContent(13, Title);
						builder.CloseElement();
						builder.CloseElement();
					}
					if (!RefreshingPanel)
					{
						builder.OpenElement(14, "div");
						builder.AddAttribute(15, "class", "tw-grow tw-flex tw-overflow-hidden");
						// A null CalculatorDisplay adds nothing, leaving an empty growing
						// container.
						builder.AddContent(16, CalculatorDisplay);
						builder.CloseElement();
					}
				}
			}
			else
			{
				builder.OpenComponent<GeneralStatusComponent>(17);
				builder.AddComponentParameter(18, "StatusMessage", "Pending Execution");
				builder.CloseComponent();
			}
			builder.CloseElement();
		}
	}
}
