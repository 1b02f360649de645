/*
 * A Blazor dialog that turns a JSON block copy into a new enrichment block, either from text the
 * user pastes or from the user's latest copied setting. The dialog has two phases, switched by
 * ToPasteBlockString: a paste box with a Next button, then read-back fields with a Create button.
 * CreateEnrichmentBlockObject parses the text into CopiedBlock and gives it a title that is unique
 * in CurrentNotebook. GenerateEnrichmentBlock builds the block from CopiedBlock, which is then
 * raised through OnNextStep when DirectPaste is set, or through OnCreateBlock when the user
 * presses Create. Visibility is two-way bound through PasteDialogVisible and
 * PasteDialogVisibleChanged.
 */
using valdetor.BlockViews;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.EnrichmentAPI;
using Microsoft.Extensions.Logging;
using System.Text.Json;


namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    /// <summary>
    /// This is the dialog used to paste in enrichment block strings
    /// </summary>
    public class PasteEnrichmentBlockDialog : ComponentBase
    {
        /// <summary>
        /// The css classes shared by the inputs of the dialog
        /// </summary>
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";


        #region Injected Services

        /// <summary>
        /// Used to show an error toast when parsing fails, when the text is empty, or when there is
        /// nothing to save.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Receives the exception and method name when building a block from the pasted string
        /// throws.
        /// </summary>
        [Inject]
        private ILogger<PasteEnrichmentBlockDialog> Log { get; set; }

        /// <summary>
        /// The Valdetor enrichment mapping factory
        /// </summary>
        [Inject]
        public required ValdetorViewFactory ValdetorViewFactory { get; set; }

        /// <summary>
        /// Source of the user's most recently copied block setting, which is read once during
        /// initialization.
        /// </summary>
        [Inject]
        public required BlockCopyService BlockCopyService { get; set; }


        #endregion

        #region Properties
        /// <summary>
        /// Raised from SaveBlockToNotebook with the freshly built block when the user presses
        /// Create in the review phase.
        /// </summary>
        [Parameter]
        public EventCallback<EnrichmentBlock> OnCreateBlock { get; set; }

        /// <summary>
        /// The event that is thrown on the next step of the process
        /// </summary>
        [Parameter]
        public EventCallback<EnrichmentBlock> OnNextStep { get; set; }

        /// <summary>
        /// The user id of the operator
        /// </summary>
        [Parameter]
        public Guid UserId { get; set; }

        /// <summary>
        /// Indicates that the paste dialog is visible
        /// </summary>
        [Parameter]
        public bool PasteDialogVisible { get; set; }

        /// <summary>
        /// Raised with false from ClosePasteEnrichmentDialog, so a parent using two-way binding on
        /// PasteDialogVisible hides the dialog.
        /// </summary>
        [Parameter]
        public EventCallback<bool> PasteDialogVisibleChanged { get; set; }

        /// <summary>
        /// The active enrichment mapper that is editing the block.
        /// </summary>
        [Parameter]
        public ValdetorEnrichmentNotebook CurrentNotebook { get; set; }

        /// <summary>
        /// Represents one of paste existing settings or pasting new block lmao
        /// </summary>
        [Parameter]
        public bool DirectPaste { get; set; }
        #endregion
        #region Public Methods
        /// <summary>
        /// The current form of the new valdetor enrichment object
        /// </summary>
        public ValdetorViewMapper CurrentMapper { get; private set; }

        /// <summary>
        /// True while the paste textarea is shown; CreateEnrichmentBlockObject sets it to false
        /// after a successful parse, which switches both the body and the footer to the review
        /// phase.
        /// </summary>
        private bool ToPasteBlockString { get; set; } = true;

        /// <summary>
        /// The block string that is pasted into the dialog
        /// </summary>
        private string BlockSettingsString { get; set; } = string.Empty;

        /// <summary>
        /// Parsed copy of the block; its title may be rewritten for uniqueness and is editable in
        /// the review phase, and GenerateEnrichmentBlock reads all of its fields.
        /// </summary>
        private EnrichmentBlockCopy CopiedBlock { get; set; } = new EnrichmentBlockCopy();

        /// <summary>
        /// Indicates that save operation is currently in progress
        /// </summary>
        public bool IsCopying { get; private set; } = false;

        /// <summary>
        /// Resets the dialog state, then, only when DirectPaste is set and the user has a stored
        /// setting, tries to build the block at once with no user input; any exception on this path
        /// is dropped without a message.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            BlockSettingsString = string.Empty;
            IsCopying = false;
            CopiedBlock = new EnrichmentBlockCopy();
            var latestSetting = BlockCopyService.GetLatestBlockSetting(UserId);

            if(!string.IsNullOrEmpty(latestSetting) && DirectPaste)
            {
                try
                {
                    // Parsed here only to check the block type; CreateEnrichmentBlockObject parses
                    // the same string again.
                    var block = JsonSerializer.Deserialize<EnrichmentBlockCopy>(latestSetting);

                    if (IsValidBlockType(block))
                    {
                        await CreateEnrichmentBlockObject(latestSetting);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Indicates that the copied enrichment block is of a certain type
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        private bool IsValidBlockType(EnrichmentBlockCopy block)
        {
            // Accepts exactly the five listed block types and rejects every other value; block
            // must be non-null, which OnInitializedAsync covers by calling this inside its try.
            switch (block.BlockType)
            {
                case EBlockType.Aggregator:
                case EBlockType.Enrichment:

                case EBlockType.Decorator:
                case EBlockType.Comment:
                case EBlockType.External:
                    return true;
            }

            return false;
        }


        /// <summary>
        /// returns a new title generated in case the block title already exists
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private string BlockTitleGenerator(string title)
        {

            // The unchanged title is kept when no block in the notebook already uses it;
            // comparison is exact string equality.
            string newTitle = CopiedBlock.BlockTitle;

            if(CurrentNotebook.Blocks.Find(b => b.Title == CopiedBlock.BlockTitle) != null)
            {
                // Example: with "Sum" taken, the candidate becomes "Sum - Copy".
                newTitle = title + " - Copy" ;
            }

            if(CurrentNotebook.Blocks.Find(b => b.Title == newTitle) != null)
            {
                int i = 1;
                // Counts up from 1 until a free suffix is found. Example: if "Sum - Copy" and "Sum
                // - Copy 1" exist, the loop stops at 2 and the result is "Sum - Copy 2".
                while(CurrentNotebook.Blocks.Find(b => b.Title == $"{newTitle} {i}") != null)
                {
                    i++;
                }

                newTitle = $"{newTitle} {i}";
            }

            return newTitle;

        }


        /// <summary>
        /// Saves the last copied block operator settings in the db and generates the appropriate enrichment block for the included operator in the settings.
        /// </summary>
        /// <param name="copiedString"></param>
        /// <returns></returns>
        private async Task CreateEnrichmentBlockObject(string copiedString = null)
        {
            // A supplied string (the automatic path) replaces the bound textarea text; the Next
            // button passes nothing, so the text the user typed is used.
            if (!string.IsNullOrEmpty(copiedString))
            {
                BlockSettingsString = copiedString;
            }

            if(!string.IsNullOrEmpty(BlockSettingsString))
            {
                try
                {
                    // Invalid JSON throws here and lands in the catch below, which leaves the
                    // dialog in the paste phase.
                    var result = JsonSerializer.Deserialize<EnrichmentBlockCopy>(BlockSettingsString);


                    // The title must be made unique before the block is built, because
                    // GenerateEnrichmentBlock copies CopiedBlock.BlockTitle into the new block.
                    CopiedBlock = result;

                    // generates a unique title in case the current notebook has a block with that title;
                    CopiedBlock.BlockTitle = BlockTitleGenerator(CopiedBlock.BlockTitle);

                    ToPasteBlockString = false;

                    // In direct mode the block is built and forwarded at once, with no review
                    // step; otherwise it is built later in SaveBlockToNotebook.
                    var blockM = DirectPaste ? GenerateEnrichmentBlock(CopiedBlock) : null;

                    if (blockM != null)
                    {
                        // The parent receives the block before the dialog reports itself closed.
                        await OnNextStep.InvokeAsync(blockM);
                        await ClosePasteEnrichmentDialog();
                    }

                    // Yields briefly and then re-renders, so the switch to the review phase
                    // becomes visible.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                catch (Exception e)
                {
                    // The message names the component type and the current method for the log
                    // entry.
                    Log.LogError(e, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                    MessageService.ShowError("Error creating block from string");
                }
            }

            else
            {
                // Reached only when both the argument and the textarea text are empty.
                MessageService.ShowError("Please paste in an enrichment block. (Copy from one of the existing blocks)");
                return;
            }
        }

        /// <summary>
        /// Builds a fresh block from the copy and returns null only when the copy is null. Each
        /// call uses a new Guid, so two builds of the same copy never share an id.
        /// </summary>
        private EnrichmentBlock GenerateEnrichmentBlock(EnrichmentBlockCopy copiedBlock)
        {
            if (copiedBlock != null)
            {
                // The mapper is looked up by the operator name from the pasted text and kept in
                // CurrentMapper; its CreateInstance result is used as the block's operator.
                CurrentMapper = ValdetorViewFactory.GetMapper(copiedBlock.OperatorName);
                var newM = new EnrichmentBlock
                {
                    EnrichmentBlockId = Guid.NewGuid(),
                    Title = copiedBlock.BlockTitle,
                    Description = copiedBlock.BlockDescription,
                    OperatorName = copiedBlock.OperatorName,
                    Operator = CurrentMapper.CreateInstance() as IEnrichmentOperator
                };

                // Empty settings leave the operator in the state CreateInstance gave it; otherwise
                // the stored text is loaded into the new operator.
                if (!string.IsNullOrEmpty(copiedBlock.OperatorSettings))
                {
                    newM.Operator.LoadSettingsFromText(copiedBlock.OperatorSettings);
                }

                return newM;
            }

            return null;
        }


        /// <summary>
        /// Creates an enrichment block object from the copied string in the same way as OnNextStep but without passing it to the notebook view page
        /// </summary>
        /// <returns></returns>
        private async Task SaveBlockToNotebook()
        {
            // Setting IsCopying and re-rendering before any work makes the Create button show its
            // loading state and disables the inputs first.
            IsCopying = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            if(CopiedBlock != null)
            {
                // A new block with a new id is built on every press, from whatever title the user
                // last entered.
                var block = GenerateEnrichmentBlock(CopiedBlock);

                if (block != null)
                {
                    // IsCopying is not reset on this path, so the inputs and button stay disabled
                    // after the block is handed to the parent.
                    await OnCreateBlock.InvokeAsync(block);
                }

            }
                                
            
            else
            {
                // IsCopying is cleared only on this branch, so the Create button becomes usable
                // again after the error.
                IsCopying = false;
                MessageService.ShowError("It seems that there is no block to be saved");
            }
        }

        /// <summary>
        /// Closes the paste enrichment dialog
        /// </summary>
        /// <returns></returns>
        public async Task ClosePasteEnrichmentDialog()
        {
            // Sets the local copy first so this component renders hidden even before the parent
            // passes the value back.
            PasteDialogVisible = false;
            await PasteDialogVisibleChanged.InvokeAsync(PasteDialogVisible);
        }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers across BuildRenderTree and the three fragment methods are
            // distinct constants; Blazor's diffing relies on them staying fixed, so new calls need
            // unused numbers.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", PasteDialogVisible);
            builder.AddComponentParameter(2, "Width", "60%");
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, ClosePasteEnrichmentDialog));
            // The fragments are method groups, so header, body and footer are rebuilt from the
            // current fields whenever the dialog renders.
            builder.AddComponentParameter(4, "Header", (RenderFragment)RenderHeader);
            builder.AddComponentParameter(6, "Body", (RenderFragment)RenderBody);
            builder.AddComponentParameter(48, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the title of the dialog
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(5, "<p class=\"tw-text-xl tw-font-semibold\">Generate Enrichment Block From String</p>");
        }

        /// <summary>
        /// Renders either the paste box or the details of the pasted block
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            // Paste phase: only the textarea is shown, and the method returns before the review
            // fields.
            if (ToPasteBlockString)
            {
                builder.OpenElement(7, "div");
                builder.AddMarkupContent(8, "<label for=\"opperatorSettings\">Operator Settings</label>");
                builder.OpenElement(9, "textarea");
                builder.AddAttribute(10, "class", InputClass);
                builder.AddAttribute(11, "rows", "3");
                builder.AddAttribute(12, "value", BindConverter.FormatValue(BlockSettingsString));
                // The binder writes the text on the change event rather than on each keystroke.
                builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => BlockSettingsString = value, BlockSettingsString));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(14, "div");
            builder.AddMarkupContent(15, "<label for=\"blockTitle\">Block Title</label>");
            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "type", "text");
            builder.AddAttribute(18, "class", InputClass);
            builder.AddAttribute(19, "id", "blockTitle");
            // Every review field is disabled while IsCopying is true, which keeps them locked
            // during and after a save.
            builder.AddAttribute(20, "disabled", IsCopying);
            builder.AddAttribute(21, "value", BindConverter.FormatValue(CopiedBlock.BlockTitle));
            // Only the title is bound two-way; the description, operator name and settings below
            // set just a value, so edits to them are not written back to CopiedBlock.
            builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => CopiedBlock.BlockTitle = value, CopiedBlock.BlockTitle));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddMarkupContent(25, "<label for=\"description\">Description</label>");
            builder.OpenElement(26, "textarea");
            builder.AddAttribute(27, "class", InputClass);
            builder.AddAttribute(28, "rows", "3");
            builder.AddAttribute(29, "value", CopiedBlock.BlockDescription);
            builder.AddAttribute(30, "disabled", IsCopying);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddMarkupContent(33, "<label for=\"operatorName\">Operator Name</label>");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "type", "text");
            builder.AddAttribute(36, "class", InputClass);
            builder.AddAttribute(37, "id", "operatorName");
            builder.AddAttribute(38, "value", CopiedBlock.OperatorName);
            builder.AddAttribute(39, "disabled", IsCopying);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(41, "div");
            builder.AddMarkupContent(42, "<label for=\"opperatorSettings\">Operator Settings</label>");
            builder.OpenElement(43, "textarea");
            builder.AddAttribute(44, "class", InputClass);
            builder.AddAttribute(45, "rows", "4");
            builder.AddAttribute(46, "value", CopiedBlock.OperatorSettings);
            builder.AddAttribute(47, "disabled", IsCopying);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the action buttons of the dialog
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            if (ToPasteBlockString)
            {
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "class", "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
                // Called with no argument, so CreateEnrichmentBlockObject parses the bound
                // textarea text.
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateEnrichmentBlockObject()));
                builder.AddContent(54, "Next");
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<SuperButton>(55);
                // Loading and Disabled both follow IsCopying, so the button cannot be pressed
                // again while a save is in progress.
                builder.AddComponentParameter(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBlockToNotebook));
                builder.AddComponentParameter(57, "Loading", IsCopying);
                builder.AddComponentParameter(58, "Disabled", IsCopying);
                builder.AddComponentParameter(59, "ButtonType", default(ButtonType));
                builder.AddComponentParameter(60, "ChildContent", (RenderFragment)(content => content.AddContent(61, "Create")));
                builder.CloseComponent();
            }

            // The Cancel button is rendered in both phases and closes the dialog without raising
            // either block event.
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePasteEnrichmentDialog));
            builder.AddContent(65, "Cancel");
            builder.CloseElement();

            builder.CloseElement();
        }
        #endregion
    }
}
