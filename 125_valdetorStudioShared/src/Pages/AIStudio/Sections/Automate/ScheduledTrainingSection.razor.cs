/*
 * Shows a header, then either the current project's training list or a no-project message, plus a
 * scheduling dialog, all built by hand in the render tree. Whether a project exists is read from
 * the cascaded application state on each render, and that result picks every branch. The header
 * button sets a flag that the dialog receives as its visibility, and the dialog reports visibility
 * changes back through a callback. After a training is scheduled, the captured list component is
 * asked to refresh.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Pages.AIStudio.Components;
using valdetor.Studio.Shared.Pages.Prediction;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Automate;

/// <summary>
/// AI Studio Automate Scheduled Training Section
/// Scheduled training jobs using the existing UI components
/// </summary>
public class ScheduledTrainingSection : ComponentBase
{
    /// <summary>
    /// Supplied by an ancestor's cascading value; with no such value the property stays null, which
    /// HasProject tolerates.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; } = default!;
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Feeds the dialog's IsVisible parameter; the header button sets it to true, and the dialog
    /// sets it back through IsVisibleChanged.
    /// </summary>
    private bool _showScheduleDialog;
    /// <summary>
    /// Filled by reference capture when the list is rendered, so it is null until the first render
    /// that has a project.
    /// </summary>
    private ActivityPredictionTrainingsList? _trainingsList;

    /// <summary>
    /// False both when the state is missing and when it reports no project, so each branch below
    /// treats a missing state as no project.
    /// </summary>
    private bool HasProject => ApplicationState?.HasProject() ?? false;

    private void OpenScheduleDialog()
    {
        _showScheduleDialog = true;
    }

    /// <summary>
    /// Runs through the dialog's OnTrainingScheduled callback; it does nothing when the list has
    /// not been captured yet, e.g. before it has rendered.
    /// </summary>
    private async Task OnTrainingScheduled()
    {
        if (_trainingsList != null)
        {
            await _trainingsList.RefreshAsync();
        }
    }

    /// <summary>
    /// The two branches use different sequence numbers (3 and 4), so switching between list and
    /// empty message replaces one subtree with the other instead of patching it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6");
        RenderHeader(builder, 2);

        if (HasProject)
        {
            RenderTrainings(builder, 3);
        }
        else
        {
            RenderNoProject(builder, 4);
        }
        builder.CloseElement();

        // The dialog sits outside the padded column and exists only with a project, since its
        // parameters read the current project and user ids.
        if (HasProject)
        {
            RenderScheduleDialog(builder, 5);
        }
    }

    private void RenderHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-mb-6");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-4");
        builder.AddMarkupContent(4,
            "<div class=\"tw-w-12 tw-h-12 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\">" +
            "<i class=\"fas fa-calendar-alt tw-text-xl tw-text-primary\"></i></div>");
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "tw-text-xl tw-font-semibold tw-text-headertext");
        builder.AddContent(8, L["AIStudio.ScheduledTraining.Title"].Value);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "tw-text-sm tw-text-bodytext tw-mt-1");
        builder.AddContent(11, L["AIStudio.ScheduledTraining.Subtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The add button appears under the same condition as the dialog, so it never sets a flag
        // with no dialog to show.
        if (HasProject)
        {
            builder.OpenComponent<SuperButton>(12);
            builder.AddComponentParameter(13, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(14, "ButtonSize", ButtonSize.Medium);
            // Created with this component as receiver, so after the click it re-renders and passes
            // the new flag to the dialog.
            builder.AddComponentParameter(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenScheduleDialog));
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(0, "<i class=\"fas fa-plus tw-mr-2\"></i> ");
                content.AddContent(1, L["Prediction.ScheduleTraining"].Value);
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderTrainings(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex-1 tw-overflow-auto");
        builder.OpenComponent<ActivityPredictionTrainingsList>(2);
        builder.AddComponentParameter(3, "ProjectId", ApplicationState.GetCurrentProjectId());
        // Keeps the rendered list instance so OnTrainingScheduled can call RefreshAsync on it.
        builder.AddComponentReferenceCapture(4, reference => _trainingsList = (ActivityPredictionTrainingsList)reference);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderNoProject(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-text-center tw-text-bodytext");
        builder.AddMarkupContent(4, "<i class=\"fas fa-folder-open tw-text-4xl tw-text-headertext-inactive tw-mb-4\"></i>");
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "tw-text-lg");
        builder.AddContent(7, L["AIStudio.NoProjectSelected"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "tw-text-sm tw-text-headertext-inactive");
        builder.AddContent(10, L["AIStudio.ScheduledTraining.SelectProjectPrompt"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderScheduleDialog(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ScheduleTrainingDialog>(0);
        builder.AddComponentParameter(1, "ProjectId", ApplicationState.GetCurrentProjectId());
        builder.AddComponentParameter(2, "UserId", ApplicationState.GetCurrentUserId());
        builder.AddComponentParameter(3, "OnTrainingScheduled", EventCallback.Factory.Create(this, OnTrainingScheduled));
        builder.AddComponentParameter(4, "IsVisible", _showScheduleDialog);
        // Together with IsVisible this forms a two-way binding: when the dialog closes itself it
        // reports false here, the field updates, and this component re-renders with the new value.
        builder.AddComponentParameter(5, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, visible => _showScheduleDialog = visible));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
