/*
 * Shows one notebook block as a card with a header, a content area and a footer, and keeps the
 * content area in step with the block's state. On initialization it picks what the content area
 * shows: a warning or error panel, a "Pending Execution" status panel, or the block's own view
 * resolved through ValdetorViewFactory. The same choice is repeated whenever the block raises its
 * executed or cleared event. Session-bus error events that carry this block's id replace the
 * content with an error panel. The panel adds itself to the cascading dashboard's Panels list, and
 * it routes header and footer commands through CommandRaised to the parent callback. Dispose
 * unsubscribes from the bus and from the block's events.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.Blazor.Configuration;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.Shared.Components.Investigation;
using valdetor.Studio.Shared.Pages;
using valdetor.Studio.Shared.Pages.Notebook.Components;

namespace valdetor.Studio.Shared.Components.ValdetorBlockNotebook;

public class ValdetorBlockPanelComponent : ComponentBase, IDisposable
{
    /// <summary>
    /// Both cascading values are dereferenced in OnInitialized without checks, so the panel must
    /// sit under a cascading ValdetorApplicationState and inside the notebook dashboard.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [CascadingParameter]
    public ValdetorBlockNotebookDashboardComponent NotebookDashboardComponent { get; set; }

    [Parameter]
    public BaseBlock Block { get; set; }

    [Parameter]
    public bool ReadOnlyMode { get; set; }

    [Parameter]
    public Guid NotebookId { get; set; }

    [Parameter]
    public bool HideParameters { get; set; }

    [Parameter]
    public EventCallback<(EBlockCommand Command, BaseBlock WorkflowBlock)> OnCommandCallback { get; set; }

    /// <summary>
    /// True when the resolved view is BlankView; such panels collapse themselves when their content
    /// is built.
    /// </summary>
    public bool IsBlankView { get; set; }

    /// <summary>
    /// The dashboard's Expand All and Collapse All read this to decide which panels to toggle, and
    /// every render passes it to the content and footer.
    /// </summary>
    public bool IsCollapsed { get; set; }

    /// <summary>
    /// What the content area shows; BuildRenderTree passes it as ChildContent, so replacing it and
    /// re-rendering switches between the error, status and view panels.
    /// </summary>
    public RenderFragment ContentPanelRenderFragment { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required ValdetorViewFactory ValdetorViewFactory { get; set; }

    [Inject]
    private ILoggerFactory LoggerFactory { get; set; }

    public Logger<ValdetorBlockPanelComponent> Log { get; set; }

    public Type ViewType { get; set; }

    public BlockPanelHeader PanelHeader { get; set; }

    public ValdetorBlockPanelContentComponent PanelBody { get; set; }

    public ValdetorBlockPanelFooterComponent PanelFooter { get; set; }

    public Guid Id { get; set; }

    private bool IsLoading { get; set; }

    /// <summary>
    /// Also true for warnings; IsWarning tells the two apart.
    /// </summary>
    public bool HasError { get; set; }

    public bool IsWarning { get; set; }

    public bool HasExecuted { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// Bus subscription ids, kept so Dispose can unsubscribe each one.
    /// </summary>
    public List<Guid> Subscriptions { get; set; }

    public ValdetorInvestigation Investigation { get; set; }

    /// <summary>
    /// This is used to keep track of the generated view.
    /// </summary>
    public object ChildView { get; private set; }

    protected override void OnInitialized()
    {
        // The ??= keeps a logger that was already assigned.
        Log ??= new Logger<ValdetorBlockPanelComponent>(LoggerFactory);

        // Every panel subscribes to all ErrorEvents; HandlePanelError ignores those whose EntityId
        // is not this block.
        Subscriptions = new List<Guid>
        {
            SessionBus.Subscribe<ErrorEvent>(async x =>
            {
                await HandlePanelError(x);
            })
        };

        // Cleared uses the executed handler too, since HandleBlockExecuted derives the whole
        // content from the block's flags either way.
        Block.ExecutedEvent += OnBlockExecuted;
        Block.ClearedEvent += OnBlockExecuted;

        Id = Block.BlockId;

        // get the investigation related to this notebook
        Investigation = ApplicationState.ApplicationStateContainer.CurrentProject
            .FindInvestigationFromNotebook(NotebookId);


        HasExecuted = Block.HasExecuted;
        // Warning is checked before error, so a block flagged with both shows the warning message
        // with IsWarning true; both branches pass ErrorException.
        if (Block.HasWarning)
        {
            HasError = Block.HasWarning;
            ErrorMessage = Block.WarningMessage;
            IsWarning = true;
            ContentPanelRenderFragment = GenerateErrorPanel(Block.WarningMessage, IsWarning, Block.ErrorException);
        }
        else
        if (Block.HasError)
        {
            HasError = Block.HasError;
            ErrorMessage = Block.ErrorMessage;
            IsWarning = false;
            ContentPanelRenderFragment = GenerateErrorPanel(Block.ErrorMessage, IsWarning, Block.ErrorException);
        }
        else if (Block.HasExecuted == false)
            ContentPanelRenderFragment = GenerateStatusPanel("Pending Execution");
        else
        {
            ContentPanelRenderFragment = CreateContentRenderFragment(Block, EBlockViewMode.Standard);
        }
        // This registration makes the panel reachable by the dashboard's bulk expand and collapse;
        // CommandRaised removes it again on Delete.
        NotebookDashboardComponent.Panels.Add(this);
    }

    /// <summary>
    /// An async void adapter so the block's events, which pass the block, can drive the
    /// Task-returning handler.
    /// </summary>
    private async void OnBlockExecuted(BaseBlock block)
    {
        await HandleBlockExecuted();
    }

    private async Task HandleBlockExecuted()
    {
        // Same precedence as OnInitialized: warning, then error, then pending, then the block's
        // view.
        if (Block.HasWarning)
        {
            await HandlePanelError(new ErrorEvent
            {
                EntityId = Block.BlockId, ErrorMessage = Block.WarningMessage, Exception = Block.ErrorException, IsWarning = true
            });
        }
        else if (Block.HasError)
        {
            await HandlePanelError(new ErrorEvent
            {
                EntityId = Block.BlockId, ErrorMessage = Block.ErrorMessage, Exception = Block.ErrorException
            });
        }
        else if (!Block.HasExecuted)
        {
            await HandlePanelStatus(new ExcecutionStatusEvent
            {
                EntityId = Block.BlockId, StatusMessage = "Pending Execution"
            });
        }
        else
        {
            // Only the success branch clears the error state here; the error branches set it
            // through HandlePanelError.
            ErrorMessage = string.Empty;
            HasError = false;
            ContentPanelRenderFragment = CreateContentRenderFragment(Block, EBlockViewMode.Standard);
        }

        // InvokeAsync dispatches the re-render through the component's dispatcher, because block
        // events can be raised outside a render.
        await InvokeAsync(StateHasChanged);
    }

    public async Task HandlePanelError(ErrorEvent blockErrorEvent)
    {
        // Events for other blocks are ignored; an ErrorEvent for block A that reaches the panel of
        // block B changes nothing.
        if (Block.BlockId == blockErrorEvent.EntityId)
        {
            HasError = true;
            ErrorMessage = blockErrorEvent.ErrorMessage;
            IsWarning = blockErrorEvent.IsWarning;
            ContentPanelRenderFragment = GenerateErrorPanel(ErrorMessage, blockErrorEvent.IsWarning, blockErrorEvent.Exception);
            await InvokeAsync(StateHasChanged);
        }
    }

    public async Task HandlePanelStatus(ExcecutionStatusEvent excecutionStatusEvent)
    {
        if (Block.BlockId == excecutionStatusEvent.EntityId)
        {
            HasExecuted = Block.HasExecuted;
            ContentPanelRenderFragment = GenerateStatusPanel(excecutionStatusEvent.StatusMessage);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Returns a fragment instead of rendering now. GeneralErrorComponent is built when the content
    /// area renders it, and a failure there is logged and shown through MessageService rather than
    /// thrown out of the render.
    /// </summary>
    private RenderFragment GenerateErrorPanel(string errorMessage, bool isWarning, Exception exception = null)
    {
        return builder =>
        {
            try
            {
                builder.OpenComponent(0, typeof(GeneralErrorComponent));
                builder.AddAttribute(1, "AdditionalMessage", errorMessage);
                builder.AddAttribute(2, "Exception", exception);
                builder.AddAttribute(3, "IsWarning", isWarning);
                builder.CloseComponent();
            }
            catch (Exception err)
            {
                Log.LogError(err,
                    $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(err);
            }
        };
    }

    /// <summary>
    /// Same pattern as GenerateErrorPanel, showing only a status message through
    /// GeneralStatusComponent.
    /// </summary>
    private RenderFragment GenerateStatusPanel(string statusMessage)
    {
        return builder =>
        {
            try
            {
                builder.OpenComponent(0, typeof(GeneralStatusComponent));
                builder.AddAttribute(1, "StatusMessage", statusMessage);
                builder.CloseComponent();
            }
            catch (Exception err)
            {
                Log.LogError(err,
                    $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(err);
            }
        };
    }

    public void HandleReOrderStart()
    {
    }

    private void CommandRaised(EBlockCommand command)
    {
        var commandValue = (command, Block);
        // The panel leaves the dashboard list before the parent handles the delete, so bulk expand
        // and collapse no longer reach a panel whose block was removed.
        if (command == EBlockCommand.Delete)
            NotebookDashboardComponent.Panels.Remove(this);
        OnCommandCallback.InvokeAsync(commandValue);
    }

    private async Task CollapseContent(bool collapsedState)
    {
        // Changes only this panel's flag; the content and footer get the new value on the
        // re-render.
        IsCollapsed = collapsedState;
        await InvokeAsync(StateHasChanged);
    }

    private RenderFragment CreateContentRenderFragment(BaseBlock baseBlock, EBlockViewMode viewMode)
    {
        return async builder =>
        {
            try
            {
                var user = ApplicationState.GetCurrentUser();

                // The view type is resolved each time the fragment runs, with the dashboard's
                // MiniMode passed to the helper.
                ViewType = ValdetorViewHelper.GetViewSafely(ValdetorViewFactory, baseBlock, NotebookDashboardComponent.MiniMode);
                // A BlankView has nothing to show, so the panel collapses itself.
                if (ViewType == typeof(BlankView))
                {
                    IsBlankView = true;
                    await CollapseContent(true);
                }
                else
                {
                    IsBlankView = false;
                }
                builder.OpenComponent(0, ViewType);
                builder.AddAttribute(1, "ExistingBlock", baseBlock);
                builder.AddAttribute(2, "ViewMode", viewMode);
                builder.AddAttribute(3, "CurrentUserId", user.UserId);
                builder.AddAttribute(4, "CurrentUserDisplayName", user.DisplayName);
                builder.AddAttribute(5, "NotebookId", NotebookId);
                // Null when the current project has no investigation for this notebook.
                builder.AddAttribute(6, "InvestigationId", Investigation?.InvestigationId);
                builder.AddAttribute(7, "ProjectId", ApplicationState.GetCurrentProjectId());
                builder.AddAttribute(8, "TenantId", ApplicationState.ApplicationStateContainer.CurrentProject.TenantId);
                // When the child view reports an updated block, the panel adopts it and asks the
                // parent to refresh with a RefreshUI command; a null block is ignored.
                builder.AddAttribute(9, "OnUpdate", EventCallback.Factory.Create<BaseBlock>(this,
                    block =>
                    {
                        if (block != null)
                        {
                            Block = block;
                            CommandRaised(EBlockCommand.RefreshUI);
                        }
                    }));
                builder.AddComponentReferenceCapture(10, inst =>
                {
                    ChildView = Convert.ChangeType(inst, ViewType);
                });
                builder.CloseComponent();
            }
            catch (Exception err)
            {
                Log.LogError(err,
                    $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(err);
            }
        };
    }

    public void Dispose()
    {
        // Unsubscribes every bus subscription and detaches both block events, so a disposed panel
        // no longer reacts to them.
        Subscriptions.ForEach(x => { SessionBus.Unsubscribe(x); });
        if (Block != null)
        {
            Block.ExecutedEvent -= OnBlockExecuted;
            Block.ClearedEvent -= OnBlockExecuted;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsLoading)
            return;

        builder.OpenElement(0, "div");
        // The element id and data-id both carry the block id, for example "block-" followed by the
        // block's Guid.
        builder.AddAttribute(1, "id", "block-" + Block.BlockId.ToString());
        builder.AddAttribute(2, "class", "tw-flex tw-flex-col tw-shadow-md tw-rounded-lg tw-bg-background");
        builder.AddAttribute(3, "data-id", Block.BlockId);

        // The header, content and footer can reach this panel through the cascading value.
        builder.OpenComponent<CascadingValue<ValdetorBlockPanelComponent>>(4);
        builder.AddComponentParameter(5, "Value", this);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenComponent<BlockPanelHeader>(7);
            childBuilder.AddComponentParameter(8, "Block", Block);
            childBuilder.AddComponentParameter(9, "ReadOnlyMode", ReadOnlyMode);
            childBuilder.AddComponentParameter(10, "HideParameters", HideParameters);
            // Header and footer commands share CommandRaised, so Delete removal and forwarding
            // behave the same from either.
            childBuilder.AddComponentParameter(11, "OnBlockHeaderCommand",
                EventCallback.Factory.Create<EBlockCommand>(this, CommandRaised));
            childBuilder.AddComponentParameter(12, "OnCollapseCommand",
                EventCallback.Factory.Create<bool>(this, async x => { await CollapseContent(x); }));
            childBuilder.AddComponentParameter(13, "OnReOrderStart",
                EventCallback.Factory.Create(this, HandleReOrderStart));
            // The dashboard calls CollapseContent on this captured header for Expand All and
            // Collapse All.
            childBuilder.AddComponentReferenceCapture(14, value =>
            {
                PanelHeader = (BlockPanelHeader)value;
            });
            childBuilder.CloseComponent();

            childBuilder.OpenComponent<ValdetorBlockPanelContentComponent>(16);
            childBuilder.AddComponentParameter(17, "Block", Block);
            childBuilder.AddComponentParameter(18, "IsCollapsed", IsCollapsed);
            // The current content fragment is handed over on every render, so a newly assigned
            // error, status or view fragment appears after the next StateHasChanged.
            childBuilder.AddComponentParameter(19, "ChildContent", ContentPanelRenderFragment);
            childBuilder.AddComponentReferenceCapture(20, value =>
            {
                PanelBody = (ValdetorBlockPanelContentComponent)value;
            });
            childBuilder.CloseComponent();

            childBuilder.OpenComponent<ValdetorBlockPanelFooterComponent>(22);
            childBuilder.AddComponentParameter(23, "Block", Block);
            childBuilder.AddComponentParameter(24, "IsCollapsed", IsCollapsed);
            childBuilder.AddComponentParameter(25, "ReadOnlyMode", ReadOnlyMode);
            childBuilder.AddComponentParameter(26, "OnBlockFooterCommand",
                EventCallback.Factory.Create<EBlockCommand>(this, CommandRaised));
            childBuilder.AddComponentReferenceCapture(27, value =>
            {
                PanelFooter = (ValdetorBlockPanelFooterComponent)value;
            });
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
