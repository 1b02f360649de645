/*
 * Shows one notebook block as a panel with a header, a body and a footer, plus the dashboard
 * panels linked to that block. On initialization it subscribes to session-bus error and
 * chart-refresh events and to the block's executed and cleared events, then picks the first body
 * fragment from the block's state. The body fragment is later replaced by an error panel, a status
 * panel or the block's own view, chosen by the block's current state. BuildRenderTree cascades
 * this instance to the header, body and footer, and their commands are passed up to the parent
 * through OnCommandCallback. Dispose removes every subscription and event handler that
 * OnInitialized added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.Shared.Components.Dashboard;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
    public class BlockPanelContainer : ComponentBase, IDisposable
    {
        /// <summary>
        /// The Block this container is displaying
        /// </summary>
        [Parameter]
        public required BaseBlock Block { get; set; }

        /// <summary>
        /// The project this container is displaying
        /// </summary>
        [Parameter]
        public required ValdetorProject Project { get; set; }

        /// <summary>
        /// Show the panel in read-only mode
        /// </summary>
        [Parameter]
        public bool ReadOnlyMode { get; set; }

        /// <summary>
        /// Hide the share button
        /// </summary>
        [Parameter]
        public bool HideShareButton { get; set; }

        /// <summary>
        /// The current tenant id, if available
        /// </summary>
        [Parameter]
        public Guid? TenantId { get; set; }

        /// <summary>
        /// The current user id, if available
        /// </summary>
        [Parameter]
        public Guid? UserId { get; set; }

        /// <summary>
        /// The current project id, if available
        /// </summary>
        [Parameter]
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// The current user non-anonymous display name, if available
        /// </summary>
        [Parameter]
        public string UserDisplayName { get; set; }

        /// <summary>
        /// Hides the parameter block of the header
        /// </summary>
        [Parameter]
        public bool HideParameters { get; set; }

        /// <summary>
        /// Hides the copy button of the header
        /// </summary>
        [Parameter]
        public bool HideCopyButton { get; set; }

        /// <summary>
        /// Do not allow the panel to collapse
        /// </summary>
        [Parameter]
        public bool KeepPanelOpen { get; set; }

        /// <summary>
        /// Is this panel being displayed in the notebook of a base knowledge module report?
        /// </summary>
        [Parameter]
        public bool IsBaseKnowledge { get; set; }

        /// <summary>
        /// Notifies the parent control that a block command has been raised
        /// </summary>
        [Parameter]
        public EventCallback<(EBlockCommand command, BaseBlock block)> OnCommandCallback { get; set; }

        /// <summary>
        /// An event the calling controll can use to add a dashboard block
        /// </summary>
        [Parameter]
        public EventCallback<(CalculatorBlock block, object paramSender)> OnAddCalculatorDashboardBlock { get; set; }

        /// <summary>
        /// Invoked with this instance from OnInitializedAsync, so it fires during initialization
        /// rather than after the first render.
        /// </summary>
        [Parameter]
        public EventCallback<BlockPanelContainer> OnPanelRendered { get; set; }

        /// <summary>
        /// Set by the content fragment each time it renders: true when the view factory resolves
        /// the block to BlankView, which also collapses the panel.
        /// </summary>
        public bool IsBlankView { get; set; }
        
        /// <summary>
        /// Passed to both BlockPanelContent and BlockPanelFooter; changed through CollapseContent
        /// by the header's collapse command or by a blank view.
        /// </summary>
        public bool IsCollapsed { get; set; }
        /// <summary>
        /// Holds the current body: an error panel, a status panel or the block's view fragment.
        /// Every state change replaces it, and BuildRenderTree hands it to BlockPanelContent.
        /// </summary>
        public RenderFragment ContentPanelRenderFragment { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ValdetorViewFactory ValdetorViewFactory { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Resolved again each time the content fragment renders, not when the fragment is created,
        /// and later used to type the captured ChildView.
        /// </summary>
        public Type ViewType { get; set; }
        /// <summary>
        /// These three references are filled by reference captures in BuildRenderTree, so they stay
        /// null until the first render.
        /// </summary>
        public BlockPanelHeader PanelHeader { get; set; }
        public BlockPanelContent PanelBody { get; set; }
        public BlockPanelFooter PanelFooter { get; set; }

        public Guid Id { get; set; }
        private bool IsLoading { get; set; }
        /// <summary>
        /// HasError is also true for warnings; IsWarning tells the two apart.
        /// </summary>
        public bool HasError { get; set; }
        public bool IsWarning { get; set; }

        public bool HasExecuted { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Tokens returned by SessionBus.Subscribe, kept so Dispose can unsubscribe each one.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }

        public object ChildView { get; private set; }

        /// <summary>
        /// Null until GenerateRelatedPanels runs, which happens either at initialization or the
        /// first time CollapseDashboardContent shows the panels.
        /// </summary>
        public List<DashboardRenderContentData> DashboardBlockDisplays { get; private set; }
        public DashboardContentGenerator DashboardPanelGenerator { get; private set; }

        [Parameter]
        public bool HideDashboardPanels { get; set; }
        /// <summary>
        /// While true, BuildRenderTree renders a loading component in place of BlockPanelContent.
        /// </summary>
        public bool RefreshingContent { get; private set; }

        /// <summary>
        /// The parent gets this instance from OnInitializedAsync, after subscriptions, ids and
        /// content are set up here.
        /// </summary>
        protected override void OnInitialized()
        {
            Subscriptions = new List<Guid>();
            // The bus handler gets errors for every entity; HandlePanelError ignores any whose
            // EntityId is not this block's id.
            Subscriptions.Add(this.SessionBus.Subscribe<ErrorEvent>(async x => await HandlePanelError(x)));
            Subscriptions.Add(this.SessionBus.Subscribe<RefreshValdetorChartsEvents>(async x => await RefreshContent()));

            // Executed and cleared both go to one handler, because that handler reads the block's
            // flags again instead of relying on the event type.
            Block.ExecutedEvent += OnBlockExecuted;
            Block.ClearedEvent += OnBlockExecuted;
            Id = Block.BlockId;
            HasExecuted = Block.HasExecuted;
            // Warning is checked before error, so a block that has both flags shows the warning
            // panel, in the same order HandleBlockExecuted uses.
            if (Block.HasWarning)
            {
                HasError = Block.HasWarning;
                ErrorMessage = Block.WarningMessage;
                IsWarning = true;
                ContentPanelRenderFragment = GenerateErrorPanel(Block.WarningMessage, IsWarning, Block.ErrorException);
            }
            else
            {
                if (Block.HasError)
                {
                    HasError = Block.HasError;
                    ErrorMessage = Block.ErrorMessage;
                    IsWarning = false;
                    ContentPanelRenderFragment = GenerateErrorPanel(Block.ErrorMessage, IsWarning, Block.ErrorException);
                }
                else
                {
                    if (!Block.HasExecuted)
                    {
                        ContentPanelRenderFragment = GenerateStatusPanel("Pending Execution");
                    }
                    else
                    {
                        ContentPanelRenderFragment = CreateContentRenderFragment(Block, EBlockViewMode.Content);
                    }
                }
            }

            // Must be created before GenerateRelatedPanels. GetDashboardRender reads it through a
            // null-conditional call, so without it every display's content would be null and
            // nothing would render.
            DashboardPanelGenerator = new DashboardContentGenerator(ProjectId, TenantId, UserId, UserDisplayName);
            if (!HideDashboardPanels)
            {
                // When the panels start hidden, the list stays null and is built only when
                // CollapseDashboardContent(false) is first called.
                DashboardBlockDisplays = GenerateRelatedPanels();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await OnPanelRendered.InvokeAsync(this);
        }

        /// <summary>
        /// Renders once with the flag set and once with it cleared. A render in between drops the
        /// BlockPanelContent component and then creates it again, rebuilding the block view.
        /// </summary>
        private async Task RefreshContent()
        {
            RefreshingContent = true;
            await InvokeAsync(StateHasChanged);
            RefreshingContent = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Pairs each dashboard block linked to this block with the first panel, across all project
        /// dashboards, whose InputBlockId matches that block's id. For example, with linked blocks
        /// A and B and only A's id used as a panel input, the result holds one entry, for A. An
        /// empty list comes back when there is no linked block list or no dashboards.
        /// </summary>
        private List<DashboardRenderContentData> GenerateRelatedPanels()
        {
            var result = new List<DashboardRenderContentData>();
            var blocks = GetLinkedDashboardBlocks();
            if (blocks == null)
                return result;
            var panels = Project?.Dashboards?.SelectMany(x => x.DashboardPanels);
            if (panels == null)
            {
                return result;
            }
            foreach (var dashboardBlock in blocks)
            {
                if (dashboardBlock == null)
                    continue;
                var panel = panels?.FirstOrDefault(x => x.InputBlockId == dashboardBlock.BlockId);
                if (panel == null)
                    continue;
                var body = GetDashboardRender(dashboardBlock, panel);
                result.Add(new DashboardRenderContentData(dashboardBlock, panel, body));
            }
            return result;
        }

        /// <summary>
        /// This handler is async void because the block events expect a void delegate; the work is
        /// done in HandleBlockExecuted.
        /// </summary>
        private async void OnBlockExecuted(BaseBlock block)
        {
            await HandleBlockExecuted();
        }

        /// <summary>
        /// Rebuilds the body from the block's flags in priority order: warning, then error, then
        /// pending, then content. Only the executed, error-free branch resets HasError and
        /// ErrorMessage. The final InvokeAsync moves the re-render onto the renderer's dispatcher,
        /// because block events may fire from other threads.
        /// </summary>
        private async Task HandleBlockExecuted()
        {
            if (Block.HasWarning)
            {
                // Goes through HandlePanelError, the same path the session bus uses, so bus errors
                // and block errors set identical state.
                await this.HandlePanelError(new ErrorEvent()
                {
                    EntityId = Block.BlockId,
                    ErrorMessage = Block.WarningMessage,
                    Exception = Block.ErrorException,
                    IsWarning = true
                });
            }
            else if (Block.HasError)
            {
                await this.HandlePanelError(new ErrorEvent()
                {
                    EntityId = Block.BlockId,
                    ErrorMessage = Block.ErrorMessage,
                    Exception = Block.ErrorException,
                    IsWarning = false
                });
            }
            else
            {
                if (!Block.HasExecuted)
                {
                    await HandlePanelStatus(new ExcecutionStatusEvent()
                    {
                        EntityId = Block.BlockId,
                        StatusMessage = "Pending Execution"
                    });
                }
                else
                {
                    ErrorMessage = string.Empty;
                    HasError = false;
                    ContentPanelRenderFragment = CreateContentRenderFragment(Block, EBlockViewMode.Content);
                }
            }

            await this.InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Applies only when the event's EntityId equals this block's id. With a null Block the
        /// comparison is false and nothing changes.
        /// </summary>
        public async Task HandlePanelError(ErrorEvent blockErrorEvent)
        {
            if (Block?.BlockId == blockErrorEvent.EntityId)
            {
                HasError = true;
                ErrorMessage = blockErrorEvent.ErrorMessage;
                IsWarning = blockErrorEvent.IsWarning;
                ContentPanelRenderFragment = GenerateErrorPanel(ErrorMessage, blockErrorEvent.IsWarning, blockErrorEvent.Exception);
                await this.InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Updates HasExecuted from the block but leaves the error flags as they are, so only the
        /// body fragment switches to the status message.
        /// </summary>
        public async Task HandlePanelStatus(ExcecutionStatusEvent excecutionStatusEvent)
        {
            if (Block?.BlockId == excecutionStatusEvent.EntityId)
            {
                HasExecuted = Block.HasExecuted;
                ContentPanelRenderFragment = GenerateStatusPanel(excecutionStatusEvent.StatusMessage);
                await this.InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Sends the container's current Block. Because OnUpdate replaces Block before raising
        /// Regenerate, the parent receives the updated block. The callback is started without being
        /// awaited.
        /// </summary>
        private void CommandRaised(EBlockCommand command)
        {
            var block = (command, Block);
            this.OnCommandCallback.InvokeAsync(block);
        }

        /// <summary>
        /// Called by the header's collapse command and by the content fragment when it finds a
        /// blank view.
        /// </summary>
        private async Task CollapseContent(bool collapsedState)
        {
            IsCollapsed = collapsedState;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Captures the message, warning flag and exception when the fragment is built. A failure
        /// while building the component is reported through MessageService instead of being thrown
        /// to the renderer.
        /// </summary>
        private RenderFragment GenerateErrorPanel(string errorMessage, bool isWarning, Exception exception = null)
        {
            return __builder =>
            {
                try
                {

                    __builder.OpenComponent<GeneralErrorComponent>(0);
                    __builder.AddAttribute(1, "AdditionalMessage", errorMessage);
                    __builder.AddAttribute(2, "Exception", exception);
                    __builder.AddAttribute(3, "IsWarning", isWarning);
                    __builder.CloseComponent();
                }
                catch (Exception ex)
                {
                    MessageService?.ShowError(ex);
                }
            };
        }

        /// <summary>
        /// Same pattern as GenerateErrorPanel, but with GeneralStatusComponent and a single
        /// message.
        /// </summary>
        private RenderFragment GenerateStatusPanel(string statusMessage)
        {
            return __builder =>
            {
                try
                {

                    __builder.OpenComponent<GeneralStatusComponent>(0);
                    __builder.AddAttribute(1, "StatusMessage", statusMessage);
                    __builder.CloseComponent();
                }
                catch (Exception ex)
                {
                    MessageService?.ShowError(ex);
                }
            };
        }

        /// <summary>
        /// The returned fragment resolves the view type, flags blank views and opens that view with
        /// the block and context ids, all at render time. baseBlock and viewMode are captured when
        /// the fragment is built.
        /// </summary>
        private RenderFragment CreateContentRenderFragment(BaseBlock baseBlock, EBlockViewMode viewMode)
        {
            return async __builder =>
            {
                try
                {
                    // GetViewSafely is used to resolve the component type for this block from the
                    // view factory.
                    ViewType = ValdetorViewHelper.GetViewSafely(ValdetorViewFactory, baseBlock);
                    var isBlank = ViewType == typeof(BlankView);
                    if (isBlank)
                    {
                        this.IsBlankView = true;
                        // A blank view collapses the body while it is still being built, and it is
                        // opened in the lines below anyway.
                        await this.CollapseContent(true);
                    }
                    else
                    {
                        this.IsBlankView = false;
                    }

                    __builder.OpenComponent(0, ViewType);
                    __builder.AddAttribute(1, "ExistingBlock", baseBlock);
                    __builder.AddAttribute(2, "ViewMode", viewMode);
                    __builder.AddAttribute(3, "CurrentUserId", UserId);
                    __builder.AddAttribute(4, "CurrentUserDisplayName", UserDisplayName);
                    // NotebookId and InvestigationId come from the container's current Block, not
                    // from baseBlock, and are null when the notebook or investigation is missing.
                    __builder.AddAttribute(5, "NotebookId", Block?.Notebook?.NotebookId);
                    __builder.AddAttribute(6, "InvestigationId", Block?.Notebook?.Investigation?.InvestigationId);
                    __builder.AddAttribute(7, "ProjectId", this.ProjectId);
                    __builder.AddAttribute(8, "TenantId", this.TenantId);
                    // The view reports an edited block here; a null block is ignored, and any
                    // other block replaces this container's Block and triggers a Regenerate
                    // command to the parent.
                    __builder.AddAttribute(9, "OnUpdate", EventCallback.Factory.Create<BaseBlock>(this, block =>
                    {
                        if (block != null)
                        {
                            // The View has returned a changed block.  This block needs to be updated so that the containing control can reference it.
                            this.Block = block;
                            this.CommandRaised(EBlockCommand.Regenerate);
                        }
                    }));
                    // Stores the rendered view instance in ChildView, converted with the same
                    // ViewType the component was opened with.
                    __builder.AddComponentReferenceCapture(10, inst =>
                    {
                        this.ChildView = Convert.ChangeType(inst, this.ViewType);
                    });
                    __builder.CloseComponent();
                }
                catch (Exception ex)
                {
                    MessageService?.ShowError(ex);
                }
            };
        }
        
        /// <summary>
        /// Passes a footer's add-calculator-dashboard request unchanged to the parent's callback.
        /// </summary>
        private async Task HandleOnAddCalculatorDashboardBlock((CalculatorBlock block, object paramSender) args)
        {
            await this.OnAddCalculatorDashboardBlock.InvokeAsync(args);
        }

        /// <summary>
        /// Returns the notebook's dashboard blocks whose ParentBlock is this block. The result is
        /// null when Block, its Notebook or the DashboardBlocks list is null.
        /// </summary>
        private List<DashboardBlock> GetLinkedDashboardBlocks()
        {
            return Block?.Notebook?.DashboardBlocks?.Where(x => x.ParentBlock?.BlockId == Block.BlockId).ToList();
        }

        /// <summary>
        /// Returns null when there is no panel or no generator. Otherwise it asks the generator for
        /// a Group-type panel body using the dashboard block's own notebook.
        /// </summary>
        private RenderFragment GetDashboardRender(DashboardBlock block, DashboardPanelBase panel)
        {
            if (panel == null)
                return null;

            var panelRender = DashboardPanelGenerator?.GeneratePanelBody(panel, block, EDashboardType.Group, block.Notebook);
            return panelRender;
        }

        /// <summary>
        /// Removes the bus subscriptions and detaches the one handler from both block events, so a
        /// disposed panel no longer reacts to the block or the bus.
        /// </summary>
        public void Dispose()
        {
            Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
            if (Block != null)
            {
                Block.ExecutedEvent -= OnBlockExecuted;
                Block.ClearedEvent -= OnBlockExecuted;
            }
        }

        /// <summary>
        /// Displays are built only the first time the panels are shown and then reused, so later
        /// toggles do not pick up newly linked dashboard blocks. StateHasChanged is called
        /// directly, not through InvokeAsync, so callers must be on the renderer's dispatcher.
        /// </summary>
        internal void CollapseDashboardContent(bool state)
        {
            HideDashboardPanels = state;
            if (!HideDashboardPanels)
            {
                if (DashboardBlockDisplays == null)
                {
                    DashboardBlockDisplays = GenerateRelatedPanels();
                }
            }
            
            StateHasChanged();
        }

        /// <summary>
        /// Renders nothing while loading or without a block. Otherwise it renders an outer wrapper
        /// holding the bordered panel and then any dashboard displays. The sequence numbers are
        /// fixed per position, which lets the renderer match components between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (IsLoading || Block == null)
                return;

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-space-y-3");
            __builder.AddAttribute(2, "data-id", (object)Block.BlockId);
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "id", "block-" + Block.BlockId.ToString());
            __builder.AddAttribute(5, "class", "tw-flex tw-flex-col tw-rounded-lg tw-border  tw-bg-background");
            // Cascading this instance lets the header, body and footer reach container state
            // without extra parameters.
            __builder.OpenComponent<CascadingValue<BlockPanelContainer>>(6);
            __builder.AddComponentParameter(7, "Value", this);
            __builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(panelBuilder =>
            {
                panelBuilder.OpenComponent<BlockPanelHeader>(9);
                panelBuilder.AddComponentParameter(10, "Block", Block);
                panelBuilder.AddComponentParameter(11, "KeepPanelOpen", KeepPanelOpen);
                panelBuilder.AddComponentParameter(12, "ReadOnlyMode", ReadOnlyMode);
                panelBuilder.AddComponentParameter(13, "HideParameters", HideParameters);
                panelBuilder.AddComponentParameter(14, "HideCopyButton", HideCopyButton);
                panelBuilder.AddComponentParameter(15, "HideShareButton", HideShareButton);
                panelBuilder.AddComponentParameter(16, "IsBaseKnowledge", IsBaseKnowledge);
                // Header and footer commands both go through CommandRaised, so the parent cannot
                // tell which one raised a command.
                panelBuilder.AddComponentParameter(17, "OnBlockHeaderCommand", EventCallback.Factory.Create<EBlockCommand>(this, CommandRaised));
                panelBuilder.AddComponentParameter(18, "OnCollapseCommand", EventCallback.Factory.Create<bool>(this, async x => await CollapseContent(x)));
                panelBuilder.AddComponentReferenceCapture(19, value => PanelHeader = (BlockPanelHeader)value);
                panelBuilder.CloseComponent();

                if (!RefreshingContent)
                {
                    panelBuilder.OpenComponent<BlockPanelContent>(20);
                    panelBuilder.AddComponentParameter(21, "IsCollapsed", IsCollapsed);
                    panelBuilder.AddComponentParameter(22, "ChildContent", ContentPanelRenderFragment);
                    panelBuilder.AddComponentReferenceCapture(23, value => PanelBody = (BlockPanelContent)value);
                    panelBuilder.CloseComponent();
                }
                else
                {
                    panelBuilder.OpenElement(24, "div");
                    panelBuilder.AddAttribute(25, "class", "tw-min-h-48 tw-flex tw-items-center tw-justify-center");
                    panelBuilder.OpenComponent<SuperLoadingComponent>(26);
                    panelBuilder.AddComponentParameter(27, "Text", (string)L["Common.Refreshing"]);
                    panelBuilder.CloseComponent();
                    panelBuilder.CloseElement();
                }

                panelBuilder.OpenComponent<BlockPanelFooter>(28);
                panelBuilder.AddComponentParameter(29, "Block", Block);
                panelBuilder.AddComponentParameter(30, "IsCollapsed", IsCollapsed);
                panelBuilder.AddComponentParameter(31, "ReadOnlyMode", ReadOnlyMode);
                panelBuilder.AddComponentParameter(32, "IsBaseKnowledge", IsBaseKnowledge);
                panelBuilder.AddComponentParameter(33, "OnBlockFooterCommand", EventCallback.Factory.Create<EBlockCommand>(this, CommandRaised));
                panelBuilder.AddComponentParameter(34, "OnAddCalculatorDashboardBlock", EventCallback.Factory.Create<(CalculatorBlock block, object paramSender)>(this, HandleOnAddCalculatorDashboardBlock));
                panelBuilder.AddComponentReferenceCapture(35, value => PanelFooter = (BlockPanelFooter)value);
                panelBuilder.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();

            // Displays whose content is null are skipped; in the loop each iteration reuses
            // sequence numbers 36 to 38, which the renderer accepts inside loops.
            if (!HideDashboardPanels && (DashboardBlockDisplays?.Any() ?? false))
            {
                foreach (var display in DashboardBlockDisplays)
                {
                    if (display.content != null)
                    {
                        __builder.OpenElement(36, "div");
                        __builder.AddAttribute(37, "class", "tw-min-h-48");
                        __builder.AddContent(38, display.content);
                        __builder.CloseElement();
                    }
                }
            }

            __builder.CloseElement();
        }
    }
}
