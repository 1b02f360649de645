/*
 * Lets a user edit an existing investigation's name, description, operation-center flag and
 * dataset inside a modal dialog. On initialization it loads the investigation's dataset and copies
 * each editable value into an Original/Edit pair. The render tree binds the inputs to the Edit
 * side, and a nested selection dialog replaces the edited dataset. On Update, EditInvestigation
 * validates the name, compares each pair and writes changes through the application state, either
 * as a dataset change or as a plain save. Unless validation stops it, it then reports back through
 * OnSubmitClick and OnEditDialogClose; cancelling reports only through OnEditDialogClose.
 */
using valdetor.Actions;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Pages.DataSets.DatasetSelection;
using System.Reflection;

namespace valdetor.Studio.Shared.Pages.Investigations;

/// <summary>
/// The component is declared under the "InvestigationManagePolicy" authorization policy and the
/// ValdetorLayout layout.
/// </summary>
[Authorize(policy: "InvestigationManagePolicy")]
[Layout(typeof(ValdetorLayout))]
public class EditInvestigationDialog : ComponentBase
{
    /// <summary>
    /// Cascaded state that supplies the current project id and project, and the SaveInvestigation
    /// and ChangeDataset operations used on update.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState
    {
        get;
        set;
    }

    /// <summary>
    /// EditInvestigation writes Name, Description and IsUsedForOperationCenter directly onto this
    /// object before it is saved.
    /// </summary>
    [Parameter]
    public required ValdetorInvestigation Investigation { get; set; }

    /// <summary>
    /// Receives false from HandleOnCloseDialog. At the end of a save it receives the current
    /// visibility flag: false after success, true after an exception.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnEditDialogClose
    {
        get;
        set;
    }

    /// <summary>
    /// Raised with DatasetChanged after every save attempt that passes the name checks, so the
    /// receiver knows whether the dataset was swapped.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnSubmitClick
    {
        get;
        set;
    }

    [Inject]
    public required MessageService MessageService
    {
        get;
        set;
    }

    [Inject]
    public required ActionLogScopedService ActionLogScoped
    {
        get;
        set;
    }

    [Inject]
    public required ILogger<EditInvestigationDialog> Log
    {
        get;
        set;
    }

    [Inject]
    public required ValdetorDbService DbService
    {
        get;
        set;
    }

    [Inject]
    public required IStringLocalizer<SharedResources> L
    {
        get;
        set;
    }

    /// <summary>
    /// Set once in OnInitialized by a Find on the current project id and the investigation's
    /// DatasetId. If no row matches it is null, and EditInvestigation then fails at its null checks
    /// and reports the error through its catch block.
    /// </summary>
    public TblDataset Dataset
    {
        get;
        set;
    }

    /// <summary>
    /// When true, BuildRenderTree adds the nested dataset-selection dialog.
    /// </summary>
    public bool ShowChangeDatasetDialog
    {
        get;
        set;
    }

    /// <summary>
    /// Passed to the outer SuperDialog as IsDialogShown; cleared on cancel or after a successful
    /// save.
    /// </summary>
    public bool ShowEditInvestigationDialog
    {
        get;
        set;
    }

    /// <summary>
    /// Each Original value is fixed at initialization and used only for change detection, while the
    /// matching Edit value is what the inputs read and write.
    /// </summary>
    public string OriginalInvestigationName
    {
        get;
        private set;
    }

    public string EditInvestigationName
    {
        get;
        private set;
    }

    public string OriginalInvestigationDescription
    {
        get;
        private set;
    }

    /// <summary>
    /// Edited value of the operation-center flag, compared directly with
    /// OriginalValdetorOnlyInvestigation when saving.
    /// </summary>
    public bool ValdetorOnlyInvestigation { get; set; }

    public string EditInvestigationDescription
    {
        get;
        set;
    }

    public TblDataset OriginalInvestigationDataset
    {
        get;
        private set;
    }

    public TblDataset EditInvestigationDataset
    {
        get;
        private set;
    }

    public bool OriginalValdetorOnlyInvestigation
    {
        get;
        private set;
    }

    private bool ValdetorOnlyChecked
    {
        get;
        set;
    }

    private List<string> Errors
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Set only inside a save that passed validation and found a difference; it stays false when
    /// nothing changed.
    /// </summary>
    public bool DatasetChanged
    {
        get;
        private set;
    } = false;

    /// <summary>
    /// True while a save runs; it disables the Cancel and Select Dataset buttons and puts the
    /// Update button into its loading state.
    /// </summary>
    public bool SavingInvestigation
    {
        get;
        private set;
    } = false;

    /// <summary>
    /// OnInitialized runs once per component instance, so a later change to the Investigation
    /// parameter is not copied into the Original and Edit values.
    /// </summary>
    protected override void OnInitialized()
    {
        Dataset = DbService.Database.Datasets.Find(ApplicationState.GetCurrentProjectId(), Investigation.DatasetId);
        this.ShowChangeDatasetDialog = false;
        this.ShowEditInvestigationDialog = true;

        this.DatasetChanged = false;
        this.OriginalInvestigationName = Investigation.Name;
        this.EditInvestigationName = Investigation.Name;
        this.OriginalInvestigationDescription = Investigation.Description;
        this.EditInvestigationDescription = Investigation.Description;
        this.OriginalInvestigationDataset = this.Dataset;
        this.EditInvestigationDataset = this.Dataset;
        this.OriginalValdetorOnlyInvestigation = Investigation.IsUsedForOperationCenter;
        this.ValdetorOnlyInvestigation = Investigation.IsUsedForOperationCenter;
        this.Errors = [];
    }

    private async Task HandleOnCloseDialog()
    {
        this.ShowEditInvestigationDialog = false;
        await this.OnEditDialogClose.InvokeAsync(this.ShowEditInvestigationDialog);
    }

    private async Task EditInvestigation()
    {
        // The flag is set and then Task.Delay(1) yields so that the forced re-render shows the
        // loading state before the save work starts; the validation and error paths use the same
        // pattern to clear it.
        this.SavingInvestigation = true;
        await Task.Delay(1);
        await this.InvokeAsync(this.StateHasChanged);

        // The catch block records an error outcome and the success branch records success. The
        // early validation returns record neither and skip both callbacks.
        var actionItems = ActionLogScoped.StartLogAction("View", "EditInvestigation", "Investigation", Investigation.InvestigationId, Investigation.Name);
        var error = false;
        try
        {
            // Check for null or empty investigation name
            if (string.IsNullOrWhiteSpace(this.EditInvestigationName))
            {
                MessageService.ShowError("An investigation name is required.");
                this.SavingInvestigation = false;
                await Task.Delay(1);
                await this.InvokeAsync(this.StateHasChanged);
                return;
            }
            // Check for null or empty original investigation name
            if (string.IsNullOrWhiteSpace(this.OriginalInvestigationName))
            {
                MessageService.ShowError("An original investigation name name is required.");
                this.SavingInvestigation = false;
                await Task.Delay(1);
                await this.InvokeAsync(this.StateHasChanged);
                return;
            }
            // Check to see if this name already exists
            if (!this.OriginalInvestigationName.Equals(this.EditInvestigationName) && ApplicationState.GetCurrentProject().DoesNameExist(this.EditInvestigationName))
            {
                MessageService.ShowError($"Investigation with name, '{this.EditInvestigationName}' already exists");
                // The name is cleared so that the input shows empty and the user must enter a
                // different one.
                this.EditInvestigationName = string.Empty;
                this.SavingInvestigation = false;
                await Task.Delay(1);
                await this.InvokeAsync(this.StateHasChanged);
                return;
            }

            // A null dataset throws ArgumentNullException here; the catch below logs it and shows
            // it to the user.
            ArgumentNullException.ThrowIfNull(this.OriginalInvestigationDataset, nameof(this.OriginalInvestigationDataset));
            ArgumentNullException.ThrowIfNull(this.EditInvestigationDataset, nameof(this.EditInvestigationDataset));

            // Name, description and dataset name are compared case-insensitively and the flag
            // directly. For example, changing only "Alpha" to "alpha" counts as no change, so
            // nothing is written, yet the flow still shows the success message.
            if (!string.Equals(this.OriginalInvestigationName, this.EditInvestigationName, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(this.OriginalInvestigationDescription, this.EditInvestigationDescription, StringComparison.OrdinalIgnoreCase)
                || this.OriginalValdetorOnlyInvestigation != this.ValdetorOnlyInvestigation
                || !string.Equals(this.OriginalInvestigationDataset.DatasetName, this.EditInvestigationDataset.DatasetName, StringComparison.OrdinalIgnoreCase)
                )
            {
                Investigation.Name = this.EditInvestigationName;
                Investigation.Description = this.EditInvestigationDescription;
                // The flag takes the value chosen in this dialog.
                Investigation.IsUsedForOperationCenter = this.ValdetorOnlyInvestigation;

                // Datasets are treated as the same when their names match ignoring case; their
                // identity is not compared.
                this.DatasetChanged = !string.Equals(this.OriginalInvestigationDataset.DatasetName, this.EditInvestigationDataset.DatasetName, StringComparison.OrdinalIgnoreCase);
                if (this.DatasetChanged)
                {
                    // A dataset change goes through ChangeDataset with the already-updated
                    // investigation, instead of going through SaveInvestigation.
                    this.ApplicationState.ChangeDataset(datasetName: this.EditInvestigationDataset.DatasetName, investigation: Investigation);
                }
                else
                {
                    this.ApplicationState.SaveInvestigation(Investigation);
                }
            }
        }
        catch (Exception e)
        {
            // The log entry identifies the component type and the current method, and keeps the
            // exception attached.
            Log.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
            ActionLogScoped.OutcomeError(actionItems, e);
            MessageService.ShowError(e);
            error = true;
            this.SavingInvestigation = false;
            await Task.Delay(1);
            await this.InvokeAsync(this.StateHasChanged);
        }

        // Set edit dialog to false
        if (!error)
        {
            ActionLogScoped.OutcomeSuccess(actionItems);
            MessageService.ShowSuccess(this.Investigation.Name + " Successfully Updated.");
            this.ShowEditInvestigationDialog = false;
            await Task.Delay(1);
            await this.InvokeAsync(this.StateHasChanged);
        }
        // OnSubmitClick fires before OnEditDialogClose. After an exception
        // ShowEditInvestigationDialog is still true, so the close callback receives true.
        await this.OnSubmitClick.InvokeAsync(DatasetChanged);
        await this.OnEditDialogClose.InvokeAsync(this.ShowEditInvestigationDialog);
    }

    private void HandleShowDatasetDialog()
    {
        this.ShowChangeDatasetDialog = true;
    }

    /// <summary>
    /// Called by the selection list. The original dataset is left untouched, so the name comparison
    /// in EditInvestigation detects the swap.
    /// </summary>
    private void HandleDatasetItemClick(TblDataset dataset)
    {
        this.EditInvestigationDataset = dataset;
        this.ShowChangeDatasetDialog = false;
        this.StateHasChanged();
    }

    /// <summary>
    /// The render tree is built by hand with fixed sequence numbers that Blazor uses for diffing.
    /// The outer dialog is always emitted and shown or hidden through IsDialogShown, while the
    /// nested selection dialog is emitted only when requested.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "45%");
        builder.AddComponentParameter(2, "IsDialogShown", this.ShowEditInvestigationDialog);
        builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseDialog));
        builder.AddAttribute(4, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(5, "div");
            header.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            header.AddContent(7, L["Investigation.EditInvestigation"].Value);
            header.CloseElement();
        }));
        builder.AddAttribute(8, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(9, "div");
            body.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

            body.OpenComponent<ValdetorSimpleInputText>(11);
            body.AddComponentParameter(12, "LabelText", L["Label.Name"].Value);
            body.AddComponentParameter(13, "PlaceHolderText", L["Investigation.EnterInvestigationName"].Value);
            // The Value and ValueChanged pair acts as a two-way binding: each edit is written back
            // into EditInvestigationName, and the next render reads it from there.
            body.AddComponentParameter(14, "Value", this.EditInvestigationName);
            body.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { this.EditInvestigationName = value; }));
            body.CloseComponent();

            body.OpenComponent<ValdetorSimpleInputTextArea>(17);
            body.AddComponentParameter(18, "LabelText", L["Label.Description"].Value);
            body.AddComponentParameter(19, "Rows", (int?)10);
            body.AddComponentParameter(20, "PlaceHolderText", L["Investigation.EnterInvestigationDescription"].Value);
            body.AddComponentParameter(21, "Value", this.EditInvestigationDescription);
            body.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { this.EditInvestigationDescription = value; }));
            body.CloseComponent();

            body.OpenElement(24, "div");
            body.AddAttribute(25, "class", "tw-w-full tw-space-y-1");

            body.OpenComponent<ValdetorLabel>(26);
            body.AddComponentParameter(27, "LabelText", L["Label.Dataset"].Value);
            body.CloseComponent();

            body.OpenElement(29, "div");
            body.AddAttribute(30, "class", "tw-w-full tw-flex tw-space-x-2");

            body.OpenComponent<ValdetorSimpleInputText>(31);
            // The dataset field is read-only; clicking it opens the selection dialog, just like
            // the button next to it.
            body.AddComponentParameter(32, "readonly", true);
            body.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.ShowChangeDatasetDialog = true; }));
            body.AddComponentParameter(34, "Value", this.EditInvestigationDataset?.DatasetName);
            // This callback writes DatasetName into the current EditInvestigationDataset object
            // rather than replacing that object.
            body.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { this.EditInvestigationDataset.DatasetName = value; }));
            body.CloseComponent();

            body.OpenComponent<SuperButton>(37);
            body.AddComponentParameter(38, "ButtonStyle", ButtonStyle.Outline);
            body.AddComponentParameter(39, "Disabled", this.SavingInvestigation);
            body.AddComponentParameter(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.ShowChangeDatasetDialog = true; }));
            body.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddContent(42, L["Investigation.SelectDataset"].Value)));
            body.CloseComponent();

            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
        }));
        builder.AddAttribute(43, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(44, "div");
            footer.AddAttribute(45, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            footer.OpenComponent<SuperButton>(46);
            footer.AddComponentParameter(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseDialog));
            footer.AddComponentParameter(48, "ButtonStyle", ButtonStyle.Outline);
            footer.AddComponentParameter(49, "Disabled", this.SavingInvestigation);
            footer.AddComponentParameter(50, "ButtonClassColor", "danger");
            footer.AddAttribute(51, "ChildContent", (RenderFragment)(content => content.AddContent(52, L["Action.Cancel"].Value)));
            footer.CloseComponent();

            footer.OpenComponent<SuperButton>(54);
            footer.AddComponentParameter(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditInvestigation));
            // The Update button shows its loading state through Loading instead of Disabled,
            // unlike the two outline buttons.
            footer.AddComponentParameter(56, "Loading", this.SavingInvestigation);
            footer.AddAttribute(57, "ChildContent", (RenderFragment)(content => content.AddContent(58, L["Action.Update"].Value)));
            footer.CloseComponent();

            footer.CloseElement();
        }));
        builder.CloseComponent();

        // The selection dialog exists in the tree only while it is requested, so closing it
        // discards the list component.
        if (this.ShowChangeDatasetDialog)
        {
            builder.OpenComponent<SuperDialog>(59);
            builder.AddComponentParameter(60, "IsDialogShown", this.ShowChangeDatasetDialog);
            // Closing without picking an item leaves EditInvestigationDataset as it was.
            builder.AddComponentParameter(61, "OnCloseDialog", EventCallback.Factory.Create(this, () => { this.ShowChangeDatasetDialog = false; }));
            builder.AddComponentParameter(62, "Width", "70%");
            builder.AddComponentParameter(63, "Height", "60%");
            builder.AddAttribute(64, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(65, "div");
                header.AddAttribute(66, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(67, L["Investigation.SelectDataset"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(68, "Body", (RenderFragment)(body =>
            {
                body.OpenComponent<DatasetSelectionListComponent>(69);
                body.AddComponentParameter(70, "OnDatasetClick", EventCallback.Factory.Create<TblDataset>(this, HandleDatasetItemClick));
                // The list is told to hide the original dataset; only a choice made there reaches
                // HandleDatasetItemClick.
                body.AddComponentParameter(71, "HideOriginalDataset", true);
                body.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
