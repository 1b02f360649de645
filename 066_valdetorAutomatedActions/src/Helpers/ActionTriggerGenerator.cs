/*
 * Turns a trigger DTO into a stored trigger row only when the scheduler engine can build a
 * scheduler from it. The trigger type is mapped to a frequency, the frequency to a scheduler
 * class, and that class's name plus the DTO's settings go to SchedulerFactory.TryGenerate. On
 * success, the row's frequency and settings come from the built scheduler, not from the DTO. A
 * failure at any step ends in InvalidOperationException.
 */
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Scheduler;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.Scheduler.Models;
using System;

namespace valdetor.AutomatedActions.Helpers
{
    public static class ActionTriggerGenerator
    {
        public static TblActionTrigger Generate(ActionTriggerDto actionTrigger )
        {
            ArgumentNullException.ThrowIfNull(actionTrigger, nameof(actionTrigger));

            // The blank-frequency check runs first and short-circuits, so a trigger with no
            // frequency reaches the throw below without its type being mapped. The DTO's frequency
            // text is only checked for presence, and the stored value is the scheduler's own
            // FrequencyType.
            if (!string.IsNullOrWhiteSpace(actionTrigger.Frequency) && SchedulerFactory.TryGenerate(GetSchedulerTypeName(actionTrigger.ActionTriggerType), actionTrigger.Settings, out var scheduler))
            {
                return new TblActionTrigger()
                {
                    ActionTriggerId = actionTrigger.ActionTriggerId == Guid.Empty ? Guid.NewGuid() : actionTrigger.ActionTriggerId,
                    ActionTriggerType = actionTrigger.ActionTriggerType.ToString(),
                    Frequency = scheduler.FrequencyType.ToString(),
                    StartDate = DateOnly.FromDateTime(actionTrigger.StartDate),
                    EventName = actionTrigger.EventName,
                    Settings = scheduler.SaveSettings(),
                };
            }

            throw new InvalidOperationException($"Couldn't generate an action trigger out of '{actionTrigger}'");
        }

        /// <summary>
        /// For example, DailyScheduler maps to Daily, then to typeof(DailyScheduler), which gives
        /// the name "DailyScheduler". WeeklyScheduler, None and Scheduled have no case, so they
        /// throw before the factory is reached.
        /// </summary>
        private static string GetSchedulerTypeName(ActionTriggerType actionTriggerType)
        {
            return GetSchedulerTypeFromFrequencyType(GetSchedulerFrequencyTypeFromActionTriggerType(actionTriggerType)).Name;
        }

        private static Type GetSchedulerTypeFromFrequencyType(FrequencyType frequencyType)
        {
            return frequencyType switch
            {
                FrequencyType.Hourly => typeof(HourlyScheduler),
                FrequencyType.Daily => typeof(DailyScheduler),
                FrequencyType.Monthly => typeof(MonthlyScheduler),
                FrequencyType.Minutely => typeof(MinuteScheduler),
                _ => throw new InvalidOperationException($"Couldn't get a scheduler type from frequency type value '{frequencyType}'"),
            };
        }

        private static FrequencyType GetSchedulerFrequencyTypeFromActionTriggerType(ActionTriggerType actionTriggerType)
        {
            return actionTriggerType switch
            {
                ActionTriggerType.HourlyScheduler => FrequencyType.Hourly,
                ActionTriggerType.DailyScheduler => FrequencyType.Daily,
                ActionTriggerType.MonthlyScheduler => FrequencyType.Monthly,
                ActionTriggerType.MinuteScheduler => FrequencyType.Minutely,
                _ => throw new InvalidOperationException($"Couldn't get a value of type '{nameof(FrequencyType)}' from the value '{actionTriggerType}' of type '{nameof(ActionTriggerType)}'"),
            };
        }
    }
}
