using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using valdetor.CalculatorViews.Performance.ResourcePerformanceVsConformance;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Types.Formatters;

namespace valdetor.Tests.CalculatorViews;

public sealed class DurationFormatTests : BunitContext
{
    public DurationFormatTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Duration_formats_write_a_span_in_their_parts()
    {
        // 40 days = 5 weeks 5 days = 1 month (31 days, as the chart axes count) 1 week 2 days.
        var span = new TimeSpan(40, 3, 4, 5, 600);
        string Write(DisplayFormat format) => ((IDisplayFormatter<object>)DisplayFormatterFactory.CreateFormatter(format)).Format(span);

        Assert.Equal("3467045600 ms", Write(DisplayFormat.MilliSeconds));
        Assert.Equal("963:04:05", Write(DisplayFormat.HHHMMSS));
        Assert.Equal("963:04", Write(DisplayFormat.HHHMM));
        Assert.Equal("40d 03:04", Write(DisplayFormat.D_HHMM));
        Assert.Equal("5w 5d 03:04", Write(DisplayFormat.W_D_HHMM));
        Assert.Equal("5w 5d", Write(DisplayFormat.W_D));
        Assert.Equal("1M 1w 2d 03:04", Write(DisplayFormat.M_W_D_HHMM));
        Assert.Equal("-40d 03:04", ((IDisplayFormatter<object>)DisplayFormatterFactory.CreateFormatter(DisplayFormat.D_HHMM)).Format(-span));
    }

    [Fact]
    public void Resource_performance_grid_writes_durations_in_the_calculators_aggregation_unit()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Team", TypeEnum.String);
        log.CaseTable.AddColumn("Lead", TypeEnum.TimeSpan);
        log.CaseTable.AddColumn("Conforms", TypeEnum.Boolean);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var caseRow = log.GetNextCase();
        caseRow.SetValue("CaseId", "C1");
        caseRow.SetValue("Team", "A");
        caseRow.SetValue("Lead", new TimeSpan(2, 3, 4, 0));
        caseRow.SetValue("Conforms", true);
        var eventRow = log.GetNextEventRowForACase(caseRow);
        eventRow.SetValue("Activity", "Book");
        eventRow.SetValue("Time", new DateTime(2024, 3, 1));
        log.FinishTables();
        var investigation = new ValdetorInvestigation("Teams", log);
        var block = new CalculatorBlock("Team performance", new CalculatorResourcePerformanceVsConformance
        {
            ResourceColumnName = "Team", PerformanceColumnName = "Lead", ConformanceColumnName = "Conforms",
            MinimumCaseCount = 1, TimespanAggregateDurationType = TimeSpanDurationTypeEnum.Minute,
        });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();
        block.DisplaySettings = "{\"DisplayType\":\"grid\"}";

        var cut = Render<CalculatorResourcePerformanceVsConformanceDisplay>(p => p.Add(x => x.ExistingBlock, block));

        // A Minute aggregate shows as HHH:MM; the view's fallback would write "2d 03:04".
        cut.WaitForAssertion(() => Assert.Contains("51:04", cut.FindAll("tbody td").Select(td => td.TextContent.Trim())));
    }
}
