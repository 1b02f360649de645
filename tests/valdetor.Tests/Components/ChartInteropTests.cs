using Bunit;
using Newtonsoft.Json.Linq;
using valdetor.AMCharts;
using valdetor.AMCharts.Components;

namespace valdetor.Tests.Components;

public class ChartInteropTests : BunitContext
{
    [Fact]
    public void XY_chart_renders_its_container_and_sends_its_series_to_createXYChart()
    {
        var module = JSInterop.SetupModule(i => i.Arguments.Count > 0 && (i.Arguments[0] as string ?? "")
            .StartsWith("./_content/valdetor/AMCharts/js/AMCharts/Components/AmChart.js"));
        module.SetupVoid("createXYChart", _ => true);
        var series = new List<Series>
        {
            new() { Name = "Cases", Type = $"{SeriesType.ColumnSeries}", DataFields = new DataFields { ValueY = "count", CategoryX = "activity" } }
        };

        var cut = Render<AmXYChart>(p => p
            .Add(x => x.Series, series)
            .Add(x => x.Height, "300px")
            .Add(x => x.Width, "100%"));

        var container = cut.Find("div");
        Assert.Equal(cut.Instance.XYChart.Id.ToString(), container.Id);
        Assert.Contains("height:300px", container.GetAttribute("style"));

        var call = module.VerifyInvoke("createXYChart");
        var config = JObject.Parse((string)call.Arguments[1]!);
        var sent = Assert.Single((JArray)config["series"]!);
        Assert.Equal("Cases", (string?)sent["name"]);
        Assert.Equal("ColumnSeries", (string?)sent["type"]);
        Assert.Equal("count", (string?)sent["dataFields"]!["valueY"]);
    }

    [Fact]
    public void XY_chart_sends_a_half_grid_opacity_of_its_axis_to_createXYChart()
    {
        var module = JSInterop.SetupModule(i => i.Arguments.Count > 0 && (i.Arguments[0] as string ?? "")
            .StartsWith("./_content/valdetor/AMCharts/js/AMCharts/Components/AmChart.js"));
        module.SetupVoid("createXYChart", _ => true);
        var axis = new Axis { Type = "ValueAxis", Renderer = new Renderer { Grid = new Grid { StrokeOpacity = 0.5 } } };

        Render<AmXYChart>(p => p
            .Add(x => x.YAxes, new List<Axis> { axis })
            .Add(x => x.Height, "300px")
            .Add(x => x.Width, "100%"));

        var config = JObject.Parse((string)module.VerifyInvoke("createXYChart").Arguments[1]!);
        Assert.Equal(0.5, (double?)config["yAxes"]![0]!["renderer"]!["grid"]!["strokeOpacity"]);
    }
}
