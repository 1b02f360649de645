using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.CalculatorViews.Pivot.PivotOneRow;
using valdetor.Engine.Helpers;
using valdetor.Shared.Services;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

public sealed class AggregationSettingsDialogTests : BunitContext
{
    public AggregationSettingsDialogTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Create_without_a_settings_list_adds_the_new_column()
    {
        AggregationSettings? added = null;
        var cut = Render<AggregationSettingsDialog>(p => p
            .Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView)
            .Add(x => x.OnAdd, s => added = s));

        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();

        // The default function gives the new column its name.
        Assert.Equal("Count", added?.AggregateColumnName);
    }
}
