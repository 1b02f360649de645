/*
 * Blazor code-behind for a dialog that edits a dashboard panel's title, description, panel type
 * and format text. OnInitialized copies the incoming Panel's values and loads the choices the
 * markup offers. It loads the panel types valid for the DashboardBlock's output value and, unless
 * the selector is multi-column, the preview formats. UpdatePanel builds a new panel of the chosen
 * type, carries over the original's identity, layout and creation fields, saves it, publishes an
 * UpdateDashboardPanelEvent on the session bus and then closes through OnClose. Failures in
 * initialization and saving are logged and shown through MessageService instead of being thrown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Shared;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.ComponentBus;

namespace valdetor.Studio.Shared.Pages.Notebook
{
    public partial class EditDashboardPanelDialog : ComponentBase
    {
        [Parameter]
        public BaseBlock Block { get; set; }

        [Parameter]
        public DashboardPanelBase Panel { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ValdetorDbService DBService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        ILogger<EditDashboardPanelDialog> Log { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Checked in UpdatePanel, where a longer description stops the save and shows an error
        /// giving both the limit and the current length.
        /// </summary>
        private const int MaxDescriptionLength = 4000;

        public string PanelTitle { get; set; }
        public string PanelDescription { get; set; }
        public string Format { get; set; }
        public string PanelType { get; set; }
        /// <summary>
        /// Set by GetValidPanelTypes, and left null if the factory result is not a
        /// DashboardPanelBase[] or the lookup throws.
        /// </summary>
        public DashboardPanelBase[] DashboardPanelTypes { get; private set; }
        /// <summary>
        /// Stays null when the selector is SelectorMultiColumns, because GetValidFormats is then
        /// skipped.
        /// </summary>
        public Dictionary<string, string> PreviewFormats { get; private set; }

        /// <summary>
        /// With the incoming panel, set up all the settings items, ready for rendering
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // initilize the panel data
                PanelTitle = Panel.Title;
                PanelDescription = Panel.Description;

                // A stored DefaultPanelType option wins. Otherwise the data selector's default is
                // used, which is null when Block is not a DashboardBlock or has no selector.
                if (Panel.ExtraOptions.TryGetValue("DefaultPanelType", out object panelType))
                    PanelType = panelType as string;
                else
                    PanelType = (Block as DashboardBlock)?.DataSelector?.DefaultPanelType;



                // With no FormatText entry, Format keeps its prior value. A stored value that is
                // not a string becomes null.
                if (Panel.ExtraOptions.TryGetValue("FormatText", out object formatObj))
                    Format = formatObj != null ? formatObj as string : null;
  

                // GetValidPanelTypes catches its own errors, so a failure there still lets the
                // format lookup below run.
                GetValidPanelTypes();

                // it is a multicolumn panel, it handles its own formatting, we don't need it
                if (!((Block as DashboardBlock)?.DataSelector is SelectorMultiColumns))
                {
                    GetValidFormats();
                }
                
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Update the panel with the settings from the dialog
        /// </summary>
        /// <returns></returns>
        private async Task UpdatePanel()
        {
            try
            {
                // Validate description length before saving
                if (PanelDescription?.Length > MaxDescriptionLength)
                {
                    MessageService.ShowError($"Description exceeds {MaxDescriptionLength} character limit (currently {PanelDescription.Length} characters)");
                    return;
                }

                // Uses the injected service's database for the save further down.
                var panelIO = new DashboardPanelIO(DBService.Database);

                // get an instance of the new panel type
                var panel = DashboardPanelFactory.Instance.CreateDashboardPanel(PanelType);

                // A fresh instance of the selected type lets the user switch panel types. Reusing
                // the original Id gives the replacement the same identity.
                panel.Id = Panel.Id;

                panel.Title = PanelTitle;
                panel.Description = PanelDescription;
                panel.InputBlockId = Panel.InputBlockId;
                panel.Row = Panel.Row;
                panel.Column = Panel.Column;
                panel.DashboardId = Panel.DashboardId;
                panel.DateCreated = Panel.DateCreated;
                panel.CreatedByUserId = Panel.CreatedByUserId;
                panel.CreatedByUserDisplayName = Panel.CreatedByUserDisplayName;
                panel.SizeX = Panel.SizeX;
                panel.SizeY = Panel.SizeY;

                // get user info
                panel.DateModified = DateTime.UtcNow;
                // Only the modification fields come from the current user; the creation fields
                // above are copied from the original panel.
                panel.ModifiedByUserId = ApplicationState.GetCurrentUserId();
                panel.ModifiedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();

                // The original options are carried over, then the chosen type and format are
                // written into them. OnInitialized reads both entries back the next time the
                // dialog opens.
                panel.ExtraOptions = Panel.ExtraOptions;
                panel.ExtraOptions["DefaultPanelType"] = PanelType;
                panel.ExtraOptions["FormatText"] = Format;

                // The save comes before publishing, so subscribers receive the panel as it was
                // just saved.
                panelIO.Save(panel, false);

                // Publish UI update event
                SessionBus.Publish(new UpdateDashboardPanelEvent()
                {
                    DashboardBlock = Block as DashboardBlock,
                    DashboardId = Panel.DashboardId,
                    Panel = panel
                });
                // The dialog closes only after a successful save and publish. Any exception skips
                // this line, leaving the dialog open with the error shown.
                await OnClose.InvokeAsync(EventCallback.Empty);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Return the valid panels for the current output value
        /// </summary>
        private void GetValidPanelTypes()
        {
            try
            {
                var block = Block as DashboardBlock;
                // If Block is not a DashboardBlock, block is null and the resulting exception is
                // caught below, leaving DashboardPanelTypes null.
                DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(block.Output.OutputValue) as DashboardPanelBase[];
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Get items related to the testing and setting of valid formats.
        /// </summary>
        private void GetValidFormats()
        {
            var block = Block as DashboardBlock;
            // Has no local try. Its exceptions reach OnInitialized's catch. A null output value
            // passes a null type to the helper.
            PreviewFormats = valdetor.Shared.Helpers.GetFormatHelper.GetValidFormats(block.Output.OutputValue?.GetType());
        }

        /// <summary>
        /// Close the dialog w/o any changes
        /// </summary>
        /// <returns></returns>
        private async Task CloseDialog()
        {
            await OnClose.InvokeAsync(EventCallback.Empty);
        }

        /// <summary>
        /// Produces the preview text for one format key from the block's current output value. It
        /// returns an empty string when there is no block, output or value.
        /// </summary>
        private string GetFormattedPreviewValue(string formatKey)
        {
            try
            {
                var block = Block as DashboardBlock;

                // Check if Block or OutputValue is null
                if (block == null || block.Output == null || block.Output.OutputValue == null)
                {
                    return string.Empty;
                }

                var value = block.Output.OutputValue;
                var tenantId = this.ApplicationState.GetCurrentTenantId();
                var valueType = value.GetType();

                // Use the typed overloads for numeric values
                if (valueType == typeof(decimal))
                {
                    return valdetor.Shared.Helpers.GetFormatHelper.GetFormattedValue((decimal)value, formatKey, tenantId);
                }
                else if (valueType == typeof(double))
                {
                    return valdetor.Shared.Helpers.GetFormatHelper.GetFormattedValue((double)value, formatKey, tenantId);
                }
                else if (valueType == typeof(float))
                {
                    return valdetor.Shared.Helpers.GetFormatHelper.GetFormattedValue((float)value, formatKey, tenantId);
                }

                // Fallback to the dynamic call for non-numeric types
                return valdetor.Shared.Helpers.GetFormatHelper.GetFormattedValue(value, formatKey);
            }
            catch (Exception ex)
            {
                // On failure it formats again with an empty format key. An exception from this
                // second call is not caught here and reaches the caller.
                var block = Block as DashboardBlock;
                return valdetor.Shared.Helpers.GetFormatHelper.GetFormattedValue(block?.Output?.OutputValue, String.Empty);
            }
        }
    }
}
