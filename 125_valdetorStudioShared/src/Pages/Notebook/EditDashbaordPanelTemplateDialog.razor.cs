/*
 * Dialog for editing the block template behind a dashboard panel. On initialisation it records the
 * runtime type of the dashboard block's data selector. GetNewTemplateValues uses that type to call
 * UpdateTemplate on the one matching editor among the three editor properties. UpdateTemplate
 * stamps the current user onto the template, passes it to the database service's BlockTemplates
 * update, and closes the dialog through OnClose.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Shared.Services;
using valdetor.SuperLogging;
using valdetor.Studio.Shared.Components.TemplateEditors;
using valdetor.Studio.Shared.Resources;
namespace valdetor.Studio.Shared.Pages.Notebook
{
    public partial class EditDashbaordPanelTemplateDialog
    {
        [Parameter] public BaseBlock Block { get; set; }
        [Parameter] public DashboardPanelBase Panel { get; set; }
        [Parameter] public TblBlockTemplate Template { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }


        [Inject] public required ValdetorDbService DBService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] private Microsoft.Extensions.Logging.ILogger<EditDashbaordPanelTemplateDialog> Log { get; set; }
        [Inject] public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        public SingleValueDatatableTemplateSelectorEditor SingleValueDatatableSelector { get; set; }

        public SingleValueTemplateSelectorEditor SingleValueSelector { get; set; }

        public MultiValueDatatableTemplateSelectorEditor MultiValueDatatableSelector { get; set; }

        public Type SelectorType { get; set; }

        protected override void OnInitialized()
        {
            // Only a DashboardBlock with a non-null selector sets SelectorType; otherwise it stays
            // null and GetNewTemplateValues does nothing.
            if (Block is DashboardBlock dash && dash.DataSelector != null)
                SelectorType = dash.DataSelector.GetType();
        }

        private async Task GetNewTemplateValues()
        {
            if (SelectorType != null)
            {
                // The comparison is by exact type. A subclass of any of these selectors matches no
                // branch, so no editor is asked to update.
                if (SelectorType == typeof(SelectorSingleValue))
                    await SingleValueSelector.UpdateTemplate();

                else if (SelectorType == typeof(SelectorSingleValueFromLabel))
                    await SingleValueDatatableSelector.UpdateTemplate();

                else if (SelectorType == typeof(SelectorMultiColumns))
                    await MultiValueDatatableSelector.UpdateTemplate();
            }

        }

        private async Task UpdateTemplate(TblBlockTemplate templateBlockSettings)
        {
            // Both the user id and the user object are set, so the template's modifier fields
            // agree before the update call.
            templateBlockSettings.ModifiedBy = ApplicationState.GetCurrentUserId();
            templateBlockSettings.ModifiedByNavigation = ApplicationState.ApplicationStateContainer.CurrentUser;
            DBService.Database.BlockTemplates.Update(templateBlockSettings);
            // The dialog closes right after the update call, so closing is the last step of every
            // template update made here.
            await CloseDialog();
        }

        private async Task CloseDialog()
        {
            await OnClose.InvokeAsync( EventCallback.Empty );
        }



    }
}
