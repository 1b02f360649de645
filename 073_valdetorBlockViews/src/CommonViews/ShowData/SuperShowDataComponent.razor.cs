/*
 * Hosts either a case grid or an activity (event) grid for one case view, and opens a detail
 * dialog for a row the user selects. Grid callbacks drive everything: a selection goes through
 * HandleGridSelection to HandleShowData, which stores the row and sets ShowCaseData so the next
 * render adds the dialog; exported bytes are downloaded as a CSV; the grids' view-switch callbacks
 * flip the private _showActivities flag that picks which grid renders. The ShowActivities
 * parameter is applied only after the first render. HandleSelection builds a
 * SuperShowDataContextMenu fragment and publishes it on the session bus, and that menu's "show
 * data" action calls back into HandleShowData. The whole tree is wrapped in
 * ValdetorComponentErrorHandler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ErrorHandling;
using valdetor.Studio.ExportData;
using valdetor.Studio.ShowDataGrid;
using valdetor.Studio.ShowDataGrid.SuperCase;
using valdetor.Studio.ShowDataGrid.SuperEvent;
using valdetor.Super.Components.Dialog;

namespace valdetor.BlockViews.CommonViews.ShowData
{
    public class SuperShowDataComponent : ComponentBase
    {
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public bool ShowActivities { get; set; }

        /// <summary>
        /// Decides which grid renders. It is seeded from ShowActivities once, after the first
        /// render, and afterwards changed only by the grids' callbacks, so later changes to the
        /// ShowActivities parameter are not picked up.
        /// </summary>
        private bool _showActivities { get; set; }

        [Parameter]
        public Guid InvestigationId { get; set; }

        [Parameter]
        public Guid DatasetId { get; set; }

        [Parameter]
        public Guid UserId { get; set; }

        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        [Inject]
        private ILogger<SuperShowDataComponent> Log { get; set; }

        [Inject]
        private MessageService MessageService { get; set; }

        [Inject]
        public ExportDataService ExportDataService { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Row shown in the detail dialog. It is set together with ShowCaseData and cleared when
        /// the dialog closes.
        /// </summary>
        private SuperCaseRow SelectedCaseRow { get; set; }

        public bool ShowCaseData { get; private set; }

        private string ToggleClass { get; set; }

        /// <summary>
        /// Assigned by the reference capture in the case-grid branch of the render tree, so only a
        /// rendered case grid sets it.
        /// </summary>
        public SuperCaseGrid CaseGrid { get; set; }

        private string SearchText { get; set; }

        public bool ShowAddDataViewDialog { get; private set; }

        public EDataViewType SelectedView { get; private set; }

        /// <summary>
        /// Unique per instance, so several of these components on one page get distinct element
        /// ids.
        /// </summary>
        public string ContainerId { get; private set; }

        protected override void OnInitialized()
        {
            ContainerId = $"showdata-container-{Guid.NewGuid()}";
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // _showActivities starts false, so the first render always shows the case grid. A true
            // ShowActivities switches to the activity grid on the following render.
            if (firstRender)
            {
                await SetShowCaseOrActivities(ShowActivities);
            }
        }

        /// <summary>
        /// With a value, sets the mode to it. With null, toggles: for example, null while
        /// _showActivities is true makes it false.
        /// </summary>
        private async Task SetShowCaseOrActivities(bool? initialState = null)
        {
            if (initialState.HasValue)
            {
                _showActivities = initialState.Value;
            }
            else
            {
                _showActivities = !_showActivities;
            }

            // Yields asynchronously first. InvokeAsync then runs StateHasChanged on the renderer's
            // synchronization context.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Shared OnDataSelected handler for both grids.
        /// </summary>
        private async Task HandleGridSelection(SuperGridSelectionResult selectionResult)
        {
            await HandleShowData(selectionResult);
        }

        /// <summary>
        /// A null selection is logged and ignored. Otherwise the menu is not rendered here but
        /// handed to whatever renders OpenContextMenu events.
        /// </summary>
        private async Task HandleSelection(SuperGridSelectionResult selectionResult)
        {
            if (selectionResult == null)
            {
                Log?.LogError("Selection is null ValdetorOverviewGrid -> HandleSelection ");

                return;
            }

            // The fragment captures selectionResult and CaseView as they are now. The menu renders
            // with these values whenever the fragment is built.
            RenderFragment component = (builder) =>
            {
                builder.OpenComponent(0, typeof(SuperShowDataContextMenu));
                builder.AddAttribute(1, "CaseView", CaseView);
                builder.AddAttribute(2, "Notebook", Notebook);
                // Routes the menu's show-data action back into this component, so the detail
                // dialog opens here rather than in the menu.
                builder.AddAttribute(3, "OnShowData", EventCallback.Factory.Create<SuperGridSelectionResult>(this, (SuperGridSelectionResult x) =>
                {
                    return HandleShowData(x);
                }));
                // Column is read without a null check; only the selection result itself was
                // checked above.
                builder.AddAttribute(4, "AttributeName", selectionResult.Column.ColumnName);
                builder.AddAttribute(5, "SelectionResult", selectionResult);
                builder.CloseComponent();
            };

            // sends off an event to display it in the standard UI location
            SessionBus?.Publish(new OpenContextMenu { Component = component, MouseEvent = selectionResult.MouseArgs, ElementWidth = selectionResult.CellSize });
        }

        /// <summary>
        /// Results without a case row, or null results, are ignored and the dialog stays closed.
        /// </summary>
        private async Task HandleShowData(SuperGridSelectionResult selectionResult)
        {
            if (selectionResult?.CaseRow != null)
            {
                SelectedCaseRow = selectionResult.CaseRow;
                ShowCaseData = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Used as the dialog's OnCloseDialog. The EventCallback is bound to this component, so it
        /// re-renders afterwards and drops the dialog from the tree.
        /// </summary>
        public void HandleCloseDialog()
        {
            ShowCaseData = false;
            SelectedCaseRow = null;
        }

        public void HandleExportException(Exception ex)
        {
            MessageService?.ShowError("Error exporting data.", ex);
        }

        /// <summary>
        /// Each export gets a fresh file name, for example "Export-" plus a new GUID plus ".csv". A
        /// missing service or null data shows an error instead. Exceptions thrown by the download
        /// are caught and shown as an error message.
        /// </summary>
        private async Task HandleExport(byte[] data)
        {
            try
            {
                var uniqueId = Guid.NewGuid();
                var fileName = $"Export-{uniqueId}.csv";

                if (ExportDataService != null && data != null)
                {
                    await ExportDataService.Download(data, fileName, null);
                }
                else
                {
                    MessageService?.ShowError("Unable to export data.", null);
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError("Error downloading data.", ex);
            }
        }

        /// <summary>
        /// The activity grid passes Event and the case grid passes Case, recording which view the
        /// add request came from.
        /// </summary>
        private void HandleAddDataView(EDataViewType dataViewType)
        {
            SelectedView = dataViewType;
            ShowAddDataViewDialog = true;
        }

        public string GetContainerId()
        {
            return ContainerId;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorComponentErrorHandler>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "tw-flex tw-flex-col tw-h-full tw-overflow-hidden");
                content.OpenElement(4, "div");
                content.AddAttribute(5, "id", ContainerId);
                content.AddAttribute(6, "class", "tw-py-2 tw-w-full tw-max-w-screen-4xl tw-mx-auto tw-h-full tw-flex-1 tw-items-center tw-justify-center tw-overflow-hidden");

                // Only one grid is in the tree at a time, so switching views disposes one grid and
                // creates the other.
                if (_showActivities)
                {
                    content.OpenComponent<SuperEventGrid>(7);
                    content.AddComponentParameter(8, "DatasetId", DatasetId);
                    content.AddComponentParameter(9, "UserId", UserId);
                    content.AddComponentParameter(10, "CaseView", CaseView);
                    content.AddComponentParameter(11, "EnableFooter", true);
                    content.AddComponentParameter(12, "OnDataSelected", EventCallback.Factory.Create<SuperGridSelectionResult>(this, HandleGridSelection));
                    content.AddComponentParameter(13, "OnExport", EventCallback.Factory.Create<byte[]>(this, HandleExport));
                    content.AddComponentParameter(14, "OnShowAddDataView", EventCallback.Factory.Create(this, () => HandleAddDataView(EDataViewType.Event)));
                    // These lambdas only flip the flag. Binding the EventCallback to this
                    // component triggers the re-render that swaps the grid.
                    content.AddComponentParameter(15, "OnViewCases", EventCallback.Factory.Create(this, () => { _showActivities = false; }));
                    content.CloseComponent();
                }
                else
                {
                    content.OpenComponent<SuperCaseGrid>(16);
                    content.AddComponentParameter(17, "DatasetId", DatasetId);
                    content.AddComponentParameter(18, "UserId", UserId);
                    content.AddComponentParameter(19, "CaseView", CaseView);
                    content.AddComponentParameter(20, "EnableFooter", true);
                    content.AddComponentParameter(21, "OnDataSelected", EventCallback.Factory.Create<SuperGridSelectionResult>(this, HandleGridSelection));
                    content.AddComponentParameter(22, "OnExport", EventCallback.Factory.Create<byte[]>(this, HandleExport));
                    content.AddComponentParameter(23, "OnShowAddDataView", EventCallback.Factory.Create(this, () => HandleAddDataView(EDataViewType.Case)));
                    content.AddComponentParameter(24, "OnViewActivities", EventCallback.Factory.Create(this, () => { _showActivities = true; }));
                    // Refreshes CaseGrid each time the case-grid branch renders.
                    content.AddComponentReferenceCapture(25, value => CaseGrid = (SuperCaseGrid)value);
                    content.CloseComponent();
                }

                content.CloseElement();
                content.CloseElement();

                // The dialog exists in the tree only while ShowCaseData is true, so closing it
                // removes it entirely instead of hiding it.
                if (ShowCaseData)
                {
                    content.OpenComponent<SuperDialog>(26);
                    content.AddComponentParameter(27, "Width", "95%");
                    content.AddComponentParameter(28, "Height", "95%");
                    content.AddComponentParameter(29, "IsDialogShown", ShowCaseData);
                    content.AddComponentParameter(30, "OnCloseDialog", EventCallback.Factory.Create(this, HandleCloseDialog));
                    content.AddAttribute(31, "Body", (RenderFragment)(body =>
                    {
                        // Guards against an empty body if the row was cleared while the dialog is
                        // still shown.
                        if (SelectedCaseRow != null)
                        {
                            body.OpenElement(32, "div");
                            body.AddAttribute(33, "class", "tw-overflow-hidden tw-h-full");
                            body.OpenComponent<CommonCaseDataDisplay>(34);
                            body.AddComponentParameter(35, "CaseRow", SelectedCaseRow);
                            body.AddComponentParameter(36, "CaseView", CaseView);
                            // DatasetId and InvestigationId are passed as nullable Guid values.
                            body.AddComponentParameter(37, "DatasetId", (Guid?)DatasetId);
                            body.AddComponentParameter(38, "UserId", UserId);
                            body.AddComponentParameter(39, "InvestigationId", (Guid?)InvestigationId);
                            body.CloseComponent();
                            body.CloseElement();
                        }
                    }));
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
