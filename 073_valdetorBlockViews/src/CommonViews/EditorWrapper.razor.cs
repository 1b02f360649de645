/*
 * Hosts a block editor component whose type is chosen at runtime, and wraps it with title and
 * description inputs, an auto-title toggle, an optional raw-settings view, an info tooltip and a
 * footer with Cancel and Create or Update buttons. OnInitialized resolves a view mapper from
 * OperatorType or EditorType, seeds the title from ExistingBlock or the mapper, and builds
 * DynamicContent, which renders EditorType with this wrapper as its "EditorWrapper" parameter and
 * captures the instance as ChildView. Create and Update reach into the child by reflection
 * (ValidateInputSettings, NotifyParent, AutoGenerateTitle, SetSettings), and then read BlockValid
 * and Block, which SetValidBlock sets when the child calls back during that reflective call.
 * Update copies the validated block's editable fields onto ExistingBlock, so the parent receives
 * the original instance.
 */
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Status;
using valdetor.Super.Components.Toast;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.BlockViews.CommonViews
{
    public class EditorWrapper : ComponentBase
    {
        /// <summary>
        /// Shows error lists, single errors and toasts; most catch blocks here report through it
        /// after logging.
        /// </summary>
        [Inject] protected MessageService MessageService { get; set; }

#pragma warning disable CS8618
        /// <summary>
        /// Maps an operator name or an editor type to a ValdetorViewMapper, whose DisplayName,
        /// Description, BlockType, AutoTitleEnabled and Documentation drive the labels, toggle and
        /// help link below.
        /// </summary>
        [Inject] public required ValdetorViewFactory ValdetorViewFactory { get; set; }
        [Inject] public required ILogger<EditorWrapper> Log { get; set; }
        /// <summary>
        /// Used by HandleOnCopyBlockId to put the existing block's id on the clipboard.
        /// </summary>
        [Inject] public required ClipboardService Clipboard { get; set; }
#pragma warning restore CS8618

        /// <summary>
        /// Invoked with Block once a create passes validation; the Create button then stays
        /// disabled.
        /// </summary>
        [Parameter] public EventCallback<BaseBlock> OnAdd { get; set; }
        [Parameter] public string UserRole { get; set; }
        /// <summary>
        /// Invoked with Block after an update passes validation; for the four handled block types
        /// Block then refers to ExistingBlock.
        /// </summary>
        [Parameter] public EventCallback<BaseBlock> OnUpdate { get; set; }
        [Parameter] public EventCallback OnCancel { get; set; }
        /// <summary>
        /// Component type rendered by DynamicContent and the target of every reflective call.
        /// ValidateInputSettings and AutoGenerateTitle are looked up as public methods and
        /// NotifyParent as a non-public instance method taking one bool; if a lookup fails, the
        /// call throws and the surrounding catch logs and shows it.
        /// </summary>
        [Parameter] public Type EditorType { get; set; }
        /// <summary>
        /// When set, the mapper is looked up by this type's Name instead of by EditorType.
        /// </summary>
        [Parameter] public Type OperatorType { get; set; }
        [Parameter] public SuperCaseView CaseView { get; set; }
        /// <summary>
        /// Edit shows the Update button; any other value shows Create.
        /// </summary>
        [Parameter] public ESettingsViewState SettingsViewState { get; set; }
        [Parameter] public Guid ProjectId { get; set; }
        [Parameter] public Guid? CurrentUserId { get; set; }
        [Parameter] public string CurrentUserDisplayName { get; set; }
        [Parameter] public ValdetorNotebook Notebook { get; set; }
        /// <summary>
        /// Null means a new block, so the title defaults to the mapper's display name. When set, it
        /// seeds title, description and auto-title, adds the Block Id line to the tooltip, and is
        /// the object UpdateBlock copies into. UpdateBlock throws if it is null.
        /// </summary>
        [Parameter] public BaseBlock ExistingBlock { get; set; }
        [Parameter] public BaseBlock ParentBlock { get; set; }
        /// <summary>
        /// Hides the title, description and toggle. SetValidBlock still requires a non-empty Title,
        /// which is then whatever OnInitialized seeded.
        /// </summary>
        [Parameter] public bool DisableTitleDescription { get; set; }
        [Parameter] public Guid TenantId { get; set; }
        /// <summary>
        /// Passed through to the editor component as extra parameters, next to the EditorWrapper
        /// reference.
        /// </summary>
        [Parameter] public IEnumerable<KeyValuePair<string, object>> AdditionalContentProperties { get; set; }
        [Parameter] public string BlockViewAccess { get; set; }
        [Parameter] public string BlockEnvironment { get; set; }
        // show whether we are saving data
        [Parameter] public bool Loading { get; set; }

        /// <summary>
        /// Set by SetValidBlock to the block the child produced. UpdateBlock may replace it with
        /// ExistingBlock after copying fields across.
        /// </summary>
        public BaseBlock Block { get; set; }
        /// <summary>
        /// Built once in OnInitialized and rendered only while the advanced settings view is off.
        /// </summary>
        public RenderFragment DynamicContent { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool BlockValid { get; set; }
        public List<string> Errors { get; set; }
        /// <summary>
        /// Filled by the component reference capture in DynamicContent, so it is null until the
        /// editor has rendered once; the reflection helpers skip work while it is null.
        /// </summary>
        public Object ChildView { get; set; }
        /// <summary>
        /// Bound to the buttons' Disabled parameter. They are set while a validation is running and
        /// cleared only when validation fails.
        /// </summary>
        public Boolean DisableAddButton { get; set; }
        public Boolean DisableEditButton { get; set; }

        // display error page as input
        public bool HasError { get; set; } = false;
        public Exception ErrorException { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Copied from the mapper in OnInitialized and shown in the footer tooltip; without a
        /// mapper the name is empty and the type is UnknownBlockType.
        /// </summary>
        private string BlockDisplayName { get; set; }
        private string BlockDescription { get; set; }
        private EBlockType BlockType { get; set; }
        /// <summary>
        /// Whether the child should regenerate the title. SetValidBlock writes it onto the block,
        /// and typing a title clears it.
        /// </summary>
        public bool AutoTitle{ get; set; }
        /// <summary>
        /// CSS classes appended to the toggle track: justify-end with the primary colour shows the
        /// knob on the right for on, and justify-start with grey shows off.
        /// </summary>
        private string ToggleClass{ get; set; }

        public ValdetorViewMapper CurrentMapper { get; private set; }

        /// <summary>
        /// The "Switch to Advanced View" link is offered only for filter and calculator blocks, and
        /// it disappears once used. ShowAdvancedSettings swaps the editor for a raw Settings text
        /// area.
        /// </summary>
        private bool ShowAdvancedSettingsOption { get; set; }
        private bool ShowAdvancedSettings { get; set; }

        /// <summary>
        /// Raw settings text, read after GenerateSettings runs and replaced by user edits in
        /// HandleOnSettingsChanged. While it is null or empty, the advanced text area is not
        /// rendered.
        /// </summary>
        public string Settings { get; set; } = null;

        /// <summary>
        /// Runs once per component instance. The mapper must be resolved first, because
        /// SetAutoGenerateTitle does nothing without it.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (OperatorType != null)
                {
                    // The second argument is false here; the EditorType overload takes no such
                    // flag.
                    CurrentMapper = ValdetorViewFactory.GetMapper(OperatorType.Name, false);
                }
                else
                {
                    CurrentMapper = ValdetorViewFactory.GetMapper(EditorType);
                }

                // A missing mapper is tolerated. The wrapper still renders, but with no display
                // name, no auto-title toggle and no help link.
                if (CurrentMapper != null)
                {
                    BlockDisplayName = CurrentMapper.DisplayName;
                    BlockDescription = CurrentMapper.Description;
                    BlockType = CurrentMapper.BlockType;
                }
                else
                {
                    // BlockDescription stays null, so the tooltip falls back to "Description not
                    // available".
                    BlockDisplayName = string.Empty;
                    BlockType = EBlockType.UnknownBlockType;
                }

                if (ExistingBlock == null)
                {
                    // A new block starts titled with the mapper's display name and auto-title on.
                    // ChildView is still null at this point, so the child is not asked to generate
                    // a title yet.
                    this.Title = this.BlockDisplayName;
                    this.SetAutoGenerateTitle(true);
                }
                else
                {
                    this.Title = this.ExistingBlock.Title;
                    this.Description = this.ExistingBlock.Description;
                    // An existing block keeps its stored title, and its stored AutoTitle decides
                    // the toggle.
                    this.SetAutoGenerateTitle(ExistingBlock.AutoTitle);
                }

                this.ShowAdvancedSettings = false;
                // The advanced link is offered only for FilterBlockType and CalculatorBlockType;
                // the Bypass Error icon can still force the advanced view for any type.
                this.ShowAdvancedSettingsOption = this.BlockType == EBlockType.FilterBlockType || this.BlockType == EBlockType.CalculatorBlockType;
                Errors = new List<string>();
                // The render fragment opens EditorType as a component and hands it this wrapper,
                // so the child can call back into the public methods below.
                DynamicContent = builder =>
                {
                    builder.OpenComponent(0, EditorType);
                    builder.AddAttribute(1, "EditorWrapper", this);

                    if (AdditionalContentProperties != null)
                    {
                        // Added after the wrapper attribute, so a key named EditorWrapper in this
                        // set would also reach the editor.
                        builder.AddMultipleAttributes(2, AdditionalContentProperties);
                    }
                    // Each render re-captures the editor instance. The ChangeType call passes
                    // through an instance that is already of EditorType.
                    builder.AddComponentReferenceCapture(3, inst => {
                        ChildView = Convert.ChangeType(inst, EditorType);
                    });
                    builder.CloseComponent();
                };
            }
            catch (Exception e)
            {
                // The log message is the class name and current method; the user sees the
                // exception through MessageService.
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        public async Task UpdateTitle(string title)
        {
            // A child that reports "Invalid block settings" in any letter case gets the mapper's
            // display name as its title instead, so the input never shows that text. InvokeAsync
            // lets the child call this from outside the renderer's context.
            if (title?.Equals("Invalid block settings", StringComparison.OrdinalIgnoreCase) is true) title = CurrentMapper.DisplayName;
            Title = title;
            await InvokeAsync(StateHasChanged);
        }

        private void OnTitleChanged(string value)
        {
            // A manual edit turns auto-title off first, so a later settings change cannot
            // overwrite what the user typed.
            SetAutoGenerateTitle(false);
            Title = value;
        }

        private void OnDescriptionChanged(string value)
        {
            Description = value;
        }

        /// <summary>
        /// Calls the child view's ValidateInputSettings method. This method checks if the block is valid and calls SetValidBlock().
        /// </summary>
        private void ValidateDynamicComponent()
        {
            try
            {
                // In the normal view, the child validates itself; the summary above says it
                // reports back through SetValidBlock.
                if (ChildView != null && !ShowAdvancedSettings)
                {
                    EditorType.GetMethod("ValidateInputSettings").Invoke(ChildView, null);
                }

                if (ShowAdvancedSettings)
                {
                    // In the advanced view the editor is not rendered, so NotifyParent is called
                    // with true instead of ValidateInputSettings.
                    EditorType.GetMethod("NotifyParent",  BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ChildView, new object[] { true });
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        private void AutoGenerateDynamicComponentTitle()
        {
            try
            {
                // Requires a mapper with auto-title enabled and a captured child. During
                // OnInitialized ChildView is still null, so the call made from
                // SetAutoGenerateTitle there is a no-op.
                if (CurrentMapper.AutoTitleEnabled && ChildView != null)
                {
                    EditorType.GetMethod("AutoGenerateTitle").Invoke(ChildView, null);
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }

        }

        private async Task AddBlock()
        {
            // A block titled "Dashboard Filters" in any letter case is rejected here and in
            // UpdateBlock, before any validation runs.
            if (string.Equals("Dashboard Filters", Title, StringComparison.OrdinalIgnoreCase))
            {
                MessageService.ShowError("Dashboard Filters should be changed from the dashboard");
                return;
            }

            // Disables the button, then yields for one millisecond and re-renders, so the disabled
            // state shows before the synchronous reflective validation runs.
            DisableAddButton = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // BlockValid and Block are set as side effects of this call when the child accepts its
            // input and calls SetValidBlock.
            ValidateDynamicComponent();
            if (BlockValid)
            {
                await OnAdd.InvokeAsync(Block);
            }
            else
            {
                // On failure the collected errors are shown and the button is re-enabled through
                // the same yield-and-render step.
                ShowValidationErrors();
                DisableAddButton = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Called back by the child with the block it built. The title check runs against the
        /// wrapper's Title, not the child's data.
        /// </summary>
        public void SetValidBlock(BaseBlock block)
        {
            try
            {
                // Errors are cleared on every attempt, so only messages from this validation
                // remain.
                Errors.Clear();

                //Regular validation for title
                if (string.IsNullOrEmpty(Title))
                {
                    Errors.Add("A title is required.");
                    ShowValidationErrors();
                    return;
                }
                else
                {
                    // Titles over 300 characters are cut before being copied onto the block; for
                    // example, a 350-character title keeps its first 300.
                    if (this.Title.Length > 300)
                    {
                        this.Title = this.Title.Substring(0, 300);
                    }

                    // The block must not be null, or the following assignment throws and the catch
                    // reports it.
                    Block = block;
                    block.Title = Title;
                    block.Description = Description;
                    block.AutoTitle = AutoTitle;
                    // BlockValid is set before GenerateSettings, so settings are produced from a
                    // block that already carries the final title, description and auto-title.
                    BlockValid = true;

                    // generate settings after block has been prepared
                    GenerateSettings();
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Replaces the error list instead of appending, so ShowValidationErrors shows only the
        /// last reported set.
        /// </summary>
        public void AggregateValidationErrors(List<string> errors)
        {
            Errors.Clear();
            Errors.AddRange(errors);
        }

        /// <summary>
        /// Shows nothing when the list is empty.
        /// </summary>
        public void ShowValidationErrors()
        {
            //Blazor Error Validation
            if (Errors.Count > 0)
                MessageService.ShowErrors(Errors);
        }

        private async Task UpdateBlock()
        {
            try
            {
                // A missing ExistingBlock becomes an exception that the catch below reports as an
                // error message.
                if (ExistingBlock == null)
                    throw new ArgumentNullException("ExistingBlock", "Cannot find existing block");

                if (string.Equals("Dashboard Filters", Title, StringComparison.OrdinalIgnoreCase))
                {
                    MessageService.ShowError("Dashboard Filters should be changed from the dashboard");
                    return;
                }

                // Same disable, yield and render sequence as AddBlock, applied to the Update
                // button.
                DisableEditButton = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                ValidateDynamicComponent();
                if (BlockValid)
                {
                    // The switch picks by Block's runtime type. Any other block type is passed to
                    // OnUpdate as the newly built block.
                    switch (Block)
                    {
                        case FilterBlock filterBlock:
                            UpdateFilterBlock(filterBlock);
                            break;
                        case CalculatorBlock calculatorBlock:
                            UpdateCalculatorBlock(calculatorBlock);
                            break;
                        case DashboardBlock dashboardBlock:
                            UpdateDashboardBlock(dashboardBlock);
                            break;
                        case AlertBlock alertBlock:
                            UpdateAlertBlock(alertBlock);
                            break;
                    }

                    // For the four handled types Block now refers to ExistingBlock, but only when
                    // ExistingBlock has the same runtime type; otherwise Block is left as built.
                    await OnUpdate.InvokeAsync(Block);
                }
                else
                {
                    ShowValidationErrors();
                    DisableEditButton = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Copies the fields a filter editor can change onto the existing instance, so the parent
        /// keeps the same object and its id.
        /// </summary>
        private void UpdateFilterBlock(FilterBlock tempBlock)
        {
            if (ExistingBlock is FilterBlock blockToEdit)
            {
                blockToEdit.Filter = tempBlock.Filter;
                blockToEdit.Title = tempBlock.Title;
                blockToEdit.Description = tempBlock.Description;
                blockToEdit.AutoTitle = tempBlock.AutoTitle;
                blockToEdit.DisplaySettings = tempBlock.DisplaySettings;
                Block = blockToEdit;
            }
        }

        /// <summary>
        /// Calculator blocks also carry email frequency and email settings, so those are copied
        /// along with the calculator and display settings.
        /// </summary>
        private void UpdateCalculatorBlock(CalculatorBlock tempBlock)
        {
            if (ExistingBlock is CalculatorBlock blockToEdit)
            {
                blockToEdit.Calculator = tempBlock.Calculator;
                blockToEdit.Title = tempBlock.Title;
                blockToEdit.Description = tempBlock.Description;
                blockToEdit.AutoTitle = tempBlock.AutoTitle;
                blockToEdit.EmailFrequency = tempBlock.EmailFrequency;
                blockToEdit.DisplaySettings = tempBlock.DisplaySettings;
                blockToEdit.EmailSettings = tempBlock.EmailSettings;

                Block = blockToEdit;
            }
        }

        /// <summary>
        /// Dashboard blocks copy their DataSelector besides title, description, auto-title and
        /// display settings.
        /// </summary>
        private void UpdateDashboardBlock(DashboardBlock tempBlock)
        {
            if (ExistingBlock is DashboardBlock blockToEdit)
            {
                blockToEdit.Title = tempBlock.Title;
                blockToEdit.Description = tempBlock.Description;
                blockToEdit.DataSelector = tempBlock.DataSelector;
                blockToEdit.AutoTitle = tempBlock.AutoTitle;
                blockToEdit.DisplaySettings = tempBlock.DisplaySettings;
                Block = blockToEdit;
            }
        }

        /// <summary>
        /// Alert blocks copy the operator, both importance score fields and email frequency along
        /// with the shared fields.
        /// </summary>
        private void UpdateAlertBlock(AlertBlock tempBlock)
        {
            if (ExistingBlock is AlertBlock blockToEdit)
            {
                blockToEdit.Title = tempBlock.Title;
                blockToEdit.Description = tempBlock.Description;
                blockToEdit.AlertOperator = tempBlock.AlertOperator;
                blockToEdit.AutoTitle = tempBlock.AutoTitle;
                blockToEdit.ImportanceScore = tempBlock.ImportanceScore;
                blockToEdit.ImportanceScoreDefault = tempBlock.ImportanceScoreDefault;
                blockToEdit.EmailFrequency = tempBlock.EmailFrequency;
                blockToEdit.DisplaySettings = tempBlock.DisplaySettings;
                Block = blockToEdit;
            }
        }

        public void Cancel()
        {
            // The returned task is not awaited, so Cancel returns before the parent's handler
            // completes.
            OnCancel.InvokeAsync(EventCallback.Empty);
        }

        /// <summary>
        /// Sets the AutoTitle property of the EditorView and its visual appearance.
        /// This should be called after CurrentMapper is set.
        /// </summary>
        /// <param name="initialState">Initial state of the AutoTitle. When null, the current state is toggled.</param>
        private void SetAutoGenerateTitle(bool? initialState = null)
        {
            // Without a mapper, or when auto-title is disabled, neither AutoTitle nor ToggleClass
            // changes. With a null argument the state flips, for example from true to false.
            if (CurrentMapper != null && CurrentMapper.AutoTitleEnabled)
            {
                if (initialState != null)
                {
                    AutoTitle = (bool)initialState;
                }
                else
                {
                    AutoTitle = !AutoTitle;
                }

                // Switching on asks the child to regenerate the title at once; switching off only
                // changes the toggle's look.
                if(AutoTitle)
                {
                    ToggleClass = "tw-justify-end tw-bg-primary";
                    this.AutoGenerateDynamicComponentTitle();
                }
                else
                    ToggleClass = "tw-justify-start tw-bg-gray-300";
            }
        }

        /// <summary>
        /// Replaces the form with GeneralErrorComponent and hides Create and Update.
        /// StateHasChanged is called directly, so callers must be on the renderer's context.
        /// </summary>
        public void ShowErrorComponent(string errorMessage, Exception exception = null)
        {
            this.ErrorMessage = errorMessage;
            this.ErrorException = exception;
            HasError = true;
            StateHasChanged();
        }

        /// <summary>
        /// The link disappears afterwards whether or not the switch works: if GenerateSettings
        /// leaves Settings empty, the editor stays visible and the link is gone.
        /// </summary>
        public void SwitchToAdvancedSettings()
        {
            GenerateSettings();
            ShowAdvancedSettings = !string.IsNullOrEmpty(Settings);
            ShowAdvancedSettingsOption = false;
            StateHasChanged();
        }

        private void GenerateSettings()
        {
            if (ChildView != null)
            {
                // call generate settings
                EditorType?.BaseType?.GetMethod("SetSettings")?.Invoke(ChildView, null);
            }
        }

        /// <summary>
        /// With auto-title on, each edit of the raw settings asks the child to regenerate the
        /// title.
        /// </summary>
        private void HandleOnSettingsChanged(string value)
        {
            Settings = value;

            if (AutoTitle)
                AutoGenerateDynamicComponentTitle();
        }

        private async Task HandleOnCopyBlockId()
        {
            try
            {
                // The copy link is rendered only when ExistingBlock is set, so the id is available
                // whenever this runs.
                await this.Clipboard.WriteTextAsync($"{ExistingBlock.BlockId}");

                this.MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Block Id Copied!",
                    Type = EToastType.Success,
                    Timeout = 3000
                });
            }
            catch (Exception e)
            {
                this.MessageService.ShowError(e);
            }
        }

        private bool ShowHelpLink()
        {
            // A server-wide flag; the help link also needs the mapper to have a Documentation
            // value.
            return CyraNexStaticInfo.ServerSettings.ShowHelpLink;
        }

        /// <summary>
        /// The render tree is built by hand. Each sequence number is a fixed constant tied to its
        /// position in the code and lets the diffing match frames between renders, so new frames
        /// need unused constants rather than renumbered ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-3 tw-overflow-hidden tw-w-full tw-h-full tw-relative");

            // saving overlay
            if (Loading)
            {
                // The saving overlay is absolutely positioned at z-30 over the whole wrapper,
                // which blocks input while Loading is true.
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-w-full tw-h-full tw-absolute tw-bg-background tw-z-30");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center ");
                builder.OpenComponent<SuperLoadingComponent>(6);
                builder.AddComponentParameter(7, "Text", "Saving...");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-flex-col tw-overflow-y-auto tw-flex-1 tw-space-y-3 tw-px-2");
            // An error replaces both the title and description inputs and the editor; the footer
            // still renders.
            if (HasError)
            {
                builder.OpenComponent<GeneralErrorComponent>(10);
                builder.AddComponentParameter(11, "AdditionalMessage", ErrorMessage);
                builder.AddComponentParameter(12, "Exception", ErrorException);
                builder.CloseComponent();
            }
            else
            {
                if (!DisableTitleDescription)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "tw-flex tw-w-full tw-space-x-8");
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "tw-flex tw-flex-col tw-space-y-2 tw-flex-1");
                    builder.OpenComponent<ValdetorSimpleInputText>(17);
                    builder.AddComponentParameter(18, "LabelText", "Title");
                    builder.AddComponentParameter(19, "PlaceHolderText", "Enter Title");
                    builder.AddComponentParameter(20, "Value", Title);
                    builder.AddComponentParameter(21, "OnValueChanged", EventCallback.Factory.Create<string>(this, OnTitleChanged));
                    builder.CloseComponent();
                    builder.CloseElement();

                    // The toggle appears only when the mapper allows auto-title, which is also
                    // when SetAutoGenerateTitle sets ToggleClass.
                    if (CurrentMapper?.AutoTitleEnabled == true)
                    {
                        builder.OpenElement(22, "div");
                        builder.AddAttribute(23, "class", "tw-flex tw-flex-col tw-space-y-2 tw-pr-8");
                        builder.AddMarkupContent(24, "<label>Auto Generate Title</label>\r\n                            ");
                        builder.OpenElement(25, "div");
                        builder.AddAttribute(26, "class", "tw-h-full tw-flex tw-items-center");
                        builder.OpenElement(27, "div");
                        builder.AddAttribute(28, "class", "tw-w-10 tw-h-6 tw-flex tw-items-center tw-rounded-full tw-p-1 tw-duration-300 tw-ease-in-out " + ToggleClass);
                        // With no argument, the click flips the current auto-title state.
                        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAutoGenerateTitle()));
                        builder.AddMarkupContent(30, "<div class=\"tw-bg-background tw-w-4 tw-h-4 tw-rounded-full tw-shadow-md tw-transform tw-duration-300 tw-ease-in-out\"></div>");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "tw-flex tw-flex-col");
                    builder.OpenComponent<ValdetorSimpleInputTextArea>(33);
                    builder.AddComponentParameter(34, "LabelText", "Description");
                    builder.AddComponentParameter(35, "PlaceHolderText", "Enter Description");
                    builder.AddComponentParameter(36, "Rows", (int?)1);
                    builder.AddComponentParameter(37, "Value", Description);
                    builder.AddComponentParameter(38, "OnValueChanged", EventCallback.Factory.Create<string>(this, OnDescriptionChanged));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // In advanced view, the editor fragment is not rendered at all, and an empty
                // Settings leaves the body with only the title and description inputs.
                if (ShowAdvancedSettings)
                {
                    if (!string.IsNullOrEmpty(Settings))
                    {
                        builder.OpenElement(39, "div");
                        builder.AddAttribute(40, "class");
                        builder.OpenComponent<ValdetorSimpleInputTextArea>(41);
                        builder.AddComponentParameter(42, "LabelText", "Settings");
                        builder.AddComponentParameter(43, "PlaceHolderText", "Enter Settings");
                        builder.AddComponentParameter(44, "Value", Settings);
                        builder.AddComponentParameter(45, "OnValueChanged", EventCallback.Factory.Create<string>(this, x => HandleOnSettingsChanged(x)));
                        builder.AddComponentParameter(46, "Rows", (int?)20);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                }
                else
                {
                    // This is the only place the editor is rendered, and therefore where ChildView
                    // is captured.
                    builder.AddContent(47, DynamicContent);
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n    ");

            // footer
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-justify-between tw-items-center");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "tw-flex tw-space-x-6 tw-text-headertext");
            // The info tooltip's header shows an icon for calculator, filter and alert blocks
            // only, followed by the display name.
            builder.OpenComponent<TooltipContainer>(53);
            builder.AddAttribute(54, "Icon", (RenderFragment)(content =>
            {
                content.AddMarkupContent(55, "<i class=\"fas fa-info-circle tw-text-xl tw-cursor-pointer\"></i>");
            }));
            builder.AddAttribute(56, "Title", (RenderFragment)(content =>
            {
                content.OpenElement(57, "div");
                content.AddAttribute(58, "class", "tw-flex tw-space-x-3 tw-items-center tw-text-sm tw-border-b tw-pb-1 tw-border-white");
                switch (BlockType)
                {
                    case EBlockType.CalculatorBlockType:
                        content.AddMarkupContent(59, "<i class=\"fas fa-calculator\"></i>");
                        break;
                    case EBlockType.FilterBlockType:
                        content.AddMarkupContent(60, "<i class=\"fas fa-filter\"></i>");
                        break;
                    case EBlockType.AlertBlockType:
                        content.AddMarkupContent(61, "<i class=\"fas fa-exclamation\"></i>");
                        break;
                }
                content.OpenElement(62, "span");
                content.AddAttribute(63, "class", "tw-text-xs tw-font-Roboto tw-font-semibold tw-italic");
                content.AddContent(64, BlockDisplayName);
                content.CloseElement();
                content.CloseElement();
            }));
            builder.AddAttribute(65, "Description", (RenderFragment)(content =>
            {
                content.OpenElement(66, "p");
                content.AddAttribute(67, "class", "tw-text-xs tw-italic tw-font-extralight");
                // Blocks whose mapper gives no description show "Description not available".
                content.AddContent(68, string.IsNullOrEmpty(BlockDescription) ? "Description not available" : BlockDescription);
                content.CloseElement();

                // Only existing blocks have an id to show; clicking it copies the id and shows a
                // success toast.
                if (ExistingBlock != null)
                {
                    content.OpenElement(69, "p");
                    content.AddAttribute(70, "class", "tw-text-xs tw-italic tw-font-extralight");
                    content.AddMarkupContent(71, "<span class=\"tw-font-medium\">Block Id: </span>\r\n                            ");
                    content.OpenElement(72, "span");
                    content.AddAttribute(73, "class", "tw-cursor-pointer");
                    content.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCopyBlockId));
                    content.OpenElement(75, "span");
                    content.AddAttribute(76, "class", "tw-underline");
                    content.AddContent(77, ExistingBlock.BlockId);
                    content.CloseElement();
                    content.AddMarkupContent(78, "\r\n                                <i class=\"fas fa-copy tw-cursor-pointer tw-ml-1\"></i>");
                    content.CloseElement();
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();

            // The help link opens the mapper's documentation in a new tab.
            if (ShowHelpLink() && !string.IsNullOrEmpty(CurrentMapper?.Documentation))
            {
                builder.OpenComponent<NavLink>(79);
                builder.AddComponentParameter(80, "href", CurrentMapper.Documentation);
                builder.AddComponentParameter(81, "target", "_blank");
                builder.AddComponentParameter(82, "class", "tw-flex tw-items-center tw-justify-center tw-cursor-pointer tw-text-xl tw-text-headertext hover:tw-opacity-50");
                builder.AddComponentParameter(83, "title", "View Help Documentation");
                builder.AddAttribute(84, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(85, "<i class=\"fas fa-question-circle\"></i>");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n        ");

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "tw-flex tw-justify-end tw-items-center tw-space-x-2");
            // Users who meet ManageTenantsPolicy get a tool icon that clears the error state and
            // forces the advanced settings view for any block type.
            builder.OpenComponent<AuthorizeView>(89);
            builder.AddComponentParameter(90, "Policy", "ManageTenantsPolicy");
            builder.AddAttribute(91, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(92, "i");
                content.AddAttribute(93, "class", "fas fa-tools tw-text-headertext tw-text-sm hover:tw-text-headertext-hover tw-cursor-pointer");
                content.AddAttribute(94, "title", "Bypass Error");
                content.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    HasError = false;
                    ShowAdvancedSettings = true;
                }));
                content.CloseElement();
            }));
            builder.CloseComponent();

            // The advanced link shows only while ShowAdvancedSettingsOption is still true.
            if (ShowAdvancedSettingsOption)
            {
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "tw-underline tw-text-headertext tw-text-xs tw-cursor-pointer tw-self-center tw-px-2");
                builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchToAdvancedSettings));
                builder.AddContent(99, "Switch to Advanced View");
                builder.CloseElement();
            }

            // Cancel is always rendered, even in the error state.
            builder.OpenComponent<SuperButton>(100);
            builder.AddComponentParameter(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddComponentParameter(102, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(103, "ButtonClassColor", "danger");
            builder.AddAttribute(104, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(105, "\r\n                Cancel\r\n            ");
            }));
            builder.CloseComponent();

            // Create and Update are hidden while an error is shown, so ShowErrorComponent blocks
            // saving until it is bypassed.
            if (!HasError)
            {
                // Edit state wires the button to UpdateBlock; any other state wires it to
                // AddBlock.
                if (SettingsViewState == ESettingsViewState.Edit)
                {
                    builder.OpenComponent<SuperButton>(106);
                    builder.AddComponentParameter(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateBlock));
                    builder.AddComponentParameter(108, "Disabled", DisableEditButton);
                    builder.AddAttribute(109, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddMarkupContent(110, "\r\n                        Update\r\n                    ");
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<SuperButton>(111);
                    builder.AddComponentParameter(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBlock));
                    builder.AddComponentParameter(113, "Disabled", DisableAddButton);
                    builder.AddAttribute(114, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddMarkupContent(115, "\r\n                        Create\r\n                    ");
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
