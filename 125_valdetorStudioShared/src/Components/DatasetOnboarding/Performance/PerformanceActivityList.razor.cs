/*
 * Code-behind for a Blazor list of enrichment blocks, each paired with a count. Row clicks and
 * removals are not handled here; they are forwarded as the chosen block to the parent through the
 * OnBlockSelected and OnRemoveBlock callbacks. The selected row is highlighted by comparing block
 * ids. GetOperator turns a block's operator into display labels, and for categorization operators
 * it needs CaseView to be set.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.Performance
{
    public partial class PerformanceActivityList : ComponentBase
    {
        [Parameter]
        public List<(EnrichmentBlock block, int count)> PerformacePairs { get; set; }

        [Parameter]
        public EventCallback<EnrichmentBlock> OnBlockSelected { get; set; }

        [Parameter]
        public EventCallback<EnrichmentBlock> OnRemoveBlock { get; set; }

        /// <summary>
        /// Null means nothing is selected, so every row gets only the hover styling.
        /// </summary>
        [Parameter]
        public EnrichmentBlock SelectedPair { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public bool EditMode { get; set; } = false;

        [Inject]
        public required IStringLocalizer<Studio.Shared.Resources.SharedResources> L { get; set; }

        /// <summary>
        /// Returns two labels. For a duration between activities these are the first and second
        /// activity names. Any other non-null operator is treated as a duration categorization and
        /// yields its attribute's column display name with an empty second label. A null operator
        /// yields (null, null).
        /// </summary>
        private (string one, string two) GetOperator(IEnrichmentOperator enrichmentOperator)
        {
            if (enrichmentOperator is not null)
            {
                switch (enrichmentOperator)
                {
                    case OperatorDurationBetweenActivities operatorDuration:
                        return (operatorDuration.FirstActivityName, operatorDuration.SecondActivityName);

                    default:
                        OperatorDurationCategorization operatorCalculation = enrichmentOperator as OperatorDurationCategorization;
                        // The display name is looked up through CaseView.CaseTable as a
                        // SuperTable, so CaseView must be assigned before this branch runs.
                        return (((SuperTable)this.CaseView.CaseTable).GetColumn(operatorCalculation.AttributeName).DisplayName, string.Empty);
                }
            }

            return (null, null);
        }

        private async Task HandlePairSelected(EnrichmentBlock block)
        {
            await this.OnBlockSelected.InvokeAsync(block);
        }

        private async Task HandleRemovePair(EnrichmentBlock block)
        {
            await this.OnRemoveBlock.InvokeAsync(block);
        }

        /// <summary>
        /// For example, if the selected block's id equals the row id, the row gets the permanent
        /// background, and every other row gets only the hover variant.
        /// </summary>
        private string GetSelectedCssClass(Guid id)
        {
            if (this.SelectedPair is null)
            {
                return "hover:tw-bg-containerwrapper hover:tw-bg-opacity-30";
            }

            return this.SelectedPair.EnrichmentBlockId == id
                ? "tw-bg-containerwrapper tw-bg-opacity-30"
                : "hover:tw-bg-containerwrapper hover:tw-bg-opacity-30";
        }

        /// <summary>
        /// True only for a categorization operator whose attribute is the calculated case-duration
        /// column. Any other operator type, including null, gives false.
        /// </summary>
        private bool IsCaseDuration(IEnrichmentOperator enrichmentOperator)
        {
            return enrichmentOperator is OperatorDurationCategorization operatorDuration && operatorDuration.AttributeName == "~calc~CaseDuration";
        }
    }
}
