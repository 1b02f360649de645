/*
 * Renders one step of a setup wizard as a WizardStepWrapper, with localized title, subtitle,
 * explanation and button text, and Back, Skip and Next buttons that are always shown. The step
 * body depends on the Dataset parameter: without one it asks the user to pick a dataset, and with
 * one it shows the dataset's name and a localized placeholder notice. Back and Skip go straight to
 * the parent's callbacks. Next runs HandleSave, which sets Saving (shown through the wrapper's
 * IsLoading), waits, and then reports success through OnComplete. On an exception it shows an
 * error through MessageService instead.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components;

public class ActivityCostStep : ComponentBase
{
    /// <summary>
    /// Builds a single WizardStepWrapper. Every visible element is passed in as its ChildContent
    /// fragment, so the wrapper owns the header and the buttons, and this component supplies only
    /// the body.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<WizardStepWrapper>(0);
        // The integer first arguments are Blazor sequence numbers, which match frames between
        // renders. Each call site keeps its own fixed number, so they must not be computed or
        // reused.
        __builder.AddComponentParameter(1, "Title", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.ActivityCost.Title"]));
        __builder.AddComponentParameter(2, "Subtitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.ActivityCost.Subtitle"]));
        __builder.AddComponentParameter(3, "WhyItMatters", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.ActivityCost.WhyItMatters"]));
        __builder.AddComponentParameter(4, "ShowBack", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(5, "ShowSkip", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(6, "ShowNext", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(7, "NextButtonText", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.Common.SaveAndContinue"]));
        // Binding IsLoading to Saving lets the wrapper show the in-progress state while HandleSave
        // runs. It refreshes only when this component re-renders.
        __builder.AddComponentParameter(8, "IsLoading", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Saving));
        __builder.AddComponentParameter(9, "OnBack", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, OnBack)));
        __builder.AddComponentParameter(10, "OnSkip", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, OnSkip)));
        // Next is routed through HandleSave rather than straight to OnComplete, so the loading
        // state and error handling wrap the completion call.
        __builder.AddComponentParameter(11, "OnNext", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, new System.Func<System.Threading.Tasks.Task>(HandleSave))));
        __builder.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenElement(13, "div");
            __builder2.AddAttribute(14, "class", "tw-space-y-6");
            // When no dataset is given, only the prompt is rendered. This keeps Dataset from being
            // dereferenced, because the DatasetName access further down runs only in the else
            // branch.
            if ((object)Dataset == null)
            {
                __builder2.OpenElement(15, "div");
                __builder2.AddAttribute(16, "class", "tw-text-center tw-py-12");
                __builder2.OpenElement(17, "div");
                __builder2.AddAttribute(18, "class", "tw-text-bodytext");
                __builder2.AddMarkupContent(19, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4\"></i>\r\n                    ");
                __builder2.OpenElement(20, "p");
                __builder2.AddContent(21, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.Common.SelectDatasetFirst"]);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else
            {
                __builder2.OpenElement(22, "div");
                __builder2.AddAttribute(23, "class", "tw-p-6 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate");
                __builder2.OpenElement(24, "div");
                __builder2.AddAttribute(25, "class", "tw-flex tw-items-center tw-space-x-4");
                __builder2.AddMarkupContent(26, "<div class=\"tw-w-12 tw-h-12 tw-rounded-full tw-bg-green-100 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-dollar-sign tw-text-green-600 tw-text-xl\"></i></div>\r\n                    ");
                __builder2.OpenElement(27, "div");
                __builder2.OpenElement(28, "h3");
                __builder2.AddAttribute(29, "class", "tw-font-semibold tw-text-headertext");
                __builder2.AddContent(30, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.ActivityCost.Configuration"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(31, "\r\n                        ");
                __builder2.OpenElement(32, "p");
                __builder2.AddAttribute(33, "class", "tw-text-sm tw-text-bodytext tw-mt-1");
                __builder2.AddContent(34, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.Common.Dataset"]);
                __builder2.AddContent(35, ": ");
                __builder2.OpenElement(36, "span");
                __builder2.AddAttribute(37, "class", "tw-font-medium");
                // Dataset is known to be non-null here because of the branch above.
                __builder2.AddContent(38, Dataset.DatasetName);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.OpenElement(39, "div");
                __builder2.AddAttribute(40, "class", "tw-p-4 tw-rounded-lg tw-bg-blue-50 tw-border tw-border-blue-200");
                __builder2.OpenElement(41, "div");
                __builder2.AddAttribute(42, "class", "tw-flex tw-items-start tw-space-x-3");
                __builder2.AddMarkupContent(43, "<div class=\"tw-text-blue-600 tw-mt-0.5\"><i class=\"fas fa-info-circle\"></i></div>\r\n                    ");
                __builder2.OpenElement(44, "div");
                __builder2.AddAttribute(45, "class", "tw-text-sm tw-text-blue-800");
                __builder2.AddContent(46, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["EasyValdetor.ActivityCost.PlaceholderMessage"]);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            // Closes the outer spacing div opened at the start of the fragment, which both
            // branches share.
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
    }
    [Parameter]
    public valdetor.DatabaseRepository.Models.TblDataset? Dataset { get; set; }
    /// <summary>
    /// HandleSave invokes this with true after its wait. The code shown never passes false.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnComplete { get; set; } = default!;
    [Parameter]
    public EventCallback OnSkip { get; set; } = default!;
    [Parameter]
    public EventCallback OnBack { get; set; } = default!;
    [Inject]
    public required valdetor.Shared.Services.MessageService MessageService { get; set; } = default!;
    /// <summary>
    /// True from the start of HandleSave until it finishes or fails, and it drives the wrapper's
    /// IsLoading.
    /// </summary>
    private bool Saving { get; set; } = false;

    /// <summary>
    /// Handles the Next button: it sets the loading state, waits half a second and then notifies
    /// the parent. Nothing is persisted in this method.
    /// </summary>
    private async Task HandleSave()
    {
        Saving = true;
        // The component re-renders now so the loading state appears at once, before the awaited
        // delay, instead of only after the handler finishes.
        await InvokeAsync(StateHasChanged);

        try
        {
            await Task.Delay(500);
            // Saving is cleared before OnComplete runs. Because the callback was created with this
            // component as its receiver, Blazor re-renders the component when the handler's task
            // completes, so no explicit StateHasChanged is needed on this path.
            Saving = false;
            await OnComplete.InvokeAsync(true);
        }
        catch (Exception ex)
        {
            // ErrorSaving is formatted with the exception message as its single argument. The null
            // second argument is passed to ShowError as it is.
            MessageService.ShowError(L["EasyValdetor.ActivityCost.ErrorSaving", ex.Message], null);
            Saving = false;
            // The failure path re-renders explicitly so the wrapper leaves its loading state while
            // the error is on screen.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Supplies the localized text used in rendering and in error messages. Keys it cannot find
    /// fall back to IStringLocalizer's usual behaviour.
    /// </summary>
    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; } = default!;
}
