/*
 * Lists the ETL data sources stored in the selected tenant's database and lets the user add, edit,
 * delete, connection-test or schema-report each one. LoadDataSources reads the list through
 * EtlDatasourceRepository on initialisation and whenever the tab service activates a DataSources
 * tab, and BuildRenderTree draws it by hand. The Show* methods only raise a dialog flag and
 * remember the chosen row; the dialogs report back through callbacks that reload the list and set
 * the status line. One status message and its error flag are shared by loading, dialog outcomes
 * and connection tests, and each of them clears or overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DataDesigner.Blazor.Components.Dialogs;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common.Database;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;
using valdetor.Engine.TranformData;

namespace valdetor.DataDesigner.Blazor.Components.Database
{
    public class MddManageDataSources : ComponentBase, IDisposable
    {
        [Inject]
        private MddTabService TabService { get; set; } = null!;

        [Inject]
        private MddProjectState ProjectState { get; set; } = null!;

        /// <summary>
        /// Starts empty so the render can read Count before any load; a failed load or a missing
        /// tenant leaves the previous list in place.
        /// </summary>
        private List<TblEtlDatasource> _dataSources = new();
        /// <summary>
        /// Cleared in LoadDataSources' finally block, so it ends false even when the load throws.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Recomputed on every load; while true the body shows a prompt, the Add button is hidden,
        /// and _loading and _dataSources are not consulted.
        /// </summary>
        private bool _noTenant;
        /// <summary>
        /// Null hides the status line; _statusIsError only picks its colour.
        /// </summary>
        private string? _statusMessage;
        private bool _statusIsError;
        /// <summary>
        /// These four flags are passed to the dialogs as IsOpen and are lowered only by each
        /// dialog's OnClose callback.
        /// </summary>
        private bool _showCreateDialog;
        private bool _showEditDialog;
        private bool _showDeleteDialog;
        private bool _showSchemaReportDialog;
        /// <summary>
        /// One flag for all rows, so while any test runs every row's test button is disabled and
        /// shows a spinner.
        /// </summary>
        private bool _testingConnection;
        /// <summary>
        /// The row or name handed to the edit, delete and schema-report dialogs; they stay set
        /// after the dialog closes.
        /// </summary>
        private TblEtlDatasource? _editDataSource;
        private string? _deleteDataSourceName;
        private string? _schemaReportDataSourceName;

        protected override void OnInitialized()
        {
            // Unsubscribed in Dispose; without that the service would keep referencing this
            // component and calling it after removal.
            TabService.OnTabActivated += HandleTabActivated;
            LoadDataSources();
        }

        /// <summary>
        /// The event may be raised outside the renderer's context, so the reload and re-render are
        /// marshalled through InvokeAsync; activations of other tab types are ignored.
        /// </summary>
        private void HandleTabActivated(MddTab tab)
        {
            if (tab.TabType == MddTabType.DataSources)
            {
                InvokeAsync(() =>
                {
                    LoadDataSources();
                    StateHasChanged();
                });
            }
        }

        public void Dispose()
        {
            TabService.OnTabActivated -= HandleTabActivated;
        }

        /// <summary>
        /// Returns null when no tenant is selected, otherwise a new database object on each call;
        /// the null-forgiving path relies on IsTenantSelected implying a path is set.
        /// </summary>
        private ValdetorDataDesignerDatabase? GetTenantDatabase()
        {
            if (!ProjectState.IsTenantSelected) return null;
            return new ValdetorDataDesignerDatabase(ProjectState.TenantDatabasePath!);
        }

        /// <summary>
        /// Does not clear an earlier status message on success, and errors become a red status
        /// rather than propagating to the caller.
        /// </summary>
        private void LoadDataSources()
        {
            _loading = true;
            try
            {
                var tenantDb = GetTenantDatabase();
                if (tenantDb == null)
                {
                    _noTenant = true;
                    return;
                }
                _noTenant = false;
                var repo = new EtlDatasourceRepository(tenantDb);
                _dataSources = repo.GetAllDataSources();
            }
            catch (Exception ex)
            {
                _statusMessage = $"Failed to load data sources: {ex.Message}";
                _statusIsError = true;
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Each Show* method clears the status so an old message is not left showing under the new
        /// dialog.
        /// </summary>
        private void ShowCreateDialog()
        {
            _showCreateDialog = true;
            _statusMessage = null;
        }

        private void ShowEditDialog(TblEtlDatasource ds)
        {
            _editDataSource = ds;
            _showEditDialog = true;
            _statusMessage = null;
        }

        private void ShowDeleteDialog(TblEtlDatasource ds)
        {
            _deleteDataSourceName = ds.DatasourceName;
            _showDeleteDialog = true;
            _statusMessage = null;
        }

        private void ShowSchemaReportDialog(TblEtlDatasource ds)
        {
            _schemaReportDataSourceName = ds.DatasourceName;
            _showSchemaReportDialog = true;
            _statusMessage = null;
        }

        /// <summary>
        /// The status is set after the reload, so it replaces any message the reload itself wrote.
        /// </summary>
        private void HandleDataSourceCreated()
        {
            LoadDataSources();
            _statusMessage = "Data source created.";
            _statusIsError = false;
        }

        private void HandleDataSourceSaved()
        {
            LoadDataSources();
            _statusMessage = "Data source updated.";
            _statusIsError = false;
        }

        private void HandleDataSourceDeleted()
        {
            LoadDataSources();
            _statusMessage = "Data source deleted.";
            _statusIsError = false;
        }

        /// <summary>
        /// Runs as a row button's EventCallback, so Blazor re-renders once the returned task
        /// finishes and the final status appears.
        /// </summary>
        private async Task TestConnection(TblEtlDatasource ds)
        {
            _statusMessage = null;
            _testingConnection = true;
            // Renders the spinner and disabled buttons before the blocking work starts.
            await InvokeAsync(StateHasChanged);

            try
            {
                var tenantDb = GetTenantDatabase();
                // With no tenant it returns silently; the finally block still lowers the testing
                // flag.
                if (tenantDb == null) return;

                var repo = new EtlDatasourceRepository(tenantDb);
                // Connection string and connector type are looked up by name from the tenant
                // database, not taken from the row object.
                var (connectionString, connectorType) = repo.GetConnectionInfo(ds.DatasourceName);

                // The connector is created and queried on a thread-pool thread so the UI is not
                // blocked while it connects.
                await Task.Run(() =>
                {
                    var connector = ValdetorTransformConnectorFactory.GetTransformConnector(connectorType, connectionString, 30);
                    // An unknown type is turned into an exception so it ends up in the catch below
                    // as a failure message.
                    if (connector == null)
                        throw new InvalidOperationException($"Unknown connector type: {connectorType}");
                    // Disposes the connector whether or not the probe query throws.
                    using (connector)
                    {
                        connector.ExecuteToDataTable("SELECT 1", 1);
                    }
                });

                _statusMessage = $"Connection to '{ds.DatasourceName}' succeeded.";
                _statusIsError = false;
            }
            catch (Exception ex)
            {
                _statusMessage = $"Connection failed: {ex.Message}";
                _statusIsError = true;
            }
            finally
            {
                _testingConnection = false;
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to each source position; the diffing algorithm
        /// relies on them staying the same between renders, so new calls need fresh numbers rather
        /// than renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            const string actionButtonClass = "tw-text-neutral-400 hover:tw-text-neutral-100 tw-p-1.5 tw-rounded hover:tw-bg-neutral-700";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-overflow-hidden tw-bg-neutral-900");

            // Header with title and add button
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-3 tw-border-b tw-border-neutral-700");
            builder.AddMarkupContent(4,
                "<div class=\"tw-flex tw-items-center tw-gap-2\"><i class=\"fas fa-link tw-text-accent tw-text-sm\"></i> " +
                "<h2 class=\"tw-text-neutral-100 tw-text-sm tw-font-semibold\">Data Sources</h2></div>");
            // The Add button appears only when a tenant is selected.
            if (!_noTenant)
            {
                builder.OpenComponent<MddButton>(5);
                builder.AddAttribute(6, "Appearance", MddButtonAppearance.Accent);
                builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create(this, ShowCreateDialog));
                builder.AddAttribute(8, "IconStart", (RenderFragment)(icon =>
                    icon.AddMarkupContent(9, "<i class=\"fas fa-plus tw-text-xs\"></i>")));
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(11, "Add Data Source")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Body
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex-1 tw-overflow-auto tw-p-4");
            // The body shows exactly one state, checked in this order: no tenant, loading, empty
            // list, then the list.
            if (_noTenant)
            {
                builder.AddMarkupContent(15,
                    "<div class=\"tw-text-center tw-py-12\"><i class=\"fas fa-folder-open tw-text-neutral-600 tw-text-3xl tw-mb-3\"></i> " +
                    "<p class=\"tw-text-neutral-400 tw-text-sm\">No tenant selected.</p> " +
                    "<p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">Select a tenant to manage data sources.</p></div>");
            }
            else if (_loading)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "tw-flex tw-justify-center tw-py-8");
                builder.OpenComponent<MddProgressRing>(18);
                builder.AddAttribute(19, "Size", 24);
                builder.AddAttribute(20, "CssClass", "tw-text-accent");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_dataSources.Count == 0)
            {
                builder.AddMarkupContent(21,
                    "<div class=\"tw-text-center tw-py-12\"><i class=\"fas fa-link tw-text-neutral-600 tw-text-3xl tw-mb-3\"></i> " +
                    "<p class=\"tw-text-neutral-400 tw-text-sm\">No data sources configured.</p> " +
                    "<p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">Add a data source to connect to your databases.</p></div>");
            }
            else
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-grid tw-gap-3");
                // foreach gives each iteration its own ds, so every button lambda below acts on
                // its own row; sequence numbers repeat for every item.
                foreach (var ds in _dataSources)
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded tw-p-4 tw-flex tw-items-start tw-gap-4");
                    builder.AddMarkupContent(26,
                        "<div class=\"tw-flex-shrink-0 tw-w-8 tw-h-8 tw-rounded tw-bg-neutral-700 tw-flex tw-items-center tw-justify-center\">" +
                        "<i class=\"fas fa-database tw-text-accent tw-text-sm\"></i></div>");

                    // Name, type and description
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "tw-flex-1 tw-min-w-0");
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "tw-text-neutral-100 tw-text-sm tw-font-medium");
                    builder.AddContent(31, ds.DatasourceName);
                    builder.CloseElement();
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "tw-text-neutral-400 tw-text-xs tw-mt-0.5");
                    builder.AddContent(35, ds.DatasourceType);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(ds.Description))
                    {
                        builder.OpenElement(36, "div");
                        builder.AddAttribute(37, "class", "tw-text-neutral-500 tw-text-xs tw-mt-1");
                        builder.AddContent(38, ds.Description);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // Action buttons
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "tw-flex tw-items-center tw-gap-1 tw-flex-shrink-0");

                    builder.OpenElement(42, "button");
                    builder.AddAttribute(43, "class", actionButtonClass);
                    builder.AddAttribute(44, "title", "Generate Schema Report");
                    // The icon-only button gets an accessible name that includes the data source
                    // name.
                    builder.AddAttribute(45, "aria-label", "Generate schema report for " + ds.DatasourceName);
                    builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowSchemaReportDialog(ds)));
                    builder.AddMarkupContent(47, "<i class=\"fas fa-project-diagram tw-text-xs\"></i>");
                    builder.CloseElement();

                    builder.OpenElement(49, "button");
                    builder.AddAttribute(50, "class", actionButtonClass);
                    builder.AddAttribute(51, "title", "Test Connection");
                    // Disabled on every row while any test is running, which keeps a second test
                    // from starting.
                    builder.AddAttribute(52, "disabled", _testingConnection);
                    builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TestConnection(ds)));
                    if (_testingConnection)
                    {
                        builder.OpenComponent<MddProgressRing>(54);
                        builder.AddAttribute(55, "Size", 12);
                        builder.AddAttribute(56, "CssClass", "tw-text-accent");
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.AddMarkupContent(57, "<i class=\"fas fa-plug tw-text-xs\"></i>");
                    }
                    builder.CloseElement();

                    builder.OpenElement(59, "button");
                    builder.AddAttribute(60, "class", actionButtonClass);
                    builder.AddAttribute(61, "title", "Edit");
                    builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditDialog(ds)));
                    builder.AddMarkupContent(63, "<i class=\"fas fa-pen tw-text-xs\"></i>");
                    builder.CloseElement();

                    builder.OpenElement(65, "button");
                    // Same as actionButtonClass except for a red hover colour marking the
                    // destructive action.
                    builder.AddAttribute(66, "class", "tw-text-neutral-400 hover:tw-text-red-400 tw-p-1.5 tw-rounded hover:tw-bg-neutral-700");
                    builder.AddAttribute(67, "title", "Delete");
                    builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDeleteDialog(ds)));
                    builder.AddMarkupContent(69, "<i class=\"fas fa-trash tw-text-xs\"></i>");
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Shown under whichever body state is active, including the no-tenant prompt.
            if (_statusMessage != null)
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "tw-mt-3 tw-text-xs " + (_statusIsError ? "tw-text-red-400" : "tw-text-green-400"));
                builder.AddContent(72, _statusMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
            // Closes the body and then the outer container, so the dialogs below are rendered as
            // its siblings.
            builder.CloseElement();

            // Dialogs
            builder.OpenComponent<MddCreateDataSourceDialog>(74);
            builder.AddAttribute(75, "IsOpen", _showCreateDialog);
            // EventCallbacks created with this as receiver trigger a re-render of this component
            // after they run, so lowering the flag is enough to hide the dialog.
            builder.AddAttribute(76, "OnClose", EventCallback.Factory.Create(this, () => _showCreateDialog = false));
            builder.AddAttribute(77, "OnCreated", EventCallback.Factory.Create(this, HandleDataSourceCreated));
            builder.CloseComponent();

            builder.OpenComponent<MddEditDataSourceDialog>(79);
            builder.AddAttribute(80, "IsOpen", _showEditDialog);
            // Null until the first edit is requested, so the closed dialog may receive a null data
            // source.
            builder.AddAttribute(81, "DataSource", _editDataSource);
            builder.AddAttribute(82, "OnClose", EventCallback.Factory.Create(this, () => _showEditDialog = false));
            builder.AddAttribute(83, "OnSaved", EventCallback.Factory.Create(this, HandleDataSourceSaved));
            builder.CloseComponent();

            builder.OpenComponent<MddDeleteDataSourceDialog>(85);
            builder.AddAttribute(86, "IsOpen", _showDeleteDialog);
            builder.AddAttribute(87, "DataSourceName", _deleteDataSourceName);
            builder.AddAttribute(88, "OnClose", EventCallback.Factory.Create(this, () => _showDeleteDialog = false));
            builder.AddAttribute(89, "OnDeleted", EventCallback.Factory.Create(this, HandleDataSourceDeleted));
            builder.CloseComponent();

            builder.OpenComponent<MddSchemaReportDialog>(91);
            builder.AddAttribute(92, "IsOpen", _showSchemaReportDialog);
            // The schema dialog gets no success callback, so closing it neither reloads the list
            // nor sets a status.
            builder.AddAttribute(93, "DataSourceName", _schemaReportDataSourceName);
            builder.AddAttribute(94, "OnClose", EventCallback.Factory.Create(this, () => _showSchemaReportDialog = false));
            builder.CloseComponent();
        }
    }
}
