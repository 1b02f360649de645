/*
 * Lets a user build the ordered list of column formatters for a dataset attribute view: add blank
 * rows, add every unused column, remove rows, reset to the default columns and reorder by drag and
 * drop. Each change edits ColumnList and ends in UpdateColumnNames, which recomputes
 * SelectedColumnNames and clears the loading flag. UpdateDisplaySettings then copies the list into
 * DisplaySettings and raises DisplaySettingsChanged. Drag reorders arrive as SortableJSEvent
 * messages on the session bus and are matched to this instance by ContainerId. The bus
 * subscription made at initialization is released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Super.Components.Status;
using valdetor.Types.Formatters;

namespace valdetor.Studio.DatasetAttributeView.ColumnFormat
{
    public partial class ColumnFormatComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Keys are the column names that can be chosen, and the mapped type selects which display
        /// formats GetValidFormats offers for a column.
        /// </summary>
        [Parameter]
        public Dictionary<string, Type> ColumnMap { get; set; }

        [Parameter]
        public EventCallback<Dictionary<string, Type>> ColumnMapChanged { get; set; }

        [Parameter]
        public DatasetAttributeViewSettings DisplaySettings { get; set; }

        [Parameter]
        public EventCallback<DatasetAttributeViewSettings> DisplaySettingsChanged { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// Entries whose names are in this list survive ResetColumns and stay ahead of the
        /// reordered entries after a drag.
        /// </summary>
        [Parameter]
        public List<string> DefaultColumnNames { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required DragReorderService ReorderService { get; set; }

        /// <summary>
        /// Set to a new Guid string once per instance, so sortable events from other lists on the
        /// page fail the ListId check and are ignored.
        /// </summary>
        private string ContainerId { get; set; }

        public List<Guid> SubscriptionIds { get; private set; }

        /// <summary>
        /// Working list of formatters; SelectedColumnNames mirrors its names in order and is only
        /// refreshed by UpdateColumnNames.
        /// </summary>
        private List<ColumnFormatId> ColumnList { get; set; }

        public bool ColumnListInitialized { get; private set; }

        private List<string> SelectedColumnNames { get; set; }

        public bool SelectionReload { get; private set; } = false;

        /// <summary>
        /// Starts true and is set back to false only in UpdateColumnNames, at the end of every list
        /// change.
        /// </summary>
        private bool ListIsLoading { get; set; } = true;

        #region Blazor

        /// <summary>
        /// Null parameters are replaced with empty objects so later code can use them without
        /// checks, and the bus subscription is created before the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            if (DefaultColumnNames == null)
            {
                DefaultColumnNames = new List<string>();
            }
            ColumnList = new List<ColumnFormatId>();
            SelectedColumnNames = new List<string>();
            if (DisplaySettings == null)
            {
                DisplaySettings = new DatasetAttributeViewSettings();
            }
            else
            {
                // Seeds ColumnList from settings that came in, so SelectedColumnNames already
                // holds their names on the first render.
                ResetColumnList(DisplaySettings.DataColumnSettings);
            }
            if (string.IsNullOrEmpty(ContainerId))
            {
                ContainerId = $"{Guid.NewGuid()}";
            }
            SubscriptionIds = new List<Guid>()
            {
                SessionBus.Subscribe<SortableJSEvent>(async x => await HandleReorderActivities(x))
            };
        }

        /// <summary>
        /// Registers the container with the reorder service only on the first render, never on
        /// later renders.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await ReorderService.Create(ContainerId);
            }
        }

        private async Task HandleReorderActivities(SortableJSEvent args)
        {
            try
            {
                // ListData carries the row ids in their new order; ids that do not parse as Guid
                // or match no entry are dropped, so ["x", g1, g2] yields the entries for g1 and g2
                // if both exist.
                if (ContainerId == args.ListId)
                {
                    var ids = args.ListData;
                    List<ColumnFormatId> reOrdered = new List<ColumnFormatId>();
                    foreach (var id in ids)
                    {
                        Guid parsedId;
                        if (Guid.TryParse(id, out parsedId))
                        {
                            var overId = ColumnList.FirstOrDefault(c => c.Id == parsedId);
                            if (overId != null)
                            {
                                reOrdered.Add(overId);
                            }
                        }
                    }
                    // The rebuilt list keeps current default-column entries first and appends the
                    // reordered entries after them.
                    await UpdateColumnList(reOrdered);
                    UpdateDisplaySettings();
                }
            }
            catch (Exception ex)
            {
                await OnException.InvokeAsync(ex);
            }
        }
        
        /// <summary>
        /// The new formatter has no column name, and the Add path always accepts empty names, so
        /// several blank rows can exist at once.
        /// </summary>
        private void AddNewColumn()
        {
            UpdateColumnList(new ColumnFormatId(new SuperDataTableColumnFormatter()), ColumnListOperation.Add);
            UpdateDisplaySettings();
        }

        private void ResetColumns()
        {
            // Keeps only settings whose ColumnName is in DefaultColumnNames, in their current
            // order.
            var columnList = DisplaySettings.DataColumnSettings.Where(s => DefaultColumnNames.Contains(s.ColumnName)).ToList();
            ResetColumnList(columnList);
            UpdateDisplaySettings();
        }

        private void AddAllColumns()
        {
            var columnNames = ColumnMap.Keys.ToList();
            // Blank rows are dropped first; each unselected key that CaseView.Log resolves is then
            // added, and the Add path skips names already present.
            ColumnList.RemoveAll(c => string.IsNullOrEmpty(c.Formatter.ColumnName));
            foreach (var name in columnNames.Except(SelectedColumnNames))
            {
                var column = CaseView.Log.GetColumn(name ?? "");
                if (column != null)
                {
                    UpdateColumnList(column, ColumnListOperation.Add);
                }
            }
            UpdateDisplaySettings();
        }

        /// <summary>
        /// True when the settings count equals the number of map entries or no unused names remain;
        /// for keys [A,B] with A selected, GetColumnNames returns [B] and this returns false.
        /// </summary>
        private bool DisableAddSettings()
        {
            if (DisplaySettings.DataColumnSettings.Count == ColumnMap.Count)
            {
                return true;
            }
            var columnNames = GetColumnNames();
            if (columnNames != null && columnNames.Any())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns ColumnMap keys minus selected names, but current is kept so a row can still show
        /// its own name; keys [A,B,C] with [A,B] selected and current B give [B,C].
        /// </summary>
        private List<string> GetColumnNames(string current = null)
        {
            var names = ColumnMap.Keys.ToList();
            if (names.Any())
            {
                List<string> exclude = new List<string>();
                if (!string.IsNullOrEmpty(current))
                {
                    exclude.Add(current);
                }
                foreach (var name in SelectedColumnNames.Except(exclude))
                {
                    if (names.Contains(name))
                    {
                        names.Remove(name);
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Fills the formatter from the chosen value: the log column's name and title-cased display
        /// name when found, else the value's text for both, plus the first valid format.
        /// </summary>
        private void HandleInitialSettingChange(SuperDataTableColumnFormatter formatter, object columnValue)
        {
            try
            {
                if (formatter != null && columnValue != null)
                {
                    var column = CaseView.Log.GetColumn($"{columnValue}");
                    if (column != null)
                    {
                        formatter.ColumnName = column.ColumnName ?? "";
                        formatter.DisplayName = (column.DisplayName ?? "").ToTitleCases(" ");
                        formatter.Format = GetValidFormats(formatter.ColumnName).FirstOrDefault();
                    }
                    else
                    {
                        formatter.ColumnName = $"{columnValue}";
                        formatter.DisplayName = $"{columnValue}".ToTitleCases(" ");
                        formatter.Format = GetValidFormats(formatter.ColumnName).FirstOrDefault();
                    }
                }
                // Raised even when formatter or value is null, so the parent always receives the
                // current list.
                UpdateDisplaySettings();
            }
            catch (Exception ex)
            {
                OnException.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// Empty names and names absent from ColumnMap give an empty list, so FirstOrDefault
        /// callers then receive the default DisplayFormat.
        /// </summary>
        private List<DisplayFormat> GetValidFormats(string columnName)
        {
            if (!string.IsNullOrEmpty(columnName))
            {
                var columnType = ColumnMap.GetValueOrDefault(columnName);
                if (columnType != null)
                {
                    return DisplayFormatterFactory.GetValidFormats(columnType);
                }
            }
            return new List<DisplayFormat>();
        }

        private bool IsDefaultColumn(string columnName)
        {
            return this.DefaultColumnNames.Contains(columnName);
        }

        #endregion

        #region Update Methods
        private void RemoveColumn(ColumnFormatId setting)
        {
            UpdateColumnList(setting, ColumnListOperation.Delete);
            UpdateDisplaySettings();
        }

        /// <summary>
        /// Both lists are built from ColumnList in the same pass order, so ColumnNames[i] always
        /// belongs to DataColumnSettings[i].
        /// </summary>
        private void UpdateDisplaySettings()
        {
            DisplaySettings.ColumnNames = ColumnList.Select(c => c.Formatter.ColumnName).ToList();
            DisplaySettings.DataColumnSettings = ColumnList.Select(c => c.Formatter).ToList();
            DisplaySettingsChanged.InvokeAsync(DisplaySettings);
        }

        /// <summary>
        /// Add appends only when the name is new or empty, so adding a second "Age" does nothing
        /// while "" always appends; Delete removes by reference.
        /// </summary>
        private void UpdateColumnList(ColumnFormatId setting, ColumnListOperation operation)
        {
            ListIsLoading = true;
            InvokeAsync(() => StateHasChanged());
            if (ColumnList != null)
            {
                switch (operation)
                {
                    case ColumnListOperation.Add:
                        bool found = ColumnList.Exists(c => setting.Formatter.ColumnName == c.Formatter.ColumnName);
                        bool isEmpty = string.IsNullOrEmpty(setting.Formatter.ColumnName);
                        if (!found || isEmpty)
                        {
                            ColumnList.Add(setting);
                        }
                        break;
                    case ColumnListOperation.Delete:
                        ColumnList.Remove(setting);
                        break;
                }
            }
            UpdateColumnNames();
        }

        /// <summary>
        /// Wraps a log column in a new formatter with a title-cased display name and first valid
        /// format, then goes through the Add path so duplicates are skipped.
        /// </summary>
        private void UpdateColumnList(SuperColumn column, ColumnListOperation operation)
        {
            var setting = new ColumnFormatId(new SuperDataTableColumnFormatter()
            {
                ColumnName = column.ColumnName ?? "",
                DisplayName = (column.DisplayName ?? "").ToTitleCases(" "),
                Format = GetValidFormats(column.ColumnName).FirstOrDefault()
            });
            UpdateColumnList(setting, ColumnListOperation.Add);
        }

        private async Task UpdateColumnList(List<ColumnFormatId> columns)
        {
            ListIsLoading = true;
            // The delay and render request let a render with ListIsLoading true happen before the
            // list is rebuilt.
            await Task.Delay(1);
            await InvokeAsync(() => StateHasChanged());
            ColumnList = ColumnList.Where(c => DefaultColumnNames.Contains(c.Formatter.ColumnName)).ToList();
            ColumnList.AddRange(columns);
            UpdateColumnNames();
        }

        /// <summary>
        /// Replaces the whole list, giving each formatter a new ColumnFormatId wrapper in the given
        /// order.
        /// </summary>
        private void ResetColumnList(List<SuperDataTableColumnFormatter> dataColumnSettings)
        {
            ColumnList = new List<ColumnFormatId>();
            ListIsLoading = true;
            InvokeAsync(() => StateHasChanged());
            foreach (var column in dataColumnSettings)
            {
                ColumnList.Add(new ColumnFormatId(column));
            }
            UpdateColumnNames();
        }

        /// <summary>
        /// Every list change ends here, so the names and the loading flag stay in step with
        /// ColumnList.
        /// </summary>
        private void UpdateColumnNames()
        {
            SelectedColumnNames = ColumnList.Select(c => c.Formatter.ColumnName).ToList();
            ListIsLoading = false;
            InvokeAsync(() => StateHasChanged());
        }
        #endregion

        /// <summary>
        /// Unsubscribes each id taken in OnInitialized; the null-conditional calls cover disposal
        /// before initialization.
        /// </summary>
        public void Dispose()
        {
            SubscriptionIds?.ForEach(x => SessionBus?.Unsubscribe(x));
        }
    }
}
