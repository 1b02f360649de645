/*
 * A Blazor dialog that shows case data in tabs, tracking the active tab and a loaded flag.
 * OnInitialized fills the map from tab key to label. The first render then selects the case
 * explorer tab and sets Loaded, so the content appears one render after the dialog shell.
 * GetActiveClass turns ActiveTab into CSS classes for each tab button, and ToggleTabs changes it.
 * Closing the dialog clears Loaded before calling the parent's close callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Super.Components.Button;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;

namespace valdetor.BlockViews.CommonViews.ShowDataDialog
{
    public partial class ShowDataDialogComponent: ComponentBase
    {
        [Parameter]
        public string HeaderContent { get; set; }

        [Parameter]
        public bool ShowActivities { get; set; }

        [Parameter]
        public EventCallback OnCloseDialog { get; set; }

        [Parameter]
        public SuperCaseView ActiveCaseView { get; set; }

        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public Guid InvestigationId { get; set; }

        [Parameter]
        public Guid DatasetId { get; set; }

        [Parameter]
        public Guid UserId { get; set; }

        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        private SuperCaseView CaseView { get; set; }

        public string ActiveTab { get; set; }

        private bool Loaded { get; set; }

        private List<valdetor.Engine.FilterAndCalculator.Calculators.VariantInfo> Variants { get; set; }

        protected override void OnInitialized()
        {
            this.Tabs = new Dictionary<string, string>()
            {
                { "processmap", "Process Map" },
                { "variantdna", "Variant DNA" },
                { "overview", "Data Overview" },
                { "showdata", "Case Explorer" }
            };
        }

        private Dictionary<string, string> Tabs { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                this.ActiveTab = "showdata";

                this.Loaded = true;

                // Yielding briefly before asking for a re-render lets the first render finish. The
                // new ActiveTab and Loaded values only show after StateHasChanged runs.
                await Task.Delay(1);

                await this.InvokeAsync(this.StateHasChanged);
            }
        }

        private void ToggleTabs(string tab)
        {
            this.ActiveTab = tab;
        }

        /// <summary>
        /// Returns a class of component to indicate active tab
        /// </summary>
        private string GetActiveClass(string tab)
        {
            string active = "tw-bg-secondary tw-text-white";
            string normal = "tw-bg-containerwrapper-alternate tw-shadow-inner hover:tw-bg-containerwrapper hover:text-secondary tw-text-bodytext";

            // A null or blank ActiveTab, as before the first render, gives every tab the normal
            // classes.
            if (!string.IsNullOrWhiteSpace(this.ActiveTab) && this.ActiveTab == tab)
            {
                return active;
            }
            

            return normal;
        }

        async Task HandleOnCloseDialog()
        {
            // Loaded is reset before the parent's callback runs. Only a first render sets it back
            // to true.
            this.Loaded = false;

            await this.OnCloseDialog.InvokeAsync(EventCallback.Empty);
        }
    }
}
