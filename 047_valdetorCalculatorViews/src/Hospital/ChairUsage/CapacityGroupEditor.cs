/*
 * A Blazor form that either edits an existing capacity group or builds a new one, keeping start
 * time, end time and chair count in its own properties. OnInitialized fills defaults or copies the
 * supplied group and turns on edit mode. OnSubmit then either writes the values back into that
 * same group and raises OnUpdate, or creates a new group and raises OnAdd.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Hospital.ChairUsage
{
    public partial class CapacityGroupEditor : ComponentBase
    {
        [Parameter]
        public CapacityGroup Group { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<CapacityGroup> OnAdd { get; set; }

        [Parameter]
        public EventCallback<CapacityGroup> OnUpdate { get; set; }

        public bool EditMode { get; set; }

        public TimeOnly? StartTime { get; set; }

        public TimeOnly? EndTime { get; set; }

        public int NumberOfChairs { get; set; } = 6;

        /// <summary>
        /// Defaults are 08:30 to 18:30 with six chairs. A non-null Group overrides all three, so a
        /// null Group means the form adds rather than edits.
        /// </summary>
        protected override void OnInitialized()
        {
            StartTime = TimeOnly.FromTimeSpan(new TimeSpan(8, 30, 0));
            EndTime = TimeOnly.FromTimeSpan(new TimeSpan(18, 30, 0));

            if (Group != null)
            {
                StartTime = TimeOnly.FromTimeSpan(Group.StartTime);
                EndTime = TimeOnly.FromTimeSpan(Group.EndTime);
                NumberOfChairs = Group.NumberOfChairs;
                EditMode = true;
            }
        }

        private async Task OnSubmit()
        {
            // Nothing is saved and no callback fires unless both times have values.
            if (StartTime.HasValue)
            {
                if (EndTime.HasValue)
                {
                    if (EditMode)
                    {
                        // Edit mode changes the passed-in Group object itself before OnUpdate, so
                        // the caller's instance already holds the new values.
                        Group.StartTime = StartTime.Value.ToTimeSpan();
                        Group.EndTime = EndTime.Value.ToTimeSpan();
                        Group.NumberOfChairs = NumberOfChairs;
                        await OnUpdate.InvokeAsync(Group);
                    }
                    else
                    {
                        var group = new CapacityGroup()
                        {
                            StartTime = StartTime.Value.ToTimeSpan(),
                            EndTime = EndTime.Value.ToTimeSpan(),
                            NumberOfChairs = NumberOfChairs
                        };
                        await OnAdd.InvokeAsync(group);
                    }
                }
            }
        }
    }
}
