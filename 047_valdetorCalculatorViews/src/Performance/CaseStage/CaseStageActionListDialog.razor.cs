/*
 * Code-behind for a Blazor dialog that shows one alarm and its actions, taking the alarm, actions,
 * case context and close callback as parameters. Helpers turn alarm status and level into CSS
 * classes and format timestamps in the tenant's culture.
 */
using Microsoft.AspNetCore.Components;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using System.Globalization;

namespace valdetor.CalculatorViews.Performance.CaseStage;

public partial class CaseStageActionListDialog : ComponentBase
{
    [Parameter]
    public Guid? TenantId { get; set; }
    [Parameter]
    public ValdetorInvestigation? Investigation { get; set; }
    [Parameter]
    public SuperCaseView? CaseView { get; set; }
    [Parameter]
    public List<SuperColumn> DetailColumns { get; set; } = new List<SuperColumn>();
    [Parameter]
    public required AlarmDTO Alarm { get; set; }
    [Parameter]
    public string? Title { get; set; }
    [Parameter]
    public IEnumerable<AlarmActionDTO> AlarmActions { get; set; } = Array.Empty<AlarmActionDTO>();
    [Parameter]
    public EventCallback OnClose { get; set; }
    [Parameter]
    public bool DisableList { get; set; } = false;
    [Inject]
    public required MessageService MessageService { get; set; }

    /// <summary>
    /// Active alarms take their colour from the bound Alarm's level, not from the status passed in,
    /// so Alarm must be set. Cleared uses info colours, and any other status falls back to warning
    /// colours.
    /// </summary>
    private string GetAlarmStatusBackgroundClass(AlarmStatusEnum status) => status switch
    {
        AlarmStatusEnum.Active => GetAlarmLevelBackgroundClass(Alarm.Level) ?? "",
        AlarmStatusEnum.Cleared => "tw-bg-info tw-text-white",
        _ => "tw-bg-warning tw-text-black"
    };

    /// <summary>
    /// Levels not listed fall back to gray.
    /// </summary>
    private string GetAlarmLevelBackgroundClass(AlarmLevelEnum level) => level switch
    {
        AlarmLevelEnum.Normal => "tw-bg-success tw-text-white",
        AlarmLevelEnum.Warning => "tw-bg-warning tw-text-black",
        AlarmLevelEnum.High => "tw-bg-danger tw-text-white",
        _ => "tw-bg-gray-400 tw-text-white"
    };

    private string FormatDateTime(DateTime dateTime)
    {
        // With no tenant, en-US is used. GetCultureInfo throws if the helper returns an unknown
        // culture name.
        var culture = CultureInfo.GetCultureInfo(TenantId != null
            ? GetFormatHelper.GetTenantDateTimeFormatCode((Guid)TenantId)
            : "en-US");
        // "g" gives the culture's short date plus short time, with no seconds.
        return dateTime.ToString("g", culture);
    }
}
