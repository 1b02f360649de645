/*
 * Renders a calculator block's world-map output as a map, a data grid or an error panel, with
 * dropdowns for the display type, map level and map type. On the first render, and again whenever
 * the block executes, SetData reloads the saved JSON settings, recalculates the output and picks
 * the level table into CurrentGrid. It also converts the location rows into the points the map
 * component draws. Each dropdown handler sets Refresh so a loading placeholder replaces the view,
 * applies the choice and writes the settings back to the block as JSON. Settings are published
 * only once Ready is set after the first render, and Dispose detaches the execution handler.
 */
using valdetor.Engine.FilterAndCalculator.Calculator.Maps;
using valdetor.DisplayMapper;
using valdetor.Engine.Blocks;
using valdetor.SuperCharts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.CalculatorViews;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Error;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Studio.Blazor.SimpleComponents.Status;

namespace valdetor.CalculatorViews.WorldMap
{
    public class CalculatorWorldMapDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Holds the exception raised while building map points; it is cleared at the start of each
        /// attempt and passed to GeneralErrorComponent when MapError is true.
        /// </summary>
        private Exception MapErrorException;

        /// <summary>
        /// While true, BuildRenderTree draws a loading placeholder instead of the grid or map, so
        /// the child component is removed and then created again with the new parameters once it is
        /// cleared.
        /// </summary>
        public bool Refresh { get; private set; }
        public CalculatorWorldMapDisplaySettings DisplaySettings { get; private set; }
        /// <summary>
        /// Stays false until the first-render SetData finishes, so settings loaded before then are
        /// never published; later SetData and settings changes do publish.
        /// </summary>
        public bool Ready { get; private set; }
        public WorldMapOutput MapOutputData { get; private set; }
        /// <summary>
        /// The table for the current map level, chosen by GetLevelTable; it is null when no table
        /// matches, and it keeps its old value when the output has no tables.
        /// </summary>
        public DataTable CurrentGrid { get; set; }
        /// <summary>
        /// Null when GetLocationForMap returns null, because the null-conditional chain then yields
        /// null instead of an empty list.
        /// </summary>
        public List<GPSLocationData> WorldMapOutputData { get; private set; }
        public SuperCaseRow SelectedCaseRow { get; private set; }
        public bool ShowCaseRow { get; private set; }
        public SuperCaseView SelectedCaseView { get; private set; }
        public bool MapError { get; private set; }

        /// <summary>
        /// The calculation runs only after the first render, so the first paint uses the default
        /// settings made in OnInitialized.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    SetData();
                    Ready = true;
                    // The one-millisecond delay yields before the re-render request, so the render
                    // that shows the loaded data comes after this method's synchronous work.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }

        /// <summary>
        /// Starts with an empty settings object so BuildRenderTree sees non-null settings before
        /// SetData has loaded the saved ones.
        /// </summary>
        protected override void OnInitialized()
        {
            DisplaySettings = new CalculatorWorldMapDisplaySettings();

            if (ExistingBlock != null)
            {
                try
                {
                    // The handler reloads saved settings and recalculates each time the block
                    // executes. It is attached once per component instance and removed in Dispose.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// Loads the settings, recalculates, selects the grid table, then builds the map points. If
        /// the block is not a CalculatorBlock or its calculator is not a CalculatorWorldMap, the as
        /// casts yield null and the next member access throws into the outer catch.
        /// </summary>
        public void SetData()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    LoadDisplaySettings();

                    CalculatorBlock calcBlock = ExistingBlock as CalculatorBlock;
                    CalculatorWorldMap currCalc = calcBlock.Calculator as CalculatorWorldMap;

                    // A result that is not a WorldMapOutput becomes null; ChangeMapData then
                    // skips, and GetLocationForMap throws inside the inner try, which sets
                    // MapError.
                    MapOutputData = currCalc.Calculate(calcBlock.OutputCaseView) as WorldMapOutput;

                    // The grid level comes from the saved setting, defaulting to Country, while
                    // the map points below use the calculator's own SelectedMapLevel, so the two
                    // views can show different levels.
                    ChangeMapData(DisplaySettings.MapLevel ?? MapLevelEnum.Country);

                    try
                    {
                        MapError = false;
                        MapErrorException = null;
                        // Null location rows are dropped and each remaining row is copied field by
                        // field into a GPSLocationData. A failure here only flags MapError, so the
                        // grid view still works.
                        WorldMapOutputData = MapOutputData
                            .GetLocationForMap(currCalc.SelectedMapLevel, 1000)
                            ?.Where(x => x != null)  // Filter out null rows
                            .Select(x => new GPSLocationData()
                            {
                                Name = x.Name,
                                City = x.City,
                                Country = x.Country,
                                State = x.State,
                                Latitude = x.Latitude,
                                Longitude = x.Longitude,
                                Value = x.Value,
                            })
                            .ToList();
                    }
                    catch (Exception ex)
                    {
                        MapError = true;
                        MapErrorException = ex;
                    }
                    

                    // Not awaited, so SetData stays synchronous and can run as the block's event
                    // handler.
                    InvokeAsync(StateHasChanged);

                    // Skips publishing during the first-render call, because Ready is only set
                    // after SetData returns.
                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// A value that does not parse leaves DisplayType unchanged, while null args or a null
        /// value reset it to Map. The placeholder is shown and rendered before the change is saved,
        /// then cleared and rendered again.
        /// </summary>
        private async Task SetDisplayType(ChangeEventArgs args)
        {
            if (args != null && args.Value != null)
            {
                var displayType = args.Value.ToString();
                if (Enum.TryParse<WorldMapDisplayType>(displayType, out var parsedType))
                {
                    DisplaySettings.DisplayType = parsedType;
                }
            }
            else
            {
                DisplaySettings.DisplayType = WorldMapDisplayType.Map;
            }

            Refresh = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Saved while Refresh is still true, so the next render already uses the persisted
            // choice.
            UpdateBlockDisplaySettings();

            Refresh = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Serializes the settings into the block's DisplaySettings string, which
        /// LoadDisplaySettings reads back on the next SetData, so a choice survives recalculation.
        /// Null settings are first replaced with Map, World and Country.
        /// </summary>
        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings == null)
                {
                    DisplaySettings = new CalculatorWorldMapDisplaySettings()
                    {
                        DisplayType = WorldMapDisplayType.Map,
                        MapType = ValdetorWorldMapType.World,
                        MapLevel = MapLevelEnum.Country
                    };
                }

                var displaySettings = JsonSerializer.Serialize(DisplaySettings);

                ExistingBlock.DisplaySettings = displaySettings;
                if (Ready)
                { 
                    PublishDisplaySettings();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// A null or empty stored string gives full defaults; otherwise the JSON is deserialized
        /// and each unset property is filled. For example, stored settings with only DisplayType
        /// set to Grid load as Grid, World and Country.
        /// </summary>
        private void LoadDisplaySettings()
        {
            if (!string.IsNullOrEmpty(ExistingBlock?.DisplaySettings))
            {
                DisplaySettings = JsonSerializer.Deserialize<CalculatorWorldMapDisplaySettings>(ExistingBlock.DisplaySettings);

                if (DisplaySettings.DisplayType == null)
                {
                    DisplaySettings.DisplayType = WorldMapDisplayType.Map;
                }

                if (DisplaySettings.MapType == null)
                {
                    DisplaySettings.MapType = ValdetorWorldMapType.World;
                }

                if (DisplaySettings.MapLevel == null)
                {
                    DisplaySettings.MapLevel = MapLevelEnum.Country;
                }
            }
            else
            {
                DisplaySettings = new CalculatorWorldMapDisplaySettings()
                {
                    DisplayType = WorldMapDisplayType.Map,
                    MapType = ValdetorWorldMapType.World,
                    MapLevel = MapLevelEnum.Country
                };
            }
        }

        /// <summary>
        /// The level options carry enum names as their values, so Enum.Parse receives a name such
        /// as "City". When args is null, nothing changes and the current settings are just saved
        /// again.
        /// </summary>
        private async Task SetMapLevel(ChangeEventArgs args)
        {
            if (args != null)
            {
                Refresh = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                DisplaySettings.MapLevel = (MapLevelEnum)Enum.Parse(typeof(MapLevelEnum), $"{args.Value}");

                // Only CurrentGrid follows the new level; WorldMapOutputData is not rebuilt here.
                ChangeMapData(DisplaySettings.MapLevel ?? MapLevelEnum.Country);

                Refresh = false;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }

            UpdateBlockDisplaySettings();
        }

        /// <summary>
        /// When the output or its table list is null, CurrentGrid is left as it was.
        /// </summary>
        private void ChangeMapData(MapLevelEnum mapLevel)
        {
            if (MapOutputData?.Tables != null)
            {
                CurrentGrid = GetLevelTable(mapLevel);
            }
        }

        /// <summary>
        /// Raw (every record's own point) uses the bare "WorldMap" table, and the other levels use
        /// "WorldMap-" plus the enum name, for example "WorldMap-City". A missing table or an
        /// unknown level gives null.
        /// </summary>
        public DataTable GetLevelTable(MapLevelEnum mapLevel)
        {
            // Unique, World and Region all read the same "WorldMap-Unique" table. MapOutputData is
            // dereferenced without a check, so callers must ensure it is set, as ChangeMapData
            // does.
            var tableNamePrefix = "WorldMap";

            return mapLevel switch
            {
                MapLevelEnum.Country => MapOutputData.Tables
                    .FirstOrDefault(x => x.TableName == $"{tableNamePrefix}-{MapLevelEnum.Country}"),
                MapLevelEnum.State => MapOutputData.Tables
                    .FirstOrDefault(x => x.TableName == $"{tableNamePrefix}-{MapLevelEnum.State}"),
                MapLevelEnum.City => MapOutputData.Tables
                    .FirstOrDefault(x => x.TableName == $"{tableNamePrefix}-{MapLevelEnum.City}"),
                MapLevelEnum.Raw => MapOutputData.Tables
                    .FirstOrDefault(x => x.TableName == $"{tableNamePrefix}"),
                MapLevelEnum.Unique or MapLevelEnum.World or MapLevelEnum.Region => MapOutputData.Tables
                    .FirstOrDefault(x => x.TableName == $"{tableNamePrefix}-{MapLevelEnum.Unique}"),
                _ => null,
            };
        }

        /// <summary>
        /// Unlike SetDisplayType, an unparseable value falls back to World rather than keeping the
        /// current type. Null args or a null value skip the change but still save.
        /// </summary>
        private async Task SetMapType(ChangeEventArgs args)
        {
            if (args != null && args.Value != null)
            {
                Refresh = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                var mapType = args.Value.ToString();
                if (Enum.TryParse<ValdetorWorldMapType>(mapType, out var mapTypeParsed))
                {
                    DisplaySettings.MapType = mapTypeParsed;
                }
                else

                {
                    DisplaySettings.MapType = ValdetorWorldMapType.World;
                }

                Refresh = false;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }

            UpdateBlockDisplaySettings();
        }

        /// <summary>
        /// A fixed 600px height when standalone; on a dashboard the panel fills its container.
        /// </summary>
        private string GetDisplayStyle()
        {
            if (!IsDisplayingOnDashboard)
            {
                return "height:600px;";
            }
            else
            {
                return "height:100%";
            }
        }

        /// <summary>
        /// A CaseRow column takes priority and shows that row inline. Otherwise a CaseView column
        /// publishes a dialog event titled with the table name, and a grid with neither column does
        /// nothing. A null CurrentGrid throws into the catch.
        /// </summary>
        private void HandleOnLinkClicked(valdetor.Super.Components.Grid.SuperDataTable.GridSelectionResult selectionResult)
        {
            try
            {
                if (selectionResult.Row != null && selectionResult.Column != null)
                {
                    if (CurrentGrid.Columns.Contains("CaseRow"))
                    {
                        SelectedCaseRow = selectionResult.Row.Field<Engine.Model.Super.SuperCaseRow>("CaseRow");
                        ShowCaseRow = SelectedCaseRow != null;
                    }
                    else if (CurrentGrid.Columns.Contains("CaseView"))
                    {
                        SelectedCaseView = selectionResult.Row.Field<Engine.Model.Super.SuperCaseView>("CaseView");

                        SessionBus.Publish(
                            new Shared.Events.ShowDataDialogEvent()
                            {
                                CaseView = SelectedCaseView,
                                InvestigationId = InvestigationId,
                                Title = CurrentGrid.TableName
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Offers every WorldMapDisplayType name so the dashboard can list the same choices as the
        /// local dropdown.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return Enum.GetNames<WorldMapDisplayType>().ToList();
        }

        /// <summary>
        /// Interpolating a null value gives an empty string, so missing settings or a null
        /// DisplayType return "".
        /// </summary>
        public string GetCurrentDisplayType()
        {
            return $"{DisplaySettings?.DisplayType}";
        }

        /// <summary>
        /// Uses the same JSON form that UpdateBlockDisplaySettings stores on the block.
        /// </summary>
        public string GetCurrentDisplaySettings()
        {
            return DisplaySettings != null ? JsonSerializer.Serialize(DisplaySettings) : null;
        }

        /// <summary>
        /// Sequence numbers are fixed literals per source position, as Blazor's diffing expects,
        /// and each loop reuses one number for every option. The dropdown bar appears only when
        /// neither on a dashboard nor in export mode.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null && DisplaySettings != null)
            {
                if (!IsDisplayingOnDashboard && !IsExportMode)
                {
                    builder.OpenComponent<BlockDescription>(0);
                    builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                    builder.CloseComponent();

                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-items-end tw-pb-2");
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-4");

                    builder.OpenElement(6, "select");
                    builder.AddAttribute(7, "value", DisplaySettings?.DisplayType);
                    builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetDisplayType));
                    builder.AddAttribute(9, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                    foreach (var displayTypeName in Enum.GetNames<WorldMapDisplayType>())
                    {
                        builder.OpenElement(10, "option");
                        builder.AddContent(11, displayTypeName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // The level dropdown appears only in Grid mode and the map type dropdown only
                    // in Map mode, because level changes affect only CurrentGrid.
                    if (DisplaySettings.DisplayType.GetValueOrDefault() == WorldMapDisplayType.Grid)
                    {
                        builder.OpenElement(12, "select");
                        builder.AddAttribute(13, "value", DisplaySettings?.MapLevel);
                        builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetMapLevel));
                        builder.AddAttribute(15, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                        foreach (var mapLevelName in Enum.GetNames(typeof(MapLevelEnum)))
                        {
                            builder.OpenElement(16, "option");
                            // An explicit value attribute, so the change event carries the enum
                            // name; the other dropdowns' options fall back to their text content,
                            // which is the same name.
                            builder.AddAttribute(17, "value", mapLevelName);
                            builder.AddContent(18, mapLevelName);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }

                    if (DisplaySettings.DisplayType == WorldMapDisplayType.Map)
                    {
                        builder.OpenElement(19, "select");
                        builder.AddAttribute(20, "value", DisplaySettings?.MapType);
                        builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetMapType));
                        builder.AddAttribute(22, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                        foreach (var mapTypeName in Enum.GetNames(typeof(ValdetorWorldMapType)))
                        {
                            builder.OpenElement(23, "option");
                            builder.AddContent(24, mapTypeName);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "id", $"block-display-{ExistingBlock.BlockId}");
                builder.AddAttribute(27, "class", "tw-w-full");
                builder.AddAttribute(28, "style", GetDisplayStyle());

                // While Refresh is set, the whole content area shows the loading placeholder.
                if (!Refresh)
                {
                    // Any display type other than Grid, including null, takes the map or error
                    // branch.
                    if (DisplaySettings.DisplayType == WorldMapDisplayType.Grid)
                    {
                        builder.OpenComponent<SuperDataTableGrid>(29);
                        builder.AddComponentParameter(30, "GridData", CurrentGrid);
                        builder.AddComponentParameter(31, "EnableSearch", true);
                        builder.AddComponentParameter(32, "EnableSort", true);
                        builder.AddComponentParameter(33, "EnableFooter", true);
                        builder.AddComponentParameter(34, "EnableExport", true);
                        builder.AddComponentParameter(35, "SelectionMode", GridSelectionMode.Cell);
                        builder.AddComponentParameter(36, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleOnLinkClicked));
                        builder.CloseComponent();
                    }
                    else if (!MapError)
                    {
                        builder.OpenComponent<ValdetorWorldMap>(37);
                        builder.AddComponentParameter(38, "Height", "100%");
                        builder.AddComponentParameter(39, "Width", "100%");
                        builder.AddComponentParameter(40, "ChartColors", Colors);
                        // The map type is passed as its lowercased enum name, so World becomes
                        // "world".
                        builder.AddComponentParameter(41, "MapType", DisplaySettings.MapType.ToString().ToLower());
                        builder.AddComponentParameter(42, "Data", WorldMapOutputData);
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<GeneralErrorComponent>(43);
                        builder.AddComponentParameter(44, "Exception", MapErrorException);
                        builder.AddComponentParameter(45, "AdditionalMessage", MapErrorException?.Message);
                        builder.CloseComponent();
                    }
                }
                else
                {
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "tw-w-full tw-h-full tw-flex tw-justify-center tw-items-center");
                    builder.OpenComponent<LoadingComponent>(48);
                    builder.AddComponentParameter(49, "Text", "Loading...");
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();
                return;
            }

            // Fallback when the block or the settings are missing; the text reports which of the
            // two is null.
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-w-full tw-h-full tw-flex tw-justify-center tw-items-center");
            builder.OpenComponent<LoadingComponent>(52);
            builder.AddComponentParameter(53, "Text", $"Error Loading - ExistingBlock Null: {ExistingBlock == null}...Display Settings Null: {DisplaySettings == null}...");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
