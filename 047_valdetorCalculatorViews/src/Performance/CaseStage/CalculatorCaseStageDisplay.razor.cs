/*
 * Renders a calculator block's case-stage result in one of three selectable layouts. Each layout
 * shows the stage name, an alarm duration colored by alarm level, and clickable counts for normal,
 * warning and high alarms. The first render and every ExecutedEvent of the block call SetData,
 * which copies the calculator and its output from the block and reloads the stored alarms for the
 * stage. The Ready flag keeps a loading indicator on screen until display settings are read,
 * either from the dashboard JSON or from the block. Changing the layout writes the settings back
 * to the block, and closing the alerts dialog reloads alarms so their review status updates the
 * hover titles and outlines.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Performance.CaseStage;

public class CalculatorCaseStageDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
{
    /// <summary>
    /// Shared by all three layouts for their outer container div, so a change here affects every
    /// view.
    /// </summary>
    private const string BlockDisplayClass = "tw-flex tw-items-between tw-justify-center tw-h-full tw-w-full tw-overflow-hidden";

    /// <summary>
    /// Added around the warning count when AllAlarmsReviewed is false for that level; an empty
    /// string is used otherwise.
    /// </summary>
    private const string WarningOutline = "tw-outline-warning tw-outline tw-outline-offset-2";

    /// <summary>
    /// Same rule as WarningOutline, but for the high-level count.
    /// </summary>
    private const string DangerOutline = "tw-outline-danger tw-outline tw-outline-offset-2";

    /// <summary>
    /// Inserted by RenderView2 with AddMarkupContent, so it is emitted as raw markup and not
    /// escaped as text.
    /// </summary>
    private const string BellIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-8 tw-h-8\"><path d=\"M5.85 3.5a.75.75 0 0 0-1.117-1 9.719 9.719 0 0 0-2.348 4.876.75.75 0 0 0 1.479.248A8.219 8.219 0 0 1 5.85 3.5ZM19.267 2.5a.75.75 0 1 0-1.118 1 8.22 8.22 0 0 1 1.987 4.124.75.75 0 0 0 1.48-.248A9.72 9.72 0 0 0 19.266 2.5Z\"></path><path fill-rule=\"evenodd\" d=\"M12 2.25A6.75 6.75 0 0 0 5.25 9v.75a8.217 8.217 0 0 1-2.119 5.52.75.75 0 0 0 .298 1.206c1.544.57 3.16.99 4.831 1.243a3.75 3.75 0 1 0 7.48 0 24.583 24.583 0 0 0 4.83-1.244.75.75 0 0 0 .298-1.205 8.217 8.217 0 0 1-2.118-5.52V9A6.75 6.75 0 0 0 12 2.25ZM9.75 18c0-.034 0-.067.002-.1a25.05 25.05 0 0 0 4.496 0l.002.1a2.25 2.25 0 1 1-4.5 0Z\" clip-rule=\"evenodd\"></path></svg>";

    [Inject]
    public required NavigationManager Navigator { get; set; }

    [Inject]
    public required ValdetorDbService DBService { get; set; }

    /// <summary>
    /// Starts as a default instance so the render code can read ViewType before any settings have
    /// been loaded; SetDisplaySettings replaces it on the first render.
    /// </summary>
    public CalculatorCaseStageDisplaySettings DisplaySettings { get; set; } = new CalculatorCaseStageDisplaySettings();

    /// <summary>
    /// Null until SetData runs, and also null when the block's calculator is not a
    /// CalculatorCaseStage; the render code reads it with ?. for that reason.
    /// </summary>
    public CalculatorCaseStage? Calculator { get; private set; } = null;
    
    /// <summary>
    /// Holds the alarm level, alarm time, counts and case views that the layouts show; it is null
    /// under the same conditions as Calculator.
    /// </summary>
    public CalculatorCaseStageOutput? OutputData { get; private set; } = null;

    public List<CaseStateViewType> ViewTypes { get; private set; } = new List<CaseStateViewType>();

    /// <summary>
    /// While false, BuildRenderTree shows only the loading component instead of a layout.
    /// </summary>
    public bool Ready { get; private set; } = false;

    public bool TitleDisabled { get; private set; }

    public AlarmLevelEnum CurrentAlarmLevel { get; private set; }

    /// <summary>
    /// Each of the three alarm sets is replaced as a whole by SetData or by
    /// CloseCaseStageAlertsDialog, never changed in place. Empty sets give a reviewed count of 0.
    /// </summary>
    public IEnumerable<TblAlarm> HighAlarms { get; private set; } = Array.Empty<TblAlarm>();

    public IEnumerable<TblAlarm> WarningAlarms { get; private set; } = Array.Empty<TblAlarm>();

    public IEnumerable<TblAlarm> NormalAlarms { get; private set; } = Array.Empty<TblAlarm>();

    /// <summary>
    /// Set by ShowData and cleared by CloseCaseStageAlertsDialog; while it is true, BuildRenderTree
    /// adds the alerts dialog.
    /// </summary>
    public bool OpenCaseDisplay { get; private set; } = false;

    protected override void OnInitialized()
    {
        // This list drives the options in the layout selector; the order here is the order in
        // which they appear.
        ViewTypes = new List<CaseStateViewType>() 
        {
            CaseStateViewType.View1,
            CaseStateViewType.View2,
            CaseStateViewType.View3
        };

        // The stored option value must be a boxed bool, otherwise the cast throws; this code is
        // outside any try block.
        if (PanelReference != null && PanelReference.ExtraOptions != null && PanelReference.ExtraOptions.TryGetValue("PanelDisableTitle", out var titleDisabled))
        {
            TitleDisabled = (bool)titleDisabled;
        }

        if (ExistingBlock != null)
        {
            try
            {
                // Every execution of the block refreshes this panel through SetData. Dispose
                // removes the same handler, so the block does not keep calling a disposed
                // component.
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }

    /// <summary>
    /// Can be raised outside the render context, which is why SetData schedules its re-render with
    /// InvokeAsync.
    /// </summary>
    private void OnBlockExecuted(BaseBlock block)
    {
        SetData();
    }

    public void Dispose()
    {
        if (ExistingBlock != null)
            ExistingBlock.ExecutedEvent -= OnBlockExecuted;
    }

    /// <summary>
    /// Data and settings load only after the first render. Until Ready is set, the component shows
    /// the loading indicator.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                SetData();
                // On a dashboard the settings come from the panel selector's JSON; elsewhere they
                // come from the JSON the block stores, as written by UpdateBlockDisplaySettings.
                if (IsDisplayingOnDashboard)
                {
                    SetDisplaySettings(FullCalculatorSelector.JsonText);
                }
                else
                {
                    SetDisplaySettings(ExistingBlock?.DisplaySettings);
                }
                Ready = true;

                // The one-millisecond delay yields so that the render showing the loading
                // indicator can finish before the component re-renders with Ready set to true.
                await Task.Delay(1);

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }

    /// <summary>
    /// Whitespace or null input gives View1 defaults. JSON that deserializes to null, such as the
    /// literal null, gives a fresh default instance. When deserialization throws, the previous
    /// DisplaySettings stays in place and the error goes to RaiseException.
    /// </summary>
    private void SetDisplaySettings(string? jsonSettings)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(jsonSettings))
            {
                SetDefaultDisplaySettings();
            }
            else
            {
                DisplaySettings = JsonSerializer.Deserialize<CalculatorCaseStageDisplaySettings>(jsonSettings) ?? new CalculatorCaseStageDisplaySettings();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private void SetDefaultDisplaySettings()
    {
        DisplaySettings = new CalculatorCaseStageDisplaySettings();
        // View1 is set explicitly so a missing setting always opens the layout that has the
        // stacked time and units display.
        DisplaySettings.ViewType = CaseStateViewType.View1;
    }

    /// <summary>
    /// Rebuilds all state that comes from the block. Alarms are loaded only when both a dataset id
    /// and a non-blank stage name are present. Otherwise the three alarm sets stay empty, so every
    /// reviewed count is 0.
    /// </summary>
    public void SetData()
    {
        try
        {
            if (ExistingBlock != null)
            {
                // The as casts give null when the types don't match; any resulting exception is
                // reported through RaiseException instead of breaking the render.
                var block = ExistingBlock as CalculatorBlock;

                Calculator = block.Calculator as CalculatorCaseStage;

                OutputData = block.OutputData as CalculatorCaseStageOutput;

                // Cleared before the reload so alarms from an earlier stage or dataset can't
                // remain when the new query is skipped or returns null.
                HighAlarms = Array.Empty<TblAlarm>();

                WarningAlarms = Array.Empty<TblAlarm>();

                NormalAlarms = Array.Empty<TblAlarm>();

                if (ExistingBlock.Investigation?.DatasetId != null)
                {
                    if (!string.IsNullOrWhiteSpace(Calculator?.StageName))
                    {
                        var allAlarms = DBService.Database.Alarms.LoadUniqueNameAlarms(ExistingBlock.Investigation.DatasetId, Calculator.StageName);

                        if (allAlarms != null)
                        {
                            // Where is deferred, so each of these sets filters allAlarms again
                            // every time a title or outline reads it.
                            HighAlarms = allAlarms.Where(x => x.AlarmLevel == (int)AlarmLevelEnum.High);

                            WarningAlarms = allAlarms.Where(x => x.AlarmLevel == (int)AlarmLevelEnum.Warning);

                            NormalAlarms = allAlarms.Where(x => x.AlarmLevel == (int)AlarmLevelEnum.Normal);
                        }
                    }
                }

                // Started without awaiting because this may run from the block's ExecutedEvent;
                // InvokeAsync moves the re-render onto the component's dispatcher.
                _ = InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    /// <summary>
    /// Gives the dashboard the settings as JSON, in the same form SetDisplaySettings reads back; it
    /// returns an empty string only when DisplaySettings is null.
    /// </summary>
    public string GetCurrentDisplaySettings()
    {
        if (DisplaySettings != null)
        {
            return JsonSerializer.Serialize(DisplaySettings);
        }
        return string.Empty;
    }

    /// <summary>
    /// This panel has no display types of its own, so both of these interface members return empty
    /// values.
    /// </summary>
    public string GetCurrentDisplayType()
    {
        return string.Empty;
    }

    public List<string> GetDashboardPanelDisplayTypes()
    {
        return new List<string>();
    }

    /// <summary>
    /// A null case view does nothing, so a click on a level with no case view does not open the
    /// dialog. Otherwise the clicked level is stored for the dialog's AlarmLevel parameter.
    /// </summary>
    public async Task ShowData(SuperCaseView? caseView, AlarmLevelEnum alarmLevel)
    {
        if (caseView != null)
        {
            CurrentAlarmLevel = alarmLevel;
            OpenCaseDisplay = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }


    /// <summary>
    /// View1 shows a normal stage on black, while the other views use the success color. When
    /// OutputData is null, the default arm is used: black for View1 and zinc for the others.
    /// </summary>
    public string GetBackgroundColor()
    {
        if (DisplaySettings.ViewType == CaseStateViewType.View1)
        {
            return OutputData?.AlarmLevel switch
            {
                StageAlarmLevel.Normal => "tw-bg-black tw-text-white",
                StageAlarmLevel.Medium => "tw-bg-warning tw-text-black",
                StageAlarmLevel.High => "tw-bg-danger tw-text-white",
                _ => "tw-bg-black tw-text-white"
            };
        }
        else
        {
            return OutputData?.AlarmLevel switch
            {
                StageAlarmLevel.Normal => "tw-bg-success tw-text-white",
                StageAlarmLevel.Medium => "tw-bg-warning tw-text-black",
                StageAlarmLevel.High => "tw-bg-danger tw-text-white",
                _ => "tw-bg-zinc-700 tw-text-white"
            };
        }
    }

    /// <summary>
    /// Uses the largest unit whose total reaches 1 and then the next smaller unit, without zero
    /// padding. For example, 1 day 3 h 20 min gives "1D:3H", 2 h 5 min gives "2H:5M", 90 s gives
    /// "1M:30S" and 45 s gives "45S". The Days part has no upper limit, so 40 days gives "40D:…".
    /// </summary>
    public static string FormatDuration(TimeSpan? duration)
    {
        if (!duration.HasValue) return "NA:NA";

        var d = duration.Value;

        if (d.TotalDays >= 1)
        {
            return $"{d.Days}D:{d.Hours}H";
        }
        else if (d.TotalHours >= 1)
        {
            return $"{d.Hours}H:{d.Minutes}M";
        }
        else if (d.TotalMinutes >= 1)
        {
            return $"{d.Minutes}M:{d.Seconds}S";
        }
        else
        {
            return $"{d.Seconds}S";
        }
    }

    /// <summary>
    /// Uses the same thresholds as FormatDuration but drops the unit letters, for example 2 h 5 min
    /// gives "2:5". View1 shows it above GetFormatDurationUnits, so the threshold checks in both
    /// methods must stay matched.
    /// </summary>
    public static string GetFormatDurationTimes(TimeSpan? duration)
    {
        if (!duration.HasValue) return "NA:NA";

        var d = duration.Value;

        if (d.TotalDays >= 1)
        {
            return $"{d.Days}:{d.Hours}";
        }
        else if (d.TotalHours >= 1)
        {
            return $"{d.Hours}:{d.Minutes}";
        }
        else if (d.TotalMinutes >= 1)
        {
            return $"{d.Minutes}:{d.Seconds}";
        }
        else
        {
            return $"{d.Seconds}";
        }
    }

    public static string GetFormatDurationUnits(TimeSpan? duration)
    {
        // A null duration gives an empty units line, while GetFormatDurationTimes shows "NA:NA"
        // for the same input.
        if (!duration.HasValue) return "";

        var d = duration.Value;

        if (d.TotalDays >= 1)
        {
            return "Days : Hours";
        }
        else if (d.TotalHours >= 1)
        {
            return "Hours : Minutes";
        }
        else if (d.TotalMinutes >= 1)
        {
            return "Minutes : Seconds";
        }
        else
        {
            return "Seconds";
        }
    }

    /// <summary>
    /// The option values are rendered from the enum, so the selected value arrives as the enum
    /// member's name and TryParse maps it back. An unparseable value changes nothing.
    /// </summary>
    private async Task HandleOnChartTypeChanged(ChangeEventArgs args)
    {
        try
        {
            if (Enum.TryParse(typeof(CaseStateViewType), args.Value?.ToString(), out var viewType))
            {
                if (DisplaySettings != null)
                {
                    DisplaySettings.ViewType = (CaseStateViewType)viewType;
                }

                // Runs while Ready is still true, so the new settings are published before the
                // flag is toggled.
                UpdateBlockDisplaySettings();
                // Toggling Ready off and on across two renders drops the current layout, shows the
                // loading indicator, and then rebuilds the newly selected layout from scratch.
                Ready = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                Ready = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    /// <summary>
    /// Writes the settings into the block only when the block has none or its JSON differs from the
    /// current serialization, so choosing the same view does not publish again. Publishing also
    /// requires Ready, so nothing is published before the first load finishes.
    /// </summary>
    private void UpdateBlockDisplaySettings()
    {
        try
        {
            if (DisplaySettings != null)
            {
                var json = JsonSerializer.Serialize(DisplaySettings);
                if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) || (ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(json)))
                {
                    ExistingBlock.DisplaySettings = json;

                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private string GetAlarmReviewedTitle(AlarmLevelEnum level)
    {
        // Counts alarms with Reviewed status for the hovered level; any level other than the three
        // shown gives 0.
        int reviewedCount = level switch
        {
            AlarmLevelEnum.Normal => NormalAlarms.Where(x => x.Status == (int)AlarmStatusEnum.Reviewed).Count(),
            AlarmLevelEnum.Warning => WarningAlarms.Where(x => x.Status == (int)AlarmStatusEnum.Reviewed).Count(),
            AlarmLevelEnum.High => HighAlarms.Where(x => x.Status == (int)AlarmStatusEnum.Reviewed).Count(),
            _ => 0
        };

        return $"{reviewedCount} Reviewed";
    }

    /// <summary>
    /// A null case view counts as fully reviewed, so GetOutlineClass adds no outline when there is
    /// no case view for the level.
    /// </summary>
    private bool AllAlarmsReviewed(SuperCaseView? caseView, AlarmLevelEnum level)
    {
        if (caseView == null) return true;

        int reviewedCount = level switch
        {
            AlarmLevelEnum.Normal => NormalAlarms.Where(x => x.Status == (int)AlarmStatusEnum.Reviewed).Count(),
            AlarmLevelEnum.Warning => WarningAlarms.Where(x => x.Status == (int)AlarmStatusEnum.Reviewed).Count(),
            AlarmLevelEnum.High => HighAlarms.Where(x => x.Status == (int)AlarmStatusEnum.Reviewed).Count(),
            _ => 0
        };

        // Only an exact match counts: reviewed alarms are those with Reviewed status, compared with
        // the number of rows in the case view.
        return reviewedCount == caseView.Rows.Count;
    }

    /// <summary>
    /// The dialog can change alarm review status, so the alarms are queried again when it closes
    /// and titles and outlines reflect the change. Unlike SetData, the sets are not cleared first,
    /// so a skipped or null query keeps the previous sets.
    /// </summary>
    private async Task CloseCaseStageAlertsDialog()
    {
        OpenCaseDisplay = false;

        if (ExistingBlock.Investigation?.DatasetId != null)
        {
            if (!string.IsNullOrWhiteSpace(Calculator?.StageName))
            {
                var allAlarms = DBService.Database.Alarms.LoadUniqueNameAlarms(ExistingBlock.Investigation.DatasetId, Calculator.StageName);

                if (allAlarms != null)
                {
                    HighAlarms = allAlarms.Where(x => x.AlarmLevel == (int)AlarmLevelEnum.High);

                    WarningAlarms = allAlarms.Where(x => x.AlarmLevel == (int)AlarmLevelEnum.Warning);

                    NormalAlarms = allAlarms.Where(x => x.AlarmLevel == (int)AlarmLevelEnum.Normal);
                }
            }
        }

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sequence numbers are fixed per position so the diff stays stable across renders. The ranges
    /// are 0–1 for the description, 2–3 for the wrapper, 4–21 for the selector, 22–55 for View3,
    /// 56–92 for View2, 93–130 for View1, 131–134 for loading and 135–142 for the dialog; new
    /// elements need numbers outside the ranges already in use.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ExistingBlock != null)
        {
            builder.OpenComponent<BlockDescription>(0);
            builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
            builder.CloseComponent();

            if (Ready)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-4 tw-h-full tw-w-full " + (IsDisplayingOnDashboard ? "" : "tw-p-4"));

                // The selector appears only on the block's own page outside export mode, so
                // dashboard panels and exports keep whatever view they were saved with.
                if (!IsDisplayingOnDashboard && !IsExportMode)
                {
                    RenderViewTypeSelector(builder);
                }

                // A ViewType that matches none of these cases renders an empty wrapper.
                switch (DisplaySettings.ViewType)
                {
                    case CaseStateViewType.View3:
                        RenderView3(builder);
                        break;
                    case CaseStateViewType.View2:
                        RenderView2(builder);
                        break;
                    case CaseStateViewType.View1:
                        RenderView1(builder);
                        break;
                }

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "tw-w-full tw-h-full tw-flex tw-justify-center tw-items-center");
                builder.OpenComponent<SuperLoadingComponent>(133);
                builder.AddComponentParameter(134, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        // Added outside the ExistingBlock check, but OpenCaseDisplay is only set by clicks on
        // counts that a rendered layout provides.
        if (OpenCaseDisplay)
        {
            builder.OpenComponent<CaseStageAlertsDialog>(135);
            builder.AddComponentParameter(136, "Calculator", Calculator);
            builder.AddComponentParameter(137, "AlarmLevel", CurrentAlarmLevel);
            builder.AddComponentParameter(138, "TenantId", TenantId);
            // A missing user id is passed as its type's default value.
            builder.AddComponentParameter(139, "UserId", CurrentUserId.GetValueOrDefault());
            builder.AddComponentParameter(140, "UserDisplayName", CurrentUserDisplayName);
            builder.AddComponentParameter(141, "CalculatorBlock", ExistingBlock as CalculatorBlock);
            // The close callback reloads the alarms in this component; the dialog only needs to
            // invoke it.
            builder.AddComponentParameter(142, "OnClose", EventCallback.Factory.Create(this, CloseCaseStageAlertsDialog));
            builder.CloseComponent();
        }
    }

    private void RenderViewTypeSelector(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
        builder.OpenElement(6, "select");
        // The select value and option values both come from the enum, so the current view is
        // matched by the member's name.
        builder.AddAttribute(7, "value", DisplaySettings.ViewType);
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnChartTypeChanged));
        builder.AddAttribute(9, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");

        foreach (var viewType in ViewTypes)
        {
            // Each option uses sequence, sequence + 1 and sequence + 2, so the numbers are spaced
            // three apart to stay within 10–21.
            int sequence = viewType switch
            {
                CaseStateViewType.View1 => 10,
                CaseStateViewType.View2 => 13,
                CaseStateViewType.View3 => 16,
                _ => 19
            };

            string title = viewType switch
            {
                CaseStateViewType.View1 => "View 1",
                CaseStateViewType.View2 => "View 2",
                CaseStateViewType.View3 => "View 3",
                _ => viewType.ToString()
            };

            builder.OpenElement(sequence, "option");
            builder.AddAttribute(sequence + 1, "value", viewType);
            builder.AddContent(sequence + 2, title);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderView3(RenderTreeBuilder builder)
    {
        builder.OpenElement(22, "div");
        // A new Guid is generated on every render, so this id changes every time and can't be used
        // as a stable reference.
        builder.AddAttribute(23, "id", $"block-display-{Guid.NewGuid()}");
        builder.AddAttribute(24, "class", BlockDisplayClass);
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "tw-flex tw-flex-col tw-flex-1");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "tw-p-2 tw-flex-1 tw-flex tw-items-center tw-justify-center");
        builder.AddContent(29, Calculator?.StageName);
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "tw-px-2 tw-py-4 tw-flex tw-items-center tw-justify-center " + GetBackgroundColor());
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "tw-font-black tw-text-5xl tw-text-center");
        builder.AddContent(35, FormatDuration(OutputData?.AlarmTime));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "tw-p-2 tw-flex-1 tw-flex tw-items-center tw-justify-around tw-space-x-4 tw-font-bold tw-text-5xl");
        // Each count uses five sequence numbers starting at the given one, so calls are spaced six
        // apart: 39, 45 and 51 fill up to 55.
        RenderAlarmCount(builder, 39, AlarmLevelEnum.Normal, () => OutputData?.NormalCaseView,
            "tw-text-success tw-cursor-pointer tw-tracking-tight",
            OutputData?.NormalCount);
        // The outline is chosen at render time from the warning case view and the stored warning
        // alarms; the normal count never gets an outline.
        RenderAlarmCount(builder, 45, AlarmLevelEnum.Warning, () => OutputData?.MediumCaseView,
            "tw-text-warning tw-cursor-pointer tw-tracking-tight " + GetOutlineClass(OutputData?.MediumCaseView, AlarmLevelEnum.Warning, WarningOutline),
            OutputData?.MediumCount);
        RenderAlarmCount(builder, 51, AlarmLevelEnum.High, () => OutputData?.HighCaseView,
            "tw-text-danger tw-cursor-pointer tw-tracking-tight " + GetOutlineClass(OutputData?.HighCaseView, AlarmLevelEnum.High, DangerOutline),
            OutputData?.HighCount);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderView2(RenderTreeBuilder builder)
    {
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "id", $"block-display-{Guid.NewGuid()}");
        builder.AddAttribute(58, "class", BlockDisplayClass);
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "tw-flex tw-flex-col tw-flex-1");

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "tw-px-2 tw-py-4 tw-flex tw-items-center tw-justify-center " + GetBackgroundColor());
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "tw-font-semibold tw-text-2xl tw-text-center");
        builder.AddContent(65, FormatDuration(OutputData?.AlarmTime));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "tw-p-2 tw-flex-1 tw-flex tw-flex-col tw-space-y-1 tw-items-center tw-justify-center");
        // The counts in this layout are shown as full-width colored bands beneath the stage name
        // and icon.
        builder.AddMarkupContent(69, BellIconMarkup);
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "tw-text-xl tw-uppercase tw-font-semibold");
        builder.AddContent(72, Calculator?.StageName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "tw-flex tw-w-full tw-items-center tw-justify-center tw-text-xs tw-font-medium");
        RenderAlarmCount(builder, 76, AlarmLevelEnum.Normal, () => OutputData?.NormalCaseView,
            "tw-flex-1 tw-bg-success tw-cursor-pointer tw-p-2  tw-text-center",
            OutputData?.NormalCount);
        RenderAlarmCount(builder, 82, AlarmLevelEnum.Warning, () => OutputData?.MediumCaseView,
            "tw-flex-1 tw-bg-warning tw-text-black tw-cursor-pointer tw-p-2  tw-text-center " + GetOutlineClass(OutputData?.MediumCaseView, AlarmLevelEnum.Warning, WarningOutline),
            OutputData?.MediumCount);
        RenderAlarmCount(builder, 88, AlarmLevelEnum.High, () => OutputData?.HighCaseView,
            "tw-flex-1 tw-bg-danger tw-cursor-pointer tw-p-2 tw-text-center " + GetOutlineClass(OutputData?.HighCaseView, AlarmLevelEnum.High, DangerOutline),
            OutputData?.HighCount);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderView1(RenderTreeBuilder builder)
    {
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "id", $"block-display-{Guid.NewGuid()}");
        builder.AddAttribute(95, "class", BlockDisplayClass);
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "tw-flex tw-flex-col tw-flex-1");

        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "tw-px-2 tw-py-3 tw-flex tw-flex-col tw-items-center tw-justify-center tw-font-RobotoMono " + GetBackgroundColor());
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "tw-text-2xl tw-font-semibold tw-text-center");
        // This layout splits the duration into a number line and a units line, for example "2:5"
        // above "Hours : Minutes".
        builder.AddContent(102, GetFormatDurationTimes(OutputData?.AlarmTime));
        builder.CloseElement();
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "tw-text-lg tw-text-center");
        builder.AddContent(106, GetFormatDurationUnits(OutputData?.AlarmTime));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "tw-p-2 tw-text-xl tw-flex-1 tw-flex tw-items-center tw-justify-center tw-font-semibold tw-font-Quicksand");
        builder.AddContent(110, Calculator?.StageName);
        builder.CloseElement();

        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "tw-p-2 tw-flex-1 tw-flex tw-items-center tw-justify-center tw-space-x-6 tw-text-lg tw-font-RobotoMono");
        RenderAlarmCount(builder, 114, AlarmLevelEnum.Normal, () => OutputData?.NormalCaseView,
            "tw-w-16 tw-bg-success tw-text-white tw-cursor-pointer tw-px-3 tw-py-1 tw-rounded-md tw-text-center",
            OutputData?.NormalCount.ToString("00"));
        RenderAlarmCount(builder, 120, AlarmLevelEnum.Warning, () => OutputData?.MediumCaseView,
            "tw-w-16 tw-bg-warning tw-text-black tw-cursor-pointer tw-px-3 tw-py-1 tw-rounded-md tw-text-center " + GetOutlineClass(OutputData?.MediumCaseView, AlarmLevelEnum.Warning, WarningOutline),
            OutputData?.MediumCount.ToString("00"));
        RenderAlarmCount(builder, 126, AlarmLevelEnum.High, () => OutputData?.HighCaseView,
            "tw-w-16 tw-bg-danger tw-text-white tw-cursor-pointer tw-px-3 tw-py-1 tw-rounded-md tw-text-center " + GetOutlineClass(OutputData?.HighCaseView, AlarmLevelEnum.High, DangerOutline),
            OutputData?.HighCount.ToString("00"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The case view is read through caseViewSelector when the click happens, not when rendering,
    /// so the dialog receives whatever OutputData holds at click time.
    /// </summary>
    private void RenderAlarmCount(RenderTreeBuilder builder, int sequence, AlarmLevelEnum level, Func<SuperCaseView?> caseViewSelector, string cssClass, object? content)
    {
        builder.OpenElement(sequence, "div");
        // The hover title shows how many stored alarms at this level are marked Reviewed.
        builder.AddAttribute(sequence + 1, "title", GetAlarmReviewedTitle(level));
        builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowData(caseViewSelector(), level)));
        builder.AddAttribute(sequence + 3, "class", cssClass);
        builder.AddContent(sequence + 4, content);
        builder.CloseElement();
    }

    /// <summary>
    /// Returns outlineClass only while the stored Reviewed count for the level differs from the
    /// case view's row count.
    /// </summary>
    private string GetOutlineClass(SuperCaseView? caseView, AlarmLevelEnum level, string outlineClass)
    {
        return AllAlarmsReviewed(caseView, level) ? "" : outlineClass;
    }
}
