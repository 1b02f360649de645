using System.Collections.Generic;
using valdetor.ActionViews.Triggers.Schedule.Daily;
using valdetor.ActionViews.Triggers.Schedule.Hourly;
using valdetor.ActionViews.Triggers.Schedule.Minutely;
using valdetor.AutomatedActions.Models;

namespace valdetor.ActionViews.Triggers
{
    /// <summary>
    /// The schedule triggers the studio offers, each keyed by its ActionTriggerType name, with the
    /// editor that sets it.
    /// </summary>
    public class ValdetorActionTriggerViewMapperList : IValdetorActionTriggerViewMapperList
    {
        public List<ValdetorActionTriggerViewMapper> Data { get; } = new()
        {
            new() { DisplayName = "Every few minutes", Category = "Schedule", ActionTriggerTypeName = nameof(ActionTriggerType.MinuteScheduler), EditorType = typeof(MinutelyScheduleEditor),
                Description = "Runs the action every given number of minutes." },
            new() { DisplayName = "Hourly", Category = "Schedule", ActionTriggerTypeName = nameof(ActionTriggerType.HourlyScheduler), EditorType = typeof(HourlyScheduleEditor),
                Description = "Runs the action every given number of hours at a set minute." },
            new() { DisplayName = "Daily", Category = "Schedule", ActionTriggerTypeName = nameof(ActionTriggerType.DailyScheduler), EditorType = typeof(DailyScheduleEditor),
                Description = "Runs the action every given number of days at a set time." },
        };
    }
}
