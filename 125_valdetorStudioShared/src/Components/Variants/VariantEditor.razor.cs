/*
 * Edits the name, description and group name of one dataset variant in a dialog and writes them to
 * the database. A new record is created when the dataset has none matching VariantFullString;
 * otherwise the matching record is updated. OnInitialized creates an empty SuperVariantInfo
 * buffer, so the first render has something to bind to. OnAfterRenderAsync then loads the
 * dataset's variant records on the first render, copies the matching one into the buffer and
 * renders again. The inputs write straight into the buffer, and nothing reaches the database until
 * Save validates the name, adds or updates the record and raises OnSaved.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;


namespace valdetor.Studio.Shared.Components.Variants;

public class VariantEditor : ComponentBase
{
    /// <summary>
    /// Supplies the current user id recorded as CreatedBy when saving.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required ValdetorDbService DBService { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ILogger<VariantEditor> Log { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Identifies the variant within the dataset; when it is null or empty, nothing is loaded and
    /// Save takes the create path.
    /// </summary>
    [Parameter]
    public string VariantFullString { get; set; }

    [Parameter]
    public Guid DatasetId { get; set; }

    /// <summary>
    /// Raised with true by both the Cancel button and the dialog's own close event.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    /// <summary>
    /// Receives the record that Add or Update returned, only after a successful save.
    /// </summary>
    [Parameter]
    public EventCallback<TblDatasetVariantInfo> OnSaved { get; set; }

    /// <summary>
    /// The stored record matching VariantFullString, or null; null is what makes Save create
    /// instead of update.
    /// </summary>
    public TblDatasetVariantInfo tblDatasetVariantInfo { get; set; }

    /// <summary>
    /// Editing buffer bound to the inputs, so typed values stay out of the stored record until Save
    /// builds a new one.
    /// </summary>
    public SuperVariantInfo TempDatasetVariantInfo { get; set; }
    /// <summary>
    /// All variant records of the dataset, used to find the edited one and to check name
    /// uniqueness; it stays null when VariantFullString is empty.
    /// </summary>
    public TblDatasetVariantInfo[] tblDatasetVariantInfos { get; private set; }

    protected override void OnInitialized()
    {
        // Must run before the first render, because BuildRenderTree reads the buffer's properties
        // unconditionally.
        TempDatasetVariantInfo = new SuperVariantInfo();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading happens only once; later renders keep the buffer as the user edited it.
        if (firstRender)
        {
            if (!string.IsNullOrEmpty(VariantFullString))
            {
                // Get the variant infos of the dataset
                tblDatasetVariantInfos = DBService.Database.DatasetVariants.GetInfos(DatasetId);

                if (tblDatasetVariantInfos != null)
                {
                    // An exact, case-sensitive match on the full string; if none matches, the
                    // editor creates a new variant under this string.
                    tblDatasetVariantInfo = tblDatasetVariantInfos.FirstOrDefault(x => string.Equals(x.VariantFullString, VariantFullString));
                }

                if (tblDatasetVariantInfo != null)
                {
                    #region Update Variant

                    TempDatasetVariantInfo.VariantFullString = this.VariantFullString;
                    TempDatasetVariantInfo.VariantDescription = this.tblDatasetVariantInfo.VarientDescription;
                    TempDatasetVariantInfo.VariantName = this.tblDatasetVariantInfo.VariantName;
                    TempDatasetVariantInfo.VariantGroupname = this.tblDatasetVariantInfo.VariantGroupname;
                    // The stored record keeps severity and source as nullable ints; they are cast
                    // to the engine enums here and cast back to int in Save.
                    TempDatasetVariantInfo.ConformanceIssueSeverity = tblDatasetVariantInfo.ConformanceIssueSeverity == null ? null : (SeverityEnum?)tblDatasetVariantInfo.ConformanceIssueSeverity.Value;
                    TempDatasetVariantInfo.ConformanceSource = tblDatasetVariantInfo.ConformanceSource == null ? null : (ConformanceIssueSourceEnum?)tblDatasetVariantInfo.ConformanceSource.Value;
                    TempDatasetVariantInfo.ConformanceNotes = tblDatasetVariantInfo.ConformanceNotes;

                    #endregion
                }
            }

            // The first render showed the empty buffer, so a second render is needed to display
            // the loaded values.
            await InvokeAsync(StateHasChanged);
        }

    }


    /// <summary>
    /// Handles saving user input to the variant's metadata. Gives the user errors if an error occurs stopping the save.
    /// Upon successful events, the OnSaved event callback is invoked.
    /// </summary>
    /// <returns></returns>
    public async Task Save()
    {
        // Any exception from the database calls or from the OnSaved handler is caught at the end
        // and shown to the user, not rethrown.
        try
        {

            // Check for empty variant name
            if (string.IsNullOrEmpty(TempDatasetVariantInfo.VariantName))
            {
                // A null or empty name stops the save before any database call.
                this.MessageService.ShowWarning(L["Variant.NameRequired"]);
                return;
            }

            // Check for Unique variant name
            if (tblDatasetVariantInfos != null && tblDatasetVariantInfos.Any(x => x.VariantName == this.TempDatasetVariantInfo.VariantName))
            {
                if (tblDatasetVariantInfo == null)
                {
                    this.MessageService.ShowWarning(string.Format(L["Variant.NameExists"], TempDatasetVariantInfo.VariantName));
                    return;
                }

                if (tblDatasetVariantInfo.VariantName != TempDatasetVariantInfo.VariantName)
                {
                    this.MessageService.ShowWarning(string.Format(L["Variant.NameExists"], TempDatasetVariantInfo.VariantName));
                    return;
                }
            }


            #region Add New Variant

            // A fresh record is built from the buffer for both paths, with CreatedBy and
            // DateCreated set to the current user and UTC time even when updating.
            TblDatasetVariantInfo TempTblDatasetVariantInfo = new TblDatasetVariantInfo()
            {
                ConformanceIssueSeverity = TempDatasetVariantInfo.ConformanceIssueSeverity == null ? null : (int)TempDatasetVariantInfo.ConformanceIssueSeverity.Value,
                ConformanceNotes = TempDatasetVariantInfo.ConformanceNotes,
                ConformanceSource = TempDatasetVariantInfo.ConformanceSource == null ? null : (int)TempDatasetVariantInfo.ConformanceSource.Value,
                CreatedBy = this.ApplicationState.GetCurrentUserId(),
                DatasetId = DatasetId,
                DateCreated = DateTime.UtcNow,
                VariantFullString = VariantFullString,
                VariantGroupname = TempDatasetVariantInfo.VariantGroupname,
                VariantName = TempDatasetVariantInfo.VariantName,
                VarientDescription = TempDatasetVariantInfo.VariantDescription
            };

            #endregion

            // Create new variant
            if (tblDatasetVariantInfo == null)
            {
                // A null result from Add is treated as failure: an error is shown and OnSaved is
                // not raised.
                TblDatasetVariantInfo tblDatasetVariantFromDB = this.DBService.Database.DatasetVariants.Add(TempTblDatasetVariantInfo);

                // Error handling
                if (tblDatasetVariantFromDB == null)
                {
                    this.MessageService.ShowError(L["Variant.ErrorAdding"], null);
                    return;
                }
                await OnSaved.InvokeAsync(tblDatasetVariantFromDB);
            }
            // Update existing variant
            else
            {
                // Update variant
                TblDatasetVariantInfo tblDatasetVariantFromDB = this.DBService.Database.DatasetVariants.Update(TempTblDatasetVariantInfo);

                // Error handling
                if (tblDatasetVariantFromDB == null)
                {
                    this.MessageService.ShowError(L["Variant.ErrorUpdating"], null);
                    return;
                }

                await OnSaved.InvokeAsync(tblDatasetVariantFromDB);
            }

        }
        catch (Exception exception)
        {
            MessageService.ShowError(exception);
        }
    }

    /// <summary>
    /// The first render runs before the data is loaded, so the inputs start empty and fill in after
    /// the re-render from OnAfterRenderAsync.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "45%");
        builder.AddComponentParameter(2, "IsDialogShown", true);
        builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
        builder.AddAttribute(4, "Header", (RenderFragment)(header =>
        {
            header.AddMarkupContent(5, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Edit Variant</div>");
        }));
        builder.AddAttribute(6, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(7, "div");
            body.AddAttribute(8, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

            // Display name
            body.OpenComponent<ValdetorSimpleInputText>(9);
            body.AddComponentParameter(10, "LabelText", L["Variant.DisplayName"].Value);
            body.AddComponentParameter(11, "PlaceHolderText", L["Variant.EnterName"].Value);
            body.AddComponentParameter(12, "Value", TempDatasetVariantInfo.VariantName);
            // Each ValueChanged handler writes only to the buffer; the dialog stays open, and
            // nothing is saved until the Update button is pressed.
            body.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => TempDatasetVariantInfo.VariantName = value));
            body.CloseComponent();

            // Description
            body.OpenComponent<ValdetorSimpleInputTextArea>(14);
            body.AddComponentParameter(15, "LabelText", L["Label.Description"].Value);
            // The cast to int? matches the nullable type the Rows parameter is given here, since
            // component parameters are passed as objects and must match the declared type.
            body.AddComponentParameter(16, "Rows", (int?)10);
            body.AddComponentParameter(17, "PlaceHolderText", L["Variant.EnterDescription"].Value);
            body.AddComponentParameter(18, "Value", TempDatasetVariantInfo.VariantDescription);
            body.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => TempDatasetVariantInfo.VariantDescription = value));
            body.CloseComponent();

            // Group name
            body.OpenComponent<ValdetorSimpleInputText>(20);
            body.AddComponentParameter(21, "LabelText", L["Variant.GroupName"].Value);
            body.AddComponentParameter(22, "PlaceHolderText", L["Variant.EnterGroupName"].Value);
            body.AddComponentParameter(23, "Value", TempDatasetVariantInfo.VariantGroupname);
            body.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => TempDatasetVariantInfo.VariantGroupname = value));
            body.CloseComponent();

            body.CloseElement();
        }));
        builder.AddAttribute(25, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(26, "div");
            footer.AddAttribute(27, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            // Cancel
            footer.OpenComponent<SuperButton>(28);
            // Closes without saving; edits held in the buffer are simply discarded with the
            // component.
            footer.AddComponentParameter(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync(true)));
            footer.AddComponentParameter(30, "ButtonStyle", ButtonStyle.Outline);
            footer.AddComponentParameter(31, "ButtonClassColor", "danger");
            footer.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(33, L["Action.Cancel"].Value);
            }));
            footer.CloseComponent();

            // Update
            footer.OpenComponent<SuperButton>(34);
            // Save is passed as a parameterless async handler; the early returns on validation
            // failure leave the dialog open with the warning shown.
            footer.AddComponentParameter(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            footer.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(37, L["Action.Update"].Value);
            }));
            footer.CloseComponent();

            footer.CloseElement();
        }));
        builder.CloseComponent();
    }


}
