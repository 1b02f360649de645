/*
 * Edits a dataset's name and description inside a dialog and saves them through DatasetService.
 * The input callbacks write straight into the Dataset object that the parent passed in, so edits
 * change that instance before anything is saved. Update rejects a name found in
 * ExistingDatasetNames, starts an action-log entry, raises EditingDataset to swap the form for a
 * spinner, stamps ModifiedBy, awaits the save, logs success and raises OnDatasetSaved. On any
 * exception it lowers the flag and reports the error. The parent decides visibility by including
 * or dropping the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Actions;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    public class EditDatasetDialog : ComponentBase
    {
        /// <summary>
        /// Supplies every visible text: the header, labels, button captions and saving message.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
        [Parameter] public required TblDataset Dataset { get; set; }
        [Parameter] public EventCallback OnCloseDialog { get; set; }
        [Parameter] public EventCallback OnDatasetSaved { get; set; }
        /// <summary>
        /// Optional; when it is null the duplicate-name check is skipped.
        /// </summary>
        [Parameter] public List<string>? ExistingDatasetNames { get; set; }
        [Inject] public required DatasetService DatasetService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ActionLogScopedService ActionLogScoped { get; set; }

        /// <summary>
        /// Stays true for the duration of a save and drives both RenderBody and RenderFooter.
        /// </summary>
        public bool EditingDataset { get; set; }

        private async Task Update()
        {
            try
            {
                // This throws inside the try, so a missing Dataset ends up in the catch and is
                // shown through MessageService.
                ArgumentNullException.ThrowIfNull(Dataset, nameof(Dataset));
                // Quick guard at component level to fail fast before DB write
                if (ExistingDatasetNames != null && ExistingDatasetNames.Any(x => string.Equals(x, Dataset.DatasetName, StringComparison.OrdinalIgnoreCase)))
                {
                    // Returns before any log action starts and before EditingDataset changes, so
                    // the form stays editable.
                    MessageService.ShowInformation("Please select another dataset name. Duplicates not allowed.");
                    return;
                }
                // Add logging for dataset update
                var actionItems = ActionLogScoped.StartLogAction(
                    activityName: "Edit",
                    activityDetails: "EditDatasetDialog.Update",
                    entityType: "Dataset",
                    entityId: Dataset.DatasetId,
                    entityName: Dataset.DatasetName);

                // Raising the flag swaps the body for the spinner and empties the footer. The
                // one-millisecond delay yields so that render can reach the screen before the
                // update call runs.
                EditingDataset = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Set current user as modifier
                Dataset.ModifiedBy = ApplicationState.GetCurrentUserId();
                // If this throws, the flag is still true and the catch block is what restores the
                // form.
                await DatasetService.UpdateDataset(Dataset);
                // The flag is cleared before success is logged and before the parent is notified,
                // so the form is back in place when the parent reacts.
                EditingDataset = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Log successful completion
                ActionLogScoped.OutcomeSuccess(actionItems);

                // The parent hears about the save only after the update has succeeded.
                await OnDatasetSaved.InvokeAsync();
            }
            catch (Exception ex)
            {
                // Clearing the flag brings back the form and footer. The user's edits are still in
                // Dataset, so the user can retry.
                EditingDataset = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            // This is always true; the parent controls visibility by rendering or not rendering
            // this component.
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnCloseDialog.InvokeAsync()));
            // With the built-in close button hidden, the footer's Cancel button is the visible way
            // out.
            builder.AddComponentParameter(3, "HideCloseButton", true);
            builder.AddComponentParameter(4, "Width", "40%");
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(0, "div");
                header.AddAttribute(1, "class", "tw-font-Poppins tw-text-headertext tw-font-medium tw-text-xl");
                header.AddContent(2, L["Dataset.EditDataset"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(6, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(7, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder body)
        {
            body.OpenElement(0, "div");
            body.AddAttribute(1, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-4");
            // While a save runs, the input frames (2–10) are replaced by loading frames (11–14).
            // Their distinct sequence numbers let the diff treat the two branches as separate
            // content.
            if (!EditingDataset)
            {
                body.OpenComponent<ValdetorSimpleInputText>(2);
                body.AddComponentParameter(3, "LabelText", L["Label.Name"].Value);
                body.AddComponentParameter(4, "Value", Dataset.DatasetName);
                // This writes straight into the parent-owned Dataset, so typed text changes it
                // even if the user cancels later.
                body.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Dataset.DatasetName = value));
                body.CloseComponent();

                body.OpenComponent<ValdetorSimpleInputTextArea>(6);
                body.AddComponentParameter(7, "Rows", (int?)10);
                body.AddComponentParameter(8, "LabelText", L["Label.Description"].Value);
                body.AddComponentParameter(9, "Value", Dataset.DatasetDescription);
                body.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Dataset.DatasetDescription = value));
                body.CloseComponent();
            }
            else
            {
                body.OpenElement(11, "div");
                body.AddAttribute(12, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center");
                body.OpenComponent<SuperLoadingComponent>(13);
                body.AddComponentParameter(14, "Text", L["Dataset.SavingDataset"].Value);
                body.CloseComponent();
                body.CloseElement();
            }
            body.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder footer)
        {
            // Rendering no footer during a save removes both buttons, so Update cannot be clicked
            // a second time while a save is in progress.
            if (EditingDataset)
            {
                return;
            }

            footer.OpenElement(0, "div");
            footer.AddAttribute(1, "class", "tw-flex tw-items-center tw-w-full tw-justify-end tw-space-x-2");

            footer.OpenComponent<SuperButton>(2);
            footer.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Outline);
            footer.AddComponentParameter(4, "ButtonClassColor", "danger");
            footer.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCloseDialog.InvokeAsync()));
            footer.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Cancel"].Value)));
            footer.CloseComponent();

            footer.OpenComponent<SuperButton>(7);
            // The EventCallback awaits the async Update and re-renders this component when it
            // finishes.
            footer.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Update));
            footer.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Update"].Value)));
            footer.CloseComponent();

            footer.CloseElement();
        }
    }
}
