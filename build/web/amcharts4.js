// amCharts 4 (npm @amcharts/amcharts4, @amcharts/amcharts4-geodata) as the globals that the chart interop module
// (build/wwwroot/AMCharts/js/AMCharts/Components/AmChart.js) uses; the web site's build bundles it with esbuild
// into dist/amcharts4.js.
import * as am4core from "@amcharts/amcharts4/core";
import * as am4charts from "@amcharts/amcharts4/charts";
import * as am4maps from "@amcharts/amcharts4/maps";
import am4geodata_worldLow from "@amcharts/amcharts4-geodata/worldLow";

Object.assign(window, { am4core, am4charts, am4maps, am4geodata_worldLow });
