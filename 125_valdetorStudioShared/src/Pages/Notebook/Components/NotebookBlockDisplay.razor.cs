/*
 * A Blazor component that shows one notebook block. On initialization it looks up the block's view
 * mapper, subscribes to the block's executed and cleared events, and chooses what to show: a
 * warning or error panel, a pending-execution status panel, or the block's own view component in
 * permanent mode. When either event fires, the same choice is made again and a re-render is
 * requested through InvokeAsync. The block view receives an OnUpdate callback; when it reports a
 * changed block, the component stamps user and modification data, optionally regenerates the
 * title, and asks the notebook to execute from that block.
 */
using valdetor.Studio.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.Roles;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.Helpers;
using valdetor.ComponentBus;
using valdetor.Services;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
    public partial class NotebookBlockDisplay : ComponentBase, IDisposable
    {
        /// <summary>
        /// Supplied by an ancestor as a cascading value; used for the current user, project and
        /// tenant ids when building the block view and when stamping modifications.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        /// <summary>
		/// the render fragment that is displayed
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "BL0007:Component parameters should be auto properties", Justification = "Set by the component itself")]
		[Parameter]
        public RenderFragment ChildContent { get; set; }

        [Inject]
        public ValdetorViewFactory ValdetorViewFactory { get; set; }

        [Inject]
        private Microsoft.Extensions.Logging.ILogger<NotebookBlockDisplay> Logger { get; set; }

        #region Properties

        /// <summary>
        /// Notebook block that is displayed by this component
        /// </summary>
        [Parameter]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "BL0007:Component parameters should be auto properties", Justification = "Set by the component itself")]
        public valdetor.Engine.Blocks.BaseBlock Block { get; set; }

		/// <summary>
		/// Block type of this block, taken from its view mapper
		/// </summary>
		public valdetor.Studio.Types.EBlockType BlockType { get; private set; }

        /// <summary>
		/// The view Type for this block, which will be rendered using this component
		/// </summary>
		public Type ViewType { get; private set; }

        /// <summary>
		/// Is the viewtype a BlankView class
		/// </summary>
		public bool IsBlankView { get; private set; }

        /// <summary>
        /// Reference of the rendered block component.
        /// </summary>
        public object ChildView { get; private set; }

		/// <summary>
		/// The notebook we should be writing the block into
		/// </summary>
		public valdetor.Engine.Blocks.ValdetorNotebook Notebook { get; private set; }

		#endregion

		/// <summary>
		/// Returns early when Block is null or no mapper is found for its operator type name,
		/// leaving ChildContent as passed in and adding no event subscriptions. Any exception is
		/// logged rather than rethrown, so one failing block does not stop the page.
		/// </summary>
		protected override void OnInitialized()
        {
			try
            {
                if (Block == null)
                {
                    return;
                }

                if (Block.Notebook != null)
                {
                    Notebook = Block.Notebook;
                }

				// If the factory was not injected, the null-conditional yields null and the method
				// returns below.
				valdetor.BlockViews.ValdetorViewMapper blockMapper = ValdetorViewFactory?.GetMapper(Block.GetOperatorTypeName(), false);

                if (blockMapper == null)
                {
                    return;
                }

                BlockType = blockMapper.BlockType;

				// Both events share one handler, so clearing a block re-runs the same state check
				// as executing it; Dispose removes these subscriptions.
				Block.ExecutedEvent += OnBlockExecuted;

				Block.ClearedEvent += OnBlockExecuted;

				// The order sets precedence: a warning wins over an error, and both win over the
				// pending status. Only a block that has executed without a warning or error gets
				// its real view. For example, a block with both HasWarning and HasError true shows
				// the warning panel with WarningMessage.
				if (Block.HasWarning)
				{
					// Display warning component instead of the block content
					ChildContent = GenerateErrorPanel(Block.WarningMessage, true, Block.ErrorException);
				}
				else if (Block.HasError)
				{
					// Display Error component instead of the block content
					ChildContent = GenerateErrorPanel(Block.ErrorMessage, false, Block.ErrorException);
				}
				else if (!Block.HasExecuted)
				{
					// Display a status component instead of the block content
					ChildContent = GenerateStatusPanel(statusMessage: "Pending Execution");
				}
				else
				{
					// Render the permanent view
					ChildContent = CreateContentRenderFragment(Block, valdetor.BlockViews.EBlockViewMode.PermanentView);
				}
			}
			catch (Exception e)
			{
				Logger?.LogError(e, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
			}
		}

		/// <summary>
		/// Declared async void because the event delegate returns nothing, so exceptions from
		/// HandleBlockExecuted do not reach the code that raised the event.
		/// </summary>
		private async void OnBlockExecuted(valdetor.Engine.Blocks.BaseBlock block)
		{
			await HandleBlockExecuted();
		}

		/// <summary>
		/// Unsubscribing stops the block from holding a reference to this disposed component;
		/// removing a handler that was never added has no effect.
		/// </summary>
		public void Dispose()
		{
			if (Block != null)
			{
				Block.ExecutedEvent -= OnBlockExecuted;
				Block.ClearedEvent -= OnBlockExecuted;
			}
		}
    
        /// <summary>
        /// Repeats the choice made in OnInitialized, then requests a render. InvokeAsync is used
        /// because the events may be raised outside the renderer's synchronization context.
        /// </summary>
        private async Task HandleBlockExecuted()
		{
			if (Block == null)
				return;
			if (Block.HasWarning)
			{
				ChildContent = GenerateErrorPanel(Block.WarningMessage, true, Block.ErrorException);
			}
			else if (Block.HasError)
			{
				// Display Error component instead of the block content
				ChildContent = GenerateErrorPanel(Block.ErrorMessage, false, Block.ErrorException);
			}
			else if (!Block.HasExecuted)
			{
				// Display a status component instead of the block content
				ChildContent = GenerateStatusPanel(statusMessage: "Pending Execution");
			}
			else
			{
				// Render the permanent view
				ChildContent = CreateContentRenderFragment(Block, EBlockViewMode.PermanentView);
			}

			// Ensure re-render
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// The message, warning flag and exception are captured now, but GeneralErrorComponent is
		/// built only when the fragment renders. Render errors are shown through MessageService
		/// instead of propagating.
		/// </summary>
		private RenderFragment GenerateErrorPanel(string errorMessage, bool isWarning, Exception exception = null)
		{
			return builder =>
			{
				try
				{

					builder.OpenComponent<GeneralErrorComponent>(0);
					builder.AddAttribute(1, "AdditionalMessage", errorMessage);
					builder.AddAttribute(2, "Exception", exception);
					builder.AddAttribute(3, "IsWarning", isWarning);
					builder.CloseComponent();
				}
				catch (Exception renderError)
				{
					MessageService?.ShowError(renderError);
				}
			};
		}

		/// <summary>
		/// Follows the same deferred pattern as the error panel, with a single StatusMessage
		/// parameter.
		/// </summary>
		private RenderFragment GenerateStatusPanel(string statusMessage)
		{
			return builder =>
			{
				try
				{
					builder.OpenComponent<GeneralStatusComponent>(0);
					builder.AddAttribute(1, "StatusMessage", statusMessage);
					builder.CloseComponent();
				}
				catch (Exception ex)
				{
					MessageService?.ShowError(ex);
				}
			};
		}

		/// <summary>
		/// Builds a render fragment for the Block based on the block and mode
		/// </summary>
		private RenderFragment CreateContentRenderFragment(valdetor.Engine.Blocks.BaseBlock baseBlock, valdetor.BlockViews.EBlockViewMode viewMode)
        {
			// ViewType and IsBlankView are set each time this fragment renders, not when it is
			// created.
			return async builder =>
            {
				try
                {
                    var currentUser = ApplicationState.GetCurrentUser();

                    ViewType = ValdetorViewHelper.GetViewSafely(ValdetorViewFactory, baseBlock, false);
					if (ViewType == typeof(BlankView))
					{
						IsBlankView = true;
					}
					else
						IsBlankView = false;

					// The view type is known only at runtime, so the non-generic OpenComponent is
					// used, and each attribute below is matched by name against the view's
					// parameters.
					builder.OpenComponent(0, ViewType);

					builder.AddAttribute(1, "ExistingBlock", baseBlock);
					builder.AddAttribute(2, "ViewMode", viewMode);
					builder.AddAttribute(3, "ViewMode", viewMode);
					builder.AddAttribute(4, "CurrentUserId", currentUser.UserId);
					builder.AddAttribute(5, "CurrentUserDisplayName", currentUser.DisplayName);
					// The null-conditionals let a block without a notebook or investigation pass
					// null ids.
					builder.AddAttribute(6, "NotebookId", Block?.Notebook?.NotebookId);
					builder.AddAttribute(7, "InvestigationId", Block?.Notebook?.Investigation?.InvestigationId);
					builder.AddAttribute(8, "ProjectId", ApplicationState.GetCurrentProjectId());
					builder.AddAttribute(9, "TenantId", ApplicationState.GetCurrentTenantId());

					// When the child view reports a changed block, this component adopts it as its
					// Block and runs UpdateBlock; a null block is ignored.
					builder.AddAttribute(10, "OnUpdate", EventCallback.Factory.Create<valdetor.Engine.Blocks.BaseBlock>(this, async (block) =>
					{
						if (block != null)
						{
							Block = block;
							await UpdateBlock(block);
						}
					}));
				
					// Keeps the rendered view instance, converted to ViewType, in ChildView.
					builder.AddComponentReferenceCapture(11, (inst) =>
					{
						ChildView = Convert.ChangeType(inst, ViewType);
					});

					builder.CloseComponent();
				}
				catch (Exception exception)
                {
					MessageService?.ShowError(exception);
				}
			};
        }
			
		/// <summary>
		/// Notebook is only set in OnInitialized from Block.Notebook; if it is null, the resulting
		/// exception is caught and shown through MessageService. Ends by calling
		/// Notebook.ExecuteFromBlock with the stamped block.
		/// </summary>
		private async Task UpdateBlock(valdetor.Engine.Blocks.BaseBlock block)
		{
			try
			{
				Notebook.ModifiedByUserId = ApplicationState.GetCurrentUserId();
				block.ModifiedByUserId = ApplicationState.GetCurrentUserId();
				block.DateModified = DateTime.UtcNow;
				block.FeedbackRequired = false;
				// For example, a 450-character English description becomes a title made of
				// characters 0 to 299. A blank or whitespace-only description leaves the existing
				// title unchanged.
				if (block.AutoTitle)
				{
					var title = block.OperatorToEnglish();
					if (!String.IsNullOrWhiteSpace(title))
					{
						if (title.Length > 300)
							title = title.Substring(0, 300);
						block.Title = title;
					}
				}
				Notebook.ExecuteFromBlock(block);
			}
			catch (Exception exception)
			{
				MessageService?.ShowError(exception);
			}
		}



		/// <summary>
		/// Wraps ChildContent in a relatively positioned outer div and an inner div that scrolls
		/// vertically, hides horizontal overflow and adds padding.
		/// </summary>
		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-relative");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "tw-overflow-y-auto tw-overflow-x-hidden tw-p-4");
            __builder.AddContent(4, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
