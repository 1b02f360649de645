using System.Data;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using Newtonsoft.Json.Linq;
using valdetor.CalculatorViews.Performance.ResourcePerformanceVsConformance;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.SuperCharts;

namespace valdetor.Tests.CalculatorViews;

public sealed class BubbleChartTests : BunitContext
{
    public BubbleChartTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Resource_view_draws_one_bubble_per_resource_coloured_over_its_performance()
    {
        // Team A: one case of 2 days, conforming; team B: two cases of 1 day, one conforming.
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Team", TypeEnum.String);
        log.CaseTable.AddColumn("Lead", TypeEnum.TimeSpan);
        log.CaseTable.AddColumn("Conforms", TypeEnum.Boolean);
        log.CaseTable.FinishTableSetup(3);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(3);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (id, team, days, conforms) in new[] { ("C1", "A", 2, true), ("C2", "B", 1, true), ("C3", "B", 1, false) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", id);
            caseRow.SetValue("Team", team);
            caseRow.SetValue("Lead", TimeSpan.FromDays(days));
            caseRow.SetValue("Conforms", conforms);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Book");
            eventRow.SetValue("Time", new DateTime(2024, 3, 1));
        }
        log.FinishTables();
        var investigation = new ValdetorInvestigation("Teams", log);
        var block = new CalculatorBlock("Team performance", new CalculatorResourcePerformanceVsConformance
        {
            ResourceColumnName = "Team", PerformanceColumnName = "Lead", ConformanceColumnName = "Conforms", MinimumCaseCount = 1,
        });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorResourcePerformanceVsConformanceDisplay>(p => p.Add(x => x.ExistingBlock, block));

        // The configuration handed to amCharts: bubbles at (performance in seconds, conformance) sized by
        // case count, the slowest team in the view's max colour and the fastest in its min colour.
        cut.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "createXYChart"));
        var config = JObject.Parse((string)JSInterop.Invocations.Single(i => i.Identifier == "createXYChart").Arguments[1]!);
        var bubbles = config["data"]!.ToDictionary(x => (string)x["Resource"]!);
        Assert.Equal((172800.0, 1.0, 1.0, "#e71d36"), ((double)bubbles["A"]["Performance"]!, (double)bubbles["A"]["ConformancePercent"]!, (double)bubbles["A"]["CaseCount"]!, (string)bubbles["A"]["BubbleColor"]!));
        Assert.Equal((86400.0, 0.5, 2.0, "#ffbe63"), ((double)bubbles["B"]["Performance"]!, (double)bubbles["B"]["ConformancePercent"]!, (double)bubbles["B"]["CaseCount"]!, (string)bubbles["B"]["BubbleColor"]!));
        var series = config["series"]!.Single();
        Assert.Equal(("Performance", "ConformancePercent", "CaseCount"), ((string)series["dataFields"]!["valueX"]!, (string)series["dataFields"]!["valueY"]!, (string)series["dataFields"]!["value"]!));
        Assert.Equal("BubbleColor", (string)series["bullets"]!["values"]![0]!["circle"]!["propertyFields"]!["fill"]!);
        Assert.Equal("DurationAxis", (string)config["xAxes"]![0]!["type"]!);
    }

    [Fact]
    public void A_missing_column_is_reported_through_OnLoadError_and_nothing_is_drawn()
    {
        var data = new DataTable();
        data.Columns.Add("Resource", typeof(string));
        data.Columns.Add("Performance", typeof(TimeSpan));
        data.Rows.Add("A", TimeSpan.FromHours(1));
        string? error = null;

        var cut = Render<ValdetorBubbleChart>(p => p
            .Add(x => x.ChartData, data)
            .Add(x => x.XColumnName, "Performance")
            .Add(x => x.YColumnName, "ConformancePercent")
            .Add(x => x.BubbleValueColumnName, "Performance")
            .Add(x => x.TitleColumnName, "Resource")
            .Add(x => x.OnLoadError, (string message) => error = message));

        Assert.Equal("Column 'ConformancePercent' not found.", error);
        Assert.DoesNotContain(JSInterop.Invocations, i => i.Identifier == "createXYChart");
    }
}
