/*
 * Edits an hourly schedule trigger in the same three steps as the daily editor. OnInitialized
 * makes a HourlyScheduler and a new or copied trigger DTO, then loads the saved settings.
 * ValidateInputSettings checks the scheduler's StartingMinute and reports the result to the
 * parent. GetActionTriggerDTO writes the scheduler's serialized settings and frequency back into
 * the DTO. Validation reads the scheduler directly, with no separate picker fields in between.
 */
using System;
using System.Collections.Generic;
using valdetor.AutomatedActions.Models;
using valdetor.Engine;
using valdetor.Engine.Scheduler;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;

namespace valdetor.ActionViews.Triggers.Schedule.Hourly
{

    public partial class HourlyScheduleEditor : ActionTriggersEditorBase  {
        // HourlyScheduler. Initialized inside the OnInitialized() method.
        public HourlyScheduler HourlyScheduler { get; set; }
        public List<DayOfWeek> ValidWeekDays { get; set; } = new ( Enum.GetValues<DayOfWeek>());

        public ActionTriggerDto TriggerDTO { get; private set; }

        protected override void OnInitialized()
        {
            HourlyScheduler = new HourlyScheduler();
            TriggerDTO = new ActionTriggerDto() { ActionTriggerType = ActionTriggerType.HourlyScheduler, StartDate = DateTime.UtcNow };
            if (EditorWrapper?.ExistingActionTriggerDto != null) {
                // Copying with `with { }` leaves the wrapper's DTO untouched while this editor
                // later fills in Settings and Frequency.
                TriggerDTO = EditorWrapper.ExistingActionTriggerDto with { };
            }

            if (!string.IsNullOrWhiteSpace(TriggerDTO?.Settings))
            {
                HourlyScheduler.LoadSettings(TriggerDTO.Settings);
            }
        }

        public override void ValidateInputSettings()
        {
            // The minute past the hour must be within 0–59. For example, 60 adds the message,
            // reports failure and returns before the success notice.
            if (HourlyScheduler.StartingMinute < 0 || HourlyScheduler.StartingMinute > 59)
            {
                ValidationErrorMessages.Add("Start Minute can have value in the range from 0 to 59.");
                NotifyParent(false);
                return;
            }

            NotifyParent(true);
        }

        protected override ActionTriggerDto GetActionTriggerDTO()
        {
            if (TriggerDTO == null)
                return null;

            TriggerDTO.Settings = HourlyScheduler?.SaveSettings();
            TriggerDTO.Frequency = $"{HourlyScheduler?.FrequencyType}";

            return TriggerDTO;
        }
        }
    }
