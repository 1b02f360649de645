/*
 * Shows the alarms of one case stage at one alarm level, with each alarm's action history, and
 * lets a user add notes or notifications that can change an alarm's status. On first render it
 * takes the output data and case view from the calculator block, then LoadAlarms checks its
 * inputs, builds the threshold text and column lists, loads the alarms with dates in the tenant
 * time zone, and SetAlarmActions loads every action for those alarm ids into one shared list. The
 * open and close methods share CurrentAlarm and the visibility flags. The note and notification
 * handlers write to the database, reload the actions, close their dialog, then mark the changed
 * alarm for three seconds.
 */
using Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using System.Text;

namespace valdetor.CalculatorViews.Performance.CaseStage;

public partial class CaseStageAlertsDialog : ComponentBase
{
    #region Injects and Parameters

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public CalculatorCaseStage? Calculator { get; set; }

    /// <summary>
    /// Chooses which alarms LoadAlarms fetches and which threshold GetThreshold shows. It also sets
    /// the colour of every Active status badge, whatever that alarm's own level is.
    /// </summary>
    [Parameter]
    public AlarmLevelEnum AlarmLevel { get; set; }

    [Parameter]
    public CalculatorBlock? CalculatorBlock { get; set; }

    [Parameter]
    public Guid UserId { get; set; }

    [Parameter]
    public string? UserDisplayName { get; set; }

    [Parameter]
    public Guid TenantId { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    #endregion Injects and Parameters

    #region Properties

    /// <summary>
    /// Set true at the start of LoadAlarms and false at its end, or by the catch in
    /// OnAfterRenderAsync.
    /// </summary>
    public bool Loading { get; private set; } = false;

    /// <summary>
    /// Holds the alarms in descending AlarmId order, as built in LoadAlarms.
    /// </summary>
    public List<AlarmDTO> Alarms { get; private set; } = [];

    /// <summary>
    /// Shared by the history, note and notification dialogs. The note and notification close
    /// methods reset it to null, but CloseAlarmActionsDialog leaves it set.
    /// </summary>
    public AlarmDTO? CurrentAlarm { get; private set; } = null;

    public List<AlarmActionDTO> CurrentAlarmActions { get; private set; } = [];

    public bool AlarmNoteDialogVisible { get; private set; } = false;

    public bool AlarmNotificationDialogVisible { get; private set; } = false;

    public CalculatorCaseStageOutput? OutputData { get; private set; }

    public bool AlarmActionsDialogVisible { get; private set; } = false;

    /// <summary>
    /// Holds the actions of every loaded alarm, so the Has* checks and GetAlarmActions filter this
    /// list by AlarmId instead of querying again.
    /// </summary>
    public List<AlarmActionDTO> AlarmsActions { get; private set; } = [];

    public bool DisableHistoryList { get; private set; } = false;

    /// <summary>
    /// Has no initial value and is set only by OpenAlarmHistoryDialog.
    /// </summary>
    public string AlarmDialogTitle { get; private set; }

    public string Threshold { get; private set; } = string.Empty;

    public SuperCaseView? CaseView { get; private set; }

    public List<SuperColumn> ListColumns { get; private set; } = [];

    public List<SuperColumn> DetailColumns { get; private set; } = [];

    /// <summary>
    /// Holds the alarm changed last, for three seconds, through SetModified.
    /// </summary>
    public AlarmDTO? CurrentModifiedAlarm { get; private set; } = null;

    /// <summary>
    /// Replaced from tenant settings in LoadAlarms before any date is converted; it falls back to
    /// UTC when the setting is blank.
    /// </summary>
    public string TenantTimeZone { get; private set; } = "UTC";

    #endregion Properties

    #region Overrides

    /// <summary>
    /// The load runs only on the first render, so re-renders caused by StateHasChanged do not
    /// reload the alarms.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // The as cast leaves OutputData null when the block's output is of another type,
                // without throwing.
                OutputData = CalculatorBlock?.OutputData as CalculatorCaseStageOutput;
                CaseView = CalculatorBlock?.OutputCaseView;
                await LoadAlarms();
            }
            catch (Exception ex)
            {
                Loading = false;
                StateHasChanged();

                MessageService.ShowError(ex);
            }
        }
    }

    #endregion Overrides

    #region Methods

    #region Loading

    /// <summary>
    /// Errors thrown anywhere in here, including the checks below, are caught by this method's own
    /// catch and shown as "Error loading alarms.".
    /// </summary>
    private async Task LoadAlarms()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
            ArgumentNullException.ThrowIfNull(CalculatorBlock, nameof(CalculatorBlock));
            ArgumentNullException.ThrowIfNull(CalculatorBlock.Investigation);

            var datasetId = CalculatorBlock.Investigation.DatasetId;
            ArgumentNullException.ThrowIfNull(datasetId, nameof(datasetId));

            if (string.IsNullOrWhiteSpace(Calculator.StageName))
            {
                throw new ArgumentException("A valid stage name is required.");
            }

            // The one-millisecond delay yields so the loading state can render before the database
            // calls below run synchronously.
            Loading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            Threshold = GetThreshold();

            ListColumns = GetColumnsFromNames(Calculator.ListAttributes, CalculatorBlock?.OutputCaseView);
            DetailColumns = GetColumnsFromNames(Calculator.DetailAttributes, CalculatorBlock?.OutputCaseView);

            var tblAlarms = DbService.Database.Alarms.LoadUniqueNameAlarmsByLevel(datasetId, Calculator.StageName, AlarmLevel, false);

            // The time zone must be resolved before the Select below and before SetAlarmActions,
            // because both convert their UTC dates with it.
            TenantTimeZone = DbService.Database.TenantSettings.GetTenantMainTimeZone(TenantId);
            if (string.IsNullOrWhiteSpace(TenantTimeZone))
            {
                TenantTimeZone = "UTC";
            }

            var modelAlarms = new List<AlarmDTO>();
            // Duration is computed once here from the current UTC time, so the displayed value is
            // a snapshot and does not tick.
            modelAlarms.AddRange(tblAlarms
                .Select(x => new AlarmDTO
                {
                    AlarmId = x.AlarmId,
                    CaseId = x.CaseId,
                    CreatedDate = TimeZoneHelper.ConvertFromUtcToLocalTime(x.DateCreated, TenantTimeZone),
                    Status = GetAlarmStatus(x.Status),
                    Level = GetAlarmLevel(x.AlarmLevel),
                    Duration = GetDuration(x)
                }).OrderByDescending(x => x.AlarmId));

            Alarms = modelAlarms;

            // Must follow the assignment of Alarms, because the action query takes its ids from
            // that list.
            await SetAlarmActions();

            Loading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            MessageService.ShowError("Error loading alarms.", ex);
        }
    }

    /// <summary>
    /// Returns columns in the order of the given names. Names the case table cannot resolve are
    /// skipped, and so are repeats by ColumnName: names A, B, A give columns A and B. A null name
    /// array or a null case view gives an empty list.
    /// </summary>
    private List<SuperColumn> GetColumnsFromNames(string[]? columnNames, SuperCaseView? caseView)
    {
        var returnValue = new List<SuperColumn>();
        if (columnNames == null)
        {
            return returnValue;
        }

        if (caseView == null)
        {
            return returnValue;
        }

        foreach (var item in columnNames)
        {
            var column = caseView.CaseTable.GetColumn(item);
            if (column != null &&
                !returnValue.Exists(x => x.ColumnName == column.ColumnName))
            {
                returnValue.Add(column);
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Clears the list first, so that no alarms or a null query result leaves it empty rather than
    /// holding actions from before. It runs after each load and after each note or notification.
    /// </summary>
    private async Task SetAlarmActions()
    {
        AlarmsActions = [];
        if (Alarms.Count == 0)
        {
            return;
        }

        var tblActions = DbService.Database.Alarms.GetActionsForAlarms([.. Alarms.Select(x => x.AlarmId)]);
        if (tblActions != null)
        {
            AlarmsActions = tblActions.Select(x => new AlarmActionDTO
            {
                AlarmActionId = x.AlarmActionId,
                AlarmId = x.AlarmId,
                ActionType = x.ActionType,
                AlarmLevelAfter = GetAlarmLevel(x.AlarmLevelAfter),
                AlarmLevelBefore = GetAlarmLevel(x.AlarmLevelBefore),
                StatusAfter = GetAlarmStatus(x.StatusAfter),
                StatusBefore = GetAlarmStatus(x.StatusBefore),
                CreatedBy = x.CreatedBy,
                CreatedDate = TimeZoneHelper.ConvertFromUtcToLocalTime(x.CreatedDate, TenantTimeZone),
                Notes = x.Notes,
                NotificationMethod = x.NotificationMethod,
                TargetPerson = x.TargetPerson
            }).ToList();
        }

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    #endregion Loading

    #region Formatters

    /// <summary>
    /// Parses the byte through its numeric string: a byte of 2 becomes "2" and then the enum member
    /// whose value is 2. An undefined number still parses and reaches the gray default class below.
    /// </summary>
    private AlarmLevelEnum GetAlarmLevel(byte level) => Enum.Parse<AlarmLevelEnum>(level.ToString());

    private string GetAlarmLevelBackgroundClass(AlarmLevelEnum level)
    {
        return level switch
        {
            AlarmLevelEnum.Normal => $"tw-bg-success tw-text-white",
            AlarmLevelEnum.Warning => $"tw-bg-warning tw-text-black",
            AlarmLevelEnum.High => $"tw-bg-danger tw-text-white",
            _ => $"tw-bg-gray-400 tw-text-white",
        };
    }

    /// <summary>
    /// Notified and Reviewed share one class. Active takes the class of the component's AlarmLevel
    /// parameter.
    /// </summary>
    private string GetAlarmStatusBackgroundClass(AlarmStatusEnum status)
    {
        return status switch
        {
            AlarmStatusEnum.Active => GetAlarmLevelBackgroundClass(AlarmLevel) ?? "",
            AlarmStatusEnum.Notified => $"tw-bg-info tw-text-white",
            AlarmStatusEnum.Cleared => $"tw-bg-gray-400 tw-text-white",
            AlarmStatusEnum.Reviewed => $"tw-bg-info tw-text-white",
            _ => "tw-bg-warning tw-text-black",
        };
    }

    private AlarmStatusEnum GetAlarmStatus(byte level) => Enum.Parse<AlarmStatusEnum>(level.ToString());

    /// <summary>
    /// "notes" selects actions with note text and no notification method. "notifications" selects
    /// any action with a method, and an empty type selects all of them, each case-insensitive and
    /// newest first. Any other type gives an empty result.
    /// </summary>
    private IEnumerable<AlarmActionDTO> GetAlarmActions(int alarmId, string actionType)
    {
        if (string.Equals(actionType, "notes", StringComparison.OrdinalIgnoreCase))
        {
            var returnValue = new List<AlarmActionDTO>();
            returnValue.AddRange(AlarmsActions.Where(x => x.AlarmId == alarmId && string.IsNullOrWhiteSpace(x.NotificationMethod) && !string.IsNullOrWhiteSpace(x.Notes)).OrderByDescending(x => x.CreatedDate));
            return returnValue;
        }

        if (string.Equals(actionType, "notifications", StringComparison.OrdinalIgnoreCase))
        {
            var returnValue = new List<AlarmActionDTO>();
            returnValue.AddRange(AlarmsActions.Where(x => x.AlarmId == alarmId && !string.IsNullOrWhiteSpace(x.NotificationMethod)).OrderByDescending(x => x.CreatedDate));
            return returnValue;
        }

        if (string.IsNullOrWhiteSpace(actionType))
        {
            var returnValue = new List<AlarmActionDTO>();
            returnValue.AddRange(AlarmsActions.Where(x => x.AlarmId == alarmId).OrderByDescending(x => x.CreatedDate));
            return returnValue;
        }

        return [];
    }

    /// <summary>
    /// If the user is missing, the throw lands in the catch and shows an error. The notification is
    /// saved with the user's display name, and the status is written only when it changes. The DTO
    /// is updated in place, so the list shows the new status without a reload.
    /// </summary>
    private async Task HandleSetAsNotified((AlarmDTO alarmDTO, string method, string target, string notes, bool setToReviewed) args)
    {
        try
        {
            var user = DbService.Database.Users.GetUserById(UserId);
            if (user == null)
            {
                ArgumentNullException.ThrowIfNull(user, nameof(user));
            }

            // Unticking "reviewed" sets the alarm back to Active, even if it was Notified or
            // Reviewed before.
            var newStatus = args.setToReviewed ? AlarmStatusEnum.Reviewed : AlarmStatusEnum.Active;

            DbService.Database.Alarms.AddNotification(args.alarmDTO.AlarmId, args.method, args.target, args.notes, user.DisplayName, newStatus);

            if (args.alarmDTO.Status != newStatus)
            {
                DbService.Database.Alarms.ChangeAlarmStatus(args.alarmDTO.AlarmId, newStatus);
                args.alarmDTO.Status = newStatus;
            }

            await SetAlarmActions();
            await CloseNotificationDialog();
            await SetModified(args.alarmDTO);
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Because the handlers await this method, they finish only after the three-second mark has
    /// been cleared.
    /// </summary>
    private async Task SetModified(AlarmDTO alarmDTO)
    {
        CurrentModifiedAlarm = alarmDTO;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        // Wait for 3 seconds
        await Task.Delay(3000);

        CurrentModifiedAlarm = null;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Follows the same steps as HandleSetAsNotified, but saves a note instead of a notification.
    /// </summary>
    private async Task HandleAddAlarmNote((AlarmDTO alarmDTO, string note, bool setAsReviewed) args)
    {
        try
        {
            var user = DbService.Database.Users.GetUserById(UserId);
            if (user == null)
            {
                ArgumentNullException.ThrowIfNull(user, nameof(user));
            }

            var newStatus = args.setAsReviewed ? AlarmStatusEnum.Reviewed : AlarmStatusEnum.Active;

            DbService.Database.Alarms.AddNotes(args.alarmDTO.AlarmId, args.note, user.DisplayName, newStatus);

            if (args.alarmDTO.Status != newStatus)
            {
                DbService.Database.Alarms.ChangeAlarmStatus(args.alarmDTO.AlarmId, newStatus);
                args.alarmDTO.Status = newStatus;
            }

            await SetAlarmActions();
            await CloseNoteDialog();
            await SetModified(args.alarmDTO);
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// DateCreated is treated as UTC here, as in the conversion in LoadAlarms.
    /// </summary>
    private string GetDuration(TblAlarm TblAlarm)
    {
        return FormatDuration(DateTime.UtcNow - TblAlarm.DateCreated);
    }

    /// <summary>
    /// Shows only the two largest units. One day and five hours gives "1D : 5H", ninety minutes
    /// gives "1H : 30M", forty-five seconds gives "45S", and null gives "NA : NA".
    /// </summary>
    public static string FormatDuration(TimeSpan? duration)
    {
        if (duration is not TimeSpan tsDuration)
        {
            return "NA : NA";
        }

        if (tsDuration.TotalDays >= 1)
        {
            return $"{tsDuration.Days}D : {tsDuration.Hours}H";
        }

        if (tsDuration.TotalHours >= 1)
        {
            return $"{tsDuration.Hours}H : {tsDuration.Minutes}M";
        }

        if (tsDuration.TotalMinutes >= 1)
        {
            return $"{tsDuration.Minutes}M : {tsDuration.Seconds}S";
        }

        return $"{tsDuration.Seconds}S";
    }

    /// <summary>
    /// With detailsOnly true, DisableHistoryList is set. CurrentAlarm becomes null when the id is
    /// not in Alarms.
    /// </summary>
    private async Task OpenAlarmHistoryDialog(int alarmId, bool detailsOnly = false)
    {
        CurrentAlarmActions = GetAlarmActions(alarmId, string.Empty).ToList();
        CurrentAlarm = Alarms.FirstOrDefault(a => a.AlarmId == alarmId);
        AlarmDialogTitle = "Alarm History";
        AlarmActionsDialogVisible = true;
        DisableHistoryList = detailsOnly;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// CurrentAlarm is set before the flag, so the dialog has its alarm when it renders.
    /// </summary>
    private async Task OpenAlarmNotificationDialog(AlarmDTO TblAlarm)
    {
        CurrentAlarm = TblAlarm;
        AlarmNotificationDialogVisible = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task OpenAlarmNoteDialog(AlarmDTO TblAlarm)
    {
        CurrentAlarm = TblAlarm;
        AlarmNoteDialogVisible = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resets DisableHistoryList, so the next history dialog opens with the list enabled unless
    /// told otherwise.
    /// </summary>
    private async Task CloseAlarmActionsDialog()
    {
        CurrentAlarmActions = [];
        DisableHistoryList = false;
        AlarmActionsDialogVisible = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task CloseNoteDialog()
    {
        CurrentAlarm = null;
        AlarmNoteDialogVisible = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task CloseNotificationDialog()
    {
        CurrentAlarm = null;
        AlarmNotificationDialogVisible = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Publishes a show-data event on the session bus, titled with the stage name. A null
    /// Calculator is reported through the message service.
    /// </summary>
    private void OpenCaseView(SuperCaseView? caseView)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));

            SessionBus.Publish(new ShowDataDialogEvent()
            {
                CaseView = caseView,
                Title = $"{Calculator.StageName} Alarms"
            });
        }
        catch (Exception ex)
        {
            MessageService.ShowError("Error opening case stage show data.", ex);
        }
    }

    /// <summary>
    /// Uses the same filter as the "notifications" case of GetAlarmActions, so the check and the
    /// list agree.
    /// </summary>
    private bool HasNotifications(AlarmDTO alarm)
    {
        return AlarmsActions.Any(x => x.AlarmId == alarm.AlarmId && !string.IsNullOrWhiteSpace(x.NotificationMethod));
    }

    /// <summary>
    /// Matches the "notes" filter of GetAlarmActions.
    /// </summary>
    private bool HasNotes(AlarmDTO alarm)
    {
        return AlarmsActions.Any(x => x.AlarmId == alarm.AlarmId && string.IsNullOrWhiteSpace(x.NotificationMethod) && !string.IsNullOrWhiteSpace(x.Notes));
    }

    private bool HasHistory(AlarmDTO alarm)
    {
        return AlarmsActions.Any(x => x.AlarmId == alarm.AlarmId);
    }

    /// <summary>
    /// Builds a CSS grid template: four small tracks, then one 1fr track per list column, then two
    /// investigation tracks. With two list columns it adds "repeat(2, minmax(0, 1fr))" in the
    /// middle. With none, the case id and first investigation tracks use 1fr to fill the width.
    /// </summary>
    private string GenerateColumnStyle()
    {
        var isListEmpty = ListColumns.Count == 0;
        var middleColumn = isListEmpty ? "1fr" : "max-content";

        // small columns: alarm id, status, created date, case id
        var smallColumns = $"minmax(0, max-content)  minmax(0,max-content) minmax(0, max-content) minmax(0, {middleColumn}) ";

        var investigationColumns = $"minmax(0, {middleColumn}) minmax(0, max-content)";

        var returnValue = new StringBuilder();

        // Append small columns
        returnValue.Append(smallColumns);
        if (ListColumns.Count != 0)
        {
            returnValue.Append($@"repeat({ListColumns.Count()}, minmax(0, 1fr)) ");
        }
        returnValue.Append(investigationColumns);

        return returnValue.ToString();
    }

    /// <summary>
    /// Warning uses MediumThreshold and High uses HighThreshold. Any other level gives an empty
    /// string. Two days in Hours units gives "48 Hours", while a value of 1 or less drops a
    /// trailing "s": one hour gives "1 Hour".
    /// </summary>
    private string GetThreshold()
    {
        ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));

        double? returnValue = null;

        switch (AlarmLevel)
        {
            case AlarmLevelEnum.Warning:
                returnValue = GetTimespanAsDouble(Calculator.MediumThreshold, Calculator.TimeSpanUnits);
                break;

            case AlarmLevelEnum.High:
                returnValue = GetTimespanAsDouble(Calculator.HighThreshold, Calculator.TimeSpanUnits);
                break;

            default:
                break;
        }
        if (returnValue == null)
        {
            return string.Empty;
        }

        if (returnValue > 1)
        {
            return $"{returnValue} {Calculator.TimeSpanUnits}";
        }

        var unit = $"{Calculator.TimeSpanUnits}";
        if (unit.EndsWith("s", StringComparison.OrdinalIgnoreCase))
        {
            unit = unit.Remove(unit.Length - 1, 1);
        }

        return $"{returnValue} {unit}";
    }

    /// <summary>
    /// Weeks, months and years are approximations of 7, 30 and 365 days, so 45 days in Months gives
    /// 1.5. An unlisted unit gives NaN.
    /// </summary>
    private double GetTimespanAsDouble(TimeSpan value, TimeSpanDurationTypeEnum durationType)
    {
        switch (durationType)
        {
            case TimeSpanDurationTypeEnum.Days:
                return value.TotalDays;

            case TimeSpanDurationTypeEnum.Hours:
                return value.TotalHours;

            case TimeSpanDurationTypeEnum.Minutes:
                return value.TotalMinutes;

            case TimeSpanDurationTypeEnum.Seconds:
                return value.TotalSeconds;

            case TimeSpanDurationTypeEnum.Weeks:
                return value.TotalDays / 7.0;

            case TimeSpanDurationTypeEnum.Months:
                return value.TotalDays / 30.0;

            case TimeSpanDurationTypeEnum.Years:
                return value.TotalDays / 365.0;

            default:
                return double.NaN;
        }
    }

    /// <summary>
    /// Counts only loaded alarms whose status is Reviewed, giving text such as "3 Reviewed".
    /// </summary>
    public string GetReviewedAlarmCount()
    {
        if (Alarms == null)
        {
            return string.Empty;
        }

        var reviewedCount = Alarms.Where(x => x.Status == AlarmStatusEnum.Reviewed).Count();
        return $"{reviewedCount} Reviewed";
    }

    /// <summary>
    /// The tenant's format code is used as a culture name, and "g" prints that culture's short date
    /// and short time. GetCultureInfo throws for a name it does not recognise.
    /// </summary>
    private string FormatDateTime(DateTime dateTime)
    {
        var formatCode = GetFormatHelper.GetTenantDateTimeFormatCode(TenantId);

        var culture = System.Globalization.CultureInfo.GetCultureInfo(formatCode);

        return dateTime.ToString("g", culture);
    }
    #endregion Formatters

    #endregion Methods
}
