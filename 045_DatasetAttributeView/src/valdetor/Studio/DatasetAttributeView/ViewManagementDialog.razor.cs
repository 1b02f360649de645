/*
 * Backs a dialog that adds, edits or deletes a saved column view for a dataset. After the first
 * render, SetData fixes the view type and builds the selectable columns from the case view's case
 * and event tables. It maps each column to a CLR type so display formats can be offered, then
 * seeds the display settings either from the selected view's JSON or from default identifying
 * columns. Saving validates the name and columns, writes a TblDatasetAttributeView through the
 * database service, publishes a session-bus event, shows a toast and closes through OnCloseDialog.
 * SaveDisabled recomputes the save button state whenever settings or saving status change.
 */
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Super.Components.Status;
using valdetor.Super.Components.Toast;
using valdetor.Types.Formatters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Text.Json;
using System.Threading.Tasks;
using EventCallback = Microsoft.AspNetCore.Components.EventCallback;

namespace valdetor.Studio.DatasetAttributeView
{
    public partial class ViewManagementDialog : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Each injected service is used through a null-conditional call, so when one is null its
        /// logging, toasts, database writes or events are skipped without error.
        /// </summary>
        [Inject] public MessageService MessageService { get; set; }
        [Inject] public ILogger<ViewManagementDialog> Logger { get; set; }
        [Inject] public ValdetorDbService DbService { get; set; }
        [Inject] public ISessionBus SessionBus { get; set; }
        [Parameter] public EventCallback OnCloseDialog { get; set; }
        [Parameter] public SuperCaseView CaseView { get; set; }
        [Parameter] public Guid DatasetId { get; set; }
        [Parameter] public Guid UserId { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public EDataViewType? DataViewType { get; set; }
        [Parameter] public ViewManageMode? ManageMode { get; set; }
        /// <summary>
        /// Keyed by view name; the key is used both for the duplicate-name check and to find the
        /// view picked in HandleOnViewChange.
        /// </summary>
        [Parameter] public Dictionary<string,TblDatasetAttributeView> ViewList { get; set; }
        [Parameter] public TblDatasetAttributeView SelectedView { get; set; }
        /// <summary>
        /// Working copy of the column settings, filled by SetData or replaced wholesale by
        /// HandleOnDisplaySettingsChanged, and serialised to JSON on save.
        /// </summary>
        public DatasetAttributeViewSettings DisplaySettings { get; set; }
        private string ViewName { get; set; }
        private string ViewDescription { get; set; }
        private EDataViewType ViewType { get; set; }
        public string[] ColumnNames { get; private set; }
        public List<EDataViewType> ValidDataViewTypes { get; private set; }
        public List<string> ValidColumnNames { get; private set; }
        public bool DialogVisible { get; set; }
        /// <summary>
        /// Filled as a side effect of SetValidColumnNames and read by SetColumnMap, so the two must
        /// run in that order.
        /// </summary>
        public List<SuperColumn> ValidColumns { get; private set; }
        /// <summary>
        /// Maps column name to CLR type; the type is null when the column's data type is unknown,
        /// which leaves that column with no formats.
        /// </summary>
        public Dictionary<string, Type> ColumnMap { get; private set; }
        private bool IsSaving { get; set; }
        private bool IsSaveDisabled { get; set; }
        private bool ShowDeleteConfirmation { get; set; }
        private List<string> DefaultColumns { get; set; }
        private bool EditMode { get; set; }
        public bool LoadingView { get; private set; }

        /// <summary>
        /// Save starts disabled and LoadingView starts true because real data only arrives after
        /// the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            DialogVisible = true;
            IsSaving = false;
            IsSaveDisabled = true;
            ShowDeleteConfirmation = false;
            LoadingView = true;
        }

        /// <summary>
        /// Loading is deferred to the first render, so the dialog first shows its loading state;
        /// later renders do not reload.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if(firstRender) 
            {
                await SetData();
            }
        }

        /// <summary>
        /// Runs on first render and again on every view switch, so each step must tolerate state
        /// left from an earlier run.
        /// </summary>
        private async Task SetData()
        {
            if (DataViewType != null)
            {
                ViewType = DataViewType.Value;
            }
            else
            {
                // With no requested type, both case and event columns are offered.
                ViewType = EDataViewType.CaseEvent;
            }

            // Edit mode without a selected view falls back to Add, so a new view is created rather
            // than updating nothing.
            if(ManageMode == null || SelectedView == null)
            {
                ManageMode = ViewManageMode.Add;
            }

            // ViewType must be set before these calls, and SetValidColumnNames must precede
            // SetColumnMap because it fills ValidColumns.
            ValidColumnNames = SetValidColumnNames();
            ColumnMap = SetColumnMap();
            SetDefaultColumns();

            if (SelectedView != null)
            {
                if (ManageMode == ViewManageMode.Edit)
                {
                    // In Edit mode the stored JSON becomes the working settings; if it
                    // deserialises to null, DisplaySettings keeps whatever it held before.
                    var viewSettings = JsonSerializer.Deserialize<DatasetAttributeViewSettings>(SelectedView.ViewSettings);

                    if (viewSettings != null)
                    {
                        DisplaySettings = viewSettings;
                        ViewName = SelectedView.DataViewName;
                        ViewDescription = SelectedView.Description;
                    }
                }
            }

            // Defaults are added only when no settings exist yet, so a rerun after a view switch
            // in Add mode keeps the current settings.
            if (DisplaySettings == null)
            {
                if(ManageMode == ViewManageMode.Add)
                {
                    DisplaySettings = new DatasetAttributeViewSettings();
                    AddDefaultColumns();
                }
            }

            await SaveDisabled();

            LoadingView = false;

            // The one-millisecond delay yields before the re-render request, and InvokeAsync runs
            // StateHasChanged on the renderer's context.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sort order puts non-derived columns first (false sorts before true), then
        /// non-calculated, then by display name; for example, a derived A, a plain B and a
        /// calculated C come out as B, C, A.
        /// </summary>
        private List<string> SetValidColumnNames()
        {
            var validColumns = new List<SuperColumn>();

            // Hidden columns are excluded; without a CaseView the result is empty and ValidColumns
            // keeps its previous value.
            if (CaseView != null)
            {
                var caseColumns = CaseView.CaseTable.ColumnList.Where(c => c.Hidden == false);
                var eventColumns = CaseView.Log.EventTable.ColumnList.Where(c => c.Hidden == false);

                switch (ViewType)
                {
                    case EDataViewType.Case:
                        validColumns.AddRange(caseColumns);
                        break;

                    case EDataViewType.Event:
                        validColumns.AddRange(eventColumns);
                        break;

                    case EDataViewType.CaseEvent:
                    // Any type other than Case or Event shares the CaseEvent branch, listing case
                    // columns before event columns ahead of sorting.
                    default:
                        validColumns.AddRange(caseColumns.Concat(eventColumns));
                        break;
                }
               
                ValidColumns = validColumns.OrderBy(c => c.IsDerived).ThenBy(c => c.IsCalculated).ThenBy(c => c.DisplayName).ToList();

                return ValidColumns.Select(c => c.ColumnName).ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// Columns with an empty name are left out; a name appearing twice, such as in both the
        /// case and event tables, makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, Type> SetColumnMap()
        {
            var map = new Dictionary<string, Type>();

            if (ValidColumns != null)
            {
                foreach (var column in ValidColumns)
                {
                    if(string.IsNullOrEmpty(column.ColumnName) == false )
                    {
                        map.Add(column.ColumnName, GetColumnType(column));
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Returns an empty list when the name is empty, the map is not built, the name is absent
        /// or its type is null.
        /// </summary>
        private List<DisplayFormat> GetValidFormats(string columnName)
        {
            if(string.IsNullOrEmpty(columnName) == false && ColumnMap != null)
            {
                var type = ColumnMap.GetValueOrDefault(columnName);

                if(type != null)
                {
                    return DisplayFormatterFactory.GetValidFormats(type);
                }
            }

            return new List<DisplayFormat>();
        }

        /// <summary>
        /// Builds the identifying columns a new view starts with; Event adds up to four and
        /// CaseEvent up to five, because empty names are skipped.
        /// </summary>
        private void SetDefaultColumns()
        {
            DefaultColumns = new List<string>();

            if (CaseView != null)
            {
                var caseTable = CaseView.CaseTable;
                var eventTable = CaseView.Log.EventTable;

                switch (ViewType)
                {
                    case EDataViewType.Case:
                        AddDefaultColumn(caseTable.CaseIdColumnName);
                        break;

                    case EDataViewType.Event:
                        AddDefaultColumn(eventTable.ActivityColumnName);
                        AddDefaultColumn(eventTable.TimeColumnName);
                        AddDefaultColumn(eventTable.StartTimeColumnName);
                        AddDefaultColumn(eventTable.ResourceColumnName);
                        break;

                    case EDataViewType.CaseEvent:
                    default:
                        AddDefaultColumn(caseTable.CaseIdColumnName);
                        AddDefaultColumn(eventTable.ActivityColumnName);
                        AddDefaultColumn(eventTable.TimeColumnName);
                        AddDefaultColumn(eventTable.StartTimeColumnName);
                        AddDefaultColumn(eventTable.ResourceColumnName);
                        break;
                }                
            }                
        }

        private void AddDefaultColumn(string columnName)
        {
            if(DefaultColumns != null && string.IsNullOrEmpty(columnName) == false)
            {
                DefaultColumns.Add(columnName);
            }
        }

        /// <summary>
        /// Appends one formatter per default column in DefaultColumns order; does nothing until
        /// both lists exist.
        /// </summary>
        private void AddDefaultColumns()
        {
            if(DefaultColumns != null && DisplaySettings != null)
            {
                foreach(var columnName in DefaultColumns)
                {
                    DisplaySettings.DataColumnSettings.Add(CreateFormatter(columnName));
                }
            }
        }
        /// <summary>
        /// A null name becomes an empty column name, and the display name is the name title-cased
        /// with a space separator; Format is the first valid format, or the default when none
        /// apply.
        /// </summary>
        private SuperDataTableColumnFormatter CreateFormatter(string name)
        {
            return new SuperDataTableColumnFormatter
            {
                ColumnName = name ?? "",
                DisplayName = (name ?? "").ToTitleCases(" "),
                Format = GetValidFormats(name).FirstOrDefault(),
            };
        }

        /// <summary>
        /// Validation runs before any write; on errors the saving state is cleared and all messages
        /// are shown together.
        /// </summary>
        private async Task SaveDataView()
        {
            var errorMessages = ValidateDatasetView();
            
            if(errorMessages.Any() == false)
            {
                try
                {
                    // Marks the dialog as saving so SaveDisabled disables the button for the
                    // length of the write.
                    await SavingStatus(true);

                    if (ManageMode == ViewManageMode.Edit)
                    {
                        UpdateDataView();
                    }
                    else
                    {
                        CreateDataView();
                    }                    
                    
                    MessageService?.OnShowToast.Invoke(new ToastMessage { Content = "Column Option Saved!", Type = EToastType.Success, Timeout = 3000 });

                    await CloseDialog();
                }
                catch(Exception ex)
                {
                    // Clearing the saving state re-enables the button so the user can retry after
                    // the error is shown.
                    await SavingStatus(false);
                    HandleException(ex);
                }
            }
            else
            {
                await SavingStatus(false);
                MessageService?.ShowErrors(errorMessages);
            }
        }

        /// <summary>
        /// Skipped silently when ViewName is null; validation already rejects an empty name before
        /// this point.
        /// </summary>
        private void CreateDataView()
        {
            if (ViewName != null)
            {
                var newView = new TblDatasetAttributeView
                {
                    DatasetAttributeViewId = Guid.NewGuid(),
                    DataViewName = ViewName,
                    ViewType = (int)ViewType,
                    Description = ViewDescription,
                    DatasetId = DatasetId,
                    ViewSettings = GetViewSettings(),
                    CreatedBy = UserId,
                    ModifiedBy = UserId,
                };

                DbService?.Database.DatasetAttributeViews.Add(newView);

                // The event is published after the Add call and carries the newly generated id and
                // the integer view type.
                SessionBus?.Publish(new DatasetViewAddedEvent
                {
                    DatasetViewId = newView.DatasetAttributeViewId,
                    ViewType = newView.ViewType
                });
            }
        }

        /// <summary>
        /// Applies the edits to the selected entity in place and, if Update throws, restores the
        /// four changed fields before rethrowing to SaveDataView.
        /// </summary>
        private void UpdateDataView()
        {
            if(SelectedView != null && string.IsNullOrEmpty(ViewName) == false )
            {
                // Snapshot of the values before the edit, used for rollback and for the event
                // below.
                var currentViewName = SelectedView.DataViewName;

                var currentDescription = SelectedView.Description;
                var currentModifiedBy = SelectedView.ModifiedBy;
                var currentViewSettings = SelectedView.ViewSettings;

                try
                {
                    SelectedView.DataViewName = ViewName;
                    SelectedView.Description = ViewDescription;
                    SelectedView.ModifiedBy = UserId;
                    SelectedView.ViewSettings = GetViewSettings();

                    DbService?.Database.DatasetAttributeViews.Update(SelectedView);
                }
                catch
                {
                    SelectedView.DataViewName = currentViewName;
                    SelectedView.Description = currentDescription;
                    SelectedView.ModifiedBy = currentModifiedBy;
                    SelectedView.ViewSettings = currentViewSettings;
                    throw;
                }

                // The event carries the name from before the edit together with the unchanged id
                // and type.
                SessionBus?.Publish(new DatasetViewEditedEvent
                {
                    DatasetViewName = currentViewName,
                    DatasetViewId = SelectedView.DatasetAttributeViewId,
                    ViewType = SelectedView.ViewType
                });
            }
        }

        /// <summary>
        /// Name and type are read before the delete for use in the event; on failure the error is
        /// logged and shown and the dialog stays open.
        /// </summary>
        private async Task DeleteDataView()
        {
            try
            {
                if(SelectedView != null)
                {
                    var dataViewName = SelectedView.DataViewName;
                    var dataViewType = SelectedView.ViewType;

                    DbService?.Database.DatasetAttributeViews.Delete(SelectedView.DatasetAttributeViewId);

                    SessionBus?.Publish(new DatasetViewDeletedEvent
                    {
                        DatasetViewName = dataViewName,
                        ViewType = dataViewType
                    });

                    MessageService?.OnShowToast.Invoke(new ToastMessage { Content = "Column Option Deleted!", Type = EToastType.Success, Timeout = 3000 });
                    await CloseDialog();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// ColumnNames is rebuilt from the column settings when it is empty or in Edit mode; in Add
        /// mode a non-empty list is kept. For example, settings with columns X and Y and no
        /// ColumnNames serialise with ColumnNames ["X","Y"]. Returns an empty string when there are
        /// no settings.
        /// </summary>
        private string GetViewSettings()
        {
            if(DisplaySettings != null)
            {
                if(DisplaySettings.ColumnNames == null || DisplaySettings.ColumnNames.Any() == false || ManageMode == ViewManageMode.Edit)
                {
                    DisplaySettings.ColumnNames = DisplaySettings.DataColumnSettings.Select(s => s.ColumnName).ToList();
                }

                return JsonSerializer.Serialize(DisplaySettings);
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects every failure so all messages can be shown at once; an empty list means the
        /// view may be saved.
        /// </summary>
        private List<string> ValidateDatasetView()
        {
            var validationMessages = new List<string>();

            if(string.IsNullOrEmpty(ViewName))
            {
                validationMessages.Add("Name is Required");
            }

            // In Add mode, or when no view is selected, any existing key counts as a clash. In
            // Edit mode a clash only counts when the key belongs to a different view id, so
            // keeping a view's own name passes.
            if(string.IsNullOrEmpty(ViewName) == false && ViewList != null
                && ViewList.TryGetValue(ViewName, out var view) 
                && (ManageMode == ViewManageMode.Add || SelectedView == null || view.DatasetAttributeViewId != SelectedView.DatasetAttributeViewId))
            {
                validationMessages.Add("Name already exists.");
            }

            if(DisplaySettings != null)
            {
                var columnSettings = DisplaySettings.DataColumnSettings;

                // Stops at the first duplicate found, so at most one column message is added;
                // columns A, B, A give "Column: A has a duplicate.".
                foreach (var column in columnSettings) 
                {
                    if(columnSettings.Count(c => c.ColumnName == column.ColumnName) > 1)
                    {
                        validationMessages.Add($"Column: {column.ColumnName} has a duplicate.");
                        break;
                    }
                }
            }

            return validationMessages;
        }

        /// <summary>
        /// A null argument is ignored; otherwise the settings are replaced and the save button
        /// state recomputed.
        /// </summary>
        private async Task HandleOnDisplaySettingsChanged(DatasetAttributeViewSettings newSettings)
        {
            try
            {
                if(newSettings != null)
                {
                    DisplaySettings = newSettings;

                    await SaveDisabled();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Declared async void, so exceptions must be caught here; a value that is not a key in
        /// ViewList is ignored. ManageMode is left unchanged, so an Edit dialog loads the chosen
        /// view's saved settings.
        /// </summary>
        private async void HandleOnViewChange(ChangeEventArgs args)
        {
            try
            {                
                if (args != null && ViewList != null)
                {
                    if (ViewList.TryGetValue($"{args.Value}", out var newView))
                    {
                        // The loading state is rendered before SelectedView changes and SetData
                        // reruns.
                        LoadingView = true;

                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);

                        SelectedView = newView;

                        await SetData();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Hides the dialog and any delete confirmation before notifying the parent.
        /// </summary>
        private async Task CloseDialog()
        {
            DialogVisible = false;
            ShowDeleteConfirmation = false;
            await OnCloseDialog.InvokeAsync();
        }

        private void HandleException(Exception ex)
        {
            // GetCurrentMethod here returns HandleException itself, so the message names this
            // class and this method.
            Logger?.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService?.ShowError(ex);
        }

        /// <summary>
        /// Returns null for a null column, TypeEnum.Unknown or any unlisted type.
        /// </summary>
        private Type? GetColumnType(SuperColumn? superColumn)
        {
            if(superColumn != null)
            {
                return superColumn.DataType switch
                {
                    TypeEnum.String => typeof(string),
                    TypeEnum.Int32 => typeof(int),
                    TypeEnum.DateTime => typeof(System.DateTime),
                    TypeEnum.Boolean => typeof(bool),
                    TypeEnum.Single => typeof(System.Single),
                    TypeEnum.Int64 => typeof(long),
                    TypeEnum.Double => typeof(double),
                    TypeEnum.Guid => typeof(System.Guid),
                    TypeEnum.TimeSpan => typeof(System.TimeSpan),
                    TypeEnum.Unknown => null,
                    _ => null,
                };
            }

            return null;
        }

        /// <summary>
        /// Sets the saving flag and immediately recomputes the button state.
        /// </summary>
        private async Task SavingStatus(bool saving)
        {
            IsSaving = saving;
            await SaveDisabled();
        }

        /// <summary>
        /// Save is disabled while saving or while any column setting has an empty name; with no
        /// settings nothing changes, so the initial disabled state holds.
        /// </summary>
        private async Task SaveDisabled()
        {
            if(DisplaySettings != null)
            {
                var noColumnName = DisplaySettings.DataColumnSettings.Any(d => string.IsNullOrEmpty(d.ColumnName));

                if(IsSaving || noColumnName)
                {
                    IsSaveDisabled = true;
                }
                else
                {
                    IsSaveDisabled = false;
                }

                await Task.Delay(1);
                await InvokeAsync(this.StateHasChanged);
            }
        }
    }
}
