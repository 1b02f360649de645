using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Enrichment.AutoML.Algorithms;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;

namespace valdetor.Studio.Shared.Pages.AIStudio.Components;

/// <summary>
/// Dialog of the AI Studio's scheduled training: picks a dataset of the project, the activity to predict and the
/// search intensity, and queues an activity prediction training for them.
/// </summary>
public class ScheduleTrainingDialog : ComponentBase
{
    [Inject] public required ActivityPredictionScheduleService ScheduleService { get; set; }
    [Inject] public required ValdetorDbService DbService { get; set; }
    [Inject] public required MessageService MessageService { get; set; }
    [Inject] public required ILogger<ScheduleTrainingDialog> Logger { get; set; }
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    [Parameter] public Guid ProjectId { get; set; }
    [Parameter] public Guid UserId { get; set; }
    [Parameter] public EventCallback OnTrainingScheduled { get; set; }
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }

    private TblDataset[] _datasets = Array.Empty<TblDataset>();
    private string[] _activities = Array.Empty<string>();
    private Guid _datasetId;
    private string _targetActivity = string.Empty;
    private SearchIntensity _intensity = SearchIntensity.Medium;
    private bool _wasVisible;

    /// <summary>
    /// The project's datasets are read each time the dialog opens; the first one is preselected.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsVisible && !_wasVisible)
        {
            _datasets = DbService.Database.Datasets.GetAllDatasetsForProject(ProjectId).OrderBy(d => d.DatasetName).ToArray();
            SelectDataset(_datasets.FirstOrDefault()?.DatasetId ?? Guid.Empty);
        }
        _wasVisible = IsVisible;
    }

    private void SelectDataset(Guid datasetId)
    {
        _datasetId = datasetId;
        _activities = datasetId == Guid.Empty
            ? Array.Empty<string>()
            : DbService.Database.DataseActivityInfos.GetInfos(datasetId).Select(a => a.ActivityName).OrderBy(n => n).ToArray();
        _targetActivity = _activities.FirstOrDefault() ?? string.Empty;
    }

    private async Task ScheduleAsync()
    {
        try
        {
            var config = new ActivityPredictionScheduleConfig
            {
                ConfigPreset = ActivityPredictionScheduleService.MapSearchIntensityToPreset(_intensity),
                NotifyUserIds = new List<Guid> { UserId }
            };
            ScheduleService.ScheduleTraining(ProjectId, _datasetId, _targetActivity, config);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error scheduling the activity prediction training for {Activity}", _targetActivity);
            MessageService.ShowError(ex.Message);
            return;
        }

        await IsVisibleChanged.InvokeAsync(false);
        await OnTrainingScheduled.InvokeAsync();
    }

    private void RenderSelect(RenderTreeBuilder builder, int sequence, string label, string value, IEnumerable<(string Value, string Text)> options, Action<string> onChange)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-1 tw-text-sm tw-text-bodytext");
        builder.AddContent(2, label);
        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "class", "tw-border tw-border-containerborder tw-rounded tw-p-2 tw-bg-background tw-text-headertext");
        builder.AddAttribute(5, "value", value);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => onChange(e.Value?.ToString() ?? string.Empty)));
        foreach (var option in options)
        {
            builder.OpenElement(7, "option");
            builder.AddAttribute(8, "value", option.Value);
            builder.AddContent(9, option.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsVisible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-z-50 tw-flex tw-items-center tw-justify-center tw-bg-black/40");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-bg-containerwrapper tw-rounded-lg tw-shadow-lg tw-p-6 tw-w-[28rem] tw-flex tw-flex-col tw-space-y-4");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
        builder.AddContent(6, L["AIStudio.ScheduledTraining.ScheduleTraining"].Value);
        builder.CloseElement();

        RenderSelect(builder, 7, L["AIStudio.ScheduledTraining.Dataset"].Value, _datasetId.ToString(),
            _datasets.Select(d => (d.DatasetId.ToString(), d.DatasetName)), value => SelectDataset(Guid.Parse(value)));
        RenderSelect(builder, 8, L["AIStudio.ScheduledTraining.TargetActivity"].Value, _targetActivity,
            _activities.Select(a => (a, a)), value => _targetActivity = value);
        RenderSelect(builder, 9, L["AIStudio.ScheduledTraining.SearchIntensity"].Value, _intensity.ToString(),
            Enum.GetValues<SearchIntensity>().Select(i => (i.ToString(), i.ToString())), value => _intensity = Enum.Parse<SearchIntensity>(value));

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-flex tw-justify-end tw-space-x-2");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "tw-px-4 tw-py-2 tw-rounded tw-text-bodytext hover:tw-bg-background");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IsVisibleChanged.InvokeAsync(false)));
        builder.AddContent(15, L["Common.Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "tw-px-4 tw-py-2 tw-rounded tw-bg-primary tw-text-white disabled:tw-opacity-40");
        builder.AddAttribute(18, "disabled", _datasetId == Guid.Empty || string.IsNullOrEmpty(_targetActivity));
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScheduleAsync));
        builder.AddContent(20, L["AIStudio.ScheduledTraining.Schedule"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
