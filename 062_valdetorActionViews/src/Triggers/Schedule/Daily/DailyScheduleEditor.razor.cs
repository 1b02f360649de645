/*
 * Edits a daily schedule trigger. OnInitialized builds a DailyScheduler and either a new DTO or a
 * copy of the wrapper's existing one, then loads any saved settings and seeds the TimeOfDay picker
 * from them. ValidateInputSettings pushes the picker value into the scheduler. GetActionTriggerDTO
 * serializes the scheduler back into the DTO, so a picked time reaches the saved settings only
 * after validation has run.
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


namespace valdetor.ActionViews.Triggers.Schedule.Daily {
    public partial class DailyScheduleEditor : ActionTriggersEditorBase {
        /// <summary>
        /// All seven DayOfWeek values, in enum order.
        /// </summary>
        public List<DayOfWeek> ValidWeekDays { get; set; } = new ( Enum.GetValues<DayOfWeek>());
        public DailyScheduler DailyScheduler { get; set; }
        /// <summary>
        /// Zero ticks, so a new trigger starts at midnight.
        /// </summary>
        public TimeOnly? TimeOfDay { get; set; } = new ( 0 );

        public ActionTriggerDto TriggerDTO { get; private set; }


        protected override void OnInitialized()
        {
            DailyScheduler = new DailyScheduler();
            TriggerDTO = new ActionTriggerDto() { ActionTriggerType = ActionTriggerType.DailyScheduler, StartDate = DateTime.UtcNow };
            if (EditorWrapper?.ExistingActionTriggerDto != null) {
                // `with { }` copies the record, so edits go to the copy rather than the wrapper's
                // DTO.
                TriggerDTO = EditorWrapper.ExistingActionTriggerDto with { };
            }

            if (!String.IsNullOrWhiteSpace(TriggerDTO?.Settings)) {
                DailyScheduler.LoadSettings(TriggerDTO.Settings);
                TimeOfDay = DailyScheduler.TimeOfDay;
            }
        }

        public override void ValidateInputSettings() {
            // A cleared picker becomes midnight, and nothing else is checked, so this always
            // reports success.
            DailyScheduler.TimeOfDay = TimeOfDay.GetValueOrDefault();

            NotifyParent(true);
        }
        protected override ActionTriggerDto GetActionTriggerDTO() {
            if (TriggerDTO == null)
                return null;

            TriggerDTO.Settings = DailyScheduler?.SaveSettings();
            TriggerDTO.Frequency = $"{DailyScheduler?.FrequencyType}";

            return TriggerDTO;
        }
        }
    }
