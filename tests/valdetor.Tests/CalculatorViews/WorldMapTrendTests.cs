using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using valdetor.CalculatorViews.WorldMap;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;
using valdetor.Engine.FilterAndCalculator.Calculator.Maps;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Services;
using valdetor.Super.Components;

namespace valdetor.Tests.CalculatorViews;

public sealed class WorldMapTrendTests : BunitContext
{
    public WorldMapTrendTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // Cases C1 (Create 10, Approve 20, Pay 30), C2 (Create 1, Approve 2, Pay 3), C3 (Create 5, Reject 6);
    // C1 and C2 lie in ON, C3 in BC.
    private static SuperLog Log()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Lat", TypeEnum.Double);
        log.CaseTable.AddColumn("Long", TypeEnum.Double);
        log.CaseTable.AddColumn("State", TypeEnum.String);
        log.CaseTable.FinishTableSetup(3);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.AddColumn("Amount", TypeEnum.Double);
        log.EventTable.FinishTableSetup(8);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (caseId, lat, state, events) in new[] {
            ("C1", 43.9, "ON", new[] { ("Create", 10.0), ("Approve", 20.0), ("Pay", 30.0) }),
            ("C2", 44.1, "ON", new[] { ("Create", 1.0), ("Approve", 2.0), ("Pay", 3.0) }),
            ("C3", 49.2, "BC", new[] { ("Create", 5.0), ("Reject", 6.0) }) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            caseRow.SetValue("Lat", lat);
            caseRow.SetValue("Long", -79.0);
            caseRow.SetValue("State", state);
            for (var i = 0; i < events.Length; i++)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", events[i].Item1);
                eventRow.SetValue("Time", new DateTime(2024, 3, 1).AddHours(i));
                eventRow.SetValue("Amount", events[i].Item2);
            }
        }
        log.FinishTables();
        return log;
    }

    [Theory]
    [InlineData(EventSelectionType.Any, 22)]
    [InlineData(EventSelectionType.BeforeEvent, 11)]
    [InlineData(EventSelectionType.AfterEvent, 33)]
    public void Trend_reads_the_value_on_or_beside_the_named_activitys_event(EventSelectionType selection, double expected)
    {
        // C3 has no Approve event, so it adds nothing.
        var trend = new CalculatorTrend { Function = EnumAggregateFunction.Sum, ValueColumnName = "Amount", ValueActivityName = "Approve", ActivitySelection = selection };
        Assert.Equal(expected, trend.Calculate(Log().CaseView).SingleTrendItem.AggregateValue1);
    }

    [Fact]
    public void World_map_grid_shows_the_saved_state_level_totals()
    {
        var investigation = new ValdetorInvestigation("Cases", Log());
        var block = new CalculatorBlock("Map", new CalculatorWorldMap { LatitudeAttribute = "Lat", LongitudeAttribute = "Long", StateAttribute = "State" });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();
        block.DisplaySettings = System.Text.Json.JsonSerializer.Serialize(new CalculatorWorldMapDisplaySettings { MapLevel = MapLevelEnum.State });

        var cut = Render<CalculatorWorldMapDisplay>(p => p.Add(x => x.ExistingBlock, block));

        cut.WaitForAssertion(() => Assert.Equal("WorldMap-State", cut.Instance.CurrentGrid?.TableName));
        var counts = cut.Instance.CurrentGrid.Rows.Cast<System.Data.DataRow>().ToDictionary(r => (string)r["State"], r => (double)r["Value"]);
        Assert.Equal(new Dictionary<string, double> { ["ON"] = 2, ["BC"] = 1 }, counts);
    }
}
