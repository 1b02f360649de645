/*
 * Edits a minute-interval trigger with an optional daily time window. OnInitialized loads saved
 * settings into a MinuteScheduler. It copies the start and end times into nullable TimeOnly
 * pickers and sets a flag for whether a window exists. ValidateInputSettings writes the window
 * back or clears it, then checks the interval. GetActionTriggerDTO serializes the scheduler into
 * the trigger DTO.
 */
using System;
using System.Collections.Generic;
using valdetor.ActionViews;
using valdetor.AutomatedActions.Models;
using valdetor.Engine;
using valdetor.Engine.Scheduler;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;

namespace valdetor.ActionViews.Triggers.Schedule.Minutely {
    public partial class MinutelyScheduleEditor : ActionTriggersEditorBase {

        public List<DayOfWeek> ValidWeekDays { get; set; } = new ( Enum.GetValues<DayOfWeek>());
        public MinuteScheduler MinuteScheduler { get; set; }
        public ActionTriggerDto TriggerDTO { get; private set; }

        public TimeOnly? StartTime { get; set; } = null;
        public TimeOnly? EndTime { get; set; } = null;

        /// <summary>
        /// True only when a saved window has both ends. Leaving it false makes validation drop the
        /// window.
        /// </summary>
        public bool SetStartEndTimes { get; set; } = false;

        /// <summary>
        /// As the hourly and daily editors: a new Minute trigger dated now in UTC, or a copy of the
        /// existing one, whose saved window is copied into the time pickers.
        /// </summary>
        protected override void OnInitialized()
        {
            MinuteScheduler = new MinuteScheduler();
            TriggerDTO = new ActionTriggerDto() { ActionTriggerType = ActionTriggerType.MinuteScheduler, StartDate = DateTime.UtcNow };
            if (EditorWrapper?.ExistingActionTriggerDto != null) {
                TriggerDTO = EditorWrapper.ExistingActionTriggerDto with { };
            }

            if (!String.IsNullOrWhiteSpace(TriggerDTO?.Settings)) {
                MinuteScheduler.LoadSettings(TriggerDTO.Settings);
                SetStartEndTimes = MinuteScheduler.StartTime.HasValue && MinuteScheduler.EndTime.HasValue;
                // The scheduler keeps times as TimeSpan while the pickers use TimeOnly, so each
                // end is converted, and a missing end stays null.
                StartTime = MinuteScheduler.StartTime.HasValue ? TimeOnly.FromTimeSpan(MinuteScheduler.StartTime.Value) : null;
                EndTime = MinuteScheduler.EndTime.HasValue ? TimeOnly.FromTimeSpan(MinuteScheduler.EndTime.Value) : null;
            }
        }

        public override void ValidateInputSettings() {
            // Throws if validation runs before OnInitialized has created the scheduler.
            ArgumentNullException.ThrowIfNull(MinuteScheduler, nameof(MinuteScheduler));

            if ( SetStartEndTimes ) {
                // If the flag is set but one picker is empty, the scheduler keeps whatever window
                // it already had.
                if ( StartTime.HasValue && EndTime.HasValue ) {
                    MinuteScheduler.StartTime = StartTime.Value.ToTimeSpan();
                    MinuteScheduler.EndTime = EndTime.Value.ToTimeSpan();
                }
            }
            else {
                MinuteScheduler.StartTime = null;
                MinuteScheduler.EndTime = null;
            }

            // The window is written before this check, so it stays on the scheduler even when the
            // interval fails. For example, 0 or 61 are rejected, while 15 passes.
            if (MinuteScheduler.IntervalMinutes < 1 || MinuteScheduler.IntervalMinutes > 60)
            {
                ValidationErrorMessages.Add("Start Minute can have value in the range from 1 to 60.");
                NotifyParent(false);
                return;
            }

            NotifyParent(true);
        }

        protected override ActionTriggerDto GetActionTriggerDTO()
        {
            if (TriggerDTO == null)
                return null;

            TriggerDTO.Settings = MinuteScheduler?.SaveSettings();
            TriggerDTO.Frequency = $"{MinuteScheduler?.FrequencyType}";

            return TriggerDTO;
        }
        }
    }
