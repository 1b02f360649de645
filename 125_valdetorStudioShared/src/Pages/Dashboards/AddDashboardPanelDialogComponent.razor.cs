/*
 * Lists the current project's dashboard blocks that are not already on the dashboard and hands the
 * one the user picks to the parent through OnAdd. On initialization, InitProps filters and sorts
 * the blocks, wraps each in a DashbaordPanelItems with its notebook and investigation, and
 * SetGridData turns those items into a DataTable. The render tree places that table in a
 * searchable, sortable SuperDataTableGrid inside a SuperDialog. A selected row is mapped back to
 * its item through a per-item Guid, so PanelItems and GridData must stay in step.
 */
using valdetor.Engine.Blocks;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid.SuperDataTable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
    public class AddDashboardPanelDialogComponent : ComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        private ILogger<AddDashboardPanelDialogComponent> Log { get; set; }

        [Inject]
        private MessageService MessageService { get; set; }

        [Parameter]
        public bool IsDialogVisible { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public EventCallback<DashboardBlock> OnAdd { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }

        /// <summary>
        /// Ids of blocks already on the dashboard, which are left out of the list; when null,
        /// InitProps loads nothing and GridData stays null.
        /// </summary>
        [Parameter]
        public List<Guid> ExistingBlocks { get; set; }

        [CascadingParameter]
        private ValdetorApplicationState ApplicationState { get; set; }

        private DashboardBlock[] DashboardBlocks { get; set; }

        private DashboardPanelBase[] ValidPanels { get; set; }

        private string Title { get; set; }

        private string Description { get; set; }

        private string SelectedDashboardBlockId { get; set; }

        private string SelectedPanelType { get; set; }

        /// <summary>
        /// One entry per listed block; the entry's Id, not the block's own id, is the key written
        /// into each grid row.
        /// </summary>
        public List<DashbaordPanelItems> PanelItems { get; set; }

        public DataTable GridData { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // Created before InitProps so PanelItems is an empty list rather than null when
                // ExistingBlocks is null or loading throws.
                PanelItems = new List<DashbaordPanelItems>();
                InitProps();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError( ex);
            }
        }

        private void InitProps()
        {
            if (ExistingBlocks != null)
            {
                // For example, project blocks titled "Zeta", "Alpha" and "Beta" with Beta's id in
                // ExistingBlocks give [Alpha, Zeta].
                DashboardBlocks = ApplicationState.ApplicationStateContainer.CurrentProject.GetDashboardBlocks().Where(b => !ExistingBlocks.Contains(b.BlockId)).OrderBy(b => b.Title).ToArray();
                // Each item gets a fresh Guid, so row keys differ on every initialization and only
                // match within this PanelItems list.
                this.PanelItems = DashboardBlocks.Select(x => new DashbaordPanelItems()
                {
                    Id = Guid.NewGuid(),
                    Block = x,
                    Investigation = GetInvestigation(x),
                    Notebook = GetNotebook(x)
                }).ToList();
                // Must run after PanelItems is filled, because the grid rows are copied from it.
                SetGridData();
            }
        }

        private void SetGridData()
        {
            // A new table on each call, so earlier rows are dropped rather than appended to.
            GridData = new DataTable();
            GridData.Columns.Add(new DataColumn("Name"));
            GridData.Columns.Add(new DataColumn("Analysis"));
            GridData.Columns.Add(new DataColumn("Investigation"));
            var idColumn = new DataColumn("Id");
            // The Id column carries a "Hidden" extended property; its value is what CellSelected
            // parses to find the item.
            idColumn.ExtendedProperties.Add("Hidden", true);
            GridData.Columns.Add(idColumn);

            foreach (var vm in this.PanelItems)
            {
                var dataRow = GridData.NewRow();
                dataRow["Name"] = vm.Block.Title;
                // Requires every block to have a parent notebook and investigation; a block
                // without one makes GetInvestigation throw during initialization, which
                // OnInitialized catches and reports, leaving GridData unset.
                dataRow["Analysis"] = vm.Notebook.Name;
                dataRow["Investigation"] = vm.Investigation.Name;
                dataRow["Id"] = vm.Id;
                GridData.Rows.Add(dataRow);
            }


        }

        /// <summary>
        /// Looks up the selected block by comparing the string form of each BlockId and asks the
        /// factory for panel types valid for its output value, passing null when the block has no
        /// Output. Leaves ValidPanels unchanged when no block id is selected.
        /// </summary>
        private void LoadValidPanelTypes()
        {
            if (!string.IsNullOrWhiteSpace(SelectedDashboardBlockId))
            {
                var dashboardBlock = this.DashboardBlocks.FirstOrDefault(b => b.BlockId.ToString() == SelectedDashboardBlockId);
                var panels = DashboardPanelFactory.Instance.GetValidPanels(dashboardBlock.Output?.OutputValue);
                ValidPanels = panels;
            }
        }

        private void SelectedPanelTypeChanged(ChangeEventArgs args)
        {
            try
            {
                SelectedPanelType = args.Value.ToString();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError( ex);
            }
        }

        public void OnTitleChanged(ChangeEventArgs args)
        {
            try
            {
                Title = args.Value.ToString();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError( ex);
            }
        }

        public void OnDescriptionChanged(ChangeEventArgs args)
        {
            Description = args.Value.ToString();
        }

        /// <summary>
        /// Succeeds only when a title, a block id and a panel type are all non-blank; whitespace
        /// counts as blank.
        /// </summary>
        private bool ValidateInput()
        {
            bool valid = true;

            valid = valid && !string.IsNullOrWhiteSpace(Title);
            valid = valid && !string.IsNullOrWhiteSpace(SelectedDashboardBlockId);
            valid = valid && !string.IsNullOrWhiteSpace(SelectedPanelType);

            return valid;
        }

      

        /// <summary>
        /// Passes the selected block to OnAdd without awaiting it, so errors raised by the parent's
        /// handler are not caught here.
        /// </summary>
        private void HandleOnClickAdd()
        {
            try
            {
                if (ValidateInput())
                {
                    var block = this.DashboardBlocks.FirstOrDefault(b => b.BlockId.ToString() == SelectedDashboardBlockId);
                    OnAdd.InvokeAsync(block);
                }
                else
                {
                    MessageService.ShowError("Invalid Input");
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError( ex);
            }
        }

        private void HandleOnClickCancel()
        {
            OnCancel.InvokeAsync(null);
        }

        /// <summary>
        /// The parameter has the same name as the property, so the property has to be written
        /// through this.
        /// </summary>
        private void HandleOnDashboardBlockClick(string SelectedDashboardBlockId)
        {
            try
            {
                this.SelectedDashboardBlockId = SelectedDashboardBlockId;

                var block = this.DashboardBlocks?.FirstOrDefault(b => b.BlockId.ToString() == SelectedDashboardBlockId);
                if (block == null)
                {
                    Log.LogWarning("HandleOnDashboardBlockClick: no block found for id {Id}", SelectedDashboardBlockId);
                    return;
                }

                // The block's title becomes the default title, overwriting anything typed earlier.
                Title = block.Title;

                LoadValidPanelTypes();

                // A panel type set on the block's data selector wins. Otherwise the class name of
                // the first valid panel is used, for example a panel class named ChartPanel gives
                // "ChartPanel". With no valid panels the previous SelectedPanelType is kept.
                if (!string.IsNullOrEmpty(block.DataSelector?.DefaultPanelType))
                {
                    this.SelectedPanelType = block.DataSelector.DefaultPanelType;
                }
                else if (ValidPanels.Length > 0)
                {
                    this.SelectedPanelType = ValidPanels[0].GetType().Name;
                }
                // Requests a re-render so the new title and panel type appear.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError( ex);
            }
        }

        /// <summary>
        /// async void because it serves as the grid's selection callback; every exception is caught
        /// inside, since none can reach a caller.
        /// </summary>
        private async void CellSelected(GridSelectionResult result)
        {
            try
            {
                if (result != null)
                {
                    Guid id;
                    // A row whose Id cell is not a Guid, or whose Guid matches no item, is ignored
                    // without a message.
                    if (Guid.TryParse(result.Row["Id"].ToString(), out id))
                    {
                        var item = this.PanelItems.FirstOrDefault(p => p.Id == id);
                        if (item != null)
                        {
                            await OnAdd.InvokeAsync(item.Block);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Returns null when there is no state container or current project.
        /// </summary>
        private ValdetorNotebook GetNotebook(DashboardBlock block)
        {
            return this.ApplicationState.ApplicationStateContainer?.CurrentProject?.FindParentNotebook(block.BlockId);
        }

        private ValdetorInvestigation GetInvestigation(DashboardBlock block)
        {
            var investigation = this.GetNotebook(block);
            // The local named investigation holds the notebook; its NotebookId is what finds the
            // investigation, and a null notebook throws here.
            return this.ApplicationState.ApplicationStateContainer?.CurrentProject?.FindInvestigationFromNotebook(investigation.NotebookId);
        }

        /// <summary>
        /// Sequence numbers run in a fixed order from 0 to 19 and must stay constant between
        /// renders so the renderer can diff the tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "80%");
            builder.AddComponentParameter(2, "Height", "90%");
            builder.AddComponentParameter(3, "IsDialogShown", IsDialogVisible);
            // Closing the dialog raises OnCancel with false as its argument.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnCancel.InvokeAsync(false)));
            builder.AddAttribute(5, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(6, "span");
                headerBuilder.AddAttribute(7, "class", "tw-font-Poppins tw-font-medium tw-text-lg tw-text-secondary tw-font-normal");
                headerBuilder.AddContent(8, L["Dashboard.TargetBlocks"].Value);
                headerBuilder.CloseElement();
            }));
            builder.AddAttribute(9, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenElement(10, "div");
                bodyBuilder.AddAttribute(11, "class", "tw-w-full tw-h-full tw-overflow-y-auto");
                bodyBuilder.OpenComponent<SuperDataTableGrid>(12);
                bodyBuilder.AddComponentParameter(13, "GridData", GridData);
                bodyBuilder.AddComponentParameter(14, "EnableFooter", true);
                bodyBuilder.AddComponentParameter(15, "EnableSearch", true);
                bodyBuilder.AddComponentParameter(16, "EnableSort", true);
                // Row selection goes straight to CellSelected, which adds the block at once.
                bodyBuilder.AddComponentParameter(17, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, CellSelected));
                bodyBuilder.AddComponentParameter(18, "SelectionMode", GridSelectionMode.Row);
                bodyBuilder.CloseComponent();
                bodyBuilder.CloseElement();
            }));
            // The footer fragment renders nothing.
            builder.AddAttribute(19, "Footer", (RenderFragment)(footerBuilder =>
            {
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Row model pairing a listed block with its parent notebook and investigation under a Guid
    /// that is used only to find it again from a grid row.
    /// </summary>
    public class DashbaordPanelItems
    {
        public Guid Id { get; set; }

        public ValdetorNotebook Notebook { get; set; }

        public ValdetorInvestigation Investigation { get; set; }

        public DashboardBlock Block { get; set; }
    }
}
