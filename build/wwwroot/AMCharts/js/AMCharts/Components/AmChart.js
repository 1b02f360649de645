// Interop module of the AmChart and AmWorldMap components (valdetor.AMCharts).
// Uses amCharts 4 (npm @amcharts/amcharts4: am4core, am4charts, am4maps; @amcharts/amcharts4-geodata worldLow) as
// globals, set by the bundle that the web site serves and this module imports.
import "../../../../../valdetor.AMCharts/js/amcharts4.js";
const charts = new Map();

function parse(config) {
    return typeof config === "string" ? JSON.parse(config) : config;
}

function create(container, config, chartClass, dotNetRef, onHit) {
    disposeChart(container);
    const chart = am4core.createFromConfig(parse(config), container, chartClass);
    charts.set(container, chart);
    if (dotNetRef) {
        chart.series.each(series => onHit(series, dotNetRef));
    }
    return chart;
}

function reportItem(series, dotNetRef) {
    const template = series.columns ? series.columns.template : (series.slices ? series.slices.template : series.bullets.template);
    template.events.on("hit", ev => {
        const context = ev.target.dataItem ? ev.target.dataItem.dataContext : null;
        dotNetRef.invokeMethodAsync("OnChartDataSelected", JSON.stringify(context ?? null));
    });
}

export function createXYChart(container, config, dotNetRef) {
    create(container, config, am4charts.XYChart, dotNetRef, reportItem);
}

export function createPieChart(container, config, dotNetRef) {
    create(container, config, am4charts.PieChart, dotNetRef, reportItem);
}

export function createTreeMap(container, config, dotNetRef) {
    create(container, config, am4charts.TreeMap, dotNetRef, (series, ref) => {
        series.columns.template.events.on("hit", ev => {
            const item = ev.target.dataItem;
            const parent = item && item.parent ? item.parent.dataContext : null;
            ref.invokeMethodAsync("OnTreeMapDataSelected", JSON.stringify(item ? item.dataContext : null),
                parent ? JSON.stringify(parent) : null);
        });
    });
}

// World map with one marker per location; the outline comes from @amcharts/amcharts4-geodata
// (its am4geodata_<mapName> global, worldLow when no name is given).
export function createValdetorWorldMapMulti(chartId, container, mapName, locations, tooltipField, headerColor, textColor, backgroundColor) {
    disposeChart(container);
    const chart = am4core.create(container, am4maps.MapChart);
    chart.id = chartId;
    chart.geodata = window["am4geodata_" + (mapName || "worldLow")];
    chart.projection = new am4maps.projections.Miller();
    if (backgroundColor) {
        chart.background.fill = am4core.color(backgroundColor);
    }
    const polygons = chart.series.push(new am4maps.MapPolygonSeries());
    polygons.useGeodata = true;
    if (textColor) {
        polygons.mapPolygons.template.fill = am4core.color(textColor);
        polygons.mapPolygons.template.fillOpacity = 0.2;
    }
    const markers = chart.series.push(new am4maps.MapImageSeries());
    markers.data = (locations || []).map(l => Object.assign({}, l, { latitude: l.latitude, longitude: l.longitude }));
    markers.mapImages.template.propertyFields.latitude = "latitude";
    markers.mapImages.template.propertyFields.longitude = "longitude";
    markers.mapImages.template.tooltipText = "{" + (tooltipField || "name") + "}";
    const circle = markers.mapImages.template.createChild(am4core.Circle);
    circle.radius = 5;
    circle.fill = am4core.color(headerColor || "#5A5A89");
    charts.set(container, chart);
}

export function updateRawData(container, json) {
    const chart = charts.get(container);
    if (chart) {
        chart.data = parse(json);
    }
}

export function updateSeriesColor(container, seriesId, color) {
    const chart = charts.get(container);
    const series = chart ? chart.map.getKey(seriesId) : null;
    if (series) {
        series.fill = am4core.color(color);
        series.stroke = am4core.color(color);
    }
}

export function updateAxisRangeColor(container, axisId, rangeId, color) {
    const chart = charts.get(container);
    const axis = chart ? chart.map.getKey(axisId) : null;
    if (!axis) {
        return;
    }
    axis.axisRanges.each(range => {
        if (range.id === rangeId) {
            range.axisFill.fill = am4core.color(color);
        }
    });
}

export function toggleSeriesVisiblity(container, seriesId, visible) {
    const chart = charts.get(container);
    const series = chart ? chart.map.getKey(seriesId) : null;
    if (series) {
        visible ? series.show() : series.hide();
    }
}

export function disposeChart(container) {
    const chart = charts.get(container);
    if (chart) {
        chart.dispose();
        charts.delete(container);
    }
}
