/*
 * Renders the performance step of the EasyValdetor wizard inside a WizardStepWrapper, passing it
 * localized title, subtitle and button text plus back, skip and next callbacks. The wrapper's body
 * comes from RenderStepContent. When Dataset is null, that body only prompts the user to pick a
 * dataset; otherwise it shows a card naming the dataset and a localized notice. Pressing next runs
 * HandleSave, which raises the Saving flag so the wrapper shows its loading state and then reports
 * completion to the parent through OnComplete. Any exception is shown through MessageService and
 * the flag is cleared.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components;

/// <summary>
/// Step 6: Performance analysis.
/// Analyze activity durations, bottlenecks, and delays in your process.
/// </summary>
public class PerformanceStep : ComponentBase
{
    #region Parameters

    /// <summary>
    /// Dataset chosen earlier in the wizard. When it is null, the body shows only a prompt to
    /// select one, but the next button stays enabled because ShowNext is always true.
    /// </summary>
    [Parameter]
    public TblDataset? Dataset { get; set; }

    /// <summary>
    /// Called when the step is completed.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnComplete { get; set; }

    /// <summary>
    /// Called when the user skips this step.
    /// </summary>
    [Parameter]
    public EventCallback OnSkip { get; set; }

    /// <summary>
    /// Called when the user clicks back to previous step.
    /// </summary>
    [Parameter]
    public EventCallback OnBack { get; set; }

    #endregion

    #region Services

    [Inject] public required MessageService MessageService { get; set; }
    [Inject] private IStringLocalizer<SharedResources> L { get; set; } = null!;

    #endregion

    #region State

    /// <summary>
    /// True from the moment next is pressed until HandleSave finishes or fails, and passed to the
    /// wrapper as IsLoading.
    /// </summary>
    private bool Saving { get; set; }

    #endregion

    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed constants so the renderer can diff successive renders by
    /// position, so each call site must keep its own distinct number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WizardStepWrapper>(0);
        builder.AddComponentParameter(1, "Title", L["EasyValdetor.Performance.Title"].Value);
        builder.AddComponentParameter(2, "Subtitle", L["EasyValdetor.Performance.Subtitle"].Value);
        builder.AddComponentParameter(3, "WhyItMatters", L["EasyValdetor.Performance.WhyItMatters"].Value);
        builder.AddComponentParameter(4, "ShowBack", true);
        builder.AddComponentParameter(5, "ShowSkip", true);
        builder.AddComponentParameter(6, "ShowNext", true);
        builder.AddComponentParameter(7, "NextButtonText", L["EasyValdetor.Common.SaveAndContinue"].Value);
        builder.AddComponentParameter(8, "IsLoading", Saving);
        builder.AddComponentParameter(9, "OnBack", EventCallback.Factory.Create(this, OnBack));
        builder.AddComponentParameter(10, "OnSkip", EventCallback.Factory.Create(this, OnSkip));
        // HandleSave is wrapped as a Func<Task> so the wrapper can await it, and this component is
        // re-rendered after it completes.
        builder.AddComponentParameter(11, "OnNext", EventCallback.Factory.Create(this, new Func<Task>(HandleSave)));
        // The cast turns the method group into a RenderFragment delegate, which the wrapper
        // renders as its body.
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderStepContent);
        builder.CloseComponent();
    }

    private void RenderStepContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-space-y-6");

        // The local copy makes the null check and the later DatasetName read use the same
        // reference.
        var dataset = Dataset;
        // The two branches use separate sequence ranges (15 to 21 and 22 to 46), so the diff
        // replaces one subtree with the other when Dataset switches between null and non-null.
        if (dataset == null)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-text-center tw-py-12");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-text-bodytext");
            builder.AddMarkupContent(19, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4\"></i>\r\n                    ");
            builder.OpenElement(20, "p");
            builder.AddContent(21, L["EasyValdetor.Common.SelectDatasetFirst"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Dataset summary card
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-p-6 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.AddMarkupContent(26, "<div class=\"tw-w-12 tw-h-12 tw-rounded-full tw-bg-blue-100 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-clock tw-text-blue-600 tw-text-xl\"></i></div>\r\n                    ");
            builder.OpenElement(27, "div");
            builder.OpenElement(28, "h3");
            builder.AddAttribute(29, "class", "tw-font-semibold tw-text-headertext");
            builder.AddContent(30, L["EasyValdetor.Performance.Configuration"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n                        ");
            builder.OpenElement(32, "p");
            builder.AddAttribute(33, "class", "tw-text-sm tw-text-bodytext tw-mt-1");
            builder.AddContent(34, L["EasyValdetor.Common.Dataset"].Value);
            builder.AddContent(35, ": ");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "tw-font-medium");
            builder.AddContent(38, dataset.DatasetName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Informational notice
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "tw-p-4 tw-rounded-lg tw-bg-blue-50 tw-border tw-border-blue-200");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tw-flex tw-items-start tw-space-x-3");
            builder.AddMarkupContent(43, "<div class=\"tw-text-blue-600 tw-mt-0.5\"><i class=\"fas fa-info-circle\"></i></div>\r\n                    ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "tw-text-sm tw-text-blue-800");
            builder.AddContent(46, L["EasyValdetor.Performance.PlaceholderMessage"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    #endregion

    #region Event Handlers

    private async Task HandleSave()
    {
        Saving = true;
        // Forces a render before the await below so the wrapper already shows its loading state
        // while the step is working.
        await InvokeAsync(StateHasChanged);

        try
        {
            await Task.Delay(500);
            // Cleared before OnComplete so the flag is already false if the parent re-renders this
            // step during the callback.
            Saving = false;
            await OnComplete.InvokeAsync(true);
        }
        catch (Exception ex)
        {
            // The catch also receives exceptions thrown by the parent's OnComplete handler. The
            // exception message is formatted into the localized error text, and a render is then
            // requested so the button leaves its loading state.
            MessageService.ShowError(L["EasyValdetor.Performance.ErrorSaving", ex.Message], null);
            Saving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion
}
