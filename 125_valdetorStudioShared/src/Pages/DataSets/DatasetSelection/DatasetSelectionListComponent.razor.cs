/*
 * Loads the datasets of the current project, filters and sorts them, copies them into a DataTable
 * and shows it in a searchable grid, then passes the chosen dataset to the parent when a cell is
 * selected. LoadData runs on initialization and can be run again on a tenant change. It stops
 * early when there is no tenant name, which leaves Datasets null so nothing renders. SetGridData
 * must run after Datasets is built, because a click is resolved by looking up the row's hidden Id
 * in that same list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Actions;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository;
using valdetor.Roles;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using System.Data;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetSelection
{
    public class DatasetSelectionListComponent : ComponentBase
    {
        /// <summary>
        /// Receives the dataset whose DatasetId matches the Id of the selected grid row.
        /// </summary>
        [Parameter]
        public EventCallback<TblDataset> OnDatasetClick { get; set; }

        /// <summary>
        /// When set, the list keeps only datasets with exactly this process name plus those with no
        /// process name.
        /// </summary>
        [Parameter]
        public string SpecificProcess { get; set; }

        [Inject]
        private DatasetService DatasetService { get; set; }

        [Inject]
        public required Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }

        [Inject] protected ActionLogScopedService ActionLogScoped { get; set; }

        [CascadingParameter]
        private ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Will remove the Original dataset from the list of datasets.
        /// </summary>
        [Parameter]
        public bool HideOriginalDataset { get; set; }

        /// <summary>
        /// Stays null until LoadData passes the tenant check, and BuildRenderTree renders nothing
        /// while it is null.
        /// </summary>
        private List<TblDataset> Datasets { get; set; }

        private List<string> Tools { get; set; }

        /// <summary>
        /// Rebuilt from scratch on every load, so rows from an earlier tenant or project are not
        /// kept.
        /// </summary>
        public DataTable GridData { get; private set; }

        protected override async Task OnInitializedAsync()
        {
            Tools = new List<string>() { "Search" };
            await LoadData();
        }

        private async void TenantChanged()
        {
            await LoadData();
        }

        protected async Task LoadData()
        {
            // A missing or blank tenant name ends the load before any dataset query.
            if( string.IsNullOrWhiteSpace( ApplicationState.ApplicationStateContainer.CurrentTenant == null ? string.Empty : ApplicationState.ApplicationStateContainer.CurrentTenant.Name ) )
                return;

            if( !string.IsNullOrWhiteSpace( SpecificProcess ) )
            {
                // With SpecificProcess "A" and datasets in processes "A", "B" and none, the "A"
                // and unassigned datasets are kept and the "B" one is dropped.
                var allDatasets = DatasetService.GetAllDatasetsByProjectId( ApplicationState.GetCurrentProjectId() );
                this.Datasets = allDatasets?.Where( d => !string.IsNullOrWhiteSpace( d.ProcessName ) && d.ProcessName.Equals( SpecificProcess ) ).ToList();
                this.Datasets.AddRange( allDatasets?.Where( d => string.IsNullOrWhiteSpace( d.ProcessName ) ) );
            }
            else
            {
                this.Datasets = DatasetService.GetAllDatasetsByProjectId( ApplicationState.GetCurrentProjectId() );
            }

            if ( HideOriginalDataset && this.Datasets != null)
            {
                // The original dataset is the one with a null or empty Source, so for example a
                // dataset whose Source is "" is removed.
                this.Datasets = this.Datasets.Where( d => !string.IsNullOrEmpty(d.Source)).ToList();
            }



            if( this.Datasets != null )
            {
                // Sorting by name mixes the process-matched and unassigned datasets, so the order
                // in which they were added does not last.
                this.Datasets = this.Datasets.OrderBy( d => d.DatasetName )?.ToList();
            }

            this.SetGridData();
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, which matters when
            // the load is started from TenantChanged.
            await InvokeAsync( StateHasChanged );
        }

        private void SetGridData()
        {
            GridData = new System.Data.DataTable();
            GridData.Columns.Add( new DataColumn( "Name" ) );
            GridData.Columns.Add( new DataColumn( "Description" ) );
            var column = new DataColumn("Id");
            // The Id column is flagged Hidden, yet each row still carries the dataset key so a
            // selection can be mapped back to its dataset.
            column.ExtendedProperties.Add("Hidden", true);
            GridData.Columns.Add(column);

            foreach (var item in this.Datasets)
            {
                var row = GridData.NewRow();
                row["Name"] = item.DatasetName;
                row["Description"] = item.DatasetDescription;
                row["Id"] = item.DatasetId;
                GridData.Rows.Add( row );
            }
        }

        private async Task HandleDatasetItemClick(GridSelectionResult result)
        {
            if (result != null)
            {
                // The column has no declared type, so it holds the Guid as a string and must be
                // parsed back.
                if (Guid.TryParse(result.Row["Id"]?.ToString(), out var id))
                {
                    // If the Id is not in the current list, for example after a reload, the click
                    // is ignored.
                    var selectedDataset = this.Datasets.FirstOrDefault(d => d.DatasetId.Equals(id));
                    if (selectedDataset != null)
                    {
                        // The action is logged only for a resolved dataset, and before the parent
                        // callback runs.
                        ActionLogScoped.LogSimpleAction("Select", "DatasetSelectionListComponent.HandleDatasetItemClick", "Dataset");
                        await OnDatasetClick.InvokeAsync(selectedDataset);
                    }
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.Datasets != null)
            {
                // Sequence numbers are fixed constants, which lets the renderer match this grid
                // between renders.
                builder.OpenComponent<SuperDataTableGrid>(0);
                builder.AddComponentParameter(1, "GridData", GridData);
                builder.AddComponentParameter(2, "EnableFooter", true);
                builder.AddComponentParameter(3, "EnableSearch", true);
                builder.AddComponentParameter(4, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleDatasetItemClick));
                builder.AddComponentParameter(5, "SelectionMode", GridSelectionMode.Cell);
                builder.CloseComponent();
            }
        }
    }
}
