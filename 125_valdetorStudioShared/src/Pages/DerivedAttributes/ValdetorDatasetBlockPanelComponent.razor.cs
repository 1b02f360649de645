/*
 * Shows one enrichment block as a panel inside a dataset notebook. On initialization it fixes an
 * Id, subscribes to ErrorEvent on the session bus when a bus is present, builds the content
 * fragment for the block's view, and adds itself to the cascaded notebook's Panels list. Error and
 * status events whose entity id matches this block replace the content fragment with an error or
 * status component and trigger a re-render. Commands go to the parent through OnCommandCallback
 * together with the current block; a Remove command also takes the panel out of the notebook's
 * list. Dispose unsubscribes every stored subscription.
 */
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    public partial class ValdetorDatasetBlockPanelComponent : IDisposable
    {
        /// <summary>
        /// Provides the project id and tenant id that are passed to the block's view.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Owns the Panels list that this panel adds itself to on initialization and leaves on
        /// Remove.
        /// </summary>
        [CascadingParameter]
        public ValdetorDatasetNotebookComponent DatasetNotebookComponent { get; set; }

        [Parameter]
        public EnrichmentBlock Block { get; set; }

        [Parameter]
        public bool ReadOnlyMode { get; set; }

        [Parameter]
        public Guid NotebookId { get; set; }

        [Parameter]
        public bool HideParameters { get; set; }

        /// <summary>
        /// Receives a tuple of the command and the block that is current when the command is
        /// raised.
        /// </summary>
        [Parameter]
        public EventCallback<(EOperatorBlockCommand command, EnrichmentBlock block)> OnCommandCallback { get; set; }

        [Parameter]
        public bool PreviewMode { get; set; }

        /// <summary>
        /// Changed only through CollapseContent.
        /// </summary>
        public bool IsCollapsed { get; set; } = false;

        /// <summary>
        /// Initially holds the block's view in Standard mode. It is replaced by the error or status
        /// panel when a matching event arrives.
        /// </summary>
        public RenderFragment ContentPanelRenderFragment { get; set; }

        [Inject]
        public MessageService MessageService { get; set; } = default!;

        [Inject]
        public ISessionBus SessionBus { get; set; }

        [Inject]
        public ValdetorViewFactory ValdetorViewFactory { get; set; } = default!;

        public Logger<ValdetorDatasetBlockPanelComponent> Log { get; set; }

        /// <summary>
        /// Set while the content fragment renders, from the view factory's lookup for the block.
        /// </summary>
        public Type ViewType { get; set; }

        public ValdetorDatasetBlockPanelHeaderComponent PanelHeader { get; set; }

        /// <summary>
        /// Equals the block's EnrichmentBlockId, or a fresh Guid when no block is given.
        /// </summary>
        public Guid Id { get; set; }

        private bool IsLoading { get; set; } = false;

        /// <summary>
        /// HasError and IsWarning are set by HandlePanelError, and nothing in this class clears
        /// them.
        /// </summary>
        public bool HasError { get; set; }
        public bool IsWarning { get; set; }
        public bool HasExecuted { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Holds the ids returned by SessionBus.Subscribe. It stays null when no bus is injected,
        /// and Dispose tolerates that.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }

        protected override void OnInitialized()
        {
            // With no block a random Id is used; with a block, a null EnrichmentBlockId throws
            // ArgumentNullException.
            if (this.Block == null)
            {
                this.Id = Guid.NewGuid();
            }
            else
            {
                ArgumentNullException.ThrowIfNull(this.Block.EnrichmentBlockId, nameof(this.Block.EnrichmentBlockId));

                this.Id = this.Block.EnrichmentBlockId.Value;
            }

            // Only ErrorEvent is subscribed here.
            if (this.SessionBus != null)
            {
                this.Subscriptions = new List<Guid>()
            {
                this.SessionBus.Subscribe<ErrorEvent>(async x => await this.HandlePanelError(x))
            };
        }

            // Created once here; the block passed now is captured by the fragment.
            this.ContentPanelRenderFragment = CreateContentRenderFragment(Block, EBlockViewMode.Standard);

            // The panel registers itself with the notebook; CommandRaised removes it again on
            // Remove.
            DatasetNotebookComponent?.Panels?.Add(this);
        }

        /// <summary>
        /// Handles errors that occur during the execution of a panel process.
        /// </summary>
        /// <param name="blockErrorEvent">The error event containing details about the error that occurred, including error message, exception, and flags indicating if the error is a warning.</param>
        public async Task HandlePanelError(ErrorEvent blockErrorEvent)
        {
            // Events whose EntityId differs from this block's id are ignored, and with no block
            // the nullable id is null.
            if (this.Block?.EnrichmentBlockId == blockErrorEvent.EntityId)
            {
                this.HasError = true;
                this.ErrorMessage = blockErrorEvent.ErrorMessage;
                this.IsWarning = blockErrorEvent.IsWarning;
                // The block's view stays hidden until ContentPanelRenderFragment is assigned
                // again.
                this.ContentPanelRenderFragment = GenerateErrorPanel(this.ErrorMessage, blockErrorEvent.IsWarning, blockErrorEvent.Exception);

                // The handler can run from a bus callback, so the re-render is marshalled through
                // InvokeAsync.
                await this.InvokeAsync(this.StateHasChanged);
            }
        }

        /// <summary>
        /// Works like HandlePanelError, but shows a GeneralStatusComponent with the status message
        /// and leaves the error flags untouched.
        /// </summary>
        public async Task HandlePanelStatus(ExcecutionStatusEvent excecutionStatusEvent)
        {
            if (this.Block?.EnrichmentBlockId == excecutionStatusEvent.EntityId)
            {
                this.ContentPanelRenderFragment = GenerateStatusPanel(excecutionStatusEvent.StatusMessage);

                await this.InvokeAsync(this.StateHasChanged);
            }
        }

        /// <summary>
        /// Generates an error panel component render fragment to display error information.
        /// </summary>
        /// <param name="errorMessage">The error message to be displayed in the panel.</param>
        /// <param name="isWarning">A boolean flag indicating whether the error is considered a warning.</param>
        /// <param name="exception">The exception associated with the error, or null if no exception occurred.</param>
        /// <returns>A RenderFragment containing the error panel component with the specified error details.</returns>
        public RenderFragment GenerateErrorPanel(string errorMessage, bool isWarning, Exception exception = null)
        {
            // The arguments are captured by the lambda and applied only when the fragment renders;
            // the exception may be null.
            RenderFragment result = (builder) =>
            {
                try
                {
                    builder.OpenComponent(0, typeof(GeneralErrorComponent));
                    builder.AddAttribute(1, "AdditionalMessage", errorMessage);
                    builder.AddAttribute(2, "Exception", exception);
                    builder.AddAttribute(3, "IsWarning", isWarning);
                    builder.CloseComponent();
                }
                catch (Exception ex)
                {
                    this.MessageService?.ShowError(ex);
                }
            };
            return result;
        }

        private RenderFragment GenerateStatusPanel(string statusMessage)
        {
            RenderFragment result = (builder) =>
            {
                try
                {
                    builder.OpenComponent(0, typeof(GeneralStatusComponent));
                    builder.AddAttribute(1, "StatusMessage", statusMessage);
                    builder.CloseComponent();
                }
                catch (Exception ex)
                {
                    this.MessageService?.ShowError(ex);
                }
            };
            return result;
        }

        /// <summary>
        /// The tuple takes Block as it is at the moment of the call. On Remove the panel leaves the
        /// notebook's list before the parent is told, and the callback is not awaited.
        /// </summary>
        private void CommandRaised(valdetor.Shared.Enums.EOperatorBlockCommand command)
        {
            var commandTuple = (command, this.Block);
            if (commandTuple.command == EOperatorBlockCommand.Remove)
            {
                DatasetNotebookComponent?.Panels?.Remove(this);
            }

            this.OnCommandCallback.InvokeAsync(commandTuple);
        }

        private void CollapseContent(bool collapsedState)
        {
            this.IsCollapsed = collapsedState;
        }

        /// <summary>
        /// Creates a RenderFragment for a given block and view mode.
        /// </summary>
        /// <param name="block"> The block to create the view for.</param>
        /// <param name="viewMode"> The view mode to use for rendering.</param>
        private RenderFragment CreateContentRenderFragment(EnrichmentBlock block, EBlockViewMode viewMode)
        {
            try
            {
                // The view type is looked up while the fragment renders, not when the fragment is
                // created.
                RenderFragment result = (builder) =>
                {
                    this.ViewType = ValdetorViewHelper.GetViewSafely(this.ValdetorViewFactory, block);

                    builder.OpenComponent(0, this.ViewType);
                    builder.AddAttribute(1, nameof(ValdetorDatasetOperatorViewBase.ExistingBlock), block);
                    builder.AddAttribute(2, nameof(ValdetorDatasetOperatorViewBase.ViewMode), viewMode);
                    builder.AddAttribute(3, nameof(ValdetorDatasetOperatorViewBase.NotebookId), this.NotebookId);
                    builder.AddAttribute(4, nameof(ValdetorDatasetOperatorViewBase.ProjectId), this.ApplicationState.GetCurrentProjectId());
                    // The tenant id is read from the current project in the application state
                    // container.
                    builder.AddAttribute(5, nameof(ValdetorDatasetOperatorViewBase.TenantId), this.ApplicationState.ApplicationStateContainer.CurrentProject.TenantId);
                    // A null updated block is ignored. A non-null one replaces Block and raises
                    // UpdateForm, so the parent receives (UpdateForm, updatedBlock).
                    builder.AddAttribute(6, nameof(ValdetorDatasetOperatorViewBase.OnUpdate), EventCallback.Factory.Create(this, new Action<EnrichmentBlock>((updatedBlock) =>
                    {
                        if (updatedBlock != null)
                        {
                            this.Block = updatedBlock;
                            this.CommandRaised(EOperatorBlockCommand.UpdateForm);
                        }
                    })));
                    builder.CloseComponent();
                };
                return result;
            }
            catch (Exception ex)
            {
                Log?.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                // When creation throws, an error panel titled "Error Creating View" is shown in
                // place of the block's view.
                return GenerateErrorPanel("Error Creating View", false, ex);
            }
        }

        /// <summary>
        /// Removes each session-bus subscription so the handlers stop firing after the panel is
        /// gone.
        /// </summary>
        public void Dispose()
        {
            this.Subscriptions?.ForEach(x => this.SessionBus?.Unsubscribe(x));
        }
    }
}
