/*
 * Hosts the block editor for one operator by building, at initialization, a render fragment that
 * opens EditorWrapper with the block, notebook, case view, user and callback parameters passed in.
 * The operator's mapper supplies the editor and operator types, and the current user and role come
 * from the cascaded application state. Missing application state or user information is reported
 * through MessageService and leaves nothing rendered, and exceptions during setup or rendering are
 * logged and shown as errors.
 */
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Shared.Services;
using valdetor.ComponentBus;
using System;
using System.Reflection;

namespace valdetor.Studio.Shared.Components
{
    public class ValdetorBlockEditorView : ComponentBase
    {
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ValdetorViewFactory ValdetorViewFactory { get; set; }

        /// <summary>
        /// The name of the block operator being edited
        /// </summary>
        [Parameter]
        public string OperatorName { get; set; }
        /// <summary>
        /// Callback for when a new block is added
        /// </summary>
        [Parameter]
        public EventCallback<BaseBlock> OnAdd { get; set; }
        /// <summary>
        /// Callback for when an existing block is updated
        /// </summary>
        [Parameter]
        public EventCallback<BaseBlock> OnUpdate { get; set; }
        /// <summary>
        /// Callback for when the editing is cancelled
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }
        /// <summary>
        /// The case view for the current dataset
        /// </summary>
        [Parameter]
        public SuperCaseView CaseView { get; set; }
        /// <summary>
        /// The project ID for the current project
        /// </summary>
        [Parameter]
        public Guid ProjectId { get; set; }

        /// <summary>
        /// The notebook the block belongs to
        /// </summary>
        [Parameter]
        public ValdetorNotebook Notebook { get; set; }
        /// <summary>
        /// The block to edit
        /// </summary>
        [Parameter]
        public BaseBlock BlockToEdit { get; set; }
        /// <summary>
        /// The parent block of the block being created or edited
        /// </summary>
        [Parameter]
        public BaseBlock ParentBlock { get; set; }

        /// <summary>
        /// Passed to EditorWrapper as DisableTitleDescription, so an external view hides the
        /// block's title and description inputs.
        /// </summary>
        [Parameter]
        public bool ExternalView { get; set; }

        /// <summary>
        /// The ID of the tenant the project belongs to
        /// </summary>
        [Parameter]
        public Guid TenantId { get; set; }

        /// <summary>
        /// Access level for the block view
        /// </summary>
        [Parameter]
        public string BlockViewAccess { get; set; }

        /// <summary>
        /// Environment in which the block is running
        /// </summary>
        [Parameter]
        public string BlockEnvironment { get; set; }

        [Parameter]
        public bool Loading { get; set; }

        /// <summary>
        /// Built once in OnInitialized and rendered as-is; it stays null when no operator name was
        /// given or a check failed.
        /// </summary>
        public RenderFragment ChildComponent { get; set; }

        /// <summary>
        /// Only used with null-conditional calls, so logging is skipped when it is not set.
        /// </summary>
        public Microsoft.Extensions.Logging.Logger<ValdetorBlockEditorView> Log { get; set; }
        /// <summary>
        /// The editor fragment is prepared once, so a later change of OperatorName does not switch
        /// the mapper or user it was built with.
        /// </summary>
        protected override void OnInitialized()
        {
            RenderEditorDialog();
        }

        private void RenderEditorDialog()
        {
            try
            {
                // An empty operator name leaves ChildComponent null, so the component renders
                // nothing.
                if (!string.IsNullOrEmpty(OperatorName))
                {
                    if (this.ApplicationState == null)
                    {
                        this.MessageService.ShowError("Cannot open editor: Application state not available.");
                        return;
                    }

                    // The mapper and user are looked up now and captured by the fragment, while
                    // the parameters it reads through this are read each time it renders, so
                    // changes such as Loading reach the editor on re-render.
                    var currentMapper = this.ValdetorViewFactory.GetMapper(this.OperatorName);
                    var user = this.ApplicationState.GetCurrentUser();

                    if (user == null)
                    {
                        this.MessageService.ShowError("Cannot open editor: User information not available.");
                        return;
                    }

                    ChildComponent = new RenderFragment(builder =>
                    {
                        // Exceptions while building the editor are caught here because this code
                        // runs later during rendering, outside the outer try block.
                        try
                        {
                            // Determine the case view once to avoid duplicate logic
                            var currentCaseView = this.BlockToEdit?.ParentBlock?.OutputCaseView ?? this.CaseView;

                            builder.OpenComponent(0, typeof(EditorWrapper));
                            builder.AddAttribute(1, "Loading", this.Loading);
                            builder.AddAttribute(2, "CaseView", currentCaseView);
                            builder.AddAttribute(3, "DisableTitleDescription", this.ExternalView);
                            builder.AddAttribute(4, "ExistingBlock", this.BlockToEdit);
                            builder.AddAttribute(5, "Notebook", this.Notebook);
                            builder.AddAttribute(6, "ParentBlock", this.ParentBlock);
                            // Falls back to the role name "User" when no current role or role name
                            // is available.
                            builder.AddAttribute(7, "UserRole", this.ApplicationState?.GetCurrentRole()?.GetRoleName() ?? "User");
                            builder.AddAttribute(8, "EditorType", currentMapper.EditorType);
                            builder.AddAttribute(9, "OperatorType", currentMapper.OperatorType);
                            builder.AddAttribute(10, "ProjectId", this.ProjectId);
                            // A null BlockToEdit opens the editor in Add mode, any existing block
                            // in Edit mode.
                            builder.AddAttribute(11, "SettingsViewState", this.BlockToEdit == null ? valdetor.BlockViews.ESettingsViewState.Add : valdetor.BlockViews.ESettingsViewState.Edit);
                            builder.AddAttribute(12, "OnAdd", EventCallback.Factory.Create<BaseBlock>(this, this.OnAdd));
                            builder.AddAttribute(13, "OnUpdate", EventCallback.Factory.Create<BaseBlock>(this, this.OnUpdate));
                            builder.AddAttribute(14, "OnCancel", EventCallback.Factory.Create(this, this.OnCancel));
                            builder.AddAttribute(15, "TenantId", this.TenantId);
                            builder.AddAttribute(16, "BlockViewAccess", this.BlockViewAccess);
                            builder.AddAttribute(17, "BlockEnvironment", this.BlockEnvironment);
                            builder.AddAttribute(18, "CurrentUserId", user.UserId);
                            builder.AddAttribute(19, "CurrentUserDisplayName", user.DisplayName);
                            builder.CloseComponent();
                        }
                        catch (Exception ex)
                        {
                            this.Log?.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                            this.MessageService.ShowError(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                this.Log?.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Renders only the prepared fragment; a null fragment adds no content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildComponent);
        }
    }
}
