/*
 * Code-behind for a dialog that collects an ordered pair of activity names. AddNewPair checks that
 * both names are set and that the pair is not already in CurrentPairs. It shows every failure at
 * once through MessageService and stops, and otherwise passes the pair to the parent through
 * OnAddPair. FirstActivity and LastActivity start empty and have private setters, so only this
 * component changes them.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Dropdown;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.Performance
{
    public partial class PerformanceNewActivityPairDialog : ComponentBase
    {
        [Parameter]
        public List<string> Activities { get; set; }

        /// <summary>
        /// The duplicate check is order-sensitive, so (A, B) and (B, A) count as different pairs.
        /// </summary>
        [Parameter]
        public List<(string first, string second)> CurrentPairs { get; set; }

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        [Parameter]
        public EventCallback<(string first, string second)> OnAddPair { get; set; }

        public string FirstActivity { get; private set; } = string.Empty;

        public string LastActivity { get; private set; } = string.Empty;

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<Studio.Shared.Resources.SharedResources> L { get; set; }

        /// <summary>
        /// All checks run before reporting, so one submit with both names empty gives both
        /// "required" messages together. The duplicate check still runs with the empty strings.
        /// </summary>
        private async Task AddNewPair()
        {
            List<string> messages = new List<string>();

            if (string.IsNullOrEmpty(this.FirstActivity))
            {
                messages.Add(this.L["Wizard.Performance.FirstActivityRequired"]);
            }

            if (string.IsNullOrEmpty(this.LastActivity))
            {
                messages.Add(this.L["Wizard.Performance.SecondActivityRequired"]);
            }

            if (this.PairExsist(this.FirstActivity, this.LastActivity))
            {
                messages.Add(this.L["Wizard.Performance.PairAlreadyExists"]);
            }

            if (messages.Any())
            {
                this.MessageService.ShowErrors(messages);
                return;
            }

            // The dialog does not reset its fields or invoke OnClose here, so closing is left to
            // the parent or the markup.
            await this.OnAddPair.InvokeAsync((this.FirstActivity, this.LastActivity));
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality on both names. CurrentPairs must be
        /// non-null.
        /// </summary>
        private bool PairExsist(string firstActivity, string lastActivity)
        {
            return CurrentPairs.Any(x => x.first == firstActivity && x.second == lastActivity);
        }
    }
}
