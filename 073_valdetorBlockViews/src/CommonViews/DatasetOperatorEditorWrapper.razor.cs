using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Types;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Toast;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.CommonViews {
    /// <summary>
    /// Acts as a simple Wrapper For other Other Editors.
    /// Contains all the necessary properties and functions that
    /// other editor may use to apply changes.
    /// (Example: Description, Title, Settings, And Validation).
    /// </summary>
    public class DatasetOperatorEditorWrapper: ComponentBase {
        // Services
        /// <summary>
        /// Used to show Toast messages.
        /// </summary>
        [Inject] protected MessageService MessageService { get; set; }

        /// <summary>
        /// Maps Operator type to the Editor.
        /// </summary>
        [Inject] public ValdetorViewFactory ValdetorViewFactory { get; set; }

        /// <summary>
        /// Powers the logging stuff in the application.
        /// Mainly used to log errors .
        /// </summary>
        [Inject] public ILogger<DatasetOperatorEditorWrapper> Log { get; set; }

        [Inject] public ClipboardService Clipboard { get; set; }
        // Defining logic to handle Creation and Updates when a child component is being used.

        /// <summary>
        /// Used to invoke the logic that happens when Add Button is clicked.
        /// </summary>
        [Parameter] public EventCallback<EnrichmentBlock> OnAdd{ get; set; }
        
        /// <summary>
        /// Used to invoke the logic that happens when Update Button is clicked.
        /// </summary>
        [Parameter] public EventCallback<EnrichmentBlock> OnUpdate { get; set; }

        /// <summary>
        /// Used to set the specified width on the edit dialog.
        /// </summary>
        [Parameter] public EventCallback<string> OnSetWidth { get; set; }

        /// <summary>
        /// Used to set the specified height on the edit dialog.
        /// </summary>
        [Parameter] public EventCallback<string> OnSetHeight { get; set; }

        /// <summary>
        /// Used to invoke the logic that happens when the cancel button is clicked.
        /// </summary>
        [Parameter] public EventCallback OnCancel { get; set; }

        /// <summary>
        /// Type of the Editor to display.
        /// </summary>
        [Parameter] public Type EditorType { get; set; }

        /// <summary>
        /// Operator Type to map the EditorType to.
        /// </summary>
        [Parameter] public Type OperatorType { get; set; }
        
        /// <summary>
        /// Id of the current client role.
        /// </summary>
        [Parameter] public string UserRole { get; set; }
        
        /// <summary>
        /// Needed to create a new instance of the enrichment operator.
        /// </summary>
        [Parameter] public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// What View we are inside of. Used because when copying and pasting we show details
        /// about the block copied when we are inside the Edit View. IF we are in the Create view
        /// we do not show the extra details.
        /// </summary>
        [Parameter] public ESettingsViewState SettingsViewState { get; set; }
        /// <summary>
        /// Id of the project.
        /// </summary>
        [Parameter] public Guid ProjectId { get; set; }

        /// <summary>
        /// Notebook that the block will be added to for the enrichment page.
        /// </summary>
        [Parameter] public ValdetorEnrichmentNotebook Notebook { get; set; }
        
        /// <summary>
        /// The existing block to use when editing a block.
        /// </summary>
        [Parameter] public EnrichmentBlock ExistingBlock { get; set; }
        
        /// <summary>
        /// The parent block in the hierarchy. Blocks can be added as child blocks but this block must exist in the
        /// notebook.
        /// </summary>
        [Parameter] public EnrichmentBlock ParentBlock { get; set; }
        
        /// <summary>
        /// Flag to turn of the default title and description fields
        /// </summary>
        [Parameter] public bool DisableTitleDescription { get; set; }

        /// <summary>
        /// Denotes if this is a previously pasted block, needed to differentiate between adding a block allowing for re-pasting.
        /// </summary>
        [Parameter] public bool PastedBlock { get; set; }
        
        /// <summary>
        /// Id of the current tenant.
        /// </summary>
        [Parameter] public Guid TenantId { get; set; }

        /// <summary>
        /// The CoPilot environment info context, passed through to child editors that support it.
        /// </summary>
        [Parameter] public valdetor.Api.Client.Models.CoPilotEnvironmentInfo EnvironmentInfo { get; set; }

        /// <summary>
        /// The enrichment block
        /// </summary>
        public EnrichmentBlock Block { get; set; }
        
        /// <summary>
        /// What we want to display in the center area where DynamicContent goes to.
        /// </summary>
        public RenderFragment DynamicContent { get; set; }

        /// <summary>
        /// The block title, can be changed thorough the editor.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The block description, can be changed thorough the editor.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The operator to use.
        /// Created with the start of a new operator or can be taken from
        /// an already made existing block.
        /// </summary>
        public IEnrichmentOperator Operator { get; set; }

        /// <summary>
        /// The block settings, can be edited via the TextArea componenet in "Advanced View"
        /// or in the specified child editor.
        /// </summary>
        public string Settings { get; set; }

        /// <summary>
        /// Used for undoing changes.
        /// </summary>
        private string OriginalSettings { get; set; }

        /// <summary>
        /// Flag for the block validity.
        /// </summary>
        public bool BlockValid { get; set; }
        
        /// <summary>
        /// List of validation errors.
        /// </summary>
        public List<string> Errors { get; set; }
        
        /// <summary>
        /// Holds the child view.
        /// </summary>
        public object ChildView { get; set; }
        
        /// <summary>
        /// Disables the add button when clicked to avoid multiple adds.
        /// </summary>
        public bool DisableAddButton { get; set; }
        
        /// <summary>
        /// Disables the edit button when clicked to avoid multiple adds.
        /// </summary>
        public bool DisableEditButton { get; set; }

        /// <summary>
        /// DEfaults off. When turned on shows a error message.
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// If a exception is thrown has a line leading to the exception.
        /// </summary>
        public Exception ErrorException { get; set; }

        /// <summary>
        /// Error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Getting the block display name from the editor type.
        /// </summary>
        private string BlockDisplayName{ get; set; }

        private string BlockDescription { get; set; }

        private EBlockType BlockType { get; set; }

        public ElementReference InputTitleRef { get; set; }

        /// <summary>
        /// Changes class based on toggle state.
        /// </summary>
        private string ToggleClass { get; set; }
        /// <summary>
        /// Mapper to get the icon of the block
        /// </summary>
        public ValdetorViewMapper CurrentMapper { get; private set; }

        /// <summary>
        /// Flag to tell if editor should Auto Generate Title.
        /// </summary>
        public bool AutoTitle { get; set; }
        /// <summary>
        /// Flag to showcase advanced settings option.
        /// </summary>
        public bool ShowAdvancedSettingsOption { get; set; }
        
        /// <summary>
        /// Flag to tell if Advanced Options should be shown.
        /// </summary>
        public bool ShowAdvancedSettings { get; set; }

        private RenderFragment AdditionalChildContent { get; set; }

        private RenderFragment LeftSideContent { get; set; }

        /// <summary>
        /// Used to intialize more stuff.
        /// </summary>
        protected override void OnInitialized() {
            try {
                // When title and description are disabled, no mapper, operator or settings are set
                // up here, so Title stays null and SetValidBlock rejects the block unless the
                // child editor calls UpdateTitle first.
                if (!DisableTitleDescription) {
                    if (OperatorType != null) {
                        // An operator type takes precedence over the editor type when looking up
                        // the mapper.
                        CurrentMapper = ValdetorViewFactory?.GetMapper(OperatorType.Name, false);
                    }
                    else {
                        CurrentMapper = ValdetorViewFactory?.GetMapper(EditorType);
                    }
                    if (CurrentMapper != null) {
                        BlockDisplayName = CurrentMapper.DisplayName;
                        BlockDescription = CurrentMapper.Description;
                        BlockType = CurrentMapper.BlockType;
                    }
                    else {
                        // Without a mapper, BlockType keeps its default value and the block
                        // description stays empty, so the info tooltip shows "Description not
                        // available".
                        BlockDisplayName = string.Empty;
                    }

                    // Creating.
                    if (ExistingBlock == null) {
                        // A new block's title starts as the block's display name. That name is
                        // empty when no mapper was found.
                        Title = BlockDisplayName;
                        SetAutoGenerateTitle(true);
                        // If the created instance is not an IEnrichmentOperator, Operator is null
                        // and no settings or undo snapshot are captured.
                        Operator = CurrentMapper?.CreateInstance() as IEnrichmentOperator;
                    }

                    // Editing
                    else {
                        Title = ExistingBlock.Title;
                        Description = ExistingBlock.Description;
                        Operator = ExistingBlock.Operator;
                        // When editing, auto-title is switched on whenever the mapper allows it. A
                        // null mapper passes null, which the guard in SetAutoGenerateTitle
                        // ignores.
                        SetAutoGenerateTitle(CurrentMapper?.AutoTitleEnabled);
                    }

                    // Capturing Settings.
                    if (Operator != null) {
                        // This snapshot is taken once, and Cancel reloads the operator from it.
                        Settings = Operator.SaveSettingsToString();
                        OriginalSettings = Settings;
                    }
                }

                // Turning off advanced view in case it was left on when switching between blocks.
                ShowAdvancedSettings = false;
                // The advanced view link is offered on every initialization and removed for good
                // once it is clicked.
                ShowAdvancedSettingsOption = true;

                // Resetting the errors.
                Errors = new List<string>();
                // The fragment reads EditorType each time it renders, so it always opens the
                // current editor type.
                SetDynamicContent();
            }
            catch (Exception ex) {
                // Errors during setup are only shown as a toast, and the component still renders
                // with whatever state was set before the failure.
                MessageService?.ShowError(ex);
            }
        }

        // Property Editors.
        /// <summary>
        /// Auto updates the title.
        /// </summary>
        /// <returns></returns>
        public async Task AutoUpdateTitle() {
            // This is a public entry for child editors. It only changes the title when auto-title
            // is on.
            await HandleOnSettingsChanged();
        }
        
        /// <summary>
        /// Call this to update the title.
        /// Sometimes when auto-generating the title may be off
        /// by on frame. Use a await to delay the process by a frame.
        /// </summary>
        /// <param name="title"></param>
        public async Task UpdateTitle(string title) {
            Title = title;
            // The one-millisecond delay lets the current render finish first. InvokeAsync then
            // runs StateHasChanged on the renderer's dispatcher, so the new title shows on the
            // next frame.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        // Events.
        /// <summary>
        /// Invoked after title is changed.
        /// </summary>
        /// <param name="title">The updated Title.</param>
        private void OnTitleChanged(string title) {
            // When user changes title it should turn off Auto-Generation.
            SetAutoGenerateTitle(false);

            // Saving Title.
            Title = title;
        }
        
        /// <summary>
        /// Invoked after description is changed.
        /// </summary>
        /// <param name="description"></param>
        private void OnDescriptionChanged(string description) {
            Description = description;
        }
        
        /// <summary>
        /// Invoked after settings is changed.
        /// </summary>
        /// <returns></returns>
        private async Task HandleOnSettingsChanged() {
            // This does nothing unless auto-title is on, which is only possible when the mapper
            // allows it.
            if (AutoTitle) {
                await UpdateTitle(GenerateTitle());
            }
        }

        /// <summary>
        /// Generates as simple as possible the title based on the existing property name and settings. 
        /// </summary>
        /// <returns></returns>
        private string GenerateTitle() {
            string title;
            if (!string.IsNullOrEmpty(Settings)) {
                // Quotes and braces are swapped so JSON settings read as plain text. With
                // OperatorName "Op" and Settings {"a":1} the title becomes Op ('a':1). A null
                // operator leaves a leading space.
                string test = Settings.Replace("\"", "'").Replace("{", "(").Replace("}", ")");
                title = Operator?.OperatorName + " " + test;
                return title;
            }
            // Empty settings give an empty title, and SetValidBlock then reports that a title is
            // required.
            return string.Empty;
        }
        
        // Validation Code.
        /// <summary>
        /// Called when the Add or Update button is used.
        /// This will explicitly call the Validation method on the Child editor.
        /// </summary>
        private void ValidateDynamicComponent() {
            // The call is synchronous and BlockValid is read as soon as it returns. Only what the
            // child reports through SetValidBlock before returning counts toward this click.
            try {
                // The child must expose a public parameterless ValidateInputSettings. If it is
                // missing, GetMethod returns null and the call throws, which the catch below turns
                // into an error toast.
                if (ChildView != null && !ShowAdvancedSettings) {
                    // Running validation on the Dynamic Component.
                    EditorType?.GetMethod("ValidateInputSettings").Invoke(ChildView, null);
                }

                // In advanced view the editor is not rendered, so ChildView is the instance
                // captured before the switch. Passing true asks it to report the block as valid
                // without running its own checks.
                if (ShowAdvancedSettings) {
                    // Valid = true.
                    EditorType?.GetMethod("OnNotifyParent").Invoke(ChildView, new object[] { true });
                }
            }
            catch (Exception ex) {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// When the Add Button is Clicked this is called.
        /// Calls the ValidateDynamicComponent to explicitly call validation
        /// on the child component.
        /// If successful calls the OnAdd event callback with the
        /// created enrichment block.
        /// </summary>
        /// <returns></returns>
        private async Task AddBlock() {
            // The button is disabled and rendered before validation runs, so a second click cannot
            // start another add. After a successful add it stays disabled.
            DisableAddButton = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            
            // explicitly call the validation.
            ValidateDynamicComponent();
            if (BlockValid) {
                // This fills in the operator name from the operator when the block lacks one,
                // matching what SetValidBlock already does.
                if (string.IsNullOrEmpty(Block?.OperatorName) && !string.IsNullOrEmpty(Block.Operator.OperatorName)) {
                    Block.OperatorName = Block.Operator.OperatorName;
                }
                
                await OnAdd.InvokeAsync(Block);
            }
            else {
                ShowValidationErrors();
                DisableAddButton = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Called after validation is completed.
        /// </summary>
        /// <param name="block"></param>
        public void SetValidBlock(EnrichmentBlock block) {
            try {
                // Errors were already aggregated and handled.
                Errors?.Clear();
                
                // Check for empty title.
                if (string.IsNullOrEmpty(Title)) {
                    // An empty title returns before Block and BlockValid are set, so the add or
                    // update that triggered validation shows errors instead.
                    Errors?.Add("A title is required.");
                    ShowValidationErrors();
                    return;
                }

                // Truncate at 300.
                if (Title.Length > 300) {
                    Title = Title.Substring(0, 300);
                }
                
                // The block the child passes in becomes Block itself, so the title and description
                // written below land on the child's object.
                Block = block;
                block.Title = Title;
                block.Description = Description;
                // When the block has no operator name, block.Operator must be non-null. Otherwise
                // this throws, the error is shown as a toast, and BlockValid keeps its previous
                // value.
                if (string.IsNullOrEmpty(block.OperatorName)) {
                    block.OperatorName = block.Operator.OperatorName;
                }
                
                // Nothing in this class sets BlockValid back to false, so once a block has passed
                // it stays valid for this instance.
                BlockValid = true;
            }
            catch (Exception ex) {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// Aggregates Validation Errors.
        /// </summary>
        /// <param name="errors"></param>
        public void AggregateValidationErrors(List<string> errors) {
            // The list is replaced rather than appended to, so each validation run shows only its
            // own errors.
            Errors?.Clear();
            Errors.AddRange(errors);
        }

        /// <summary>
        /// Shows validation errors if there were any.
        /// Otherwise returns.
        /// </summary>
        public void ShowValidationErrors() {
            // A null Errors list compares as false here, so nothing is shown.
            if (Errors?.Count > 0) {
                MessageService?.ShowErrors(Errors);
            }
        }
        
        /// <summary>
        /// When the Update button is clicked this is called.
        /// It should confirm validation and update the existing enrichment block.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateBlock() {
            // This uses the same disable-then-render order as AddBlock, so Update cannot be sent
            // twice. It stays disabled after a successful update.
            DisableEditButton = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            
            // explicitly call the validation.
            ValidateDynamicComponent();
            
            if (BlockValid) {
                EnrichmentBlock newBlock = Block;
                // Reassigning values for pipeline
                if (Block != null && ExistingBlock != null) {
                    EnrichmentBlock exist = ExistingBlock;
                    exist.Operator = newBlock.Operator;
                    exist.Title = newBlock.Title;
                    exist.Description = newBlock.Description;
                    Block = exist;
                }
                
                await OnUpdate.InvokeAsync(Block);
            }
            else {
                ShowValidationErrors();
                DisableEditButton = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        public void Cancel() {
            // While editing, Operator is the same instance as ExistingBlock.Operator. Reloading
            // the snapshot taken in OnInitialized undoes changes made to it. When title and
            // description are disabled, Operator is null and nothing is restored.
            if (Operator != null) {
                Operator.LoadSettingsFromText(OriginalSettings);
            }

            // This is not awaited, so Cancel returns before the parent's handler finishes.
            OnCancel.InvokeAsync(EventCallback.Empty);
        }

        /// <summary>
        /// This replaces the editor area with the error component and hides Cancel and Create or
        /// Update. StateHasChanged runs right away so those buttons are gone before the user can
        /// press them.
        /// </summary>
        public void ShowErrorComponent(string errorMessage, Exception exception = null) {
            ErrorMessage = errorMessage;
            ErrorException = exception;
            HasError = true;
            
            // Calling this explicitly to have it render immediately for user 
            // to avoid pressing broken buttons later on.
            StateHasChanged();
        }

        /// <summary>
        /// With no argument the toggle flips. A true or false argument sets it. When the mapper
        /// does not allow auto titles, nothing changes and AutoTitle stays false.
        /// </summary>
        private void SetAutoGenerateTitle(bool? initialState = null) {
            if (CurrentMapper?.AutoTitleEnabled == true) {
                if (initialState.HasValue) {
                    AutoTitle = initialState.Value;
                }
                else {
                    AutoTitle = !AutoTitle;
                }
                
                // Updating class based on state.
                if (AutoTitle) {
                    ToggleClass = "tw-justify-end tw-bg-primary";
                    // During OnInitialized ChildView is still null, so this only reaches the child
                    // when the user turns the toggle on after the editor has rendered.
                    AutoGenerateDynamicComponentTitle();
                }
                else {
                    ToggleClass = "tw-justify-start tw-bg-gray-300";
                }
            }
        }

        private void AutoGenerateDynamicComponentTitle() {
            try {
                if (CurrentMapper?.AutoTitleEnabled == true && ChildView != null) {
                    // The editor must expose a public parameterless AutoGenerateTitle. A missing
                    // method throws, and the throw is reported as an error toast.
                    EditorType?.GetMethod("AutoGenerateTitle").Invoke(ChildView, null);
                }
            }
            catch (Exception ex) {
                MessageService?.ShowError(ex);
            }
        }
        
        private void SetDynamicContent() {
            DynamicContent = builder => {
                builder.OpenComponent(0, EditorType);
                // The attribute name must match a parameter declared on every EditorType, because
                // Blazor refuses to set a parameter the component does not have.
                builder.AddAttribute(1, "DatasetOperatorEditorWrapper", this);
                builder.AddComponentReferenceCapture(2, inst => {
                    // ChildView is only set once the editor has rendered. Until then it is null,
                    // and the reflection calls that validate or auto-title the child do nothing.
                    ChildView = Convert.ChangeType(inst, EditorType);
                });
                builder.CloseComponent();
            };
        }
        
        /// <summary>
        /// Switches to advanced view.
        /// </summary>
        public void SwitchToAdvancedSettings() {
            // Have to make sure they're not empty.
            ShowAdvancedSettings = !string.IsNullOrEmpty(Settings);
            // The link disappears even when Settings is empty. In that case the view stays on the
            // child editor and cannot be switched to advanced again.
            ShowAdvancedSettingsOption = false;
        }
        
        private async Task HandleOnCopyBlockId() {
            try {
                // ExistingBlock is non-null here because the copy link is only rendered for an
                // existing block.
                await Clipboard.WriteTextAsync($"{ExistingBlock.EnrichmentBlockId}");
                MessageService?.ShowToast(new ToastMessage
                {
                    Content = "Block Id Copied!",
                    Type = EToastType.success,
                    Timeout = 3000
                });
            }
            catch (Exception ex) {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// Determining whether to show the show user the help link.
        /// </summary>
        /// <returns></returns>
        private bool ShowHelpLink() {
            // This is read from static server settings on every render, not from a parameter.
            return CyraNexStaticInfo.ServerSettings.ShowHelpLink;
        }

        public void SetChildContent(RenderFragment content) {
            AdditionalChildContent = content;
            // StateHasChanged is called so content set by a child editor appears without waiting
            // for another event.
            StateHasChanged();
        }

        public void SetLeftSideContent(RenderFragment content) {
            LeftSideContent = content;
            StateHasChanged();
        }

        public async Task SetWidth(string width) {
            await OnSetWidth.InvokeAsync(width);
        }

        /// <summary>
        /// Width and height requests from the child are passed to the dialog's owner through
        /// callbacks.
        /// </summary>
        public async Task SetHeight(string height) {
            await OnSetHeight.InvokeAsync(height);
        }

        /// <summary>
        /// Renders the editor area, the block info and help links and the action buttons.
        /// </summary>
        /// <param name="builder"></param>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-3 tw-overflow-hidden tw-w-full tw-h-full tw-relative");

            // Content area.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-space-x-2 tw-overflow-hidden tw-h-full tw-w-full");
            if (LeftSideContent != null) {
                builder.AddContent(4, LeftSideContent);
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-flex-col tw-overflow-y-auto tw-flex-1 tw-space-y-3 tw-px-2");
            if (HasError) {
                builder.OpenComponent<GeneralErrorComponent>(7);
                builder.AddAttribute(8, "AdditionalMessage", ErrorMessage);
                builder.AddAttribute(9, "Exception", ErrorException);
                builder.CloseComponent();
            }
            else {
                if (!DisableTitleDescription) {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "tw-flex tw-w-full tw-space-x-8");

                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "tw-flex tw-flex-col tw-space-y-2 tw-flex-1");
                    builder.OpenComponent<ValdetorSimpleInputText>(14);
                    builder.AddAttribute(15, "LabelText", "Title");
                    builder.AddAttribute(16, "PlaceHolderText", "Enter Title");
                    builder.AddAttribute(17, "Value", Title);
                    builder.AddAttribute(18, "OnValueChanged", EventCallback.Factory.Create<string>(this, OnTitleChanged));
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Auto title toggle.
                    if (CurrentMapper?.AutoTitleEnabled == true) {
                        builder.OpenElement(19, "div");
                        builder.AddAttribute(20, "class", "tw-flex tw-flex-col tw-space-y-2 tw-pr-8");
                        builder.AddMarkupContent(21, "<label>Auto Generate Title</label>");
                        builder.OpenElement(22, "div");
                        builder.AddAttribute(23, "class", "tw-h-full tw-flex tw-items-center");
                        builder.OpenElement(24, "div");
                        builder.AddAttribute(25, "class", "tw-w-10 tw-h-6 tw-flex tw-items-center tw-rounded-full tw-p-1 tw-duration-300 tw-ease-in-out " + ToggleClass);
                        // No argument is passed, so each click flips the auto-title state.
                        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAutoGenerateTitle()));
                        builder.AddMarkupContent(27, "<div class=\"tw-bg-background tw-w-4 tw-h-4 tw-rounded-full tw-shadow-md tw-transform tw-duration-300 tw-ease-in-out\"></div>");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "tw-flex tw-flex-col tw-space-y-2");
                    builder.OpenComponent<ValdetorSimpleInputTextArea>(30);
                    builder.AddAttribute(31, "LabelText", "Description");
                    builder.AddAttribute(32, "PlaceHolderText", "Enter Description");
                    builder.AddAttribute(33, "Rows", (int?)1);
                    builder.AddAttribute(34, "Value", Description);
                    builder.AddAttribute(35, "OnValueChanged", EventCallback.Factory.Create<string>(this, OnDescriptionChanged));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // With advanced settings on, the raw settings box replaces the child editor. It is
                // only shown when an operator exists.
                if (ShowAdvancedSettings) {
                    if (Operator != null) {
                        builder.OpenElement(36, "div");
                        builder.AddMarkupContent(37, "<label for=\"blockSettings\">Settings</label>");
                        builder.OpenElement(38, "textarea");
                        builder.AddAttribute(39, "type", "text");
                        builder.AddAttribute(40, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                        builder.AddAttribute(41, "id", "blockSettings");
                        builder.AddAttribute(42, "rows", "3");
                        builder.AddAttribute(43, "placeholder", "Edit Settings");
                        // Leaving the settings box regenerates the title from Settings when
                        // auto-title is on.
                        builder.AddAttribute(44, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, HandleOnSettingsChanged));
                        // This is a hand-written two-way binding. The onchange binder stores the
                        // text in Settings, and SetUpdatesAttributeName keeps the rendered value
                        // in sync with it.
                        builder.AddAttribute(45, "value", BindConverter.FormatValue(Settings));
                        builder.AddAttribute(46, "onchange", EventCallback.Factory.CreateBinder(this, value => Settings = value, Settings));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                else {
                    builder.AddContent(47, DynamicContent);
                }
            }
            builder.CloseElement();

            if (AdditionalChildContent != null) {
                builder.AddContent(48, AdditionalChildContent);
            }
            builder.CloseElement();

            // Footer.
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-flex tw-justify-between tw-items-center");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-flex tw-items-center tw-space-x-6 tw-text-secondary");
            builder.OpenComponent<TooltipContainer>(54);
            builder.AddAttribute(55, "Icon", (RenderFragment)(iconBuilder => {
                iconBuilder.AddMarkupContent(56, "<i class=\"fas fa-info-circle tw-text-xl tw-cursor-pointer\"></i>");
            }));
            builder.AddAttribute(57, "Title", (RenderFragment)(titleBuilder => {
                titleBuilder.OpenElement(58, "div");
                titleBuilder.AddAttribute(59, "class", "tw-flex tw-space-x-3 tw-items-center tw-text-sm tw-border-b tw-pb-1 tw-border-white");
                // Block types without a case here get no icon, only the display name.
                switch (BlockType) {
                    case EBlockType.EnrichmentCleanUpBlockType:
                        titleBuilder.AddMarkupContent(60, "<i class=\"fas fa-broom\"></i>");
                        break;
                    case EBlockType.EnrichmentPerformanceBlockType:
                        titleBuilder.AddMarkupContent(62, "<i class=\"fas fa-chart-line\"></i>");
                        break;
                    case EBlockType.EnrichmentConformanceBlockType:
                        titleBuilder.AddMarkupContent(63, "<i class=\"fas fa-exclamation-triangle\"></i>");
                        break;
                    case EBlockType.UnknownBlockType:
                        titleBuilder.AddMarkupContent(65, "<i class=\"fas fa-question\"></i>");
                        break;
                }
                titleBuilder.OpenElement(66, "span");
                titleBuilder.AddAttribute(67, "class", "tw-text-xs tw-font-Roboto tw-font-semibold tw-italic");
                titleBuilder.AddContent(68, BlockDisplayName);
                titleBuilder.CloseElement();
                titleBuilder.CloseElement();
            }));
            builder.AddAttribute(69, "Description", (RenderFragment)(descriptionBuilder => {
                descriptionBuilder.OpenElement(70, "p");
                descriptionBuilder.AddAttribute(71, "class", "tw-text-xs tw-italic tw-font-extralight");
                descriptionBuilder.AddContent(72, string.IsNullOrEmpty(BlockDescription) ? "Description not available" : BlockDescription);
                descriptionBuilder.CloseElement();
                // The block id and its copy action are only shown when an existing block is being
                // edited.
                if (ExistingBlock != null) {
                    descriptionBuilder.OpenElement(73, "p");
                    descriptionBuilder.AddAttribute(74, "class", "tw-text-xs tw-italic tw-font-extralight");
                    descriptionBuilder.AddMarkupContent(75, "<span class=\"tw-font-medium\">Block Id: </span>");
                    descriptionBuilder.OpenElement(76, "span");
                    descriptionBuilder.AddAttribute(77, "class", "tw-cursor-pointer");
                    descriptionBuilder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCopyBlockId));
                    descriptionBuilder.OpenElement(79, "span");
                    descriptionBuilder.AddAttribute(80, "class", "tw-underline");
                    descriptionBuilder.AddContent(81, ExistingBlock.EnrichmentBlockId);
                    descriptionBuilder.CloseElement();
                    descriptionBuilder.AddMarkupContent(82, "<i class=\"fas fa-copy tw-cursor-pointer tw-ml-1\"></i>");
                    descriptionBuilder.CloseElement();
                    descriptionBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();

            // Help link.
            if (ShowHelpLink() && !string.IsNullOrEmpty(CurrentMapper?.Documentation)) {
                builder.OpenComponent<NavLink>(83);
                builder.AddAttribute(84, "href", CurrentMapper.Documentation);
                builder.AddAttribute(85, "target", "_blank");
                builder.AddAttribute(86, "class", "tw-flex tw-items-center tw-justify-center tw-cursor-pointer tw-text-xl tw-text-secondary hover:tw-opacity-50");
                builder.AddAttribute(87, "title", "View Help Documentation");
                builder.AddAttribute(88, "ChildContent", (RenderFragment)(linkBuilder => {
                    linkBuilder.AddMarkupContent(89, "<i class=\"fas fa-question-circle\"></i>");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Buttons.
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
            if (ShowAdvancedSettingsOption) {
                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "tw-underline tw-text-secondary tw-text-xs tw-cursor-pointer tw-self-center tw-px-2");
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchToAdvancedSettings));
                builder.AddContent(96, "Switch to Advanced View");
                builder.CloseElement();
            }

            // The action buttons are hidden while the error component is shown. Only the advanced
            // view link can remain.
            if (!HasError) {
                builder.OpenComponent<SuperButton>(97);
                builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.AddAttribute(99, "ButtonStyle", ButtonStyle.Outline);
                builder.AddAttribute(100, "ButtonClassColor", "danger");
                builder.AddAttribute(101, "ChildContent", (RenderFragment)(buttonBuilder => {
                    buttonBuilder.AddContent(102, "Cancel");
                }));
                builder.CloseComponent();

                // A pasted block gets the Create button even in the edit view, so it is added
                // rather than updated.
                if (SettingsViewState == ESettingsViewState.Add || PastedBlock) {
                    builder.OpenComponent<SuperButton>(103);
                    builder.AddAttribute(104, "Disabled", DisableAddButton);
                    builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBlock));
                    builder.AddAttribute(106, "ChildContent", (RenderFragment)(buttonBuilder => {
                        buttonBuilder.AddContent(107, "Create");
                    }));
                    builder.CloseComponent();
                }
                else {
                    builder.OpenComponent<SuperButton>(108);
                    builder.AddAttribute(109, "Disabled", DisableEditButton);
                    builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateBlock));
                    builder.AddAttribute(111, "ChildContent", (RenderFragment)(buttonBuilder => {
                        buttonBuilder.AddContent(112, "Update");
                    }));
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
