using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.AIProjectWizard.Steps;

/// <summary>
/// The wizard's last step: the creation's progress and status while it runs, then the created
/// project and dataset, or the error that stopped it.
/// </summary>
public class CreationStep : ComponentBase
{
    [Parameter] public AIProjectWizardState State { get; set; } = null!;

    [Parameter] public bool IsCreating { get; set; }

    /// <summary>Percent done, 0 to 100.</summary>
    [Parameter] public int CreationProgress { get; set; }

    [Parameter] public string? CreationStatus { get; set; }

    [Parameter] public AIProjectCreationResult? CreationResult { get; set; }

    [Inject] private IStringLocalizer<SharedResources> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-4 tw-h-full");

        if (CreationResult == null || IsCreating)
        {
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(4, CreationStatus);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-w-full tw-h-2 tw-bg-containerwrapper tw-rounded");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-h-2 tw-bg-primary tw-rounded");
            builder.AddAttribute(9, "style", $"width:{Math.Clamp(CreationProgress, 0, 100)}%");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (CreationResult.Success)
        {
            builder.OpenElement(10, "h3");
            builder.AddAttribute(11, "class", "tw-font-semibold tw-text-primary");
            builder.AddContent(12, L["AIWizard.Title.ProjectCreated"].Value);
            builder.CloseElement();
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "tw-text-sm tw-text-secondary");
            builder.AddContent(15, CreationResult.ProjectName);
            builder.CloseElement();
            if (CreationResult.DatasetName != null)
            {
                builder.OpenElement(16, "p");
                builder.AddAttribute(17, "class", "tw-text-sm tw-text-bodytext");
                builder.AddContent(18, $"{CreationResult.DatasetName}: {CreationResult.CaseCount} cases, {CreationResult.EventCount} events");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "tw-text-sm tw-text-red-500");
            builder.AddContent(21, CreationResult.ErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
